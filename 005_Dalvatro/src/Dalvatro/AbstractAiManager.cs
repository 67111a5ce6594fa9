/*
 * Declares how the procedure assistant is opened, closed and queried; AIPopup uses it to close
 * itself.
 */
using UnityEngine;

namespace Dalvatro
{
    public abstract class AbstractAiManager : MonoBehaviour
    {
        public abstract void InitProcedureAssistant();
        
        public abstract void CloseProcedureAssistant(bool fromPopupCloseButton = false);

        public abstract bool IsAssistantOpen();
    }
}
