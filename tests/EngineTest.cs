using System;
using System.IO;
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
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            Directory.SetCurrentDirectory(previousDirectory);
            try { Directory.Delete(WorkDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
