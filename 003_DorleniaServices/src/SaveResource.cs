/*
 * Base class that writes bytes to a named resource. Send picks the target from the storage
 * setting: a local file write, a cloud upload through AWS or Node.js, or bundled assets, which are
 * refused at once. Every path raises OnComplete when it ends, with error set on failure.
 * GetProgress follows whichever request is current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.Services {
    public abstract class SaveResource : EndPoint {
        protected Request _request;
        protected byte[] _data;
        protected string _dir;
        protected string _file;
        protected string _extension;
        protected ResourcesStrategyType _storage;

        public SaveResource(string dir, string file, string extension, byte[] data) : this(dir, file, extension, data, ServicesManager.Instance.dorleniaSettings.resourcesStrategy) { }
        public SaveResource(string dir, string file, string extension, byte[] data, ResourcesStrategyType storage) {
            _storage = storage;
            _data = data;
            _dir = dir;
            _file = file;
            _extension = extension;
        }


        /// <summary>
        /// Matching ignores case, e.g. "PNG" gives "image/png", and any other extension throws
        /// NotSupportedException. Only the AWS upload calls this, so the other paths accept any
        /// extension.
        /// </summary>
        protected string GetMime() {
            return _extension.ToLower() switch {
                "json" => "application/json",
                "png" => "image/png",
                "jpg" => "image/jpg",
                "jpeg" => "image/jpeg",
                _ => throw new NotSupportedException(_extension),
            };
        }

        public override void Send() {
            switch (_storage) {
                case ResourcesStrategyType.CLOUD:
                    switch (ServicesManager.Instance.dorleniaSettings.microServicesStrategy) {
                        case MicroservicesStrategyType.AWS:
                            SendAWS();
                            break;
                        case MicroservicesStrategyType.NODEJS:
                            SendNodeJS();
                            break;
                    }
                    break;
                case ResourcesStrategyType.FILESYSTEM:
                    SendFilesystem();
                    break;
                case ResourcesStrategyType.RESOURCES:
                    SendResources();
                    break;
            }
        }

        protected void SendResources() {
            // Writing to RESOURCES storage fails immediately; isSuccess is not changed here.
            error = "Permission denied";
            OnComplete?.Invoke();
        }

        protected void SendFilesystem() {
            // Builds the same dir/file.extension path as GetResource.SendFilesystem, e.g.
            // "ui/logo.png", so a saved file can be read back there; an empty dir writes to the
            // storage root.
            string path = _dir != "" ? _dir + "/" : "";
            path += _file + "." + _extension;
            var request = new FilesystemWriteRequest(path, _data, true);
            request.EndCallback += delegate {
                isSuccess = request.isSuccess;
                if(isSuccess == false) {
                    error = request.error;
                }
                OnComplete?.Invoke();
            };
            _request = request;
            ServicesManager.Instance.EnqueueRequest(request);
        }

        /// <summary>
        /// This first step sends company, product, file name, folder and MIME type to get an upload
        /// URL, and SendAWS2 then PUTs the bytes. GetMime can throw here, before any request is
        /// queued.
        /// </summary>
        protected void SendAWS() {
            var parameters = new List<Parameter>();
            parameters.Add(new Parameter("company", ServicesManager.Instance.dorleniaSettings.companyName));
            parameters.Add(new Parameter("productID", ServicesManager.Instance.dorleniaSettings.productID));
            parameters.Add(new Parameter("filename", $"{_file}.{_extension}"));
            parameters.Add(new Parameter("foldername", _dir));
            parameters.Add(new Parameter("mime", GetMime()));
            var req = new DorleniaHTTPRequest(MethodType.GET, "resources", "uploadFile", parameters.ToArray()) {
                downloadHandler = new HTTPDownloadHandlerBuffer(),
                authentication = ServicesManager.Instance.dorleniaSettings.Session.token
            };
            req.EndCallback += delegate {
                if (req.isSuccess) {
                    var descr = req.GetResponse<UploadUrlAWS>();
                    // A transport success whose status is not "ok" still fails, with the server
                    // message as error.
                    if (descr.status == "ok") {
                        SendAWS2(descr.result.uploadURL);
                    }
                    else {
                        isSuccess = false;
                        error = descr.message;
                        OnComplete?.Invoke();
                    }
                }
                else {
                    isSuccess = false;
                    error = req.error;
                    OnComplete?.Invoke();
                }
            };
            ServicesManager.Instance.EnqueueRequest(req, RequestPriorityType.MEDIUM);
        }

        protected void SendAWS2(string url) {
            // The raw bytes go as a binary PUT body straight to the returned URL, and no
            // authentication is set on this request.
            var req = new HttpRequest(MethodType.PUT, url) {
                body = new HTTPUploadHandler(BodyContentType.BINARY, _data)
            };
            req.EndCallback += delegate {
                // isSuccess is only set here on the AWS path, so a successful upload is reported
                // by this second step.
                isSuccess = req.isSuccess;
                if (isSuccess == false) {
                    error = req.error;
                }
                OnComplete?.Invoke();
            };
            _request = req;
            ServicesManager.Instance.EnqueueRequest(req, RequestPriorityType.MEDIUM);
        }

        protected void SendNodeJS() {
            Debug.LogWarning("Missing wwwform support");
            // Posts the data as a binary body to the uploadFile endpoint with the session token,
            // and the response status decides success.
            var req = new DorleniaHTTPRequest(MethodType.POST, "resources", "uploadFile") {
                body = new HTTPUploadHandler(BodyContentType.BINARY, _data),
                downloadHandler = new HTTPDownloadHandlerBuffer(),
                authentication = ServicesManager.Instance.dorleniaSettings.Session.token
            };
            req.EndCallback += delegate {
                isSuccess = req.isSuccess;
                if (isSuccess) {
                    var response = req.GetResponse();
                    // A non-"ok" status sets error and clears isSuccess.
                    if (response.status != "ok") {
                        isSuccess = false;
                        error = response.message;
                    }
                }
                else {
                    error = req.error;
                }
                OnComplete?.Invoke();
            };
            _request = req;
            ServicesManager.Instance.EnqueueRequest(req, RequestPriorityType.MEDIUM);
        }

        /// <summary>
        /// Reports the current request's progress: 0 during the first AWS step and on the RESOURCES
        /// path, where no request is stored.
        /// </summary>
        public override float GetProgress() {
            if (_request != null)
                return _request.progress;
            else 
                return 0;
        }
    }
}
