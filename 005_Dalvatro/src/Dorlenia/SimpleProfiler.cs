/*
 * Keeps named timers based on realtimeSinceStartup: BeginElapsed starts a lap, and each
 * PrintElapsed logs the lap time and the running total, then starts the next lap.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Dorlenia
{
    public static class SimpleProfiler
    {
        /// <summary>
        /// A struct, so every change is written back into the dictionary.
        /// </summary>
        struct ElapsedData
        {
            public float lastTime;
            public float cumulatedTime;
        }

		static Dictionary<string, ElapsedData> elapsedCounters = new Dictionary<string, ElapsedData>();

        public static void BeginElapsed(string name, bool resetIfExisting = true)
        {
            ElapsedData ed;
			
			if (!elapsedCounters.TryGetValue(name, out ed))
			{
				ed = new ElapsedData();
			}

            ed.lastTime = Time.realtimeSinceStartup;

            // Passing false keeps the total across restarts; e.g. a 1 s lap, then
            // BeginElapsed(name, false), then a 2 s lap logs cumulated 3 s.
            if (resetIfExisting)
            {
                ed.cumulatedTime = 0;
            }
            elapsedCounters[name] = ed;
		}


        public static void PrintElapsed(string name, string msg = null)
        {
            ElapsedData ed;

            // Printing a name that was never begun only warns.
            if (! elapsedCounters.TryGetValue(name, out ed)) {
                Debug.LogWarning(name + " not found");
                return;
            }

            float delta = Time.realtimeSinceStartup - ed.lastTime;
            ed.cumulatedTime += delta;

            Debug.Log("PROFILE: " + (string.IsNullOrEmpty(msg) ? name : name + " - " + msg) + " : " + 
                TimeUtility.FormatTimeSpanSeconds( delta, true) + " (cumulated= " + TimeUtility.FormatTimeSpanSeconds(ed.cumulatedTime, true));
            
            ed.lastTime = Time.realtimeSinceStartup;
            elapsedCounters[name] = ed;
        }

    }
}
