/*
 * Asks the resources service for the resources available to the current company, product, user,
 * role and customer company, and stores the result in resourceIndex.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.Services {
    public class GetRemoteResourcesIndex : EndPoint {
        public ResourceIndex resourceIndex;

        public override void Send() {
            var parameters = new List<Parameter>();
            parameters.Add(new Parameter("company", ServicesManager.Instance.dorleniaSettings.companyName));
            parameters.Add(new Parameter("productID", ServicesManager.Instance.dorleniaSettings.productID));
            // These parameters and the token below read the active Session, so this request must
            // only be sent after a session has been started.
            parameters.Add(new Parameter("user", ServicesManager.Instance.dorleniaSettings.Session.user.user));
            parameters.Add(new Parameter("role", ServicesManager.Instance.dorleniaSettings.Session.role.role));
            parameters.Add(new Parameter("customerCompany", ServicesManager.Instance.dorleniaSettings.customerCompanyName));
            var req = new DorleniaHTTPRequest(MethodType.GET, "resources", "getResourcesIndex", parameters.ToArray()) {
                authentication = ServicesManager.Instance.dorleniaSettings.Session.token,
                downloadHandler = new HTTPDownloadHandlerBuffer()                
            };
            req.EndCallback += () => {
                isSuccess = req.isSuccess;
                if (isSuccess) {
                    var resMessage = req.GetResponse<ResourceIndex>();
                    // A transport success is not enough: a response whose status is not "ok"
                    // becomes a failure that carries the server message.
                    if (resMessage.status == "ok") {
                        resourceIndex = resMessage.result;
                    } else {
                        isSuccess = false;
                        error = resMessage.message;
                    }
                }
                else {
                    error = req.error;
                }
                OnComplete?.Invoke();
            };
            // Queued at medium priority, like the other service calls here.
            ServicesManager.Instance.EnqueueRequest(req, RequestPriorityType.MEDIUM);
        }
    }
}
