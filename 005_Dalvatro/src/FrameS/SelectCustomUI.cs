/*
 * Chooses a UI skin by customer. Start applies the first configured skin as a default. The open
 * coroutine then applies the first skin whose customer name is a case-insensitive prefix of the
 * logged customer's name, falling back to the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Dorlenia.UI;
using Dorlenia;

namespace FrameS
{

    public class SelectCustomUI : AbstractAsyncBehaviourPanel
    {
        [Serializable]
        public class UISkinSettings
        {
            public string customerName;

            public TextAsset skinJson;
        }
        
        [SerializeField, Tooltip("Supported skins, first one is used as the default used for missing skins")] private List<UISkinSettings> customSkins = new List<UISkinSettings>();

        private void Start(){
            var settings = customSkins.FirstOrDefault();
            if (settings == null){
                return;
            }
            SkinManager.DeserializeSkin(settings.customerName, settings.skinJson.text);
        }

        public override CoroutineInterface GetOpenIfNeededCoroutine(){
            // With no skins configured, no coroutine is returned and the default from Start stays.
            if (customSkins.Count < 1){
                return null;
            }

            return new DelegateCoroutine(CheckCustomSkin);
        }

        private void CheckCustomSkin(){
            var nameToCompare = LazyCreateSingleton<UserManager>.instance.loggedUser.customerName.ToLowerInvariant();
            // Matching is by prefix in list order, so an entry "ab" matches a customer "AbCd"
            // ahead of any later entry that also matches.
            var choosedSettings = customSkins.FirstOrDefault(x => nameToCompare.StartsWith(x.customerName.ToLowerInvariant()));
            
            //if no skins match use the first
            if (choosedSettings == null){
                choosedSettings = customSkins[0];
            }
            
            SkinManager.DeserializeSkin(choosedSettings.customerName, choosedSettings.skinJson.text);
        }
    }
}
