/*
 * Media kinds, with ALL first, so an unset value means ALL rather than one type.
 */
using UnityEngine;

namespace Dalvatro
{
    public enum MultimediaType
    {
        ALL,
        IMAGE,
        VIDEO,
        PDF
    }
}
