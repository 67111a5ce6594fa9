/*
 * Base class that loads a named resource and hands it to a subclass's ParseObjectResult or
 * ParseBinaryResult. Send picks the source from the storage setting: bundled assets, a local file,
 * or a cloud download through AWS or Node.js. Resources built with the three-argument constructor
 * are tracked. In CLOUD mode a tracked resource must appear in the remote index, is read from disk
 * when the local index already lists it, and is written to disk and added to the local index after
 * it is downloaded. OnComplete is raised after parsing finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.Services {
	public abstract class GetResource : EndPoint {
		protected Request _request;
		protected string _dir;
		protected string _file;
		protected string _extension;
		protected ResourcesStrategyType _storage;
		protected ResourceCategory _indexCategory;
		bool _doSaveInCache;
		bool _isTrackedResource;
		Resource _res;

		protected abstract Task ParseObjectResult(UnityEngine.Object obj);
		protected abstract Task ParseBinaryResult(byte[] buffer);

		/// <summary>
		/// this(...) first sets _isTrackedResource to false, so the flag has to be set to true
		/// again here, after that call.
		/// </summary>
		public GetResource(string dir, string file, string extension) : this(dir, file, extension, ServicesManager.Instance.dorleniaSettings.resourcesStrategy) {
			_isTrackedResource = true;
		}

		public GetResource(string dir, string file, string extension, ResourcesStrategyType storage) {
			_storage = storage;
			_dir = dir;
			_file = file;
			_extension = extension;
			_isTrackedResource = false;
			_doSaveInCache = false;
		}

		public override void Send() {
			switch (_storage) {
				case ResourcesStrategyType.CLOUD:
					SendHTTP();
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
			// No extension is added for bundled assets: dir "ui" and file "logo" give "ui/logo",
			// and an empty dir gives just "logo".
			string path = _dir != "" ? _dir + "/" : "";
			path += _file;
			var request = new ResourcesRequest(path);
			request.EndCallback += async delegate {
				isSuccess = request.isSuccess;
				if (isSuccess) {
					await ParseObjectResult(request.asset);
				} else {
					error = request.error;
				}
				OnComplete?.Invoke();
			};
			_request = request;
			ServicesManager.Instance.EnqueueRequest(request);
		}

		protected void SendFilesystem() {
			string path = _dir != "" ? _dir + "/" : "";
			// Uses the same layout as the cache writes, e.g. "ui/logo.png", so files saved by
			// TrySaveInCache are found here.
			path += _file + "." + _extension;
			var request = new FilesystemReadRequest(path, true);
			request.EndCallback += async delegate {
				isSuccess = request.isSuccess;
				if (isSuccess) {
					await ParseBinaryResult(request.buffer);
				} else {
					error = request.error;
				}
				OnComplete?.Invoke();
			};
			_request = request;
			ServicesManager.Instance.EnqueueRequest(request);
		}

		Resource GetResourceInfo() {
            if (_isTrackedResource) {
				// Fills _res and _indexCategory by reference; for untracked resources _res keeps
				// its current value.
				ServicesManager.Instance.dorleniaSettings.remoteResourceIndex.GetResource(_dir, _file, _extension, ref _res, ref _indexCategory);
			}
			return _res;
		}

        bool SavedInCache() {
            // Relies on _res having been filled by GetResourceInfo, so it is only called after
            // that.
            return ServicesManager.Instance.dorleniaSettings.localResourceIndex.Contains(_res);
        }

		void SendHTTP() {
            if (_isTrackedResource) {
                if(GetResourceInfo() != null) {
                    if (SavedInCache()) {
                        // Switching the storage and sending again reads the cached file from disk,
                        // and any later Send on this instance also goes straight to disk.
                        _storage = ResourcesStrategyType.FILESYSTEM;
                        Send();
                    } 
                    else {
                        // Only a tracked resource that was missing from the cache is marked to be
                        // saved after download.
                        _doSaveInCache = true;
                        switch (ServicesManager.Instance.dorleniaSettings.microServicesStrategy) {
                            case MicroservicesStrategyType.AWS:
                                SendAWS();
                                break;
                            case MicroservicesStrategyType.NODEJS:
                                SendNodeJS();
                                break;
                        }
                    }
                } else {
                    // A tracked resource that is not in the remote index fails at once, before any
                    // request is queued.
                    isSuccess = false;
                    error = "file not found";
                    OnComplete?.Invoke();
                }                

            } else {
                // Untracked cloud resources skip both indexes and are never cached.
                switch (ServicesManager.Instance.dorleniaSettings.microServicesStrategy) {
                    case MicroservicesStrategyType.AWS:
                        SendAWS();
                        break;
                    case MicroservicesStrategyType.NODEJS:
                        SendNodeJS();
                        break;
                }
            }
		}

		/// <summary>
		/// This first step asks the service for a download URL, and SendAWS2 then fetches the
		/// bytes. _request is not set here, so GetProgress stays 0 until the second step starts.
		/// </summary>
		protected void SendAWS() {
			var parameters = new List<Parameter>();
			parameters.Add(new Parameter("filename", $"{_file}.{_extension}"));
			parameters.Add(new Parameter("foldername", _dir));
			var req = new DorleniaHTTPRequest(MethodType.GET, "resources", "downloadFile", parameters.ToArray()) {
				downloadHandler = new HTTPDownloadHandlerBuffer(),
				authentication = SessionInfo.Token
			};
			req.EndCallback += delegate {
				if (req.isSuccess) {
					var descr = req.GetResponse<DownloadUrlAWS>();
					if (descr.status == "ok") {
						SendAWS2(descr.result.downloadURL);
					} else {
						isSuccess = false;
						error = descr.message;
						OnComplete?.Invoke();
					}
				} else {
					isSuccess = false;
					error = req.error;
					OnComplete?.Invoke();
				}
			};
			ServicesManager.Instance.EnqueueRequest(req, RequestPriorityType.MEDIUM);
		}

		protected void SendAWS2(string url) {
			var req = new HttpRequest(MethodType.GET, url) {
				downloadHandler = new HTTPDownloadHandlerBuffer()
			};
			req.EndCallback += async delegate {
				isSuccess = req.isSuccess;
				if (isSuccess) {
					await ParseBinaryResult(req.downloadHandler.data);
					// The save is started but not awaited, so OnComplete can fire before the file
					// and the index are written.
					TrySaveInCache(req.downloadHandler.data);
				} else {
					error = req.error;
				}
				OnComplete?.Invoke();
			};
			_request = req;
			ServicesManager.Instance.EnqueueRequest(req, RequestPriorityType.MEDIUM);
		}

		protected void SendNodeJS() {
			Parameter p1 = new Parameter("filename", $"{_file}.{_extension}");
			Parameter p2 = new Parameter("foldername", _dir);
			// Here the bytes come back inside the response body of the "downloadFiles" call, so no
			// second request is needed.
			var req = new DorleniaHTTPRequest(MethodType.GET, "resources", "downloadFiles", new[] { p1, p2 }) {
				downloadHandler = new HTTPDownloadHandlerBuffer(),
				authentication = SessionInfo.Token
			};
			req.EndCallback += async delegate {
				isSuccess = req.isSuccess;
				// When status is not "ok", error is set and isSuccess becomes false.
				if (isSuccess) {
					var response = req.GetResponse<byte[]>();
					if (response.status == "ok") {
						await ParseBinaryResult(response.result);
						TrySaveInCache(response.result);
					}
					else {
						isSuccess = false;
						error = response.message;
					}
				} else {
					error = req.error;
				}
				OnComplete?.Invoke();
			};
			_request = req;
			ServicesManager.Instance.EnqueueRequest(req, RequestPriorityType.MEDIUM);
		}

		void TrySaveInCache(byte[] data) {
			if (_isTrackedResource && _doSaveInCache) {
				var req = new SaveObject(_dir, _file, _extension, data, ResourcesStrategyType.FILESYSTEM);
				req.OnComplete += delegate {
					// This checks the save request's isSuccess, so the index entry is added only
					// if the file write succeeded.
					if (req.isSuccess) {
						// Adds the entry in memory, then writes the whole local index to
						// "resourcesIndex.json" at the storage root, which is the file
						// GetLocalResourcesIndex reads.
						ServicesManager.Instance.dorleniaSettings.localResourceIndex.resources.Add(_res, _indexCategory);
						var indexToSave = new ResourceIndex();
						indexToSave.resources = new ResourceIndexResources(ServicesManager.Instance.dorleniaSettings.localResourceIndex.resources);
						new SaveJSON("", "resourcesIndex", indexToSave, ResourcesStrategyType.FILESYSTEM).Send();
					}
				};
				req.Send();
			}
		}

		public override float GetProgress() {
			// Reports the progress of whichever request is current, or 0 before one has been
			// queued.
			if (_request != null)
				return _request.progress;
			else
				return 0;
		}
	}
}
