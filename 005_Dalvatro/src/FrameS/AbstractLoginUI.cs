/*
 * Base class for login screens. The login controller passes itself to Init, which keeps it in the
 * protected login field so subclasses can start a login. OnStartupDone and
 * UpdateUIAfterLoginSuccess are optional hooks that run after startup and after a successful
 * login.
 */
using UnityEngine;

namespace FrameS
{
    public abstract class AbstractLoginUI : MonoBehaviour
    {
        protected LoginInterface login;

        public abstract void StartLogin();
        public abstract void ShowUI();
        public abstract void HideUI();
        public abstract void SetFields( string username, string password );
        public abstract void ResetFields();

        public virtual void Init( LoginInterface loginManager )
        {
            login = loginManager;
        }

        public virtual void OnStartupDone()
        { }

        public virtual void UpdateUIAfterLoginSuccess()
        { }
    }
}
