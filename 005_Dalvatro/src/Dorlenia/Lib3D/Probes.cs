/*
 * Refreshes a ReflectionProbe on request. StartRendering only sets a flag, LateUpdate then calls
 * RenderProbe, and Update polls for completion for up to MAX_WAIT frames before replaying at most
 * one queued request. The abstract subclass adds a debounce: it renders again once its tracked
 * position has stayed still for delayUpdateOnMove seconds, and it moves the probe to its target
 * position first.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorlenia.Lib3D
{
    public abstract class AbstractProbeRefreshOnMove : ProbeRefresher
    {
        [SerializeField]
        private float delayUpdateOnMove = 0.1f;

        /// <summary>
        /// Seconds left before a still check position triggers a render; zero or less means no
        /// render is pending.
        /// </summary>
        private float delay = 0;

        private Vector3 lastPos;

        protected abstract Vector3 GetProbePosition();
        protected abstract Vector3 GetCheckPosition();

        protected virtual void Start()
        {
            lastPos = GetCheckPosition();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            lastPos = GetCheckPosition();
            // Enabling arms the delay, so the probe renders once it has stayed still for that
            // long.
            delay = delayUpdateOnMove;
        }

        public override bool StartRendering()
        {
            bool res = base.StartRendering();
            if (res)
            {
                // The probe is moved only when the request is accepted; a queued or ignored
                // request leaves its position alone.
                transform.position = GetProbePosition();
            }
            return res;
        }

        protected override void Update()
        {
            base.Update();

            Vector3 curPos = GetCheckPosition();

            // Uses Unity's Vector3 equality, which allows tiny differences. Any larger move
            // restarts the delay and records the new position.
            if (curPos==lastPos)
            {
                if (delay > 0)
                {
                    delay -= Time.unscaledDeltaTime;
                    if (delay <= 0)
                    {
                        transform.position = GetProbePosition();
                        StartRendering();
                    }
                }
            }
            else
            {
                delay = delayUpdateOnMove;
                lastPos = curPos;
            }
        }
    }

    [RequireComponent(typeof(ReflectionProbe))]
    public class ProbeRefresher : MonoBehaviour
    {
        private ReflectionProbe probe;

        /// <summary>
        /// Number of Update calls a render may stay unfinished before it is given up with an error.
        /// </summary>
        const int MAX_WAIT = 16;

        private int waiting = 0;
        private int renderId = 0;
        private bool queuedRefresh = false;

        public bool isRendering
        {
            get
            {
                // True from the request until completion or expiry, including the frame before
                // LateUpdate issues the render.
                return waiting > 0 || wantRendering;
            }
        }

        protected virtual void Awake()
        {
            probe = GetComponent<ReflectionProbe>();
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
            if (isRendering)
            {
                Debug.LogWarning("ReflectionProbe disabled while still rendering");
            }
        }

        protected bool wantRendering
        {
            get;
            private set;
        }

        public virtual bool StartRendering()
        {
            if (!isActiveAndEnabled)
            {
                Debug.Log("called Probe.StartRendering on a disabled probe: " + probe.name + ", ignoring");
                return false;
            }
            // While a render is in flight, further requests merge into one queued refresh, which
            // starts when that render finishes.
            if (waiting > 0)
            {
                queuedRefresh = true;
                return false;
            }
            wantRendering = true;
            return true;
        }

        private void LateUpdate()
        {
            if (wantRendering)
            {
                wantRendering = false;
                renderId = probe.RenderProbe();
                waiting = MAX_WAIT;
            }
        }

        protected virtual void Update()
        {
            if (waiting > 0)
            {
                if (probe.IsFinishedRendering(renderId))
                {
                    waiting = 0;
                    if (queuedRefresh)
                    {
                        queuedRefresh = false;
                        StartRendering();
                    }
                }
                else
                {
                    // Counts down once per frame. At zero the render is given up and isRendering
                    // turns false, while queuedRefresh is left unchanged.
                    if (--waiting <= 0)
                    {
                        waiting = 0;
                        Debug.LogError("expired rendering probe " + probe.name + " id = " + renderId + ", stuck");
                    }
                }
            }
        }


        public virtual void SetPosition(Vector3 newPos)
        {
            transform.position = newPos;
        }

    }
}
