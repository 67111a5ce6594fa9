/*
 * Builds SerialCoroutine sequences that save or remove a procedure. Each runs the base uploader's
 * steps first and then the local file work. Saving initialises the procedure info from the
 * animation, serialises it on a thread, and writes the text to the local file path. When
 * uploadToRemote is set, it also logs in and uploads the same text and the procedure's languages.
 * Removal deletes the local file, logs in, and deletes the remote file at the configured delete
 * URL.
 */
using FrameS;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia;

namespace Dalvatro
{
    public class Procedure2DUploaders : StatusHolderUploader
    {
        public override CoroutineInterface GetSaveAndUploadProcedureCoroutine(ProcedureInfo procedureInfo, DorleniaAnimation anim, bool uploadToRemote = true)
        {

            SerialCoroutine serial = new SerialCoroutine();

            // The info is initialised from the animation before the base coroutine is created,
            // since that coroutine receives the same info.
            procedureInfo.Init(anim);

            serial.AddChildCoroutine(base.GetSaveAndUploadProcedureCoroutine(procedureInfo, anim, uploadToRemote));

            CoroutineProvider<string> animationTextGenerator = new DelegateProviderThread<string>(() => anim.Serialize(false, true));

            serial.AddChildCoroutine(animationTextGenerator);

            // The writer takes its text from the generator added just before, so serialisation has
            // to run earlier in the sequence.
            serial.AddChildCoroutine(new WriteTextFileThread(procedureInfo.localFilePath, animationTextGenerator));

            if (uploadToRemote)
            {
                // A login request comes before the upload so that the remote call runs with a
                // fresh session. The procedure's translations go up with it.
                serial.AddChildCoroutine(new LoginRequest(""));
                serial.AddChildCoroutine(new SceneTextFileUploader(procedureInfo.sceneName, procedureInfo.procedureFileName, animationTextGenerator));
                serial.AddChildCoroutine(new ProcedureLanguagesUploader(procedureInfo));
            }

            return serial;
        }

        public override CoroutineInterface GetRemoveProcedureCoroutine(ProcedureInfo procedureInfo, ModelData modelData)
        {
            SerialCoroutine serial = new SerialCoroutine();
            serial.AddChildCoroutine(base.GetRemoveProcedureCoroutine(procedureInfo, modelData));
            serial.AddChildCoroutine(new DeleteFileThread(procedureInfo.localFilePath));

            // Remote deletion follows local deletion, after a login request, using the procedure's
            // file name and scene name.
            serial.AddChildCoroutine(new LoginRequest(""));
            serial.AddChildCoroutine(new RemoteFileDeleter(Configuration.instance.fileDeleteUrl, procedureInfo.procedureFileName, procedureInfo.sceneName));
            return serial;
        }
    }
}
