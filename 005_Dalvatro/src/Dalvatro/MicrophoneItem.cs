/*
 * Shows one microphone name in a scroller cell with separate idle and selected buttons, and passes
 * a selection on to the AudioOptions it was given.
 */
using UnityEngine;
using TMPro;
using EnhancedUI.EnhancedScroller;
using FrameS;

namespace Dalvatro
{
    public class MicrophoneItem : EnhancedScrollerCellView
    {

        [SerializeField] GameObject buttonIdle = default;
        [SerializeField] GameObject buttonSelected = default;
        [SerializeField] TMP_Text textIdle = default;
        [SerializeField] TMP_Text textSelected = default;
        
        private AudioOptions audioOptions;
        private string microphoneName;

        public void Init(string microphoneName, AudioOptions audioOptions)
        {
            this.microphoneName = microphoneName;
            this.audioOptions = audioOptions;

            RefreshCellView();
        }

        public override void RefreshCellView()
        {
            base.RefreshCellView();
            
            textIdle.text = this.microphoneName;
            textSelected.text = this.microphoneName;

            // The name saved by AudioOptions decides which button shows: exactly one of the two is
            // active, and the selected one only on an exact name match.
            var saveName = AudioOptions.GetSaveMicrophoneName();
            buttonIdle.SetActive(saveName != this.microphoneName);
            buttonSelected.SetActive(saveName == this.microphoneName);
        }

        public void OnSelectMicrophone()
        {
            audioOptions.SelectMicrophone(microphoneName);
        }
    }
}
