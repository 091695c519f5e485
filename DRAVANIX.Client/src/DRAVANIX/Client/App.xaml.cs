using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Model;
using DRAVANIX.Core;

namespace DRAVANIX.Client
{
    /// <summary>
    /// The program's entry: one instance per user session. A second launch hands its arguments to
    /// the first, which brings its window back, and ends; the first starts the bootstrapper.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private const string InstanceName = "DRAVANIX.Client";
        private const string FromStartupArgument = "/fromStartup";

        [STAThread]
        public static void Main()
        {
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            bool createdNew;
            using (var instanceMutex = new Mutex(true, InstanceName + "." + Environment.UserName, out createdNew))
            {
                if (!createdNew)
                {
                    SendArgumentsToFirstInstance(args);
                    return;
                }

                var application = new App();
                application.InitializeComponent();
                application.ListenForOtherInstances();
                application.Run();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (e.Args.Any(a => string.Equals(a, FromStartupArgument, StringComparison.OrdinalIgnoreCase)))
            {
                RegistryHelper.SetApplicationStartState(true);
            }

            CultureInfo culture = CultureInfo.CurrentUICulture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // The log age the settings keep, and the region the NAS entries suggest names for.
            DRAVANIXLogManager.DeleteLogsForParticularDays(DRAVANIXUserSettings.Default.KeepLogsForDays);
            NASEntryModel.SelectedRegion = DRAVANIXUserSettings.Default.SelectedRegion;

            new Bootstrapper().Run();
        }

        /// <summary>
        /// Another launch's arguments: the running window comes back to the front.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (ServiceLocator.IsLocationProviderSet)
            {
                ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<MaximiseAppEvent>().Publish();
            }

            return true;
        }

        private static string PipeName
        {
            get { return InstanceName + "." + Environment.UserName; }
        }

        private static void SendArgumentsToFirstInstance(string[] args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    pipe.Connect(3000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        writer.Write(string.Join("\n", args));
                    }
                }
            }
            catch (Exception)
            {
                // The first instance is still starting or closing: nothing to hand on.
            }
        }

        /// <summary>
        /// Serves one launch at a time on a background thread and hands its arguments to the UI
        /// thread.
        /// </summary>
        private void ListenForOtherInstances()
        {
            var listener = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (var pipe = new NamedPipeServerStream(PipeName, PipeDirection.In))
                        {
                            pipe.WaitForConnection();
                            string text;
                            using (var reader = new StreamReader(pipe))
                            {
                                text = reader.ReadToEnd();
                            }

                            IList<string> args = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            Dispatcher.BeginInvoke(new Action(() => SignalExternalCommandLineArgs(args)));
                        }
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(1000);
                    }
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }
    }
}
