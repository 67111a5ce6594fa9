/*
 * Makes sure one bundle file from the server file list exists under the persistent bundle path,
 * and downloads it only when the local copy fails the entry's up-to-date check. The entry is read
 * from the provider at delayed init rather than at construction. When a download is needed, two
 * child coroutines are queued: one requests a presigned URL for the entry's clean name, and an S3
 * binary downloader then uses that request to write the file.
 */
using System;
using System.IO;
using UnityEngine;
using Dorlenia;
using Dorlenia.AmazonS3;
using Dorlenia.Lib3D;

namespace FrameS
{
    public class BundleDownloader : SerialCoroutine
    {

        protected ContentProvider<SerializableFileListEntry?> dataProvider;
        private string fileName;

        public BundleDownloader(ContentProvider<SerializableFileListEntry?> data, string fileName = null)
        {
            this.dataProvider = data;
            this.fileName = fileName;
        }

        protected override void DelayedInit()
        {
            SerializableFileListEntry? entry = dataProvider.GetContent();
            // The fileName argument only appears in this message; the lookup itself relies on the
            // provider alone.
            if(!entry.HasValue)
            {
                throw new Exception("model file not found on server file list: " + this.fileName);
            }

            var fileSavePath = IOUtility.SanifyPath(Path.Combine(GenericSettings<Configuration>.instance.persistentBundlePath, entry.Value.cleanName));
            if (entry.Value.ExistsAndIsUpdated(GenericSettings<Configuration>.instance.persistentBundlePath))
            {
                if (verbose)
                    Debug.Log("---> file already up to date: " + fileSavePath);
            }
            else
            {
                DownloadPresignedUrl dPresUrl = new DownloadPresignedUrl(GenericSettings<Configuration>.instance.DynamicModelDownloadUrl, entry.Value.cleanName, "file_name", "url");
                dPresUrl.AddPostParameter("platform", "Windows");
                AddChildCoroutine(dPresUrl);

                if (verbose) Debug.Log("saving " + fileSavePath);
                BaseCoroutine downloader = new S3BinaryDownloader(dPresUrl, fileSavePath, false);
                // An entry with file_size 2048 gives a weight of 2 among the sibling coroutines.
                downloader.weight = (float)entry.Value.file_size / 1024f;
                AddChildCoroutine(downloader);
                // After a successful download the file's write time is set to the entry's
                // time_stamp.
                downloader.successEvent += () =>
                {
                    File.SetLastWriteTime(fileSavePath, entry.Value.time_stamp);
                };
            }

        }

    }

}
