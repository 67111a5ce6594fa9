/*
 * Performs local file reads, writes and deletes for FilesystemRequest objects queued by
 * ServicesManager. HandleRequest chooses the operation from request.method and casts the request
 * to the matching subclass. Reads and writes copy data on a Task.Run thread in chunks of up to
 * 4096 bytes, publishing progress and checking the token around each chunk. Both record failures
 * on the request and then invoke EndCallback.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Dorlenia.Services
{
    public class FileStreamHandler : IRequestHandler<FilesystemRequest>
    {
        public async Task HandleRequest(FilesystemRequest request)
        {
            switch (request.method)
            {
                case FilesystemMethod.READ:
                    await Read(request as FilesystemReadRequest);
                    break;
                case FilesystemMethod.WRITE:
                    await Write(request as FilesystemWriteRequest);
                    break;
                case FilesystemMethod.DELETE:
                    Delete(request as FilesystemDeleteRequest);
                    break;
                // Any other method value does nothing and invokes no callback.
                default:
                    break;
            }
        }

        private async Task Read(FilesystemReadRequest request)
        {
            // Assumed successful up front; the missing file, I/O failure or cancellation branches
            // clear it.
            request.isSuccess = true;

            if (File.Exists(request.path))
            {
                try
                {
                using (FileStream sourceStream =
                    new FileStream(request.path, FileMode.Open, FileAccess.Read, FileShare.Read,
                        4096, true))
                {
                    var progress = 0;
                    // The buffer is sized to the whole file before reading, so the entire file is
                    // held in memory at once.
                    request.buffer = new byte[sourceStream.Length];
                    var chunk = 4096;
                    await Task.Run(() =>
                    {
                        while (progress < sourceStream.Length)
                        {
                            // Progress is published before each chunk. Example: a 10000-byte file
                            // is read as 4096, 4096 and 1808 bytes, reporting 0, 0.4096 and
                            // 0.8192.
                            Interlocked.Exchange(ref request.progress, (float) progress / sourceStream.Length);
                            chunk = (int) Mathf.Min(4096, sourceStream.Length - progress);
                            var added = sourceStream.Read(request.buffer, progress, chunk);
                            progress += added;
                            if (request.token.IsCancellationRequested)
                            {
                                request.isSuccess = false;
                                request.error = "cancellation requested";
                                // This return leaves only the Task.Run loop. Execution continues
                                // after the await, and EndCallback is still invoked.
                                return;
                            }
                        }
                    });
                    Debug.Log("END request");
                }
                }
                catch (Exception e)
                {
                    request.isSuccess = false;
                    request.error = e.ToString();
                }

            }
            else
            {
                request.error = "file not found";
                request.isSuccess = false;
            }

            // Runs after every branch above, so listeners hear about success, a missing file, an
            // exception or a cancellation alike.
            request.EndCallback?.Invoke();
        }

        private async Task Write(FilesystemWriteRequest request)
        {
            request.isSuccess = true;

            // Both branches catch exceptions and record them on the request.
            if (Directory.Exists(Path.GetDirectoryName(request.path)) == false)
            {
                try
                {
                    // The parent directory is created first so that the FileStream in WriteData
                    // can open the path.
                    Directory.CreateDirectory(Path.GetDirectoryName(request.path));
                    await WriteData(request);
                }
                catch (Exception e)
                {
                    request.isSuccess = false;
                    request.error = e.ToString();
                }
            }
            else
            {
                try
                {
                    await WriteData(request);
                }
                catch (Exception e)
                {
                    request.isSuccess = false;
                    request.error = e.ToString();
                }
            }

            request.EndCallback?.Invoke();
        }

        private async Task WriteData(FilesystemWriteRequest request)
        {
            // FileMode.Create replaces any existing file. A cancelled write leaves behind the
            // bytes already written.
            using (FileStream targetStream =
                new FileStream(request.path, FileMode.Create, FileAccess.Write, FileShare.None,
                    4096, true))
            {
                var progress = 0;
                var chunk = 4096;

                await Task.Run(() =>
                {
                    while (progress < request.buffer.Length)
                    {
                        Interlocked.Exchange(ref request.progress, (float) progress / request.buffer.Length);
                        // The last chunk is whatever remains. For a 10000-byte buffer, the writes
                        // are 4096, 4096 and 1808 bytes.
                        chunk = Mathf.Min(4096, request.buffer.Length - progress);
                        targetStream.Write(request.buffer, progress, chunk);
                        progress += chunk;
                        if (request.token.IsCancellationRequested)
                        {
                            request.isSuccess = false;
                            request.error = "cancellation requested";
                            return;
                        }
                    }
                });
            }
        }

        private void Delete(FilesystemDeleteRequest request)
        {
            // Deletes synchronously without setting isSuccess or error and without invoking
            // EndCallback. Exceptions from File.Delete propagate out of HandleRequest.
            File.Delete(request.path);
        }
    }
}
