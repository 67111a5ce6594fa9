// The first scene (Dalvatro_AppSettings' login scene): FrameS.Login with its start-up and after-login panels, the
// login form, the EULA, the settings (credits, language, delete cache, server config editor, log list), the skins,
// the popups and the top bar.
using System.Collections.Generic;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using FrameS;
using FrameS.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class LoginScene
    {
        public const string Name = "Login";

        /// <summary>
        /// Builds the whole scene in code; the event system and the top bar come first, ahead of
        /// the panels that use them.
        /// </summary>
        public static void Build(Scene scene)
        {
            Shared.EventSystem();
            Shared.Topbar();

            var form = Ui.Add<LoginUI_Dalvatro>("LoginForm", null);
            // Both the username and the password fields call CheckMailAndPassFilled on every
            // change, so the check is run again whenever either one is edited.
            Ui.Set(form, "loginUsername", Ui.Input("Username", form.transform, _ => form.CheckMailAndPassFilled()));
            TMP_InputField password = Ui.Input("Password", form.transform, _ => form.CheckMailAndPassFilled());
            password.contentType = TMP_InputField.ContentType.Password;
            Ui.Set(form, "loginPassword", password);
            Ui.Set(form, "loginButton", Shared.CanvasButton("LoginButton", form.transform, form.StartLogin));

            var eula = Ui.Add<EULAManager>("Eula", null, false);
            ScrollRect eulaText = Ui.Scroll("EulaText", eula.transform, _ => eula.CheckEndScrollEULA());
            Ui.Text("Text", eulaText.content, "EULA_TEXT").gameObject.AddComponent<DynamicTMPTranslator>();
            UnityCanvasButton accept = Shared.CanvasButton("Accept", eula.transform, eula.OnClickAcceptBtn);
            // Accept starts disabled. Of the hooks wired here, only the scroll's callback to
            // CheckEndScrollEULA can enable it.
            accept.SetInteractable(false);
            Ui.Set(eula, "scrollViewEULA", eulaText);
            Ui.Set(eula, "acceptBtn", accept);
            Ui.Set(eula, "declineBtn", Shared.CanvasButton("Decline", eula.transform, eula.OnClickDeclineBtn));

            var settings = Ui.Add<AdvancedSettingsPanel>("Settings", null, false);
            Ui.Set(settings, "creditsText", Ui.Text("Credits", settings.transform));
            Ui.Set(settings, "creditsKey", "CREDITS");
            // The button has no parent panel, so it is not a child of the settings panel that its
            // Toggle shows and hides.
            Shared.CanvasButton("SettingsButton", null, settings.Toggle);
            TMP_Dropdown languages = Ui.Dropdown("Language", settings.transform);
            var dropdown = Ui.Set(languages.gameObject.AddComponent<DorleniaDropdown>(), "dropdown", languages);
            Ui.Set(languages.gameObject.AddComponent<InitializerDropdownAppLanguage_Dalvatro>(), "languageDropdown", dropdown);
            var deleteCache = settings.gameObject.AddComponent<DeleteCache>();
            deleteCache.parentPanel = settings;
            Ui.Button("DeleteCache", settings.transform, deleteCache.deleteCache);

            var config = Ui.Add<ChangeConfigFile>("ServerConfig", null, false);
            // Settings gets one ChildPanelOpener for each child panel (this one and the log
            // list's). Each button is bound to the Open of its own opener.
            var opener = Ui.Set(Ui.Set(settings.gameObject.AddComponent<ChildPanelOpener>(), "parentPanel", settings), "childPanel", config);
            Ui.Button("ServerConfigButton", settings.transform, opener.Open);
            // Each element is also assigned to its named field, so the list and the fields hold
            // the same nine inputs.
            config.inputFieldsList = new List<TMP_InputField>
            {
                (config.serverUrlInputField = Ui.Input("ServerUrl", config.transform)),
                (config.webHomeInputField = Ui.Input("WebPage", config.transform)),
                (config.httpProxyInputField = Ui.Input("HttpProxy", config.transform)),
                (config.httpsProxyInputField = Ui.Input("HttpsProxy", config.transform)),
                (config.photonServerInputField = Ui.Input("PhotonServer", config.transform)),
                (config.photonPortInputField = Ui.Input("PhotonPort", config.transform)),
                (config.raUrlInputField = Ui.Input("RaUrl", config.transform)),
                (config.raWebSocketUrlInputField = Ui.Input("RaWebSocketUrl", config.transform)),
                (config.raIceServerUrl = Ui.Input("RaIceServerUrl", config.transform)),
            };
            Ui.Set(config, "saveButton", Shared.CanvasButton("Apply", config.transform, config.ApplyConfigChanges));
            Ui.Button("ResetConfig", config.transform, config.ResetConfigFile);
            Ui.Button("CloseConfig", config.transform, config.ToggleConfigPanel);
            LogListPanel logs = LogList(settings);
            // These are the three panels opened from the settings.
            Ui.Set(form, "coveringPanels", new List<AbstractPanel> { settings, config, logs });

            var login = Ui.Add<Login>("Login", null);
            login.loginUI = form;
            // The startup and after-login steps are components on Login's own GameObject; only the
            // EULA has an object of its own.
            UnityEngine.GameObject panels = login.gameObject;
            // The lists keep the order written here, the EULA second.
            login.startupSequence = new List<AbstractAsyncBehaviourPanel>
            {
                panels.AddComponent<CheckConnectionManager>(), eula, panels.AddComponent<ResourcesCheckManager>(),
                panels.AddComponent<LoggerTool>(),
            };
            // If Resources has no TextAsset at Skins/Default, Resources.Load gives null and the
            // skin has no JSON.
            var skins = new List<SelectCustomUI.UISkinSettings> { new SelectCustomUI.UISkinSettings { customerName = "Default", skinJson = Resources.Load<TextAsset>("Skins/Default") } };
            login.afterLoginSequence = new List<AbstractAsyncBehaviourPanel>
            {
                panels.AddComponent<CheckCredentialsExpiration>(), panels.AddComponent<CustomerLogoDownloader>(),
                Ui.Set(panels.AddComponent<SelectCustomUI>(), "customSkins", skins), panels.AddComponent<RA_Login>(),
                panels.AddComponent<ReadPendingData>(), panels.AddComponent<StartConnectionPolling>(),
            };

            Shared.Popup<PopupInstanceTMPro>("MainPopup");
            Shared.Popup<PopupInstanceTMPro>("LoginPopup");
            var lowRam = Shared.Popup<PopupLowRamInstance>("LowRamPopup");
            UnityCanvasButton box = Shared.CanvasButton("DontShowAgain", lowRam.transform);
            lowRam.checkbox = Ui.Set(Ui.Set(box.gameObject.AddComponent<DorleniaCheckbox>(), "button", box), "checkIcon", Ui.Add<Image>("Check", box.transform));
            // A new event replaces any the checkbox had before SetDontShowAgainState is hooked to
            // it.
            lowRam.checkbox.OnCheckboxValueChanged = new UnityEvent<bool>();
            lowRam.checkbox.OnCheckboxValueChanged.AddListener(lowRam.SetDontShowAgainState);
        }

        /// <summary>The settings' list of the log files, each with its send button, and the button that opens it.</summary>
        static LogListPanel LogList(AdvancedSettingsPanel settings)
        {
            var logs = Ui.Add<LogListPanel>("LogList", null, false);
            Ui.Set(logs, "listTitle", Ui.Text("LogListTitle", logs.transform));
            Ui.Set(logs, "listDescription", Ui.Text("LogListDescription", logs.transform));
            Ui.Set(logs, "listLogsElementsContainer", Ui.Scroll("Logs", logs.transform).content.gameObject);
            // The element sits under the Prefabs panel and is handed to the list as
            // prefabLogElement.
            var element = Ui.Add<LogListElement>("LogElement", Ui.Panel("Prefabs", logs.transform, false).transform);
            Ui.Set(element, "iconCrashLog", Ui.Panel("CrashIcon", element.transform));
            Ui.Set(element, "logDescription", Ui.Text("LogName", element.transform));
            // The listener is persistent, so it is serialized with the element and is carried over
            // when the element is instantiated. A runtime AddListener would not be.
            UnityEventTools.AddPersistentListener(Ui.Button("SendLog", element.transform).onClick, element.SendLog);
            Ui.Set(logs, "prefabLogElement", element);
            Ui.Button("CloseLogList", logs.transform, logs.Close);
            var opener = Ui.Set(Ui.Set(settings.gameObject.AddComponent<ChildPanelOpener>(), "parentPanel", settings), "childPanel", logs);
            Ui.Button("LogListButton", settings.transform, opener.Open);
            return logs;
        }
    }
}
