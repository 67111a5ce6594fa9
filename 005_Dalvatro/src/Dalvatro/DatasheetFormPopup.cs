/*
 * Builds one DatasheetFormItem per entry of the selected procedure's form, sets up the language
 * dropdown and Tab navigation, and keeps the confirm button disabled until every field has text.
 * GetDataForDB then collects the chosen language and one key/value pair per item. Init must run
 * before GetDataForDB, because it rebuilds the item list that GetDataForDB reads.
 */
using System.Collections.Generic;
using System.Linq;
using FrameS;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class DatasheetFormPopup : MinimalPopupInstance
    {
        [Header("Datasheet")]
        [SerializeField] 
        DatasheetFormItem datasheetFormItemPrefab;
        [SerializeField] 
        Transform itemsContent;
        [SerializeField] 
        AbstractButton confirmButton;
        [SerializeField] 
        Transform dontDestroyArea;
        [SerializeField]
        InitializerDropdownAllLanguages languageDropdown;
        /// <summary>
        /// Holds the same list as procInfo.languages, so dropdown indices match that list's
        /// indices.
        /// </summary>
        List<string> langCodeList;
        List<DatasheetFormItem> items = new List<DatasheetFormItem>();
        /// <summary>
        /// GameObjects of the rows whose text is currently non-empty; the confirm button compares
        /// its size with the number of items.
        /// </summary>
        HashSet<GameObject> itemsWithText = new HashSet<GameObject>();
        
        [Header("Tab")]
        [SerializeField] TabBehaviorHandler tabBehaviorHandler;

        

        public void Init()
        {
            // Removes the rows from any earlier Init so the form is rebuilt from scratch each time
            // it opens.
            ClearAll();

            ProcedureInfo procInfo = StatusHolder.instance.selectedProcedure;

            if (procInfo != null)
            {
                ProcedureInfo.DatasheetForm datasheetForm = procInfo.datasheetForm;

                if (datasheetForm != null)
                {
                    langCodeList = procInfo.languages;
                    languageDropdown.SetOptions(langCodeList);
                    languageDropdown.Init();
                    // Preselects the UI language when the procedure offers it.
                    SetPreferredLanguage(ref languageDropdown, procInfo);


                    foreach (ProcedureInfo.DatasheetFormEntry entry in datasheetForm.form)
                    {
                        DatasheetFormItem item = Instantiate(datasheetFormItemPrefab, itemsContent);
                        item.Init(entry, InputCallback);
                        items.Add(item);
                    }
                    // Tab moves through the fields in the order of the form entries.
                    tabBehaviorHandler?.Init(items.Select(i => i.inputField).ToList());
                }
            }
        }

        public DatasheetMetadataForDB GetDataForDB()
        {
            DatasheetMetadataForDB datasheet = new DatasheetMetadataForDB();
            // Every item adds one parameter in form order, keyed by the entry's valueKey, even
            // when its text is empty.
            datasheet.language = languageDropdown.GetValue();
            foreach (DatasheetFormItem item in items)
            {
                ProcedureChecklistResult.KeyValue param = new ProcedureChecklistResult.KeyValue
                {
                    key = item.Entry.valueKey,
                    value = item.Value
                };
                datasheet.parameter.Add(param);
            }
            return datasheet;
        }

        private void ClearAll()
        {
            items.Clear();
            itemsWithText.Clear();
            // Every child except dontDestroyArea is destroyed; Unity destroys them at the end of
            // the frame.
            foreach (Transform child in itemsContent.transform)
            {
                if (child != dontDestroyArea)
                {
                    Destroy(child.gameObject);
                }
            }
            if(confirmButton)
            {
                // Confirm starts disabled and is enabled only by InputCallback.
                confirmButton.SetInteractable(false);
            }
        }

        private void InputCallback(string input, GameObject field)
        {
            if (string.IsNullOrEmpty(input))
            {
                itemsWithText.Remove(field);
            }
            else
            {
                itemsWithText.Add(field);
            }
            if(confirmButton)
            {
                // Example: three rows with two of them filled give 2 ≠ 3, so the button stays
                // disabled until the third row gets text.
                confirmButton.SetInteractable(itemsWithText.Count == items.Count);
            }
        }
        
        void SetPreferredLanguage(ref InitializerDropdownAllLanguages dropdown, ProcedureInfo procInfo)
        {
            string currentLangCode = PanelLanguage.GetCurrentSetLanguage();

            // IndexOf returns -1 when the procedure does not offer the current language; the
            // dropdown then keeps its own initial selection.
            int index = procInfo.languages.IndexOf(currentLangCode);
            if (index != -1)
            {
                dropdown.SetValue(index);
            }
        }
    }
}
