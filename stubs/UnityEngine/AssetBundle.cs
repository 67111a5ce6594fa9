// Stand-in for the Unity engine's AssetBundle: a bundle loaded from memory keeps its bytes; its assets are not read.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundle : Object
    {
        internal byte[] data;

        /// <summary>Empty or missing data gives no bundle, as in the engine.</summary>
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            var request = new AssetBundleCreateRequest { assetBundle = binary == null || binary.Length == 0 ? null : new AssetBundle { data = binary } };
            request.Complete();
            return request;
        }
    }
}
