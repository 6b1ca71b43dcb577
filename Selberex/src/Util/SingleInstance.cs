using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Selberex.Util
{
    /// <summary>
    /// Lets one instance per user run. A named mutex tells the first instance; later launches
    /// send their command line through a named pipe to the first, which hands it to the
    /// application on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _singleInstanceMutex;

        /// <summary>
        /// This process's arguments, with the executable at [0].
        /// </summary>
        public static IList<string> CommandLineArgs { get; private set; }

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            CommandLineArgs = Environment.GetCommandLineArgs();

            var name = uniqueName + Environment.UserName;
            bool firstInstance;
            _singleInstanceMutex = new Mutex(true, name, out firstInstance);

            if (firstInstance)
            {
                var thread = new Thread(() => Listen(name)) {Name = "SingleInstance", IsBackground = true};
                thread.Start();
            }
            else
            {
                SignalFirstInstance(name, CommandLineArgs);
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            if (_singleInstanceMutex != null)
            {
                _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
        }

        private static void SignalFirstInstance(string name, IList<string> args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    pipe.Connect(5000);
                    using (var writer = new BinaryWriter(pipe))
                    {
                        writer.Write(args.Count);
                        foreach (var arg in args)
                        {
                            writer.Write(arg);
                        }
                    }
                }
            }
            catch (TimeoutException)
            {
                // The first instance does not answer; this launch just ends.
            }
        }

        private static void Listen(string name)
        {
            while (true)
            {
                var args = new List<string>();
                using (var pipe = new NamedPipeServerStream(name, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    try
                    {
                        using (var reader = new BinaryReader(pipe))
                        {
                            var count = reader.ReadInt32();
                            for (var i = 0; i < count; i++)
                            {
                                args.Add(reader.ReadString());
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // The other launch went away mid-message; wait for the next one.
                        continue;
                    }
                }

                // Before the application exists there is no UI thread to hand the arguments to.
                var application = Application.Current;
                if (application != null)
                {
                    application.Dispatcher.BeginInvoke(new Action(() => ((TApplication) application).SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
