/*
 * Sends a confirmed photo to a remote recognizer and marks a checklist cell valid only when the
 * service approves it. Init binds one cell and one photo manager, and it first calls ResetAll, so
 * only the latest pair is listened to. Each photo event clears the cell's validity, and a
 * confirmed photo is posted with the stored step id. The answer comes back through
 * OnCompleteSendPhoto and OnReceivePhotoResult, which either validate the cell or cancel the
 * photo.
 */
using System.IO;
using Dorlenia;
using Dorlenia.HTTP;
using Dorlenia.UI;
using static Dorlenia.UI.PopupInstance;

public class AICheckManager
{
    static string URL_AI => Configuration.instance.config.aiCheckUrl;
    const string STEP_KEY = "step_id";
    const string IMAGE_STEP_KEY = "image_step";
    const string MIME_TYPE = "image/png";
    const string SUCCESS_RESULT = "OK";

    ChecklistPlayCellInputPhoto checklistPlayCell;
    InputPhotoManager photoManager;
    PostZallevelRecognizeActionRequest downloader;

    string stepValue = "";

    /// <summary>
    /// The assistantId is kept as the step_id field of every later upload.
    /// </summary>
    public void Init(ChecklistPlayCellInputPhoto checklistPlayCell, InputPhotoManager photoManager, string assistantId) {
        ResetAll();
        this.checklistPlayCell = checklistPlayCell;
        this.photoManager = photoManager;
        checklistPlayCell.isValid = false;
        stepValue = assistantId;
        photoManager.OnPhotoEvent.AddListener(AICheckPhoto);
    }

    public void ResetAll() {
        if (checklistPlayCell)
        {
            checklistPlayCell.isValid = false;
            checklistPlayCell = null;
        }

        if (photoManager)
        {
            photoManager.OnPhotoEvent.RemoveListener(AICheckPhoto);
            photoManager = null;
        }

        // The completion handler is detached before Stop, so a stopped request cannot reach
        // OnCompleteSendPhoto and act on a cell that was just cleared.
        if (downloader != null)
        {
            downloader.endEvent -= OnCompleteSendPhoto;
            downloader.Stop();
            downloader = null;
        }
    }

    /// <summary>
    /// Any new photo event invalidates the cell first, so an older approval never carries over to a
    /// replaced photo.
    /// </summary>
    private void AICheckPhoto() {
        checklistPlayCell.isValid = false;
        if (photoManager.isPhotoConfirmed) {
            SendPhoto();
        }
    }

    /// <summary>
    /// Builds a multipart POST with the step id and the PNG bytes read from FinalPathFile, and ties
    /// the progress popup to the running request.
    /// </summary>
    private void SendPhoto() {
        PostHTTPRequest postHTTPRequest = new PostHTTPRequest(URL_AI);
        postHTTPRequest.addField(STEP_KEY, stepValue);
        byte[] bytes = File.ReadAllBytes(photoManager.FinalPathFile);
        postHTTPRequest.addFileAsBinary(IMAGE_STEP_KEY, bytes, photoManager.PhotoName, MIME_TYPE);
        downloader = new PostZallevelRecognizeActionRequest(postHTTPRequest);
        downloader.verbose = false;
        downloader.endEvent += OnCompleteSendPhoto;

        PopupManager.mainPopup.Open("SENDING_PHOTO_AI", PopupManager.PopupType.progress, true);
        PopupManager.mainPopup.setPercentageProvider(downloader);
        downloader.Run(false);
    }

    void OnCompleteSendPhoto()
    {
        if (downloader.success)
        {
            string content = downloader.GetContent();
            UnityEngine.Debug.Log("json result: " + content);
            // JsonUtility fills fields by name, so the JSON keys must match the Response and
            // Result field names exactly.
            Response response = UnityEngine.JsonUtility.FromJson<Response>(content);
            OnReceivePhotoResult(response);
        }
        else
        {
            UnityEngine.Debug.LogError(downloader.errorMsg);
            PopupManager.mainPopup.Open("ERROR_SENDING_PHOTO_AI", PopupManager.PopupType.alert);
            photoManager.CancelPhoto();
        }
        // Clearing the field here lets ResetAll skip a request that has already ended.
        downloader = null;
    }

    void OnReceivePhotoResult(Response response)
    {
        UnityEngine.Debug.Log(string.Format("response result: {0} - photo ai result: {1}", response.success, response.result.step_status));
        // Both checks must pass: success true and step_status exactly "OK". Any other status, such
        // as "ok", fails and cancels the photo.
        if (response.success && response.result.step_status == SUCCESS_RESULT)
        {
            // The cell is only validated when the user presses OK on the success popup, not when
            // the response arrives.
            PopupManager.mainPopup.okAction += delegate
            {
                checklistPlayCell.isValid = true;
                checklistPlayCell.OnDataChange?.Invoke();
            };
            PopupManager.mainPopup.Open("SUCCESS_PHOTO_AI", PopupManager.PopupType.alert);
        }
        else
        {
            PopupManager.mainPopup.Open("FAIL_PHOTO_AI", PopupManager.PopupType.alert);
            photoManager.CancelPhoto();
        }
    }

    /// <summary>
    /// Of Result, only step_status is read here. The other fields are logged nowhere and are just
    /// deserialized.
    /// </summary>
    [System.Serializable]
    public class Response
    {
        public bool success;
        public Result result;
    }

    [System.Serializable]
    public class Result
    {
        public string execution_time;
        public string version;
        public string step_id;
        public string step_status;
    }
}
