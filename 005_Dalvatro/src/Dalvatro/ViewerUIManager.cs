/*
 * Navigates the viewer's pages by name through the page manager. PageSensitiveBack moves one level
 * back along the chain Home, ModelSelection, ProcedureSelection, DatasheetSelection, and does
 * nothing on any other page.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class ViewerUIManager : MonoBehaviour
    {
        public void OnModelBack()
        {
            GoToHomeMenu();
        }

        public void OnProcedureBack()
        {
            GoToModelSelection();
        }

        public void GoToHomeMenu()
        {
            PageManager.instance.SetPageByName("Home");
        }

        public void GoToModelSelection()
        {
            PageManager.instance.SetPageByName("ModelSelection");
        }

        public void GoToProcedureSelection()
        {
            PageManager.instance.SetPageByName("ProcedureSelection");
        }

        public void PageSensitiveBack()
        {
            // This compares the current page's GameObject name, so these strings must match the
            // page names in the scene.
            if (PageManager.instance.currentPage.name == "ModelSelection")
            {
                GoToHomeMenu();
            }
            else if (PageManager.instance.currentPage.name == "ProcedureSelection")
            {
                GoToModelSelection();
            }
            else if (PageManager.instance.currentPage.name == "DatasheetSelection")
            {
                GoToProcedureSelection();
            }
        }
    }
}
