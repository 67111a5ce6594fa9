/*
 * Delegate type for a check that takes a GameObject and returns true or false.
 */
using Dorlenia.Lib3D;
using UnityEngine;

namespace Dorlenia.Lib3D
{
    public delegate bool ObjectValidateFunction(GameObject obj);
}
