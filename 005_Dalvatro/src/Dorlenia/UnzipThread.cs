/*
 * Extracts only the first entry of a zip archive into a single file on a worker thread, reading
 * the archive from a path or from provider bytes. It streams through ZipInputStream and updates
 * curProgress under lockHandle for GetProgress. On failure it removes the partly written file
 * before rethrowing.
 */
namespace Dorlenia
{
    using System;
    using System.IO;
    using UnityEngine;
    using ICSharpCode.SharpZipLib.Zip;

    public class UnzipThread : BaseThread
    {
        private readonly string destFilePath;
        private readonly string srcFilePath;
        private readonly ContentProvider<byte[]> bytesProvider;
        private string password;

        private float curProgress = 0.0f;
        private object lockHandle = new object();

        public UnzipThread(string destFilePath, ContentProvider<byte[]> bytesProvider, string password = null)
        {
            this.destFilePath = destFilePath;
            this.srcFilePath = null;
            this.bytesProvider = bytesProvider;
            this.password = password;
            lock(lockHandle)
                curProgress = 0;
        }
        public UnzipThread(string destFilePath, string srcFilePath, string password = null)
        {
            this.destFilePath = destFilePath;
            this.srcFilePath = srcFilePath;
            this.bytesProvider = null;
            this.password = password;

            lock(lockHandle)
                curProgress = 0;
        }
        protected override float GetProgress()
        {
            float cur = 0;
            lock(lockHandle)
                cur = curProgress;
            // Zero until the first bytes are written, so the base progress is shown until then.
            if(cur > 0)
                return cur;
            return base.GetProgress();
        }
        
        protected override void ThreadFunction()
        {
            Stream inputStream = null;
            ZipInputStream zipStream = null;
            FileStream fileStream = null;
            try
            {
                // destFilePath needs a folder part: for a bare file name GetDirectoryName returns
                // an empty string, and CreateDirectory throws on it.
                Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
                ZipConstants.DefaultCodePage = 0;
                // Only the verbose timing log uses startTime, so otherwise it stays at its
                // default.
                DateTime startTime = new DateTime();
                if(verbose)
                {
                    startTime = DateTime.Now;
                }
                if(bytesProvider == null)
                {
                    inputStream = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    inputStream = new MemoryStream( bytesProvider.GetContent() );
                }
                zipStream = new ZipInputStream(inputStream);
                // Any non-null password is set, an empty string included.
                if(password != null)
                {
                    zipStream.Password = password;
                }
                // Only this first entry is extracted, and any later entries are ignored.
                var entry = zipStream.GetNextEntry();
                if(!entry.IsFile)
                {
                    throw new Exception("the zip file contains folders, you must use UnzipFolderThread instead of UnzipThread");
                    
                }
                
                // The progress denominator is the first entry's uncompressed size as stored in its
                // header.
                float totalBytes = entry.Size;
                float doneBytes = 0;
                
                fileStream = new FileStream(destFilePath, FileMode.Create, FileAccess.Write);
                int size = 0;
                byte[] buffer = new byte[4096];

                // Reads until Read returns 0, adding each chunk to doneBytes, so a 10000-byte
                // entry reports about 0.41, 0.82 and then 1.0.
                do
                {
                    size = zipStream.Read(buffer, 0, buffer.Length);
                    fileStream.Write(buffer, 0, size);
                    doneBytes += size;
					lock(lockHandle)
	                    curProgress = doneBytes / totalBytes;
                } while(size > 0);
                
                if(verbose)
                {
                    TimeSpan duration = DateTime.Now - startTime;
                    Debug.Log("unzip time: " + TimeUtility.FormatTimeSpan(duration, true));
                }
            }
            catch(Exception e)
            {
                try
                {
                    // Closed first so the file is no longer held open when it is deleted, and
                    // nulled so finally skips it.
                    if(fileStream != null)
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                    if(File.Exists(destFilePath))
                    {
                        File.Delete(destFilePath);
                    }
                }
                catch(Exception e2)
                {
                    Debug.LogException(e2);
                }
                // Cleanup errors are only logged, so the original error is rethrown wrapped with
                // the destination path.
                throw new Exception("Unzipping " + destFilePath, e);
            }
            finally
            {
                // Each stream is null if the step that creates it was never reached, so only
                // opened streams are closed.
                if(zipStream != null)
                    zipStream.Close();
                if(fileStream != null)
                    fileStream.Close();
                if(inputStream != null)
                    inputStream.Close();
            }
        }
    }
}
