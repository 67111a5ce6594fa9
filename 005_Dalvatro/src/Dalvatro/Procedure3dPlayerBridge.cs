/*
 * Connects the procedure player to asset loading: loading a procedure downloads its assets through
 * the shared LoadAssetsManager, and freeing destroys them.
 */
using FrameS;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class Procedure3dPlayerBridge : AbstractPlayerBridge
    {
        public override CoroutineProvider<DorleniaAnimation> GetProcedureLoader(ProcedureInfo procedureInfo, ObjectSystemFacade objectSystem, DatasheetData datasheet = null)
        {
            // Cleared first so errors from a previous load are not carried into this one.
            ignoredErrorsList.Clear();
            return SingleAccessPoint<LoadAssetsManager>.instance.DownloadAssets(procedureInfo, objectSystem, ignoredErrorsList, datasheet);
        }

        public override void FreeProcedureAssets()
        {
            SingleAccessPoint<LoadAssetsManager>.instance.DestroyLoadedAssets();
        }
    }
}
