using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Data.Remote.Proxy;

namespace ADOHost
{
    /// <summary>
    /// Manages the client connections. When all clients are disconnected the host application
    /// is closed.
    /// </summary>
    class ClientManager : IClientManager
    {
        private EventWaitHandle keepRunning;
        private Timer timer;
        private List<Process> processes;

        public ClientManager()
        {
            // AutoReset so that one Set from either the timer or Ctrl+C releases the single waiter
            // in Run.
            keepRunning = new EventWaitHandle(false, EventResetMode.AutoReset);
            processes = new List<Process>();

            timer = new Timer(OnTimer);
            // The first check comes after 2 s, then one every second; a client has those 2 s to
            // register before an empty list ends the host.
            timer.Change(2000, 1000);

            // handle Ctrl+C
            Console.CancelKeyPress += (sender, e) =>
            {
                // prevent the process to terminate.
                e.Cancel = true;

                // let the application exit gracefully
                keepRunning.Set();
            };
        }

        public void RegisterProcessId(int pid)
        {
            // remember the client process so the timer can watch it
            lock (processes)
            {
                // Process.GetProcessById throws if no process with this id is running.
                processes.Add(Process.GetProcessById(pid));
            }
        }

        private void OnTimer(object context)
        {
            // The timer callback runs on a thread-pool thread, so it takes the same lock as
            // RegisterProcessId.
            lock (processes)
            {
                // keep running as long as one client is still alive
                foreach (var p in processes)
                {
                    if (!p.HasExited)
                    {
                        return;
                    }
                }

                // Also reached when no client has registered yet, since the loop then finds
                // nothing alive.
                keepRunning.Set();
            }
        }

        public void Run()
        {
            keepRunning.WaitOne();
        }
    }
}
