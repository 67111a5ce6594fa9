/*
 * Builds HTTP requests for the microservices backend and reads their JSON replies. Each
 * constructor forms the URL from the configured base URL, then /package/action, then an optional
 * query string from ParseParameters, and passes it to HttpRequest. After HTTPAsyncHandler has run
 * the request, GetResponse decodes the buffered body into a WebServicesResponse envelope.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Dorlenia.Services
{
    public class DorleniaHTTPRequest : HttpRequest
    {
        //  -- Constructors --

        public DorleniaHTTPRequest(MethodType method, string package, string action) : base(method,
            ServicesManager.Instance.dorleniaSettings.microservicesStrategyURL + "/" + package + "/" + action)
        {
        }

        /// <summary>
        /// With null or empty parameters the query part is empty, so the URL is the same as the
        /// first constructor's.
        /// </summary>
        public DorleniaHTTPRequest(MethodType method, string package, string action, Parameter[] parameters = null) : base(method,
            ServicesManager.Instance.dorleniaSettings.microservicesStrategyURL + "/" + package + "/" + action + ParseParameters(parameters))
        {
        }
        
        public DorleniaHTTPRequest(MethodType method, string package, string action, Dictionary<string, string> parameters = null) : base(method,
            ServicesManager.Instance.dorleniaSettings.microservicesStrategyURL + "/" + package + "/" + action + ParseParameters(parameters))
        {
        }

        //  -- Methods --
        public WebServicesResponse<T> GetResponse<T>()
        {
            // Needs a buffer download handler, because HTTPAsyncHandler copies the response bytes
            // into downloadHandler.data only for BUFFER responses.
            return JsonUtility.FromJson<WebServicesResponse<T>>(Encoding.UTF8.GetString(downloadHandler.data));
        }

        public WebServicesResponse GetResponse()
        {
            return JsonUtility.FromJson<WebServicesResponse>(Encoding.UTF8.GetString(downloadHandler.data));
        }

        //  -- Helper methods --
        private static string ParseParameters(Parameter[] parameters)
        {
            var composedParameters = "";

            if (parameters != null && parameters.Length > 0)
            {
                var i = 0;
                // Example: parameters (a,1) and (b,2) give "?a=1&b=2". Fields and values are
                // appended as they are, with no encoding.
                composedParameters += "?";
                foreach (var parameter in parameters)
                {
                    composedParameters += parameter.field + "=" + parameter.value;
                    // The counter keeps "&" off the last pair, so no trailing separator is left.
                    if (i < parameters.Length - 1)
                    {
                        composedParameters += "&";
                    }
                    ++i;
                }
            }

            return composedParameters;
        }
        
        private static string ParseParameters(Dictionary<string, string> parameters)
        {
            var composedParameters = "";

            if (parameters != null && parameters.Count > 0)
            {
                var i = 0;
                composedParameters += "?";
                // Pairs follow the order in which the dictionary enumerates its keys.
                foreach (var key in parameters.Keys)
                {
                    composedParameters += key + "=" + parameters[key];
                    if (i < parameters.Count - 1)
                    {
                        composedParameters += "&";
                    }
                    ++i;
                }
            }

            return composedParameters;
        }
    }
}
