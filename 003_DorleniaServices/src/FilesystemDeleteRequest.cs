/*
 * Request to delete a file; the path is resolved the same way as in FilesystemRequest.
 */
namespace Dorlenia.Services
{
    public class FilesystemDeleteRequest : FilesystemRequest
    {
        //  -- Constructors --

        public FilesystemDeleteRequest(string file, bool isTrackedResource = true) : base(FilesystemMethod.DELETE, file,
            isTrackedResource)
        {
        }
    }
}
