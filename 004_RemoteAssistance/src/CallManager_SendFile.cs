/*
 * Splits serialized files into fragments for sending over a WebRTC call and puts received
 * fragments back together. CallManager_SendFile keeps one SendFileClass per outgoing file and one
 * ReceiveFileClass per incoming file ID, and removes each entry when that object's callback
 * reports success, failure or completion. A SendFileClass starts sending from its constructor: it
 * serializes the RAFile, cuts the bytes into pieces of up to 4096 bytes, wraps each in an
 * RAFileFragment carrying its byte offset and the total size, and waits for the call's buffer to
 * drain when a send is refused. The receiver collects fragments until their byte count reaches the
 * total, orders them by offset and deserializes the rebuilt bytes into an RAFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorlenia.Services;

namespace RemoteAssistance
{
    #region SUPPORT_CLASSES
    public class CallManager_SendFile
    {
        private System.Action<RAFile, float> onProgressSendFile;
        private System.Action<RAFile> onSuccessSendFile;
        private System.Action<RAFile> onFailSendFile;
        private System.Action<RAFile> onReceiveFile;

        private Dictionary<int, SendFileClass> sendingFiles = new Dictionary<int, SendFileClass>();
        private Dictionary<int, ReceiveFileClass> receivingFiles = new Dictionary<int, ReceiveFileClass>();

        public CallManager_SendFile(Action<RAFile, float> onProgressSendFile, Action<RAFile> onSuccessSendFile, Action<RAFile> onFailSendFile, Action<RAFile> onReceiveFile)
        {
            this.onProgressSendFile = onProgressSendFile;
            this.onSuccessSendFile = onSuccessSendFile;
            this.onFailSendFile = onFailSendFile;
            this.onReceiveFile = onReceiveFile;
        }

        public void SendFile(Byn.Awrtc.ICall call, Byn.Awrtc.ConnectionId remoteUserId, RAFile file)
        {
            // The ID is a 32-bit hash of a fresh GUID; it travels in every fragment so the
            // receiver can group fragments of the same file. Dictionary.Add throws if the key is
            // already present.
            var fileID = Guid.NewGuid().GetHashCode();
            sendingFiles.Add(fileID, new SendFileClass(call, remoteUserId, fileID, file, OnProgressSendFile, OnSuccessSendFile, OnFailSendFile));
        }

        /// <summary>
        /// Bytes that fail to deserialize come back as null and are dropped. The first fragment
        /// seen with a given FileID creates its ReceiveFileClass, and later fragments join that
        /// one.
        /// </summary>
        public void ReceiveFile(byte[] data)
        {
            var fragment = SerializeFileHelper.FromBytesToFile<RAFileFragment>(data);
            if (fragment != null)
            {
                var id = fragment.FileID;
                if (!receivingFiles.ContainsKey(id))
                {
                    receivingFiles.Add(id, new ReceiveFileClass(id, OnCompleteReceiveFile));
                }

                receivingFiles[id].AddFragment(fragment);
            }
        }

        #region Send_events
        private void OnProgressSendFile(int fileID, RAFile file, float progress)
        {
            onProgressSendFile?.Invoke(file, progress);
        }

        /// <summary>
        /// The ContainsKey check makes a repeated callback for the same ID harmless; the entry is
        /// gone before outside handlers run.
        /// </summary>
        private void OnSuccessSendFile(int fileID, RAFile file)
        {
            if (sendingFiles.ContainsKey(fileID))
            {
                sendingFiles.Remove(fileID);
            }
            onSuccessSendFile?.Invoke(file);
        }

        private void OnFailSendFile(int fileID, RAFile file)
        {
            if (sendingFiles.ContainsKey(fileID))
            {
                sendingFiles.Remove(fileID);
            }
            onFailSendFile?.Invoke(file);
        }
        #endregion

        #region Receive_events
        /// <summary>
        /// Removes the finished receiver so a later file reusing the same ID starts with an empty
        /// fragment list.
        /// </summary>
        private void OnCompleteReceiveFile(int fileID, RAFile file)
        {
            if (receivingFiles.ContainsKey(fileID))
            {
                receivingFiles.Remove(fileID);
            }
            onReceiveFile?.Invoke(file);
        }
        #endregion
    }


    #region FILE_MANIPULATION
    /// <summary>
    /// Fragment of the complete file linked by the fileID
    /// </summary>
    [Serializable]
    public class RAFileFragment
    {
        public int FileID;
        /// <summary>
        /// Byte offset of FragmentData within the whole serialized file, not a fragment count: the
        /// third fragment of a file starts at 8192.
        /// </summary>
        public int Index;
        /// <summary>
        /// Length of the whole serialized file, repeated in every fragment so the receiver can tell
        /// when it has enough bytes.
        /// </summary>
        public int TotalSize;
        public byte[] FragmentData;
    }

    /// <summary>
    /// Class to control the receiving of the complete file
    /// </summary>
    public class ReceiveFileClass
    {
        private int fileID;

        private System.Action<int, RAFile> onCompleteReceiveFile;

        private int currentSize = 0;

        private List<RAFileFragment> receivedFragments = new List<RAFileFragment>();
        private RAFile file;

        public ReceiveFileClass(int fileID, System.Action<int, RAFile> onCompleteReceiveFile)
        {
            this.fileID = fileID;
            this.onCompleteReceiveFile = onCompleteReceiveFile;
        }

        public void AddFragment(RAFileFragment fragment)
        {
            var totalSize = fragment.TotalSize;
            receivedFragments.Add(fragment);
            currentSize += fragment.FragmentData.Length;
            // Completion is judged by bytes received, not by which offsets arrived. For TotalSize
            // 10000 the fragments carry 4096, 4096 and 1808 bytes, and the third one brings
            // currentSize to 10000 and triggers the rebuild.
            if (currentSize >= totalSize)
            {
                UnityEngine.Debug.LogWarning($"Completed receive file of size: {totalSize}");
                RecreateFile(totalSize);
            }
        }

        private async void RecreateFile(int totalSize)
        {
            // Each fragment is copied at its own byte offset, so the fragment with Index 4096
            // fills bytes 4096 to 8191 of fileData.
            List<RAFileFragment> fragments = receivedFragments.OrderBy(x => x.Index).ToList();
            byte[] fileData = new byte[totalSize];

            for (int i = 0; i < fragments.Count; i++)
            {
                Array.Copy(fragments[i].FragmentData, 0, fileData, fragments[i].Index, fragments[i].FragmentData.Length);
            }

            // Deserialization runs on a thread pool task; if it fails, the helper yields null and
            // that null is still passed to the completion callback.
            file = await SerializeFileHelper.FromBytesToFileAsync<RAFile>(fileData);
            onCompleteReceiveFile?.Invoke(fileID, file);
        }
    }

    /// <summary>
    /// Class to control the sending process
    /// </summary>
    public class SendFileClass
    {
        /// <summary>
        /// Limit on raw file bytes per fragment; the serialized RAFileFragment sent over the call
        /// is larger because it also carries the ID, offset and size.
        /// </summary>
        private const int MAX_FRAGMENT_SIZE = 4096;
        private const int NUMBER_OF_FRAGMENTS_PER_FRAME = 10;
        private const int MAX_SEND_ATTEMPTS = 1000;
        private const float TIMER_RETRY_SEND = 0.5f;

        private bool isCanceled;

        private Byn.Awrtc.ICall call;
        private Byn.Awrtc.ConnectionId remoteUserId;
        private int fileID;
        private RAFile file;

        private Action<int, RAFile, float> onProgress;
        private Action<int, RAFile> onSuccess;
        private Action<int, RAFile> onFail;



        public SendFileClass(Byn.Awrtc.ICall call, Byn.Awrtc.ConnectionId remoteUserId, int fileID, RAFile file, Action<int, RAFile, float> onProgress, Action<int, RAFile> onSuccess, Action<int, RAFile> onFail)
        {
            this.call = call;
            this.remoteUserId = remoteUserId;
            this.fileID = fileID;
            this.file = file;
            this.onProgress = onProgress;
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            Send();
        }

        public void StopSend()
        {
            isCanceled = true;
        }

        private async void Send()
        {
            var fileData = await SerializeFileHelper.FromFileToBytesAsync(file);

            int index = 0;
            int totalSize = fileData.Length;
            int counterFragments = 0;
            while (index < totalSize)
            {
                // Progress is reported before each fragment, so it starts at 0 and stays below 1:
                // 10000 bytes gives 0, 0.4096 and 0.8192, and only onSuccess marks the end.
                onProgress?.Invoke(fileID, file, (float)index / totalSize);

                // Every fragment but the last is full size; with 10000 bytes the last one holds
                // 10000 - 8192 = 1808.
                var bufferSize = Math.Min(totalSize - index, MAX_FRAGMENT_SIZE);

                byte[] buffer = new byte[bufferSize];
                Array.Copy(fileData, index, buffer, 0, bufferSize);

                RAFileFragment fragment = new RAFileFragment()
                {
                    FileID = fileID,
                    Index = index,
                    TotalSize = totalSize,
                    FragmentData = buffer
                };

                var fragmentData = SerializeFileHelper.FromFileToBytes(fragment);

                // The attempt budget applies to each fragment separately, because sendAttempt
                // restarts at 0 for every fragment.
                for (int sendAttempt = 0; sendAttempt < MAX_SEND_ATTEMPTS; sendAttempt++)
                {
                    if (call.Send(fragmentData, true, remoteUserId))
                    {
                        break;
                    }
                    else
                    {
                        // When the call refuses the data, the current buffered amount becomes the
                        // baseline, and the loop below waits in 0.5 second steps until the buffer
                        // drops below it. Each wait uses up one attempt, so a buffer that never
                        // drains exhausts the budget after about 500 seconds.
                        int bufferedAmount = call.GetBufferedAmount(remoteUserId, true);

                        while (!isCanceled && sendAttempt < MAX_SEND_ATTEMPTS - 1 && call.GetBufferedAmount(remoteUserId, true) >= bufferedAmount)
                        {
                            await System.Threading.Tasks.Task.Delay(Convert.ToInt32(1000 * TIMER_RETRY_SEND));
                            sendAttempt++;
                        }

                        if (isCanceled)
                            break;

                        // Reaching the last attempt index ends the whole send as a failure: the
                        // cancel flag is set, onFail fires, and the return skips the cancel branch
                        // after the loop so onFail is not raised twice.
                        if (sendAttempt == MAX_SEND_ATTEMPTS - 1)
                        {
                            UnityEngine.Debug.LogWarning($"<color=red> FAIL SEND FILE </color>");
                            StopSend();
                            onFail?.Invoke(fileID, file);
                            return;
                        }
                    }
                }
                index += bufferSize;
                counterFragments++;
                // After every 10 fragments (40960 file bytes) the method yields, so the rest of
                // the send is scheduled again instead of running on without a break.
                if (counterFragments % NUMBER_OF_FRAGMENTS_PER_FRAME == 0)
                {
                    await System.Threading.Tasks.Task.Yield();
                }

                if (isCanceled)
                    break;
            }
            // A send stopped through StopSend is reported as a failure, not as a success.
            if (isCanceled)
            {
                onFail?.Invoke(fileID, file);
                return;
            }
            UnityEngine.Debug.LogWarning($"Completed sending file of size: {totalSize}");
            onSuccess?.Invoke(fileID, file);
        }
    }
    #endregion
    #endregion
}
