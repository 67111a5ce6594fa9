using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    using FrameS;
    public class EndProcedureEvents : MonoBehaviour
    {
        private void Start()
        {
           // Subscribes in Start, so ProcedureManager must be valid by then, while OnDestroy
           // checks for it first.
           SingleAccessPoint<ProcedureManager>.instance.engine.onProcedureCompleted += OnProcedureCompleted;
        }

        private void OnDestroy()
        {
            if (SingleAccessPoint<ProcedureManager>.instanceIsValid)
            {
                SingleAccessPoint<ProcedureManager>.instance.engine.onProcedureCompleted -= OnProcedureCompleted;
            }
        }

        protected virtual void OnProcedureCompleted()
        {
            DatasheetData datasheet = StatusHolder.instance.selectedDatasheet;

            // Se la datasheet è da firmare non apriamo questo popup
            // Lasciamo che la funzionalità di firma apra un popup ad un successivo frame in modo da aver già eliminato il layer MainCanvas_InternalGrid e dunque aver reso cliccabili il tasto di firma
            if (datasheet != null && datasheet.status == ExecutionStatus.to_sign) return;

            // Supervisors, or runs without a datasheet, get a yes/no choice. Other users get a
            // single OK. Both go home keeping the selection.
            if (FrameS.UserManager.instance.loggedUser.supervisorRole|| datasheet==null)
            {
                PopupManager.GetPopup("ProcedureEndPopup").Open("PROCEDURE_COMPLETED_MESSAGE", PopupManager.PopupType.choice, false)
                .AddEventHandler(PopupManager.PopupEventType.yes, GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection);
            }
            else
            {
                PopupManager.GetPopup("ProcedureEndPopup").Open("PROCEDURE_COMPLETED_MESSAGE", PopupManager.PopupType.alert, false)
                .AddEventHandler(PopupManager.PopupEventType.ok, GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection);
            }
        }
    }   
}
