/*
 * Builds coroutine trees that move procedure translation files and their media between local
 * storage and the server. DownloadLanguagesForProcedures runs one ProcedureLanguagesDownloader per
 * procedure of every model in parallel, collecting failures as messages instead of failing.
 * ProcedureLanguageMediaDownloader reads a local translation and fetches the shared media and
 * checklist images it names, decrypting the shared media when encryption is on. The uploaders push
 * local translation JSON files to the procedure's remote translation folder. Every serial chain
 * except the single-language uploader starts with a login request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using MediaFilesInfoList = FrameS.SerializableFileList;

namespace Dalvatro {

    public class DownloadLanguagesForProcedures : Dorlenia.ParallelCoroutine {

        #region members

        private readonly IEnumerable< ModelData > modelDataList;
        private readonly List< string > errorsList;
        private readonly bool removeDrafts;

        private object lockHandle = new object();

        #endregion

        #region member methods

        /// <summary>
        /// Parallelism is capped at the configured maxParallelHTTP. The model sequence is only
        /// enumerated later, in DelayedInit, and errorsList may be null to skip collecting
        /// messages.
        /// </summary>
        public DownloadLanguagesForProcedures(IEnumerable<ModelData> modelDataProvider, List<string> ignoredErrorsList, bool removeDrafts = false)
            : base( Dorlenia.GenericSettings<Configuration>.instance.maxParallelHTTP ) {
            modelDataList = modelDataProvider;
            errorsList = ignoredErrorsList;
            this.removeDrafts = removeDrafts;
        }
        protected override void DelayedInit() {

            // With failures ignored, one procedure whose translations cannot be fetched does not
            // fail the whole group; its failure handler records a message instead.
            ignoreChildFailure = true;
            foreach( ModelData modelData in modelDataList) {

                if ( verbose )
                    Debug.Log( "languages: populating model " + modelData.displayName );

                foreach ( ProcedureInfo procedureInfo in modelData.procedureInfos ) {

                    if ( verbose )
                        Debug.Log( "languages: populating proc " + procedureInfo.PrettyPrintString() );

                    Dorlenia.BaseCoroutine coroutine = new ProcedureLanguagesDownloader( procedureInfo );
                    // Marks the child as one whose failure the parent may tolerate, working
                    // together with ignoreChildFailure above.
                    coroutine.canIgnoreFailureAsChild = true;
                    // Each lambda captures the procedureInfo and modelData of its own loop
                    // iteration, so the handlers act on the right procedure.
                    coroutine.successEvent += () => procedureInfo.UpdateLanguagesList( null );
                    coroutine.failureEvent += ( int errorCode, string errorMsg ) => {
                        // The lock serialises additions to the shared errors list coming from the
                        // handlers of sibling children.
                        if ( errorsList != null ) lock ( lockHandle ) {
                                errorsList.Add( Dorlenia.TextManager.Translate( "CHECKLIST_LANGUAGE_UNAVAILABLE", procedureInfo.PrettyPrintString(), modelData.displayName ) );
                            }
                    };

                    AddChildCoroutine( coroutine );

                }

            }

        }

        #endregion

    }

    public class ProcedureLanguageMediaDownloader : Dorlenia.SerialCoroutine {

        #region member methods

        /// <summary>
        /// Returns the distinct file names of shared media items (panel and procedure image, video
        /// and PDF) in the local translation. Returns an empty list when there are none, or null
        /// when the file cannot be read.
        /// </summary>
        public static List<string> GetMediaToDecryptForLanguage( ProcedureInfo procInfo, string language ) {

            ProcedureTranslationData translationData = ProcedureTranslation.Deserialize(procInfo, language);
            if (translationData == null)
            {
                Debug.LogError("error deserializing language data for procedure " + procInfo.procedureFileName + ", language " + language);
                return null;
            }

            List<string> result = new List<string>();
            foreach ( var transItem in translationData.list ) {
                if ( ProcedureTranslation.RequireSharedMediaFile( transItem.type ) ) {
                    result.Add( transItem.text );
                }
            }

            if ( result.Any() ) {
                result = result.Distinct().ToList();
            }
            return result;

        }

        public ProcedureLanguageMediaDownloader(ProcedureInfo procedureInfo, string version, string language) {
            procInfo = procedureInfo;
            this.version = version;
            this.language = language;
        }

        protected override void DelayedInit() {

            // A language not listed for the procedure adds no children, so nothing is downloaded.
            if ( !procInfo.languages.Contains( language ) ) {
                Debug.LogWarning( "procedure " + procInfo.procedureFileName + " doesn't include the requested language " + language );
                return;
            }

            ProcedureTranslationData translationData = ProcedureTranslation.Deserialize(procInfo, language);
            if (translationData == null)
            {
                Debug.LogError("error deserializing language data for procedure " + procInfo.procedureFileName + ", language " + language);
                return;
            }

            // Children run in order, so the login finishes before any download starts.
            AddChildCoroutine(new FrameS.LoginRequest(""));

            List<string> sharedFiles = new List<string>();
            List<string> checklistFiles = new List<string>();
            // Each item lands in at most one bucket: shared media is checked first, and only
            // checklist images go to checklistFiles.
            foreach (var transItem in translationData.list)
            {
                if (ProcedureTranslation.RequireSharedMediaFile(transItem.type))
                {
                    sharedFiles.Add( transItem.text );
                }
                else if (ProcedureTranslation.RequireChecklistMediaFile(transItem.type))
                {
                    checklistFiles.Add( transItem.text );
                }
            }
            // Duplicates are dropped so that each shared file is fetched once; the weight equals
            // the file count, e.g. 3 names give weight 3.
            if ( sharedFiles.Any() ) {
                sharedFiles = sharedFiles.Distinct().ToList();
                // download encrypted files
                AddChildCoroutine( new FrameS.MultimediaDownloader( new Dorlenia.BasicContentProvider<List<string>>( sharedFiles ) ).SetWeight(sharedFiles.Count) );
                // Decryption is queued after the download in the serial chain, so it runs on the
                // files just fetched.
                if (ConfigurationManager.useEncryption)
                {
                    AddChildCoroutine(new DecryptMultiFileCoroutine(sharedFiles, 4));
                }
            }
            // The remote folder listing must run before DownloadSelectedFromFolder, which takes
            // the lister and the wanted names and fetches only those.
            if ( checklistFiles.Any() ) {
                // download checklist files
                var fileListDownloader = new FrameS.FileInfoListDownloader( Dorlenia.GenericSettings<Configuration>.instance.loadSharedFileList, null, 0, ChecklistManager.mainFolderName,
                    ChecklistManager.GetRemoteTemplateAssetsFolderSubPath( procInfo, version, language ) );
                AddChildCoroutine( fileListDownloader );
                AddChildCoroutine( new DownloadSelectedFromFolder( fileListDownloader, checklistFiles ).SetWeight(checklistFiles.Count) );
            }

        }

        #endregion

        #region members

        private readonly ProcedureInfo procInfo;
        private readonly string version;
        private readonly string language;

        #endregion

    }

    /// <summary>
    /// Downloads every file of a procedure's remote translation folder in serial order: login, list
    /// the folder, then download all of it.
    /// </summary>
    public class ProcedureLanguagesDownloader : Dorlenia.SerialCoroutine {

        #region member methods

        public ProcedureLanguagesDownloader(ProcedureInfo procedureInfo) {
            procInfo = procedureInfo;
        }

        protected override void DelayedInit() {

            AddChildCoroutine( new FrameS.LoginRequest( "" ) );

            var fileListDownloader = new FrameS.FileInfoListDownloader( Dorlenia.GenericSettings<Configuration>.instance.loadSharedFileList, null, 0,
                procInfo.GetTranslationFolderMainPath(), procInfo.GetTranslationFolderSubPath() );
            AddChildCoroutine( fileListDownloader );
            // This download carries weight 60 against its siblings.
            AddChildCoroutine(new DownloadAllFromFolder(fileListDownloader, true).SetWeight(60f));

        }

        #endregion

        #region members

        private readonly ProcedureInfo procInfo;

        #endregion

    }

    public class ProcedureLanguagesUploader : Dorlenia.SerialCoroutine {

        #region member methods

        public ProcedureLanguagesUploader(ProcedureInfo procedureInfo) {
            procInfo = procedureInfo;
        }

        /// <summary>
        /// Uploads every local *.json translation of the procedure in parallel after a login; if
        /// the local folder does not exist, the parallel group gets no children.
        /// </summary>
        protected override void DelayedInit() {

            base.DelayedInit();

            AddChildCoroutine(new FrameS.LoginRequest(""));

            Dorlenia.MultiCoroutine multiUploadCoroutine = new Dorlenia.ParallelCoroutine( Dorlenia.GenericSettings<Configuration>.instance.maxParallelHTTP );

            string localTranslationFolder = procInfo.GetLocalTranslationPath();
            if ( System.IO.Directory.Exists( localTranslationFolder ) ) {
                foreach ( string filePath in System.IO.Directory.GetFiles( localTranslationFolder, "*.json" ) ) {
                    if ( verbose )
                        Debug.Log( "ProcedureLanguagesUploader: add uploader " + filePath );
                    // Each file keeps its local name under the procedure's remote translation main
                    // and sub path.
                    multiUploadCoroutine.AddChildCoroutine( new ReadAndUploadPositionedFile( filePath, procInfo.GetTranslationFolderMainPath(), procInfo.GetTranslationFolderSubPath(), System.IO.Path.GetFileName( filePath ),
                        false ) );
                }
            }

            AddChildCoroutine( multiUploadCoroutine.SetWeight( 80f ) );

        }

        #endregion

        #region members

        private readonly ProcedureInfo procInfo;

        #endregion

    }

    public class ProcedureSingleLanguageUploader : Dorlenia.SerialCoroutine {
        /// <summary>
        /// Children are added in the constructor, so the file's existence is checked when the
        /// object is built. No login is queued, and a missing file leaves the coroutine with no
        /// children.
        /// </summary>
        public ProcedureSingleLanguageUploader(ProcedureInfo procInfo, string language)
        {
            string localPath = procInfo.GetLocalTranslationFilePath( language );
            if (System.IO.File.Exists(localPath))
            {
                AddChildCoroutine(new ReadAndUploadPositionedFile(localPath, procInfo.GetTranslationFolderMainPath(), procInfo.GetTranslationFolderSubPath(), System.IO.Path.GetFileName(localPath),
                    false));
            }
        }
    }

} // namespace Dalvatro
