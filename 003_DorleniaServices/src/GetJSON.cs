/*
 * Deserializes a JSON resource into T with JsonUtility, from a TextAsset's text or from UTF-8
 * bytes, and stores the result in asset.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Dorlenia.Services {
    public class GetJSON<T> : GetResource {
        public T asset;

        public GetJSON(string dir, string file) : base(dir, file, "json") { }
        public GetJSON(string dir, string file, ResourcesStrategyType storage) : base(dir, file, "json", storage) { }

        protected override Task ParseObjectResult(UnityEngine.Object obj) {
            asset = JsonUtility.FromJson<T>((obj as TextAsset).text);
            return Task.CompletedTask;
        }

        protected override Task ParseBinaryResult(byte[] buffer) {
            asset = JsonUtility.FromJson<T>(Encoding.UTF8.GetString(buffer));
            return Task.CompletedTask;
        }
    }
}
