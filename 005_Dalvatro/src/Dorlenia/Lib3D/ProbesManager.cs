/*
 * Starts a render of every ProbeRefresher found and runs an optional callback once none of them
 * reports rendering. RefreshAllProbes records the request, LateUpdate starts each active probe,
 * and Update polls until all probes are idle before it invokes and clears the callback.
 */
using UnityEngine;

namespace Dorlenia.Lib3D
{
    [AddComponentMenu("Dorlenia/Lib3D/Effects/ProbesManager")]
    public class ProbesManager : MonoBehaviour
    {
        private bool waitRenderDone = false;
        private VoidEvent afterRefresh;

        private bool wantUpdate = false;
        ProbeRefresher[] allProbes;

        /// <summary>
        /// Probes are searched again unless skipRecollectProbes is set and a list already exists.
        /// With no probes the callback runs at once. A later call made before completion replaces
        /// the pending callback.
        /// </summary>
        public void RefreshAllProbes(VoidEvent afterRefreshCallback = null, bool skipRecollectProbes = false)
        {
            if (!skipRecollectProbes || allProbes==null)
            {
                CollectProbes();
            }
            if (allProbes.Length == 0)
            {
                afterRefresh = afterRefreshCallback;
                OnAfterRefresh();
            }
            else
            {
                wantUpdate = true;
                afterRefresh = afterRefreshCallback;
            }
        }

        void CollectProbes()
        {
            // FindObjectsOfType returns only active objects, so probes enabled later need a new
            // collection.
            allProbes = FindObjectsOfType<ProbeRefresher>();
        }

        private void OnAfterRefresh()
        {
            if (afterRefresh != null)
            {
                afterRefresh();
                afterRefresh = null;
            }
        }

        private void LateUpdate()
        {
            if (wantUpdate)
            {
                wantUpdate = false;
                foreach (var probe in allProbes)
                {
                    if (probe != null && probe.isActiveAndEnabled)
                    {
                        probe.StartRendering();
                    }
                }
                // Without a callback there is nothing to wait for, so polling is not started.
                if (afterRefresh!=null)
                {
                    waitRenderDone = true;
                }
            }
        }

        private void Update()
        {
            if (waitRenderDone)
            {
                bool anyRendering = false;
                // Probes whose LateUpdate has not yet issued the render still count here, because
                // isRendering includes the pending request.
                foreach (var probe in allProbes)
                {
                    if (probe != null && probe.isActiveAndEnabled && probe.isRendering)
                    {
                        anyRendering = true;
                        break;
                    }
                }
                if (anyRendering == false)
                {
                    OnAfterRefresh();
                    waitRenderDone = false;
                }
            }
        }
    }
}
