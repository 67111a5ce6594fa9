/*
 * Loads every procedure listed in a set of models, running up to the configured number of HTTP
 * jobs in parallel, and gathers the 2D media files the procedures use. For each procedure, a
 * serial chain reads the local procedure file. A delegate then deserializes it, merges in matching
 * 3D multimedia, attaches database data and datasheets, and appends its media names to a shared
 * list. Procedures that fail to read or parse, and drafts when requested, are removed from their
 * model. Read failures also add a translated message to the error list. Connection polling lives
 * here too.
 */
using FrameS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Dorlenia;
using static Dorlenia.BaseCoroutine;
using static Dorlenia.TimeUtility;
using DBData = Dalvatro.ProcedureInfo.ProcedureDataForDB;

namespace Dalvatro
{
    /// <summary>
    /// The content is the list of media file names; it can hold duplicates when procedures share a
    /// file, since each procedure's names are appended whole.
    /// </summary>
    public class ProceduresParser : ParallelCoroutineProvider<IEnumerable<string>>
    {
        private IEnumerable<ModelData> modelDataList;
        private readonly List<string> multimediaFilesList = new List<string>();
        /// <summary>
        /// Optional; when it is null, failures produce no message but the procedure is still
        /// removed.
        /// </summary>
        private List<string> procedureErrorsList;
        private readonly ContentProvider<List<DBData>> proceduresDataProvider;
        private readonly ContentProvider<List<DatasheetData>> datasheetsProvider;
        private readonly bool removeDrafts;

        /// <summary>
        /// Guards procedureInfos removals, the media list and the error list, which the parallel
        /// per-procedure children can touch at the same time.
        /// </summary>
        private object proceduresLockHandle = new object();

        /// <summary>
        /// Both providers are optional; without them, no database data or datasheets are attached.
        /// removeDrafts drops procedures marked as drafts.
        /// </summary>
        public ProceduresParser(IEnumerable<ModelData> modelDataProvider, List<string> ignoredErrorsList,
                                ContentProvider<List<DBData>> proceduresDataProvider = null,
                                ContentProvider<List<DatasheetData>> datasheetsProvider = null,
                                bool removeDrafts = false)
            : base(GenericSettings<Configuration>.instance.maxParallelHTTP)
        {
            this.modelDataList = modelDataProvider;
            this.procedureErrorsList = ignoredErrorsList;
            this.proceduresDataProvider = proceduresDataProvider;
            this.datasheetsProvider = datasheetsProvider;
            this.removeDrafts = removeDrafts;
        }

        /// <summary>
        /// Provider contents are read once here, so the providers must have finished before this
        /// parser initializes.
        /// </summary>
        protected override void DelayedInit()
        {
            List<DBData> proceduresData = null;
            if ( proceduresDataProvider != null )
            {
                proceduresData = proceduresDataProvider.GetContent();
            }

            List<DatasheetData> datasheetsData = null;
            if ( datasheetsProvider != null )
            {
                datasheetsData = datasheetsProvider.GetContent();
            }

            // One bad procedure must not fail the whole parse, so each child chain is also marked
            // as a failure that can be ignored.
            ignoreChildFailure = true;

            foreach ( ModelData modelData in modelDataList )
            {
                foreach ( ProcedureInfo procedureInfo in modelData.procedureInfos )
                {
                    SerialCoroutine c = new SerialCoroutine();
                    c.canIgnoreFailureAsChild = true;

                    //read the procedure file
                    CoroutineProvider<string> procFileDownloader =
                        new ReadTextFileThread(procedureInfo.localFilePath);

                    // Runs after the file read: takes and frees the text, then parses it according
                    // to its file extension.
                    VoidFunc onProcedureFileDownloadSuccess = delegate
                        {
                            string procedureFileContent = procFileDownloader.GetContent();
                            procFileDownloader.FreeMemory();

                            if ( verbose )
                            {
                                Debug.Log("deserializing " + procedureInfo.PrettyPrintString());
                            }

                            DorleniaAnimation procedure =
                                DeserializeProcedureByType(procedureInfo.procedureFileName, procedureFileContent, null);
                            // A null result, including one from an unknown extension, and a
                            // filtered draft both remove the procedure quietly, with no error
                            // message.
                            if ( (procedure == null) || (this.removeDrafts && procedure.draft) )
                            {
                                lock ( proceduresLockHandle )
                                {
                                    //remove this from the model data
                                    modelData.procedureInfos.Remove(procedureInfo);
                                }

                                return;
                            }

                            MultimediaManager.MultimediaFiles fileList =
                                MultimediaManager.Deserialize3DMultimedias(procedureInfo.sceneName, procedureInfo.slideNumber);

                            // Keeps only the 3D multimedia entries whose GUID the procedure uses,
                            // then adds their file names to used2DMedias once each. For example,
                            // entries A and B with only A in allUsedGuids add just A's file name.
                            fileList.multimedias = fileList.multimedias.Where
                                                           (x => procedure.allUsedGuids.Any(y => y == x.GUID))
                                                       .ToList();

                            foreach ( MultimediaManager.MultimediaData m in fileList.multimedias )
                            {
                                if ( !procedure.used2DMedias.Contains(m.fileName) )
                                {
                                    procedure.used2DMedias.Add(m.fileName);
                                }
                            }

                            lock ( proceduresLockHandle )
                            {
                                multimediaFilesList.AddRange(procedure.used2DMedias);
                            }

                            procedureInfo.Init(procedure);

                            if ( proceduresData != null )
                            {
                                // Database data is matched on both scene name and procedure file
                                // name; the first match wins, and no match leaves the procedure as
                                // Init set it.
                                DBData proceduresDBInfo = proceduresData.FirstOrDefault(p =>
                                    p.sceneName == procedureInfo.sceneName &&
                                    p.fileName == procedureInfo.procedureFileName);
                                if ( proceduresDBInfo != null )
                                {
                                    procedureInfo.SetProcedureDataFromDB(proceduresDBInfo);
                                }
                            }

                            // When databaseId is not ID_NOT_INITIALIZED, the procedure gets every
                            // datasheet whose procedure_id equals it.
                            if ( datasheetsData != null && procedureInfo.databaseId != ProcedureInfo.ID_NOT_INITIALIZED )
                            {
                                //populate datasheets for this procedure
                                procedureInfo.datasheets = datasheetsData
                                                           .Where(d => d.procedure_id == procedureInfo.databaseId)
                                                           .ToList();
                            }
                        };

                    // The read must come first in the serial chain so the delegate finds its
                    // content.
                    c.AddChildCoroutine(procFileDownloader);
                    c.AddChildCoroutine(new DelegateThread(onProcedureFileDownloadSuccess, 0.0f));

                    // When the chain fails, a translated PROCEDURE_UNAVAILABLE message naming the
                    // procedure and the model is recorded, and the procedure is removed from its
                    // model.
                    c.failureEvent += delegate(int errorCode, string errorMsg)
                                      {
                                          if ( procedureErrorsList != null )
                                          {
                                              lock ( proceduresLockHandle )
                                              {
                                                  procedureErrorsList.Add(TextManager.Translate("PROCEDURE_UNAVAILABLE",
                                                                                                procedureInfo.PrettyPrintString(),
                                                                                                modelData.displayName));
                                              }
                                          }

                                          lock ( proceduresLockHandle )
                                          {
                                              //remove this procedure from the model data
                                              modelData.procedureInfos.Remove(procedureInfo);
                                          }
                                      };

                    AddChildCoroutine(c);
                }
            }

            // Exposes the shared media list as this parser's content; the children above fill that
            // list as they run.
            AddImmediateChildProvider(new BasicContentProvider<IEnumerable<string>>(this.multimediaFilesList));
        }

        /// <summary>
        /// Chooses the parser from the file extension, compared without regard to case: .xml uses
        /// DorleniaAnimation.Deserialize and .json goes through ProcedureFileFormat. Any other
        /// extension logs an error and returns null. The object system may be null, as the parser
        /// above passes it.
        /// </summary>
        public static DorleniaAnimation DeserializeProcedureByType(string procedureFileName, string contentToParse,
                                                                  ObjectSystemFacade objectSystem)
        {
            DorleniaAnimation procedure = null;
            string fileType = Path.GetExtension(procedureFileName).ToLowerInvariant();

            if ( fileType == ".xml" )
            {
                procedure = DorleniaAnimation.Deserialize(contentToParse, objectSystem);
            }
            else if ( fileType == ".json" )
            {
                var format = Dorlenia.DorleniaCommand.ProcedureFileFormat.CreateFromJson(contentToParse);
                procedure = new DorleniaAnimation();
                procedure.InitFromProcedureFileFormat(format, objectSystem);
            }
            else
            {
                Debug.LogError("invalid procedure type in: " + procedureFileName);
            }

            return procedure;
        }
    }

    /// <summary>
    /// Lazily created singleton that owns at most one polling coroutine and copies each connection
    /// result into UserManager's offline mode before raising the static onConnectionChange event.
    /// </summary>
    public class ConnectionManager : LazyCreateSingleton<ConnectionManager>
    {
        public static VoidEvent onConnectionChange;

        /// <summary>
        /// Read only when a poller is created, so a change takes effect at the next StartPolling
        /// after a stop.
        /// </summary>
        public float pollingDelaySeconds = 30f;
        private Dorlenia.HTTP.PollConnectionCoroutine connectionPolling;

        /// <summary>
        /// Does nothing while a poller exists, so repeated calls keep a single poller. The poller
        /// receives !offlineMode from UserManager as its third argument.
        /// </summary>
        public void StartPolling()
        {
            if ( connectionPolling == null )
            {
                this.connectionPolling = new Dorlenia.HTTP.PollConnectionCoroutine(
                    GenericSettings<Configuration>.instance.webPageUrl,
                    pollingDelaySeconds,
                    !UserManager.instance.offlineMode);

                this.connectionPolling.onConnectionStatusChange += this.OnConnectionChange;
                this.connectionPolling.Run(true);
            }
        }

        /// <summary>
        /// Unsubscribes before stopping and clears the field in every case, so a later StartPolling
        /// builds a fresh poller.
        /// </summary>
        public void StopPolling()
        {
            if ( this.connectionPolling != null )
            {
                this.connectionPolling.onConnectionStatusChange -= OnConnectionChange;
                this.connectionPolling.Stop();
            }

            this.connectionPolling = null;
        }

        /// <summary>
        /// Offline mode is updated before listeners run, so onConnectionChange handlers already see
        /// the new value.
        /// </summary>
        private void OnConnectionChange(bool connected)
        {
            UserManager.instance.offlineMode = !connected;

            if ( onConnectionChange != null )
            {
                onConnectionChange();
            }
        }

        void OnDestroy()
        {
            StopPolling();
        }
    }

    /// <summary>
    /// Panel that stops any running poll when it starts and begins polling when asked to open; it
    /// returns no coroutine to wait for.
    /// </summary>
    public class StartConnectionPolling : AbstractAsyncBehaviourPanel
    {
        void Start()
        {
            //make sure to null this value if it was still running
            ConnectionManager.instance.StopPolling();
        }

        public override CoroutineInterface GetOpenIfNeededCoroutine()
        {
            ConnectionManager.instance.StartPolling();
            return null;
        }
    }
}
