/*
 * Holds what the Google translation coroutines share: the stored key, the endpoint addresses built
 * from the configured base URL, and the JSON request and response shapes. The endpoints are
 * properties, so a change to the configuration takes effect on the next request that reads them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia.HTTP;

namespace Dorlenia.GoogleTranslate
{
    /// <summary>
    /// Shared key storage, endpoints and request/response structures for the Google translation coroutines.
    /// <br/> please note that google api call for translation is changing constantly and so this class may need changes in the future.
    /// </summary>
    public static class GoogleTranslate
    {
        /// <summary>
        /// PlayerPrefs key under which GoogleKey is persisted.
        /// </summary>
        const string GOOGLE_KEY_PREFS = "GoogleTranslateApiKey";
        /// <summary>
        /// Trailing slashes are trimmed first, so a base of "host/" and a base of "host" both give
        /// "host/language/translate/v2".
        /// </summary>
        public static string V2_POST_TRANSLATE_REQUEST_URL => Configuration.instance.config.googleTranslateUrl.TrimEnd('/') + "/language/translate/v2";
        public const string V2_API_KEY_GET_PARAM = "key";
        /// <summary>
        /// Same value as the literal 128 that GoogleListTranslateCoroutine uses as its block size.
        /// </summary>
        public const int V2_MAX_TEXT_SEGMENTS = 128;
        /// <summary>
        /// The V3 coroutine appends a project ID and the suffix below to this prefix.
        /// </summary>
        public static string V3_POST_TRANSLATE_REQUEST_URL => Configuration.instance.config.googleTranslateUrl.TrimEnd('/') + "/v3/projects/";
        public const string V3_POST_TRANSLATE_REQUEST_URL_SUFFIX = ":translateText";
        public static string GoogleKey
        {
            // Returns an empty string when nothing has been stored. The V2 coroutines send this
            // value as the API key, while the V3 coroutine uses it as the project ID.
            get { return PlayerPrefs.GetString(GOOGLE_KEY_PREFS, ""); }
            set { PlayerPrefs.SetString(GOOGLE_KEY_PREFS, value); }
        }


        /* REQUEST RESPONSE STRUCTURES*/
        #region response structures v2
        [Serializable]
        public class V2SingleTranslationRequest
        {
            /// <summary>
            /// JsonUtility writes public fields under their own names, so these names are the JSON
            /// keys sent to the API; renaming a field changes the request.
            /// </summary>
            public string q;
            public string source;
            public string target;
        }
        [Serializable]
        public class V2MultiTranslationRequest
        {
            public string source;
            public string target;
            public List<string> q = new List<string>();
        }
        [Serializable]
        public class V2TranslateTextResponseTranslation
        {
            public string detectedSourceLanguage;
            public string translatedText;
        }
        [Serializable]
        public class V2TranslateTextResponseList
        {
            public List<V2TranslateTextResponseTranslation> translations = new List<V2TranslateTextResponseTranslation>();
        }
        [Serializable]
        public class V2TranslationResponse
        {
            /// <summary>
            /// In V2 the translations list sits under a top-level data object, so this wrapper has
            /// to match that nesting for parsing to reach it.
            /// </summary>
            public V2TranslateTextResponseList data = new V2TranslateTextResponseList();
        }

        #endregion

        #region response structures v3
        [Serializable]
        public class V3TranslationRequest
        {
            public string sourceLanguageCode;
            public string targetLanguageCode;
            public List<string> contents = new List<string>();
        }

        [Serializable]
        public class V3TranslatedText
        {
            public string translatedText;
        }

        [Serializable]
        public class V3TranslationResponse
        {
            /// <summary>
            /// V3 responses carry translations at the top level, without a data wrapper.
            /// </summary>
            public List<V3TranslatedText> translations = new List<V3TranslatedText>();
        }
        #endregion

    }

}
