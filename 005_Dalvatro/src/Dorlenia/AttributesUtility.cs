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

}
