using System.IO;
using System.Reflection;
using Dorlenia.Services;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

namespace Tests.Services
{
    /// <summary>ServicesManager started as the engine starts it, from its shipped settings, against stubs/Server.</summary>
    public class ServicesTests : EngineTest
    {
        readonly string data;
        readonly WebApplication server;

        public ServicesTests()
        {
            data = Path.Combine(WorkDir, "server");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "users.json"), "[{\"user\":\"ann\",\"password\":\"secret\",\"role\":\"operator\",\"grants\":[]}]");
            server = StandInServer.Server.Start(data, 0);
            // The engine's start is run by reflection. The URL is then set on the settings this
            // start leaves in ServicesManager.Instance.
            typeof(ServicesManager).GetMethod("OnApplicationStart", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Services.microservicesStrategyURL = StandInServer.Server.BaseUrl(server);
        }

        public override void Dispose()
        {
            EngineLoop.Quit();
            Stop(server);
            base.Dispose();
        }

        static DorleniaServicesManager Services => ServicesManager.Instance.dorleniaSettings;

        /// <summary>Sends from the main thread, as a script does in a frame, and runs frames until it completes.</summary>
        static T Run<T>(T endPoint) where T : EndPoint
        {
            EngineLoop.Frame();
            endPoint.Send();
            Assert.True(EngineLoop.RunUntil(() => endPoint.isCompleted));
            return endPoint;
        }

        /// <summary>Saves a JSON document and a PNG image with the settings' strategy, then reads both back.</summary>
        static void SaveAndGetBack()
        {
            // The texture is 2 by 1 with red at (1, 0). PNG keeps colours exactly, so the read
            // back must give width 2 and red there.
            var texture = new Texture2D(2, 1);
            texture.SetPixel(1, 0, Color.red);
            Assert.True(Run(new SaveJSON("docs", "note", new Resource { filename = "a/b.png", lastchange = "7" })).isSuccess);
            Assert.True(Run(new SaveImage("img", "logo", "png", texture)).isSuccess);
            bool indexed = false;
            Services.GetRemoteResourcesIndex(() => indexed = true);
            Assert.True(EngineLoop.RunUntil(() => indexed));

            GetJSON<Resource> json = Run(new GetJSON<Resource>("docs", "note"));
            GetImage image = Run(new GetImage("img", "logo", "png"));
            // The two error texts are joined as the failure message.
            Assert.True(json.isSuccess && image.isSuccess, json.error + image.error);
            Assert.Equal(("a/b.png", "7"), (json.asset.filename, json.asset.lastchange));
            Assert.Equal((2, Color.red), (image.asset.width, image.asset.GetPixel(1, 0)));
        }

        [Fact]
        public void SessionLogsInKeepsAliveAndCloses()
        {
            Login login = Run(new Login("ann", "secret"));

            Assert.True(login.isSuccess, login.error);
            Assert.StartsWith("Bearer ", Services.Session.token);
            Assert.NotNull(Services.remoteResourceIndex);
            Assert.NotNull(Services.localResourceIndex);
            // The activity file is written by the keep-alive after login, so frames run until it
            // appears.
            Assert.True(EngineLoop.RunUntil(() => File.Exists(Path.Combine(data, "activity", "ann.json"))));
            Services.CloseSession();
            Assert.Null(Services.Session);
        }

        [Fact]
        public void CloudSavesJsonAndImageAndGetsThemBackThroughTheLocalCache()
        {
            Assert.True(Run(new Login("ann", "secret")).isSuccess);

            SaveAndGetBack();

            Assert.True(File.Exists(Path.Combine(data, "files", "examplecompany", "Dalvatro", "img", "logo.png")));
            Assert.True(EngineLoop.RunUntil(() => File.Exists(Path.Combine(Application.persistentDataPath, "resourcesIndex.json"))));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "docs", "note.json")));
        }

        [Fact]
        public void FileSystemWritesReadsAndDeletes()
        {
            // The filesystem strategy needs no login.
            Services.resourcesStrategy = ResourcesStrategyType.FILESYSTEM;

            SaveAndGetBack();
            // The delete is only queued. The next read runs after it and reports the file gone.
            ServicesManager.Instance.EnqueueRequest(new FilesystemDeleteRequest("docs/note.json"));

            // The filesystem error is lowercase, unlike the cloud's "File not found" below. Both
            // are matched exactly.
            Assert.Equal("file not found", Run(new GetJSON<Resource>("docs", "note")).error);
            Assert.True(Run(new GetImage("img", "logo", "png")).isSuccess);
            // A folder at the file's path makes the save fail.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "docs", "note.json"));
            Assert.False(Run(new SaveJSON("docs", "note", new Resource())).isSuccess);
        }

        [Fact]
        public void RefusedLoginAndNonOkReplyFail()
        {
            Login refused = Run(new Login("ann", "wrong"));
            Assert.Equal((false, "Wrong credential"), (refused.isSuccess, refused.error));
            Assert.Null(Services.Session);

            Assert.True(Run(new Login("ann", "secret")).isSuccess);
            GetJSON<Resource> missing = Run(new GetJSON<Resource>("docs", "absent", ResourcesStrategyType.CLOUD));
            Assert.Equal((false, "File not found"), (missing.isSuccess, missing.error));
            // The missing file must give the same error under the NODEJS strategy.
            Services.microServicesStrategy = MicroservicesStrategyType.NODEJS;
            missing = Run(new GetJSON<Resource>("docs", "absent", ResourcesStrategyType.CLOUD));
            Assert.Equal((false, "File not found"), (missing.isSuccess, missing.error));
        }
    }
}
