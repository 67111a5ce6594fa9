/*
 * Posts a datasheet status change to the configured status endpoint and keeps the metadata the
 * server returns. PrepareRequest fills the form from the values given to the constructor, and
 * ProcessResponse parses the JSON reply. GetContent then hands the stored metadata to callers
 * until FreeContent clears it.
 */
using FrameS;
using System;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class ChangeDatasheetStatus : BaseHTTPCoroutine, CoroutineProvider<DatasheetMetadataForDB>
    {
        private readonly DatasheetData datasheet;
        private readonly ulong requestTime;
        private readonly int page;
        private readonly string abortReason;

        private DatasheetMetadataForDB metadata;

        /// <summary>
        /// Asks Installer whether the server API supports the version this request needs;
        /// RemoteDatasheetUpdate checks this together with the uploader's check.
        /// </summary>
        public static bool IsAvailable()
        {
            return Installer.IsAPIavailable("2.4.4");
        }

        /// <summary>
        /// A page of -1 and a null abortReason mean those form fields are left out.
        /// </summary>
        public ChangeDatasheetStatus(DatasheetData datasheet, ulong requestTime,
                                     int page = -1, string abortReason = null)
            : base(GenericSettings<Configuration>.instance.datasheetChangeStatus)
        {
            this.datasheet = datasheet;
            this.requestTime = requestTime;
            this.page = page;
            this.abortReason = abortReason;
        }

        protected override void PrepareRequest()
        {
            base.PrepareRequest();

            request.addField("uid", datasheet.uid);
            if ( verbose )
            {
                Debug.Log("ChangeDatasheetStatus uid=" + datasheet.uid);
            }

            request.addField("status", datasheet.status.ToString());
            if ( verbose )
            {
                Debug.Log($"ChangeDatasheetStatus status={datasheet.status}");
            }

            request.addField("requestTime",
                             (int)requestTime); //cast to int to be sent as x-www-form-urlencoded (no unsigned int support)
            if ( verbose )
            {
                Debug.Log($"ChangeDatasheetStatus requestTime={requestTime}");
            }

            // For example, page 3 sends valueValidate=3, while the default -1 sends no such field.
            if ( page != -1 )
            {
                request.addField("valueValidate",
                                 page);
                if ( verbose )
                {
                    Debug.Log($"ChangeDatasheetStatus valueValidate={page}");
                }
            }

            // A null, empty or whitespace-only reason is not sent.
            if ( !string.IsNullOrWhiteSpace(this.abortReason) )
            {
                request.addField("abortedReason",
                                 this.abortReason);
                if ( verbose )
                {
                    Debug.Log("ChangeDatasheetStatus abortedReason=" + this.abortReason);
                }
            }
        }

        /// <summary>
        /// The parsed response is returned even on failure, but metadata is stored only when
        /// success is true, so GetContent stays null otherwise.
        /// </summary>
        protected override BaseResponse ProcessResponse(string responseString)
        {
            Response changeStatusResponse = JsonUtility.FromJson<Response>(responseString);

            if ( changeStatusResponse.success )
            {
                this.metadata = changeStatusResponse.metadata;
            }

            return changeStatusResponse;
        }

        [Serializable]
        public class Response : BaseResponse
        {
            public DatasheetMetadataForDB metadata;
        }

        /// <summary>
        /// Returns null before a successful response or after FreeContent.
        /// </summary>
        public DatasheetMetadataForDB GetContent()
        {
            return this.metadata;
        }

        public void FreeContent()
        {
            this.metadata = null;
        }
    }
}
