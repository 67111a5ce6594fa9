/*
 * Handles the 2D side of the object system: messages, images, video, PDFs and spawnable buttons or
 * stickers shown over the scene. CreateSceneObject and DestroySceneObject send each command, by
 * runtime type, to a private show or hide method, and fall back to the spawnables manager. Images
 * load asynchronously through a texture coroutine, while PDFs open directly from disk. Both
 * remember the last name and an error flag, so repeated requests for the same file are skipped.
 * Hide methods close what is visible, while FreeAll, also run from OnDestroy, releases loaded
 * content.
 */
using Zallevel;
using Dalvatro;
using FrameS;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;
using static Dalvatro.StepImageHandler;

namespace Dalvatro
{
    /// <summary>
    /// Abstract base that subclasses extend with 3D handling; it holds every 2D UI reference
    /// assigned in the inspector.
    /// </summary>
    public abstract class ObjectSystemDalvatroAbstract : ObjectSystemFacade
    {
        [SerializeField, Header("UI Message")]
        protected MessageHandler messageHandler = default;

        [SerializeField, Header("UI Image")]
        protected StepImageHandler stepImageHandler = default;

        [SerializeField, Header("UI Video")]
        private VideoPanelBase videoPanel = default;

        [SerializeField, Header("UI Pdf")]
        private PDFViewer pdfViewer = default;

        [SerializeField, Header("Buttons & Stickers")]
        private Spawnables2DManager spawnables2DManager = default;

        /// <summary>
        /// image2DLoader is non-null only while a load is running. imageName keeps the last
        /// requested file, and imageErrorOccurred marks that it failed; together they stop repeated
        /// loads of the same file.
        /// </summary>
        private CoroutineProvider<Texture2D> image2DLoader = null;
        private string imageName = null;
        private bool imageErrorOccurred = false;

        /// <summary>
        /// Releases loaded image, PDF and spawnable content when the component is destroyed;
        /// subclasses that override it should call this base.
        /// </summary>
        protected virtual void OnDestroy()
        {
            FreeAll();
        }

        #region 2DMessage functions

        /// <summary>
        /// Aligns the message first, then shows it, then sets its text, all on the assigned message
        /// handler.
        /// </summary>
        private void Show2DMessage(Show2DMessageCommand command)
        {
            messageHandler.AlignMessage(command);
            messageHandler.ShowHideMessage(true);
            messageHandler.SetMessage(command.message);
        }

        private void Hide2DMessage()
        {
            messageHandler.ShowHideMessage(false);
        }

        #endregion

        #region 2DImage functions

        /// <summary>
        /// Requests an image by file name from the shared folder. Returns early when the image
        /// handler already accepts the name, when the same name is still loading, or when the same
        /// name failed last time. Otherwise frees the current image and starts a texture coroutine
        /// that reads encrypted data when encryption is on. A missing file goes straight to the
        /// failure path with code -1.
        /// </summary>
        private void Show2DImage(Show2DImageCommand command)
        {
            var name = command.image;

            if (stepImageHandler.Show2DImageCheck(name))
            {
                return;
            }

            if (image2DLoader != null && imageName == name)
            {
                return;
            }

            if (imageErrorOccurred && imageName == name)
            {
                return;
            }

            imageErrorOccurred = false;
            FreeImage();
            // Set after FreeImage, so the callbacks below report against the new name.
            imageName = name;
            var path = System.IO.Path.Combine(GenericSettings<Configuration>.instance.sharedPath, name);

            if (System.IO.File.Exists(path))
            {
                image2DLoader = new FrameS.ReadTextureCoroutine(path, ConfigurationManager.useEncryption);
                // Handlers are attached before Run so that a load finishing during Run still
                // reaches them.
                image2DLoader.successEvent += OnImage2DReady;
                image2DLoader.failureEvent += Image2DFailureEvent;
                image2DLoader.Run();
            }
            else
            {
                Image2DFailureEvent(-1, "File not found");
            }
        }

        /// <summary>
        /// Hands the texture and its name to the image handler, then clears the loader so a later
        /// request for the same name can load again.
        /// </summary>
        private void OnImage2DReady()
        {
            stepImageHandler.Image2DReady(image2DLoader.GetContent(), imageName);
            image2DLoader = null;
        }

        /// <summary>
        /// Logs, tells the image handler, and records the error, so the same name is not retried
        /// until another name is requested or Hide2DImage or FreeImage clears the flag.
        /// </summary>
        private void Image2DFailureEvent(int errorCode, string errorMsg)
        {
            Debug.LogWarning("error loading " + imageName + "\n" + errorMsg);
            stepImageHandler.Image2DFailure();
            imageErrorOccurred = true;
            image2DLoader = null;
        }

        /// <summary>
        /// Stops any running load and hides the panel without releasing the image; the error flag
        /// is cleared so the same name can be retried.
        /// </summary>
        private void Hide2DImage()
        {
            if (image2DLoader != null)
            {
                image2DLoader.Stop();
                image2DLoader = null;
            }
            imageErrorOccurred = false;
            stepImageHandler.ShowHidePanel(false);
        }

        /// <summary>
        /// Stops any running load and asks the image handler to release its image; runs before each
        /// new load and from FreeAll.
        /// </summary>
        private void FreeImage()
        {
            imageErrorOccurred = false;

            if (image2DLoader != null)
            {
                image2DLoader.Stop();
            }

            image2DLoader = null;
            stepImageHandler.FreeImage();
        }

        #endregion

        #region 2DVideo functions

        public override void Play2DVideo(Show2DVideoCommand command, float playStart)
        {
            videoPanel.Open(command.video, playStart);
        }

        /// <summary>
        /// Closing the video also clears the pause flag, so the pause status reads false for the
        /// next video.
        /// </summary>
        public override void Hide2DVideo()
        {
            videoPanel.Close();
            videoPaused = false;
        }

        /// <summary>
        /// The command is not used; the state comes from the single video panel.
        /// </summary>
        public override bool IsVideoEnded(Show2DVideoCommand command)
        {
            return videoPanel.isVideoEnded;
        }

        public override float GetVideoProgress(Show2DVideoCommand command)
        {
            return videoPanel.GetVideoProgress();
        }

        /// <summary>
        /// Pause status is only stored here; this class does not pass it on to the video panel.
        /// </summary>
        public override void SetVideoPauseStatus(bool paused)
        {
            videoPaused = paused;
        }

        public override bool GetVideoPauseStatus()
        {
            return videoPaused;
        }

        private bool videoPaused = false;

        #endregion

        #region PDF UI function

        /// <summary>
        /// pdfPath is the file last loaded into the viewer, pdfName the last requested name, and
        /// pdfErrorOccurred whether that request failed.
        /// </summary>
        private string pdfPath = null;
        private string pdfName = null;
        private bool pdfErrorOccurred = false;

        /// <summary>
        /// Opens a PDF by name. If the viewer already holds the file loaded for this same name, it
        /// is only reactivated, and a name that failed last time is not retried. Otherwise the path
        /// is built in the temp shared folder when encryption is on, or in the shared folder when
        /// it is off, and the file is loaded at once.
        /// </summary>
        private void Show2DPdf(Show2DPdfCommand command)
        {
            var name = command.pdf;

            if (pdfViewer != null && !string.IsNullOrEmpty(pdfViewer.FilePath) && pdfViewer.FilePath == pdfPath && pdfName == name)
            {
                pdfViewer.gameObject.SetActive(true);
                return;
            }

            if (pdfErrorOccurred && pdfName == name)
            {
                return;
            }

            pdfErrorOccurred = false;
            FreePdf();
            pdfName = name;
            string path;

            if (ConfigurationManager.useEncryption)
            {
                path = System.IO.Path.Combine(GenericSettings<Configuration>.instance.tempSharedPath, pdfName);
            }
            else
            {
                path = System.IO.Path.Combine(GenericSettings<Configuration>.instance.sharedPath, pdfName);
            }

            if (System.IO.File.Exists(path))
            {
                OnPdf2DReady(path);
            }
            else
            {
                Pdf2DFailureEvent(-1, "File not found");
            }
        }

        /// <summary>
        /// pdfPath is set only after loading, and only when a viewer exists, so the reuse check in
        /// Show2DPdf matches only a document that was loaded.
        /// </summary>
        private void OnPdf2DReady(string path)
        {
            if (pdfViewer)
            {
                pdfViewer.gameObject.SetActive(true);
                pdfViewer.LoadDocumentFromFile(path);
                pdfPath = path;
            }
        }

        private void Pdf2DFailureEvent(int errorCode, string errorMsg)
        {
            Debug.LogWarning("error loading pdf " + pdfName + "\n" + errorMsg);
            if (pdfViewer)
            {
                pdfViewer.CloseDocument();
                pdfViewer.gameObject.SetActive(false);
            }
            pdfErrorOccurred = true;
        }

        /// <summary>
        /// Closes the document, hides the viewer and leaves fullscreen, so the next PDF opens
        /// windowed; the error flag is cleared so the same name can be retried.
        /// </summary>
        private void Hide2DPdf()
        {
            pdfErrorOccurred = false;
            if (pdfViewer)
            {
                pdfViewer.CloseDocument();
                pdfViewer.gameObject.SetActive(false);

                if (isPdfFullscreen())
                {
                    TogglePdfFullscreen();
                }
            }
        }

        /// <summary>
        /// Unlike Hide2DPdf, this only closes the document and leaves the viewer's active state as
        /// it is.
        /// </summary>
        private void FreePdf()
        {
            pdfErrorOccurred = false;
            if (pdfViewer)
            {
                pdfViewer.CloseDocument();
            }
        }

        /// <summary>
        /// Returns page 0 when there is no viewer or no loaded document.
        /// </summary>
        public override int GetPdfPage()
        {
            if (pdfViewer && pdfViewer.Document != null)
            {
                return pdfViewer.CurrentPageIndex;
            }

            return 0;
        }

        public override void SetPdfPage(int page)
        {
            if (pdfViewer && pdfViewer.Document != null)
            {
                pdfViewer.CurrentPageIndex = page;
            }
        }

        /// <summary>
        /// Switches the viewer's parent rect between fullscreen, with anchorMin at zero, and
        /// windowed, with the left anchor at 0.4429 of the parent width. A 20-unit margin is kept
        /// on every side either way. anchorMax is not changed, so only the left and bottom anchor
        /// moves.
        /// </summary>
        public void TogglePdfFullscreen()
        {
            if (pdfViewer == null)
                return;

            var parentRect = pdfViewer.transform.parent.GetComponent<RectTransform>();

            if (parentRect == null)
                return;

            var windowedAnchorMin = new Vector2(0.4429f, 0f);
            var margins = new Vector4(20f, 20f, 20f, 20f);

            if (isPdfFullscreen())
            {
                parentRect.anchorMin = windowedAnchorMin;
            }
            else
            {
                parentRect.anchorMin = Vector2.zero;
            }

            parentRect.offsetMin = new Vector2(margins.x, margins.y);
            parentRect.offsetMax = new Vector2(-margins.z, -margins.w);
        }

        /// <summary>
        /// Fullscreen is defined only by anchorMin being zero, which is what TogglePdfFullscreen
        /// sets.
        /// </summary>
        public bool isPdfFullscreen()
        {
            return pdfViewer.transform.parent.GetComponent<RectTransform>().anchorMin == Vector2.zero;
        }
        #endregion

        public override ProcedureInfo GetProcedureInfo()
        {
            return LazyCreateSingleton<StatusHolder>.instance.selectedProcedure;
        }

        #region 2D Creation and destruction
        /// <summary>
        /// Sends a show command to the matching 2D method by runtime type, checking image, message
        /// and PDF in that order, then the spawnables manager, which returns true when it handled
        /// the command. Anything left over is only logged.
        /// </summary>
        public override void CreateSceneObject(BaseCommand command)
        {
            var show2DImageCommand = command as Show2DImageCommand;

            if (show2DImageCommand != null)
            {
                Show2DImage(show2DImageCommand);
                return;
            }

            var show2DMessageCommand = command as Show2DMessageCommand;

            if (show2DMessageCommand != null)
            {
                Show2DMessage(show2DMessageCommand);
                return;
            }

            var pdf2DImageCommand = command as Show2DPdfCommand;

            if (pdf2DImageCommand != null)
            {
                Show2DPdf(pdf2DImageCommand);
                return;
            }

            if (spawnables2DManager != null && spawnables2DManager.CreateSpawnable(command))
            {
                return;
            }

            Debug.LogWarning("Unsupported command type " + command.GetType().Name + " in CreateSceneObject");
        }

        /// <summary>
        /// Hides by the same type order as CreateSceneObject, with the spawnables manager last and
        /// a logged warning for anything it does not handle.
        /// </summary>
        public override void DestroySceneObject(BaseCommand command)
        {
            if (command is Show2DImageCommand)
            {
                Hide2DImage();
                return;
            }

            if (command is Show2DMessageCommand)
            {
                Hide2DMessage();
                return;
            }

            if (command is Show2DPdfCommand)
            {
                Hide2DPdf();
                return;
            }

            if (spawnables2DManager != null && spawnables2DManager.DestroySpawnable(command))
            {
                return;
            }

            Debug.LogWarning("Unsupported command type " + command.GetType().Name + " in CreateSceneObject");
        }

        /// <summary>
        /// Hides every kind of 2D element, including video, without releasing loaded content;
        /// FreeAll does the releasing.
        /// </summary>
        public override void Hide2DElements()
        {
            Hide2DImage();
            Hide2DMessage();
            Hide2DVideo();
            Hide2DPdf();

            if (spawnables2DManager != null)
            {
                spawnables2DManager.HideAll();
            }
        }

        /// <summary>
        /// Releases image, PDF and spawnable content; video is not handled here.
        /// </summary>
        public override void FreeAll()
        {
            FreeImage();
            FreePdf();

            if (spawnables2DManager != null)
            {
                spawnables2DManager.Free();
            }
        }
        #endregion
    }
}
