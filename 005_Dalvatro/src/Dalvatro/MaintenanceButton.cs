/*
 * Home-menu entry for maintenance. It is usable only when the logged user's checklist flag is set;
 * it then shows its message and hides the contact button, and does the reverse otherwise. A click
 * selects Maintenance mode for 2D and 3D procedures, hides models without procedures, routes model
 * selection to the procedure selection page and resolves the status holder.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia;
using Dorlenia.Services;

namespace Dalvatro
{
    public class MaintenanceButton : AbstractMenuOptionButton
    {
        public override void OnClick()
        {
            LazyCreateSingleton<StatusHolder>.instance.menuMode = MenuMode.Maintenance;
            LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter = ProcedureStatusFilter.Procedure;

            // The flags combine, so both 2D and 3D procedures pass the type filter.
            LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter = ProcedureType.PROC_3D | ProcedureType.PROC_2D;
            LazyCreateSingleton<StatusHolder>.instance.hideModelsWithoutProcedures = true;
            LazyCreateSingleton<StatusHolder>.instance.showNewFormatProcedures = true;
            ModelButtonScript.onModelSelected = OnModelSelected;

            SingleAccessPoint<SynchronizationManager>.instance.ResolveStatusHolder();
        }

        private void OnModelSelected()
        {
            SingleAccessPoint<PageManager>.instance.SetPageByName("ProcedureSelection");
        }

        public override void UpdateButtonStatus()
        {
            bool interactable = LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.checklist;
            mainButton.SetInteractable(interactable);
            if (message != null)
            {
                message.gameObject.SetActive(interactable);
            }
            if (contactButton != null)
            {
                contactButton.SetActive(!interactable);
            }
        }

    }
}
