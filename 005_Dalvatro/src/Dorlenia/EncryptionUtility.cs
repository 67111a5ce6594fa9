using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Dorlenia
{
    using System.Security.Cryptography;

    public static class EncryptionUtility
    {
        // Note: if it needs Unicode characters then use Encoding.Unicode instead
        // Note2: DES accept only 8bytes key. use RijndaelManaged for variable key size
        private static byte[] DES_encryptionKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// SetDESEncryptionkeys overwrites both arrays in place, so they always stay 8 bytes long.
        /// Every later Encrypt and Decrypt reads them.
        /// </summary>
        private static byte[] DES_encryptionSeed = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// DES takes a 64-bit key. The seed is the initialization vector and must match the 8-byte
        /// DES block.
        /// </summary>
        private const int DES_VALID_KEY_SIZE_BYTES = 8; // 64 bits

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes of source as 32 lowercase hex characters.
        /// </summary>
        public static string GetMd5String(string source)
        {
            string String = source;

            // Using MD5 produce a string digest
            // for key anc checksum
            using (MD5 md5Hash = MD5.Create())
            {
                String = GetMd5Hash(md5Hash, source);
            }

            return String;
        }

        public static bool VerifyMd5Hash(string input, string hash)
        {
            string hashOfInput = input;

            // Using MD5 produce a string digest
            // for key anc checksum
            using (MD5 md5Hash = MD5.Create())
            {
                hashOfInput = GetMd5Hash(md5Hash, input);
            }

            // Create a StringComparer an comare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // Case is ignored, so an uppercase hex hash from elsewhere still matches the lowercase
            // digest.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }

            return false;
        }
        private static string GetMd5Hash(MD5 md5Hash, string input)
        {

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes two lowercase hex digits per byte, e.g. 0x0A becomes "0a". 16 bytes
                // give 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Sets the keys that will be used by the DES encryption. The keys MUST be 8bytes long.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="seed">Seed.</param>
        public static void SetDESEncryptionkeys(byte[] key, byte[] seed)
        {
            // Both lengths are checked before anything is copied, so a rejected call leaves the
            // previous key and seed in place.
            if (key.Length != DES_VALID_KEY_SIZE_BYTES)
            {
                throw new InvalidOperationException("Invalid key size " + key.Length + ", the only allowed size is " + DES_VALID_KEY_SIZE_BYTES + " bytes");
            }
            if (seed.Length != DES_VALID_KEY_SIZE_BYTES)
            {
                throw new InvalidOperationException("Invalid seed size " + seed.Length + ", the only allowed size is " + DES_VALID_KEY_SIZE_BYTES + " bytes");
            }

            // The bytes are copied into the existing arrays. Later changes to the caller's arrays
            // do not affect encryption.
            key.CopyTo(DES_encryptionKey, 0);
            seed.CopyTo(DES_encryptionSeed, 0);
        }

        /// <summary>
        /// size 0 means the whole array, otherwise only the first size bytes are used. Any failure
        /// is logged and gives null. With the default padding, output grows to the next multiple of
        /// 8, e.g. 10 bytes become 16 and 8 become 16.
        /// </summary>
        public static byte[] Encrypt(byte[] content, int size = 0)
        {
            try
            {
                ICryptoTransform encryptor = GetEncryptor();

                using (MemoryStream ms = new MemoryStream())
                {
                    // Disposing the CryptoStream writes the final padded block, so ms.ToArray must
                    // run after this using closes.
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(content, 0, size == 0 ? content.Length : size);
                    }
                    return ms.ToArray();
                }

            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Input whose length is not a multiple of 8 fails on the final block. It is logged and
        /// gives null.
        /// </summary>
        public static byte[] Decrypt(byte[] content, int size = 0)
        {
            try
            {
                ICryptoTransform decryptor = GetDecryptor();

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(content, 0, size == 0 ? content.Length : size);
                    }

                    return ms.ToArray();
                }

            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }


        /// <summary>
        /// Builds a new transform from the current key and seed, so SetDESEncryptionkeys only
        /// affects calls made after it.
        /// </summary>
        private static ICryptoTransform GetEncryptor()
        {

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            return cryptoProvider.CreateEncryptor(DES_encryptionKey, DES_encryptionSeed);
        }

        private static ICryptoTransform GetDecryptor()
        {

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            return cryptoProvider.CreateDecryptor(DES_encryptionKey, DES_encryptionSeed);
        }

        /// <summary>
        /// publicKey is an RSA key in the XML format read by FromXmlString. The Base64 decode sits
        /// outside the try, so a malformed signature throws FormatException to the caller instead
        /// of returning false.
        /// </summary>
        public static bool RSAVerify(byte[] bytesToVerify, string base64sign, string publicKey, string hashing = "SHA256")
        {
            byte[] bytesSignToVerify = Convert.FromBase64String(base64sign);

            bool success = false;

            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKey);
                    HashAlgorithm hashFunction = HashAlgorithm.Create(hashing);

                    success = rsa.VerifyData(bytesToVerify, hashFunction, bytesSignToVerify);
                }
            }
            catch (Exception e)
            {
                // Errors from key parsing or verification return false, the same as a signature
                // that does not match.
                Debug.LogException(e);
                // Signature verification failed due to error
                return false;
            }

            return success;
        }
    }
}
