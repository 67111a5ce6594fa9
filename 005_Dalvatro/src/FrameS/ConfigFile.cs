/*
 * Holds a scene's saved layout as JSON via LitJson and upgrades older layouts when read.
 * Deserialize first tries the current shape; if that throws, it reads the legacy OldConfigFile
 * shape and converts it with version 0. FixFormat then normalises names and migrates by version:
 * below 2, the parallel objects and objectsPosition lists become ModelConfig entries, and at 2,
 * procedure names gain a .json extension. Callers then look models up by id or turn the .zip
 * models into ModelData with their procedures.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System;
using System.Xml.Serialization;
using LitJson;
using Dalvatro;
namespace FrameS
{
    public class ConfigFile
    {

        /// <summary>
        /// Format written by new files and reached after migration; FixFormat compares version
        /// against 2 and 3.
        /// </summary>
        private static readonly int CURRENT_VERSION = 3;
        public int version;
        public string idVersion;
        public string sceneName;
        public List<ModelConfig> models;

        //deprecated
        public List<string> objects = new List<string>();
        //deprecated
        public List<Vector3> objectsPosition = new List<Vector3>();

        public List<string> orphanProcedures = new List<string>();

        /// <summary>
        /// Leaves every field at its initializer so JsonMapper can create and fill the object.
        /// </summary>
        public ConfigFile()
        {

        }


        public ConfigFile(string name)
        {
            version = CURRENT_VERSION;
            idVersion = Guid.NewGuid().ToString();
            sceneName = name;
            objects = new List<string>();
            objectsPosition = new List<Vector3>();
            models = new List<ModelConfig>();
        }

        /// <summary>
        /// Version 0 forces FixFormat's object-list migration, and models stays null until
        /// FixFormat rebuilds it from objects.
        /// </summary>
        private ConfigFile(OldConfigFile old){
            version = 0;
            idVersion = old.idVersion.ToString();
            sceneName = old.sceneName;
            objects = old.objects;
            objectsPosition = old.objectsPosition;
            models = null;
        }

        /// <summary>
        /// The Cast to nullable makes FirstOrDefault return null when no id matches, instead of a
        /// default struct with id 0; with duplicate ids the first one wins.
        /// </summary>
        public ModelConfig? GetModelConfig(long id)
        {
            if(models == null)
            {
                return null;
            }
            return models.Where(x => x.id == id).Cast<ModelConfig?>().FirstOrDefault();
        }

        public string Serialize(){
            return JsonMapper.ToJson(this);
        }

        public static ConfigFile Deserialize(string json){
            ConfigFile deserialized = null;
            bool veryOld = false;
            try{
                deserialized = JsonMapper.ToObject<ConfigFile>(json);
            }
            catch(Exception e){
                Debug.LogException(e);
                veryOld = true;
                deserialized = new ConfigFile(JsonMapper.ToObject<OldConfigFile>(json));
            }
            deserialized.FixFormat(veryOld);
            return deserialized;
        }

        private void FixFormat(bool veryOld = false)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                sceneName = "noName";
            }
            if (objects != null)
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    string model = objects[i];
                    // Entry names are normalised to a bare prefab file name: "dir/Chair-1.fbx"
                    // becomes "Chair-1.prefab", and for very old files "Chair_1.prefab". A name
                    // already ending in .prefab keeps its folder part, and "null" or empty becomes
                    // an empty placeholder that keeps indices aligned with objectsPosition.
                    if (model == "null" || string.IsNullOrEmpty(model))
                    {
                        model = "";
                    }
                    else
                    {
                        if (Path.GetExtension(model) != ".prefab")
                        {
                            //aggiungo .prefab
                            model = Path.GetFileNameWithoutExtension(model) + ".prefab";
                        }

                        //FIX bug importazione precedente
                        if (veryOld)
                        {
                            model = model.Replace("-", "_");
                        }
                    }

                    objects[i] = model;
                }
            }         

            // Ids are the old list indices, so skipped empty entries leave gaps:
            // ["a.prefab","","b.prefab"] gives ids 0 and 2. Setting version to CURRENT_VERSION
            // here also skips the version-2 step below.
            if(version < 2)
            {
                //preparo il formato esteso models e rimuovo quelli vuoti
                models = new List<ModelConfig>(objects.Count);
                for (int i = 0; i < objects.Count; i++)
                {
                    if(!string.IsNullOrEmpty(objects[i]))
                    {
                        ModelConfig mc = new ModelConfig();
                        mc.id = i;
                        mc.modelName = objects[i];
                        if (objectsPosition != null && objectsPosition.Count > i) {
                            mc.position = objectsPosition[i];
                        }
                        models.Add(mc);
                    }
                }

                //svuoto la vecchia modalità
                objects = null;
                objectsPosition = null;
                version = CURRENT_VERSION;
            }

            // Only files saved at version 2 reach this step. ModelConfig is a struct, so mc is a
            // copy, but procedureNames is a list reference and the in-place edits stick: "intro"
            // becomes "intro.json", while "intro.txt" is left as is.
            if(version < 3)
            {
                //vecchi pacchetti zip senza extra e con procedure
                foreach (ModelConfig mc in models)
                {
                    if(mc.procedureNames!=null)
                    for(int i=0;i<mc.procedureNames.Count;i++)
                    {
                            if (string.IsNullOrEmpty(Path.GetExtension(mc.procedureNames[i])))
                            {
                                mc.procedureNames[i] += ".json";
                            }
                    }
                }
                for (int i = 0; i < orphanProcedures.Count; i++)
                {
                    if (string.IsNullOrEmpty(Path.GetExtension(orphanProcedures[i])))
                    {
                        orphanProcedures[i] += ".json";
                    }
                }
                //v. finale
                version = CURRENT_VERSION;
            }

        }

        /// <summary>
        /// Only models whose name has a .zip extension are returned, named without it. Each
        /// procedure is paired with the scene name, and a model with no procedure names gets null
        /// instead of a list.
        /// </summary>
        public List<ModelData> GetModelsWithProcedureList()
        {
            List<ModelData> result = new List<ModelData>();
            foreach (var mc in models)
            {
                ModelData md = null;
                
                if(Path.GetExtension(mc.modelName) == ".zip"){
                    if (mc.procedureNames != null && mc.procedureNames.Count > 0)
                    {
                        List<ProcedureInfo> procedureInfos = new List<ProcedureInfo>();
                        md = new ModelData(Path.GetFileNameWithoutExtension(mc.modelName), procedureInfos);
                        foreach (string procedureName in mc.procedureNames)
                        {
                            procedureInfos.Add(new ProcedureInfo(sceneName, procedureName));
                        }
                    }
                    else
                    {
                        md = new ModelData(Path.GetFileNameWithoutExtension(mc.modelName), null);
                    }
                    result.Add(md);

                    md.ReadAssistantFromPersistent();
                }
                
            }
            return result;
        }
        

        public struct ModelConfig
        {
            public long id;
            public string modelName;
            public Vector3 position;
            public List<string> procedureNames;
        }

        /// <summary>
        /// Two configs are equal when their ids match; the constant hash keeps that consistent,
        /// since every other field may differ between equal items.
        /// </summary>
        public class ModelIdComparer : IEqualityComparer<ModelConfig>
        {
            public bool Equals(ModelConfig x, ModelConfig y)
            {
                return x.id == y.id;
            }

            public int GetHashCode(ModelConfig obj)
            {
                return 1;
            }
        }
    }



    /// <summary>
    /// Legacy layout read only by Deserialize's fallback and converted through the private
    /// ConfigFile constructor.
    /// </summary>
    public class OldConfigFile
    {
        public ulong idVersion;
        public string sceneName;
        public string lastModify;
        public List<string> objects = new List<string>();
        public List<Vector3> objectsPosition = new List<Vector3>();

        public OldConfigFile()
        {
        }
    }

}
