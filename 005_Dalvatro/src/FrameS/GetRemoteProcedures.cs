/*
 * Asks the server for a list of procedures and returns the inner procedure data of each item. The
 * list can be filtered by scene id and limited to procedures that have a checklist. The scene id
 * can be given directly, read from another provider when the request is prepared, or left out
 * (-1). ProcessResponse makes the inner ids agree with the root ids and then exposes the list
 * through GetContent, which is null until a response succeeds.
 */
using Dalvatro;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    public class GetRemoteProcedures : BaseHTTPCoroutine, CoroutineProvider<List<ProcedureInfo.ProcedureDataForDB>>
    {
        static public bool IsAvailable() => Installer.IsAPIavailable("2.4.4");

        /// <summary>
        /// -1 means no scene filter. The provider constructor leaves this at 0 until PrepareRequest
        /// reads the provider.
        /// </summary>
        int sceneId;
        CoroutineProvider<int> coroutineProvider;
        readonly bool onlyWithChecklist;

        List<ProcedureInfo.ProcedureDataForDB> procedures;

        public GetRemoteProcedures(int sceneId, bool onlyWithChecklist = false) : base(GenericSettings<Configuration>.instance.getProceduresListUrl)
        {
            this.sceneId = sceneId;
            this.onlyWithChecklist = onlyWithChecklist;
        }

        public GetRemoteProcedures(CoroutineProvider<int> getSceneId, bool onlyWithChecklist = false) : base(GenericSettings<Configuration>.instance.getProceduresListUrl)
        {
            coroutineProvider = getSceneId;
            this.onlyWithChecklist = onlyWithChecklist;
        }

        public GetRemoteProcedures(bool onlyWithChecklist = false) : base(GenericSettings<Configuration>.instance.getProceduresListUrl)
        {
            sceneId = -1;
            this.onlyWithChecklist = onlyWithChecklist;
        }

        protected override void PrepareRequest()
        {
            base.PrepareRequest();
            if (coroutineProvider != null)
            {
                // Read when the request is prepared, so the provider must have finished by then. A
                // provider that returns -1, as GetSceneIdFromRemote does when its request did not
                // succeed, removes the filter.
                sceneId = coroutineProvider.GetContent();
            }
            if (sceneId != -1)
            {
                request.addField("scene_id", sceneId);
                if (verbose)
                    Debug.Log($"GetRemoteProcedures sceneId={sceneId}");
            }
            // Always sent, as 1 or 0.
            request.addField("with_checklist", onlyWithChecklist ? 1 : 0);
            if (verbose)
                Debug.Log($"GetRemoteProcedures with_checklist={onlyWithChecklist}");
        }

        protected override BaseResponse ProcessResponse(string responseString)
        {
            Response response = JsonUtility.FromJson<Response>(responseString);
            if (response.success)
            {
                // some (not all) responses contains different internal procedureData ids in the root and the inner procedure data (like in service 8.3.0)
                foreach (var item in response.procedures)
                {
                    // The root id wins. Example: root id 12 with inner databaseId 7 logs a warning
                    // and sets the inner id to 12. Items with null data are not checked here.
                    if (item.data != null && item.data.databaseId != item.id)
                    {
                        Debug.LogWarning($"mismatching json id= {item.data.databaseId} in procedure data, correct id= {item.id}");
                        item.data.databaseId = item.id;
                    }
                }

                // One entry per item, in response order; an item with null data gives a null
                // entry.
                procedures = response.procedures.Select((p) => p.data).ToList();
            }
            return response;
        }

        public List<ProcedureInfo.ProcedureDataForDB> GetContent()
        {
            return procedures;
        }

        public void FreeContent()
        {
            procedures = null;
        }

        #region Response
        [Serializable]
        public class InternalProcedureData
        {
            public int id;
            public ProcedureInfo.ProcedureDataForDB data;
        }

        [Serializable]
        public class Response : BaseResponse
        {
            public List<InternalProcedureData> procedures = new List<InternalProcedureData>();
        }
        #endregion
    }
}
