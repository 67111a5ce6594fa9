/*
 * Base class for MonoBehaviour panels that can be opened, closed and asked whether they are open.
 */
using UnityEngine;

namespace FrameS
{
    public abstract class AbstractPanel : MonoBehaviour
    {
        #region BASIC FUNCTIONALITIES

        public abstract void Open();

        public abstract void Close();

        public abstract bool IsOpen();

        #endregion
    }
}
