/*
 * Decrypts a byte array on a worker thread through FileHeaderEncrypter.DecryptDataHeader. The
 * input comes either directly or from a provider that is read only when the thread runs. The
 * result is returned by GetContent and released by FreeContent or FreeMemory.
 */
using UnityEngine;
namespace Dorlenia.HTTP
{
    public class DecryptArrayThread : BaseThread,
        CoroutineProvider<byte[]>
    {
        private byte[] srcArray;
        private ContentProvider<byte[]> srcArrayProvider;
        private byte[] destArray;
        #region Result
        public byte[] GetContent()
        {
            return destArray;
        }

        public void FreeContent()
        {
            destArray = null;
        }

        public override void FreeMemory()
        {
            base.FreeMemory();
            FreeContent();
        }
        #endregion
        public DecryptArrayThread(byte[] srcArray)
        {
            this.srcArray = srcArray;
            srcArrayProvider = null;
        }
        public DecryptArrayThread(ContentProvider<byte[]> arrayProvider)
        {
            srcArray = null;
            srcArrayProvider = arrayProvider;
        }

        protected override void ThreadFunction()
        {
            // The provider is read here rather than in the constructor, so its content at the
            // moment the thread runs is what gets decrypted.
            if (srcArrayProvider != null)
                srcArray = srcArrayProvider.GetContent();
            destArray = FileHeaderEncrypter.DecryptDataHeader(srcArray);
        }
    }
}
