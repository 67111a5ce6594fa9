/*
 * Request to read a file. FileStreamHandler fills buffer with the file's bytes, sized to the
 * file's length.
 */
using UnityEngine;

namespace Dorlenia.Services
{
    public class FilesystemReadRequest : FilesystemRequest
    {
        //  -- Fields --
        public byte[] buffer;

        //  -- Constructors --

        public FilesystemReadRequest(string file, bool isTrackedResource = true) : base(FilesystemMethod.READ, file,
            isTrackedResource)
        {
        }
    }
}
