/*
 * Shows a checklist one page at a time as a scrolling list of cells built from the page's
 * elements, and handles moving between pages and confirming them. Init only stores the player,
 * procedure, datasheet and session guid. Open then starts the InitPage coroutine, which reads
 * those values, so Init must come first. InitPage instantiates prefabs, prefills input cells from
 * the player's stored results and registers the cells to check. Each registered cell's data-change
 * event reruns CheckValidity, which sets the confirm button. Previous and Next clear the panel and
 * reopen it on the neighbouring page's uid, and OnConfirm confirms the page and updates the
 * datasheet status according to the user's role.
 */
using FrameS;
using FrameS.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace Dalvatro
{
	public class AbstractChecklistPanel : MonoBehaviour
	{
		[Header("Top Area")]
		[SerializeField] private TMP_Text popupTitle = null;
		[SerializeField] private AbstractDorleniaButton previousButton = null;
		[SerializeField] private AbstractDorleniaButton nextButton = null;
		[SerializeField] private TMP_Text stepTitle = null;

		[Header("Bottom Area")]
		[SerializeField] private ScrollRect scrollRect = null;
		[SerializeField] private Transform scrollContent = null;
		[SerializeField] private TMP_Text errorText = null;
		[SerializeField] private TMP_Text pageIndex = null;
		[SerializeField] private TMP_Text pageMax = null;
		[SerializeField] private AbstractDorleniaButton confirmButton = null;

		[Header("Prefabs")]
		[SerializeField] private ChecklistPlayTable tablePrefab = null;
		[SerializeField] private GameObject rowPrefab = null;
		[SerializeField] private ChecklistPlayInputPDF cellInputPDFPrefab;
		[SerializeField] private ChecklistPlayCellDropdown cellDropdownPrefab = null;
		[SerializeField] private ChecklistPlayCellImage cellImagePrefab = null;
		[SerializeField] private ChecklistPlayCellInputField cellInputFieldPrefab = null;
		[SerializeField] private ChecklistPlayCellInputPhoto cellInputPhotoPrefab;
		[SerializeField] private ChecklistPlayCellText cellLabelPrefab = null;
		[SerializeField] private ChecklistPlayCellText cellTitlePrefab = null;
		[SerializeField] private ChecklistPlayCellTextBox cellTextBoxPrefab = null;

		private ChecklistPage page;
		protected ProcedureInfo procedureInfo;
		protected DatasheetData datasheet;
		private string sessionGuid;
		protected ChecklistPlayer checklistPlayer;
		protected bool pageIsValid = true;
		/// <summary>
		/// Filled by AddCellsToValidate while a page is built; each entry has CheckValidity as a
		/// listener until ClearCellsToValidate empties the list.
		/// </summary>
		private List<ChecklistPlayCell> cellsToValidate = new List<ChecklistPlayCell>();
		/// <summary>
		/// Handle to the running InitPage, so a second Open can stop a page that is still being
		/// built before starting another.
		/// </summary>
		private Coroutine initPageCoroutine;

		/// <summary>
		/// Builds nothing; InitPage and OnConfirm read these fields later, so this must run before
		/// Open.
		/// </summary>
		public virtual void Init(ChecklistPlayer checklistPlayer, ProcedureInfo procedureInfo, string guid, DatasheetData datasheet = null, bool training = false)
		{
			this.checklistPlayer = checklistPlayer;
			this.procedureInfo = procedureInfo;
			this.datasheet = datasheet;
			isTraining = training;
			// NOTE: this is the guid to be used when identifying this session
			sessionGuid = guid;
		}

		public bool isTraining
		{
			get; private set;
		}

		public bool isOpen => gameObject.activeInHierarchy;

		/// <summary>
		/// A pageUid of -1 opens the first page; any other value is looked up in
		/// pagesByUidDictionary inside InitPage.
		/// </summary>
		public virtual void Open(int pageUid = -1)
		{
			gameObject.SetActive(true);

			// Stopping the old coroutine does not remove cells it already created, which is why
			// OnPrevious and OnNext call ClearPanel before Open.
			if (initPageCoroutine != null)
			{
				StopCoroutine(initPageCoroutine);
				initPageCoroutine = null;
			}
			initPageCoroutine = StartCoroutine(InitPage(pageUid));
		}

		/// <summary>
		/// Deactivating the object also stops any coroutine running on it, then ClearPanel destroys
		/// the cells and drops their listeners.
		/// </summary>
		public virtual void Close()
		{
			this.gameObject.SetActive(false);
			ClearPanel();
		}

		private IEnumerator InitPage(int pageUid)
		{
			// NOTE: PAGE UID ---------------------------------
			if (pageUid == -1) // init to the first page
			{
				this.page = checklistPlayer.checklist.pages[0];
			}
			else // init to the specified page...
			{
				this.page = checklistPlayer.checklist.pagesByUidDictionary[pageUid]; //the pageUid has been specified (e.g. when clicking previous or next)
			}
			// The real list position, used for the page counter and the next-page check; it is -1
			// only when the page is not in the list.
			int pageIdx = checklistPlayer.checklist.pages.IndexOf(page);
			if (pageIndex)
			{
				// FOR THE PageIndex we don't use the pageUid, but the real index in the list of the checklist...
				if (pageUid == -1)
				{
					pageIndex.text = "1";
				}
				else
				{
					// For example, the third page in the list has pageIdx 2 and shows "3".
					pageIndex.text = pageIdx == -1 ? "1" : (pageIdx + 1).ToString() ;
				}
			}
			if (pageMax)
			{
				//the pageMax remains as is ;-)
				pageMax.text = checklistPlayer.checklist.pages.Count.ToString();
			}
			// NOTE: END PAGE UID ---------------------------------

			// check if page is confirmed (worked on/work completed)
			bool pageConfirmed = checklistPlayer.IsPageConfirmed(page);

			// enables or disables checklist buttons
			previousButton.SetInteractable(checklistPlayer.checklist.pages.IndexOf(page) > 0);
			// next page is interactable if current page has been confirmed and next page too OR next page is the current step one
			// BUT the last pages of the checklist are not interactable
			bool nextPageIsOk = (pageIdx + 1) < checklistPlayer.checklist.pages.Count && (checklistPlayer.IsPageConfirmed(checklistPlayer.checklist.pages[pageIdx + 1]) || checklistPlayer.procedureEngine.curStep.checklistUid == checklistPlayer.checklist.pages[pageIdx + 1].uid);
			// Needs a following page, and then any one of these: a supervisor, training mode, or
			// this page confirmed with the next page confirmed or being the current step's
			// checklist page. For example, an operator on an unconfirmed page gets no Next button.
			nextButton.SetInteractable(checklistPlayer.checklist.pages.IndexOf(page) < checklistPlayer.checklist.pages.Count - 1 && (UserManager.instance.loggedUser.supervisorRole || isTraining || (pageConfirmed && nextPageIsOk)));
			//confirm button by default is NOT interactable...
			confirmButton.SetInteractable(false);


			// check if page is header. From there, headers can only be asigned by supervisor - unless pageConfirmed is false
			bool isHeaderPage = checklistPlayer.checklist.hasHeaderPage && pageIdx == 0;
			// On the header page (hasHeaderPage and index 0) cells are read-only even for
			// supervisors; elsewhere a confirmed page is read-only unless the user is a
			// supervisor.
			bool interactableElement = (UserManager.instance.loggedUser.supervisorRole || !pageConfirmed) && !isHeaderPage;

			// fill page
			ChecklistPlayTable currentTable = null;
			// Elements are laid out in list order; consecutive TableElements share one table, each
			// adding one row.
			foreach (ChecklistElement element in page.elements)
			{
				if (element is ImageElement imageElement)
				{
					var image = Instantiate(cellImagePrefab, scrollContent);
					// The image cell is created even when there is no file name or the texture
					// fails to load; in that case Init is never called on it.
					if (!string.IsNullOrEmpty(imageElement.fileName))
					{
						var texture = ChecklistManager.LoadTemplateImage(imageElement, procedureInfo, checklistPlayer.checklistVersion, checklistPlayer.checklist.language);
						if (texture != null)
						{
							Sprite sprite = TexturesUtility.CreateSpriteFromTexture(texture);
							sprite.name = imageElement.fileName;
							image.Init(sprite, texture);
						}
					}
				}
				else if (element is TextElement textElement)
				{
					Instantiate(cellTitlePrefab, scrollContent).Init(textElement.content);
				}
				else if (element is UploadFileElement uploadFileElement)
				{
					var inputPDF = Instantiate(cellInputPDFPrefab, scrollContent);
					// The stored result is a file name relative to the session's assets folder;
					// SetPDF is only called when one exists.
					string value = checklistPlayer.GetFromChecklistResults(uploadFileElement.key);
					string filesBaseFolder = ChecklistManager.GetLocalHtmlAssetsFolderPath(procedureInfo, checklistPlayer.checklistVersion, sessionGuid);
					inputPDF.Init(uploadFileElement.key, filesBaseFolder, interactableElement, checklistPlayer);
					if (!string.IsNullOrEmpty(value))
					{
						inputPDF.SetPDF(value, interactableElement);
					}
					// An element that is not optional becomes a required cell.
					inputPDF.SetConstraints(!uploadFileElement.optional);
					AddCellsToValidate(inputPDF);
				}
				else if (element is UploadImageElement uploadImageElement)
				{
					var inputPhoto = Instantiate(cellInputPhotoPrefab, scrollContent);
					string value = checklistPlayer.GetFromChecklistResults(uploadImageElement.key);
					string filesBaseFolder = ChecklistManager.GetLocalHtmlAssetsFolderPath(procedureInfo, checklistPlayer.checklistVersion, sessionGuid);
					inputPhoto.Init(uploadImageElement.key, uploadImageElement.aiValidation, uploadImageElement.aiAssistant, filesBaseFolder, checklistPlayer);
					if (!string.IsNullOrEmpty(value))
					{
						// A stored name is resolved inside the same assets folder; if loading
						// fails, the photo cell stays empty.
						string filepath = Path.Combine(filesBaseFolder, value);
						var texture = ChecklistManager.LoadImageFromPath(filepath);
						if (texture != null)
						{
							inputPhoto.SetImage(texture, interactableElement);
						}
					}
					inputPhoto.SetConstraints(!uploadImageElement.optional);
					AddCellsToValidate(inputPhoto);
				}
				else if (element is TextBoxElement textBoxElement)
				{
					var inputFieldText = Instantiate(cellTextBoxPrefab, scrollContent);
					// Waits one frame between instantiating the text box and initialising it, so
					// building a page can span several frames.
					yield return null;
					string value = checklistPlayer.GetFromChecklistResults(textBoxElement.key);
					inputFieldText.Init(textBoxElement.key, value, interactableElement, checklistPlayer);
					inputFieldText.SetConstraints(!textBoxElement.optional);
					AddCellsToValidate(inputFieldText);
					AddVrKeyboardSupport(inputFieldText.gameObject);
				}
				else if (element is TableElement tableElement)
				{
					// Reused across consecutive table elements; the check after the branches
					// resets it to null when any other element appears.
					if (currentTable == null)
					{
						currentTable = Instantiate(tablePrefab, scrollContent);
					}
					// Gives the table the outer scroll view, so vertical drags on the table can be
					// passed on to it.
					currentTable.checklistScrollRect = this.scrollRect;
					var row = Instantiate(rowPrefab, currentTable.Content);

					// add labels
					if (tableElement.labels != null)
					{
						foreach (string label in tableElement.labels)
						{
							Instantiate(cellLabelPrefab, row.transform).Init(label);
						}
					}

					// add inputs
					var inputFields = new List<DorleniaInputField>();
					// The row's inputs are collected in inputFields so an operator cell, if
					// present, can autofill from them.
					if (tableElement.inputs != null)
					{

						foreach (ChecklistTableInput input in tableElement.inputs)
						{
							var inputField = Instantiate(cellInputFieldPrefab, row.transform);
							string value = checklistPlayer.GetFromChecklistResults(input.key);
							inputField.Init(input.key, value, interactableElement, checklistPlayer);
							// Only an exact "Numeric" gets decimal content; any other type is
							// standard text. Min, max and required are passed on in both cases.
							if (input.inputType == "Numeric")
							{
								inputField.SetConstraints(TMP_InputField.ContentType.DecimalNumber, input.min, input.max, !input.optional);
							}
							else
							{
								inputField.SetConstraints(TMP_InputField.ContentType.Standard, input.min, input.max, !input.optional);
							}
							inputFields.Add(inputField.InputField);
							AddCellsToValidate(inputField);
							AddVrKeyboardSupport(inputField.gameObject);
						}
					}

					// add operator input
					if (tableElement.hasOperator != null && tableElement.hasOperator.enabled)
					{
						// The operator cell is never interactable and is not added to the
						// validation list; it is filled from this row's inputs through autofill.
						var operatorInputField = Instantiate(cellInputFieldPrefab, row.transform);
						string value = checklistPlayer.GetFromChecklistResults(tableElement.hasOperator.key);
						string realValue = !string.IsNullOrEmpty(value) ? value : "" ;
						operatorInputField.Init(tableElement.hasOperator.key, realValue, false, checklistPlayer);
						foreach (DorleniaInputField autofillInputField in inputFields)
						{
							operatorInputField.EnableAutofill(autofillInputField);
						}
						// Cleared so these fields are not reused after being linked to the
						// operator cell.
						inputFields.Clear();
						operatorInputField.SetConstraints(TMP_InputField.ContentType.Standard, null, null, false);
					}

					// add supervisor dropdown
					if (tableElement.hasSupervisor != null && tableElement.hasSupervisor.enabled)
					{
						var dropdown = Instantiate(cellDropdownPrefab, row.transform);
						string value = checklistPlayer.GetFromChecklistResults(tableElement.hasSupervisor.key);
						dropdown.Init(tableElement.hasSupervisor.key, ChecklistPlayer.supervisors, value, interactableElement, checklistPlayer);
						// The dropdown is only required when there is at least one supervisor to
						// choose.
						dropdown.SetConstraints(ChecklistPlayer.supervisors.Count > 0);
						AddCellsToValidate(dropdown);
					}

					// Rebuilds the row immediately so its size is up to date before the table
					// height is recomputed.
					LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform) row.transform);
				}

				// Any non-table element ends the current table, so the next table element starts a
				// new one.
				if ( ! (element is TableElement) )
				{
					currentTable = null;
				}
				else
				{
					// Recomputes the table height after each row added, via ApplyProperHeight run
					// as a coroutine.
					new DelegateCoroutine(currentTable.ApplyProperHeight).Run();
				}

			}

			// On a read-only page validity is never checked, so the confirm button stays disabled
			// from earlier in this method.
			if (interactableElement)
			{
				CheckValidity();
			}
			ScrollToTop();
		}

		/// <summary>
		/// This is just a template in order to be able to be redefined in other sub-classes
		/// </summary>
		/// <param name="obj"></param>
		protected virtual void AddVrKeyboardSupport(GameObject obj)
		{
			return; // DO NOTHING
		}

		/// <summary>
		/// Filled and valid are tracked separately: confirm follows filled, while pageIsValid is
		/// kept for OnConfirm. Rules in order: training always enables confirm; otherwise confirm
		/// needs every cell filled; a supervisor on a to_sign datasheet can confirm only the last
		/// page, and in any other case a supervisor can always confirm.
		/// </summary>
		private void CheckValidity()
		{
			pageIsValid = true;
			bool cellPopulated = true;
			foreach (ChecklistPlayCell cell in cellsToValidate)
			{
				if (!cell.IsFilled())
				{
					cellPopulated = false;
				}
				if (!cell.IsValid())
				{
					pageIsValid = false;
				}
			}

			if (isTraining)
			{
				confirmButton.SetInteractable(true);
				return;
			}

			confirmButton.SetInteractable(cellPopulated);
			if (UserManager.instance.loggedUser.supervisorRole)
			{
				if (datasheet != null && datasheet.status == ExecutionStatus.to_sign)
				{
					// the supervisor can finish the checklist only if it's in the last page
					confirmButton.SetInteractable(page == checklistPlayer.checklist.pages.Last());
					return;
				}
				else
				{
					// a supervisor instead can accept (and over-write) a value even if it didn't fill a required value
					confirmButton.SetInteractable(true);
				}
			}

		}

		/// <summary>
		/// Each registered cell reruns CheckValidity whenever its data changes.
		/// </summary>
		private void AddCellsToValidate(ChecklistPlayCell cell)
		{
			cellsToValidate.Add(cell);
			cell.OnDataChange.AddListener(CheckValidity);
		}

		/// <summary>
		/// RemoveAllListeners drops every runtime listener on each cell's event, not only
		/// CheckValidity.
		/// </summary>
		private void ClearCellsToValidate()
		{
			foreach (ChecklistPlayCell cell in cellsToValidate)
			{
				cell.OnDataChange.RemoveAllListeners();
			}
			cellsToValidate.Clear();
		}

		private void ClearPanel()
		{
			foreach (Transform child in scrollContent.transform)
			{
				Destroy(child.gameObject);
			}
			page = null;
			ClearCellsToValidate();
		}

		// EVENTS
		public virtual void OnClose()
		{
			Close();
		}

		/// <summary>
		/// Confirms the page with the player first. With a datasheet, a supervisor moves to_sign to
		/// completed with their signature, or to_validate to in_progress. A non-supervisor on an
		/// invalid page sets to_validate and records the page as 1-based, e.g. the third page gives
		/// pageIdx 3. Without a datasheet only the page confirmation happens.
		/// </summary>
		public virtual void OnConfirm()
		{
			checklistPlayer.ConfirmPage(page);

			if (datasheet != null)
			{
				if (UserManager.instance.loggedUser.supervisorRole)
				{
					// in this case we need to add this to the DATASHEET...and the 
					if (datasheet.status == ExecutionStatus.to_sign)
					{
						checklistPlayer.checklistResult.supervisorSignature = UserManager.instance.loggedUser.username;
						checklistPlayer.checklistResult.status = ExecutionStatus.completed;
						datasheet.status = ExecutionStatus.completed;
					}
					else if (datasheet.status == ExecutionStatus.to_validate)
					{
						checklistPlayer.checklistResult.status = ExecutionStatus.in_progress;
						datasheet.status = ExecutionStatus.in_progress;
					}
				}
				else if ( ! pageIsValid)
				{
					datasheet.status = ExecutionStatus.to_validate;
					int idxMissingPage = checklistPlayer.checklist.pages.IndexOf(page);
					datasheet.pageIdx = idxMissingPage + 1; // start from 1
				}
			}
		}

		/// <summary>
		/// Does nothing on the first page; otherwise reopens on the previous page's uid.
		/// </summary>
		public void OnPrevious()
		{
			int pageIdx = checklistPlayer.checklist.pages.IndexOf(page);
			if (pageIdx <= 0)
			{
				return;
			}
			ClearPanel();
			Open(checklistPlayer.checklist.pages[pageIdx - 1].uid);
		}

		/// <summary>
		/// Does nothing on the last page; it does not check whether the Next button is
		/// interactable.
		/// </summary>
		public void OnNext()
		{
			int pageIdx = checklistPlayer.checklist.pages.IndexOf(page);
			if (pageIdx >= checklistPlayer.checklist.pages.Count - 1)
			{
				return;
			}
			ClearPanel();
			Open(checklistPlayer.checklist.pages[pageIdx + 1].uid);
		}

		private void ScrollToTop()
		{
			// Forces a layout pass so the newly built cells are measured before the scroll is set;
			// a normalized position of 1 is the top.
			Canvas.ForceUpdateCanvases();
			scrollRect.verticalNormalizedPosition = 1;
		}
	}
}
