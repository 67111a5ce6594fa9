// The home scene's part of the 2D editor: the procedure page's "new procedure" button (shown in the Editor menu mode),
// the name popup it opens and the procedure manager whose uploader saves the new procedure before the editor opens
// (and deletes one from its row's delete button).
using Dalvatro;
using UnityEngine;

namespace Host.Scenes
{
    public static partial class HomeScene
    {
        static GameObject NewProcedureButton(Transform page)
        {
            Editor2DScene.NamePopup(null);
            var manager = Ui.Add<ProcedureManager>("ProcedureManager", null);
            manager.procedureUploader = manager.gameObject.AddComponent<Procedure2DUploaders>();
            var create = Shared.CanvasButton("CreateProcedure", page).gameObject.AddComponent<CreateProcedureButton>();
            create.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(create.OnClick);
            return create.gameObject;
        }

        /// <summary>A procedure row's delete button (shown in the Editor menu mode), whose click reaches the row's copies.</summary>
        static GameObject DeleteProcedureButton(ProcedureButton row)
        {
            return Shared.RowButton("Delete", row.transform, row.OnClickDeleteButton).gameObject;
        }
    }
}
