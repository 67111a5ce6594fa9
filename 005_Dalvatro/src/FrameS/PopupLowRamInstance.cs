/*
 * Low-resource popup with a checkbox. SetDontShowAgainState writes 1 or 0 under the key that
 * ResourcesCheckManager reads to suppress its warning.
 */
using UnityEngine;
using UnityEngine.UI;
using Dorlenia.UI;

namespace FrameS
{
    public class PopupLowRamInstance : PopupInstanceTMPro
    {
        [Space]
        public DorleniaCheckbox checkbox;

        public void SetDontShowAgainState( bool newState )
        {
            PlayerPrefs.SetInt( ResourcesCheckManager.DONT_SHOW_LOW_RESOURCES_WARNING_AGAIN_SAVEKEY, newState ? 1 : 0 );
        }
    }
}
