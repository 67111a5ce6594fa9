/*
 * Loads, runs and closes the procedure selected in StatusHolder. Start asks playerBridge for a
 * loader coroutine and shows its progress; on success EndLoadModels may first show a warning about
 * ignored errors, then InitEngineAfterLoadModels reads any saved progress, picks the translation
 * and initialises the engine, whose onReady leads to OnProcedureReady. That method applies the
 * saved status, updates the datasheet and sets up the checklist. Closing goes through
 * FreeProcedure, which saves progress and closes the engine only after any remote save succeeds.
 * Pause and quit share the static isSaving flag so the blocking save runs once until the app
 * resumes.
 */
using System.Collections.Generic;
using FrameS;
using FrameS.Analytics;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;
using System;
using Dorlenia.HTTP;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

namespace Dalvatro
{
	public class ProcedureManager: SingleAccessPoint<ProcedureManager>
	{
		#region INSPECTOR

		[Header("PROCEDURE Player")]
		public AnimationEngine engine; // prefab o scena
		public ChecklistPlayer checklistPlayer;
		public ObjectSystemFacade objectSystem;
		public List<ProcedureUIBase> procedureUIs;
		public AbstractPlayerBridge playerBridge;

		[Header("PROCEDURE Editor")]
		public AbstractUploader procedureUploader;

		#endregion INSPECTOR

		/// <summary>
		/// When true, SaveProcedureStatusOnEngineClose deletes the saved progress file instead of
		/// writing it.
		/// </summary>
		[HideInInspector] // indica se si sta chiudendo tutto per interruzione
		public bool interruptingProcedure = false;

		// rappresenta il contenuto caricato correntemente in playerEngine
		public DorleniaAnimation anim{get;private set;} = null;

		/// <summary>
		/// Non-null only while a load is running; cleared on failure, after its content is taken,
		/// and by FreeProcedure.
		/// </summary>
		private CoroutineProvider<DorleniaAnimation> loader = null;
		private ProcedureTranslationData translationData = null;
		/// <summary>
		/// Saved progress read by ReadProcedureStatus; null when there is nothing to resume or
		/// reading failed.
		/// </summary>
		private AnimationEngine.SerializableAnimationStatus animationStatus = null;

		/// <summary>
		/// Static, so it is shared by every instance; set by SaveOnQuit and cleared when the app
		/// resumes.
		/// </summary>
		static bool isSaving = false;

		// caricamento della procedura e inizializzazione
		private void Start()
		{
			// reset di procedureLoader se ce n'è una
			if(loader != null)
			{
				loader.Stop();
				loader = null;
			}

			// Without a bridge nothing is loaded and no error popup is shown.
			if(null == playerBridge)
				return;

			if(!LazyCreateSingleton<StatusHolder>.instance.HasSelectedProcedure())
			{
				this.ShowSceneError("NO_PROCEDURE");
				return;
			}

			InitUI();

			// scaricamento file della procedura selezionata
			DatasheetData datasheetData = null;
			// A datasheet is passed to the loader only in Maintenance mode.
			if(MenuMode.Maintenance == LazyCreateSingleton<StatusHolder>.instance.menuMode)
			{
				datasheetData = LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet;
			}
			else
			{
				datasheetData = null;
			}

			loader = playerBridge.GetProcedureLoader(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure, objectSystem, datasheetData);
			PopupManager.mainPopup.Open("LOADING", PopupManager.PopupType.progress, false, false);
			PopupManager.mainPopup.setPercentageProvider(loader);
			loader.failureEvent += (int errorCode, string errorMsg) =>
			{
				Debug.LogError("Error opening procedure: " + errorMsg + "\nerrorCode = " + errorCode);
				ShowSceneError("OPEN_SCENE_ERROR");

				// Clearing the loader here keeps FreeProcedure from stopping a loader that has
				// already failed.
				loader = null;
			};
			loader.successEvent += EndLoadModels;

			loader.Run(false);
		}

		private void EndLoadModels()
		{
			// Ignored errors come from loader steps allowed to fail; the user must press OK on the
			// warning before the engine is initialised.
			if(null != playerBridge.GetIgnoredErrors() && playerBridge.GetIgnoredErrors().Any())
			{
				PopupManager.mainPopup.okAction += InitEngineAfterLoadModels;
				PopupManager.mainPopup.Open("WARNINGS_PREPARE_PROCEDURE", PopupManager.PopupType.alert, false, false);
			}
			else
			{
				InitEngineAfterLoadModels();
			}
		}

		private void InitEngineAfterLoadModels()
		{
			PopupManager.mainPopup.Close(false);

			// The content is taken before the loader is cleared, because the loader is the only
			// holder of the parsed animation.
			anim = loader.GetContent();
			loader = null;

			// preparazione dati per avviare il player
			ReadProcedureStatus();

			ProcedureInfo procedureInfo = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure;

			string language = LazyCreateSingleton<StatusHolder>.instance.selectedLanguageCode;

			// Language choice order: the language selected in StatusHolder, else the language
			// stored in the saved progress, else no translation at all.
			if(null != language)
			{
				translationData = ProcedureTranslation.Deserialize(procedureInfo, language);
			}
			else if(null != animationStatus)
			{
				language = animationStatus.language;
				translationData = ProcedureTranslation.Deserialize(procedureInfo, animationStatus.language);
			}
			else
			{
				translationData = null;
			}

			// impongo su ogni struttura modello dei dati della lingua appropriata
			ProcedureTranslation.SetLanguageInSceneModels(translationData, objectSystem);

			// modelli caricati al 90%, hanno bisogno di inizializzazione
			engine.onReady += OnProcedureReady;
			engine.onError += delegate (string a)
			{
				ShowSceneError("ERROR_PREPARE_PROCEDURE");
			};
			// Initialisation reports back asynchronously through onReady or onError, subscribed
			// just above.
			engine.Init(anim, true, null, translationData);
		}

		private void OnProcedureProgress(int stepNumber)
		{
			DatasheetData datasheetData = LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet;

			// Needs datasheet metadata and a positive maxStepNumber, which also keeps the division
			// from being by zero. With 10 steps and current flow step 4: at the step end progress
			// is 40; midway with stepProgress 0.5 it is 100 * 3.5 / 10 = 35.
			if(null != datasheetData?.metadata && engine.maxStepNumber > 0f)
			{
				if(engine.atStepEnd)
				{
					// position of the last animation = current step
					datasheetData.metadata.progress = (100f * engine.currentFlowStepNumber / engine.maxStepNumber);
				}
				else
				{
					// position of the last animation is the previous step rounded to the integer part + step progress (<= 1 step)
					datasheetData.metadata.progress = (100f * (engine.currentFlowStepNumber - 1 + engine.stepProgress) / engine.maxStepNumber);
				}
			}

			LazyCreateSingleton<AnalyticsManager>.instance.ProcedureProgress(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.sceneName,
				anim,
				stepNumber,
				engine.interactMode,
				engine.progress);
		}

		private void OnProcedureReady()
		{
			if(MenuMode.Maintenance == LazyCreateSingleton<StatusHolder>.instance.menuMode)
			{
				// Progress tracking is wired only in Maintenance, since only there does a
				// datasheet receive progress.
				engine.onStepChange += OnProcedureProgress;
				engine.onStepDone += OnProcedureProgress;
			}

			// il largeStreamingAssetsPath e jsonContent devono essere già impostati
			// le proprietà dei valori del materiale devono essere già caricate da config.json (status)
			objectSystem.ShowModels();

			ProcedureInfo procedureInfo = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure;

			// avvio telemetria della procedura
			if(MenuMode.Maintenance == LazyCreateSingleton<StatusHolder>.instance.menuMode ||
				MenuMode.Training == LazyCreateSingleton<StatusHolder>.instance.menuMode)
			{
				// The open event is sent only when no saved status was applied, so resuming a
				// session does not count as a new opening.
				if(!ApplyProcedureStatus())
				{
					LazyCreateSingleton<AnalyticsManager>.instance.ProcedureOpen(procedureInfo.sceneName, anim, engine.currentStepUid, engine.progress);
				}
			}

			DatasheetData datasheetData = LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet;

			if(null != datasheetData)
			{
				// A datasheet opened for the first time moves from ready to in_progress.
				if(ExecutionStatus.ready == datasheetData.status)
					datasheetData.status = ExecutionStatus.in_progress;

				// Using the datasheet uid as session guid makes the progress file written on close
				// the same one ReadProcedureStatus looks for by datasheet uid.
				engine.SetSessionGuid(datasheetData.uid);
			}

			// set current instance GUID in procedure
			procedureInfo.currentInstanceGuid = engine.sessionGuid;

			// abilitazione checklist
			if(engine.anim.HasChecklist() && null != checklistPlayer && null != checklistPlayer.checklistPanel)
			{
				// avvio checklist
				bool checklist = false;
				bool saveAndCheckAccessLevel = false;

				// In Maintenance the checklist runs only with a datasheet and its earlier results
				// are read; in Training it follows the saved progress's checklist version, or the
				// user's choice when nothing was resumed; other modes get no checklist.
				switch(LazyCreateSingleton<StatusHolder>.instance.menuMode)
				{
				case MenuMode.Maintenance:
					{
						checklist = datasheetData != null;
						saveAndCheckAccessLevel = true;
						break;
					}

				case MenuMode.Training:
					{
						if(null != animationStatus)
						{
							checklist = !string.IsNullOrWhiteSpace(animationStatus.checklistVersion);
						}
						else
						{
							checklist = LazyCreateSingleton<StatusHolder>.instance.useChecklist;
						}

						break;
					}
				}

				if(checklist)
				{
					// The datasheet's version takes precedence over the procedure's own checklist
					// version.
					var checklistVersion = datasheetData != null ? datasheetData.version : procedureInfo.checklistVersion;
					ProcedureChecklist checklist2 = ChecklistManager.ReadChecklistTemplate(procedureInfo, checklistVersion);

					if(null != checklist2)
					{
						ProcedureTranslation.SetLanguageInChecklist(checklist2, translationData);

						ProcedureChecklistResult checklistResult = saveAndCheckAccessLevel
							? ChecklistManager.ReadChecklistData(procedureInfo, checklistVersion, engine.sessionGuid, datasheetData)
							: null;

						checklistPlayer.Init(engine, checklist2, checklistVersion, checklistResult);

						// abilita rendering della pagina della checklist
						engine.SetChecklistPlayer(checklistPlayer, true);

						// means that procedure has checklist
						EnableChecklistUI();

						checklistPlayer.checklistPanel.Init(checklistPlayer, LazyCreateSingleton<StatusHolder>.instance.selectedProcedure, engine.sessionGuid, datasheetData, MenuMode.Training == LazyCreateSingleton<StatusHolder>.instance.menuMode);

						// set automatic pages

						// autoopen preferenza a page con firma in corso
						if(datasheetData != null)
						{
							// to_sign opens page -1; to_validate reopens the page stored as a
							// number in the last request's value_validate, e.g. "3" opens HTML
							// page index 3, and falls back to -1 when there is no request or the
							// value is not a number.
							if(datasheetData.status == ExecutionStatus.to_sign)
							{
								checklistPlayer.OpenPage(-1);
							}
							else if(datasheetData.status == ExecutionStatus.to_validate)
							{
								// usare la pagina in cui là procedura era stata interrotta
								var lastRequest = datasheetData.metadata.request.LastOrDefault();
								if(lastRequest != null && int.TryParse(lastRequest.value_validate, out var interruptedPage))
								{
									checklistPlayer.OpenPageByHtmlPageIndex(interruptedPage);
								}
								else
								{
									checklistPlayer.OpenPage(-1);
								}
							}
						}
						else
						{
							// Without a datasheet the header page is filled with a placeholder
							// value.
							checklistPlayer.PopulateFakeHeaderPage("DATASHEET_PLACEHOLDER_VALUE");
						}
					}
					else
					{
						Debug.LogError("checklist template of version " + checklistVersion + " not available for procedure " + procedureInfo.procedureFileName);
						PopupManager.mainPopup.Open("CHECKLIST_TEMPLATE_MISSING", PopupManager.PopupType.alert, false, false);
					}
				}
			}

			// Only 3D procedures have a reference plane to initialise.
			if(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.procedureType == ProcedureType.PROC_3D)
				SingleAccessPoint<ProcedurePlaneHandler>.instance.Init(engine.anim);
		}

		// lettura stato da xml di procedura dichiarata come esistente
		// read of the currently selected procedure status from xml
		void ReadProcedureStatus()
		{
			// Reset first so a failed or skipped read leaves no status from a previous procedure.
			// Nothing is resumed in Editor mode or when StatusHolder does not ask for it.
			animationStatus = null;

			if(MenuMode.Editor == LazyCreateSingleton<StatusHolder>.instance.menuMode)
				return;

			if(!LazyCreateSingleton<StatusHolder>.instance.resumeSavedProcedureStatus)
				return;

			// In Maintenance with a datasheet the progress file is keyed by datasheet uid; every
			// other case uses the procedure's current instance guid.
			if(MenuMode.Maintenance == LazyCreateSingleton<StatusHolder>.instance.menuMode && LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet != null)
			{
				// use datasheet ID
				var datasheetId = LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet.uid;
				if(!string.IsNullOrEmpty(datasheetId))
				{
					var statusFile = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.GetLocalProgressFilePath(datasheetId);
					if(File.Exists(statusFile))
					{
						try
						{
							var statusJson = File.ReadAllText(statusFile);
							animationStatus = JsonUtility.FromJson<AnimationEngine.SerializableAnimationStatus>(statusJson);
						}
						catch(Exception e)
						{
							// A corrupt file is logged and the procedure starts without resumed
							// progress.
							Debug.LogException(e);
						}

						return;
					}
				}
			}
			else
			{
				var lastInstance = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.currentInstanceGuid;
				if(!string.IsNullOrEmpty(lastInstance))
				{
					var statusFile = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.GetLocalProgressFilePath(lastInstance);
					if(File.Exists(statusFile))
					{
						try
						{
							var statusJson = File.ReadAllText(statusFile);
							animationStatus = JsonUtility.FromJson<AnimationEngine.SerializableAnimationStatus>(statusJson);
						}
						catch(Exception e)
						{
							Debug.LogException(e);
						}

						return;
					}
				}
			}
		}

		// applies the status previously read, if compatible with the engine
		bool ApplyProcedureStatus()
		{
			if(MenuMode.Editor == LazyCreateSingleton<StatusHolder>.instance.menuMode)
				return false;

			// The status is applied only if the engine judges it compatible with the loaded
			// procedure; otherwise the caller treats the session as newly opened.
			if(null != animationStatus && animationStatus.IsCompatibleWith(engine))
			{
				engine.SetCurrentAnimationStatus(animationStatus);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns a remote datasheet update coroutine when one is started, otherwise null, and
		/// writes or deletes the local progress file as a side effect. Must run while the engine is
		/// still open because it reads the engine's state.
		/// </summary>
		private BaseCoroutine SaveProcedureStatusOnEngineClose(bool fastBlockingSave = false)
		{
			var datasheetData = LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet;
			// salvataggio stato della procedura corrente
			ProcedureInfo procedureInfo = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure;

			if(null == procedureInfo)
				return null;

			if(MenuMode.Training == LazyCreateSingleton<StatusHolder>.instance.menuMode)
			{
				// Training stores the current guid before the guid check below, so it is saved
				// even when nothing else is.
				procedureInfo.SaveLocalCurrentGuid();
			}

			// if guid is not valorized there is nothing to do
			if(string.IsNullOrEmpty(procedureInfo.currentInstanceGuid))
				return null;

			if(!engine.isReady)
				return null;

			if(MenuMode.Maintenance == LazyCreateSingleton<StatusHolder>.instance.menuMode)
			{
				// end condition is the end of a procedure with all the steps done
				if(engine.atProcedureEnd)
				{
					// show signature panel
					var allPagesConfirmed = checklistPlayer.AreAllPagesConfirmed();
					// Supervisors can move a finished procedure to signing even when not every
					// checklist page is confirmed.
					if(allPagesConfirmed || LazyCreateSingleton<UserManager>.instance.loggedUser.supervisorRole)
					{
						if(datasheetData != null && (datasheetData.status == ExecutionStatus.in_progress || datasheetData.status == ExecutionStatus.to_validate))
						{
							datasheetData.status = ExecutionStatus.to_sign;
							datasheetData.metadata.floatProgress = 1f;
							LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList(false);
						}
					}
				}
			}

			string localProgressFilePath = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.GetLocalProgressFilePath(procedureInfo.currentInstanceGuid);
			// Editor sessions never keep progress, so any leftover file is removed.
			if(MenuMode.Editor == LazyCreateSingleton<StatusHolder>.instance.menuMode)
			{
				// No progress to save in editor mode
				DeleteProcedureStatusFile(localProgressFilePath);
				return null;
			}

			// from now on, status must be saved

			BaseCoroutine mainCoroutine = null;
			if(MenuMode.Maintenance == LazyCreateSingleton<StatusHolder>.instance.menuMode)
			{
				// attempt to save datasheet on closing (registration, resuming)
				if(RemoteDatasheetUpdate.IsAvailable() && !LazyCreateSingleton<UserManager>.instance.offlineMode && !fastBlockingSave)
				{
					mainCoroutine = new RemoteDatasheetUpdate(procedureInfo, datasheetData, true);
				}
				else
				{
					// otherwise local save
					ChecklistManager.AddToQueue(procedureInfo, datasheetData, (datasheetData != null) ? datasheetData.uid : engine.sessionGuid);
				}
				// update text in procedure list
				LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList(false);
			}

			// This local variable hides the field of the same name and holds the engine's state at
			// closing time.
			AnimationEngine.SerializableAnimationStatus animationStatus = engine.GetCurrentAnimationStatus(true);

			// if the procedure was actively aborted or ended in training, return to start
			if(interruptingProcedure || (engine.checklistEnabled && datasheetData != null && datasheetData.status == ExecutionStatus.aborted))
			{
				DeleteProcedureStatusFile(localProgressFilePath);
				return mainCoroutine;
			}

			// At the procedure end: Training always discards progress; in Maintenance to_sign
			// keeps it, while completed discards it only for a supervisor.
			if(engine.atProcedureEnd)
			{
				// on training finish always discard saved status
				if(MenuMode.Training == LazyCreateSingleton<StatusHolder>.instance.menuMode)
				{
					DeleteProcedureStatusFile(localProgressFilePath);
					return mainCoroutine;
				}
				else if(MenuMode.Maintenance == LazyCreateSingleton<StatusHolder>.instance.menuMode && datasheetData != null)
				{
					switch(datasheetData.status)
					{
						case ExecutionStatus.to_sign:
							// keep status
							break;
						case ExecutionStatus.completed:
							if(LazyCreateSingleton<UserManager>.instance.loggedUser.supervisorRole)
							{
								DeleteProcedureStatusFile(localProgressFilePath);
								return mainCoroutine;
							}
							break;
					}
				}
			}

			// The folder is created if missing so WriteAllText does not fail on a first save.
			var folderPath = Path.GetDirectoryName(localProgressFilePath);
			if(!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

			File.WriteAllText(localProgressFilePath, JsonUtility.ToJson(animationStatus));
			return mainCoroutine;
		}

		void DeleteProcedureStatusFile(string filePath)
		{
			if(File.Exists(filePath))
			{
				File.Delete(filePath);
			}
		}

		private void InitUI()
		{
			foreach(var ui in procedureUIs)
			{
				ui.SetEngine(engine);
			}
		}

		private void EnableChecklistUI()
		{
			var isSuperuser = LazyCreateSingleton<UserManager>.instance.loggedUser.supervisorRole;

			foreach(var ui in procedureUIs)
			{
				ui.SetChecklistPlayer(checklistPlayer, isSuperuser, MenuMode.Training == LazyCreateSingleton<StatusHolder>.instance.menuMode);
			}
		}

		/// <summary>
		/// Pressing OK on the error popup returns home with the previous selection kept.
		/// </summary>
		public void ShowSceneError(string message)
		{
			Debug.LogError("Error opening procedure: " + message);

			PopupManager.mainPopup.okAction += GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection;
			PopupManager.mainPopup.Open(message, PopupManager.PopupType.alert, false, false);
		}

		// free procedure assets and return to home
		public BaseCoroutine FreeProcedure()
		{
			// The close event is sent only in Maintenance and only if the engine finished
			// initialising.
			if(MenuMode.Maintenance == LazyCreateSingleton<StatusHolder>.instance.menuMode &&
				engine != null && engine.isReady)
			{
				LazyCreateSingleton<AnalyticsManager>.instance.ProcedureClose(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.sceneName,
					anim,
					engine.currentStepUid,
					engine.progress);
			}

			if(null != loader)
			{
				loader.Stop();
				loader = null;
			}

			// Saving comes before closing the engine because it reads the engine's state; when a
			// remote update is returned, closing waits for its success.
			BaseCoroutine saveRoutine = SaveProcedureStatusOnEngineClose();

			// if save routine is created, release assets after its end
			if(null != saveRoutine)
			{
				saveRoutine.successEvent += CloseEngine;
				return saveRoutine;
			}
			else
			{
				// otherwise release after common cleaning activity
				CloseEngine();
				return null;
			}
		}

		/// <summary>
		/// Closes the engine, lets the bridge release its assets and clears the loaded animation.
		/// </summary>
		private void CloseEngine()
		{
			// remove procedure objects if procedure has been loaded
			if(null != engine)
			{
				engine.Close();
			}

			if(null != playerBridge)
			{
				// free resources for the freshly closed procedure
				playerBridge.FreeProcedureAssets();
			}

			anim = null;
		}

		private void OnApplicationQuit()
		{
			SaveOnQuit();
		}

		/// <summary>
		/// On resume, pending data is sent only if a pause save happened and no popup is open; the
		/// flag is then cleared so the next pause saves again.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			if(pause)
			{
				SaveOnQuit();
			}
			else
			{
				if(isSaving && !PopupManager.AnyPopupIsOpen())
				{
					PendingFilesSender.SendPendingDataIfAny();
				}

				isSaving = false;
			}
		}

		void SaveOnQuit()
		{
			// The flag stops a second save when pause and quit both fire before a resume.
			if(!isSaving)
			{
				isSaving = true;

				// fast (blocking) save procedure only if instance is still available
				if(instanceIsValid && engine != null)
				{
					SaveProcedureStatusOnEngineClose(true);
				}
			}
		}
	}
}
