using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Dalvatro;
using Dorlenia;
using Dorlenia.Lib3D;
using FrameS;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

namespace Tests.Content
{
    /// <summary>A test against stubs/Server, logged in as the code logs in, with the content it publishes.</summary>
    public abstract class ContentTest : EngineTest
    {
        protected readonly string data;
        readonly WebApplication server;

        protected ContentTest()
        {
            data = Path.Combine(WorkDir, "server");
            Directory.CreateDirectory(data);
            // The user file is written before the server starts, so that the login at the end of
            // the constructor finds the user.
            File.WriteAllText(Path.Combine(data, "users.json"), "[{\"user\":\"ann\",\"password\":\"secret\",\"company\":\"company\",\"client_id\":1,\"key\":\"ann\",\"expiry\":\"2030-12-31\",\"key_access\":\"editor\",\"max_models\":10,\"decrypt_key\":\"0123456789abcdef1234567890abcdef\"}]");
            // The address is read back from the running server below instead of being fixed here.
            server = StandInServer.Server.Start(data, 0);
            // Scenes are registered and the before-scene-load hooks run before the configuration
            // is read and the login is made.
            Host.Program.RegisterScenes();
            EngineLoop.RunInitializeOnLoadMethods(RuntimeInitializeLoadType.BeforeSceneLoad, Host.Program.Scripts);
            string url = StandInServer.Server.BaseUrl(server);
            Local("config.txt", $"{{\"serverRoot\":\"{url}\",\"googleTranslateUrl\":\"{url}\",\"aiBotApiUrl\":\"{url}\"}}");
            Configuration.instance.Init();
            // A failed login fails the constructor, so every test starts logged in.
            Assert.True(Run(new LoginRequest("ann", "secret")).success);
            // The server API version the start reads with get-version (analytics need 2.4.0, the procedures database 2.4.4).
            Installer.availableVersionData.API_version = "2.4.4";
        }

        public override void Dispose()
        {
            EngineLoop.Quit();
            // availableVersionData is static. It is reset so that the API version one test sets
            // does not carry into the next.
            Installer.availableVersionData = new Installer.AvailableVersionData();
            Stop(server);
            base.Dispose();
        }

        /// <summary>
        /// Fails the test instead of hanging when the condition never holds.
        /// </summary>
        protected static void Until(Func<bool> condition) => Assert.True(EngineLoop.RunUntil(condition, 20));
        /// <summary>
        /// Waits for the object first, because UI often appears some frames after the action that
        /// opens it.
        /// </summary>
        protected static void Click(string name) { Until(() => GameObject.Find(name) != null); Host.UserInput.Click(GameObject.Find(name)); }
        protected static string Text(string name) => GameObject.Find(name)?.GetComponent<TMPro.TMP_Text>().text;

        /// <summary>
        /// One frame runs before the job starts. The job must complete, and it is returned so the
        /// caller can read its success and content.
        /// </summary>
        protected static T Run<T>(T job) where T : CoroutineInterface
        {
            EngineLoop.Frame();
            job.Run();
            Assert.True(EngineLoop.RunUntil(() => job.completed, 30));
            return job;
        }

        /// <summary>
        /// Encoding.UTF8.GetBytes writes no byte order mark.
        /// </summary>
        protected void Remote(string path, string text) => Remote(path, System.Text.Encoding.UTF8.GetBytes(text));

        protected void Remote(string path, byte[] bytes)
        {
            // Parent folders are created so that nested paths like "scenes/Pump/..." can be
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, path)));
            File.WriteAllBytes(Path.Combine(data, path), bytes);
        }

        /// <summary>
        /// With no text, only the path is returned. This locates files the code itself writes.
        /// </summary>
        protected static string Local(string path, string text = null)
        {
            string file = Path.Combine(Configuration.instance.persistentAppPath, path);
            if (text == null) return file;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>A scene "Pump" on the server: its configuration with model 0 (pump.zip) running proc_check.xml,
        /// whose step shows the model and the slide image M1 (photo.png); the custom material Paint on the model's body;
        /// a 3D text; the model's bundle (a triangle with animations), thumbnail and info; the image in the shared files.</summary>
        protected void PublishScene()
        {
            Remote("scenes/Pump/configuration.json", "{\"version\":3,\"sceneName\":\"Pump\",\"models\":[{\"id\":0,\"modelName\":\"pump.zip\",\"position\":{\"x\":0.0,\"y\":0.0,\"z\":0.0},\"procedureNames\":[\"proc_check.xml\"]}]}");
            var anim = new DorleniaAnimation { name = "Check" };
            anim.steps.Add(new DorleniaStep { uid = 0, name = DorleniaAnimation.BASESTEP_LABEL, nextStepUid = 1 });
            anim.steps.Add(new DorleniaStep { uid = 1, name = "Step 1" });
            // "0" is the id of the model in the configuration and "M1" is the slide image's id in
            // sharedfile0.txt.
            foreach (string guid in new[] { "0", "M1" })
            {
                var show = new SetActiveCommand();
                show.SetObjectID(guid);
                anim.steps[1].commands.Add(show);
            }
            Remote("scenes/Pump/proc_check.xml", anim.Serialize());
            // The fields are joined by "|-|": the file name first, ten "0"s, then "M1" as the 12th
            // field.
            string media = string.Join("|-|", new[] { "photo.png" }.Concat(Enumerable.Repeat("0", 10)).Concat(new[] { "M1", "0", "0", "0", "0", "0", "False", "True" }));
            Remote("scenes/Pump/sharedfile0.txt", media);
            // matName must match the custom material file "Paint" published below.
            var paint = new SharedMaterialStatus.SyncAllMat { new SharedMaterialStatus.NetworkableMatData { idObj = 0, idTransform = 1, matName = "Paint", col = Color.red } };
            Remote("scenes/Pump/materials0.txt", paint.serializza());
            var material = new DorleniaMaterialFormat.SerializeCoroutine(new DorleniaMaterialFormat(new Material(Shader.Find("Standard")) { name = "Paint" }, "Paint", "Custom"));
            // The material is serialized by the code's own coroutine, so the file is in the format
            // it reads back.
            Remote("materials/custom/Paint" + DorleniaMaterialFormat.extension, Run(material).GetContent());
            Remote("scenes/Pump/text3d0.txt", "{\"version\":2,\"text3dList\":[{\"version\":2,\"id\":5,\"modelName\":\"Hi\",\"position\":{\"x\":0.0,\"y\":1.0,\"z\":0.0}}]}");
            var image = new Texture2D(2, 2);
            Remote("shared/photo.png", image.EncodeToPNG());
            Remote("assetbundles/pump.png", image.EncodeToPNG());
            Remote("assetbundles/pump.json", "{}");

            // A triangle, then the keys of a 0.5 s animation (its times, the body's positions), shared by the model's
            // animations: "open" and an avatar's rig (body postures, a mouth clip per viseme).
            byte[] buffer = new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0.5f, 0, 0, 0, 0, 1, 0 }.SelectMany(BitConverter.GetBytes).ToArray();
            // All 15 animations (open, two body postures, twelve lip clips) share one sampler:
            // input accessor 1 (times) and output accessor 2 (positions), on node 0's translation.
            string animations = string.Join(",", "open body_waiting body_talking lip_sil lip_a lip_e lip_i lip_o lip_u lip_p lip_f lip_t lip_s lip_k lip_r".Split(' ').Select(name =>
                $"{{\"name\":\"{name}\",\"samplers\":[{{\"input\":1,\"output\":2}}],\"channels\":[{{\"sampler\":0,\"target\":{{\"node\":0,\"path\":\"translation\"}}}}]}}"));
            // glTF 2.0 requires min and max on POSITION and on animation input accessors.
            // componentType 5126 is FLOAT.
            string gltf = "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":[{\"name\":\"body\",\"mesh\":0}]," +
                "\"meshes\":[{\"primitives\":[{\"attributes\":{\"POSITION\":0},\"material\":0}]}],\"materials\":[{\"name\":\"steel\"}]," +
                "\"accessors\":[{\"bufferView\":0,\"componentType\":5126,\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[1,1,0]}," +
                "{\"bufferView\":1,\"componentType\":5126,\"count\":2,\"type\":\"SCALAR\",\"min\":[0],\"max\":[0.5]},{\"bufferView\":2,\"componentType\":5126,\"count\":2,\"type\":\"VEC3\"}]," +
                $"\"animations\":[{animations}],\"bufferViews\":[{{\"buffer\":0,\"byteLength\":36}},{{\"buffer\":0,\"byteOffset\":36,\"byteLength\":8}},{{\"buffer\":0,\"byteOffset\":44,\"byteLength\":24}}]," +
                $"\"buffers\":[{{\"byteLength\":68,\"uri\":\"data:application/octet-stream;base64,{Convert.ToBase64String(buffer)}\"}}]}}";
            using var zip = new MemoryStream();
            // leaveOpen is true, so the stream survives the archive's disposal. The archive must
            // be disposed, which writes the zip's directory, before ToArray.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("pump.gltf").Open()))
                writer.Write(gltf);
            Remote("assetbundles/pump.zip", zip.ToArray());
        }
    }
}
