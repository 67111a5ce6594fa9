/*
 * Drives the multimedia browser panel: it lists remote files, filters them by search text and
 * media type, and imports a local file to the server. RefreshList copies the remote file list held
 * by MultimediaBrowser into multimediaDataList inside a DelegateThread. When that succeeds,
 * HandleFilter builds multimediaListToShow, which MultimediaScroller reads by index to draw its
 * rows. Search edits and the type toggles of the MultimediaFilter children rerun HandleFilter, and
 * each run stops the one before it. An import passes through OnUploadMedia, CacheFileToUpload,
 * UploadFile and Upload; the last step requests a fresh remote list that carries the uploaded
 * name.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using FrameS;
using SimpleFileBrowser;
using Dorlenia.UI;
using WebSocketSharp;

namespace Dalvatro
{
    public class MultimediaBrowserUI : MultimediaUIAbstract
    {
        [SerializeField]
        private Image logoImage;

        [SerializeField]
        private LayoutElement logoLayoutElement;

        [SerializeField]
        private Transform filtersContent;

        [SerializeField]
        private MultimediaFilter multimediaFilterPrefab;

        [SerializeField]
        private TMP_InputField searchField;

        [SerializeField]
        private MultimediaScroller multimediaScroller;

        /// <summary>
        /// Holds one filter per MultimediaType except PDF, rebuilt by TypeFilterInit. Entries whose
        /// type has no filter here never pass FilterCoroutine.
        /// </summary>
        private List<MultimediaFilter> typeFilters = new List<MultimediaFilter>();
        /// <summary>
        /// The full, unfiltered entries built by RefreshList, one per remote file, in the remote
        /// list's order.
        /// </summary>
        private List<MultimediaData> multimediaDataList = new List<MultimediaData>();

        /// <summary>
        /// The filtered subset that MultimediaScroller reads for its cell count and its rows.
        /// FilterCoroutine swaps in a new list object rather than editing this one.
        /// </summary>
        public List<MultimediaData> multimediaListToShow = new List<MultimediaData>();

        private List<FileBrowser.Filter> fileExtFilters = new List<FileBrowser.Filter>();

        /// <summary>
        /// At most one filter run and one list build are held at a time. Starting a new one stops
        /// the previous one, and each field is set to null when its run ends.
        /// </summary>
        private BaseCoroutine filterThread;
        private BaseCoroutine initListThread;

        /// <summary>
        /// PlayerPrefs key that holds the folder of the last imported file, stored with a trailing
        /// separator.
        /// </summary>
        private const string PATH_FOLDER = "AddMultimediaPathFolder";
        /// <summary>
        /// Upload size limit in bytes. CacheFileToUpload accepts only files strictly smaller than
        /// this, and reports the limit to the user as 2 GB.
        /// </summary>
        private const long MAX_FILE_SIZE = 2000000000L;

        /// <summary>
        /// Name to select after the next filter run finishes. RefreshList sets it, and HandleFilter
        /// clears it after one attempt, whether or not the file is found.
        /// </summary>
        private string fileNameToSelect;

        // Awake, not Start: OnEnable asks for the list, which offline may come back and be filtered at once.
        private void Awake()
        {
            if (LazyCreateSingleton<UserManager>.instance.companyLogo != null && logoImage != null)
            {
                SetLogo(LazyCreateSingleton<UserManager>.instance.companyLogo);
            }

            TypeFilterInit();
        }

        /// <summary>
        /// Each activation asks MultimediaBrowser for a fresh remote list and resizes the logo once
        /// layout has run.
        /// </summary>
        private void OnEnable()
        {
            SingleAccessPoint<MultimediaBrowser>.instance.RefreshListRemote(null);
            StartCoroutine(AdaptImage());
        }

        public void SetLogo(Sprite logo)
        {
            logoImage.sprite = logo;
        }

        public override void Open()
        {
            gameObject.SetActive(true);
        }

        public override void Close()
        {
            SingleAccessPoint<MultimediaBrowser>.instance.Close();
            gameObject.SetActive(false);
        }

        public override void ClearList()
        {
            multimediaDataList.Clear();
            multimediaListToShow.Clear();
        }

        /// <summary>
        /// Finds the matching entry by reference, sets its flag, and redraws the rows while keeping
        /// the current scroll position. The same object can also sit in multimediaListToShow, so
        /// its visible row picks up the change.
        /// </summary>
        public override void EntryAvailability(MultimediaData multimediaData, bool available)
        {
            var data = multimediaDataList.FirstOrDefault(d => d == multimediaData);
            data.available = available;
            multimediaScroller.RefreshDataWithoutScroll();
        }

        /// <summary>
        /// Stores the name for HandleFilter, empties both lists and stops any build in progress
        /// before starting a new one, so entries from two builds never mix.
        /// </summary>
        public override void RefreshList(string fileNameToSelect = null)
        {
            this.fileNameToSelect = fileNameToSelect;
            ClearList();
            initListThread?.Stop();
            initListThread = new DelegateThread(() =>
            {

                foreach (SerializableFileListEntry file in SingleAccessPoint<MultimediaBrowser>.instance.remoteFileList.list)
                {
                    MultimediaData newMultimediaData = new MultimediaData();
                    newMultimediaData.fileEntry = file;
                    // The type comes from the file's clean name. Availability reflects whether the
                    // file exists and is current in the shared folder, and rows with available
                    // false show the download icon in MultimediaElem.
                    newMultimediaData.type = MultimediaTypeUtils.GetType(newMultimediaData.fileEntry.cleanName);

                    newMultimediaData.available = newMultimediaData.fileEntry.ExistsAndIsUpdated(GenericSettings<Configuration>.instance.sharedPath, false, false);

                    multimediaDataList.Add(newMultimediaData);
                }
            });

            // When the build succeeds, the new list is filtered straight away.
            initListThread.successEvent += HandleFilter;
            // Clearing the field on end makes the null-conditional Stop in the next RefreshList
            // skip runs that have already finished.
            initListThread.endEvent += delegate 
            { 
                initListThread = null;
            };
            initListThread.Run();
        }

        public void OnSearchInputChange()
        {
            HandleFilter();
        }

        /// <summary>
        /// Restores the default view: empty search text and only the ALL filter on, which shows
        /// every type that has a filter.
        /// </summary>
        public void ClearInput()
        {
            searchField.text = string.Empty;
            foreach (var filter in typeFilters)
            {
                filter.SetToggle(filter.multimediaType == MultimediaType.ALL);
            }
            HandleFilter();
        }

        /// <summary>
        /// MultimediaFilter.OnClick calls this after flipping its own toggle. If the clicked filter
        /// now reads on, nothing changes and no refilter runs. Otherwise every filter of its type
        /// is turned on and all others off, leaving a single type choice active, and the list is
        /// refiltered.
        /// </summary>
        public void ToggleMultimediaType(MultimediaFilter filter)
        {
            if(filter.GetToggle()) return;

            if(typeFilters.Count == 0)
            {
                Debug.LogError("Filter list is empty!");
                return;
            }
            foreach (var x in typeFilters)
            {
                x.SetToggle(x.multimediaType == filter.multimediaType);
            }
            HandleFilter();
        }

        /// <summary>
        /// Opens the file picker only when none is already open. It starts in the folder of the
        /// last import if one was saved, and builds the extension filters on first use.
        /// </summary>
        public void OnUploadMedia()
        {
            if(FileBrowser.IsOpen)
                return;

            var source = string.Empty;
            if (PlayerPrefs.HasKey(PATH_FOLDER))
            {
                // The stored path ends with a separator, so GetDirectoryName returns that folder
                // itself rather than its parent: a stored "media/clips/" yields the clips folder.
                source = Path.GetDirectoryName(PlayerPrefs.GetString(PATH_FOLDER, string.Empty));
            }

            if (fileExtFilters.Count == 0)
            {
                InitFileExtFilters();
            }

            FileBrowser.SetFilters(false, fileExtFilters);
            // The picker allows a single file with no multi-selection, and on confirm
            // CacheFileToUpload receives the chosen paths.
            FileBrowser.ShowLoadDialog(CacheFileToUpload, null, FileBrowser.PickMode.Files, false, source, null, "Load", "Select");
        }

        /// <summary>
        /// Restarts filtering from scratch. The success handler reloads the scroller and then, if
        /// RefreshList left a name pending, selects the first visible entry with that clean name.
        /// If the current filters hide that entry or it is absent, the handler logs an error
        /// instead.
        /// </summary>
        private void HandleFilter()
        {
            filterThread?.Stop();
            filterThread = new DelegateThread(FilterCoroutine);

            filterThread.successEvent += delegate 
            {
                multimediaScroller.enhancedScroller.ReloadData();

                if(fileNameToSelect != null)
                {
                    MultimediaData data = multimediaListToShow.FirstOrDefault(x => x.fileEntry.cleanName == fileNameToSelect);

                    if(data != null)
                    {
                        SingleAccessPoint<MultimediaBrowser>.instance.OnSelectMultimedia(data, true);
                    }
                    else
                    {
                        Debug.LogError("File to select not found in HandleFilter. Filename: " + fileNameToSelect);
                    }
                    fileNameToSelect = null;
                }
            };
            filterThread.endEvent += delegate 
            { 
                filterThread = null;
            };
            filterThread.Run();
        }

        /// <summary>
        /// Builds the set of allowed types, then matches each entry against that set and the search
        /// text. With ALL on, every non-ALL filter's type is allowed whatever its own toggle says;
        /// otherwise only the toggled non-ALL types are allowed. With no toggle on, the set is
        /// empty and so is the result.
        /// </summary>
        private void FilterCoroutine()
        {
            var textFilter = searchField.text.ToLowerInvariant();
            var typesFilter = new List<MultimediaType>();
            var allFilter = typeFilters.FirstOrDefault(x => x.multimediaType == MultimediaType.ALL);
            if (allFilter != null && allFilter.GetToggle())
            {
                foreach (var filter in typeFilters)
                {
                    if (filter.multimediaType != MultimediaType.ALL)
                    {
                        typesFilter.Add(filter.multimediaType);
                    }
                }
            }
            else
            {
                foreach (var filter in typeFilters)
                {
                    if(filter.multimediaType != MultimediaType.ALL && filter.GetToggle())
                        typesFilter.Add(filter.multimediaType);
                }
            }
            

            List<MultimediaData> result = new List<MultimediaData>();
            foreach (var media in multimediaDataList)
            {
                // Matches a substring without regard to case by lowercasing both sides, so the
                // search "Cat" matches "Black_Cat.png". An empty search lets every entry through
                // to the type check.
                if (textFilter.IsNullOrEmpty() || media.fileEntry.cleanName.ToLowerInvariant().Contains(textFilter))
                {
                    if (typesFilter.Contains(media.type))
                    {
                        result.Add(media);
                    }
                }
            }
            // The old list is emptied before the reference is replaced, so anything still holding
            // the old list sees it empty.
            multimediaListToShow.Clear();
            multimediaListToShow = result;
        }

        /// <summary>
        /// Destroys the existing filter objects, then creates one per MultimediaType value except
        /// PDF; only ALL starts switched on.
        /// </summary>
        private void TypeFilterInit()
        {
            FreeFilters();
            foreach (MultimediaType v in System.Enum.GetValues(typeof(MultimediaType)))
            {
                if(v == MultimediaType.PDF)
                    continue;

                MultimediaFilter filter = Instantiate(multimediaFilterPrefab, filtersContent);
                filter.Init(v, this, v == MultimediaType.ALL);
                typeFilters.Add(filter);
            }
        }

        /// <summary>
        /// Empties the search and the filters, and resets the show list to a new full copy of all
        /// entries. It then stops any running filter so that run cannot overwrite the copy.
        /// </summary>
        private void ResetPanel()
        {
            searchField.text = string.Empty;
            FreeFilters();
            multimediaListToShow = multimediaDataList.Where(e => true).ToList();
            filterThread?.Stop();
            filterThread = null;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, while the list is emptied at once, so the
        /// old objects are no longer referenced when new ones are added.
        /// </summary>
        private void FreeFilters()
        {
            foreach (Transform x in filtersContent)
            {
                Destroy(x.gameObject);
            }
            typeFilters.Clear();
        }

        /// <summary>
        /// Waiting until the end of the frame lets layout give the logo its final height. The
        /// preferred width is then derived from that height and the sprite.
        /// </summary>
        private IEnumerator AdaptImage()
        {
            yield return new WaitForEndOfFrame();
            var sprite = logoImage.sprite;
            if (sprite != null)
            {
                logoLayoutElement.preferredWidth = ImageUtils.CalculateHorizontalDim(((RectTransform)logoLayoutElement.transform).rect.height, sprite);
            }
        }

        /// <summary>
        /// Builds three picker filters in the order ALL, IMAGES, VIDEOS, each with its extension
        /// list sorted alphabetically and a translated label.
        /// </summary>
        private void InitFileExtFilters()
        {
            fileExtFilters.Clear();
            List<string> exts;

            exts = MultimediaTypeUtils.GetValidExtensions(MultimediaType.ALL);
            exts.Sort();
            fileExtFilters.Add(new FileBrowser.Filter(TextManager.Translate("ALL"), exts.ToArray()));
            
            exts = MultimediaTypeUtils.GetValidExtensions(MultimediaType.IMAGE);
            exts.Sort();
            fileExtFilters.Add(new FileBrowser.Filter(TextManager.Translate("IMAGES"), exts.ToArray()));
            
            exts = MultimediaTypeUtils.GetValidExtensions(MultimediaType.VIDEO);
            exts.Sort();
            fileExtFilters.Add(new FileBrowser.Filter(TextManager.Translate("VIDEOS"), exts.ToArray()));
        }

        /// <summary>
        /// Checks the picked file, remembers its folder for the next picker, and hands the full
        /// path and a sanitized name to UploadFile. If a check fails, an alert replaces the
        /// importing popup.
        /// </summary>
        private void CacheFileToUpload(string[] fPath)
        {
            PopupManager.mainPopup.Open("IMPORTING_FILE", PopupManager.PopupType.alert);
            // Only the first path is used, since OnUploadMedia turns multi-selection off.
            var sourcePath = fPath[0];

            var sourceFileInfo = new System.IO.FileInfo(sourcePath);
            if(sourceFileInfo.Exists)
            {
                // The comparison is strict, so a file of exactly 2,000,000,000 bytes is refused.
                if(sourceFileInfo.Length < MAX_FILE_SIZE)
                {
                    string sourceDir = FileBrowserHelpers.GetDirectoryName(sourcePath);
                    string fileName = FileBrowserHelpers.GetFilename(sourcePath);

                    sourceDir += Path.DirectorySeparatorChar;
                    PlayerPrefs.SetString(PATH_FOLDER, sourceDir);

                    string multimediaFullPath = Path.Combine(sourceDir, fileName);
                    string validatedName = ValidateFileName(fileName);

                    UploadFile(multimediaFullPath, validatedName);
                }
                else
                {
                    Debug.Log("CacheFileToUpload blocked, chosen file is too large");
                    PopupManager.mainPopup.Open(TextManager.Translate("FILE_LESS_THAN", "2 GB"), PopupManager.PopupType.alert);
                }
            }
            else
            {
                Debug.LogError("CacheFileToUpload failed, chosen file does not exist");
                PopupManager.mainPopup.Open("FILE_NOT_FOUND", PopupManager.PopupType.alert);
            }
        }

        /// <summary>
        /// Logs in and fetches the current remote list first, so a name clash can be checked before
        /// anything is sent. RemoteFileListRequest also stores that list in MultimediaBrowser as a
        /// side effect.
        /// </summary>
        private void UploadFile(string multimediaFullPath, string validatedName)
        {
            var seriCo = new SerialCoroutine();
            var fileInfo = new RemoteFileListRequest();

            seriCo.AddChildCoroutine(new LoginRequest(""));
            seriCo.AddChildCoroutine(fileInfo);

            seriCo.successEvent += delegate
            {
                // On a case-insensitive clash the user must confirm through the popup's yes
                // action; with no clash the upload starts at once.
                if (CheckNameAlreadyUsed(fileInfo.GetContent(), validatedName))
                {
                    PopupManager.mainPopup.yesAction += () => { Upload(multimediaFullPath, validatedName); };
                    PopupManager.mainPopup.Open("OVERWRITE_MEDIA_NAME", PopupManager.PopupType.choice);
                }
                else
                {
                    Upload(multimediaFullPath, validatedName);
                }
            };

            seriCo.failureEvent += delegate (int erroreCode, string errorMsg)
            {
                Debug.LogError("Uploading multimedia file failure : " + errorMsg);
                PopupManager.mainPopup.Open("ERROR_UPDATING_MEDIA_LIST", PopupManager.PopupType.alert);
            };
            
            seriCo.Run();
        }

        /// <summary>
        /// Runs login, file read, upload and a download of the same name in that order, and the
        /// whole chain drives the progress popup.
        /// </summary>
        private void Upload(string multimediaFullPath, string validatedName)
        {
            var seriCo = new SerialCoroutine();

            PopupManager.mainPopup.Open("UPLOADING_FILE", PopupManager.PopupType.progress);
            PopupManager.mainPopup.setPercentageProvider(seriCo);

            seriCo.AddChildCoroutine(new LoginRequest(""));

            var binaryReader = new ReadBinaryFileThread(multimediaFullPath);
            seriCo.AddChildCoroutine(binaryReader);
            // The uploader takes the reader instance, so it sends the bytes loaded by the
            // preceding step, together with the validated name and the "files" argument.
            seriCo.AddChildCoroutine(new BinaryFileUploader(GenericSettings<Configuration>.instance.uploadSharedFile, validatedName, binaryReader, "files"));

            // Fetches the uploaded file back by its validated name as the final step of the chain.
            seriCo.AddChildCoroutine(new SharedFileDownloader(validatedName, false, false));

            seriCo.successEvent += delegate 
            {
                // Requests a fresh remote list that carries the uploaded name, then closes the
                // file picker dialog.
                SingleAccessPoint<MultimediaBrowser>.instance.RefreshListRemote(validatedName);
                FileBrowser.HideDialog(false);
            };
            seriCo.failureEvent += delegate (int errorCode, string errorMsg)
            {
                Debug.LogError(errorMsg);
                PopupManager.mainPopup.Open("ERROR_IMPORT", PopupManager.PopupType.alert);
            };
            
            seriCo.Run();
        }

        /// <summary>
        /// Lowercases the extension, sanitizes the base name with '_' as the replacement character,
        /// and turns spaces into hyphens. For example, "My Clip.MP4" becomes "My-Clip.mp4" when
        /// GetValidFileName leaves those characters unchanged.
        /// </summary>
        private string ValidateFileName(string fileName)
        {
            var fileExt = Path.GetExtension(fileName).ToLowerInvariant();
            fileName = IOUtility.GetValidFileName(Path.GetFileNameWithoutExtension(fileName), '_').Replace(' ', '-') + fileExt;
            return fileName;
        }

        /// <summary>
        /// The check ignores case, so "clip.mp4" counts as used when the server already has
        /// "CLIP.MP4".
        /// </summary>
        private bool CheckNameAlreadyUsed(SerializableFileList list, string nameToCheck)
        {
            return list.list.Any(e => string.Equals(e.cleanName, nameToCheck, System.StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
