using UnityEngine;
using Dorlenia;
using Dorlenia.ProcedureModel;
using Dorlenia.UI;

using Dorlenia.Request;
using FrameS;
using Dorlenia.UserModel;
using Dorlenia.Encode;
using Dorlenia.ProcedureModel.MotionRecorder;

namespace Dalvatro
{
    /// <summary>
    /// Saves locally, logs in, then uploads the scene status, in that order, keeping the modified
    /// flag set so the procedure still counts as changed.
    /// </summary>
    public class PartialSaveSceneCoroutine: SerialCoroutine
    {
        public PartialSaveSceneCoroutine() : base()
        {
            AddChildCoroutine(new SceneLocalSaver(resetModifiedFlag: false));

            AddChildCoroutine(new LoginRequest(""));

            AddChildCoroutine(new SceneStatusUploader(resetModifiedFlag: false));
        }
    }
}
