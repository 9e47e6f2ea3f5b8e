/*
 * Creates, without starting it, a background thread for the delegate, so the thread won't keep the
 * process alive.
 */
using System.Threading;

namespace TalreRix.SharedLocalBLL.Utils
{
    public static class ThreadWorker
    {
        public static Thread CreateBackgroundThread(ThreadStart threadStart)
        {
            var result = new Thread(threadStart) { IsBackground = true };
            return result;
        }
    }
}
