/*
 * Turns base64 text into bytes on a worker thread, optionally decrypts them, and keeps the result
 * for later callers through GetContent. The text comes either from a fixed string or from a
 * ContentProvider that is read only when the thread runs, so a provider filled by an earlier step
 * can feed it. Exceptions raised here are caught by BaseThread and become a failed completion, for
 * example a FormatException from malformed base64.
 */
namespace Dorlenia
{
    using System;
    using UnityEngine;

    public class Base64DecoderThread : BaseThread, CoroutineProvider<byte[]>
    {
        private bool decrypt;
        private string inputContent;
        private ContentProvider<string> contentProvider;

        private byte[] decoded;

        public byte[] GetContent()
        {
            return decoded;
        }

        public void FreeContent()
        {
            decoded = null;
        }
        
        public override void FreeMemory()
        {
            base.FreeMemory();
            FreeContent();
        }

        public Base64DecoderThread(string content, bool decrypt)
        {
            this.decrypt = decrypt;
            this.inputContent = content;
        }
        
        public Base64DecoderThread(ContentProvider<string> provider, bool decrypt)
        {
            this.decrypt = decrypt;
            this.contentProvider = provider;
        }

        protected override void ThreadFunction()
        {
            // Cleared first so GetContent returns null while decoding runs and after a failed
            // decode.
            decoded = null;
            char[] chars;
            // A provider, when one is given, takes precedence over the string and is read only
            // now, not at construction.
            if(contentProvider != null)
                chars = contentProvider.GetContent().ToCharArray();
            else
                chars = inputContent.ToCharArray();
            if(verbose)
                Debug.Log("content lenght " + chars.Length.ToString());
            byte[] bytes = Convert.FromBase64CharArray(chars, 0, chars.Length);
            if(verbose)
                Debug.Log("base64 decoded lenght " + bytes.Length.ToString());
            if(decrypt)
            {
                if(verbose)
                    Debug.Log("decrypting");
                var res = EncryptionUtility.Decrypt(bytes, 0);
                // A null result from Decrypt only logs a warning: the undecrypted bytes are kept
                // and the run still succeeds.
                if(res == null)
                {
                    Debug.LogWarning("decrypt failed");
                }
                else
                {
                    bytes = res;
                }
                if(verbose)
                    Debug.Log("decrypted lenght " + bytes.Length.ToString());
            }
            decoded = bytes;
        }
    }
}
