/*
 * Shows the connection state as a sprite and a translated label, each picked from an online or
 * offline variant according to UserManager's offlineMode. It refreshes once at Start and on every
 * connection change while enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace Dalvatro
{
    using FrameS;

    public class ConnectionPanel : MonoBehaviour
    {
        [Header("Image")]
        [SerializeField]
        private Sprite onlineSprite = null;

        [SerializeField]
        private Sprite offlineSprite = null;

        [SerializeField]
        private Image connectionImage = null;

        [Header("Text")]
        [SerializeField]
        private string onlineKey;

        [SerializeField]
        private string offlineKey;

        [SerializeField]
        private TMP_Text connectionText=null;

        #region MonoBehaviour Methods
        /// <summary>
        /// OnEnable only subscribes, so this call sets the initial state before any connection
        /// event arrives.
        /// </summary>
        void Start()
        {
            UpdateConnectionPanel();
        }

        void OnEnable()
        {
            ConnectionManager.onConnectionChange += UpdateConnectionPanel;
        }

        void OnDisable()
        {
            ConnectionManager.onConnectionChange -= UpdateConnectionPanel;
        }
        #endregion

        #region private
        public void UpdateConnectionPanel()
        {
            SetConnection(!UserManager.instance.offlineMode);
        }

        /// <summary>
        /// The image and the text may each be left unassigned; a null target is skipped
        /// independently of the other.
        /// </summary>
        private void SetConnection(bool online)
        {
            Sprite sprite = online ? onlineSprite : offlineSprite;
            if (connectionImage != null)
            {
                connectionImage.sprite = sprite;
            }

            string key = online ? onlineKey : offlineKey;
            if (connectionText != null)
            {
                // The key is translated at each update, so the label uses the language active when
                // the connection changed.
                connectionText.text = TextManager.Translate(key);
            }
        }
        #endregion
    }
}
