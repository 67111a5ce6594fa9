using System.Collections;

namespace Dorlenia
{
    /// <summary>
    /// Waits until UnlockEvent is called (before or after it starts), then succeeds.
    /// </summary>
    public class WaitForEventCoroutine : BaseCoroutine
    {
        private bool unlocked;

        public void UnlockEvent()
        {
            unlocked = true;
        }

        public override IEnumerator MainCoroutine()
        {
            while (!unlocked)
            {
                yield return null;
            }
            CallCompletedWithSuccess();
        }
    }
}
