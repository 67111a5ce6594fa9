/*
 * Keeps user feedback in a FIFO queue and uploads it one item at a time, writing the queue to a
 * JSON file while offline or after a batch failure. An online enqueue starts a serial chain of an
 * optional delay, a login and an upload of the queue head. Each success dequeues the head and
 * starts the next chain until the queue is empty, which clears the chain and deletes the file. A
 * failure schedules a retry after 300 seconds. ReadStoredData restores the saved queue and hooks
 * connection changes, which save on going offline and resume uploads on return.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Dorlenia;
using System.Linq;

namespace Dalvatro
{
    using FrameS;

    public class FeedbackQueue : LazyCreateSingleton<FeedbackQueue>
    {
        private string saveFilePath
        {
            get { return Path.Combine(GenericSettings<Configuration>.instance.persistentAppPath, "FeedbackQueue.json"); }
        }

        /// <summary>
        /// Non-null while a chain is running or waiting to retry; IsSending and the idle checks
        /// before starting a chain rely on this.
        /// </summary>
        private MultiCoroutine uploader = null;
        private const float UPLOAD_RETRY_DELAY_SECONDS = 300f;
        Queue<FeedbackData> queue = new Queue<FeedbackData>();


        public bool IsSending()
        {
            return uploader != null;
        }

        public void EnqueueFeedback(ProcedureInfo proc, string message, int step = -1)
        {
            // The timestamp is UTC Unix time, cast to int.
            FeedbackData feedbackData = new FeedbackData()
            {
                procedureId = proc.databaseId,
                timestamp = (int)TimeUtility.DateTimeToUnixTimeStamp(System.DateTime.UtcNow),
                message = message,
                step = step
            };
            EnqueueFeedback(feedbackData);
        }

        private void EnqueueFeedback(FeedbackData toSave)
        {
            // Items whose IsEmpty reports true are dropped before queuing.
            if (toSave.IsEmpty()) return;
            queue.Enqueue(toSave);

            // Offline, the whole queue is written to disk and uploading waits for a connection
            // change.
            if (UserManager.instance.offlineMode)
            {
                SaveOnPersistent();
            }
            else
            {
                // When the uploader is unavailable, the item stays only in the in-memory queue.
                if (!FeedbackUploader.IsAvailable()) return;
                // Only one chain runs at a time; a running chain reaches the new item through
                // OnUploaderSuccess.
                if(uploader == null)
                {
                    UploadFirstFromQueue();
                }
            }
        }

        private void OnUploaderSuccess()
        {
            // Each chain uploads queue.Peek(), so the head is the item just sent.
            queue.Dequeue();
            if (queue.Any())
            {
                UploadFirstFromQueue();
            }
            else
            {
                uploader = null;
                // With nothing left, any saved file is stale and is removed.
                if (File.Exists(saveFilePath))
                {
                    File.Delete(saveFilePath);
                }
            }
        }

        private void OnUploadFailureEvent(int errorCode, string errorMsg)
        {
            uploader = null;

            Debug.LogError(string.Format("Feedback Upload failed: {0} {1}", errorCode, errorMsg));

            // This coroutine attempts to upload the feedback in regular intervals, until it is successful.
            UploadFirstFromQueue(UPLOAD_RETRY_DELAY_SECONDS);
        }

        /// <summary>
        /// With a delay of 0, the chain starts with the login step at once.
        /// </summary>
        private void UploadFirstFromQueue(float delay = 0f)
        {
            try
            {
                uploader = new SerialCoroutine();
                if (delay > 0f)
                {
                    uploader.AddChildCoroutine(new DelegateCoroutine(null, delay));
                }
                uploader.AddChildCoroutine(new LoginRequest(""));
                uploader.AddChildCoroutine(new FeedbackUploader(queue.Peek()));
                // Handlers are attached before Run, so a chain that finishes at once still reports
                // back.
                uploader.successEvent += OnUploaderSuccess;
                uploader.failureEvent += OnUploadFailureEvent;
                uploader.Run(true);
            }
            catch (System.Exception e)
            {
                // An undelayed build that throws goes through OnUploadFailureEvent and becomes a
                // delayed retry.
                Debug.LogException(e);
                // A delayed chain that throws is not retried, so a build that always throws does
                // not recurse.
                if (delay > 0f)
                    uploader = null;
                else
                    OnUploadFailureEvent(-1, e.Message);
            }
        }

        /// <summary>
        /// Builds the chain without running it; the caller runs it. The loop uses a snapshot of the
        /// queue. With A, B, C queued, A's success dequeues A, and B's failure stops the chain and
        /// saves B and C.
        /// </summary>
        public BaseCoroutine GetUploadAllQueuedCoroutine()
        {
            SerialCoroutine coroutine = new SerialCoroutine();
            coroutine.AddChildCoroutine(new LoginRequest(""));
            foreach (FeedbackData d in queue.ToList())
            {
                CoroutineInterface uploader = new FeedbackUploader(d);
                uploader.successEvent += SingleUploaderSuccessEvent;
                coroutine.AddChildCoroutine(uploader);
            }
            coroutine.successEvent += OnUploadAllSuccess;
            coroutine.failureEvent += OnUploadAllFailureEvent;
            return coroutine;
        }

        private void SingleUploaderSuccessEvent()
        {
            queue.Dequeue();
        }

        private void OnUploadAllSuccess()
        {
            // Items enqueued while the batch ran are still queued, so they are saved.
            if (queue.Any())
            {
                SaveOnPersistent();
            }
            else if (File.Exists(saveFilePath))
            {
                File.Delete(saveFilePath);
            }
        }

        private void OnUploadAllFailureEvent(int errorCode, string errorMsg)
        {
            Debug.LogError(string.Format("Feedback Upload failed: {0} {1}", errorCode, errorMsg));
            // Items already uploaded were dequeued, so only the rest is saved.
            SaveOnPersistent();
        }

        void OnConnectionChange()
        {
            if (UserManager.instance.offlineMode)
            {
                SaveOnPersistent();
            }
            else
            {
                // delete old file once nothing is pending
                if (!queue.Any())
                {
                    File.Delete(saveFilePath);
                }
                // Back online with items pending and no chain active, uploading resumes from the
                // head.
                if (queue.Any() && uploader == null)
                {
                    UploadFirstFromQueue();
                }
            }
        }

        /// <summary>
        /// Keeps repeated ReadStoredData calls from subscribing twice.
        /// </summary>
        bool eventRegistered = false;

        void OnDestroy()
        {
            ConnectionManager.onConnectionChange -= OnConnectionChange;
            eventRegistered = false;
        }

        /// <summary>
        /// Reflects only the saved file, not items held in memory.
        /// </summary>
        public bool IsPendingDataAvailable()
        {
            return File.Exists(saveFilePath);
        }

        public void ReadStoredData()
        {
            if (!eventRegistered)
            {
                ConnectionManager.onConnectionChange += OnConnectionChange;
                eventRegistered = true;
            }

            if (File.Exists(saveFilePath))
            {
                try
                {
                    string json = File.ReadAllText(saveFilePath);
                    // Replaces the in-memory queue with the file's contents instead of merging
                    // them.
                    Deserialize(json);
                }
                catch (System.Exception e)
                {
                    // An unreadable file is logged and the current queue is kept.
                    Debug.LogException(e);
                }
            }
        }

        private void SaveOnPersistent()
        {
            try
            {
                string dataToWrite = Serialize();
                // The whole queue is rewritten on each save, including when it is empty.
                File.WriteAllText(saveFilePath, dataToWrite);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        private string Serialize(bool indent = false)
        {
            // JsonUtility serializes only objects with serializable fields, so the queue is copied
            // into a wrapper holding a List.
            return JsonUtility.ToJson(new SerializableList() { list = queue.ToList() }, indent);
        }

        private void Deserialize(string json)
        {
            SerializableList sl = JsonUtility.FromJson<SerializableList>(json);
            sl.AdjustVersion();
            this.queue = new Queue<FeedbackData>(sl.list);
        }

        /* *****************************************************************
         * 
         * Coroutine thre waits until all pending feedback has been uploaded
         * 
         * *****************************************************************/
        public class WaitForSend : BaseCoroutine
        {
            public override System.Collections.IEnumerator MainCoroutine()
            {
                // Checks once per frame. The retry chain is assigned to uploader before its
                // 300-second wait, so this also waits through retries.
                yield return new WaitUntil(() => { return !instance.IsSending(); });
                CallCompletedWithSuccess();
            }
        }

        /* **************************************************
         * 
         * Class used to serialize the database and to save it
         * 
         * ************************************************** */

        /// <summary>
        /// It's just used to wrap the list.
        /// </summary>
        [System.Serializable]
        public class SerializableList
        {
            /// <summary>
            /// Written into every saved file so AdjustVersion can tell which format it read.
            /// </summary>
            private static readonly int CURRENT_VERSION = 1;

            public int version = CURRENT_VERSION;
            public List<FeedbackData> list = new List<FeedbackData>();

            public void AdjustVersion()
            {
                int myVersion = version;
                int latestVersion = CURRENT_VERSION;
                // at the moment version doesn't change and so no reprocessing is necessary 
            }
        }
    }
}
