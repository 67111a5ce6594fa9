/*
 * Reads a whole file as text on a worker thread, the string counterpart of the binary reader. The
 * path is given directly or by a provider read at run time.
 */
namespace Dorlenia
{
    using System;
    using System.IO;

    public class ReadTextFileThread : BaseThread, CoroutineProvider<string>
    {
        protected string path;
        protected ContentProvider<string> pathProvider;

        private string text;
        
        public string GetContent()
        {
            return text;
        }

        public void FreeContent()
        {
            // After freeing, GetContent returns an empty string, while after a failed read it
            // returns null.
            text = "";
        }
        
        public override void FreeMemory()
        {
            base.FreeMemory();
            FreeContent();
        }

        public ReadTextFileThread(string path)
        {
            this.path = path;
        }

        public ReadTextFileThread(ContentProvider<string> pathProvider)
        {
            this.pathProvider = pathProvider;
        }
        
        protected override void ThreadFunction()
        {
            if(pathProvider != null)
                path = pathProvider.GetContent();
            text = null;
            try
            {
                text = File.ReadAllText(path);
            }
            catch(Exception e)
            {
                this.text = null;
                // Wrapped with the GetHierarchy() result and the path so the recorded failure
                // names the file.
                throw new Exception(GetHierarchy() + " Reading: " + path, e);
            }
        }
    }
}
