/*
 * Shows the models held in StatusHolder in a recycling scroller, filtered by search text, menu
 * mode, procedure type and procedure status, and sorted by name. JustOpened sets the top bar,
 * header and type toggle from the shared StatusHolder, then reapplies the stored search text.
 * Every filter change goes through FilterModelNameList, which stores the text, rebuilds
 * modelListFiltered, updates the counter and empty-state, and reloads the scroller. The scroller
 * reads modelListFiltered through the delegate methods, so the list must be rebuilt before any
 * reload. A connection change sends editors home and otherwise redraws the visible cells.
 * RemoteListRequest is a FileInfoListDownloader that only passes success on to its base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnhancedUI.EnhancedScroller;
using FrameS;
using Dorlenia;
using Dorlenia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dalvatro
{
	public class ModelSelectionPage : Page, IEnhancedScrollerDelegate
	{
		/// <summary>
		/// The value order matches the toggle indexes: 0 all, 1 3D, 2 2D, 3 AR, as used by
		/// OnTypeFilterValueChange and RefreshToggles.
		/// </summary>
		private enum FilterModelType { AllProducts, Products3D, Products2D, ProductsAR}

		[Header("SCROLLER")]

		[SerializeField]
		private ModelButtonScript modelButtonPrefab	= null;

		[SerializeField]
		private EnhancedScroller enhancedScroller	= null;

		[Header("UI")]

		[SerializeField]
		private GameObject noModelsFoundError		= null;

		[SerializeField]
		private TMP_Text modelsCounterText			= null;

		[SerializeField]
		private TMP_Text headerText					= null;

		[SerializeField]
		private TMP_InputField modelFilterInputField= null;

		[SerializeField]
		private DorleniaToggleButtonGroup typeFilters = null;

		[SerializeField]
		private GameObject createModelButton		= null;

		[HideInInspector]
		public List<ModelData> modelListFiltered	= new List<ModelData>();


		private void Awake()
		{
			if(typeFilters != null)
				typeFilters.OnSelectionChanged.AddListener(OnTypeFilterValueChange);

			// Must be set before any ReloadData so the scroller pulls its cell count and views
			// from this page.
			enhancedScroller.Delegate = this;
		}

		void OnEnable()
		{
			// Subscribed only while enabled, and removed in OnDisable, so a hidden page does not
			// react to the static event.
			ConnectionManager.onConnectionChange += OnConnectionChange;
		}

		void OnDisable()
		{
			ConnectionManager.onConnectionChange -= OnConnectionChange;
		}

		void OnConnectionChange()
		{
			if(LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Editor)
			{
				// Confirming the alert runs GotoHome. In editor mode a connection change leads out
				// of this page instead of refreshing it.
				PopupManager.mainPopup.okAction += Dalvatro_AppSettings.instance.GotoHome;
				PopupManager.mainPopup.Open("FORCE_EXIT_EDIT_OFFLINE_MESSAGE", PopupManager.PopupType.alert);
			} 
			else 
			{
				// Only the visible cells are redrawn; the filtered list is not rebuilt, so the
				// offline-first ordering stays as it was until the next filter change.
				enhancedScroller.RefreshActiveCellViews();
			}
		}
		 
		public override void JustOpened()
		{
			noModelsFoundError.SetActive(false);

			if(SingleAccessPoint<Topbar>.instanceIsValid)
			{
				string topbarMessage		= "";
				
				switch(LazyCreateSingleton<StatusHolder>.instance.menuMode)
				{
					case MenuMode.Maintenance:
						topbarMessage		+= TextManager.Translate("MAINTENANCE");
						break;
					case MenuMode.Editor:
						topbarMessage		+= TextManager.Translate("EDITOR_2D");
						break;
					case MenuMode.Troubleshooting:
						topbarMessage		+= TextManager.Translate("TROUBLESHOOTING");
						break;
					case MenuMode.Training:
						topbarMessage		+= TextManager.Translate("TRAINING");
						break;
				}	

				// E.g. training mode gives the translated "TRAINING", then "/", then the
				// translated machines menu title; a mode outside the four cases leaves the title
				// starting with "/".
				topbarMessage				+= "/" + TextManager.Translate("MACHINES_MENU");
				
				SingleAccessPoint<Topbar>.instance.SetTitle(topbarMessage);
				SingleAccessPoint<Topbar>.instance.EnableHome(true);
				SingleAccessPoint<Topbar>.instance.ShowAiIfAvailable(false);
			}

			if(SingleAccessPoint<HomeTopArea>.instanceIsValid)
			{
				SingleAccessPoint<HomeTopArea>.instance.SetMessage(TextManager.Translate("HOME_MESSAGE_MODEL"));
				SingleAccessPoint<HomeTopArea>.instance.SetMode(true);
			}

			if(createModelButton)
			{
				createModelButton.SetActive(LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Editor);
			}
			
			// With no models at all, the toggle, filter, header and pending-upload steps are
			// skipped and only the empty-state is shown.
			if(LazyCreateSingleton<StatusHolder>.instance.modelList.Count == 0)
			{
				Debug.Log("No models available");
				enhancedScroller.gameObject.SetActive(false);
				noModelsFoundError.SetActive(true);
			}
			else
			{
				RefreshToggles();
				RefreshModels();
				SetHeader();
				PendingFilesSender.SendPendingDataIfAny();
			}
		}

		/// <summary>
		/// Returns true when nothing matched, so callers can skip reloading the now hidden
		/// scroller.
		/// </summary>
		private bool UpdateNumberAfterFilter()
		{

			if(modelsCounterText != null)
				modelsCounterText.text = TextManager.Translate("MODELS_FOUND", modelListFiltered.Count);

			bool dataEmpty = !modelListFiltered.Any();
			noModelsFoundError.SetActive(dataEmpty);
			enhancedScroller.gameObject.SetActive(!dataEmpty);

			return dataEmpty;
		}

		public void OnModelSearch(string filterStr)
		{
			// Whitespace-only input is treated as empty so that "   " and "" compare equal to the
			// stored filter.
			if(string.IsNullOrWhiteSpace(filterStr))
				filterStr = "";

			// Unchanged text returns early and avoids rebuilding and reloading the list.
			if(LazyCreateSingleton<StatusHolder>.instance.modelListFilter == filterStr)
				return;

			FilterModelNameList(filterStr);
		}

		public void FilterModelNameList(string filterStr)
		{
			if(string.IsNullOrWhiteSpace(filterStr))
				filterStr = "";

			// Kept in StatusHolder so the search survives leaving the page; RefreshModels writes
			// it back into the input field.
			LazyCreateSingleton<StatusHolder>.instance.modelListFilter = filterStr;

			modelListFiltered = 
				GetModelFilteredList(filterStr);

			// On an empty result RefreshView is skipped, so the hidden scroller keeps its old data
			// until a non-empty result.
			if(UpdateNumberAfterFilter())
				return;
			
			RefreshView();
		}

		public void DeleteModelFilterText()
		{
			LazyCreateSingleton<StatusHolder>.instance.modelListFilter = "";
			modelFilterInputField.text = "";

			FilterModelNameList(LazyCreateSingleton<StatusHolder>.instance.modelListFilter);
		}

		/// <summary>
		/// Builds a lazy query over StatusHolder.modelList and materializes it at the end. The name
		/// match is a case-insensitive substring test, so "oil" matches "Oil Pump". Maintenance
		/// mode keeps only models that have a checklist procedure with a non-empty datasheet form.
		/// </summary>
		private List<ModelData> GetModelFilteredList(string filterStr)
		{
			IEnumerable<ModelData> filterdList;
			if(string.IsNullOrWhiteSpace(filterStr))
			{
				filterdList = LazyCreateSingleton<StatusHolder>.instance.modelList;
			}
			else
			{
				filterdList = LazyCreateSingleton<StatusHolder>.instance.modelList.
					Where(m => m.displayName.ToLower().Contains(filterStr.ToLower())); 
			}
			
			if(LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Maintenance)
			{
				filterdList = filterdList.Where(m => m.procedureInfos.Any(p=> p.hasChecklist && p.datasheetForm != null 
					&& p.datasheetForm.form.Count != 0));
			}

			// Each condition is tested on its own, so different procedures of the same model can
			// satisfy the upgrade, type and status tests.
			if(LazyCreateSingleton<StatusHolder>.instance.hideModelsWithoutProcedures)
			{
				if(!LazyCreateSingleton<StatusHolder>.instance.showNewFormatProcedures)
					filterdList = filterdList.
						Where(m => m.procedureInfos.Any(p => p.requireUpgrade == false));
				
				filterdList = filterdList.
					Where(m => m.procedureInfos.Any(p => LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter.HasFlag(p.procedureType)));
				
				filterdList = filterdList.
					Where(m => m.HasProceduresWithStatus(LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter));
			}
			else
			{
				// Models without any procedures are kept here; a model with procedures needs at
				// least one of a type allowed by the type filter.
				filterdList = filterdList.
					Where(m => m.procedureInfos.Count == 0 || m.procedureInfos.Any(p => LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter.HasFlag(p.procedureType)));
			}

			// Offline, false sorts before true, so models available offline under the current
			// status filter come first, each group sorted by lower-cased name.
			if(LazyCreateSingleton<UserManager>.instance.offlineMode)
			{
				filterdList = filterdList
					.OrderBy(x => !x.IsAvailableOffline(LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter))
					.ThenBy(m => m.displayName.ToLowerInvariant());
			}
			else
			{
				filterdList = filterdList
					.OrderBy(m => m.displayName.ToLowerInvariant());
			}

			// The lambdas read StatusHolder only now, when ToList runs the deferred query.
			return filterdList.ToList();
		}

		void OnTypeFilterValueChange(int value)
		{
			ProcedureType currentFilter;
			
			switch(value)
			{
				case(int)FilterModelType.AllProducts:
					currentFilter = ProcedureType.PROC_3D | ProcedureType.PROC_AR | ProcedureType.PROC_2D;
					break;
				case(int)FilterModelType.Products3D:
					currentFilter = ProcedureType.PROC_3D;
					break;
				case(int)FilterModelType.Products2D:
					currentFilter = ProcedureType.PROC_2D;
					break;
				case(int)FilterModelType.ProductsAR:
					currentFilter = ProcedureType.PROC_AR;
					break;

				default:
					currentFilter = ProcedureType.PROC_3D | ProcedureType.PROC_AR | ProcedureType.PROC_2D;
					break;
			}

			// The list is rebuilt only when the selected type actually changes the stored filter.
			if(LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter != currentFilter)
			{
				LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter = currentFilter;
				RefreshModels();
			}
		}

		void RefreshModels()
		{
			modelFilterInputField.SetTextWithoutNotify(LazyCreateSingleton<StatusHolder>.instance.modelListFilter);
			FilterModelNameList(LazyCreateSingleton<StatusHolder>.instance.modelListFilter);
		}

		void RefreshToggles()
		{
			if(typeFilters != null)
			{
				// The switch matches the exact flag value, so any combination other than these
				// four leaves the toggle as it is.
				switch(LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter)
				{
					case ProcedureType.PROC_3D | ProcedureType.PROC_AR | ProcedureType.PROC_2D:
						typeFilters.SetSelectedOption(0);
						break;
					case ProcedureType.PROC_3D:
						typeFilters.SetSelectedOption(1);
						break;
					case ProcedureType.PROC_2D:
						typeFilters.SetSelectedOption(2);
						break;
					case ProcedureType.PROC_AR:
						typeFilters.SetSelectedOption(3);
						break;
				}
			}
		}

		void SetHeader()
		{
			if(headerText == null)
				return;

			string text = "";
			// A mode outside these cases leaves the key empty, and the empty string is translated.
			switch(LazyCreateSingleton<StatusHolder>.instance.menuMode)
			{
				case MenuMode.Maintenance:
					text = "MAINTENANCE";
					break;
				case MenuMode.Training:
					text = "TRAINING";
					break;
				case MenuMode.Editor:
					text = "EDITOR_2D";
					break;
				case MenuMode.Troubleshooting:
					text = "TROUBLESHOOTING";
					break;
			}
	
			headerText.text = TextManager.Translate(text);
		}

		// ENHANCED SCROLLER IMPLEMENTATION
		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			// Cells are recycled from the prefab's pool. dataIndex indexes modelListFiltered, so
			// that list must match the count given by GetNumberOfCells.
			ModelButtonScript mbs = scroller.GetCellView(modelButtonPrefab) as ModelButtonScript;
			ModelData model = modelListFiltered[dataIndex];
			mbs.Init(model);
			return mbs;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// Every cell has the prefab's height, taken from its RectTransform.
			return modelButtonPrefab.GetComponent<RectTransform>().sizeDelta.y;
		}

		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			return modelListFiltered.Count;
		}

		public void RefreshView()
		{
			enhancedScroller.ReloadData();

			// Brings the selected model into view after a reload. IndexOf returns -1 when the
			// filter has removed it, and the position is then left as ReloadData set it.
			int newIdx = modelListFiltered.IndexOf(LazyCreateSingleton<StatusHolder>.instance.selectedModel);
			if(newIdx != -1)
			{
				enhancedScroller.JumpToDataIndex(newIdx, useSpacing:true);
			}
		}

		/// <summary>
		/// Reloads without rebuilding the filtered list or jumping to the selection.
		/// </summary>
		public void ReloadData()
		{
			enhancedScroller.ReloadData();
		}
	}

	public class RemoteListRequest:FileInfoListDownloader
	{
		public RemoteListRequest(string url) : base(url)
		{
		}
		
		protected override void CompletedWithSuccess() {
			base.CompletedWithSuccess();
			
		}
	}
}
