/*
 * Loads a Unity asset bundle kept under a per-platform subfolder and stores it in asset. The
 * bundle comes from bytes read from disk or the cloud, or from a TextAsset's bytes.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.Services {
    public class GetAssetBundle : GetResource {
        public AssetBundle asset;

        public GetAssetBundle(string dir, string file) : base($"{dir}/{GetPlatform()}", file, "unity3d") { }
        public GetAssetBundle(string dir, string file, ResourcesStrategyType storage) : base($"{dir}/{GetPlatform()}", file, "unity3d", storage) { }

        protected override async Task ParseBinaryResult(byte[] buffer) {
            Debug.Log("START PARSING");
            asset = await LoadFromMerory(buffer);
            Debug.Log("END PARSING");
        }

        protected override async Task ParseObjectResult(UnityEngine.Object obj) {
            asset = await LoadFromMerory(((TextAsset)obj).bytes);
        }

        /// <summary>
        /// Starts the asynchronous load, yields between checks until the operation reports done,
        /// then returns its bundle.
        /// </summary>
        async Task<AssetBundle> LoadFromMerory(byte[] data) {
            var op = AssetBundle.LoadFromMemoryAsync(data);
            do {
                await Task.Yield();
            } while (op.isDone == false);
            return op.assetBundle;
        }

        static string GetPlatform() {
            // All Windows Store players share one folder name, and any platform not listed, such
            // as macOS or Linux, maps to "Other".
            return Application.platform switch {
                    RuntimePlatform.WSAPlayerARM => "UniversalWindowsPlatform",
                    RuntimePlatform.WSAPlayerX86 => "UniversalWindowsPlatform",
                    RuntimePlatform.WSAPlayerX64 => "UniversalWindowsPlatform",
                    RuntimePlatform.WindowsPlayer => "Windows",
                    RuntimePlatform.WindowsEditor => "Windows",
                    RuntimePlatform.Android => "Android",
                    RuntimePlatform.IPhonePlayer => "IOS",
                    _ => "Other",
                };
        }
    }
}
