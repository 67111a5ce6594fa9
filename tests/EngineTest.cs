using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test runs in a fresh working directory (the player's data folders live under it) with an empty engine.</summary>
    public abstract class EngineTest : IDisposable
    {
        readonly string previousDirectory = Directory.GetCurrentDirectory();
        protected readonly string WorkDir = Path.Combine(Path.GetTempPath(), "scripts-tests", Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Directory.CreateDirectory(WorkDir);
            Directory.SetCurrentDirectory(WorkDir);
            EngineLoop.Reset();
            ForgetSettings();
            DeveloperLogOff();
        }

        /// <summary>The developer log's hook lives as long as the process and writes to the folder of the last start, so
        /// between tests and in tests that start no program the log is off; a start after ForgetSettings reads it on.</summary>
        static void DeveloperLogOff() => Dorlenia.LogSettings.instance.DeveloperLoggingEnabled = false;

        /// <summary>Drops the settings singletons, so the next use reads their assets and files again as a new run does,
        /// and clears the start-up's once-a-run flags (the logger's init, the login scene's first start).</summary>
        protected static void ForgetSettings()
        {
            const System.Reflection.BindingFlags statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            foreach (Type t in typeof(Dorlenia.GenericSettings<>).Assembly.GetTypes().Where(t => t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(Dorlenia.GenericSettings<>)))
                t.BaseType.GetField("_instance", statics).SetValue(null, null);
            foreach (Type t in new[] { typeof(FrameS.LoggerTool), typeof(FrameS.Login) }) t.GetField("initDone", statics).SetValue(null, false);
        }

        /// <summary>Stops an in-process stand-in server off the main thread; its shutdown of open notification sockets
        /// resumes on the main thread, so frames run meanwhile.</summary>
        protected static void Stop(Microsoft.AspNetCore.Builder.WebApplication server)
        {
            System.Threading.Tasks.Task stop = System.Threading.Tasks.Task.Run(() => server.StopAsync());
            EngineLoop.RunUntil(() => stop.IsCompleted);
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            ForgetSettings();
            DeveloperLogOff(); // before the test's folder goes
            Directory.SetCurrentDirectory(previousDirectory);
            try { Directory.Delete(WorkDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
