/*
 * A scroller row that displays a file name and, on delete, removes its linked command from the
 * procedure engine's current step through EditorManager.
 */
using UnityEngine;

using Dorlenia;
using TMPro;

namespace Dalvatro
{
    public class MultimediaFile : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
    {
        [SerializeField]
        private TMP_Text nameText;

        private BaseCommand command;
        private string fileName;

        public void Init(BaseCommand command, string fileName)
        {
            this.command = command;
            this.fileName = fileName;
            RefreshCellView();
        }

        public override void RefreshCellView()
        {
            base.RefreshCellView();

            nameText.text = fileName;
        }

        public void OnClickDelete()
        {
            // The current step is read when the button is clicked, not when Init runs.
            SingleAccessPoint<EditorManager>.instance.DeleteCommand(SingleAccessPoint<ProcedureManager>.instance.engine.curStep, command, true);
        }
    }
}
