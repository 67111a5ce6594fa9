using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Dorlenia;
using Dorlenia.UI;
using System.Collections;
using Dalvatro;

public class Topbar : SingleAccessPoint<Topbar>
{
    [Header("Top Area")]
    [SerializeField] Image logoImage;
    [SerializeField] LayoutElement logoPanel;
    [SerializeField] TMP_Text moduleName;
    [SerializeField] Image connectionImage;
    [SerializeField] TMP_Text connectionStatusText;
    [SerializeField] Sprite onlineSprite;
    [SerializeField] Sprite offlineSprite;
    [SerializeField] AbstractButton aiButton;
    [SerializeField] AbstractButton remoteAssistanceButton;
    [SerializeField] AbstractButton profileButton;
    [SerializeField] AbstractButton sideMenuButton;

    [Header("Bottom Area - Navigation")]
    [SerializeField] AbstractButton backButton;
    [SerializeField] AbstractButton homeButton;

    public UnityEvent onBackEvent;

    void Start()
    {
        // Replaces the logo only when the user has a company logo and the image is assigned;
        // otherwise the scene's sprite stays.
        if (LazyCreateSingleton<FrameS.UserManager>.instance.companyLogo != null && logoImage != null)
        {
            logoImage.sprite = LazyCreateSingleton<FrameS.UserManager>.instance.companyLogo;
        }
        UpdateButtonsForOfflineMode();
    }

    void OnEnable()
    {
        StartCoroutine(AdaptLogoImage());
        // Subscribes to the static event and unsubscribes in OnDisable, so a disabled or destroyed
        // top bar gets no callbacks.
        ConnectionManager.onConnectionChange += UpdateButtonsForOfflineMode;
    }


    void OnDisable()
    {
        ConnectionManager.onConnectionChange -= UpdateButtonsForOfflineMode;
    }

    IEnumerator AdaptLogoImage()
    {
        yield return new WaitForEndOfFrame();
        _ = logoImage.sprite;
    }

    public void SetTitle(string new_title)
    {
        moduleName.text = new_title;
    }

    void UpdateButtonsForOfflineMode()
    {
        UpdateConnectionImage();
        ShowAiIfAvailable(!LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode);
    }

    public void UpdateConnectionImage()
    {
        bool online = !LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode;
        connectionImage.sprite = online ? onlineSprite : offlineSprite;
        connectionStatusText.text = online ?  "online" : "offline";
    }

    public void ShowAiIfAvailable(bool show)
    {
        // The AI button shows only when online and when the selected model has an assistant id
        // outside the editor menu mode.
        bool allowShowAI = show && CheckAIAvailability();

        if (aiButton != null)
        {
            aiButton.gameObject.SetActive(allowShowAI);
        }
    }

    private bool CheckAIAvailability()
    {
        // A null selected model or null assistant settings counts as no AI.
        if(LazyCreateSingleton<StatusHolder>.instance.menuMode != MenuMode.Editor && LazyCreateSingleton<StatusHolder>.instance.selectedModel?.assistantSettings != null )
            return !string.IsNullOrEmpty(LazyCreateSingleton<StatusHolder>.instance.selectedModel.assistantSettings.assistantId);
        else
            return false;
    }

    public void EnableAI(bool enable)
    {
        if (aiButton != null)
        {
            aiButton.SetInteractable(enable);
        }
    }

    public void OnClickHome()
    {
        GenericSettings<Dalvatro_AppSettings>.instance.GotoHome();
    }

    public void OnClickBack()
    {
        if (onBackEvent!=null)
        {
            onBackEvent.Invoke();
        }

    }

    public void EnableHome(bool enable)
    {
        homeButton.gameObject.SetActive(enable);
    }
}
