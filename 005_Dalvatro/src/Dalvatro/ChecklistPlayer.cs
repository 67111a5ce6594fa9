/*
 * Binds one procedure run to its checklist. It maps steps to checklist pages, records which pages
 * are confirmed, and keeps the key/value results. Init must run first, because every other method
 * reads the checklist, the engine or the page map it sets. SetChecklistResult sorts each page into
 * the confirmed or unconfirmed set. ConfirmPage moves a page across and asks the engine to finish
 * the procedure once no page remains unconfirmed.
 */
using FrameS;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class ChecklistPlayer : MonoBehaviour
    {
        public ProcedureChecklist checklist { get; private set; }
        public string checklistVersion { get; private set; }
        public string sessionGuid { get; private set; }
        /// <summary>
        /// Starts as an empty result, so lookups and additions work before any saved result is
        /// applied.
        /// </summary>
        public ProcedureChecklistResult checklistResult { get; private set; } = new ProcedureChecklistResult();


        public AbstractChecklistPanel checklistPanel;
        public AnimationEngine procedureEngine { get; private set; }

        /// <summary>
        /// Maps step uid to page. A step whose checklistUid names no page is left out and logged.
        /// </summary>
        private Dictionary<int, ChecklistPage> pagesByStepUidDictionary = new Dictionary<int, ChecklistPage>();
        protected HashSet<int> confirmedPagesUid = new HashSet<int>();
        /// <summary>
        /// After SetChecklistResult every page is in exactly one of the two sets. Completion
        /// depends only on this set being empty.
        /// </summary>
        protected HashSet<int> unconfirmedPagesUid = new HashSet<int>();

        public bool isOpen { get => !(checklistPanel == null) && checklistPanel.isOpen; }

        public static List<string> supervisors = new List<string>();

        /// <summary>
        /// The checklist is assigned before SetChecklistResult because that method iterates
        /// checklist.pages.
        /// </summary>
        public void Init(AnimationEngine procedureEngine, ProcedureChecklist checklist, string version, ProcedureChecklistResult checklistResult = null)
        {
            this.checklist = checklist;
            this.checklistVersion = version;
            this.sessionGuid = procedureEngine.sessionGuid;
            this.procedureEngine = procedureEngine;

            pagesByStepUidDictionary.Clear();

            SetChecklistResult(checklistResult);
            foreach (var step in procedureEngine.anim.steps)
            {
                if (!step.hasChecklist)
                    continue;

                if (checklist.pagesByUidDictionary.ContainsKey(step.checklistUid))
                    pagesByStepUidDictionary[step.uid] = checklist.pagesByUidDictionary[step.checklistUid];
                else
                    Debug.LogWarning($"checklist page {step.checklistUid} not found, procedure {procedureEngine.anim.name}, step {step.name} ({step.uid})");
            }
        }

        /// <summary>
        /// A null argument keeps the current result but marks every page unconfirmed. Otherwise a
        /// page is confirmed when every required id of every element has a non-empty value. For
        /// example, required ids "a" and "b" with "b" empty leave the page unconfirmed. A page with
        /// no required ids counts as confirmed.
        /// </summary>
        public void SetChecklistResult(ProcedureChecklistResult checklistResult)
        {
            confirmedPagesUid.Clear();
            unconfirmedPagesUid.Clear();
            if (checklistResult != null)
            {
                this.checklistResult = checklistResult;
            }

            foreach (var page in checklist.pages)
            {
                bool isCompleted = true;
                if (checklistResult == null)
                {
                    isCompleted = false;
                }
                else
                {
                    foreach (var element in page.elements)
                    {
                        List<string> keyList = element.GetRequiredIds();
                        if (keyList != null)
                        {
                            foreach (var id in keyList)
                            {
                                var checklistResultEntry = this.checklistResult.stepChecklistResults.FirstOrDefault(x => x.key == id);
                                if (checklistResultEntry == null || String.IsNullOrEmpty(checklistResultEntry.value))
                                {
                                    isCompleted = false;
                                    // This exits only the loop over ids. Later elements are still
                                    // scanned, but isCompleted stays false.
                                    break;
                                }
                            }
                        }
                    }
                }
                if (isCompleted)
                    confirmedPagesUid.Add(page.uid);
                else
                    unconfirmedPagesUid.Add(page.uid);
            }
        }
        /// <summary>
        /// Does nothing without a header page. Otherwise every required key on the first page is
        /// set to the translated placeholder, overwriting earlier values, and the page is
        /// confirmed, which can complete the procedure.
        /// </summary>
        public void PopulateFakeHeaderPage(string placeholderValue)
        {
            if (checklist.hasHeaderPage)
            {
                var headerPage = checklist.pages[0];
                foreach (var element in headerPage.elements)
                {
                    List<string> keyList = element.GetRequiredIds();

                    if (keyList != null)
                    {
                        foreach (var key in keyList)
                        {
                            this.AddToChecklistResults(
                                new ProcedureChecklistResult.KeyValue() { key = key, value = TextManager.Translate(placeholderValue) });                            
                        }
                    }
                }
                ConfirmPage(headerPage);
            }
        }

        public void ConfirmPage(ChecklistPage page)
        {
            confirmedPagesUid.Add(page.uid);
            unconfirmedPagesUid.Remove(page.uid);
            if (AreAllPagesConfirmed())
            {
                procedureEngine.ManageProcedureCompletion();
            }
        }

        public bool IsPageConfirmed(ChecklistPage page)
        {
            return confirmedPagesUid.Contains(page.uid);
        }

        public bool AreAllPagesConfirmed()
        {
            return !unconfirmedPagesUid.Any();
        }

        /// <summary>
        /// The confirmed check uses the step's checklistUid, which is a page uid, while the map is
        /// keyed by the step's own uid.
        /// </summary>
        public bool StepNeedsChecklist(DorleniaStep step)
        {
            if (confirmedPagesUid.Contains(step.checklistUid))
                return false;

            if (!pagesByStepUidDictionary.ContainsKey(step.uid))
                return false;

            return true;
        }

        public void OpenPage(int pageUid = -1)
        {
            checklistPanel.Open(pageUid);
        }
        
        /// <summary>
        /// The index is one-based: 1 opens pages[0]. Any out-of-range index, including 0, opens
        /// with -1.
        /// </summary>
        public void OpenPageByHtmlPageIndex(int pageIndex)
        {
            pageIndex--;
            if (pageIndex < 0 || pageIndex >= checklist.pages.Count)
            {
                checklistPanel.Open(-1);
                return;
            }
            int pageUid = checklist.pages[pageIndex].uid;
            checklistPanel.Open(pageUid);
        }

        /// <summary>
        /// A missing key returns "", the same as a stored empty value.
        /// </summary>
        public string GetFromChecklistResults(string key)
        {
            var checklistResultEntry = this.checklistResult.stepChecklistResults.FirstOrDefault(x => x.key == key);
            if (checklistResultEntry != null)
                return checklistResultEntry.value;
            else
                return "";
        }

        /// <summary>
        /// Updates the first entry with the same key, or appends the item itself if none exists.
        /// </summary>
        public void AddToChecklistResults(ProcedureChecklistResult.KeyValue item)
        {
            var checklistResultEntry = this.checklistResult.stepChecklistResults.FirstOrDefault(x => x.key == item.key);
            if (checklistResultEntry != null)
                checklistResultEntry.value = item.value;
            else
                this.checklistResult.stepChecklistResults.Add(item);
        }
    }
}
