/*
 * Data types for configured endpoints and sessions. The two ScriptableObject assets hold what Send
 * needs to build a request: the method, package and action, whether to send the session token,
 * and, for the body variant, the body content type. UserSession, Role and User are serializable
 * shapes for session data.
 */
using UnityEngine;

namespace Dorlenia.Services
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "DorleniaService", menuName = "Dorlenia Services/Create new End Point", order = 2)]
    public class ScriptableDorleniaService : ScriptableObject
    {
        public MethodType methodType;
        public string package;
        public string action;
        public bool isAuthNeeded;
    }

    [System.Serializable]
    [CreateAssetMenu(fileName = "DorleniaService", menuName = "Dorlenia Services/Create new End Point With Body",
        order = 3)]
    public class ScriptableDorleniaServiceWithBody : ScriptableDorleniaService
    {
        public BodyContentType bodyContentType;
    }

    [System.Serializable]
    public class UserSession
    {
        public Role role;
        public User user;
        public string token;
        public string expiresIn;
    }

    [System.Serializable]
    public class Role
    {
        public string[] grants;
        public string role;
    }

    [System.Serializable]
    public class User
    {
        //  -- Fields --

        public string user;
        public string password;
        public string company;
        public string productID;

        //  -- Constructors --

        public User(string user, string password)
        {
            this.user = user;
            this.password = password;
            // Company and product ID come from the manager's settings, so this constructor needs
            // ServicesManager.Instance and its dorleniaSettings to be set.
            this.company = ServicesManager.Instance.dorleniaSettings.companyName;
            this.productID = ServicesManager.Instance.dorleniaSettings.productID;
        }
    }
}
