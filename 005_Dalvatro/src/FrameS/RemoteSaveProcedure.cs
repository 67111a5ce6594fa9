/*
 * Saves a procedure on the server under a scene. It posts the scene id, the procedure's database
 * data as JSON, and its procedure id when one is already known. On success, a procedure that had
 * no database id adopts the id the server returned, so a later save of the same ProcedureInfo
 * sends it as procedureId.
 */
using Dalvatro;
using System;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS
{
    public class RemoteSaveProcedure : BaseHTTPCoroutine
    {
        static public bool IsAvailable() => Installer.IsAPIavailable("2.4.4");

        readonly int sceneId;
        readonly ProcedureInfo procInfo;

        public RemoteSaveProcedure(int sceneId, ProcedureInfo procInfo)
            : base(GenericSettings<Configuration>.instance.saveProcedureUrl)
        {
            this.sceneId = sceneId;
            this.procInfo = procInfo;
        }

        protected override void PrepareRequest()
        {
            base.PrepareRequest();

            request.addField("sceneId", sceneId);
            if (verbose)
                Debug.Log($"RemoteSaveProcedure sceneId={sceneId}");
            var dataForDb = procInfo.GetProcedureDataForDB();
            // A procedure without a database id sends no procedureId field.
            if (dataForDb.databaseId != ProcedureInfo.ID_NOT_INITIALIZED)
            {
                request.addField("procedureId", dataForDb.databaseId);
                if (verbose)
                    Debug.Log($"RemoteSaveProcedure procedureId={dataForDb.databaseId}");
            }
            // The full data object is serialized with JsonUtility and sent as a single form field.
            string json = JsonUtility.ToJson(dataForDb);
            request.addField("data", json);
        }

        protected override BaseResponse ProcessResponse(string responseString)
        {
            // A failed response leaves procInfo untouched and is returned for the base to handle.
            Response response = JsonUtility.FromJson<Response>(responseString);
            if (response.success)
            {
                if (verbose)
                    Debug.Log($"RemoteSaveProcedure new procedureId=\n{response.procedureId}");
                // if success and new procedure update ProcedureInfo db key
                if (procInfo.databaseId == ProcedureInfo.ID_NOT_INITIALIZED)
                {
                    procInfo.databaseId = response.procedureId;
                }
            }
            return response;
        }

        #region Response
        [Serializable]
        public class Response : BaseResponse
        {
            public int procedureId;
        }
        #endregion
    }
}
