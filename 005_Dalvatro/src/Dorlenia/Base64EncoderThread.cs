/*
 * Mirrors the decoder. It takes bytes from a fixed array or from a provider read at run time,
 * optionally encrypts them, and stores their base64 string for GetContent. Unlike the decoder, a
 * failed encryption throws, which BaseThread turns into a failed completion with no string stored.
 */
namespace Dorlenia
{
    using System;
    using UnityEngine;

    public class Base64EncoderThread : BaseThread, CoroutineProvider<string>
    {
        private bool encrypt;
        private byte[] content;
        private ContentProvider<byte[]> contentProvider;

        private string encoded;

        public string GetContent()
        {
            return encoded;
        }

        public void FreeContent()
        {
            encoded = null;
        }
        
        public override void FreeMemory()
        {
            base.FreeMemory();
            FreeContent();
        }

        public Base64EncoderThread(byte[] content, bool encrypt)
        {
            this.encrypt = encrypt;
            this.content = content;
        }
        
        public Base64EncoderThread(ContentProvider<byte[]> provider, bool encrypt)
        {
            this.encrypt = encrypt;
            this.contentProvider = provider;
        }

        protected override void ThreadFunction()
        {
            // Reset first so a run that throws leaves GetContent returning null.
            encoded = null;
            byte[] bytes;
            if(contentProvider != null)
                bytes = contentProvider.GetContent();
            else
                bytes = content;
            if(verbose)
                Debug.Log("content lenght " + bytes.Length.ToString());
            if(encrypt)
            {
                if(verbose)
                    Debug.Log("encrypting");
                var res = EncryptionUtility.Encrypt(bytes, 0);
                if(res == null)
                {
                    // Thrown rather than logged, so no unencrypted text is produced when
                    // encryption was requested.
                    throw new Exception("encrypt failed");
                }
                else
                {
                    bytes = res;
                }
                if(verbose)
                    Debug.Log("encrypted lenght " + bytes.Length.ToString());
            }
            // Base64 output has 4 characters for every 3 input bytes, rounded up: 10 bytes become
            // a 16-character string.
            encoded = Convert.ToBase64String(bytes);
            if(verbose)
                Debug.Log("base64 encoded lenght " + encoded.Length.ToString());
        }
    }
}
