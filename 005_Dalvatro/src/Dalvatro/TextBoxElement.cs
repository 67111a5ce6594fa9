/*
 * Free-text input element of a checklist page, identified by a result key and marked optional or
 * required.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvatro
{
    // <ChecklistElement xsi:type="TextBox">
    //   <key>instruction1:input0:Input Box</key>
    // </ChecklistElement>
    public class TextBoxElement : ChecklistElement
    {
        public string key;

        [System.ComponentModel.DefaultValue(false)]
        public bool optional;

        public TextBoxElement() {}

        public TextBoxElement(string key, bool optional)
        {
            this.key = key;
            this.optional = optional;
        }

        public override void DebugLogElement()
        {
            Debug.Log("Deserializing TextBoxElement with key " + key);
        }

        // Get all keys for this element and subelements
        public override List<string> GetIds()
        {
            // Returns the key even when it is null.
            return new List<string> { key };
        }

        public override List<string> GetRequiredIds()
        {
            // An optional box returns null rather than an empty list, so callers must handle null,
            // as they must for the base class.
            return optional ? null : new List<string> { key };
        }
    }
}
