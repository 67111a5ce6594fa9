/*
 * Turns a file chosen by the user into an RAFile holding its name, extension and bytes, for
 * sharing. SelectFileToShare stores the success and failure callbacks in fields, then asks the
 * subclass's GetFilePath for a path, which comes back through OnCompleteGetFilePath. A null or
 * empty path fails at once; otherwise SerializeFile maps the extension onto EFileExtension, reads
 * the file and hands the result to onSuccess.
 */
using System;
using System.IO;
using UnityEngine;

namespace RemoteAssistance
{
    public abstract class BaseFileBrowser : MonoBehaviour
    {
        protected Action<RAFile> onSuccess;
        protected Action<string> onFail;

        protected abstract void GetFilePath(Action<string> onComplete);
        
        public virtual void SelectFileToShare(Action<RAFile> onSuccess, Action<string> onFail)
        {
            // Stored before GetFilePath runs, because the completion can arrive synchronously or
            // later and reads these fields.
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            GetFilePath(OnCompleteGetFilePath);
        }

        protected virtual void OnCompleteGetFilePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                onFail?.Invoke("No file found");
                return;
            }

            SerializeFile(filePath, onSuccess, onFail);
        }

        protected virtual void SerializeFile(string filePath, Action<RAFile> onSuccess, Action<string> onFail)
        {
            // Based on filepath extension decide which file type is going to be created
            string extensionText = Path.GetExtension(filePath);
            // Remove dot at the beginning
            if (extensionText.Length > 0)
                extensionText = extensionText.Remove(0, 1);

            // Case-insensitive, so "photo.PNG" gives "PNG" and "clip.MP4" matches mp4; a path
            // without an extension leaves "", which fails to parse and goes to onFail.
            if (Enum.TryParse(extensionText, true, out EFileExtension fileExtension))
            {
                // Read the given file
                string fileName = Path.GetFileName(filePath);
                // The whole file is loaded into memory in one read.
                byte[] fileData = File.ReadAllBytes(filePath);

                // User callback
                RAFile sharedFile = new RAFile()
                {
                    FileExtension = fileExtension,
                    FileName = fileName,
                    Data = fileData
                };
                onSuccess?.Invoke(sharedFile);
            }
            else
            {
                // Incorrect file extension
                onFail?.Invoke("Wrong file extension. EFileExtension enum doesn't contain: " + extensionText);
                return;
            }
        }
    }
}
