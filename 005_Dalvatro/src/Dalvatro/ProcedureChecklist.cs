/*
 * Holds a checklist definition as XML-serialisable pages of elements, together with uid lookups
 * and counters that Init rebuilds after loading. Deserialize reads the XML with overrides that
 * register the derived element and cell types, then runs Init. Init migrates old formats first,
 * then indexes pages and elements and records the highest uids for the uid generators.
 * ProcedureChecklistResult is the JSON-serialisable record of one execution.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.Linq;
using Dorlenia;

namespace Dalvatro{
    public class ProcedureChecklist {
        

        public string version = CURRENT_VERSION;
        public List<ChecklistPage> pages = new List<ChecklistPage>();

        /* other objects */
        [XmlIgnore] 
        public string language;
        [XmlIgnore]
        public bool invalidVersion;

        [XmlIgnore]
        public Dictionary<int, ChecklistPage> pagesByUidDictionary = new Dictionary<int, ChecklistPage>();
        private Dictionary<int, ChecklistElement> elementsByUidDictionary = new Dictionary<int, ChecklistElement>();

        /// <summary>
        /// Highest uids seen so far; on an empty checklist they stay at -1, so the first generated
        /// uid is 0.
        /// </summary>
        int lastUsedPageUid = -1;
        int lastUsedElementUid = -1;
               
        static readonly string CURRENT_VERSION = "0.0.3" ; 

        /* page 0 has been added with checklist version 0.0.3 */
        [XmlIgnore]
        public bool hasHeaderPage{
            get{ return IsVersionAtLeast("0.0.3"); }
        }

        public void Init(){
            // Migration runs before indexing, so elements renumbered by UpgradeTo002 are indexed
            // under their new uids.
            AdjustVersion ();
            pagesByUidDictionary.Clear();
            elementsByUidDictionary.Clear();
            foreach( ChecklistPage page in pages ){
                // Only the first page with a given uid is indexed, but every page still counts
                // toward the highest uid and has its elements indexed.
                if (pagesByUidDictionary.ContainsKey (page.uid)) {
                    Debug.LogWarning (string.Format("duplicated page uid {0}", page.uid));
                } else {
                    pagesByUidDictionary[page.uid] = page;
                }

                lastUsedPageUid = Mathf.Max (lastUsedPageUid, page.uid);
                foreach (ChecklistElement item in page.elements) {
                    AddElementInDictionary (item);
                }
                // Max would throw on a page without elements, hence this check.
                if (page.elements.Any()) {
                    lastUsedElementUid = Mathf.Max (lastUsedElementUid, page.elements.Max (x => x.uid));
                }
            }
        }
            
        public int GetNextPageUid(){
            // Example: with page uids 0 and 2, this call returns 3 and the next returns 4.
            return ++lastUsedPageUid;
        }

        public int GetNextElementUid(){
            return ++lastUsedElementUid;
        }

        public ChecklistElement GetElementByUid(int uid){
            if (elementsByUidDictionary.ContainsKey (uid)) {
                return elementsByUidDictionary [uid];
            }
            return null;
        }

        void AddElementInDictionary(ChecklistElement element){
            if (elementsByUidDictionary.ContainsKey (element.uid)) {
                Debug.LogError (string.Format("duplicate uid {0} in checklist", element.uid));
                return;
            }
            elementsByUidDictionary [element.uid] = element;
        }

        public bool IsVersionAtLeast(string requestedVersion){
            // System.Version throws on a malformed or null string, so a bad stored version fails
            // here.
            Version v = new Version(version);
            Version rv = new Version(requestedVersion);
            return (v >= rv);
        }

        /// <summary>
        /// Anything newer than CURRENT_VERSION is flagged invalid, yet the version is still
        /// rewritten to the current one. Older formats keep the version they were upgraded to.
        /// </summary>
        void AdjustVersion(){
            Version v = new Version(version);
            Version currentVersion = new Version(CURRENT_VERSION);
            if (v > currentVersion) {
                invalidVersion = true;
                Debug.LogWarning("Unsupported ProcedureChecklist format "+version+", max allowed= "+CURRENT_VERSION);
            }
            // Example: a stored 0.0.1 is renumbered and becomes 0.0.2, so hasHeaderPage stays
            // false; a stored 0.0.2 is left as it is.
            if (v < currentVersion && v < new Version("0.0.2")) {
                UpgradeTo002();
                version = "0.0.2";
            }
            if (v > currentVersion) {
                version = CURRENT_VERSION;
            }
        }

        void UpgradeTo002(){
            // Numbers every element 0, 1, 2 and so on across all pages in order, so uids become
            // unique in the whole checklist.
            int lastIdx = -1;
            foreach (ChecklistPage page in pages) {
                foreach (ChecklistElement elem in page.elements) {
                    elem.SetUID (++lastIdx);
                }
            }
        }

        public string Serialize(bool indent = false){
            return XmlSerialize<ProcedureChecklist>.Serialize (this, indent, GetXmlOverrides());
        }


        public static ProcedureChecklist Deserialize(string xml){
            ProcedureChecklist c = XmlSerialize<ProcedureChecklist>.Deserialize (xml, GetXmlOverrides());
            // Init must run after deserialising, because the lookups, counters and version
            // migration are not stored in the XML.
            c.Init ();
            return c;
        }

        public static ProcedureChecklistResult DeserializeResult(string json){
            return JsonUtility.FromJson<ProcedureChecklistResult>(json);
        }



        static XmlAttributeOverrides xmlOverrides = null;
        static readonly object lockHandle = new object();

        static XmlAttributeOverrides GetXmlOverrides(){
            // Built once under the lock and then shared by every later Serialize and Deserialize
            // call.
            lock (lockHandle) {
                if (xmlOverrides != null) {
                    return xmlOverrides;
                }
                xmlOverrides = new XmlAttributeOverrides();
                Type[] elementTypes = ChecklistElement.GetDerivedTypes ();
                /* add XML derived types for the elements list in the checklist page */
                XmlAttributes attrsElms = new XmlAttributes();
                foreach( Type elementType in elementTypes ){
                    // Each derived type becomes an accepted element name, so the polymorphic
                    // elements list can be written and read back.
                    attrsElms.XmlElements.Add (new XmlElementAttribute( elementType));
                }
                xmlOverrides.Add(typeof (ChecklistPage), "elements", attrsElms);

                Type[] cellTypes = ChecklistTableCell.GetDerivedTypes ();
                /* add XML derived types for the cells list in table rows */
                XmlAttributes attrsCells = new XmlAttributes();
                foreach( Type cellType in cellTypes ){
                    attrsCells.XmlElements.Add (new XmlElementAttribute( cellType));
                }
                xmlOverrides.Add(typeof (TableRowElement), "cells", attrsCells); 
            }

            return xmlOverrides;
        }
    }


    /* class to represent the result of executing a procedure checklist, assigned to 
     * DatasheetData and transferred to server and output xml
     */
    [Serializable]
    public class ProcedureChecklistResult {


        /// <summary>
        /// Key-value pairs kept in a list, a form that JsonUtility can serialise, unlike a
        /// dictionary.
        /// </summary>
        public List<KeyValue> stepChecklistResults = new List<KeyValue>();
        public string supervisorSignature;
        public ExecutionStatus status;
        public string interruptionReason;

        [Serializable]
        public class KeyValue{
            public string value;
            public string key;
        }


        public bool HasData() {
            // An execution has data once any step result exists or its status has left
            // in_progress.
            return stepChecklistResults.Any () || status != ExecutionStatus.in_progress;
        }        
    }





}
