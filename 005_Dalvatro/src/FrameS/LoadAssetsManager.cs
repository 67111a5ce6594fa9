/*
 * Loads and unloads a procedure's scene. DownloadAssets writes the scene name, slide and procedure
 * into shared singletons. It then returns one serial provider whose children load the scene
 * configuration, record availability, set up models, materials and media, and optionally fetch
 * datasheet assets. The last child deserializes the procedure file, and that result becomes the
 * provider's content. The nested coroutines add most of their children in DelayedInit and read the
 * model list that LoadAndInitAssetsCoroutine has filtered. AddsModelOpenerToSerial builds the
 * per-model chain of lookup, download, unzip, glTF import and material renaming.
 * DestroyLoadedAssets tears down what was registered in the managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalvatro;
using Piglet;
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendGameObjects;

namespace FrameS
{
public class LoadAssetsManager : SingleAccessPoint<LoadAssetsManager>
{
	public Transform modelContainer;

	public ProcedureInfo procedure { get; private set; }

	public override void Awake()
	{
		base.Awake();
		// Automatic loading is switched off so that the scene configuration is loaded through the
		// GetSceneLoader child that DownloadAssets queues.
		ConfigurationManager.disableAutoLoad = true;
	}

	/// <summary>
	/// The scene name and slide are written before any child is queued because later steps read
	/// them back. For example, LoadAndInitAssetsCoroutine reads actualSlide, and the media file is
	/// located with currentSceneName. The datasheet step is added only when a datasheet is given
	/// and the user is not offline.
	/// </summary>
	public CoroutineProvider<DorleniaAnimation> DownloadAssets(ProcedureInfo procedure,
		ObjectSystemFacade objectSystem, List<string> ignoredErrorsList = null, DatasheetData datasheet = null)
	{
		GenericSettings<Configuration>.instance.currentSceneName = procedure.sceneName;
		ManagersHUB.instance.mngSlides.actualSlide = procedure.slideNumber;
		this.procedure = procedure;

		SerialCoroutineProvider<DorleniaAnimation> coroutine = new SerialCoroutineProvider<DorleniaAnimation>();
		coroutine.MinWeight = 0.01f;


		CoroutineInterface sceneLoadCoroutine = LazyCreateSingleton<ConfigurationManager>.instance.GetSceneLoader();
		if (ignoredErrorsList != null)
		{
			// Errors that the configuration manager ignores are appended to the caller's list only
			// when the scene load succeeds. With a null list, nothing is collected.
			sceneLoadCoroutine.successEvent += () =>
				ignoredErrorsList.AddRange(LazyCreateSingleton<ConfigurationManager>.instance.ignoredErrorsList);
		}

		coroutine.AddChildCoroutine(sceneLoadCoroutine);


		//Register procedure as available
		coroutine.AddChildCoroutine(new DelegateThread(() =>
		{
			LazyCreateSingleton<StatusHolder>.instance.SetProcedureAvailabilityAndSaveIfNeeded(procedure);
		}, 0f).SetWeight(0.01f));


		coroutine.AddChildCoroutine(new LoadAndInitAssetsCoroutine(procedure).SetWeight(3));

		if (datasheet != null && !LazyCreateSingleton<UserManager>.instance.offlineMode)
		{
			coroutine.AddChildCoroutine(new DownloadDatasheetAssets(procedure, datasheet));
		}

		coroutine.AddChildCoroutineProvider(new DelegateProviderThread<DorleniaAnimation>(() =>
		{
			// The procedure text is read, then its cached content is set to null before parsing.
			// The parsed result becomes the content of the returned provider.
			string serializedProcedure =
				LazyCreateSingleton<ConfigurationManager>.instance.configuration
					.GetFileContent(procedure.procedureFileName);
			LazyCreateSingleton<ConfigurationManager>.instance.configuration
				.SetFileContent(procedure.procedureFileName, null);
			return ProceduresParser.DeserializeProcedureByType(procedure.procedureFileName, serializedProcedure,
				objectSystem);
		}));
		return coroutine;
	}

	private class LoadAndInitAssetsCoroutine : SerialCoroutine
	{
		private readonly ProcedureInfo procedure;

		public LoadAndInitAssetsCoroutine(ProcedureInfo procedure)
		{
			this.procedure = procedure;
		}

		protected override void DelayedInit()
		{
			Debug.Log("LoadAndInitAssets");

			// Keeps only the scene models whose id, as a string, appears in
			// procedure.allUsedGuids, and replaces the shared list. With models A, B and C and
			// used GUIDs [B], only B remains, so only B is downloaded later.
			LazyCreateSingleton<ConfigurationManager>.instance.configuration.sceneConfig.models =
				LazyCreateSingleton<ConfigurationManager>.instance.configuration.sceneConfig.models
					.Where(x => procedure.allUsedGuids.Any(y => y == x.id.ToString())).ToList();

			AddChildCoroutine(new AllModelsDownloadAndInstatiateCoroutine(procedure).SetWeight(100));

			AddChildCoroutine(new DelegateCoroutine(() =>
			{
				ManagersHUB.instance.mngAlphabet.Deserialize3dText();
			}, 0f));


			// Slide data for the assistant is loaded only when an AI manager is present.
			if (ManagersHUB.instance.aiManager != null)
			{
				AddChildCoroutine(new DelegateCoroutine(() =>
				{
					ManagersHUB.instance.aiManager.LoadSlideData(ManagersHUB.instance.mngSlides.actualSlide);
				}, 0f));
			}

			AddChildCoroutine(new DelegateCoroutine(() =>
			{
				// The media file for the current scene and slide is parsed into the static
				// multimediaFile and filtered by GUID the same way as the models. The panels are
				// then instantiated, and the slide's shared material status is loaded.
				MultimediaManager.multimediaFile =
					MultimediaManager.Deserialize3DMultimedias(
						GenericSettings<Configuration>.instance.currentSceneName,
						ManagersHUB.instance.mngSlides.actualSlide);
				MultimediaManager.multimediaFile.multimedias = MultimediaManager.multimediaFile.multimedias.Where(x =>
					procedure.allUsedGuids.Any(y => y == x.GUID)).ToList();

				SingleAccessPoint<MultimediaManager>.instance.InstantiateMultimedias(MultimediaManager.multimediaFile
					.multimedias);

				ManagersHUB.instance.sharedMatStatus.LoadLocalStatus(ManagersHUB.instance.mngSlides.actualSlide);
				ManagersHUB.instance.sharedMatStatus.LoadMaterialsAssignements();
			}, 0f));

			AddChildCoroutine(new DelegateCoroutine(() =>
			{
				// Uses the slide number of StatusHolder.selectedProcedure, not the
				// mngSlides.actualSlide value set in DownloadAssets.
				ManagersHUB.instance.mngModelTreeView.SetDoubleFaceFromTree(
					LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.slideNumber);
			}, 0f));
		}
	}

	/// <summary>
	/// Downloads every model named in the scene's config file without instantiating any of them.
	/// SceneModelsDownloader turns the config text into per-model downloads, and the materials step
	/// takes its models from that downloader. Children are added in the constructor, so paths are
	/// resolved at creation.
	/// </summary>
	public class AllModelsDownloadCoroutine : SerialCoroutine
	{
		public AllModelsDownloadCoroutine(ProcedureInfo procedure)
		{
			AddChildCoroutine(new LoginRequest(""));

			var configFile = new ReadTextFileThread(Path.Combine(
				GenericSettings<Configuration>.instance.persistentScenePath, procedure.sceneName,
				GenericSettings<Configuration>.instance.sceneConfigFile));
			AddChildCoroutine(configFile);

			SceneModelsDownloader modelsDownloader = new SceneModelsDownloader(configFile);
			modelsDownloader.weight = 100;
			AddChildCoroutine(modelsDownloader);

			CheckAndLoadCoroutine materialCoroutine = new CheckAndLoadMaterialsCoroutine(null,
				new DefaultMaterialsForModelsProvider(modelsDownloader), false, true, true);
			materialCoroutine.weight = 100;
			AddChildCoroutine(materialCoroutine);
		}
	}

	private class SceneModelsDownloader : SerialCoroutineProvider<ConfigFile>
	{
		private readonly CoroutineProvider<string> configFileProvider;

		public SceneModelsDownloader(CoroutineProvider<string> configFileProvider)
		{
			this.configFileProvider = configFileProvider;
		}

		/// <summary>
		/// Queues a file-info lookup and a bundle download for each non-prefab model, and each
		/// download reads its lookup's result. The parsed ConfigFile is then exposed as content.
		/// Empty or whitespace config text logs an error and returns with no children and no
		/// content.
		/// </summary>
		protected override void DelayedInit()
		{
			if (String.IsNullOrWhiteSpace(configFileProvider.GetContent()))
			{
				Debug.LogError("scene config file invalid or not found");
				return;
			}

			ConfigFile configFile = ConfigFile.Deserialize(configFileProvider.GetContent());

			foreach (ConfigFile.ModelConfig modelConfig in configFile.models)
			{
				// Prefab models are skipped with a warning, as they are in
				// AddsModelOpenerToSerial.
				if (Path.GetExtension(modelConfig.modelName) == ".prefab")
				{
					Debug.LogWarning("unsupported model " + modelConfig.modelName);
					continue;
				}

				CoroutineProvider<SerializableFileListEntry?> bundleFileInfo = new SingleFileInfoDownloader(
					GenericSettings<Configuration>.instance.DynamicModelListUrl, modelConfig.modelName);
				AddChildCoroutine(bundleFileInfo);

				BundleDownloader bundleDownloader = new BundleDownloader(bundleFileInfo, modelConfig.modelName);
				bundleDownloader.weight = 10;

				AddChildCoroutine(bundleDownloader);
			}

			AddImmediateChildProvider(new BasicContentProvider<ConfigFile>(configFile));
		}
	}

	private class AllModelsDownloadAndInstatiateCoroutine : SerialCoroutine
	{
		private readonly ProcedureInfo procedure;

		public AllModelsDownloadAndInstatiateCoroutine(ProcedureInfo procedure)
		{
			this.procedure = procedure;
		}

		/// <summary>
		/// Custom materials used by the slide and by the procedure are opened before any model.
		/// Then each model in the filtered scene list gets its opener chain, followed by a
		/// PrepareModelCoroutine that is added after that chain.
		/// </summary>
		protected override void DelayedInit()
		{
			MinWeight = 0.01f;
			AddChildCoroutine(
				new MaterialManager.AllCustomMaterialsOpener(
					new UsedMaterialsInSlideDetector(ManagersHUB.instance.mngSlides.actualSlide)));
			AddChildCoroutine(new MaterialManager.AllCustomMaterialsOpener(new UsedMaterialsInProcedureProvider(procedure.usedMaterials)));

			AddChildCoroutine(new LoginRequest("").SetWeight(0.1f));

			foreach (ConfigFile.ModelConfig modelConfig in LazyCreateSingleton<ConfigurationManager>.instance
				.configuration.sceneConfig.models)
			{
				CoroutineProvider<GameObject> loader = AddsModelOpenerToSerial(this, modelConfig.modelName, procedure);
				if (loader != null)
				{
					AddChildCoroutine(
						new PrepareModelCoroutine(loader, modelConfig.id, true).SetWeight(10));
				}
			}
		}
	}

	/// <summary>
	/// Appends the per-model steps to serial and returns the importer, whose content is the
	/// imported GameObject. For Pump.glb, the steps use persistentBundlePath/Pump.zip, unzip into
	/// tempModelsPath/Pump and import Pump/Pump.gltf. The name with its extension is still used for
	/// the lookup and the download.
	/// </summary>
	private static CoroutineProvider<GameObject> AddsModelOpenerToSerial(SerialCoroutine serial, string nameModel,
		ProcedureInfo procedure)
	{
		if (Path.GetExtension(nameModel) == ".prefab")
		{
			Debug.LogWarning("unsupported model " + nameModel + " in procedure " + procedure.procedureFileName);
			return null;
		}

		string modelName = Path.GetFileNameWithoutExtension(nameModel);
		string pathBundle = Path.Combine(GenericSettings<Configuration>.instance.persistentBundlePath,
			modelName + ".zip");

		ContentProvider<SerializableFileListEntry?> bundleFileInfo;

		// Offline, the file info comes from the local bundle path and no child is queued. Online,
		// a downloader is queued ahead of BundleDownloader, which reads its result.
		if (LazyCreateSingleton<UserManager>.instance.offlineMode)
		{
			bundleFileInfo =
				new GetOfflineSingleFileInfo(pathBundle);
		}
		else
		{
			CoroutineProvider<SerializableFileListEntry?> fileInfoDownloader =
				new SingleFileInfoDownloader(GenericSettings<Configuration>.instance.DynamicModelListUrl, nameModel);
			bundleFileInfo = fileInfoDownloader;
			serial.AddChildCoroutine(fileInfoDownloader);
		}

		BundleDownloader bundleDownloader = new BundleDownloader(bundleFileInfo, nameModel);
		bundleDownloader.weight = 10;

		serial.AddChildCoroutine(bundleDownloader);

		string tempUnzipFolder = Path.Combine(GenericSettings<Configuration>.instance.tempModelsPath, modelName);

		BaseCoroutine unzipCoroutine = new UnzipFolderThread(tempUnzipFolder, pathBundle);
		serial.AddChildCoroutine(unzipCoroutine);

		string gltFilePath = IOUtility.PathCombine(tempUnzipFolder, modelName + ".gltf");

		GLTFImporterCoroutine loader = new GLTFImporterCoroutine(gltFilePath, false, false);
		loader.weight = 30;
		// The temporary unzip folder is deleted when the import ends.
		loader.endEvent += () =>
		{
			Directory.Delete(tempUnzipFolder, true);
		};
		serial.AddChildCoroutine(loader);

		BaseCoroutine removeMaterialsOuterName = new ConvertMaterialNamesCoroutine(loader);
		removeMaterialsOuterName.weight = 0.1f;
		// Default material data is recorded only after the material names have been converted
		// successfully.
		removeMaterialsOuterName.successEvent += () =>
		{
			PrepareDefaultCustomMaterialsData(loader.GetContent());
		};
		serial.AddChildCoroutine(removeMaterialsOuterName);

		return loader;
	}

	/// <summary>
	/// Works on the DefaultCustomMaterialsData that RecursiveAddComponent supplies for the
	/// renderers under obj, recording each material slot's name and base color. A component whose
	/// datas is already set is left as it is, so a second call keeps the names recorded first.
	/// </summary>
	public static void PrepareDefaultCustomMaterialsData(GameObject obj)
	{
		obj.RecursiveAddComponent<DefaultCustomMaterialsData, Renderer>(data =>
		{
			if (data.datas != null)
			{
				return;
			}

			Renderer renderer = data.GetComponent<Renderer>();
			data.datas = new DefaultCustomMaterialData[renderer.sharedMaterials.Length];
			var uniqueMaterials = new Dictionary<string, Material>();
			for (int i = 0; i < data.datas.Length; i++)
			{
				data.datas[i] = new DefaultCustomMaterialData();
				Material material = renderer.sharedMaterials[i];
				if (material == null)
				{
					return;
				}

				data.datas[i].originalMaterialName = material.name;
				data.datas[i].materialName = material.name;
				data.datas[i].baseColor = material.color;

				// Materials are keyed by name, so one shared by several slots is collected once
				// and destroyed once below.
				uniqueMaterials[material.name] = material;

				//destroy all the materials created by gltf converted, we will only use materials instantiated by materialmanager
				renderer.sharedMaterials[i] = null;
			}

			foreach (var material in uniqueMaterials.Values)
			{
				UnityEngine.Object.Destroy(material);
			}
		}, true);
	}

	/// <summary>
	/// For each active model, materials are released through its root TransformLabel, and an error
	/// is logged if that is missing. Meshes are destroyed unless the model is 3D text, then the
	/// object and its initial-material record are removed. Afterwards the model list is cleared,
	/// and the media panels and custom materials are destroyed.
	/// </summary>
	public void DestroyLoadedAssets()
	{
		if (ManagersHUB.instanceIsValid && ManagersHUB.instance.aiManager != null)
		{
			ManagersHUB.instance.aiManager.DestroyAllAssistants();
		}

		foreach (DatiNave datiSuNave in ManagersHUB.instance.modelsMan.naveAttiva)
		{
			var gameObjectRoot = datiSuNave.gameObject.GetComponent<TransformLabel>();
			if (gameObjectRoot == null)
			{
				Debug.LogError("model missing root TransformLabel " + datiSuNave.gameObject.name);
			}
			else
			{
				ManagersHUB.instance.matMan.DestroyAllMaterials(gameObjectRoot);
			}

			if (!datiSuNave.is3dText)
			{
				DestroyModelMeshes.DestroyMeshes(datiSuNave.gameObject);
			}

			UnityEngine.Object.Destroy(datiSuNave.gameObject);
			ManagersHUB.instance.sharedMatStatus.RemoveModelInitialMaterials(datiSuNave.positionIndex);
		}

		ManagersHUB.instance.modelsMan.naveAttiva.Clear();

		SingleAccessPoint<MultimediaManager>.instance.Destroy3DMultimedias();
		ManagersHUB.instance.matMan.DestroyAllCustomMaterials();
	}
}
}
