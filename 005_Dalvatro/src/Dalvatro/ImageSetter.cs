/*
 * Manages one model's thumbnail in a UI panel: it shows either a placeholder or a preview, lets
 * the user pick a PNG through a file browser, and either keeps the pick as a local temp copy (when
 * there is no model data) or uploads it and reloads it from the local bundle folder. Init sets the
 * model and completion callback and loads the existing thumbnail, and SetRemoteImage later uploads
 * the temp copy once a model exists. Remote checks, uploads and deletions run as serial coroutines
 * that start with a login request, and the shared main popup shows their progress, choices and
 * errors. The shown texture, its sprite and any running texture read are shared state, and
 * StopPreview releases them before each new image and on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FrameS;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dorlenia;
using static Dorlenia.BaseCoroutine;
using Dorlenia.UI;

namespace Dalvatro
{
    public class ImageSetter : MonoBehaviour
    {
        [SerializeField]
        private GameObject imagePlaceholder;
        [SerializeField]
        private GameObject imageModelArea;
        [SerializeField]
        private Image imageModel;
        [SerializeField]
        private TMP_Text modelName;
        [SerializeField]
        private GameObject addButton;
        [SerializeField]
        private GameObject editButton;        
        [SerializeField]
        private GameObject deleteButton;
        [SerializeField]
        private bool forceDeleteButton;

        [SerializeField]
        private AbstractDownloaderConfiguration downloaderConfiguration;

        /// <summary>
        /// The texture now on screen. SetRemoteImage treats a non-null value as the sign that a
        /// temp image was picked. StopPreview destroys it, so callers must not keep using it after
        /// the image changes.
        /// </summary>
        public Texture2D loadedTexture { get; private set; }
        /// <summary>
        /// Null means no model exists yet: picked images go to the temp copy instead of being
        /// uploaded, and deleting removes only that temp copy.
        /// </summary>
        private ModelData modelData;
        /// <summary>
        /// Filled on the first browser open with a single PNG filter and reused afterwards.
        /// </summary>
        private List<SimpleFileBrowser.FileBrowser.Filter> fileExtFilters = new List<SimpleFileBrowser.FileBrowser.Filter>();
        /// <summary>
        /// Replaced by each Init or SetRemoteImage call. It runs after a successful upload, after a
        /// deletion, or straight away when SetRemoteImage has nothing to upload. Failed remote
        /// steps only show an alert and do not invoke it.
        /// </summary>
        UnityAction completedAction;

        const string TEMP_MODEL_IMAGE = "tempModelImage";
        const string PATH_FOLDER = "AddMultimediaPathFolder";
        /// <summary>
        /// Size limit in bytes. MediaSelectSuccess uses &gt;=, so a file of exactly 20000000 bytes
        /// is already rejected.
        /// </summary>
        const long MAX_FILE_SIZE = 20000000L;

        /// <summary>
        /// The texture read in progress, if any. Its endEvent clears the field, and StopPreview
        /// stops it before another load or image takes its place.
        /// </summary>
        private ReadTextureCoroutine iconLoader;

        #region public methods
        /// <summary>
        /// Stops any pending read and destroys the sprite and texture this component created.
        /// </summary>
        void OnDestroy()
        {
            StopPreview();
        }

        /// <summary>
        /// Resets the buttons and preview, then picks the image source. With no model or an empty
        /// thumbFileName it shows the placeholder. A supplied previewSprite is shown directly.
        /// Otherwise the thumbnail file is read from persistentBundlePath.
        /// </summary>
        public void Init(ModelData modelData, UnityAction completedAction = null, Sprite previewSprite = null)
        {
            this.completedAction = completedAction;
            this.modelData = modelData;

            // The name label is filled only when there is model data to read it from.
            if (modelName != null && modelData != null)
            {
                this.modelName.text = modelData.displayName;
            }

            if (deleteButton != null) deleteButton.SetActive(false);

            ShowDefaultPreview();

            if ((modelData == null) || string.IsNullOrEmpty(modelData.thumbFileName))
            {
                SetImage((Texture2D)null);
            }
            else
            {
                if(previewSprite != null)
                {
                    SetImage(previewSprite);
                }
                else
                {
                    FetchLocalImage(modelData.thumbFileName);
                }
            }
        }

        /// <summary>
        /// Uploads the temp copy under modelData.thumbFileName only when a texture is loaded and
        /// the temp file still exists. Every other case just invokes the callback. In the upload
        /// case, Upload invokes completedAction itself after the image has been reloaded.
        /// </summary>
        public void SetRemoteImage(ModelData modelData, UnityAction completedAction = null)
        {
            this.modelData = modelData;
            this.completedAction = completedAction;

            if (loadedTexture != null)
            {
                // Same fixed temp location that SaveTempImage writes and DeleteTempImage removes.
                var fullPath = Path.Combine(GenericSettings<Configuration>.instance.tempModelsPath, TEMP_MODEL_IMAGE+".png");
                var file = new FileInfo(fullPath);
                if (file.Exists)
                {
                    Upload(fullPath, modelData.thumbFileName);
                }
                else
                {
                    completedAction?.Invoke();
                }
            }
            else
            {
                completedAction?.Invoke();
            }
        }
        #endregion

        #region model image
        /// <summary>
        /// Acts only when both buttons are assigned. add=true shows Add and hides Edit, and
        /// add=false does the reverse.
        /// </summary>
        private void SetAddEdit(bool add)
        {
            if ((addButton != null) && (editButton != null))
            {
                addButton.SetActive(add);
                editButton.SetActive(!add);
            }
        }

        /// <summary>
        /// Does nothing while a browser dialog is already open, so repeated clicks cannot stack
        /// dialogs.
        /// </summary>
        public void OnOpenFileBrowser()
        {
            if (!FileBrowser.IsOpen)
            {

                string startFolder = string.Empty;
                if (PlayerPrefs.HasKey(PATH_FOLDER))
                {
                    // PATH_FOLDER is stored with a trailing separator, so GetDirectoryName returns
                    // that folder itself. For example, "C:\imgs\" gives "C:\imgs".
                    startFolder = Path.GetDirectoryName(PlayerPrefs.GetString(PATH_FOLDER, string.Empty));
                }

                if (fileExtFilters.Count == 0)
                {
                    fileExtFilters.Add(new SimpleFileBrowser.FileBrowser.Filter("PNG", ".png"));
                }

                FileBrowser.SetFilters(false, fileExtFilters);
                FileBrowser.ShowLoadDialog(MediaSelectSuccess, null,
                    FileBrowser.PickMode.Files, false, startFolder, null, "Load", "Select");
            }
        }
        #endregion

        #region buttons callback
        /// <summary>
        /// Without model data nothing exists remotely, so the temp copy is removed and the view
        /// cleared at once. With a model, DeleteMedia runs only after the user confirms in the
        /// choice popup.
        /// </summary>
        public void OnDeleteImage()
        {
            if (modelData == null)
            {
                DeleteTempImage();
                StopPreview();
                SetImage((Texture2D)null);
                completedAction?.Invoke();
                return;
            }
            PopupManager.mainPopup.yesAction += delegate ()
            {
                DeleteMedia(GenericSettings<Configuration>.instance.persistentBundlePath, modelData.thumbFileName);
            };
            PopupManager.mainPopup.Open("DELETE_MODEL_IMAGE", PopupManager.PopupType.choice);
        }

        #endregion

        /// <summary>
        /// Only the first path is read, because the dialog is opened for a single file. The waiting
        /// popup opened here is replaced by an alert on rejection or a missing file. For a temp
        /// pick it is closed after the preview loads, and for a model it is replaced by the upload
        /// popups.
        /// </summary>
        private void MediaSelectSuccess(string[] filePaths)
        {
            PopupManager.mainPopup.Open("IMPORTING_FILE", PopupManager.PopupType.waiting);
            var multimediaFullPath = filePaths[0];
            FileInfo info = new FileInfo(multimediaFullPath);
            if(info.Exists)
            {
                if(info.Length >= MAX_FILE_SIZE)
                {
                    Debug.Log("MediaSelectSuccess blocked, chosen file is too large");
                    var maxSize = NumberFormatUtility.PrettyFormatByteSize(MAX_FILE_SIZE, 0, true);
                    PopupManager.mainPopup.Open(TextManager.Translate("FILE_LESS_THAN", maxSize), PopupManager.PopupType.alert);
                    return;
                }
                var directory = FileBrowserHelpers.GetDirectoryName(multimediaFullPath);
                var multimediaName = FileBrowserHelpers.GetFilename(multimediaFullPath);
                // Appending the separator lets OnOpenFileBrowser's GetDirectoryName return this
                // folder rather than its parent, e.g. "C:\imgs" + "\" instead of falling back to
                // "C:\".
                directory += Path.DirectorySeparatorChar;
                PlayerPrefs.SetString(PATH_FOLDER, directory);
                var newPath = Path.Combine(directory, multimediaName);
                if(modelData == null)
                {
                    SaveTempImage(newPath);
                    FetchLocalImage(newPath,()=> PopupManager.mainPopup.Close(false));
                } else
                {
                    // The picked file is uploaded under the model's thumbFileName, not under its
                    // own file name.
                    UploadFile(newPath, modelData.thumbFileName);
                }
            } else
            {
                Debug.LogError("MediaSelectSuccess failed, chosen file does not exist");
                PopupManager.mainPopup.Open("FILE_NOT_FOUND", PopupManager.PopupType.alert);
            }
        }

        /// <summary>
        /// Logs in and fetches the remote model list first. If the target name is already taken,
        /// the upload waits for the user to confirm an overwrite; otherwise it starts at once.
        /// </summary>
        private void UploadFile(string multimediaFullPath, string validatedName)
        {
            var coroutine = new SerialCoroutine();

            RemoteListRequest remoteListRequest = new RemoteListRequest(GenericSettings<Configuration>.instance.DynamicModelListUrl);
            coroutine.AddChildCoroutine(new LoginRequest());
            coroutine.AddChildCoroutine(remoteListRequest);

            coroutine.successEvent += delegate ()
            {
                if (CheckNameAlreadyUsed(remoteListRequest.GetContent(), validatedName))
                {
                    PopupManager.mainPopup.yesAction += delegate ()
                    {
                        Upload(multimediaFullPath, validatedName);
                    };
                    PopupManager.mainPopup.Open("OVERWRITE_MODEL_IMAGE", PopupManager.PopupType.choice);
                }
                else
                {
                    Upload(multimediaFullPath, validatedName);
                }
            };

            coroutine.failureEvent += delegate (int erroreCode, string errorMsg) {
                Debug.LogError("Uploading model image failure : " + errorMsg);
                PopupManager.mainPopup.Open("ERROR_UPDATING_IMAGE", PopupManager.PopupType.alert);
            };

            coroutine.Run(false);
        }

        /// <summary>
        /// Case-insensitive with invariant culture, so "Pump.PNG" matches an entry whose cleanName
        /// is "pump.png". An empty list gives false.
        /// </summary>
        private bool CheckNameAlreadyUsed(SerializableFileList list, string nameToCheck)
        {
            return list.list.Any(e => string.Equals(e.cleanName, nameToCheck, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Runs the steps in order: login, read the file bytes, post them to the thumbnail upload
        /// URL under validatedName with a platform parameter, then a check-and-load step for this
        /// model's required files into persistentBundlePath. On success the thumbnail is read back
        /// by name from that folder before the popup closes, the callback runs and the dialog
        /// hides.
        /// </summary>
        private void Upload(string multimediaFullPath, string validatedName)
        {
            var coroutine = new SerialCoroutine();

            PopupManager.mainPopup.Open("UPLOADING_FILE", PopupManager.PopupType.progress);
            // The progress popup takes its percentage from the serial coroutine, so it covers all
            // queued steps.
            PopupManager.mainPopup.setPercentageProvider(coroutine);

            coroutine.AddChildCoroutine(new LoginRequest());

            // The same provider is queued as a step and handed to the uploader, so the bytes are
            // read before the upload step runs.
            CoroutineProvider<byte[]> binaryProvider = new ReadBinaryFileThread(multimediaFullPath);
            coroutine.AddChildCoroutine(binaryProvider);

            BinaryFileUploader uploader = new BinaryFileUploader(GenericSettings<Configuration>.instance.ModelThumbUploadUrl, validatedName, binaryProvider);
            uploader.AddPostParameter("platform", "Windows");
            coroutine.AddChildCoroutine(uploader);

            // The dependency check covers only the current model.
            var modelList = new List<ModelData>()
            {
                this.modelData
            };
            AbstractRequiredModelFilesProvider modelFilesDependencies=downloaderConfiguration.CreateRequiredModelFilesProvider(modelList);

            CheckAndLoadCoroutine checkLoad = new CheckAndLoadCoroutine(null, GenericSettings<Configuration>.instance.DynamicModelListUrl, GenericSettings<Configuration>.instance.DynamicModelDownloadUrl
                , GenericSettings<Configuration>.instance.persistentBundlePath
                , modelFilesDependencies
            );
            coroutine.AddChildCoroutine(checkLoad);

            coroutine.successEvent += delegate ()
            {
                // The popup is closed and the dialog hidden once the local file read has finished,
                // whether it loaded or failed.
                FetchLocalImage(validatedName, () =>
                {
                    PopupManager.mainPopup.Close(false);
                    completedAction?.Invoke();
                    FileBrowser.HideDialog(false);
                });
                
            };

            // On failure the progress popup is replaced by an alert, and completedAction is not
            // invoked.
            coroutine.failureEvent += delegate(int errorCode, string errorMsg) {
                Debug.LogError(errorMsg);
                PopupManager.mainPopup.Open("ERROR_IMPORT", PopupManager.PopupType.alert);
            };

            coroutine.Run(false);
        }

        /// <summary>
        /// Asks the remote list whether the file exists there. If it does, it is deleted remotely
        /// and then locally; if not, only the local copy is removed.
        /// </summary>
        private void DeleteMedia(string localBasePath, string fileName)
        {
            PopupManager.mainPopup.Open("DELETING_FILE", PopupManager.PopupType.waiting);

            var coroutine = new SerialCoroutine();
            RemoteListRequest remoteListRequest = new RemoteListRequest(GenericSettings<Configuration>.instance.DynamicModelListUrl);
            coroutine.AddChildCoroutine(new LoginRequest());
            coroutine.AddChildCoroutine(remoteListRequest);

            coroutine.successEvent += delegate ()
            {
                if (CheckNameAlreadyUsed(remoteListRequest.GetContent(), fileName))
                {
                    DeleteRemoteMedia(localBasePath, fileName);
                }
                else
                {
                    DeleteLocalMedia(localBasePath, fileName);
                }
            };

            coroutine.failureEvent += delegate (int erroreCode, string errorMsg) {
                Debug.LogError("Deleting model image failure : " + errorMsg);
                PopupManager.mainPopup.Open("ERROR_DELETING_IMAGE", PopupManager.PopupType.alert);
            };

            coroutine.Run(false);
        }

        /// <summary>
        /// The local copy is removed only after the remote deletion succeeds. A remote failure
        /// leaves both copies and shows an alert.
        /// </summary>
        private void DeleteRemoteMedia(string localBasePath, string fileName)
        {
            var coroutine = new SerialCoroutine();
            coroutine.AddChildCoroutine(new LoginRequest());
            coroutine.AddChildCoroutine(new RemoteModelFileDeleter(fileName));

            coroutine.successEvent += delegate ()
            {
                DeleteLocalMedia(localBasePath, fileName);
            };

            coroutine.failureEvent += delegate (int erroreCode, string errorMsg) {
                Debug.LogError("Deleting model image failure : " + errorMsg);
                PopupManager.mainPopup.Open("ERROR_DELETING_IMAGE", PopupManager.PopupType.alert);
            };

            coroutine.Run(false);
        }

        /// <summary>
        /// A missing file is skipped and IO errors are only logged, so the preview is still cleared
        /// and completedAction still runs.
        /// </summary>
        private void DeleteLocalMedia(string localBasePath, string fileName)
        {
            try
            {
                FileInfo file = new FileInfo(Path.Combine(localBasePath, fileName));
                if (file.Exists)
                {
                    file.Delete();
                }
            } catch (IOException ex)
            {
                Debug.LogError("Error deleting local Media. " + ex.Message);
            }

            StopPreview();
            SetImage((Texture2D)null);
            PopupManager.mainPopup.Close(false);
            completedAction?.Invoke();
        }
        #region preview
        private void ShowDefaultPreview()
        {
            this.imagePlaceholder.SetActive(true);
            this.imageModelArea.SetActive(false);
            SetAddEdit(true);
            if (deleteButton != null) deleteButton.SetActive(false);
        }

        /// <summary>
        /// The delete button appears when the inspector flag forces it or when remote deletion
        /// reports it is available.
        /// </summary>
        private void ShowPreviewImage()
        {
            this.imagePlaceholder.SetActive(false);
            this.imageModelArea.SetActive(true);
            SetAddEdit(false);
            if (deleteButton != null)
                deleteButton.SetActive(forceDeleteButton || RemoteModelFileDeleter.IsDeleteAvailable());
        }

        /// <summary>
        /// The component takes ownership of a non-null texture and wraps it in a full-size sprite
        /// with a centred pivot at 100 pixels per unit.
        /// </summary>
        private void SetImage(Texture2D texture)
        {
            var noimmage = (texture == null);
            this.imagePlaceholder.SetActive(noimmage);
            this.imageModelArea.SetActive(!noimmage);

            // Must run before loadedTexture is assigned, because StopPreview destroys
            // loadedTexture. In the other order the new texture would be destroyed.
            StopPreview();

            this.loadedTexture = texture;
            if (noimmage)
            {
                ShowDefaultPreview();
            }
            else
            {
                Sprite s = Sprite.Create(this.loadedTexture, new Rect(0, 0, this.loadedTexture.width, this.loadedTexture.height), new Vector2(0.5f, 0.5f), 100.0f);
                this.imageModel.sprite = s;
                ShowPreviewImage();
            }
        }
        /// <summary>
        /// The sprite's texture becomes loadedTexture, so a later StopPreview destroys both the
        /// sprite and its texture.
        /// </summary>
        private void SetImage(Sprite sprite)
        {
            var noimmage = (sprite == null);
            this.imagePlaceholder.SetActive(noimmage);
            this.imageModelArea.SetActive(!noimmage);

            StopPreview();

            loadedTexture = sprite.texture;
            if (noimmage)
            {
                ShowDefaultPreview();
            }
            else
            {
                this.imageModel.sprite = sprite;
                ShowPreviewImage();
            }
        }

        /// <summary>
        /// Loads the image by name from persistentBundlePath. A full path also works, because
        /// Path.Combine returns the second argument when it is rooted. The callback runs on success,
        /// when the file is missing, and when the read fails.
        /// </summary>
        private void FetchLocalImage(string validatedName, BaseCoroutine.VoidFunc callback = null)
        {
            // An empty name clears the preview, closes the main popup and still runs the callback,
            // so callers waiting on it are not left hanging.
            if (string.IsNullOrEmpty(validatedName))
            {
                Debug.Log("Cannot fetch image with no name");
                SetImage((Texture2D)null);
                PopupManager.mainPopup.Close(false);

                if (callback != null)
                {
                    callback();
                }

                return;
            }

            ShowDefaultPreview();

            // Stops any earlier read so two loads cannot both write into the preview.
            StopPreview();
            var filePath = Path.Combine(GenericSettings<Configuration>.instance.persistentBundlePath,validatedName);
            FileInfo file = new FileInfo(filePath);
            if (file.Exists)
            {
                this.iconLoader = new ReadTextureCoroutine(filePath);
                this.iconLoader.successEvent += delegate ()
                {
                    Texture2D texture = this.iconLoader.GetContent();
                    SetImage(texture);
                    if (callback != null)
                    {
                        callback();
                    }
                };
                this.iconLoader.failureEvent += delegate (int errorCode, string message)
                {
                    ShowDefaultPreview();
                    Debug.LogError(message);
                    if (callback != null)
                    {
                        callback();
                    }
                };
                this.iconLoader.endEvent += delegate ()
                {
                    // Clears the field once the read ends, so StopPreview does not stop a finished
                    // loader.
                    this.iconLoader = null;
                };

                this.iconLoader.Run(false);
            }
            else
            {
                // A missing file shows the placeholder instead of an error, and the callback still
                // runs.
                SetImage((Texture2D)null);
                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Copies the pick to the single fixed temp name and overwrites any previous pick. The
        /// folder is created when needed, and nothing happens if the source is gone.
        /// </summary>
        private void SaveTempImage(string multimediaFullPath)
        {
            FileInfo file = new FileInfo(multimediaFullPath);
            if (file.Exists)
            {
                var destDir = GenericSettings<Configuration>.instance.tempModelsPath;
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }
                file.CopyTo(Path.Combine(destDir, TEMP_MODEL_IMAGE+".png"), true);
            }
        }

        private void DeleteTempImage()
        {
            var path = Path.Combine(GenericSettings<Configuration>.instance.tempModelsPath, TEMP_MODEL_IMAGE+".png");
            FileInfo file = new FileInfo(path);
            if (file.Exists)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Releases everything tied to the current image: the running read, the sprite and the
        /// texture.
        /// </summary>
        private void StopPreview()
        {
            if (this.iconLoader != null)
            {
                this.iconLoader.Stop();
                this.iconLoader = null;
            }

            var oldSprite = imageModel.sprite;
            // The sprite is detached from the Image before it is destroyed, so the Image never
            // points at a destroyed sprite.
            imageModel.sprite = null;            

            Destroy(oldSprite);

            //Destroy loaded texture if present
            Destroy(loadedTexture);
            loadedTexture = null;
        }
        #endregion
    }

}
