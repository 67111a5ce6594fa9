/*
 * Project-wide configuration asset holding identities, the microservices strategy and base URL,
 * resource storage choices, the login grant and an activity flag. When present,
 * ServicesManager.Init passes it to the DorleniaServicesManager constructor.
 */
using UnityEngine;

namespace Dorlenia.Services
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "ServicesConfig", menuName = "Dorlenia Services/Create new Config", order = 1)]
    public class DorleniaServicesSettings : ScriptableObject
    {
        public string productID;

        public string companyName;

        public string customerCompanyName;

        public MicroservicesStrategyType microServicesStrategy;
        
        public string microservicesStrategyURL;

        public ResourcesStrategyType resourcesStrategy;
        
        public ResourcesFilesystemPath resourcesFilesystemPath;
        
        public string resourcesPath;

        public string loginGrant;
        
        public bool doPostUserActivity;
    }
}
