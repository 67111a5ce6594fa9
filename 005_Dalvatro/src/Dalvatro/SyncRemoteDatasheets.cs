using FrameS;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    /// <summary>
    /// A serial coroutine that queues three children when initialised: login, a fetch of the
    /// procedure's datasheets by database id, and optionally the download of their assets. On fetch
    /// success the datasheets replace those on the procedure and the procedure list is saved. With
    /// a null procedure it only logs a warning and adds no children.
    /// </summary>
    public class SyncRemoteDatasheets : SerialCoroutine
    {
        private readonly ProcedureInfo procedureInfo;
        private readonly bool withAssets;
        private readonly bool fullHistory;

        /// <summary>
        /// new hides the base IsAvailable, so availability here follows GetRemoteDatasheets.
        /// </summary>
        public static new bool IsAvailable()
        {
            return GetRemoteDatasheets.IsAvailable();
        }

        public SyncRemoteDatasheets(ProcedureInfo procedureInfo, bool withAssets=false, bool fullHistory=false)
        {
            this.procedureInfo = procedureInfo;
            this.withAssets = withAssets;
            this.fullHistory = fullHistory;
        }

        protected override void DelayedInit()
        {
            if (procedureInfo == null)
            {
                Debug.LogWarning("SyncRemoteDatasheets with procedureInfo null");
                return;
            }
            AddChildCoroutine(new LoginRequest());
            // fullHistory is passed through, while the second argument is always false here.
            var remoteDatasheetsCoroutine = new GetRemoteDatasheets(procedureInfo.databaseId, false, fullHistory);
            AddChildCoroutine(remoteDatasheetsCoroutine);
            remoteDatasheetsCoroutine.successEvent += () =>
            {
                var datasheets = remoteDatasheetsCoroutine.GetContent();
                procedureInfo.datasheets = datasheets;
                LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList();
            };
            if (withAssets)
            {
                // The asset downloader receives the fetch coroutine itself rather than a list of
                // datasheets.
                AddChildCoroutine(new DownloadAllDatasheetsAssets(procedureInfo, remoteDatasheetsCoroutine));
            }
        }
    }
}
