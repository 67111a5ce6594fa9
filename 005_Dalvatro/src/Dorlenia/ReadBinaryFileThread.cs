/*
 * Reads a whole file into a byte array on a worker thread and keeps it for GetContent until
 * FreeContent or FreeMemory drops it. The path can also come from a provider, which is read only
 * when the thread runs.
 */
namespace Dorlenia
{
    using System;
    using System.IO;

    public class ReadBinaryFileThread : BaseThread, CoroutineProvider<byte[]>
    {
        protected string path;
        protected ContentProvider<string> pathProvider;

        private byte[] bytes;
        
        public byte[] GetContent()
        {
            return bytes;
        }

        public void FreeContent()
        {
            bytes = null;
        }
        
        public override void FreeMemory()
        {
            base.FreeMemory();
            FreeContent();
        }

        public ReadBinaryFileThread(string path)
        {
            this.path = path;
        }

        public ReadBinaryFileThread(ContentProvider<string> pathProvider)
        {
            this.pathProvider = pathProvider;
        }
        
        protected override void ThreadFunction()
        {
            if(pathProvider != null)
                path = pathProvider.GetContent();
            // Cleared before reading so a failed read leaves no bytes from an earlier run.
            bytes = null;
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch(Exception e)
            {
                this.bytes = null;
                // The rewrapped message adds the GetHierarchy() result and the path, and
                // BaseThread then records it as a failure.
                throw new Exception(GetHierarchy() + " Reading: " + path, e);
            }
        }
    }
}
