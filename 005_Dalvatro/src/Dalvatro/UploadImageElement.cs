using System.Xml.Serialization;
using System.ComponentModel;
using UnityEngine;
using System.Collections.Generic;

namespace Dalvatro
{
    // <ChecklistElement xsi:type="UploadImage">
    //   <key>instruction1:input0:Image</key>
    // </ChecklistElement>
    public class UploadImageElement : ChecklistElement
    {
        public string key;

        [System.ComponentModel.DefaultValue(false)]
        public bool optional;

        /// <summary>
        /// Both AI fields fall back to their defaults when absent from the serialized data.
        /// </summary>
        [DefaultValue(false)]
        public bool aiValidation;

        // Name of the LLM assistant to be used for the validation of the image
        [DefaultValue(null)]
        public string aiAssistant;

        public UploadImageElement() { }

        public UploadImageElement(string key, bool optional)
        {
            this.key = key;
            this.optional = optional;
        }

        public override void DebugLogElement()
        {
            Debug.Log("Deserializing UploadImageElement with key " + key);
        }

        // Get all keys for this element and subelements
        public override List<string> GetIds()
        {
            return new List<string> { key };
        }

        public override List<string> GetRequiredIds()
        {
            // Returns null rather than an empty list when optional; callers must handle null.
            return optional ? null : new List<string> { key };
        }
    }
}
