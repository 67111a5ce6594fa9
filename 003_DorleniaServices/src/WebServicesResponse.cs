/*
 * JSON reply envelope. DorleniaServiceWithBodyAndResult treats status "ok" as success and
 * otherwise uses message as the error; result carries the typed payload.
 */
using System;

namespace Dorlenia.Services
{
    [System.Serializable]
    public class WebServicesResponse<T>
    {
        //  -- Fields --

        public string status;
        public string message;
        public T result;
    }

    [System.Serializable]
    public class WebServicesResponse
    {
        //  -- Fields --

        public string status;
        public string message;
    }
}
