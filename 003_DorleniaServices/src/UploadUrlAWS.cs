/*
 * JSON response body that carries the URL a file is uploaded to.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Dorlenia.Services {
    [Serializable]
    public class UploadUrlAWS {
        public string uploadURL;
    }
}
