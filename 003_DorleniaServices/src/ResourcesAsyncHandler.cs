/*
 * Loads assets from Unity Resources folders for ResourcesRequest objects. It polls the
 * asynchronous load, publishing progress and checking for cancellation between polls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Dorlenia.Services
{
    public class ResourcesAsyncHandler : IRequestHandler<ResourcesRequest>
    {
        //  -- Methods --

        public async Task HandleRequest(ResourcesRequest request)
        {
            var operation = Resources.LoadAsync(request.file);
            request.isSuccess = true;
            while (!operation.isDone)
            {
                Interlocked.Exchange(ref request.progress, operation.progress);
                if (request.token.IsCancellationRequested)
                {
                    request.error = "cancellation requested";
                    request.isSuccess = false;
                    break;
                }

                await Task.Yield();
            }
            
            // A null asset counts as a failure, so a missing file ends with "file not found". The
            // asset is stored on the request only on success.
            if (operation.asset == null)
            {
                request.isSuccess = false;
                request.error = "file not found";
            }

            if (request.isSuccess)
            {
                request.asset = operation.asset;
            }

            request.EndCallback?.Invoke();
        }
    }
}
