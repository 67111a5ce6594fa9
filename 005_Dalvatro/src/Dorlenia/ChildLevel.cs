/*
 * Child-level choices, with ALL as 0 and so the default.
 */
using UnityEngine;

namespace Dorlenia
{
    public enum ChildLevel
    {
        ALL,
        ROOT,
        LEAF,
        FIRST_BRANCH
    }
}
