/*
 * Runs a set of endpoints together and tracks their completion: whenAny fires on the first request
 * to finish, whenAll once every request has finished, and isSuccess turns false if any request
 * failed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.Services {
    public class EndPointGroup {
        public int RequestsCount { get { return _requests.Count; } }
        public Action whenAll;
        public Action whenAny;
        public bool isSuccess;
        public bool areAllCompleted;

        List<EndPoint> _requests;
        int completed;

        public EndPointGroup(EndPoint[] requests = null) {
            _requests = new List<EndPoint>();
            isSuccess = true;
            completed = 0;
            if(requests != null) {
                foreach(var request in requests) {
                    _requests.Add(request);
                }
            }
        }

        public void Add(EndPoint ep) {
            _requests.Add(ep);
        }

        /// <summary>
        /// Example with three requests where the second fails: the first completion raises whenAny,
        /// and the third raises whenAll with areAllCompleted true and isSuccess false.
        /// </summary>
        void RequestCallback(EndPoint ep) {
            if (ep.isSuccess == false)
                isSuccess = false;
            completed++;
            if(completed == 1) {
                whenAny?.Invoke();
            }
            if(completed == _requests.Count) {
                areAllCompleted = true;
                whenAll?.Invoke();
            }
        }

        public void SendAll() {
            foreach(var ep in _requests) {
                // The handler is attached before Send, so a request that completes synchronously
                // is still counted.
                ep.OnComplete += delegate { RequestCallback(ep); };
                ep.Send();
            }
        }

        public void CancelAll() {
            foreach (var ep in _requests) {
                ep.Cancel();
            }
        }

        public float GetProgress() {
            float progress = 0;
            foreach(var ep in _requests) {
                progress += ep.GetProgress();
            }
            // Averages the members' progress; with no requests this is 0/0, which gives NaN.
            progress /= _requests.Count;
            return progress;
        }
    }
}
