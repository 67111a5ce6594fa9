/*
 * Builds a serial coroutine, used as this panel's open step, that reads the analytics manager's
 * stored data and then the feedback queue's stored data.
 */
using FrameS;
using FrameS.Analytics;
using Dorlenia;

namespace Dalvatro
{
    public class ReadPendingData : AbstractAsyncBehaviourPanel
    {
        public override CoroutineInterface GetOpenIfNeededCoroutine()
        {
            var sc = new SerialCoroutine();
            sc.AddChildCoroutine(new DelegateCoroutine(LazyCreateSingleton<AnalyticsManager>.instance.ReadStoredData));
            sc.AddChildCoroutine(new DelegateCoroutine(LazyCreateSingleton<FeedbackQueue>.instance.ReadStoredData));
            return sc;
        }
    }
}
