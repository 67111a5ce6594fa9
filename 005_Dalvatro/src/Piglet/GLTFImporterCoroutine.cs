using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Piglet;
using Dorlenia;

namespace Piglet
{
    public class GLTFImporterCoroutine : BaseCoroutine, CoroutineProvider<GameObject>
    {
        private GltfImportTask task;


        // progress of the current task (0.0 to 1.0)
        float importProgressPercentage;
        GameObject gltfModel;
        string gltfFilePath;
        bool importMaterials;
        bool showModel;

        string modelName;

        private readonly string CONVERTER_VERSION_FILE = "converter_version.txt";
        private readonly Version ColorFixedVersion = new Version("1.1.0");

        public GLTFImporterCoroutine(string gltfFilePath, bool importMaterials, bool showModel = true)
        {
            this.gltfFilePath = gltfFilePath;
            this.importMaterials = importMaterials;
            this.showModel = showModel;
            modelName = Path.GetFileNameWithoutExtension(gltfFilePath);
        }

        public override System.Collections.IEnumerator MainCoroutine()
        {
            try
            {
                // Specify options how it should be imported.
                var importOptions = new GltfImportOptions();
                importOptions.CreateMipmaps = true;
                importOptions.ImportMaterials = importMaterials;
                importOptions.ShowModelAfterImport = showModel;

                if (!File.Exists(gltfFilePath))
                {
                    // it seems like the path was not a filepath but a directory
                    // search for gltf files
                    string gltfFolder = Directory.Exists(gltfFilePath) ? gltfFilePath : Path.GetDirectoryName(gltfFilePath);
                    string[] gltfFiles = System.IO.Directory.GetFiles(gltfFolder, "*.gltf", System.IO.SearchOption.AllDirectories);
                    if (gltfFiles.Length < 1)
                    {
                        throw new Exception("No .gltf file found in " + gltfFolder);
                    }
                    if (gltfFiles.Length > 1)
                    {
                        Debug.LogWarning("More than one .gltf file found in " + gltfFolder);
                    }

                    // The first match is used. The name set in the constructor still comes from
                    // the path as given.
                    gltfFilePath = gltfFiles[0];
                }


                // This must run after the directory search so that the version file is looked up
                // beside the file actually imported.
                CheckGltfVersion(importOptions);
                
                // Load the data from the file
                task = RuntimeGltfImporter.GetImportTask(gltfFilePath, importOptions);

                // Register callbacks to get progress and loaded data
                task.OnCompleted += OnCompletedGLTFImport;
                task.OnProgress += OnProgressGLTFImport;
                task.OnAborted += OnAbortedGLTFImport;
                task.OnException += OnExceptionGLTFImport;

                // Don't let the importer throw exceptions, but remember them so we can forward them later.
                task.RethrowExceptionAfterCallbacks = false;

            } 
            catch (Exception ex)
            {
                // Setup failures are reported as failure, and the import loop never starts.
                CallCompletedWithFailure(ex, null);
                yield break;
            }

            // To measure how long we have been running
            Stopwatch watch = new Stopwatch();
            watch.Start();

            // After how many ticks should we interrupt execution?
            // Note: Switch to Unity's Time.realtimeSinceStartup if you want to just specify in seconds instead of ticks.
            long delayBeforeYield = Stopwatch.Frequency / 10;

            // The loop ends only when a completion, exception or abort callback sets task to null.
            while (task != null)
            {
                task.MoveNext();

                // Stopwatch.Frequency / 10 ticks is about 100 ms, so the importer gets roughly 100
                // ms of work per frame before control returns to Unity.
                if (watch.ElapsedTicks > delayBeforeYield)
                {
                    watch.Restart();
                    // The unity webrequest class can only be called from the main thread,
                    // therefore we have to do an yield return after a while for UnityWebRequests to work
                    yield return null;
                }
            }
        }


        /// <summary>
        /// check glTF version number, and import glTF based on it
        /// if glTF version is lower than ColorFixedVersion, 
        /// the element color factor (ex. material.baseColor) should NOT be converted to Linear space
        /// </summary>
        /// <param name="importOptions"></param>
        private void CheckGltfVersion(GltfImportOptions importOptions)
        {
            // default true for backwards compat
            importOptions.ConvertColorFactorToGamma = true;

            try
            {
                string converterVersionFile = Path.Combine(Path.GetDirectoryName(gltfFilePath), CONVERTER_VERSION_FILE);
                if (File.Exists(converterVersionFile))
                {
                    string[] lines = File.ReadAllLines(converterVersionFile);

                    // An empty version file turns conversion off, like an outdated converter.
                    if (lines.Length == 0)
                    {
                        // keine version, nicht konvertieren
                        importOptions.ConvertColorFactorToGamma = false;
                    }
                    else
                    {
                        // aktuellste installierte converter version
                        Version converterVersion = new Version(lines[0]);

                        // falls nicht updated ist, Color Faktor nicht konvertieren
                        importOptions.ConvertColorFactorToGamma = converterVersion >= ColorFixedVersion;
                    }
                }

            }
            catch (Exception ex) {
                // If the first line is not a valid version, parsing throws before the assignment,
                // so colour factors stay converted (the default true).
                Debug.LogException(ex);
            }
        }

        private void OnCompletedGLTFImport(GameObject model)
        {
            model.name = modelName;
            gltfModel = model;
            CallCompletedWithSuccess();
            task = null;
        }

        void OnProgressGLTFImport(GltfImportStep step, int completedSubSteps, int total) {
            float totalProgressPercentage = 0;
            for (int i = 0; i < (int)step; i++) {
                totalProgressPercentage += GetStepWeight((GltfImportStep) i);
            }

            // This adds the finished share of the current step. For example, 3 of 4 texture
            // sub-steps adds 0.75 * 0.4 = 0.3 to the weights of all lower-valued steps.
            totalProgressPercentage += (((float)completedSubSteps / (float)total) * GetStepWeight(step));

            importProgressPercentage = totalProgressPercentage;
        }

        void OnExceptionGLTFImport(Exception e)
        {
            CallCompletedWithFailure(e, null);
            task = null;
        }

        void OnAbortedGLTFImport()
        {
            CallStopEvent();
            task = null;
        }

        /// <summary>
        /// Texture and animation carry most of the progress range, and download counts for nothing.
        /// </summary>
        float GetStepWeight(GltfImportStep step) {
            if (step == GltfImportStep.Texture) {
                return 0.4f;
            } else if (step == GltfImportStep.Animation) {
                return 0.5f;
            } else if (step == GltfImportStep.Download) {
                return 0.0f;
            } else {
                return 1.0f / 80.0f;
            }
        }

        protected override float GetProgress() {
            // While running, the weighted import progress replaces the base value.
            if (running) {
                return importProgressPercentage;
            } else {
                return base.GetProgress();
            }
            
        }

        public GameObject GetContent() {
            return gltfModel;
        }

        public void FreeContent() {
            // The model stays in the scene, so nothing is released here.
            Debug.LogWarning("content cant be freed because it is in the scene");
        }


    }
}
