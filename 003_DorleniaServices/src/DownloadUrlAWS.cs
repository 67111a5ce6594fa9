/*
 * JSON response body that carries the URL a file is downloaded from.
 */
using System;

namespace Dorlenia.Services {
    [Serializable]
    public class DownloadUrlAWS {
        public string downloadURL;
    }
}
