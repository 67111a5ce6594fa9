/*
 * Home-menu entry for the 2D editor. It is clickable only when the logged user has
 * editor2dAvailable and the app is online, and its caption and contact button follow those two
 * flags. A click puts StatusHolder into Editor mode for 2D procedures, clears the selected
 * datasheet, routes model selection to the procedure selection page, and asks
 * SynchronizationManager to resolve the status holder.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using Dorlenia;
using Dorlenia.Services;
using Dorlenia.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Dalvatro
{
    public class Editor2DButton : AbstractMenuOptionButton
    {
        /// <summary>
        /// There are three cases. Available and offline shows the offline caption; available and
        /// online shows the start caption; unavailable hides the caption and shows the contact
        /// button instead.
        /// </summary>
        public override void UpdateButtonStatus()
        {
            bool interactable = LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.editor2dAvailable && !LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode;
            mainButton.SetInteractable(interactable);
            if (LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.editor2dAvailable)
            {
                if(LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode)
                {
                    if (message != null)
                    {
                        message.text = TextManager.Translate("HOME_MENU_BUTTON_OFFLINE");
                        message.gameObject.SetActive(true);
                    }
                    if (contactButton != null)
                    {
                        contactButton.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (message != null)
                    {
                        message.text = TextManager.Translate("HOME_MENU_BUTTON_START");
                        message.gameObject.SetActive(true);
                    }
                    if (contactButton != null)
                    {
                        contactButton.gameObject.SetActive(false);
                    }
                }                
            }
            else
            {
                if (message != null)
                {
                    message.text = "";
                    message.gameObject.SetActive(false);
                }
                if (contactButton != null)
                {
                    contactButton.gameObject.SetActive(true);
                }
            }
        }

        public override void OnClick()
        {
            // Unlike the Maintenance and Training buttons, this one keeps models without
            // procedures listed and uses the All status filter.
            LazyCreateSingleton<StatusHolder>.instance.menuMode = MenuMode.Editor;
            LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter = ProcedureStatusFilter.All;

            LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet = null;
            LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter = ProcedureType.PROC_2D;
            LazyCreateSingleton<StatusHolder>.instance.hideModelsWithoutProcedures = false;
            LazyCreateSingleton<StatusHolder>.instance.showNewFormatProcedures = true;
            // The callback is static, so the last menu option clicked decides where model
            // selection leads.
            ModelButtonScript.onModelSelected = OnModelSelected;

            SingleAccessPoint<SynchronizationManager>.instance.ResolveStatusHolder();
        }

        private void OnModelSelected()
        {
            SingleAccessPoint<PageManager>.instance.SetPageByName("ProcedureSelection");
        }
    }
}
