/*
 * Generic envelope for server replies: WSConnection reads status and result for error handling,
 * and data is parsed into T, first as WSData to read action and name, then as the concrete payload
 * type.
 */
using System;
using System.ComponentModel;
using UnityEngine;

namespace RemoteAssistance
{
    [Serializable]

    public class WSResponse<T>
    {
        public string status;
        public string result;
        public string message;
        [DefaultValue(null)]
        public T data;

        public WSResponse(string status, string result, string message, T data)
        {
            this.status = status;
            this.result = result;
            this.message = message;
            this.data = data;
        }

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
