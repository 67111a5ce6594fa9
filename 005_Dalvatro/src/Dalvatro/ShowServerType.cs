using TMPro;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    [RequireComponent(typeof(TMP_Text))]
    public class ShowServerType : MonoBehaviour
    {
        public TMP_Text serverTypeText;

        /// <summary>
        /// The label is shown only for server types other than PRODUCTION, for example "… MODE";
        /// otherwise it is hidden.
        /// </summary>
        private void Start()
        {
            if((GenericSettings<Configuration>.instance.detectServerType != ServerType.PRODUCTION))
            {
                serverTypeText.text = GenericSettings<Configuration>.instance.detectServerType.ToString() + " MODE";
            }
            else
            {
                serverTypeText.gameObject.SetActive(false);
            }
        }
    }
}
