/*
 * Abstract Unity component through which a player provides a coroutine-based loader for a
 * procedure's animation, frees the loaded assets, and exposes a list of ignored error strings.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public abstract class AbstractPlayerBridge : MonoBehaviour
    {
        protected List<string> ignoredErrorsList = new List<string>();

        public abstract CoroutineProvider<DorleniaAnimation> GetProcedureLoader(ProcedureInfo procedureInfo, ObjectSystemFacade objectSystem, DatasheetData datasheet = null);

        public abstract void FreeProcedureAssets();

        public List<string> GetIgnoredErrors()
        {
            return ignoredErrorsList;
        }
    }
}
