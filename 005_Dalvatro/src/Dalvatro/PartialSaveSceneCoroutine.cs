/*
 * A serial coroutine that runs three child steps in the order they are added: a local scene save,
 * a login request, and then a scene status upload.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

using FrameS;

namespace Dalvatro
{
    public class PartialSaveSceneCoroutine: SerialCoroutine
    {
        public PartialSaveSceneCoroutine() : base()
        {
            AddChildCoroutine(new SceneLocalSaver(false));

            AddChildCoroutine(new LoginRequest(""));

            AddChildCoroutine(new SceneStatusUploader(false));
        }
    }
}
