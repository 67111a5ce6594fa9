/*
 * Fetches the supervisor list from the configured getSupervisors endpoint and exposes only their
 * names, sorted, through the content-provider interface. ProcessResponse parses the JSON reply
 * into GetSupervisorsResponse with JsonUtility. It drops and logs entries with empty names, and it
 * replaces the stored list only when success is set and the supervisor array is present.
 * GetContent returns whatever list is current: empty before any successful reply, the previous
 * list after a failed one, and null after FreeContent.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    #region JSON REPLY STRUCTS

    [System.Serializable]
    public class GetSupervisorsResponse : BaseResponse
    {
        public List<Supervisor> supervisor;
    }

    [System.Serializable]
    public class Supervisor
    {
        public int id;
        public string name;
        public string username;
        public string email;
        public bool is_admin;
        public bool supervisor;
        public string creation_date;
    }

    #endregion

    public class GetSupervisorsCoroutine : BaseHTTPCoroutine, CoroutineProvider<List<string>>
    {
        private List<string> supervisorsResponse = new List<string>();

        public GetSupervisorsCoroutine() : base(GenericSettings<Configuration>.instance.getSupervisors)
        {
            
        }

        public List<string> GetContent()
        {
            return supervisorsResponse;
        }

        protected override BaseResponse ProcessResponse(string responseString)
        {
            GetSupervisorsResponse response = JsonUtility.FromJson<GetSupervisorsResponse>(responseString);
            // On failure or a missing array the reply is still returned unchanged and the old list
            // is kept.
            if (response.success && response.supervisor != null)
            {
                List<string> nameList = new List<string>();
                foreach (var supervisor in response.supervisor)
                {
                    if (!string.IsNullOrEmpty(supervisor.name))
                    {
                        nameList.Add(supervisor.name);
                    } else
                    {
                        Debug.LogError($"supervisor id={supervisor.id} has an empty name");
                    }
                }
                if (verbose)
                {
                    Debug.Log($"Supervisors list # {nameList.Count}:");
                    Debug.Log(string.Join("\n", nameList));
                }
                //\ SORTING CASE INSENSITIVE
                supervisorsResponse = nameList.OrderBy(s => s.ToLowerInvariant()).ToList();
            }

            return response;
        }

        public void FreeContent()
        {
            supervisorsResponse = null;
        }
    }
}
