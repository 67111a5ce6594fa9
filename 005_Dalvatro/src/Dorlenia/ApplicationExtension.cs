/*
 * Static helpers around Unity's platform information: a headset check based on the device model
 * string, an app quit, and two-way conversion between RuntimePlatform values and short or display
 * names. GetPlatformName and GetPlatformFromName share the same short codes, so a code from one
 * parses back with the other. The two editor values come back as their player platform, so
 * WindowsEditor gives "win", which parses back as WindowsPlayer. Any platform or name outside the
 * listed set throws rather than returning a default.
 */
using System;
using UnityEngine;

namespace Dorlenia
{
    public class ApplicationExtension
    {
        /// <summary>
        /// Case-sensitive substring match on SystemInfo.deviceModel; a model string containing
        /// either phrase counts as a headset, anything else returns false.
        /// </summary>
        public static bool IsMetaQuest()
        {
            string headsetType = SystemInfo.deviceModel;
            bool isMetaQuest = headsetType.Contains("Meta Quest") || headsetType.Contains("Oculus Quest");
            return isMetaQuest;
        }
        
        public static void QuitApp()
        {
            Application.Quit();
        }
        
        /// <summary>
        /// Always WindowsPlayer, whatever platform the code is actually running on.
        /// </summary>
        public static RuntimePlatform buildPlatform => RuntimePlatform.WindowsPlayer;
        
        /// <summary>
        /// Maps a platform to its short code, e.g. OSXEditor gives "osx"; only the Windows and OSX
        /// editors are listed, so LinuxEditor or WSAPlayerX64 reach the throw.
        /// </summary>
        public static string GetPlatformName(RuntimePlatform platform)
        {
            var toRet = "";
            if (platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.WindowsEditor)
                toRet = "win";
            else if (platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.OSXEditor)
                toRet = "osx";
            else if (platform == RuntimePlatform.IPhonePlayer)
                toRet = "ios";
            else if (platform == RuntimePlatform.Android)
                toRet = "android";
            else if (platform == RuntimePlatform.WebGLPlayer)
                toRet = "web";
            else if (platform == RuntimePlatform.LinuxPlayer)
                toRet = "linux";
            else if(platform == RuntimePlatform.WSAPlayerARM)
                toRet = "uwp";
            else
                throw new Exception("Unsupported platform "+platform);

            return toRet;
        }


        /// <summary>
        /// Same branches as GetPlatformName but returns display text; keep the two lists in step so
        /// every platform with a code also has a display name.
        /// </summary>
        public static string GetPrettyPlatformName(RuntimePlatform platform)
        {
            var toRet = "";
            if (platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.WindowsEditor)
                toRet = "Windows";
            else if (platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.OSXEditor)
                toRet = "OSX";
            else if (platform == RuntimePlatform.IPhonePlayer)
                toRet = "iOS";
            else if (platform == RuntimePlatform.Android)
                toRet = "Android";
            else if (platform == RuntimePlatform.WebGLPlayer)
                toRet = "Web";
            else if (platform == RuntimePlatform.LinuxPlayer)
                toRet = "Linux";
            else if (platform == RuntimePlatform.WSAPlayerARM)
                toRet = "Universal Windows Platform";
            else
                throw new Exception("Unsupported platform "+platform);

            return toRet;
        }

        public static RuntimePlatform GetPlatformFromName(string platformName)
        {
            // Lower-casing first lets "Android" or "WIN" match; only the Windows branch also
            // accepts a long form, "windows".
            platformName = platformName.ToLower();
            
            // This initial value is always replaced or the method throws, so it is never returned
            // as a fallback.
            var toRet = RuntimePlatform.WindowsPlayer;
            if (platformName == "win" || platformName == "windows")
                toRet = RuntimePlatform.WindowsPlayer;
            else if (platformName == "osx")
                toRet = RuntimePlatform.OSXPlayer;
            else if (platformName == "ios")
                toRet = RuntimePlatform.IPhonePlayer;
            else if (platformName == "android")
                toRet = RuntimePlatform.Android;
            else if (platformName == "web")
                toRet = RuntimePlatform.WebGLPlayer;
            else if (platformName == "linux")
                toRet = RuntimePlatform.LinuxPlayer;
            else if(platformName == "uwp")
                toRet = RuntimePlatform.WSAPlayerARM;
            else
                throw new Exception("Unsupported platform "+platformName);

            return toRet;
        }
    }
}
