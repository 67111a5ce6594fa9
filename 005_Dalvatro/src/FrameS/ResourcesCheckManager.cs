/*
 * Startup step that compares the device's RAM and video memory with platform minimums from
 * ApplicationStartup. If either is below its minimum and the user has not chosen to hide the
 * warning, it returns a sequence that opens LowRamPopup with a message key naming what is short,
 * then waits for that popup to close. Otherwise it returns null. The hide choice is cleared
 * whenever the minimums change: their JSON form is stored in PlayerPrefs and compared on each
 * call.
 */
using Dorlenia;

namespace FrameS
{
    using Dorlenia.UI;
    using UnityEngine;
    using System.Collections.Generic;

    /// <summary>
    /// Manager for resource check. Check if hardware used, has the minimum amount of ram/vram needed to use the app.
    /// </summary>
    public class ResourcesCheckManager : AbstractAsyncBehaviourPanel
    {
        public const string DONT_SHOW_LOW_RESOURCES_WARNING_AGAIN_SAVEKEY = "DontShowLowRamWarning";

        /// <summary>
        /// Holds the JSON of the last minimums seen, so a change in requirements can be detected.
        /// </summary>
        private const string ALL_MINIMUM_RESOURCES_KEY = "stringAllKeysMinimumResource";

        /// <summary>
        /// Serializable so JsonUtility can write its two fields.
        /// </summary>
        [System.Serializable]
        private struct MinimumResourceData
        {
            public int RamMinimum;
            public int VRamMinimum;
        }

        public override CoroutineInterface GetOpenIfNeededCoroutine()
        {
            // Must run before the flag is read, so new minimums bring the warning back in this
            // same run.
            ResetDontShowAgainSettingsIfChangedRequirements();

            List<string> resourceMissing = ChechIfMemoryResourceIsEnought();

            if( PlayerPrefs.GetInt(DONT_SHOW_LOW_RESOURCES_WARNING_AGAIN_SAVEKEY,0) == 0 && resourceMissing.Count > 0)
            {
                SerialCoroutine resourceCheckSerial = new SerialCoroutine();

                // Builds the popup text key from what is missing. With both RAM and VRAM short it
                // gives LOW_RAM_VRAM_WARNING; with only VRAM short it gives LOW_VRAM_WARNING.
                string warningMessage = "LOW_";
                if( resourceMissing.Contains( "RAM" ) ) warningMessage += "RAM_";
                if( resourceMissing.Contains( "VRAM" ) ) warningMessage += "VRAM_";
                warningMessage += "WARNING";

                // The popup is fetched by name and cast with as to PopupLowRamInstance, the type
                // that carries the don't-show-again checkbox.
                resourceCheckSerial.AddChildCoroutine( new DelegateCoroutine( () =>
                {
                    ( PopupManager.GetPopup( "LowRamPopup" ) as PopupLowRamInstance ).Open( warningMessage, PopupManager.PopupType.alert );
                }, 0 ) );
                // Holds the sequence until that same named popup is closed.
                resourceCheckSerial.AddChildCoroutine( new WaitPopupClose( "LowRamPopup" ) );

                return resourceCheckSerial;
            }

            return null;
        }

        /// <summary>
        /// Adds "RAM" and/or "VRAM" for each value below its minimum. Unity reports both sizes in
        /// megabytes, so 3072 MB of RAM against a minimum of 4096 adds "RAM". On any other platform
        /// the list stays empty and no warning is queued.
        /// </summary>
        private List<string> ChechIfMemoryResourceIsEnought()
        {
            List<string> resourceMissing = new List<string>();

            if( Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer )
            {
                if( SystemInfo.systemMemorySize < ApplicationStartup.instance.mobileMinRAM )
                    resourceMissing.Add( "RAM" );
                if( SystemInfo.graphicsMemorySize < ApplicationStartup.instance.mobileMinVRAM )
                    resourceMissing.Add( "VRAM" );
            }
            else if( Application.platform == RuntimePlatform.WindowsPlayer ||
                    Application.platform == RuntimePlatform.WindowsEditor ||
                    Application.platform == RuntimePlatform.OSXEditor ||
                    Application.platform == RuntimePlatform.OSXPlayer )
            {
                if( SystemInfo.systemMemorySize < ApplicationStartup.instance.standAloneMinRAM )
                    resourceMissing.Add( "RAM" );
                if( SystemInfo.graphicsMemorySize < ApplicationStartup.instance.standAloneMinVRAM )
                    resourceMissing.Add( "VRAM" );
            }
            else
            {
                Debug.LogWarning( "Resouce check not supported in the current platform" );
            }

            return resourceMissing;
        }

        private void ResetDontShowAgainSettingsIfChangedRequirements()
        {
            string newAllKeysMinimumResources = StringAllKeysMinimumResource();

            // A change in either minimum resets the hide choice and records the new values.
            if ( newAllKeysMinimumResources != PlayerPrefs.GetString(ALL_MINIMUM_RESOURCES_KEY,"") )
            {
                PlayerPrefs.SetInt( DONT_SHOW_LOW_RESOURCES_WARNING_AGAIN_SAVEKEY, 0 );
                PlayerPrefs.SetString( ALL_MINIMUM_RESOURCES_KEY, newAllKeysMinimumResources );
            }
        }

        /// <summary>
        /// Serializes the current platform's minimums, e.g. {"RamMinimum":4096,"VRamMinimum":1024}.
        /// Unsupported platforms only log a warning.
        /// </summary>
        private string StringAllKeysMinimumResource()
        {
            string stringMinimunResource = "";

            MinimumResourceData element = new MinimumResourceData { RamMinimum = 0, VRamMinimum = 0 };

            if( Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer )
            {
                element.RamMinimum = ApplicationStartup.instance.mobileMinRAM;
                element.VRamMinimum = ApplicationStartup.instance.mobileMinVRAM;
                stringMinimunResource = JsonUtility.ToJson( element );
            }
            else if( Application.platform == RuntimePlatform.WindowsPlayer ||
                    Application.platform == RuntimePlatform.WindowsEditor ||
                    Application.platform == RuntimePlatform.OSXEditor ||
                    Application.platform == RuntimePlatform.OSXPlayer )
            {

                element.RamMinimum = ApplicationStartup.instance.standAloneMinRAM;
                element.VRamMinimum = ApplicationStartup.instance.standAloneMinVRAM;
                stringMinimunResource = JsonUtility.ToJson( element );
            }
            else
            {
                Debug.LogWarning( "Resouce check not supported in the current platform" );
            }

            return stringMinimunResource;
        }
    }
}
