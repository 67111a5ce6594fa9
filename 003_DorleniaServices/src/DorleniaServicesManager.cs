/*
 * Holds the service settings copied from DorleniaServicesSettings plus the current user session,
 * and drives the session lifecycle. StartNewSession closes any earlier session, creates a fresh
 * group of requests to run on close, and can start a periodic activity poller; CloseSession runs
 * that group before it clears the session. The two index loaders fill localResourceIndex and
 * remoteResourceIndex, which GetResource reads to decide whether a cloud resource is already
 * cached on disk.
 */
using UnityEngine;
using Dorlenia.Services;
using System;

namespace Dorlenia.Services {
    public class DorleniaServicesManager {
        public string companyName;
        public string customerCompanyName;
        public string productID;
        public string microservicesStrategyURL;
        public MicroservicesStrategyType microServicesStrategy;
        public DynamicResourceIndex localResourceIndex;
        public ResourceIndex remoteResourceIndex;
        public ResourcesStrategyType resourcesStrategy;
        public string localStoragePath;
        public string loginGrant;
        public bool doPostUserActivity;
        public UserSession Session { get; private set; }

        EndPointGroup _onSessionClose;
        PostUserActivity _postUserActivity;

        public DorleniaServicesManager(DorleniaServicesSettings settings) {
            companyName = settings.companyName;
            customerCompanyName = settings.customerCompanyName;
            productID = settings.productID;
            microServicesStrategy = settings.microServicesStrategy;
            microservicesStrategyURL = settings.microservicesStrategyURL;
            resourcesStrategy = settings.resourcesStrategy;
            // DEFAULT stores files under Unity's persistent data path and CUSTOM uses the path
            // given in settings; any other value throws.
            localStoragePath = settings.resourcesFilesystemPath switch {
                ResourcesFilesystemPath.DEFAULT => Application.persistentDataPath,
                ResourcesFilesystemPath.CUSTOM => settings.resourcesPath,
                _ => throw new ArgumentOutOfRangeException(nameof(settings.resourcesFilesystemPath)),
            };
            loginGrant = settings.loginGrant;
            doPostUserActivity = settings.doPostUserActivity;
        }

        public void StartNewSession(UserSession session) {
            // Closing first deals with the earlier session's close requests and poller before
            // Session is replaced; the group is created afterwards because CloseSession reads the
            // old one.
            CloseSession();

            _onSessionClose = new EndPointGroup();    

            Session = session;

            if (doPostUserActivity) {
                _postUserActivity = new PostUserActivity();
                _postUserActivity.StartPosting();
            }
        }

        public void GetLocalResourcesIndex(Action callback) {
            // Only the RESOURCES strategy skips the local index, while CLOUD and FILESYSTEM read
            // it from disk. The index is wrapped whether or not the read succeeded, and the
            // callback runs in every case.
            if (resourcesStrategy != ResourcesStrategyType.RESOURCES) {
                var req = new GetLocalResourcesIndex();
                req.OnComplete += delegate {
                    localResourceIndex = new DynamicResourceIndex(req.resourceIndex);
                    callback?.Invoke();
                };
                req.Send();
            } else {
                callback?.Invoke();
            }
        }

        public void GetRemoteResourcesIndex(Action callback) {
            // Only CLOUD needs the remote index, and the request reads the current Session, so a
            // session must be started first. On failure the earlier index is kept and the error is
            // only logged.
            if (resourcesStrategy == ResourcesStrategyType.CLOUD) {
                var req = new GetRemoteResourcesIndex();
                req.OnComplete += delegate {
                    if (req.isSuccess)
                        remoteResourceIndex = req.resourceIndex;
                    else
                        Debug.Log(req.error);
                    callback?.Invoke();
                };
                req.Send();
            } else {
                callback?.Invoke();
            }                
        }

        public void CloseSession(Action callback = null) {
            // With no open session nothing happens and callback is not invoked.
            if (Session != null) {
                if (_onSessionClose.RequestsCount > 0) {
                    // The group and poller are captured so the handler can tell whether a new
                    // session replaced this group while the close requests ran; if so, only the
                    // old poller is cancelled and the new session stays open.
                    var closingGroup = _onSessionClose;
                    var closingPoller = _postUserActivity;
                    _onSessionClose.whenAll += delegate {
                        if (_onSessionClose == closingGroup)
                            EndCloseSession();
                        else
                            closingPoller?.Cancel();
                        callback?.Invoke();
                    };
                    _onSessionClose.SendAll();
                } else {
                    EndCloseSession();
                    callback?.Invoke();
                }
            }
        }

        void EndCloseSession() {
            Session = null;
            if (_postUserActivity != null) {
                _postUserActivity.Cancel();
                _postUserActivity = null;
            }
        }

        public void AddOnSessionCloseRequest(EndPoint request) {
            _onSessionClose.Add(request);
        }
    }
}
