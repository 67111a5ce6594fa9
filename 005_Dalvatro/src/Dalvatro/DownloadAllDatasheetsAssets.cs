using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FrameS;
using UnityEngine;
using Dorlenia;
using static Dorlenia.TimeUtility;

namespace Dalvatro
{
    /// <summary>
    /// Downloads the data of every available datasheet for a procedure, deletes local datasheets
    /// that are no longer listed, then fetches progress files for the ones that
    /// have progress.
    /// </summary>
    public class DownloadAllDatasheetsAssets : SerialCoroutine
    {
        private readonly ProcedureInfo procInfo;
        private readonly ContentProvider<List<DatasheetData>> datasheetProvider;

        public DownloadAllDatasheetsAssets(ProcedureInfo procedureInfo,
                                           ContentProvider<List<DatasheetData>> datasheetProvider)
        {
            this.procInfo = procedureInfo;
            this.datasheetProvider = datasheetProvider;
        }

        protected override void DelayedInit()
        {
            // Assumes the provider has already produced its list; every entry is also expected to
            // carry metadata.
            List<DatasheetData> availableDatasheets = this.datasheetProvider.GetContent();
            if ( this.verbose )
            {
                Debug.Log("num datasheets = " + availableDatasheets.Count);
            }

            foreach ( DatasheetData d in availableDatasheets )
            {
                AddChildCoroutine(new ChecklistDataDownloader(this.procInfo, d.uid, d.version));
            }

            //since there are some datasheets with 0 progress that still have to be downloaded as they have data which gets
            //displayed on start
            List<string> availableDatasheetGuids = availableDatasheets.Select(d => d.uid).ToList();

            // delete unavailable datasheets
            // do this after the download of all data above, unavailable datasheets will not be downloaded, but will be deleted
            AddChildCoroutine(new DelegateThread(() => { DeleteUnavailableDatasheets(availableDatasheetGuids); }, 0.0f));

            // Only datasheets with progress above 0 have a remote progress file to fetch.
            List<string> fileNameFilter = availableDatasheets.Where(d => d.metadata.progress > 0).Select(d => procInfo.GetLocalProgressFileName(d.uid)).ToList();
            // do not attempt a download if 0 status files are available
            if ( fileNameFilter.Any() )
            {
                CoroutineProvider<SerializableFileList> remoteFileList = new FileInfoListDownloader(
                    GenericSettings<Configuration>.instance.loadSharedFileList, null, 0,
                    ChecklistManager.mainFolderName, ChecklistManager.GetProcedureSubFolderPath(this.procInfo));
                AddChildCoroutine(remoteFileList);

                AddChildCoroutine(new DownloadSelectedFromFolder(remoteFileList, fileNameFilter));
            }

            // The weight scales with the number of children; for example 4 children give a weight
            // of 8.
            this.weight = GetChildNumber() * 2;
        }

        //a datasheet could be removed, those should be deleted as well
        private void DeleteUnavailableDatasheets(List<string> availableDatasheetGuids)
        {
            string procedureFolderPath = ChecklistManager.GetLocalBaseProcedureFolderPath(this.procInfo);
            if ( !Directory.Exists(procedureFolderPath) )
            {
                //no datasheets are available, so nothing to clean up
                return;
            }

            // Each data file sits in a folder named by its datasheet GUID, so the parent folder
            // name identifies the datasheet.
            string[] files = Directory.GetFiles(procedureFolderPath, ChecklistManager.dataFileName, SearchOption.AllDirectories);
            
            foreach ( string f in files )
            {
                string d = Path.GetDirectoryName(f);
                string guid = Path.GetFileName(d);
                // Checks that the folder still exists, since an earlier pass of this loop may
                // already have deleted it.
                if ( !availableDatasheetGuids.Contains(guid) && Directory.Exists(d) )
                {
                    Directory.Delete(d, true);
                }
            }
        }
    }

    /// <summary>
    /// Downloads one datasheet's data and its progress file, whether or not it has progress.
    /// </summary>
    public class DownloadDatasheetAssets : SerialCoroutine
    {
        private readonly ProcedureInfo procInfo;
        private readonly DatasheetData datasheet;

        public DownloadDatasheetAssets(ProcedureInfo procedureInfo, DatasheetData datasheet)
        {
            this.procInfo = procedureInfo;
            this.datasheet = datasheet;
        }

        protected override void DelayedInit()
        {
            AddChildCoroutine(new ChecklistDataDownloader(procInfo, datasheet.uid, datasheet.version));

            string localProgressFileName = procInfo.GetLocalProgressFileName(this.datasheet.uid);
            List<string> fileNameFilter = new List<string> {localProgressFileName};
            
            CoroutineProvider<SerializableFileList> remoteFileList = new FileInfoListDownloader(
                GenericSettings<Configuration>.instance.loadSharedFileList, null, 0,
                ChecklistManager.mainFolderName, ChecklistManager.GetProcedureSubFolderPath(this.procInfo));
            AddChildCoroutine(remoteFileList);

            AddChildCoroutine(new DownloadSelectedFromFolder(remoteFileList, fileNameFilter));
        }
    }
}
