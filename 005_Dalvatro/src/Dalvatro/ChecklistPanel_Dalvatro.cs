/*
 * Adapts the checklist panel's close and confirm actions to the menu mode stored in StatusHolder.
 * In Training, closing is routed through confirm. Confirming in Training, or whenever a datasheet
 * is present, saves through ChecklistManager and passes Close as both of its callbacks. Close then
 * uses the datasheet status and the user's role to decide, in Maintenance only, whether to
 * navigate home or show an alert.
 */
namespace Dalvatro
{
    using FrameS;
    using Dorlenia;
    using Dorlenia.UI;

    public class ChecklistPanel_Dalvatro : AbstractChecklistPanel
    {
        /// <summary>
        /// After closing in maintenance, a supervisor who is online is sent home only when the
        /// datasheet is completed; other users get a save and an alert when the datasheet is back
        /// at to_validate.
        /// </summary>
        public override void Close()
        {
            // The base close runs first, so the panel is already closed before any navigation or
            // popup below.
            base.Close();

            if (StatusHolder.instance.menuMode == MenuMode.Maintenance && datasheet != null)
            {
                if (UserManager.instance.loggedUser.supervisorRole && !UserManager.instance.offlineMode)
                {
                    if (datasheet.status == ExecutionStatus.completed)
                    {
                        GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection();
                    }
                }
                else
                {
                    if (datasheet.status == ExecutionStatus.to_validate)
                    {
                        // The procedure list is saved before the alert appears; navigation home
                        // waits until the user presses OK on the popup.
                        StatusHolder.instance.SaveProcedureList(false);

                        //alert popup that checklist is not valid anymore
                        Dorlenia.UI.PopupManager.mainPopup.Open("CHECKLIST_INVALID_MESSAGE", Dorlenia.UI.PopupManager.PopupType.alert, false, false).AddEventHandler(PopupManager.PopupEventType.ok, GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection);
                    }
                }
            }
        }

        public override void OnClose()
        {
            // In Training, dismissing the panel takes the OnConfirm save path instead of the base
            // close.
            if (StatusHolder.instance.menuMode == MenuMode.Training)
            {
                OnConfirm();
                return;
            }

            base.OnClose();
        }

        public override void OnConfirm()
        {
            base.OnConfirm();

            // Outside Training and without a datasheet, there is nothing to save, so the panel
            // only closes.
            if (StatusHolder.instance.menuMode == MenuMode.Training || datasheet != null)
            {
                ChecklistManager.SaveEverythingAndClose(StatusHolder.instance.selectedProcedure,
                                                        StatusHolder.instance.selectedDatasheet,
                                                        checklistPlayer,
                                                        SingleAccessPoint<ProcedureManager>.instance.engine.sessionGuid,
                                                        false,
                                                        null,
                                                        this.Close,
                                                        this.Close);

            }
            else
            {
                // Do nothing for basic editor
                Close();
            }
        }
    }
}
