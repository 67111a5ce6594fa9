/*
 * Requests datasheets from the server, for all procedures or for one, and turns the JSON response
 * into a DatasheetData list returned by GetContent. PrepareRequest adds the form fields before
 * sending. ProcessResponse parses the reply with JsonUtility and fills the list only when the
 * response reports success. Before that, or after a failure, GetContent returns null.
 * InternalDatasheetData mirrors the JSON shape; its status strings are parsed into ExecutionStatus
 * values here.
 */
using Dalvatro;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    public class GetRemoteDatasheets : BaseHTTPCoroutine, CoroutineProvider<List<DatasheetData>>
    {
        static public bool IsAvailable() => Installer.IsAPIavailable("2.4.4");

        readonly int procedureId;   // -1 all
        readonly bool withData;
        readonly bool fullHistory;

        List<DatasheetData> datasheets;

        public GetRemoteDatasheets(int procedureId = -1, bool withData = false, bool fullHistory = false) : 
            base(GenericSettings<Configuration>.instance.getDatasheetsOfProcedureUrl)
        {
            this.procedureId = procedureId;
            this.withData = withData;
            this.fullHistory = fullHistory;
        }

        protected override void PrepareRequest()
        {
            base.PrepareRequest();
            // With -1 the procedureId field is left out, so the request carries no procedure
            // filter.
            if (procedureId != -1)
            {
                request.addField("procedureId", procedureId);
                if (verbose)
                    Debug.Log($"GetRemoteProcedures procedureId={procedureId}");
            }
            // Booleans are sent as 1 or 0 form values.
            request.addField("data", withData ? 1 : 0);
            if (verbose)
                Debug.Log($"GetRemoteProcedures data={withData}");
            // Always sent as the constant 1, whatever the other options are.
            request.addField("unix_time", 1);
            // One flag drives both fields: fullHistory sends completed=1 and aborted=1, otherwise
            // both are 0.
            request.addField("completed", fullHistory ? 1 : 0);
            request.addField("aborted", fullHistory ? 1 : 0);
            if (verbose)
                Debug.Log($"GetRemoteProcedures completed={fullHistory}, aborted={fullHistory}");
        }

        protected override BaseResponse ProcessResponse(string responseString)
        {
            Response response = JsonUtility.FromJson<Response>(responseString);
            if (response.success)
            {
                // Each entry is converted through ToDatasheetData; a previous list is replaced,
                // not merged.
                datasheets = response.datasheets.Select((p) => p.ToDatasheetData()).ToList();
            }
            return response;
        }

        public List<DatasheetData> GetContent()
        {
            return datasheets;
        }

        public void FreeContent()
        {
            datasheets = null;
        }

        #region Response
        [Serializable]
        public class InternalDatasheetData
        {
            public string uid;
            public int procedure_id;
            public string version;
            public string status;       // prog
            public string remoteStatus; // status api fix
            public ProcedureChecklistResult data;
            public DatasheetMetadataForDB metadata;

            public ulong creation_date;
            public ulong last_updated_date;

            /// <summary>
            /// Builds the public record from the parsed JSON, copying identifiers, version,
            /// metadata and dates as they are.
            /// </summary>
            internal DatasheetData ToDatasheetData()
            {
                ExecutionStatus s;
                // A null status or one that matches no ExecutionStatus name falls back to ready.
                // Enum.TryParse also accepts numeric strings.
                if (!Enum.TryParse(status, out s))
                {
                    s = ExecutionStatus.ready;
                }
                ExecutionStatus s2;
                // remoteStatus is parsed from its own field; when that is missing or unrecognized,
                // it takes the local status.
                if (!Enum.TryParse(remoteStatus, out s2))
                {
                    s2 = s;
                }
                return new DatasheetData
                {
                    uid = uid,
                    procedure_id = procedure_id,
                    version = version,
                    status = s,
                    remoteStatus = s2,
                    metadata = metadata,
                    creation_date = creation_date,
                    last_updated_date = last_updated_date
                };
            }
        }

        [Serializable]
        public class Response : BaseResponse
        {
            public List<InternalDatasheetData> datasheets = new List<InternalDatasheetData>();
        }
        #endregion
    }
}
