/*
 * An empty marker attribute, allowed once per field and inherited.
 */
using System;
using UnityEngine;

namespace Dorlenia.UI {
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class SkinNameAttribute : PropertyAttribute {}
}
