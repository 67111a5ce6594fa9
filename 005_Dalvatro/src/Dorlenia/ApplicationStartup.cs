/*
 * Project-wide startup settings applied once before the first scene loads. Unity calls
 * OnBeforeSceneLoadRuntimeMethod through its RuntimeInitializeOnLoadMethod attribute. That method
 * reads the shared settings instance and, depending on its flags, fixes the thread culture, the
 * target frame rate and a minimum window size. Only the culture, frame-rate and window fields are
 * read there; the RAM and VRAM thresholds are plain megabyte values stored with the settings.
 */
using System;
using System.Threading;
using System.Globalization;
using UnityEngine;

namespace Dorlenia
{
    [Serializable]
    public class ApplicationStartup : GenericSettings<ApplicationStartup>
    {
        [Tooltip("If true forces invariant culture as the default (making float.Parse way easier tu use without problems...)")]
        public bool forceInvariantCulture = true;

        [Header("Frame Rate Settings")]
        [Tooltip("If true frame rate is capped at the specified values\nIf false uses Unity default values\nNOTE: applied at application start, scripts are free to change it later if needed")]
        public bool forceFrameRate = true;
        [ConditionalHide("forceFrameRate", true), Tooltip("Maximum frame rate to use in Standalone apps\nuse -1 to disable the limit")]
        public int standaloneFrameRate = 120; 
        /// <summary>
        /// Used instead of standaloneFrameRate when Application.isMobilePlatform is true at
        /// startup.
        /// </summary>
        [ConditionalHide("forceFrameRate", true), Tooltip("Maximum frame rate to use in mobile apps.\nUnity default is 30, still we strongly suggest to use 60 if possibile")]
        public int mobileFrameRate = 60;

        [Header("RAM Minimum Settings")]
        [Tooltip("Minimum mobile RAM needed to run on mobile expressed in megabytes (a warning will be shown if the minimum is not reached")]
        public int mobileMinRAM = 4000;
        [Tooltip("Minimum mobile RAM needed to run on Stand Alone expressed in megabytes (a warning will be shown if the minimum is not reached")]
        public int standAloneMinRAM = 8000;
		
        [Header("VRAM Minimum Settings")]
        [Tooltip("Minimum mobile VRAM needed to run on mobile expressed in megabytes (a warning will be shown if the minimum is not reached")]
        public int mobileMinVRAM = 2000;
        [Tooltip("Minimum mobile VRAM needed to run on Stand Alone expressed in megabytes (a warning will be shown if the minimum is not reached")]
        public int standAloneMinVRAM = 4000;
        [Tooltip("Minimum mobile VRAM needed to run in VR expressed in megabytes (a warning will be shown if the minimum is not reached")]
        public int VrMinVRAM = 6000;
		
        [Space, Tooltip("If true the windows size is limited between specified values\nNOTE: applied at application start, scripts can change this later if needed")]
        public bool limitWindowSize;
        [ConditionalHide("limitWindowSize", true), Tooltip("Minimum window size to use in Standalone apps\nApplies only in windowed mode")]
        public Vector2Int minWindowSize;

        /// <summary>
        /// BeforeSceneLoad timing puts these values in place before the first scene's objects run
        /// Awake, so scene scripts can still override them afterwards.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void OnBeforeSceneLoadRuntimeMethod()
        {
            // enforce an invariant culture
            if (instance.forceInvariantCulture)
            {
                // The default covers threads created later; the next line is still needed because
                // the main thread already exists and keeps its own culture.
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            }
			
            // set max frame rate to target
            if (instance.forceFrameRate)
                Application.targetFrameRate = Application.isMobilePlatform ? instance.mobileFrameRate : instance.standaloneFrameRate;

            // Runs only when limitWindowSize is set and passes minWindowSize as configured; with
            // the flag off, its default zero size is never passed on.
            if (instance.limitWindowSize)
                FullScreenDetector.instance.SetMinimumScreenSize(instance.minWindowSize);
        }
    }
}
