/*
 * Places a world-space chat panel next to an assistant model. Init shifts the panel by the model's
 * position minus its bounding centre offset and turns it about the y axis toward a given point. It
 * then parents the panel to the model and registers it as the last label of the model's labels
 * root. When assistant data with a non-zero panel scale exists, the saved position, rotation and
 * scale replace the computed placement. Close undoes the parenting and the label registration.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendGameObjects;
using Dorlenia.UI;
using System.Linq;
using TMPro;
using UnityEngine.UI;

namespace FrameS
{
    public class AiPanel3D : MonoBehaviour
    {
        private Vector3 originalScale;
        private LabelsRoot objRoot;
        public TMP_Text botName;
        public RectTransform canvas;
        public RectTransform popup;

        public void Init(DatiNave objData, Vector3 pos)
        {
            name = "AI Panel";

            gameObject.RecursiveSetLayer("ProcedureModel");
            // Kept as the reference scale; GetScaleValue divides the current x scale by it, so a
            // panel saved with panelScale 2 reports 2.
            originalScale = transform.localScale;

            transform.localPosition += (objData.gameObject.transform.localPosition - objData.boundingCenterOffset);

            // Rotate the panel w.r.t. the assistant but only in the y-axis
            if(pos != Vector3.zero) {
                this.transform.LookAt(pos);
                // LookAt turns the forward axis toward pos; keeping only y plus 180 degrees flips
                // the panel so its front faces pos while staying upright.
                Vector3 look = new Vector3(0, this.transform.localEulerAngles.y + 180, 0);
                this.transform.localEulerAngles = look;
            }

            // Passing true keeps the world pose just computed while the panel becomes a child of
            // the model.
            transform.SetParent(objData.gameObject.transform, true);

            var initScale = transform.localScale;
            // The label is registered while the panel has its original scale, then the
            // post-parenting scale is restored.
            transform.localScale = originalScale;
            objData.labelsRoot.AddTransformLabelAtEnd(transform);// push at the end to don't mess with labels attached to the assistant
            transform.localScale = initScale;
            objRoot = objData.labelsRoot;
            
            AssistantData assistantData = ManagersHUB.instance.aiManager.allAssistantData.assistants.FirstOrDefault(x => x.modelId == objData.labelsRoot.objId);
            // A panelScale of 0 counts as no saved placement, so the computed pose stays.
            if (assistantData != null && assistantData.panelScale != 0) {
                transform.localPosition = assistantData.panelPos;
                transform.localEulerAngles = assistantData.panelRot;
                transform.localScale = originalScale * assistantData.panelScale;
            }
        }

        public void Close()
        {
            transform.parent = null;
            objRoot.RemoveTransformLabelAtEnd();
        }

        public float GetScaleValue()
        {
            return transform.localScale.x / originalScale.x;
        }

        public void SetBotName(string name) {
            botName.text = name;
        }
    }
}
