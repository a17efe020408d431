using System.Threading;

namespace Data.Remote
{
    /// <summary>
    /// Signals system-wide named events, e.g. to tell a client that the host is ready.
    /// </summary>
    public static class NamedEvent
    {
        // kept open for the life of the process so that late clients still find it signalled
        private static EventWaitHandle handle;

        public static void Set(string name)
        {
            handle = new EventWaitHandle(false, EventResetMode.ManualReset, name);
            handle.Set();
        }
    }
}
