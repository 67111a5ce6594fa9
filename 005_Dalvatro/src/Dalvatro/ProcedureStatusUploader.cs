/*
 * Uploads a datasheet's local progress file to the procedure's remote sub-folder under the main
 * checklist folder, keeping the local file name. When the file does not exist, no child coroutines
 * are added and nothing is uploaded.
 */
using System.IO;
using FrameS;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class ProcedureStatusUploader : SerialCoroutine
    {
        private readonly ProcedureInfo procedureInfo;
        private readonly DatasheetData datasheet;

        public ProcedureStatusUploader(ProcedureInfo procedureInfo, DatasheetData datasheet)
        {
            this.procedureInfo = procedureInfo;
            this.datasheet = datasheet;
        }

        protected override void DelayedInit()
        {
            string localProgressFilePath = procedureInfo.GetLocalProgressFilePath(this.datasheet.uid);

            //this could be called before the very first procedure ended
            if ( File.Exists(localProgressFilePath) )
            {
                // The LoginRequest sits first in the serial chain, so the upload is started only
                // after it has run.
                AddChildCoroutine(new LoginRequest(""));
                AddChildCoroutine(new ReadAndUploadPositionedFile(localProgressFilePath,
                                                                  ChecklistManager.mainFolderName,
                                                                  ChecklistManager.GetProcedureSubFolderPath(
                                                                      this.procedureInfo),
                                                                  Path.GetFileName(localProgressFilePath), false));
            }
        }
    }
}
