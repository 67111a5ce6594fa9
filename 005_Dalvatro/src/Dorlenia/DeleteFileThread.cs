/*
 * Deletes one file on a worker thread, taking the path either directly or from a provider read at
 * run time.
 */
namespace Dorlenia
{
    using System;
    using System.IO;

    public class DeleteFileThread : BaseThread
    {
        protected string path;
        protected ContentProvider<string> pathProvider;
        
        public DeleteFileThread(string path)
        {
            this.path = path;
        }

        public DeleteFileThread(ContentProvider<string> pathProvider)
        {
            this.pathProvider = pathProvider;
        }
        
        protected override void ThreadFunction()
        {
            // The provider's value overwrites the stored path, so the error message below names
            // the path actually used.
            if(pathProvider != null)
                path = pathProvider.GetContent();
            try
            {
                File.Delete(path);
            }
            catch(Exception e)
            {
                // Any failure is rewrapped with the path, and BaseThread then records it as a
                // failed run.
                throw new Exception("Deleting " + path, e);
            }
        }
    }
}
