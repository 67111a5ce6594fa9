using System.Reflection;
using Dalvatro;
using FrameS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>The 3D procedure player: the managers the procedure load looks up (ManagersHUB and what it names, the AI
    /// assistants among them, LoadAssetsManager, MultimediaManager), the bridge that hands the load on to them, the
    /// procedure player with the 3D object system, the ground plane and the arrows.</summary>
    public static class Player3DScene
    {
        public const string Name = "Player3D";

        public static void Build(Scene scene)
        {
            var managers = new GameObject("ManagersHUB");
            var hub = managers.AddComponent<ManagersHUB>();
            hub.mngSlides = managers.AddComponent<SlidesManager>();
            hub.modelsManager = managers.AddComponent<ModelsManager>();
            hub.mngModelTreeView = managers.AddComponent<ModelTreeViewer>();
            hub.sharedMatStatus = managers.AddComponent<SharedMaterialStatus>();
            hub.aiManager = Assistants.Build();

            hub.matMan = managers.AddComponent<MaterialManager>();
            hub.matMan.defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default" };
            hub.matMan.BaseMaterialList.Add(new MaterialManager.BaseMaterialInfo { description = "Default", category = "Base", mat = hub.matMan.defaultMaterial });

            // 3D text: one blank glyph stands in for the missing letter art, so every character takes its place.
            hub.mngAlphabet = managers.AddComponent<managerAlphabet>();
            hub.mngAlphabet.spawnAlph = Template(managers, "Text3D");
            hub.mngAlphabet.spawnAlph.AddComponent<Info3dText>();
            GameObject glyph = Template(managers, "Glyph");
            glyph.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            glyph.AddComponent<MeshRenderer>();
            hub.mngAlphabet.listaCharPrefs.Add(new CharacterAlphabet { character = '?', prefsAlphabeto = glyph });
            hub.mngAlphabet.listaCharPrefsNew.Add(new CharacterAlphabet { character = '?', prefsAlphabeto = glyph });

            var loader = new GameObject("LoadAssetsManager").AddComponent<LoadAssetsManager>();
            loader.modelContainer = new GameObject("Models").transform;
            Player2DScene.Player<ObjectSystemDalvatro>(loader.gameObject.AddComponent<Procedure3dPlayerBridge>());
            Ui.Set(new GameObject("ProcedurePlane").AddComponent<ProcedurePlaneHandler>(), "planeGO", Template(managers, "Plane"));
            var arrows = new GameObject("Arrows").AddComponent<ArrowManager>();
            arrows.straightArrowPrefab = arrows.rotateArrowPrefab = new GameObject("Arrow");
            arrows.straightArrowPrefab.transform.SetParent(Template(managers, "Prefabs").transform);

            var media = new GameObject("MultimediaManager").AddComponent<MultimediaManager>();
            media.multimediaContainer = new GameObject("Multimedia").transform;
            media.image3DPrefab = MediaPanel<Image3D>(media.gameObject, "Image3D");
            media.video3DPrefab = MediaPanel<Video3D>(media.gameObject, "Video3D");
            Viewing.Build(hub);
        }

        /// <summary>An inactive object standing for a prefab the editor would name.</summary>
        static GameObject Template(GameObject parent, string name)
        {
            var template = new GameObject(name);
            template.transform.SetParent(parent.transform);
            template.SetActive(false);
            return template;
        }

        /// <summary>A slide media panel prefab: its main panel with the content, a waiting and an error panel.</summary>
        static T MediaPanel<T>(GameObject parent, string name) where T : Multimedia3D
        {
            GameObject template = Template(parent, name);
            var panel = template.AddComponent<T>();
            var main = new GameObject("mainPanel");
            main.transform.SetParent(template.transform);
            Wire(panel, "mainPanel", main.transform);
            Wire(panel, "waitingPanel", Template(template, "waitingPanel"));
            Wire(panel, "errorPanel", Template(template, "errorPanel"));
            if (panel is Image3D) Wire(panel, "image", Template(main, "image").AddComponent<Image>());
            if (panel is Video3D video)
            {
                GameObject screen = Template(main, "videoPanel");
                Wire(video, "videoPanel", screen);
                Wire(video, "mediaPlayer", screen.AddComponent<RenderHeads.Media.AVProVideo.MediaPlayer>());
                video.playVideoButton = Template(main, "play");
                video.pauseVideoButton = Template(main, "pause");
            }
            return panel;
        }

        /// <summary>Sets a [SerializeField] field, as the editor's inspector does.</summary>
        static void Wire(object target, string field, object value)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) is FieldInfo f)
                {
                    f.SetValue(target, value);
                    return;
                }
        }
    }
}
