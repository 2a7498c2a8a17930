using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Lets the application run once per user: a second start hands its command line to the first instance and ends.
    /// </summary>
    /// <typeparam name="TApplication">The application, which receives the command lines of later starts.</typeparam>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex instanceMutex;

        private static NamedPipeServerStream pipeServer;

        private static volatile bool stopping;

        /// <summary>
        /// Determines whether this is the first instance. The first instance listens for the command lines of later starts;
        /// a later start sends its command line to the first instance.
        /// </summary>
        /// <param name="uniqueName">The name of the application.</param>
        /// <returns><c>true</c> in the first instance; otherwise, <c>false</c>.</returns>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            var channelName = $"{uniqueName}_{Environment.UserDomainName}_{Environment.UserName}";
            instanceMutex = new Mutex(true, channelName, out var firstInstance);
            if (firstInstance)
            {
                new Thread(() => Listen(channelName)) { IsBackground = true, Name = "SingleInstanceListener" }.Start();
            }
            else
            {
                SignalFirstInstance(channelName, Environment.GetCommandLineArgs());
            }

            return firstInstance;
        }

        /// <summary>
        /// Stops listening and releases the instance lock.
        /// </summary>
        public static void Cleanup()
        {
            stopping = true;
            pipeServer?.Dispose();
            if (instanceMutex != null)
            {
                instanceMutex.ReleaseMutex();
                instanceMutex.Dispose();
                instanceMutex = null;
            }
        }

        private static void Listen(string channelName)
        {
            while (!stopping)
            {
                try
                {
                    using (pipeServer = new NamedPipeServerStream(channelName, PipeDirection.In))
                    {
                        pipeServer.WaitForConnection();
                        var args = new List<string>();
                        using (var reader = new StreamReader(pipeServer))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                args.Add(line);
                            }
                        }

                        Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                            ((TApplication)Application.Current).SignalExternalCommandLineArgs(args)));
                    }
                }
                catch (Exception) when (stopping)
                {
                    return;
                }
                catch (IOException)
                {
                    // A start that gave up before its command line was read; wait for the next one.
                }
            }
        }

        private static void SignalFirstInstance(string channelName, IEnumerable<string> args)
        {
            using (var client = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
            {
                client.Connect(5000);
                using (var writer = new StreamWriter(client))
                {
                    foreach (var arg in args)
                    {
                        writer.WriteLine(arg);
                    }
                }
            }
        }
    }
}
