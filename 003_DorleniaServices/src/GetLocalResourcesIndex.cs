/*
 * Reads resourcesIndex.json from local storage and parses it into resourceIndex; TrySaveInCache in
 * GetResource rewrites this same file.
 */
using System.Text;
using UnityEngine;

namespace Dorlenia.Services {
    public class GetLocalResourcesIndex : EndPoint {
        private string _path = $"resourcesIndex.json";
        public ResourceIndex resourceIndex;

        public override void Send() {
            var request = new FilesystemReadRequest(_path, true);
            request.EndCallback += delegate {
                isSuccess = request.isSuccess;
                if (isSuccess) {
                    string text = Encoding.UTF8.GetString(request.buffer);
                    resourceIndex = JsonUtility.FromJson<ResourceIndex>(text);
                }
                else {
                    error = request.error;
                    // A missing file still reports failure but produces an empty index, so the
                    // first run starts with no cached entries.
                    if(error == "file not found") {
                        resourceIndex = new ResourceIndex();
                    }
                }
                OnComplete?.Invoke();
            };
            ServicesManager.Instance.EnqueueRequest(request);
        }
    }
}
