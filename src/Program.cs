using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Threading;
using Data.Remote;
using Data.Remote.Proxy;

namespace ADOHost
{
    /// <summary>
    /// The main application. Sets up the IPC channel discoverable via "ADOHOST".
    /// The application needs at least one client connected. If the last client
    /// disconnects the host application will also close itself. Alternatively
    /// closing the host application via a keyboard interrupt (Ctrl+C).
    /// </summary>
    class Program
    {
        /// <summary>
        /// SingleCall creates a new Service for every call, so shared state goes through the static
        /// Service.clientManager. That field is set before the service type is published so no call
        /// finds it unset.
        /// </summary>
        static void Main(string[] args)
        {
            // we use this to react on disconnected clients
            ClientManager clientManager = new ClientManager();

            // here we register it to be accessible to the service that inherits MarshalByRefObject
            Service.clientManager = clientManager;

            // create dictionary that holds the properties for the IPC channel
            IDictionary props = new Hashtable();
            props["portName"] = "adoHost";

            // only the user that runs the host may connect
            props["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;

            // deserialize only the plain types that the clients send, no object references
            var sinkProvider = new BinaryServerFormatterSinkProvider();
            sinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

            // create the channel with the above mentioned properties
            ChannelServices.RegisterChannel(new IpcChannel(props, null, sinkProvider), false);

            // pass full error details on to the clients
            RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;

            // publish the service
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(Service), "Service", WellKnownObjectMode.SingleCall);

            // no race condition - allow remoting services to get ready
            Thread.Sleep(50);
            // Signalled only after the channel and service type are registered, so anyone waiting
            // on this event can connect straight away. The Global\\ prefix puts the name in the
            // namespace shared by all sessions.
            NamedEvent.Set("Global\\ADOHOST");

            Console.WriteLine("Wait for Ctrl+C...");
            // Blocks until every registered client has exited or Ctrl+C is pressed, after which
            // Main returns and the host ends.
            clientManager.Run();
        }
    }
}
