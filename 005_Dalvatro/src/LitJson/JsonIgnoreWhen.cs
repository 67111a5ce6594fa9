/*
 * Flags for when to ignore a member; Serializing | Deserializing is 3, and Never is 0.
 */
using System;

namespace LitJson
{
    [Flags]
    public enum JsonIgnoreWhen
    {
        Never = 0,
        Serializing = 1,
        Deserializing = 2
    }
}
