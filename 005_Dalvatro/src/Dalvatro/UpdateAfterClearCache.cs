/*
 * After the cache is cleared, resets all StatusHolder state, then returns to the home page.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class UpdateAfterClearCache : MonoBehaviour
    {
        public void AfterClearCache()
        {
            LazyCreateSingleton<StatusHolder>.instance.ResetAll();
            GenericSettings<Dalvatro_AppSettings>.instance.GotoHome();
        }

    }
}
