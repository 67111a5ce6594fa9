/*
 * Home-menu entry for training. A click sets Training mode for 2D and 3D procedures, clears the
 * selected datasheet, hides models without procedures, routes model selection to the procedure
 * selection page and resolves the status holder. Button status uses the base class's empty
 * default.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia;
using Dorlenia.Services;

namespace Dalvatro
{
    public class TrainingButton : AbstractMenuOptionButton
    {
        public override void OnClick()
        {
            LazyCreateSingleton<StatusHolder>.instance.menuMode = MenuMode.Training;
            LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter = ProcedureStatusFilter.Procedure;
            LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet = null;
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

    }
}
