/*
 * While enabled, disables the top bar AI control and closes the referenced AI manager's assistant
 * whenever the connection switches to offline mode. Disabling drops the connection subscription
 * and turns the top bar control back on.
 */
using UnityEngine;
using Dorlenia;
using FrameS;

namespace Dalvatro
{
    public class AiPopupTopBarIntegration : MonoBehaviour
    {
        /// <summary>
        /// May be unassigned; when it is null, a connection change does nothing.
        /// </summary>
        [SerializeField]
        private AbstractAiManager aiManager;

        private void OnEnable()
        {
            ConnectionManager.onConnectionChange += OnConnectionChange;
            if (SingleAccessPoint<Topbar>.instanceIsValid)
            {
                SingleAccessPoint<Topbar>.instance.EnableAI(false);
            }
        }

        private void OnDisable()
        {
            ConnectionManager.onConnectionChange -= OnConnectionChange;
            if (SingleAccessPoint<Topbar>.instanceIsValid)
            {
                SingleAccessPoint<Topbar>.instance.EnableAI(true);
            }
        }

        private void OnConnectionChange()
        {
            // Occorre per evitare possibili race condition
            if (aiManager!=null && UserManager.instance.offlineMode)
            {
                aiManager.CloseProcedureAssistant();
            }
        }
    }
}
