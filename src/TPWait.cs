using System.Threading;

namespace TeldaLin
{
    /// <summary>
    /// An auto-reset wake-up: Set releases one Wait (or the next one, if nobody waits yet).
    /// </summary>
    public class TPWait
    {
        private readonly AutoResetEvent wakeUp = new AutoResetEvent(false);

        public bool Wait(int ms)
        {
            return wakeUp.WaitOne(ms);
        }

        public void Set()
        {
            wakeUp.Set();
        }
    }
}
