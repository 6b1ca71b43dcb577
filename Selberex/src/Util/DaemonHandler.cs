/*
 * Starts the daemon executable as a windowless child process and keeps it running. StartDaemon
 * kills a process named as the daemon whose id is in the pid file, launches a new daemon on the
 * preferred listening port, and pings it until a pong with the matching process id arrives, then
 * calls the started callback once. When the process exits without StopDaemon, it is relaunched and
 * pinged again, and the listening port is changed first if the exit code was 1. IsRunning is true
 * from a matching pong until the next exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using log4net;
using Selberex.Preferences;
using Selberex.Properties;
using Selberex.Protocol;
using Ninject;

namespace Selberex.Util
{
    internal class DaemonHandler
    {
        public delegate void StartedDelegate();

        private static readonly ILog Logger = LogManager.GetLogger(typeof (DaemonHandler));
        private Process _process;
        private StartedDelegate _started;
        /// <summary>
        /// Set by StopDaemon so OnDaemonExited does not relaunch; nothing in this class resets it,
        /// so after a stop the daemon is not restarted by this handler.
        /// </summary>
        private bool _stop;

        private Action _shutdownAction;

        public void StartDaemon(StartedDelegate started, string pidfile, Action shutdownAction)
        {
            _started = started;
            _shutdownAction = shutdownAction;

            // Order matters: the leftover process is killed before the new one starts, and
            // CheckForRunning runs only after Start, so _process.Id is there to compare against.
            HandlePidFile(pidfile);

            string daemonPath = GetDaemonPath();
            LaunchDaemon(daemonPath);
            CheckForRunning();
        }

        public void StopDaemon()
        {
            // Set before the shutdown action runs, so an exit that follows it is not treated as a
            // crash and relaunched.
            _stop = true;
            _shutdownAction.Invoke();
        }

        public bool IsRunning { get; private set; }

        private void LaunchDaemon(string daemonPath)
        {
            // Standard streams are redirected and no window is created. The port is read from
            // Preferences at each launch, so a port changed by ChangeListeningPort applies to the
            // relaunch.
            var startInfo = new ProcessStartInfo(daemonPath)
                                {
                                    CreateNoWindow = true,
                                    RedirectStandardError = true,
                                    RedirectStandardInput = true,
                                    RedirectStandardOutput = true,
                                    UseShellExecute = false,
                                    Arguments =
                                        string.Format("--file-logging 1 --listen-port {0} --disable-console-logging", Preferences.Preferences.Instance.ListeningPort)
                                };
            // Without EnableRaisingEvents the Exited event is not raised, and crashes would not be
            // noticed.
            _process = new Process {StartInfo = startInfo, EnableRaisingEvents = true};
            _process.Exited += OnDaemonExited;
            _process.Start();
        }

        private void CheckForRunning()
        {
            Logger.Info("CheckForRunning.");

            var request = new ProtocolRequest("daemon", "ping", null, ProtocolRequest.RequestPriority.PriorityHigh);
            ProtocolConnection connection = App.Kernel.Get<ProtocolConnection>();
            connection.QueueRequest(request,
                                    delegate(ProtocolResponse response)
                                        {
                                            Logger.Info("Got pong response.");

                                            // A reply counts only if pong is true and pid equals
                                            // the launched process's id, so a different daemon
                                            // answering on the port is not accepted; otherwise
                                            // another ping is queued.
                                            bool pong = response.Parameter["pong"];
                                            long pid = response.Parameter["pid"];
                                            if (!pong || pid != _process.Id)
                                            {
                                                Dispatcher.CurrentDispatcher.Invoke(new Action(CheckForRunning),
                                                                                    DispatcherPriority.
                                                                                        SystemIdle);
                                            }
                                            else
                                            {
                                                IsRunning = true;
                                                // The start callback runs after the first launch
                                                // only, not again after a relaunch.
                                                if (_started != null)
                                                {
                                                    _started();
                                                    _started = null;
                                                }
                                            }
                                        },
                                    delegate(ProtocolConnection.ProtocolConnectionError error, string message,
                                             ProtocolResponse response)
                                        {
                                            Logger.ErrorFormat("Ping error: {0}", message);

                                            Dispatcher.CurrentDispatcher.Invoke(new Action(CheckForRunning),
                                                                                DispatcherPriority.SystemIdle);
                                        }
                                        , 2000 /* this adds a delay to give the daemon a chance to come online without sending more than one request */
                );
        }

        private void OnDaemonExited(object sender, EventArgs e)
        {
            IsRunning = false;

            if (_stop)
            {
                return;
            }

            if (_process.ExitCode == 1)
            {
                // bind error
                Logger.ErrorFormat("Couldn't bind to listening port {0}, changing it up.", Preferences.Preferences.Instance.ListeningPort);
                // The port is changed before LaunchDaemon below, so the relaunch reads the new
                // port.
                Preferences.Preferences.Instance.ChangeListeningPort();
            }
            else
            {
                Logger.Error("Unexpected termination of daemon, restarting it.");
            }

            // LaunchDaemon replaces _process, so the exited process is reached through sender
            // afterwards rather than through the field.
            string daemonPath = GetDaemonPath();
            LaunchDaemon(daemonPath);
            // The exited process's handle and pipes are released now that the new one runs.
            ((Process) sender).Dispose();
            // Exited is raised on a pool thread, so the new daemon is pinged from the UI
            // thread, where the ping callbacks run.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(CheckForRunning));
        }

        private string GetDaemonPath()
        {
            // Looks for the daemon next to the running assembly; with folder C:\App and DaemonName
            // D this gives C:\App\D.exe. Without a folder it returns the bare DaemonName, with no
            // .exe appended.
            string SelberexPath = Assembly.GetExecutingAssembly().Location;
            string folder = Path.GetDirectoryName(SelberexPath);
            if (folder != null)
            {
                return Path.Combine(folder, Settings.Default.DaemonName) + ".exe";
            }
            return Settings.Default.DaemonName;
        }

        /// <summary>
        /// The pid file must hold a plain integer. A process is killed only when its ProcessName,
        /// which has no extension, equals DaemonName. A parse error, a pid with no running process,
        /// or a failed kill is swallowed by the catch, and the launch goes ahead.
        /// </summary>
        private void HandlePidFile(string pidfile)
        {
            if (!System.IO.File.Exists(pidfile))
            {
                return;
            }

            try
            {
                int pid = int.Parse(System.IO.File.ReadAllText(pidfile));
                Process process = Process.GetProcessById(pid);
                if (process.ProcessName.Equals(Settings.Default.DaemonName))
                {
                    Logger.ErrorFormat("{0} running from previous invocation. Killing it.", Settings.Default.DaemonName);
                    process.Kill();
                }
            }
                // ReSharper disable RedundantCatchClause
            catch (Exception)
            {
                // ignore, process doesn't exist :)
            }
                // ReSharper restore RedundantCatchClause
        }
    }
}
