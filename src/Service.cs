using System;

namespace Data.Remote.Proxy
{
    /// <summary>
    /// The remoting service published by the host. Hands the client registrations on to
    /// the client manager of the host.
    /// </summary>
    public class Service : MarshalByRefObject, IClientManager
    {
        public static IClientManager clientManager;

        public void RegisterProcessId(int pid)
        {
            clientManager.RegisterProcessId(pid);
        }
    }
}
