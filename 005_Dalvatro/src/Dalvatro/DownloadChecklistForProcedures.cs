/*
 * Queues one template download for each procedure that has a checklist, across all given models,
 * and runs them in parallel up to the configured HTTP limit. A failing child does not fail the
 * whole run. Instead, each failure adds a translated message naming the procedure and the model to
 * the caller's list.
 */
using System.Collections.Generic;
using Dorlenia;
using UnityEngine;
using FrameS;

namespace Dalvatro{

	/* Perform an update of the datasheets on all the procedures of a list of models.
	 */
	public class DownloadChecklistForProcedures : ParallelCoroutine {
		readonly IEnumerable<ModelData> modelDataList;
		readonly List<string> errorsList;
		readonly bool removeDrafts;

		//used for synchronization when filling an eventual error list
		readonly object lockHandle = new object();

		public DownloadChecklistForProcedures(
			IEnumerable<ModelData> modelDataProvider, List<string> ignoredErrorsList, bool removeDrafts) 
			: base(GenericSettings<Configuration>.instance.maxParallelHTTP) { 

			this.modelDataList = modelDataProvider;
			this.errorsList = ignoredErrorsList;
			this.removeDrafts = removeDrafts;
		}
			
		protected override void DelayedInit(){

			ignoreChildFailure = true;

			foreach (ModelData modelData in modelDataList) {
				if (verbose) {
					Debug.Log("checklist: populating model "+modelData.displayName);
				}
				foreach (ProcedureInfo procedureInfo in modelData.procedureInfos) {
					if (procedureInfo.hasChecklist) {
						if (verbose) {
							Debug.Log ("checklist: populating proc " + procedureInfo.PrettyPrintString ());
						}

						BaseCoroutine c = new ChecklistTemplateDownloader (procedureInfo);
						c.canIgnoreFailureAsChild = true;
						c.failureEvent += (errorCode, errorMsg) => {
							if( errorsList != null ){
								// The lock serialises additions to the shared list, because
								// failure callbacks from parallel children may overlap; with a
								// null list, failures are simply ignored.
								lock(lockHandle){
									errorsList.Add(TextManager.Translate("CHECKLIST_UNAVAILABLE", procedureInfo.PrettyPrintString(), modelData.displayName));
								}
							}
						};
						AddChildCoroutine (c);
					}
				}
			}
		}
	}
}
