/*
 * The first start for a user creates a named mutex and starts a background thread that listens on
 * a named pipe. A later start finds the mutex taken, writes its command line to that pipe one
 * argument per line, and returns false. The listener hands each received list to the running
 * application on its dispatcher thread. Cleanup closes the mutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace ObviLio.Helpers
{
    /// <summary>
    /// One running instance per user: a named mutex tells the first start, and a named pipe
    /// carries a later start's command line to it.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;

        private static string pipeName;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // Appending the user name makes the mutex and pipe names per user, so each user can
            // have a first instance.
            string applicationId = uniqueName + Environment.UserName;
            pipeName = applicationId + "Pipe";

            bool firstInstance;
            // firstInstance is true only when this call created the mutex; otherwise another
            // process of this user already holds that name.
            singleInstanceMutex = new Mutex(true, applicationId, out firstInstance);
            if (firstInstance)
            {
                // A background thread, so the endless listen loop does not keep the process alive
                // on exit.
                new Thread(ListenForArguments) { IsBackground = true }.Start();
            }
            else
            {
                // GetCommandLineArgs includes the program path as its first element, so that is
                // sent too.
                SignalFirstInstance(Environment.GetCommandLineArgs());
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // Waits up to 5000 ms for the listener; on a timeout the arguments are
                    // dropped.
                    pipe.Connect(5000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        foreach (var arg in args)
                        {
                            writer.WriteLine(arg);
                        }
                    }
                }
            }
            catch (TimeoutException)
            {
                // The first instance is not listening: this start's arguments are dropped.
            }
        }

        /// <summary>
        /// Each connection sends one command line, one argument a line; the application gets it
        /// on its own thread.
        /// </summary>
        private static void ListenForArguments()
        {
            while (true)
            {
                // A new server stream is made for each connection because each one is disposed
                // after one client.
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    var args = new List<string>();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        // ReadLine returns null once the client closes its end, which ends one
                        // command line.
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }

                    var application = Application.Current as TApplication;
                    if (application != null)
                    {
                        // The loop runs on the listener thread, so the call is queued to the
                        // application's dispatcher.
                        application.Dispatcher.BeginInvoke(new Action(() => application.SignalExternalCommandLineArgs(args)));
                    }
                }
            }
        }
    }
}
