/*
 * Audio and lip-sync support for bot messages. `FillAudioData` turns a server audio path and raw
 * phoneme timestamps into a message's audio URL and a list of viseme timestamps, merging
 * consecutive repeats. `DownloadFile` fetches a file to disk and keeps it only if the result is
 * non-empty. `Message.DownloadAudioIfNotExist` relies on it to fill the audio cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Zallevel.Unity.Chat;

namespace Zallevel.Unity.Chat.Legacy
{
    internal class AudioUtils
    {

        internal static void FillAudioData(string apiUrl, ref Message message, string audioUrl, LipSyncData lipSync)
        {
            if (!string.IsNullOrEmpty(audioUrl))
            {
                message.Audio = new Message.AudioData();
                // The audio path is relative to the API base URL.
                message.Audio.Url = apiUrl + "/" + audioUrl;
            }
            if (lipSync != null)
            {
                message.LipSync = new Message.LipSyncData();
                message.LipSync.Model = lipSync.ModelId;
                // The list is created even when no timestamps arrive. `HasLipSync` then reports
                // false, because the list is empty.
                message.LipSync.TimeStamps = new List<Message.LipSyncTimeStampData>();
                if (lipSync.Timestamps != null)
                {
                    string prevValue = "";
                    foreach (LipsSyncTimestamps timestamp in lipSync.Timestamps)
                    {
                        if (lipSync.ModelId == "allosaurus")
                        {
                            // Times from this model are truncated to two decimals, so 1.239
                            // becomes 1.23.
                            timestamp.Start = Math.Truncate(timestamp.Start * 100) / 100;
                            timestamp.End = Math.Truncate(timestamp.End * 100) / 100;
                        }

                        Message.LipSyncTimeStampData time = new Message.LipSyncTimeStampData(timestamp.Start, timestamp.End, timestamp.Value);
                        if (lipSync.ModelId == "allosaurus")
                            time.Viseme = Viseme.GetAllosaurusViseme(time.Value);
                        else if (lipSync.ModelId == "amazon")
                            time.Viseme = Viseme.GetAmazonViseme(time.Value);

                        if (time.Viseme == null)
                        {
                            ZallevelLogger.Log(LogLevel.Warning, "Viseme mapping not found: " + time.Value);
                        }

                        // A new entry starts only for a mapped viseme whose raw value differs from
                        // the previous one. Otherwise the duration is added to the last entry's
                        // `Stop`. For example, "a" at 0–0.1 followed by "a" at 0.1–0.25 becomes
                        // one entry at 0–0.25. An unmapped value before any entry is dropped.
                        if (time.Viseme != null && prevValue != time.Value)
                        {
                            message.LipSync.TimeStamps.Add(time);
                        }
                        else
                        {
                            // Combine
                            if (message.LipSync.TimeStamps.Count > 0)
                                message.LipSync.TimeStamps[message.LipSync.TimeStamps.Count - 1].Stop += time.Duration;
                        }

                        // The previous value is updated even for merged or unmapped entries.
                        prevValue = time.Value;
                    }
                }
            }
        }

        internal static bool DownloadFile(string url, string file)
        {
            bool fileDownload = false;
            if (!string.IsNullOrEmpty(url))
            {
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        // The target directory is created when missing, so a fresh cache path can
                        // be written.
                        string directory = Path.GetDirectoryName(file);
                        if (!Directory.Exists(directory))
                            Directory.CreateDirectory(directory);

                        client.Headers.Add(HttpRequestHeader.UserAgent, Api.UserAgent);

                        client.DownloadFile(url, file);

                    }
                    catch (Exception ex)
                    {
                        ZallevelLogger.Log(LogLevel.Error, "Error download file: " + url);
                        ZallevelLogger.Log(LogLevel.Error, ex.Message);
                    }
                    finally
                    {
                        // Runs after success or failure. An empty or missing file is deleted, and
                        // the result is true only when a non-empty file exists.
                        fileDownload = FileNotEmpty(file);
                        if (!fileDownload)
                            File.Delete(file);
                    }
                }
            }
            return fileDownload;
        }

        private static bool FileNotEmpty(string path)
        {
            bool fileExists = File.Exists(path);
            if (fileExists)
            {
                fileExists = new FileInfo(path).Length > 0;
            }
            return fileExists;
        }
    }
}
