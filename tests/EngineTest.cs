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
        }

        /// <summary>Drops the settings singletons, so the next use reads their assets and files again as a new run does.</summary>
        protected static void ForgetSettings()
        {
            foreach (Type t in typeof(Dorlenia.GenericSettings<>).Assembly.GetTypes().Where(t => t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(Dorlenia.GenericSettings<>)))
                t.BaseType.GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            Directory.SetCurrentDirectory(previousDirectory);
            try { Directory.Delete(WorkDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
