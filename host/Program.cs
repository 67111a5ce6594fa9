// The start, standing in for the engine's player: it runs the [RuntimeInitializeOnLoadMethod] methods, builds the
// scenes from the project's real classes (host/Scenes), runs the frame loop, prints the log and takes the user's
// input from standard input (see UserInput.cs).
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        /// <summary>The scripts' assembly, whose start-up methods run.</summary>
        public static readonly Assembly Scripts = typeof(Dalvatro_AppSettings).Assembly;

        /// <summary>Registers every scene of host/Scenes: a static class in namespace Host.Scenes with a
        /// `public const string Name` and a `public static void Build(Scene scene)`.</summary>
        public static void RegisterScenes()
        {
            foreach (Type t in typeof(Program).Assembly.GetTypes().Where(t => t.Namespace == "Host.Scenes" && t.IsAbstract && t.IsSealed))
            {
                var name = (string)t.GetField("Name")?.GetRawConstantValue();
                MethodInfo build = t.GetMethod("Build", new[] { typeof(Scene) });
                if (name != null && build != null) SceneManager.RegisterScene(name, scene => build.Invoke(null, new object[] { scene }));
            }
        }

        /// <summary>Starts the player on its first scene, as the engine does, without running a frame yet.</summary>
        public static void Start(string firstScene)
        {
            RegisterScenes();
            EngineLoop.StartPlayer(firstScene, Scripts);
        }

        public static int Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : FirstScene);
            var input = new UserInput();
            while (!Application.quitRequested && !input.quit)
            {
                EngineLoop.Frame();
                input.Poll();
                Thread.Sleep(15);
            }
            EngineLoop.Quit();
            return 0;
        }

        /// <summary>The first scene of the build: the login scene the app settings name.</summary>
        public static string FirstScene => Scenes.LoginScene.Name;
    }
}
