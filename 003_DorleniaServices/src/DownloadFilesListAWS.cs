/*
 * Serializable shapes for a list of file transfers. The string constructor builds a one-entry list
 * whose single item uses the same path as both source and destination, with type "file".
 */
namespace Dorlenia.Services
{
    [System.Serializable]
    public class DownloadFilesListAWS
    {
        public DownloadFileAWS[] files;

        //  -- Constructors --

        public DownloadFilesListAWS(string file)
        {
            files = new DownloadFileAWS[1];
            files[0] = new DownloadFileAWS(file);
        }
    }

    [System.Serializable]
    public class DownloadFileAWS
    {
        public string source_uri;
        public string destination_uri;
        public string type;

        //  -- Constructors --

        public DownloadFileAWS(string file)
        {
            source_uri = file;
            destination_uri = file;
            type = "file";
        }
    }
}
