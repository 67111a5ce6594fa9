/*
 * Request to write data to a file. FileStreamHandler writes the whole buffer and creates the
 * parent directory if needed.
 */
namespace Dorlenia.Services
{
    public class FilesystemWriteRequest : FilesystemRequest
    {
        //  -- Fields --

        public byte[] buffer;

        //  -- Constructors --

        public FilesystemWriteRequest(string file, byte[] data, bool isTrackedResource = true) : base(
            FilesystemMethod.WRITE, file, isTrackedResource)
        {
            buffer = data;
        }
    }
}
