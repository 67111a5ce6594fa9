/*
 * Lets the user view and edit the connection settings held in
 * GenericSettings<Configuration>.instance.config through nine text fields, then save them. Start
 * and Open copy the stored values into the fields with FillUiFromConfig, showing a translated
 * placeholder wherever a value equals the built-in default. SetConfigFromUi reverses that mapping
 * when saving. Each field's value-change listener runs a validator that sets one bool flag and
 * outlines the field when its text is invalid, and the Save button stays interactable only while
 * all nine flags are true. Applying first logs out a logged-in online user, then writes the config
 * file, closes the panel and offers a return to login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;

namespace FrameS
{
	public class ChangeConfigFile: AbstractPanel
    {
        /// <summary>
        /// Each of these nine fields has a validator, a listener in AddInputFieldListneners, a
        /// flag, a paste method and matching lines in FillUiFromConfig and SetConfigFromUi, so
        /// adding a setting means touching all of them.
        /// </summary>
        public TMP_InputField serverUrlInputField;
        public TMP_InputField webHomeInputField;
        public TMP_InputField httpProxyInputField;
        public TMP_InputField httpsProxyInputField;
        public TMP_InputField photonServerInputField;
        public TMP_InputField photonPortInputField;
        public TMP_InputField raUrlInputField;
        public TMP_InputField raWebSocketUrlInputField;
        public TMP_InputField raIceServerUrl;

        /// <summary>
        /// Its interactable state is recomputed from CheckValidConfigFields after every validation.
        /// </summary>
        [SerializeField] private Dalvatro.AbstractButton saveButton;

        /// <summary>
        /// Sets the Tab order used by FocusNextInputField; it is kept apart from the named fields,
        /// so a field left out of this list is never reached with Tab.
        /// </summary>
        public List<TMP_InputField> inputFieldsList;

        /// <summary>
        /// Translated placeholder shown in a field whose stored value equals a non-empty default; a
        /// field holding exactly this text is saved back as the default.
        /// </summary>
        private string DEFAULT_STRING;
        /// <summary>
        /// Placeholder for a default that is null or empty; IsDefaultString treats it the same as
        /// DEFAULT_STRING.
        /// </summary>
        private string DEFAULT_EMPTY_STRING;

        private void Awake()
        {
            // Set in Awake so the placeholders exist before Start or Open call FillUiFromConfig
            // and before any validator compares text against them.
            DEFAULT_STRING = TextManager.Translate("DEFAULT_VALUE");
            DEFAULT_EMPTY_STRING = TextManager.Translate("DEFAULT_EMPTY_VALUE");
        }

        private void Start()
        {
            // The fields are filled before the listeners are attached, so the initial values are
            // not validated and every flag keeps its starting true.
            FillUiFromConfig(GenericSettings<Configuration>.instance.config);
            // Clearing first ensures each field ends up with exactly one code-added validator
            // listener.
            RemoveInputFieldListneners();
            AddInputFieldListneners();
        }

        private void AddInputFieldListneners()
        {
            // onValueChanged fires on each edit, so every field is validated as the user types and
            // the Save button follows along.
            serverUrlInputField.onValueChanged.AddListener(delegate (string param) { ValidateServerURL(param); });
            webHomeInputField.onValueChanged.AddListener(delegate (string param) { ValidateWebHome(param); });
            httpProxyInputField.onValueChanged.AddListener(delegate (string param) { ValidateHttpProxy(param); });
            httpsProxyInputField.onValueChanged.AddListener(delegate (string param) { ValidateHttpsProxy(param); });
            photonServerInputField.onValueChanged.AddListener(delegate (string param) { ValidatePhotonURL(param); });
            photonPortInputField.onValueChanged.AddListener(delegate (string param) { ValidatePhotonPort(param); });
            raUrlInputField.onValueChanged.AddListener(delegate(string param) { ValidateRAURL(param); });
            raWebSocketUrlInputField.onValueChanged.AddListener(delegate(string param) { ValidateRAWSURL(param); });
            raIceServerUrl.onValueChanged.AddListener(delegate(string param) { ValidateRAICEURL(param); });
        }

        private void RemoveInputFieldListneners()
        {
            serverUrlInputField.onValueChanged.RemoveAllListeners ();
            webHomeInputField.onValueChanged.RemoveAllListeners();
            httpProxyInputField.onValueChanged.RemoveAllListeners();
            httpsProxyInputField.onValueChanged.RemoveAllListeners();
            photonServerInputField.onValueChanged.RemoveAllListeners();
            photonPortInputField.onValueChanged.RemoveAllListeners();
            raUrlInputField.onValueChanged.RemoveAllListeners();
            raWebSocketUrlInputField.onValueChanged.RemoveAllListeners();
            raIceServerUrl.onValueChanged.RemoveAllListeners();
        }

        //Flags for control the Server Config field validation's
        private bool isServerUrlOk = true;
        /// <summary>
        /// All flags start true so Save is usable before any edit; one false flag is enough to
        /// disable it.
        /// </summary>
        private bool isWebHomeOk = true;
        private bool isHttpProxyOk = true;
        private bool isHttpsProxyOk = true;
        private bool isPhotonServerOk = true;
        private bool isPhotonPortOk = true;
        private bool isRaUrlOk = true;
        private bool isRaWebSocketOk = true;
        private bool isRaIceServerUrlOk = true;

        private bool ValidateURL(string uriString)
        {
            if (IsDefaultString(uriString))
            {
                return true;
            }
            return Uri.IsWellFormedUriString(uriString, UriKind.Absolute);
        }

        /// <summary>
        /// Each validator clears the outline and resets its flag first, so a field that has become
        /// valid loses its old error marking; the outline is only toggled when the field has an
        /// Outline component.
        /// </summary>
        public void ValidateServerURL(string server)
        {
            // Disable Outline of the InputField
            if (serverUrlInputField.GetComponent<Outline>())
            {
                serverUrlInputField.GetComponent<Outline>().enabled = false;
            }

            this.isServerUrlOk = true;

            if (!ValidateURL(server))
            {
                // Enable Outline of the InputField
                if (serverUrlInputField.GetComponent<Outline>())
                {
                    serverUrlInputField.GetComponent<Outline>().enabled = true;
                }

                this.isServerUrlOk = false;
            }

            this.UpdateSaveButtonInteractivity();
        }

        public void ValidateWebHome(string webhome)
        {
            // Disable Outline of the InputField
            if (webHomeInputField.GetComponent<Outline>())
            {
                webHomeInputField.GetComponent<Outline>().enabled = false;
            }

            this.isWebHomeOk = true;

            if (!ValidateURL(webhome))
            {
                // Enable Outline of the InputField
                if (webHomeInputField.GetComponent<Outline>())
                {
                    webHomeInputField.GetComponent<Outline>().enabled = true;
                }

                this.isWebHomeOk = false;
            }

            this.UpdateSaveButtonInteractivity();
        }

        public void ValidateHttpProxy(string proxy)
        {
            // Disable Outline of the InputField
            if (httpProxyInputField.GetComponent<Outline>())
            {
                httpProxyInputField.GetComponent<Outline>().enabled = false;
            }

            this.isHttpProxyOk = true;

            // An empty proxy field counts as valid, so only a non-empty value is pattern-checked.
            if (string.IsNullOrEmpty(proxy))
            {
                this.UpdateSaveButtonInteractivity();
                return;
            }


            string httpUrlRegex = @"^(http:\/\/)[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$";

            // Placeholder text skips the pattern because it stands for the stored default.
            if (!IsDefaultString(proxy) && !Regex.IsMatch(proxy, httpUrlRegex))
            {
                // Enable Outline of the InputField
                if (httpProxyInputField.GetComponent<Outline>())
                {
                    httpProxyInputField.GetComponent<Outline>().enabled = true;
                }

                this.isHttpProxyOk = false;

            }

            this.UpdateSaveButtonInteractivity();
        }

        public void ValidateHttpsProxy(string proxy)
        {
            // Disable Outline of the InputField
            if (httpProxyInputField.GetComponent<Outline>())
            {
                httpsProxyInputField.GetComponent<Outline>().enabled = false;
            }

            this.isHttpsProxyOk = true;

            if (string.IsNullOrEmpty(proxy))
            {
                this.UpdateSaveButtonInteractivity();
                return;
            }


            string httpUrlRegex = @"^(https:\/\/)[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$";

            if (!IsDefaultString(proxy) && !Regex.IsMatch(proxy, httpUrlRegex))
            {
                // Enable Outline of the InputField
                if (httpProxyInputField.GetComponent<Outline>())
                {
                    httpsProxyInputField.GetComponent<Outline>().enabled = true;
                }

                this.isHttpsProxyOk = false;

            }

            // Does the same as UpdateSaveButtonInteractivity.
            this.saveButton.SetInteractable(this.CheckValidConfigFields());
        }

        public void ValidatePhotonURL(string url)
        {
            // Disable Outline of the InputField
            if (photonServerInputField.GetComponent<Outline>())
            {
                photonServerInputField.GetComponent<Outline>().enabled = false;
            }

            this.isPhotonServerOk = true;


            // An empty Photon server counts as valid.
            if (string.IsNullOrEmpty(url))
            {
                this.UpdateSaveButtonInteractivity();
                return;
            }


            //Test if IP is correct or URL, we don't check how many and which network layers because it can be lan not internet layers configurations
            Regex r = new Regex(@"^(?:(?:http|https|ws|wss):\/\/)?[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]*$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);

            if (!IsDefaultString(url) && !r.IsMatch(url))
            {
                // Enable Outline of the InputField
                if (photonServerInputField.GetComponent<Outline>())
                {
                    photonServerInputField.GetComponent<Outline>().enabled = true;
                }

                this.isPhotonServerOk = false;

            }

            this.saveButton.SetInteractable(this.CheckValidConfigFields());
        }

        public void ValidatePhotonPort(string port)
        {
            // Disable Outline of the InputField
            if (photonPortInputField.GetComponent<Outline>())
            {
                photonPortInputField.GetComponent<Outline>().enabled = false;
            }

            this.isPhotonPortOk = true;

            if (string.IsNullOrEmpty(port))
            {
                this.UpdateSaveButtonInteractivity();
                return;
            }


            // Accepts only digit strings that start with 1–9 and are at most five digits long;
            // "8080" passes, while "0", "080" and "8080a" fail.
            string portRegex = @"^([1-9]\d{0,4}|[1-5]\d{4}|6[0-5][0-5][0-3][0-5])$";

            if (!IsDefaultString(port) && !Regex.IsMatch(port, portRegex))
            {
                // Enable Outline of the InputField
                if (photonPortInputField.GetComponent<Outline>())
                {
                    photonPortInputField.GetComponent<Outline>().enabled = true;
                }

                this.isPhotonPortOk = false;

            }

            this.UpdateSaveButtonInteractivity();
        }

        public void ValidateRAURL(string server)
        {
            // Disable Outline of the InputField
            if (raUrlInputField.GetComponent<Outline>())
            {
                raUrlInputField.GetComponent<Outline>().enabled = false;
            }

            this.isRaUrlOk = true;

            if (!ValidateURL(server))
            {
                // Enable Outline of the InputField
                if (raUrlInputField.GetComponent<Outline>())
                {
                    raUrlInputField.GetComponent<Outline>().enabled = true;
                }

                this.isRaUrlOk = false;
            }

            this.UpdateSaveButtonInteractivity();
        }

        /// <summary>
        /// The text is never checked, so this flag is always true and the call only refreshes the
        /// Save button.
        /// </summary>
        public void ValidateRAWSURL(string server)
        {
            this.isRaWebSocketOk = true;
            this.UpdateSaveButtonInteractivity();
        }

        /// <summary>
        /// The ICE server field is not format-checked, and it always counts as valid.
        /// </summary>
        public void ValidateRAICEURL(string server)
        {
            this.isRaIceServerUrlOk = true;
            this.UpdateSaveButtonInteractivity();
        }

        /// <summary>
        /// Save is allowed only when every field's flag is true.
        /// </summary>
        private bool CheckValidConfigFields()
        {
            return this.isServerUrlOk
                   && this.isWebHomeOk
                   && this.isHttpProxyOk
                   && this.isHttpsProxyOk
                   && this.isPhotonPortOk
                   && this.isPhotonServerOk
                   && this.isRaUrlOk
                   && this.isRaWebSocketOk
                   && this.isRaIceServerUrlOk;
        }

        private void UpdateSaveButtonInteractivity()
        {
            this.saveButton.SetInteractable(this.CheckValidConfigFields());
        }

        /// <summary>
        /// All the applying work goes through LogoutIfNeeded, which decides whether a logout must
        /// come first.
        /// </summary>
        public void ApplyConfigChanges()
        {
            LogoutIfNeeded();
        }

        /// <summary>
        /// When nobody is logged in, or in offline mode, the config is applied at once. Otherwise a
        /// waiting popup is opened and the apply step is tied to the end of a logout request.
        /// </summary>
        private void LogoutIfNeeded()
        {
            // if not logged or offline we can apply new configuration directly
            if(!LazyCreateSingleton<UserManager>.instance.loggedUser.IsLogged())
            {
                Debug.Log("not logged, apply new configuration immediatly");
                this.ApplyChangesAndGotoLogin();
                return;
            }
            else if(LazyCreateSingleton<UserManager>.instance.offlineMode)
            {
                Debug.Log("offline, we can't logout, apply new configuration immediatly");
                this.ApplyChangesAndGotoLogin();
                return;
            }

            Debug.Log("logged, logout then apply new configuration");

            // prevent user to do any operation until we are logout
            PopupManager.mainPopup.Open ("CONFIG_CHANGED_APPLYING", PopupManager.PopupType.waiting);

            // logout and apply new configuration
            LogoutRequest logout = new LogoutRequest ();
            // LogoutFailed only logs the failure; applying the new config is tied to endEvent
            // alone.
            logout.failureEvent += this.LogoutFailed;
            logout.endEvent += this.ApplyChangesAndGotoLogin;
            logout.Run();
        }

        /// <summary>
        /// Writes a warning with the error code and message and takes no other action.
        /// </summary>
        private void LogoutFailed(int errorCode, string errorMsg)
        {
            // continue anyway
            Debug.LogWarning(String.Format("Logout failed when changing configuration, code={0} msg={1}",errorCode,errorMsg));
        }

        /// <summary>
        /// The order matters: the in-memory config is updated from the fields before SaveConfigFile
        /// writes it, and the panel is closed before the alert popup is shown.
        /// </summary>
        private void ApplyChangesAndGotoLogin()
        {
            this.SetConfigFromUi();

            GenericSettings<Configuration>.instance.SaveConfigFile();

            // close this panel
            this.Close();

            // open a popup to go back to login panel
            PopupManager.mainPopup.okAction += GenericSettings<Dalvatro_AppSettings>.instance.GotoLogin;
            // okAction is subscribed before the popup opens, so pressing OK runs GotoLogin.
            PopupManager.mainPopup.Open ("CONFIG_CHANGED_POPUP", PopupManager.PopupType.alert);
        }

        /// <summary>
        /// Fills the fields from a fresh ConfigurationFile, so every field shows a placeholder;
        /// nothing is stored until the changes are applied.
        /// </summary>
        public void ResetConfigFile()
        {
            FillUiFromConfig(new Configuration.ConfigurationFile());
        }

        /// <summary>
        /// Fills each field through FormatValue against a freshly built default, so values equal to
        /// their defaults show as placeholders rather than raw text.
        /// </summary>
        private void FillUiFromConfig(Configuration.ConfigurationFile config)
        {
            Configuration.ConfigurationFile defaultConfiguration = new Configuration.ConfigurationFile();
            serverUrlInputField.text = FormatValue(config.serverRoot, defaultConfiguration.serverRoot);
            webHomeInputField.text = FormatValue(config.webPageHome, defaultConfiguration.webPageHome);
            httpProxyInputField.text = FormatValue(config.http_proxy, defaultConfiguration.http_proxy);
            httpsProxyInputField.text = FormatValue(config.https_proxy, defaultConfiguration.https_proxy);
            photonServerInputField.text = FormatValue(config.photonUrl, defaultConfiguration.photonUrl);
            photonPortInputField.text = FormatValue(config.photonPort, defaultConfiguration.photonPort);
            raUrlInputField.text = FormatValue(config.raUrl, defaultConfiguration.raUrl);
            raWebSocketUrlInputField.text = FormatValue(config.ra_ws_url, defaultConfiguration.ra_ws_url);
            raIceServerUrl.text = FormatValue(config.ra_ice_server_url, defaultConfiguration.ra_ice_server_url);
        }

        /// <summary>
        /// Writes each field back into the live config through GetValue, turning placeholder text
        /// back into the matching default value.
        /// </summary>
        private void SetConfigFromUi()
        {
            Configuration.ConfigurationFile defaultConfiguration = new Configuration.ConfigurationFile();
            GenericSettings<Configuration>.instance.config.serverRoot = GetValue(serverUrlInputField.text, defaultConfiguration.serverRoot);
            GenericSettings<Configuration>.instance.config.webPageHome = GetValue(webHomeInputField.text, defaultConfiguration.webPageHome);
            GenericSettings<Configuration>.instance.config.http_proxy = GetValue(httpProxyInputField.text, defaultConfiguration.http_proxy);
            GenericSettings<Configuration>.instance.config.https_proxy = GetValue(httpsProxyInputField.text, defaultConfiguration.https_proxy);
            GenericSettings<Configuration>.instance.config.photonUrl = GetValue(photonServerInputField.text, defaultConfiguration.photonUrl);
            GenericSettings<Configuration>.instance.config.photonPort = GetValue(photonPortInputField.text, defaultConfiguration.photonPort);
            GenericSettings<Configuration>.instance.config.raUrl = GetValue(raUrlInputField.text, defaultConfiguration.raUrl);
            GenericSettings<Configuration>.instance.config.ra_ws_url = GetValue(raWebSocketUrlInputField.text, defaultConfiguration.ra_ws_url);
            GenericSettings<Configuration>.instance.config.ra_ice_server_url = GetValue(raIceServerUrl.text, defaultConfiguration.ra_ice_server_url);
        }

        /// <summary>
        /// Each paste method replaces the field's whole content with the system clipboard text.
        /// </summary>
        public void PasteServerUrl()
        {
            serverUrlInputField.text = GUIUtility.systemCopyBuffer;
        }

        public void PasteWebHome()
        {
            webHomeInputField.text = GUIUtility.systemCopyBuffer;
        }

        public void PasteHttpProxy()
        {
            httpProxyInputField.text = GUIUtility.systemCopyBuffer;
        }

        public void PasteHttpsProxy()
        {
            httpsProxyInputField.text = GUIUtility.systemCopyBuffer;
        }

        public void PastePhotonServer()
        {
            photonServerInputField.text = GUIUtility.systemCopyBuffer;
        }

        public void PastePhotonPort()
        {
            photonPortInputField.text = GUIUtility.systemCopyBuffer;
        }

        public void PasteRaUrl()
        {
            raUrlInputField.text = GUIUtility.systemCopyBuffer;
        }

        public void PasteRaWebSocket()
        {
            raWebSocketUrlInputField.text = GUIUtility.systemCopyBuffer;
        }

        public void PasteRaIceServerUrl()
        {
            raIceServerUrl.text = GUIUtility.systemCopyBuffer;
        }

        private int GetInputFieldIndex(TMP_InputField inputField)
        {
            return this.inputFieldsList.IndexOf(inputField);
        }

        /// <summary>
        /// Returns the list index of the first focused field, or -1 when no field in
        /// inputFieldsList has focus.
        /// </summary>
        private int GetSelectedInputFieldIndex()
        {
            TMP_InputField selectedInputField = this.inputFieldsList.Where(x => x.isFocused).FirstOrDefault();
            if (selectedInputField == null)
                return -1;
            return GetInputFieldIndex(selectedInputField);
        }

        /// <summary>
        /// Moves to the next field and wraps at the end; with nine fields, index 8 wraps to 0, and
        /// -1 (no focus) leads to index 0.
        /// </summary>
        private void FocusNextInputField(int currentIndex)
        {
            int nextInputFieldIndex = currentIndex + 1;
            if (nextInputFieldIndex > this.inputFieldsList.Count - 1)
            {
                nextInputFieldIndex = 0;
            }

            // Fields that are not interactable are skipped, again wrapping past the end of the
            // list.
            while (!this.inputFieldsList[nextInputFieldIndex].interactable)
            {
                nextInputFieldIndex++;

                if (nextInputFieldIndex > this.inputFieldsList.Count - 1)
                {
                    nextInputFieldIndex = 0;
                }
            }
            
            this.inputFieldsList[nextInputFieldIndex].ActivateInputField();
            this.inputFieldsList[nextInputFieldIndex].Select();
        }

        /// <summary>
        /// Removes the listeners added by code when the panel is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            RemoveInputFieldListneners();
        }

        private void Update()
        {
            // Polled every frame, so Tab moves the focus whenever the panel is active.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                FocusNextInputField(this.GetSelectedInputFieldIndex());
            }
        }

        private void PrintConfigData()
        {
            string resultStr = JsonUtility.ToJson(GenericSettings<Configuration>.instance.config, true);
            UnityEngine.Debug.Log("Config data stored\n" + resultStr);
        }

        public void ToggleConfigPanel()
        {
            if (this.IsOpen())
            {
                this.Close();
                return;
            }

            this.Open();
        }

        /// <summary>
        /// Reopening refills the fields from the stored config, so edits that were never applied
        /// are discarded.
        /// </summary>
        public override void Open()
        {
            this.gameObject.SetActive(true);
            this.FillUiFromConfig(GenericSettings<Configuration>.instance.config);
        }

        public override void Close()
        {
            this.gameObject.SetActive(false);
        }

        public override bool IsOpen()
        {
            // activeInHierarchy is false when a parent is inactive, even if this object itself is
            // active.
            return this.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// For example, when the stored port equals a non-empty default, the field shows
        /// DEFAULT_STRING; when both values are empty it shows DEFAULT_EMPTY_STRING; any other
        /// value is shown as it is.
        /// </summary>
        private string FormatValue(string currentValue, string defValue)
        {
            if (currentValue == defValue)
            {
                return string.IsNullOrEmpty(currentValue) ? DEFAULT_EMPTY_STRING : DEFAULT_STRING;
            }

            return currentValue;
        }

        /// <summary>
        /// Inverse of FormatValue: placeholder text becomes the default value, and any other text
        /// is stored as typed.
        /// </summary>
        private string GetValue(string currentValue, string defValue)
        {
            return IsDefaultString(currentValue) ? defValue : currentValue;
        }

        /// <summary>
        /// Exact, case-sensitive match against either translated placeholder.
        /// </summary>
        private bool IsDefaultString(string value)
        {
            return value == DEFAULT_STRING || value == DEFAULT_EMPTY_STRING;
        }
    }
}
