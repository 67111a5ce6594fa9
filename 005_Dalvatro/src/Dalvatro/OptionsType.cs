/*
 * Option kinds, where NONE is 0, so an unset OptionsType means none.
 */
using UnityEngine;

namespace Dalvatro
{
    public enum OptionsType
    {
        NONE,
        IMAGE,
        VIDEO,
        BUTTON,
        BRANCH
    }
}
