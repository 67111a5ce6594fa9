/*
 * Extracts every file of a zip archive into a destination folder on a worker thread, reading the
 * archive from a file path or from bytes supplied by a provider. Any existing destination folder
 * is deleted first, so afterwards it holds only this archive's files. A first pass over the
 * entries totals their uncompressed sizes for progress. A second pass writes the files and updates
 * curProgress under lockHandle, which GetProgress reads on the coroutine side. A failure deletes
 * the folder and rethrows.
 */
namespace Dorlenia
{
    using System;
    using System.IO;
    using UnityEngine;
    using ICSharpCode.SharpZipLib.Zip;

    public class UnzipFolderThread : BaseThread
    {
        private readonly string destFolder;
        private readonly string srcFilePath;
        private readonly ContentProvider<byte[]> bytesProvider;
        private string password;

        /// <summary>
        /// Fraction of counted bytes written so far, from 0 to 1, shared between the worker and
        /// GetProgress, hence the lock.
        /// </summary>
        private float curProgress = 0.0f;
        private object lockHandle = new object();
        
        public UnzipFolderThread(string destFolder, ContentProvider<byte[]> bytesProvider, string password = null)
        {
            this.destFolder = destFolder;
            this.srcFilePath = null;
            this.bytesProvider = bytesProvider;
            this.password = password;
            lock(lockHandle)
                curProgress = 0;
        }
        public UnzipFolderThread(string destFolder, string srcFilePath, string password = null)
        {
            this.destFolder = destFolder;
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
            // The value is 0 until the first bytes are written, so the base progress is reported
            // until then. When the counted total is 0, the division gives 0/0, which is NaN and
            // also fails this test.
            if(cur > 0)
                return cur;
            return base.GetProgress();
        }
        
        protected override void ThreadFunction()
        {
            Stream inputStream = null;
            try
            {
                if(Directory.Exists(destFolder))
                {
                    Directory.Delete(destFolder, true);
                }
                
                // A static SharpZipLib setting, so it applies to every zip opened afterwards in
                // the process, not only this one.
                ZipConstants.DefaultCodePage = 0;

                if(bytesProvider == null)
                {
                    inputStream = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    inputStream = new MemoryStream( bytesProvider.GetContent() );
                }
                using(ZipFile zf = new ZipFile(inputStream))
                {
                    float totalBytes = 0;
                    float doneBytes = 0;
                    // First pass only totals sizes, using the same skip rules as the writing pass
                    // so progress reaches 1 at the end.
                    foreach(ZipEntry item in zf)
                    {
                        if(item.IsFile)
                        {
                            string file = item.Name;
                            // ignore dummy files on mac
                            if(Path.GetExtension(file) == ".DS_Store")
                                continue;
                            // An ordinal comparison, so only the exact case "__MACOSX" is skipped.
                            if(file.StartsWith("__MACOSX", StringComparison.Ordinal))
                                continue;
                            totalBytes += item.Size;
                        }
                    }
                    // Set only for a non-empty string, and only after the size pass, which reads
                    // the entries without it.
                    if(!string.IsNullOrEmpty(password))
                    {
                        zf.Password = password;
                    }
                    // Normalised destination root with a trailing separator; the separator stops a
                    // sibling such as "out2" from passing the prefix test for "out".
                    string destRoot = Path.GetFullPath(Path.Combine(destFolder, "."));
                    if(!destRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        destRoot += Path.DirectorySeparatorChar;
                    foreach(ZipEntry item in zf)
                    {
                        if(item.IsFile)
                        {
                            string file = item.Name;
                            // ignore dummy files on mac
                            if(Path.GetExtension(file) == ".DS_Store")
                                continue;
                            if(file.StartsWith("__MACOSX", StringComparison.Ordinal))
                                continue;
                            string entryFileName = Path.Combine(destFolder, file);
                            // An entry whose full path leaves the destination, such as "../x",
                            // aborts the whole extraction instead of being skipped.
                            if(!Path.GetFullPath(entryFileName).StartsWith(destRoot, StringComparison.Ordinal))
                                throw new Exception("zip entry is outside of the destination folder: " + file);
                            string entryDirPath = Path.GetDirectoryName(entryFileName);
                            if(entryDirPath.Length > 0)
                            {
                                // Also recreates destFolder itself, which was deleted above.
                                Directory.CreateDirectory(entryDirPath);
                            }
                            byte[] buffer = new byte[4096];
                            if(verbose)
                                Debug.Log("writing " + entryFileName);
                            using(var zipStream = zf.GetInputStream(item))
                            {
                                using(Stream fs = File.Create(entryFileName))
                                {
                                    int readChunk = 0;
                                    do
                                    {
                                        // The last read returns 0, writes nothing and ends the
                                        // loop; progress is refreshed after every chunk of up to
                                        // 4096 bytes.
                                        readChunk = zipStream.Read(buffer, 0, buffer.Length);
                                        fs.Write(buffer, 0, readChunk);
                                        doneBytes += readChunk;
                                        lock(lockHandle)
                                            curProgress = doneBytes / totalBytes;
                                    } while(readChunk > 0);
                                } // using for file stream
                            } // using for zip stream
                        } // if is file
                    } // foreach item
                } // using for zip file
            }
            catch(Exception e)
            {
                // Cleanup failures are only logged, so the original error is the one rethrown.
                try
                {
                    if(Directory.Exists(destFolder))
                    {
                        Directory.Delete(destFolder, true);
                    }
                }
                catch(Exception e2)
                {
                    Debug.LogException(e2);
                }
                // Wrapped with the destination so the failure recorded by BaseThread names the
                // folder.
                throw new Exception("Unzipping to " + destFolder, e);
            }
            finally
            {
                // Closed here on every path, including when the ZipFile constructor throws.
                if(inputStream != null)
                    inputStream.Close();
            }
        }
    }
}
