/*
 * Starts the host as a separate process, connects to its remoting service over IPC and checks when
 * the host exits. StartHost waits for the host's ready line, so every GetService call made after
 * it reaches a listening host. The tests cover exit after the last registered process ends, a
 * failed registration the host survives, Ctrl+C, and the named event.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Data.Remote;
using Data.Remote.Proxy;
using Xunit;

namespace ADOHost.Tests
{
    /// <summary>
    /// Starts the real host as a user does and talks to it as a client would.
    /// </summary>
    public class HostTests
    {
        static HostTests()
        {
            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
        }

        // starts the host and waits until it is ready
        private static Process StartHost(string file, string arguments)
        {
            var host = Process.Start(new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // Lines printed before the ready prompt are read and discarded.
            while (!host.StandardOutput.ReadLine().Contains("Wait for Ctrl+C..."))
            {
            }
            return host;
        }

        private static IClientManager GetService()
        {
            // Only builds a proxy; the host is first contacted when a method is called on it.
            return (IClientManager)Activator.GetObject(typeof(IClientManager), "ipc://adoHost/Service");
        }

        [Fact]
        public void HostRunsUntilTheLastClientExits()
        {
            var host = StartHost("mono", "ADOHost.exe");
            var first = Process.Start("sleep", "1");
            var second = Process.Start("sleep", "3");
            GetService().RegisterProcessId(first.Id);
            GetService().RegisterProcessId(second.Id);

            first.WaitForExit();
            // At 1.5 s the first sleep has ended but the 3 s one still runs, so the host must
            // still be up.
            Thread.Sleep(1500);
            Assert.False(host.HasExited);

            second.WaitForExit();
            Assert.True(host.WaitForExit(3000));
            Assert.Equal(0, host.ExitCode);
        }

        [Fact]
        public void UnknownProcessIdFailsAndTheHostGoesOn()
        {
            var host = StartHost("mono", "ADOHost.exe");
            try
            {
                // int.MaxValue serves as a process id expected not to exist.
                var error = Assert.Throws<ArgumentException>(() => GetService().RegisterProcessId(int.MaxValue));
                Assert.Contains(int.MaxValue.ToString(), error.Message);

                // This registration succeeding shows the host kept serving after the error.
                GetService().RegisterProcessId(Process.GetCurrentProcess().Id);
            }
            finally
            {
                host.Kill();
            }
        }

        [Fact]
        public void CtrlCClosesTheHost()
        {
            // mono sees Ctrl+C only in a terminal that is not dumb; exec leaves no sh in between
            var host = StartHost("script", "-qefc \"exec env TERM=xterm mono ADOHost.exe\" /dev/null");
            // With this live process registered, the host cannot exit on its own, so only Ctrl+C
            // can end it.
            GetService().RegisterProcessId(Process.GetCurrentProcess().Id);

            // 0x03 is the Ctrl+C character, which the terminal turns into an interrupt.
            host.StandardInput.Write('\x03');
            host.StandardInput.Flush();
            Assert.True(host.WaitForExit(5000));
            Assert.Equal(0, host.ExitCode);
        }

        [Fact]
        public void NamedEventSignalsAnOpenHandle()
        {
            using (var handle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\ADOHOST"))
            {
                // WaitOne(0) polls without blocking; the new event starts unsignalled.
                Assert.False(handle.WaitOne(0));
                NamedEvent.Set("Global\\ADOHOST");
                Assert.True(handle.WaitOne(0));
            }
        }
    }
}
