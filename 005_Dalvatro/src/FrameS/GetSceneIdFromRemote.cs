/*
 * Three small HTTP coroutines that deal with scenes by name: look up a scene id, create a scene,
 * and delete a scene on the server. The lookup and create coroutines post the name, parse a JSON
 * reply carrying sceneId, store it only when the reply reports success, and return it through
 * GetContent. The delete coroutine only posts flags and produces no content.
 */
using System;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS
{
    public class GetSceneIdFromRemote : BaseHTTPCoroutine, CoroutineProvider<int>
    {
        private readonly string sceneName;
        static public bool IsAvailable() => Installer.IsAPIavailable("2.4.4");
        /// <summary>
        /// Stays -1 unless a response reports success; GetRemoteProcedures treats -1 as no scene
        /// filter.
        /// </summary>
        private int sceneId=-1;

        public GetSceneIdFromRemote(string sceneName) : base(GenericSettings<Configuration>.instance.getSceneIdUrl)
        {
            this.sceneName = sceneName;
        }

        protected override void PrepareRequest()
        {
            base.PrepareRequest();
            request.addField("sceneName", sceneName);
            if (verbose)
                Debug.Log("POST PARAMS -->> sceneName=" + sceneName);
        }

        protected override BaseResponse ProcessResponse(string responseString)
        {
            Response response = JsonUtility.FromJson<Response>(responseString);
            if (response.success)
            {
                sceneId = response.sceneId;
            }
            return response;
        }

        /// <summary>
        /// Returns -1 before a successful response, or after a failed one.
        /// </summary>
        public int GetContent()
        {
            return sceneId;
        }

        public void FreeContent()
        {
        }

        #region Response
        [Serializable]
        public class Response : BaseResponse
        {
            public int sceneId;
        }
        #endregion
    }

    public class RemoteCreateScene : BaseHTTPCoroutine, CoroutineProvider<int>
    {
        readonly string sceneName;
        /// <summary>
        /// Stays 0, the int default, unless a response reports success.
        /// </summary>
        int sceneId;

        public RemoteCreateScene(string sceneName) : base(GenericSettings<Configuration>.instance.saveSceneUrl)
        {
            this.sceneName = sceneName;
        }

        protected override void PrepareRequest()
        {
            base.PrepareRequest();
            // The create service takes the name in a field called "scene", while the lookup uses
            // "sceneName".
            request.addField("scene", sceneName);
            if (verbose)
                Debug.Log("POST PARAMS -->> sceneName=" + sceneName);
        }

        protected override BaseResponse ProcessResponse(string responseString)
        {
            Response response = JsonUtility.FromJson<Response>(responseString);
            if (response.success)
            {
                sceneId = response.sceneId;
            }
            return response;
        }

        public int GetContent()
        {
            return sceneId;
        }

        public void FreeContent()
        {
        }

        #region Response
        [Serializable]
        public class Response : BaseResponse
        {
            public int sceneId;
        }
        #endregion
    }

    public class RemoteDeleteScene: BaseHTTPCoroutine
    {
        readonly string sceneName;
        readonly bool deleteFromDb;

        public RemoteDeleteScene(string sceneName, bool deleteFromDb = false) : base(GenericSettings<Configuration>.instance.fullDeleteSceneUrl)
        {
            this.sceneName = sceneName;
            this.deleteFromDb = deleteFromDb;
        }

        protected override void PrepareRequest()
        {
            // delete_db and delete_translations both follow deleteFromDb, while delete_data_sheet
            // is always 0, so datasheets are never asked to be deleted.
            request.addField("scene", sceneName);
            request.addField("delete_db", deleteFromDb ? 1 : 0);
            request.addField("delete_data_sheet", 0);
            request.addField("delete_translations", deleteFromDb ? 1 : 0);
            if (verbose)
                Debug.Log("POST PARAMS -->> scene=" + sceneName);
        }
    }
}
