/*
 * Coroutine provider that, when a file exists at the given path, reads it and deserializes its
 * JSON into a T; otherwise it exposes a BasicContentProvider<T>.
 */
using System;
using UnityEngine;
using Dorlenia;

namespace FrameS {
    /// <summary>
    /// If a file containing a json exists it is deserialized as T
    /// </summary>
    [Obsolete("unused and untested, consider removing")]
    public class ConditionalReadJsonCoroutine<T>:SerialCoroutineProvider<T>
    {
        private readonly string filePath;
        private T content;

        public ConditionalReadJsonCoroutine(string path)
        {
            filePath = path;
        }

        protected override void DelayedInit()
        {
            // The file's existence is checked here rather than in the constructor.
            if (System.IO.File.Exists(filePath)) {
                CoroutineProvider<string> readFileThread = new ReadTextFileThread(filePath);
                AddChildCoroutine(readFileThread);
                // Runs after the read child, so the file text is available; JsonUtility.FromJson
                // stores the result in content.
                AddChildCoroutine(new DelegateThread(() => {
                    string fileContent = readFileThread.GetContent();
                    content = JsonUtility.FromJson<T>(fileContent);
                }));
                // The delegate reads content when asked, so it returns the deserialized value
                // rather than the value content holds at this point.
                AddImmediateChildProvider(new DelegateContentProvider<T>(()=>content));
            }else{
                AddImmediateChildProvider(new BasicContentProvider<T>());
            }
        }

        public override void FreeMemory()
        {
            base.FreeMemory();
            // Clears the deserialized object after the base release.
            content = default(T);
        }
    }
}
