/*
 * Runs the capture flow for one photo entry through four buttons. Take starts the first webcam.
 * Capture freezes a frame into a readable texture. Confirm writes it as a PNG named after the
 * entry id into the save folder and records the file name with the checklist player. Redo restarts
 * the camera. The buttons follow the state: take, then capture, then redo plus confirm, then only
 * redo after confirming. isPhotoCaptured and isPhotoConfirmed are read by the photo cell, and
 * OnPhotoEvent fires on confirm and redo. Init must run before the buttons are used; SetPhoto
 * shows an already saved photo instead.
 */
using System.IO;
using Dalvatro;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Dalvatro.ProcedureChecklistResult;

public class InputPhotoManager : MonoBehaviour
{
    /// <summary>
    /// These are only the requested camera size; aspect ratios are always computed from the
    /// texture's real width and height.
    /// </summary>
    private const int RESOLUTION_WIDTH = 1280;
    private const int RESOLUTION_HEIGHT = 720;

    [SerializeField] AbstractDorleniaButton takePhotoButton;
    [SerializeField] AbstractDorleniaButton capturePhotoButton;
    [SerializeField] AbstractDorleniaButton redoButton;
    [SerializeField] AbstractDorleniaButton confirmButton;
    [SerializeField] RawImage photoPreview;

    [SerializeField] AspectRatioFitter aspectRatioPanel;
    [SerializeField] AspectRatioFitter aspectRatioPhoto;

    string idPhoto = "";
    string savePath = "";

    ChecklistPlayer checklistPlayer;
    WebCamTexture renderCameraTexture;
    Texture2D capturedPhoto;

    public bool isPhotoCaptured { get; private set; }
    public bool isPhotoConfirmed { get; private set; }

    /// <summary>
    /// Set when the camera starts so that Update keeps matching the layout to the live feed until a
    /// photo is captured.
    /// </summary>
    bool setNewAspectRatio;

    public UnityEvent OnPhotoEvent;

    /// <summary>
    /// Example: idPhoto "q7" gives "Photo_q7.png", so every retake for an entry writes to the same
    /// file.
    /// </summary>
    public string PhotoName => "Photo_" + idPhoto + ".png";

    public string FinalPathFile => Path.Combine(savePath, PhotoName);

    /// <summary>
    /// Button listeners are added here and removed in OnDestroy.
    /// </summary>
    private void Start()
    {
        takePhotoButton.OnClick.AddListener(StartTakingPhoto);
        capturePhotoButton.OnClick.AddListener(ShootPhoto);
        confirmButton.OnClick.AddListener(ConfirmPhoto);
        redoButton.OnClick.AddListener(RedoPhoto);
    }

    private void OnDestroy()
    {
        CleanupCamera();
        takePhotoButton.OnClick.RemoveListener(StartTakingPhoto);
        capturePhotoButton.OnClick.RemoveListener(ShootPhoto);
        confirmButton.OnClick.RemoveListener(ConfirmPhoto);
        redoButton.OnClick.RemoveListener(RedoPhoto);
    }

    void OnDisable()
    {
    }

    public void Init(string idPhoto, string savePath, ChecklistPlayer checklistPlayer)
    {
        this.idPhoto = idPhoto;
        this.savePath = savePath;
        this.checklistPlayer = checklistPlayer;

        // Only the take button is shown until the user starts the camera.
        SetButtonVisibility(true, false, false, false);
    }

    private void StartTakingPhoto()
    {
        SetButtonVisibility(false, true, false, false);
        SetupCamera();
        setNewAspectRatio = true;
    }

    private void Update()
    {
        // Avoid black photo from first frame
        if (setNewAspectRatio && (renderCameraTexture.didUpdateThisFrame && renderCameraTexture.isPlaying && !isPhotoCaptured))
        {
            // Waiting for didUpdateThisFrame makes the resize use the size of a real camera frame.
            SetAspectRatio(renderCameraTexture.width, renderCameraTexture.height);
        }
    }

    private void ShootPhoto()
    {
        // The frame is copied from photoPreview.texture, which is the webcam texture at this
        // point. The buttons switch even when the guard below skips the capture.
        SetAspectRatio(renderCameraTexture.width, renderCameraTexture.height);
        SetButtonVisibility(false, false, true, true);

        if (renderCameraTexture.isPlaying && !isPhotoCaptured)
        {
            capturedPhoto = TextureToTexture2D(photoPreview.texture, renderCameraTexture.videoRotationAngle);
            renderCameraTexture.Stop();
            photoPreview.texture = capturedPhoto;
            // Scale is reset because any 180 degree flip is already baked into the copy, so the
            // preview must not flip it again.
            photoPreview.transform.localScale = new Vector3(1, 1, 1);
            isPhotoCaptured = true;
        }
    }

    private void ConfirmPhoto()
    {
        // Confirming with no captured frame does nothing.
        if (!isPhotoCaptured || capturedPhoto == null) return;

        string name = PhotoName;
        string fullTargetPath = FinalPathFile;

        // CreateDirectory does nothing when the folder already exists; the old file is deleted so
        // a retake replaces it.
        Directory.CreateDirectory(savePath);

        if (File.Exists(fullTargetPath))
        {
            File.Delete(fullTargetPath);
        }

        File.WriteAllBytes(fullTargetPath, capturedPhoto.EncodeToPNG());

        isPhotoConfirmed = true;

        // Only the file name is recorded; the folder is known through savePath.
        checklistPlayer.AddToChecklistResults(new()
        {
            key = idPhoto,
            value = name
        });

        OnPhotoEvent?.Invoke();

        // After confirming, only redo stays visible.
        SetButtonVisibility(false, false, true, false);
    }

    private void RedoPhoto()
    {
        // Redo reuses the same WebCamTexture, clears both flags, and fires OnPhotoEvent so a
        // required cell stops counting as filled.
        if (!isPhotoCaptured) return;

        SetupCamera();
        isPhotoCaptured = false;
        isPhotoConfirmed = false;

        OnPhotoEvent?.Invoke();

        SetButtonVisibility(false, true, false, false);
    }

    /// <summary>
    /// Clears only the confirmed flag and keeps the captured frame, showing redo and confirm again.
    /// </summary>
    public void CancelPhoto()
    {
        isPhotoConfirmed = false;
        SetButtonVisibility(false, false, true, true);
    }

    /// <summary>
    /// Marks an existing texture as captured and confirmed without writing a file or recording a
    /// result. The redo button appears only when canRetakePhoto is true.
    /// </summary>
    public void SetPhoto(Texture2D texture, bool canRetakePhoto)
    {
        SetAspectRatio(texture.width, texture.height);
        photoPreview.texture = texture;
        isPhotoCaptured = true;
        isPhotoConfirmed = true;

        SetButtonVisibility(false, false, canRetakePhoto, false);
    }

    /// <summary>
    /// Both fitters get the same ratio, for example 1280 / 720 = 1.777. A camera angle of 0 shows
    /// the preview as is and 180 mirrors both axes; other angles keep the current scale.
    /// </summary>
    private void SetAspectRatio(float width, float height)
    {
        var newAspectRatio = width / height;
        aspectRatioPanel.aspectRatio = newAspectRatio;
        aspectRatioPhoto.aspectRatio = newAspectRatio;

        if (renderCameraTexture != null)
        {
            if (renderCameraTexture.videoRotationAngle == 0)
            {
                photoPreview.transform.localScale = new Vector3(1, 1, 1);
            }
            else if (renderCameraTexture.videoRotationAngle == 180)
            {
                photoPreview.transform.localScale = new Vector3(-1, -1, 1);
            }
        }
    }

    /// <summary>
    /// The WebCamTexture is created from the first listed device only once and then reused; the
    /// requested size is set before Play.
    /// </summary>
    private void SetupCamera()
    {
        if (renderCameraTexture == null)
        {
            renderCameraTexture = new(WebCamTexture.devices[0].name);
        }

        // White keeps the preview color from tinting the camera image.
        photoPreview.color = Color.white;
        photoPreview.texture = renderCameraTexture;
        renderCameraTexture.requestedWidth = RESOLUTION_WIDTH;
        renderCameraTexture.requestedHeight = RESOLUTION_HEIGHT;
        renderCameraTexture.Play();
    }

    /// <summary>
    /// Stops and destroys the webcam texture, then destroys whatever the preview shows: the
    /// captured copy, or a texture passed to SetPhoto.
    /// </summary>
    private void CleanupCamera()
    {
        if (renderCameraTexture != null && renderCameraTexture.isPlaying)
        {
            renderCameraTexture.Stop();
        }

        Destroy(renderCameraTexture);
        renderCameraTexture = null;

        Texture rawTexture = photoPreview.texture;
        photoPreview.texture = null;
        Destroy(rawTexture);
    }

    /// <summary>
    /// Copies the texture into a readable RGBA32 Texture2D by blitting through a temporary
    /// RenderTexture. A 180 degree camera angle is flipped during the copy; other angles are copied
    /// without a flip.
    /// </summary>
    private Texture2D TextureToTexture2D(Texture texture, int rotationAngle)
    {
        setNewAspectRatio = false;
        Texture2D texture2D = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);

        // Backup the currently set RenderTexture and RenderTexture.active
        var currentActiveRT = RenderTexture.active;
        // The temporary RenderTexture matches the source size and has a 32-bit depth buffer.
        var temporaryRT = RenderTexture.GetTemporary(texture.width, texture.height, 32);

        if (rotationAngle != 180)
        {
            Graphics.Blit(texture, temporaryRT);
        }
        else if (rotationAngle == 180)
        {
            // A scale of (-1,-1) with offset (1,1) maps each UV to 1 minus itself. Example: UV
            // (0.25, 0.1) samples (0.75, 0.9), which turns the image 180 degrees.
            Graphics.Blit(texture, temporaryRT, new Vector2(-1, -1), new Vector2(1, 1));
        }

        // ReadPixels reads from the active RenderTexture, so the temporary one must be active
        // here; the previous one is restored afterwards.
        RenderTexture.active = temporaryRT;
        texture2D.ReadPixels(new Rect(0, 0, temporaryRT.width, temporaryRT.height), 0, 0);
        texture2D.Apply();

        // Restore previously active render texture
        RenderTexture.active = currentActiveRT;

        // Releasing returns the temporary texture to Unity's pool; the Texture2D copy keeps the
        // pixels.
        RenderTexture.ReleaseTemporary(temporaryRT);

        setNewAspectRatio = true;

        return texture2D;
    }

    private void SetButtonVisibility(bool takePhoto, bool capturePhoto, bool redo, bool confirm)
    {
        takePhotoButton.gameObject.SetActive(takePhoto);
        capturePhotoButton.gameObject.SetActive(capturePhoto);
        redoButton.gameObject.SetActive(redo);
        confirmButton.gameObject.SetActive(confirm);
    }

    /// <summary>
    /// Shows the take button but makes it unfocusable, so the camera flow cannot be started from
    /// it.
    /// </summary>
    public void HideButtonsForEditor()
    {
        SetButtonVisibility(true, false, false, false);
        takePhotoButton.SetFocusable(false);
    }
}
