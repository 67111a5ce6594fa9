/*
 * Init stores the step, which others can read through step but cannot set; the serialized fields
 * link the scene objects for the index, name, selection marker and each preview state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace Dalvatro
{
    /// <summary>
    /// Row in the step list for one DorleniaStep, with selection and preview parts.
    /// </summary>
    public class SimpleStep : MonoBehaviour
    {
        [SerializeField]
        private GameObject stepSelected;
        [SerializeField]
        private TMP_Text stepIndex;
        [SerializeField]
        private TMP_Text stepName;
        [Header("Preview")]
        [SerializeField]
        private GameObject emptyImage;
        [SerializeField]
        private GameObject loadingImage;
        [SerializeField]
        private GameObject previewImageBackground;
        [SerializeField]
        private Image previewImage;
        [SerializeField]
        private GameObject textImage;
        [SerializeField]
        private GameObject videoImage;

        /// <summary>
        /// Assigned only through Init, and null until Init is called.
        /// </summary>
        public DorleniaStep step { get; private set; }
        
        private Texture2D stepTexture;

        public void Init(DorleniaStep step)
        {
            this.step = step;
        }
    }
}
