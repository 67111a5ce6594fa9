/*
 * Startup asset read by ServicesManager. The three counts cap how many items each consumer pool
 * runs at once.
 */
using UnityEngine;

namespace Dorlenia.Services
{
    public class ServicesManagerSettings : ScriptableObject
    {
        public bool enableServices;
        public DorleniaServicesSettings settings;
        public int numLowConsumers = 10;
        public int numMediumConsumers = 10;
        public int numHighConsumers = 3;
    }
}
