using FrameS;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
	/// <summary>
	/// Lists the files of the reserved scene, online or offline, then downloads them, then parses
	/// every XML procedure into the models list grouped by model guid.
	/// </summary>
	public class Procedures2dParserFromScene : SerialCoroutine
	{
		public const string RESERVED_SCENE_NAME = "-2d-procedures-";

		public Procedures2dParserFromScene(List<ModelData> modelsList, List<string> ignoredErrorsList)
		{
			// get the list (either online or offline)..
			ContentProvider<SerializableFileList> filesListProvider;
			if (UserManager.instance.offlineMode)
			{
				filesListProvider = new GetOfflineFilesInfo(GenericSettings<Configuration>.instance.persistentScenePath);
			}
			else
			{
				var request = new FileInfoListDownloader(GenericSettings<Configuration>.instance.loadSceneUrl);
				filesListProvider = request;
				AddChildCoroutine(request);
			}
			// ...then download the files (if changed)
			var downloader = new AllSceneFilesDownloader(filesListProvider, RESERVED_SCENE_NAME);
			// Must be added before the populator so that files are already local when parsing
			// starts, avoiding duplicate downloads.
			AddChildCoroutine(downloader);

			// build the procedure (it must be after the downloader, so that there is no doubling)
			var proceduresPopulator = new Populate2dProcedures(filesListProvider, RESERVED_SCENE_NAME, modelsList, ignoredErrorsList);
			proceduresPopulator.weight = 80; // Procedures parsing would be the longest one, since they need the Downloader to terminate...
			AddChildCoroutine(proceduresPopulator);
		}

		class Populate2dProcedures : ParallelCoroutine
		{
			private readonly ContentProvider<SerializableFileList> fileListProvider;
			private readonly string sceneName;
			private object proceduresLockHandle = new object();
			private object errorLockHandle = new object();
			private List<ModelData> modelsList;
			private List<string> procedureErrorsList;

			public Populate2dProcedures(ContentProvider<SerializableFileList> fileListProvider, string sceneName, List<ModelData> modelsList, List<string> ignoredErrorsList) : base(GenericSettings<Configuration>.instance.maxParallelHTTP)
			{
				this.fileListProvider = fileListProvider;
				this.sceneName = sceneName;
				this.modelsList = modelsList;
				this.procedureErrorsList = ignoredErrorsList;
			}
			protected override void DelayedInit()
			{
				// ignore child failure for the files new (even in the end if it's only new file, then it's probably a connection error...so we should exit!)
				ignoreChildFailure = true; 

				// Collects every listed file of the scene, XML or not, so the later cleanup keeps
				// all of them.
				List <SerializableFileListEntry> manifestFiles = new List<SerializableFileListEntry>();
				foreach (SerializableFileListEntry entry in fileListProvider.GetContent().list)
				{
					if (!string.IsNullOrEmpty(entry.name) && IOUtility.GetTailFolder(entry.name, true) == sceneName)
					{
						manifestFiles.Add(entry);

						string procedureFileName = entry.cleanName; // will give the full file path
						// The comparison is case-sensitive, so ".XML" is not parsed.
						if (Path.GetExtension(procedureFileName) != ".xml")
						{
							continue;
						}

						if (verbose)
						{
							UnityEngine.Debug.Log("processing 2D procedure " + procedureFileName);
						}
						var procedureParsing = new SerialCoroutine();
						procedureParsing.canIgnoreFailureAsChild = true; // using this we trigger the failure happening inside, but just later on we treat it as a single failure message
						var downloader = new SceneTextFileCheckAndDownload(entry, /*needsValidFile*/true, /* silenceInvalidFilesDownload */ false);
						procedureParsing.AddChildCoroutine(downloader);
						procedureParsing.AddChildCoroutine(new DelegateThread(() =>
						{
							string str = downloader.GetContent();

							// NOTE: since we don't need anymore this content, we can FREE THE MEMORY to be used for other operations..
							downloader.FreeMemory();

							DorleniaAnimation procedure = DorleniaAnimation.Deserialize(str, null);
							ProcedureInfo info = new ProcedureInfo(sceneName, procedureFileName);
							info.Init(procedure);
							// The parses run in parallel, so the models list lookup and insertion
							// must stay under the lock to avoid duplicate models.
							lock (proceduresLockHandle)
							{
								ModelData model = modelsList.Find(x => x.displayName == procedure.modelGuid);
								if (model == null)
								{
									model = new ModelData(procedure.modelGuid, null);
									modelsList.Add(model);
								}
								model.procedureInfos.Add(info);

							}
						}));
						procedureParsing.failureEvent += (int errorCode, string errorMsg) => {
							lock (errorLockHandle)
							{
								if (procedureErrorsList != null)
								{
									procedureErrorsList.Add(TextManager.Translate("PROCEDURE_2D_UNAVAILABLE", procedureFileName));
								}
							}
						};
						AddChildCoroutine(procedureParsing);
					}
				}

				// add a special coroutine that will delete only non listed files
				AddChildCoroutine(new SceneLocalDeleteUnwantedFiles(manifestFiles.Select(x => x.cleanName), sceneName));
			}
		}
	}
}
