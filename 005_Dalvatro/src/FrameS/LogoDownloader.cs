/*
 * Produces the logo as a Texture2D, first refreshing the local copy from a pre-signed URL when the
 * user is not in offline mode. LogoDownloader chains serial children: the URL request, a
 * conditional download, then a texture reader whose content becomes the result. The download is
 * skipped when the local file's write time equals the remote time stamp. After a successful
 * download the write time is set to that stamp, so the next run skips it. The reader yields a null
 * texture when no file exists.
 */
using System.IO;
using UnityEngine;

namespace FrameS
{
    public class LogoDownloader : Dorlenia.SerialCoroutineProvider<Texture2D>
    {
        protected override void DelayedInit()
        {
            string downloadPath = Path.Combine(Dorlenia.GenericSettings<Configuration>.instance.persistentAppPath, "CompanyLogo.png");

            // In offline mode only the local copy is read, if there is one.
            if (!Dorlenia.LazyCreateSingleton<UserManager>.instance.offlineMode)
            {
                // request pre-signed URL
                var urlProvider = new DownloadPresignedUrl(Dorlenia.GenericSettings<Configuration>.instance.CompanyLogoDownloadUrl,
                    "", "file_name", "url");

                // Added first, so in the serial chain it runs before the download step that reads
                // its time_stamp.
                AddChildCoroutine(urlProvider);

                AddChildCoroutine(new ConditionalDownloadFileCoroutine(urlProvider, downloadPath));
            }
            AddChildCoroutineProvider(new ConditionalReadTextureCoroutine(downloadPath));
        }
    }

    internal class ConditionalDownloadFileCoroutine : Dorlenia.SerialCoroutine
    {
        readonly DownloadPresignedUrl urlProvider;
        readonly string downloadPath;

        public ConditionalDownloadFileCoroutine(DownloadPresignedUrl urlProvider, string downloadPath)
        {
            this.urlProvider = urlProvider;
            this.downloadPath = downloadPath;
        }

        protected override void DelayedInit()
        {
            var fileInfo = new FileInfo(downloadPath);
            bool mustDownload = true;
            // Exact DateTime equality: any difference, even sub-second, forces a new download.
            if (fileInfo.Exists && fileInfo.LastWriteTime == urlProvider.time_stamp)
            {
                mustDownload = false;
            }

            if (mustDownload)
            {
                // maxRetry is a static shared value: it is lowered to 2 for this download and
                // restored in endEvent. Any other HTTP request running meanwhile also sees 2.
                int savedMaxRetry = Dorlenia.HTTP.HttpUtility.maxRetry;
                Dorlenia.HTTP.HttpUtility.maxRetry = 2;

                var datasheetDownloader = new Dorlenia.AmazonS3.S3BinaryDownloader(urlProvider, downloadPath);
                AddChildCoroutine(datasheetDownloader);
                datasheetDownloader.successEvent += () =>
                {
                    // Runs only on success, so a failed download keeps the old write time and the
                    // next run tries again.
                    File.SetLastWriteTime(downloadPath, urlProvider.time_stamp);
                };
                datasheetDownloader.endEvent += () =>
                {
                    Dorlenia.HTTP.HttpUtility.maxRetry = savedMaxRetry;
                };
            }
        }
    }

    public class ConditionalReadTextureCoroutine : Dorlenia.SerialCoroutineProvider<Texture2D>
    {
        string filePath;

        public ConditionalReadTextureCoroutine(string path)
        {
            filePath = path;
        }

        protected override void DelayedInit()
        {
            if (System.IO.File.Exists(filePath))
            {
                var readBinaryFileProvider = new Dorlenia.ReadBinaryFileThread(filePath);
                AddChildCoroutine(readBinaryFileProvider);

                // The texture is built by the delegate from the bytes read by the child added just
                // before it.
                AddImmediateChildProvider(new Dorlenia.DelegateContentProvider<Texture2D>(() =>
                {
                    return CreateTextureFromBinary(readBinaryFileProvider);
                }));
            }
            else
            {
                // With no file on disk the result is a null texture rather than a failure.
                AddImmediateChildProvider(new Dorlenia.BasicContentProvider<Texture2D>(null));
            }
        }

        Texture2D CreateTextureFromBinary(Dorlenia.ContentProvider<byte[]> bytesProvider)
        {
            // LoadImage replaces the 2x2 placeholder size with the image's own size. Apply(true)
            // rebuilds the mipmaps after the filter and wrap settings are set.
            Texture2D tex2d = new Texture2D(2, 2, TextureFormat.ARGB32, true);
            tex2d.LoadImage(bytesProvider.GetContent());
            tex2d.filterMode = FilterMode.Trilinear;
            tex2d.wrapMode = TextureWrapMode.Clamp;
            tex2d.Apply(true);
            return tex2d;
        }
    }
}
