/*
 * Deletes local files a scene no longer lists, one DeleteFileThread child per file, with the
 * configured maxParallelHTTP passed as the parallel setting. The wanted names come either directly
 * or from a provider, and are read when DelayedInit runs rather than at construction. Scene folder
 * files are matched by file name and voice .wav files by base name, both ignoring case.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using UnityEngine;
using Dorlenia;
namespace FrameS
{
	public class SceneLocalDeleteUnwantedFiles : ParallelCoroutine
    {
        private IEnumerable<string> availableFilesList;
        private ContentProvider<IEnumerable<string>> availableFilesListProvider;
        private string sceneName;
        public SceneLocalDeleteUnwantedFiles(ContentProvider<IEnumerable<string>> availableFilesListProvider, string sceneName):base(GenericSettings<Configuration>.instance.maxParallelHTTP)
        {
            this.availableFilesListProvider = availableFilesListProvider;
            this.sceneName = sceneName;
        }

        public SceneLocalDeleteUnwantedFiles(IEnumerable<string> availableFilesList, string sceneName) : base(GenericSettings<Configuration>.instance.maxParallelHTTP) {
            this.availableFilesList = availableFilesList;
            this.sceneName = sceneName;
        }

        protected override void DelayedInit(){
            base.DelayedInit();

            IEnumerable<string> availableFiles = availableFilesListProvider!=null?availableFilesListProvider.GetContent():availableFilesList;

            //check dei file presenti 
            string sceneFolder = Path.Combine(GenericSettings<Configuration>.instance.persistentScenePath, sceneName);
            if (Directory.Exists(sceneFolder))
            {
                // Only the top level of the scene folder is scanned, and list entries are compared
                // by file name alone, so "models/chair.zip" keeps a local "CHAIR.zip".
                foreach (string filePath in Directory.GetFiles(sceneFolder, "*.*"))
                {
                    string fileName = Path.GetFileName(filePath);
                    bool found = availableFiles.Any(x => Path.GetFileName(x).ToLower() == fileName.ToLower());
                    if (!found)
                    {
						string fullFilePath = Path.Combine(sceneFolder, fileName);
						if(verbose){
							Debug.Log("adding DELETE entry >>> "+fullFilePath);
						}
						AddChildCoroutine(new DeleteFileThread(fullFilePath));

					}
                }
            }

            //check anche degli audio
            if (Directory.Exists(GenericSettings<Configuration>.instance.sharedPathVoice))
            {
                //solo i difformati in .wav
                foreach (string filePath in Directory.GetFiles(GenericSettings<Configuration>.instance.sharedPathVoice, "*.wav"))
                {
                    string fileName = Path.GetFileName(filePath);
                    string cleanName = Path.GetFileNameWithoutExtension(fileName);
                    // Voice files are matched by name without extension, so a listed "intro.mp3"
                    // keeps "intro.wav". The folder path does not include sceneName, so any .wav
                    // missing from this scene's list is deleted.
                    bool found = availableFiles.Any(x => Path.GetFileNameWithoutExtension(x).ToLower() == cleanName.ToLower());
                    if (!found)
                    {
                        string fullFilePath = Path.Combine(GenericSettings<Configuration>.instance.sharedPathVoice, fileName);
                        if (verbose)
                        {
                            Debug.Log("adding DELETE entry >>> " + fullFilePath);
                        }
                        AddChildCoroutine(new DeleteFileThread(fullFilePath));
                    }
                }
            }
        }
    }
}
