/*
 * Declares inspector marker attributes derived from Unity's PropertyAttribute. All but
 * ConditionalHideAttribute carry no data. ConditionalHideAttribute stores which source field
 * drives a field's visibility and how that field's value is tested.
 */
using UnityEngine;
using System;

namespace Dorlenia
{
    [Obsolete("Not implemented yet")]
    public class FolderAttribute : PropertyAttribute
    { }
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class LayerAttribute : PropertyAttribute
    { }
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class SceneAttribute : PropertyAttribute
    { }
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ScriptableObjectAttribute : PropertyAttribute
    { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DisableInInspectorAttribute : PropertyAttribute
    { }
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TextureSizeAttribute : PropertyAttribute
    { }
    /// <summary>
    /// Hides (or only disables) a field in the inspector by the value of another field: a bool,
    /// or a number compared with compareValue; hideIfTrueFalse inverts the test.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ConditionalHideAttribute : PropertyAttribute
    {
        /// <summary>
        /// Name of the sibling field whose value decides the test; it is stored as given, with no
        /// check that such a field exists.
        /// </summary>
        public string conditionalSourceField;
        /// <summary>
        /// Number the source value is compared with when it is numeric; the bool-only constructor
        /// sets it to 1.
        /// </summary>
        public float compareValue;
        public bool hideInInspector;
        public bool hideIfTrueFalse;

        /// <summary>
        /// Chains to the full constructor with compareValue 1f, so a call naming only the source
        /// field behaves like a comparison against 1.
        /// </summary>
        public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector = false, bool hideIfTrueFalse = false)
            : this(conditionalSourceField, 1f, hideInInspector, hideIfTrueFalse)
        { }

        public ConditionalHideAttribute(string conditionalSourceField, float compareValue, bool hideInInspector = false, bool hideIfTrueFalse = false)
        {
            this.conditionalSourceField = conditionalSourceField;
            this.compareValue = compareValue;
            this.hideInInspector = hideInInspector;
            this.hideIfTrueFalse = hideIfTrueFalse;
        }
    }

}
