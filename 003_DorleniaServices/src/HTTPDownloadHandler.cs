/*
 * Describes where an HTTP response goes. For BUFFER, it goes into memory, and HTTPAsyncHandler
 * later copies the bytes into data. For FILE, it goes straight to DestinationPath.
 */
using System;

namespace Dorlenia.Services
{
    public abstract class HTTPDownloadHandler
    {
        //  -- Properties --

        public DownloadType ResponseType { get; protected set; }
        public string DestinationPath { get; protected set; }
        /// <summary>
        /// Neither subclass here sets AcceptRanges, so their requests carry no Range header.
        /// </summary>
        public bool AcceptRanges { get; protected set; }
        public float[] Range { get; protected set; }

        //  -- Fields --

        public byte[] data;
    }

    public class HTTPDownloadHandlerBuffer : HTTPDownloadHandler
    {
        //  -- Constructors --
        public HTTPDownloadHandlerBuffer()
        {
            ResponseType = DownloadType.BUFFER;
        }
    }

    public class HTTPDownloadHandlerFile : HTTPDownloadHandler
    {
        //  -- Constructors --

        public HTTPDownloadHandlerFile(string path)
        {
            ResponseType = DownloadType.FILE;
            DestinationPath = path;
        }
    }
}
