namespace Data.Remote.Proxy
{
    /// <summary>
    /// Takes the registrations of the client processes that use the host.
    /// </summary>
    public interface IClientManager
    {
        void RegisterProcessId(int pid);
    }
}
