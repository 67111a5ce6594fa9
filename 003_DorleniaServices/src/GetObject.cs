/*
 * Returns a bundled asset as a plain object. Storage is always RESOURCES with no extension, so the
 * binary parse path only marks failure.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Dorlenia.Services {
    public class GetObject : GetResource {
        public object asset;

        public GetObject(string dir, string file) : base(dir, file, "", ResourcesStrategyType.RESOURCES) { }

        protected override Task ParseBinaryResult(byte[] buffer) {
            Debug.Log("NOT IMPLEMENTED!");
            isSuccess = false;
            return Task.CompletedTask;
        }

        protected override Task ParseObjectResult(UnityEngine.Object obj) {
            asset = obj;
            return Task.CompletedTask;
        }
    }
}
