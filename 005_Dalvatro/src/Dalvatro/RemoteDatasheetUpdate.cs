/*
 * Pushes a datasheet's local state to the server as one serial chain: an optional status change, a
 * read of the local data file if it exists, the datasheet upload, and then, on request, handling
 * of the remote progress file. The children run in the order they are added. So the status change
 * goes out before the upload, and the file read finishes before the uploader asks its provider for
 * content. remoteStatus records the status the server was last given.
 */
using System;
using System.IO;
using FrameS;
using UnityEngine;
using Dorlenia;
using static Dorlenia.TimeUtility;

namespace Dalvatro
{
    public class RemoteDatasheetUpdate : SerialCoroutine
    {
        private readonly ProcedureInfo procedureInfo;
        private readonly DatasheetData datasheet;
        private readonly bool updateRemoteProgressStatus;

        public static bool IsAvailable()
        {
            return DatasheetUploader.IsAvailable() && ChangeDatasheetStatus.IsAvailable();
        }

        public RemoteDatasheetUpdate(ProcedureInfo procedureInfo, DatasheetData datasheet,
                                     bool updateRemoteProgressStatus)
        {
            this.procedureInfo = procedureInfo;
            this.datasheet = datasheet;
            this.updateRemoteProgressStatus = updateRemoteProgressStatus;
        }

        /// <summary>
        /// Skips the request when status already equals remoteStatus. Only aborted, to_validate,
        /// to_sign and completed produce a request; any other status adds nothing, even when it
        /// differs.
        /// </summary>
        private void AddChangeStatusCoroutineIfNeeded(DatasheetData datasheet)
        {
            if ( datasheet.status == datasheet.remoteStatus )
            {
                return;
            }

            ulong requestTime = DateTimeToUnixTimeStamp(DateTime.UtcNow);
            ChangeDatasheetStatus changeStatus = null;

            switch ( datasheet.status )
            {
                // An aborted datasheet sends its interruption reason and no page.
                case ExecutionStatus.aborted:

                    changeStatus = new ChangeDatasheetStatus(datasheet, requestTime, -1, datasheet.interruptReason);
                    break;
                // A datasheet waiting for validation sends its current page index as
                // valueValidate.
                case ExecutionStatus.to_validate:

                    changeStatus = new ChangeDatasheetStatus(datasheet, requestTime, datasheet.pageIdx);
                    break;

                case ExecutionStatus.to_sign:
                    changeStatus = new ChangeDatasheetStatus(datasheet, requestTime);
                    break;
                case ExecutionStatus.completed:
                    changeStatus = new ChangeDatasheetStatus(datasheet, requestTime);
                    break;
            }

            if ( changeStatus != null )
            {
                // Copies only the request part of the returned metadata onto the local datasheet,
                // and only when both sides are non-null.
                changeStatus.successEvent += () =>
                                             {
                                                 DatasheetMetadataForDB metadataForDb = changeStatus.GetContent();
                                                 if ( datasheet.metadata != null && metadataForDb != null )
                                                 {
                                                     datasheet.metadata.request = metadataForDb.request;
                                                 }
                                             };
                AddChildCoroutine(changeStatus);
            }
        }

        protected override void DelayedInit()
        {
            base.DelayedInit();

            AddChangeStatusCoroutineIfNeeded(datasheet);

            // Stays null when there is no local data file; the uploader then has no provider and
            // sends no data field.
            CoroutineProvider<string> localDataReader = null;
            string localDataFilePath =
                ChecklistManager.GetLocalDataFilePath(this.procedureInfo, this.datasheet.version, this.datasheet.uid);
            if ( File.Exists(localDataFilePath) )
            {
                localDataReader = new ReadTextFileThread(localDataFilePath);
                AddChildCoroutine(localDataReader);
            }

            BaseCoroutine uploadDatasheet = new DatasheetUploader(this.procedureInfo, this.datasheet, localDataReader).SetWeight(80f);
            // remoteStatus is set only after a successful upload, so if the upload fails the
            // statuses still differ and the next run sends the status change again.
            uploadDatasheet.successEvent += () => { this.datasheet.remoteStatus = this.datasheet.status; };
            AddChildCoroutine(uploadDatasheet);

            if ( updateRemoteProgressStatus )
            {
                switch ( datasheet.status )
                {
                    // default(ExecutionStatus) cannot equal completed or aborted, because
                    // duplicate case labels would not compile; this status leaves the progress
                    // file untouched.
                    case default(ExecutionStatus):
                        break;
                    // A completed or aborted datasheet has its remote progress file deleted, and
                    // its local status is cleared once the whole chain succeeds.
                    case ExecutionStatus.completed:
                    case ExecutionStatus.aborted:
                        AddChildCoroutine(new PositionedFileDeleter(ChecklistManager.mainFolderName,
                                                                    ChecklistManager.GetProcedureSubFolderPath(
                                                                        this.procedureInfo),
                                                                    procedureInfo.GetLocalProgressFileName(
                                                                        this.datasheet.uid)));
                        successEvent += () =>
                                        {
                                            //after the full completion of the checklist allow it to start with 0 status
                                            this.procedureInfo.DeleteLocalStatus(this.datasheet.uid);
                                        };
                        break;
                    // Any other status uploads the local progress file instead.
                    default:
                        AddChildCoroutine(new ProcedureStatusUploader(this.procedureInfo, this.datasheet));
                        break;
                }
            }
        }
    }
}
