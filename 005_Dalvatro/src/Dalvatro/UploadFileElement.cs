/*
 * Checklist element that asks for a file upload, identified by the result key under which the
 * uploaded file's name is recorded.
 */
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;

namespace Dalvatro
{
    // <ChecklistElement xsi:type="UploadFile">
    //   <key>instruction1:input0:UploadFile Box:pdf</key>
    // </ChecklistElement>
    public class UploadFileElement : ChecklistElement
    {
        /// <summary>
        /// Result key; the HTML report looks up the stored file name under it.
        /// </summary>
        public string key;

        [System.ComponentModel.DefaultValue(false)]
        public bool optional;

        public UploadFileElement() { }

        public UploadFileElement(string key, bool optional)
        {
            this.key = key;
            this.optional = optional;
        }

        public override void DebugLogElement()
        {
            Debug.Log("Deserializing UploadFileElement with key " + key);
        }

        // Get all keys for this element and subelements
        public override List<string> GetIds()
        {
            // Always one entry, even when key is null.
            return new List<string> { key };
        }

        public override List<string> GetRequiredIds()
        {
            // Null, not an empty list, when the upload is optional.
            return optional ? null : new List<string> { key };
        }
    }
}
