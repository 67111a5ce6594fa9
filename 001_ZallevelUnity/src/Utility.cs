/*
 * Shared helpers for the library: a per-library temporary cache folder, JSON round-tripping
 * through DataContractJsonSerializer, hashing and hex encoding, extracting embedded resources,
 * stripping HTML, and turning server time strings into the device's local time. The static
 * constructor runs Init, which picks the base folder and creates the library subfolder. It then
 * builds the fixed server time zone, so every path helper and time conversion finds both ready.
 * Md5 and ByteArrayToHex give the same lowercase hex form, which GetFileNameFromUrl uses for cache
 * file names.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Zallevel.Unity
{
    internal class Utility
    {
        internal static bool RunIntoUnity = true;
        private static string TemporaryFolder = "";
        private static TimeZoneInfo ServerTimeZone = null;
        
        /// <summary>
        /// Runs once, before the first member access; Init comes first so the folder exists before
        /// any caller builds paths in it.
        /// </summary>
        static Utility()
        {
            Init();
            ServerTimeZone = CreateServerTimeZone();
        }

        private static void Init()
        {
            try
            {
                // If this property read throws, for any reason, the catch falls back to the system
                // temp path and clears RunIntoUnity.
                TemporaryFolder = UnityEngine.Application.temporaryCachePath;
            }
            catch
            {
                TemporaryFolder = Path.GetTempPath();
                RunIntoUnity = false;
            }
            finally
            {
                // ZallevelLogger only forwards to subscribers, so this entry is lost unless one is
                // attached before Utility is first touched.
                ZallevelLogger.Log(LogLevel.Information, TemporaryFolder);
                // Creates <base>/<assembly name>; the Exists check skips the call when the folder
                // is already there.
                if (!Directory.Exists(GetTemporaryFolder()))
                    Directory.CreateDirectory(GetTemporaryFolder());
            }
        }

        public static string LibName
        {
            get
            {
                var assemblyName = Assembly.GetExecutingAssembly().GetName();
                return assemblyName.Name;
            }
        }

        public static string ToJson(object data, Type type)
        {
            string json = null;
            var serializer = new DataContractJsonSerializer(type);
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, data);
                json = Encoding.UTF8.GetString(ms.ToArray());
            }
            return json;
        }

        /// <summary>
        /// Returns an object the caller must cast to type; a null json throws from
        /// Encoding.GetBytes, and malformed JSON throws from ReadObject.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            object data = null;
            var serializer = new DataContractJsonSerializer(type);
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                data = serializer.ReadObject(ms);
            }
            return data;
        }

        /// <summary>
        /// Two hex digits per byte, forced to lowercase: bytes 0x0A and 0xFF give "0aff", and an
        /// empty array gives "".
        /// </summary>
        public static string ByteArrayToHex(byte[] byteArray)
        {
            StringBuilder byteAsHex = new StringBuilder();
            foreach (byte b in byteArray)
                byteAsHex.Append(b.ToString("X2"));

            return byteAsHex.ToString().ToLower();
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes with AES, using a key and IV that GenerateKey and GenerateIV
        /// produce inside this call, and returns the ciphertext as lowercase hex, so the same text
        /// gives a different string on each call. With the default CBC mode and PKCS7 padding, the
        /// output fills whole 16-byte blocks: a 5-byte id gives 32 hex characters, and a 16-byte id
        /// gives 64.
        /// </summary>
        public static string EncryptUserId(string clearText)
        {
            string password = "password";

            byte[] clearBytes = Encoding.UTF8.GetBytes(clearText);
            
            byte[] bytes = new byte[256];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetNonZeroBytes(bytes);
            }

            var salt = bytes;
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes crypto = new Rfc2898DeriveBytes(password, salt, 12);
                encryptor.GenerateKey();
                encryptor.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        cs.Close();
                    }
                    clearText = ByteArrayToHex(ms.ToArray());
                }
            }
            return clearText;
        }

        public static string GetTemporaryFolder()
        {
            return Path.Combine(TemporaryFolder, LibName);
        }

        public static string GetTemporaryFolder(string folder)
        {
            return Path.Combine(Path.Combine(TemporaryFolder, LibName), folder);
        }

        public static string GetTemporaryFile(string file)
        {
            return Path.Combine(Path.Combine(TemporaryFolder, LibName), file);
        }

        public static string GetTemporaryFile(string folder, string file)
        {
            return Path.Combine(Path.Combine(Path.Combine(TemporaryFolder, LibName), folder), file);
        }

        /// <summary>
        /// Hashes the whole URL, query included, but takes the extension from Uri.LocalPath, which
        /// leaves the query out. A URL whose path ends in clip.mp3 and carries a query gives 32 hex
        /// characters plus ".mp3". A relative URL throws from the Uri constructor.
        /// </summary>
        public static string GetFileNameFromUrl(string url)
        {
            var uri = new Uri(url);
            string ext = Path.GetExtension(uri.LocalPath);
            return Md5(url) + ext;
        }

        /// <summary>
        /// Returns 32 lowercase hex characters; the dashes in BitConverter's "0A-FF" style are
        /// removed to match ByteArrayToHex.
        /// </summary>
        public static string Md5(string input)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        public static void SaveResourceToFile(string resource, string file)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The reader is built first, so a missing resource, for which
            // GetManifestResourceStream returns null, makes the BinaryReader constructor throw
            // before the target file is opened.
            using (BinaryReader reader = new BinaryReader(assembly.GetManifestResourceStream("Zallevel.Unity.Resources."+resource)))
            {
                using (BinaryWriter writer = new BinaryWriter(new FileStream(file, FileMode.Create)))
                {
                    byte[] data = new byte[65536];
                    int count = reader.Read(data, 0, data.Length);
                    while (count > 0)
                    {
                        writer.Write(data, 0, count);
                        count = reader.Read(data, 0, data.Length);
                    }
                    writer.Flush();
                }
            }
        }

        internal static string HtmlToPlainText(string html)
        {
            if (!string.IsNullOrEmpty(html))
            {
                // The non-greedy match removes each tag separately: "<b>a &amp; b</b>" becomes "a
                // & b". Null or empty input gives "".
                var text = Regex.Replace(html, "<.*?>", "");
                return System.Net.WebUtility.HtmlDecode(text);
            }
            return "";
        }

        internal static string GetTimeStamp(DateTime value)
        {
            // Eighteen digits, down to ten-thousandths of a second; a time of 14:05:09.1234 ends
            // the string with "1405091234".
            return value.ToString("yyyyMMddHHmmssffff");
        }

        internal static string GetTimeStamp(string value)
        {
            return ConvertDateTimeToLocalTimeZone(value).ToString("yyyyMMddHHmmssffff");
        }

        internal static DateTime GetDateTime(string value)
        {
            return ConvertDateTimeToLocalTimeZone(value);
        }

        internal static DateTime ConvertDateTimeToLocalTimeZone(string value)
        {
            // Only the exact form "yyyy-MM-dd HH:mm:ss" parses; a trailing fraction or a T
            // separator throws FormatException.
            DateTime result = DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The parsed value is read as server wall-clock time: 12:00 in summer, when
            // ServerTimeZone is UTC+2, is 10:00 UTC, so 11:00 on a device fixed at UTC+1.
            return TimeZoneInfo.ConvertTime(result, ServerTimeZone, TimeZoneInfo.Local);
        }

        internal static DateTime GetLocalTime()
        {
            return TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local, TimeZoneInfo.Local);
        }

        /// <summary>
        /// Builds a UTC+1 zone with a single rule covering all dates that adds one daylight hour,
        /// so conversions don't depend on the device knowing the zone id.
        /// </summary>
        private static TimeZoneInfo CreateServerTimeZone()
        {
            string id = "Europe/Rome";
            TimeSpan baseUtcOffset = TimeSpan.FromHours(1);
            string displayName = "(UTC+01:00) Amsterdam, Berlino, Berna, Roma, Stoccolma, Vienna";
            string standardDisplayName = "ora solare Europa occidentale";
            string daylightDisplayName = "ora legale Europa occidentale";
            // Week 5 in a floating rule means the last such weekday of the month: daylight time
            // starts the last Sunday of March at 02:00 and ends the last Sunday of October at
            // 03:00.
            TimeZoneInfo.AdjustmentRule[] adjustmentRules = new TimeZoneInfo.AdjustmentRule[]
            {
                            TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
                                DateTime.MinValue.Date, DateTime.MaxValue.Date,
                                TimeSpan.FromHours(1),
                                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(
                                    new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(
                                    new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday)
                            )
            };
            bool disableDaylightSavingTime = false;
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(id, baseUtcOffset, displayName, 
                standardDisplayName, daylightDisplayName, adjustmentRules, disableDaylightSavingTime);
            return timeZoneInfo;
        }
    }
}
