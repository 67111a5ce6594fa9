/*
 * Uploads a datasheet to the configured upload endpoint as form fields: its uid, the procedure
 * sub-folder path, version, status name, the procedure's database id, optional data text and
 * optional JSON metadata. The data text comes either from a string given at construction or from a
 * content provider. The provider is read only when the request is prepared, so a coroutine earlier
 * in a serial chain can produce it first.
 */
using System;
using FrameS;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class DatasheetUploader : BaseHTTPCoroutine
    {
        private readonly ProcedureInfo procedureInfo;
        private readonly DatasheetData datasheet;
        private readonly ContentProvider<string> dataProvider;

        private string data;

        public static bool IsAvailable()
        {
            return Installer.IsAPIavailable("2.4.4");
        }

        /// <summary>
        /// With no provider, data stays null and no data field is sent.
        /// </summary>
        public DatasheetUploader(ProcedureInfo procedureInfo,
                                 DatasheetData datasheet,
                                 ContentProvider<string> dataProvider = null)
            : base(GenericSettings<Configuration>.instance.uploadChecklistData)
        {
            this.procedureInfo = procedureInfo;
            this.datasheet = datasheet;
            this.dataProvider = dataProvider;
            this.data = null;
        }

        /// <summary>
        /// Sends a fixed data string; dataProvider is null here, so PrepareRequest never overwrites
        /// it.
        /// </summary>
        public DatasheetUploader(ProcedureInfo procedureInfo,
                                 DatasheetData datasheet,
                                 string data)
            : base(GenericSettings<Configuration>.instance.uploadChecklistData)
        {
            this.procedureInfo = procedureInfo;
            this.datasheet = datasheet;
            this.dataProvider = null;
            this.data = data;
        }

        protected override void PrepareRequest()
        {
            base.PrepareRequest();

            string subFolderPath = ChecklistManager.GetProcedureSubFolderPath(this.procedureInfo);

            request.addField("uid", this.datasheet.uid);
            if ( verbose )
            {
                Debug.Log("DatasheetUploader uid=" + datasheet.uid);
            }

            request.addField("path", subFolderPath);
            if ( verbose )
            {
                Debug.Log("DatasheetUploader path=" + subFolderPath);
            }

            request.addField("version", this.datasheet.version);
            if ( verbose )
            {
                Debug.Log("DatasheetUploader version=" + datasheet.version);
            }

            request.addField("status", this.datasheet.status.ToString());
            if ( verbose )
            {
                Debug.Log($"DatasheetUploader status={this.datasheet.status}");
            }

            request.addField("procedure_id", this.procedureInfo.databaseId);
            if ( verbose )
            {
                Debug.Log($"DatasheetUploader procedure_id={this.procedureInfo.databaseId}");
            }

            // The provider's content replaces any stored data each time the request is prepared,
            // so the provider must already hold its content by then.
            if ( this.dataProvider != null )
            {
                this.data = this.dataProvider.GetContent();
            }

            // Null, empty or whitespace-only data is left out of the form; for example, a provider
            // returning the text of an empty file sends no data field.
            if ( !String.IsNullOrWhiteSpace(this.data) )
            {
                request.addField("data", this.data);
                if ( verbose )
                {
                    Debug.Log("DatasheetUploader data=" + this.data);
                }
            }

            // Metadata is sent as a single JSON string produced by JsonUtility, not as separate
            // form fields.
            if ( this.datasheet.metadata != null )
            {
                string metadata = JsonUtility.ToJson(this.datasheet.metadata);
                request.addField("metadata", metadata);
                if ( verbose )
                {
                    Debug.Log("DatasheetUploader metadata=" + metadata);
                }
            }
        }
    }
}
