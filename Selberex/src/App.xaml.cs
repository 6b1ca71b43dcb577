/*
 * Starts the WPF application. Main copies a user.config from another company's settings folder
 * when the current per-user config file does not exist yet, upgrades saved settings when the
 * UpdateSettings flag is set, and then builds and runs App only if SingleInstance reports this as
 * the first instance. SignalExternalCommandLineArgs, the ISingleInstanceApp callback, passes
 * arguments to ParseCommandLineArguments, which turns an .nzb path or a usenet: link into a
 * messenger message. OnStartup routes unhandled exceptions into ExceptionCache and
 * ExceptionTelephone and sets log4net to Info. The Ninject kernel is built on first access to
 * Kernel and shared through that static property.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using log4net.Repository.Hierarchy;
using Selberex.Download;
using Selberex.Messages;
using Selberex.Properties;
using Selberex.Protocol;
using Selberex.Rating;
using Selberex.Thumbnails;
using Selberex.Util;
using Ninject;

namespace Selberex
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Key handed to SingleInstance&lt;App&gt;.InitializeAsFirstInstance and cleaned up through
        /// SingleInstance&lt;App&gt;.Cleanup after Run returns.
        /// </summary>
        private const string Unique = "com.obleria.selberex";

        private static readonly ILog Logger = LogManager.GetLogger(typeof (App));
        private static IKernel _kernel;
        private readonly ExceptionTelephone _exceptionTelephone = new ExceptionTelephone();

        public static IKernel Kernel
        {
            get
            {
                // Built on the first read from the six listed modules and reused afterwards;
                // DaemonHandler and other callers get services through it with Get<T>.
                return _kernel ?? (_kernel = new StandardKernel(
                    new JsonModule(),
                    new ConnectionConfigurationModule(),
                    new DownloadModule(),
                    new ThumbnailModule(),
                    new UtilModule(),
                    new RatingModule()));
            }
        }

        public static string ProductName
        {
            get
            {
                // Reads the AssemblyProduct attribute of the executing assembly; ProductExecutable
                // and ProductDaemonExecutable append to this name, e.g. a product name P gives
                // P.exe and PDaemon.exe.
                var titleAttribute =
                    (AssemblyProductAttribute)
                    Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof (AssemblyProductAttribute));
                return titleAttribute.Product;
            }
        }

        public static string ProductExecutable
        {
            get { return ProductName + ".exe"; }
        }

        public static string ProductDaemonExecutable
        {
            get { return ProductName + "Daemon.exe"; }
        }

        #region ISingleInstanceApp Members

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            ParseCommandLineArguments(args);
            return true;
        }

        #endregion

        public static void ParseCommandLineArguments(IList<string> args)
        {
            // Only a two-element list is handled and only args[1] is read, e.g. {x, "a.nzb"} sends
            // QueueNzbMessage("a.nzb"). Any other count, or an argument matching neither test, is
            // ignored. The .nzb test runs first and is case-sensitive, so "A.NZB" is not queued.
            if (args.Count == 2)
            {
                // Queue nzb
                if (args[1].EndsWith(".nzb"))
                {
                    Messenger.Default.Send(new QueueNzbMessage(args[1]));
                    return;
                }

                // Queue from usenet:
                if (args[1].StartsWith("usenet:"))
                {
                    Messenger.Default.Send(new QueueFilegroupUrlMessage(args[1]));
                }
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The handler is attached in OnStartup, so exceptions thrown before this point do not
            // reach ExceptionCache.
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;

            // so log4net works...
            log4net.Config.BasicConfigurator.Configure();
            // BasicConfigurator attaches a console appender to the root logger; setting the root
            // level to Info drops Debug messages from every logger that inherits it.
            var root = ((Hierarchy) LogManager.GetRepository()).Root;
            root.Level = log4net.Core.Level.Info;
        }

        private void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, and such objects are ignored. Each handled
            // exception is first stored in ExceptionCache, and the resulting info is passed to the
            // telephone.
            var exception = e.ExceptionObject as Exception;
            if (exception == null)
            {
                return;
            }
            ExceptionInfo info = ExceptionCache.Instance.Add(exception);
            _exceptionTelephone.Handle(info);
        }

        public static string GetDefaultExeConfigPath(ConfigurationUserLevel userLevel)
        {
            try
            {
                System.Configuration.Configuration configuration =
                    ConfigurationManager.OpenExeConfiguration(userLevel);
                return configuration.FilePath;
            }
            catch (ConfigurationException ex)
            {
                // When the file exists but cannot be loaded, OpenExeConfiguration throws, and the
                // exception's Filename still names the file, so callers get a path in both cases.
                return ex.Filename;
            }
        }

        /// <summary>
        /// Looks under LocalApplicationData\&lt;oldCompanyName&gt; for a folder whose name starts
        /// with Selberex.exe. Inside the first such folder it picks the subfolder whose name is the
        /// highest version and returns the user.config path in it. Returns null when any level is
        /// missing; the returned file itself may not exist.
        /// </summary>
        private static string FindPreviousConfigurationFile(string oldCompanyName)
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string companyPath = Path.Combine(localAppData, oldCompanyName);
            if (!Directory.Exists(companyPath))
            {
                return null;
            }
            // When several matching folders exist, only the first in enumeration order is
            // searched.
            var applicationDirectories = Directory.EnumerateDirectories(companyPath, "Selberex.exe*").ToList();
            if (applicationDirectories.Count == 0)
            {
                return null;
            }
            string applicationDirectory = applicationDirectories[0];
            var versionToDirectoryDictionary = new SortedDictionary<Version, string>();
            foreach (string directory in Directory.EnumerateDirectories(applicationDirectory))
            {
                string fileName = Path.GetFileName(directory);
                if (fileName == null)
                {
                    continue;
                }
                try
                {
                    versionToDirectoryDictionary[new Version(fileName)] = directory;
                }
                catch
                {
                }
            }
            if (versionToDirectoryDictionary.Count == 0)
            {
                return null;
            }
            return Path.Combine(versionToDirectoryDictionary.Values.Last(), "user.config");
        }

        /// <summary>
        /// The copy happens only when no file exists at the current path, so existing settings are
        /// not overwritten. Any exception, such as an IO error during the copy, abandons the copy
        /// without a message.
        /// </summary>
        private static void TryConvertOldConfigFiles()
        {
            try
            {
                const string OldCompanyName = "Zennezo_F.Z.E";

                string newConfigPath = GetDefaultExeConfigPath(ConfigurationUserLevel.PerUserRoamingAndLocal);
                if (System.IO.File.Exists(newConfigPath))
                {
                    // already migrated
                    return;
                }
                string oldConfigPath = FindPreviousConfigurationFile(OldCompanyName);
                if (oldConfigPath == null)
                {
                    // no previous config file found
                    return;
                }
                if (!System.IO.File.Exists(oldConfigPath))
                {
                    // no configuration to migrate
                    return;
                }
                // File.Copy does not create folders, so the target directory is created first.
                string directory = Path.GetDirectoryName(newConfigPath);
                if (directory == null)
                {
                    // shouldn't occur
                    return;
                }
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                System.IO.File.Copy(oldConfigPath, newConfigPath);
            }
            catch
            {
            }
        }

        [STAThread]
        public static void Main()
        {
            // Runs before Settings.Default is read in Main, so a copied user.config is in place
            // before the settings load and Upgrade.
            TryConvertOldConfigFiles();

            // UpdateSettings is cleared and saved after Upgrade, so the upgrade runs once for each
            // settings file.
            if (Settings.Default.UpdateSettings)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpdateSettings = false;
                Settings.Default.Save();
            }

            // A later launch skips this block and Main returns; Cleanup runs only after Run has
            // returned.
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();

                // Load preferences.
                Preferences.Preferences.Instance.ApplicationLaunched();

                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }
    }
}
