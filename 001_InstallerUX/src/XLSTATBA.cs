using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using InstallerUX.UI;
using InstallerUX.Models;

using BA = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication;

// Burn's managed host looks for this attribute to find the bootstrapper application.
[assembly: BootstrapperApplication(typeof(InstallerUX.XLSTATBA))]

namespace InstallerUX
{
    public class XLSTATBA : BA
    {
        /*
         * Exit codes
         * */
        private const int ExitCodeSuccess = 0;
        private const int ExitCodeNotRun = 1626;
        private const int ExitCodeUnhandledError = 127;

        /*
         * Static Properties
         * */
        public static new XLSTATBA Instance { get; private set; }
        public static BundleInterface Bundle { get; private set; }
        public static OperationContext Context { get; set; }
        public static MessageSender MessageSender { get; private set; }
        public static ExcelDetection Excel { get; private set; }
        public static IntPtr Window { get; set; } // handler of the WIX main window
        public static MainWindow View { get; private set; }
        public static Dispatcher Dispatcher { get; private set; }
        public static bool ConnectedToInternet { get; set; }
        public static bool RPayloadDownloadable { get; private set; }
        public static FinalActionScheduler FinalActions { get; private set; }
        public static Telemetry Telemetry { get; set; }
        public static PublicPersistentSet PerUserInstalls { get; private set; }
        public static LicenseList Licenses { get; private set; }
        public static ProgressScreenCollection ProgressScreens { get; private set; }
        public static List<PackageInfo> Packages { get; private set; }
        public static List<PayloadInfo> Payloads { get; private set; }

        /*
         * Methods
         * */
        protected override void Run()
        {
            Instance = this;
            Bundle = new BundleInterface(this);

            // Create a global mutex that will guarantee that we are the only XLSTATBA instance running
            // Release() is executed anyway when the process exits
            ApplicationMutex mtx = new ApplicationMutex(!Bundle.IsFullDisplay); // Full display mode allow for several installers
            if (!mtx.CanRun)
            {
                Log("Cannot run as another instance is running already.", LogLevel.Error);
                MessageBox.Show(Localization.UIStrings.errorInstanceRunning, "XLSTAT", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Returns immediately after asking the engine to quit, so no dispatcher loop is
                // started and the mutex is not released here.
                Engine.Quit(ExitCodeNotRun);
                return;
            }

            int result = 0;
            try
            {
                result = RunInstaller();
            }
            catch (Exception ex)
            {
                Log("Unhandled global exception: " + ex.Message, LogLevel.Error);
                MessageBox.Show(Localization.UIStrings.errorUnhandledException, "XLSTAT", MessageBoxButton.OK, MessageBoxImage.Error);
                // Any exception escaping RunInstaller ends up here, and the bundle exits with 127
                // after the user has been told.
                result = ExitCodeUnhandledError; // user has been informed of the failure and has exited
            }

            // Released before Engine.Quit so the next installer can acquire the mutex as soon as
            // this one reports its exit code.
            mtx.Release(); // must be released before the application exits.
            Engine.Quit(result);
        }
    
        protected int RunInstaller()
        {
            Log("Running the XLSTAT installation user experience.");
            Log("Bundle version is: " + Bundle.Version?.ToString());

            // Captured on the thread that later calls Dispatcher.Run, so CallFromUI and the window
            // all run on this thread.
            Dispatcher = Dispatcher.CurrentDispatcher;

            Context = new OperationContext(); // Holds the overall installation state (Install, Uninstall, Repair...) and the final action

            // Prepare late UI actions (closing, reopening...)
            FinalActions = new FinalActionScheduler();

            // Instantiate objects related to online resources and information user's consent on collecting anonymous data
            MessageSender = new MessageSender();
            Telemetry = new Telemetry(Context);
            Telemetry.SetVersion(Bundle.Version);
            // Telemetry is queued before any timing starts, so it can be sent later from the same
            // instance that keeps accumulating data.
            MessageSender.SendLater(Telemetry);

            // Start measuring the ux user reaction time (first pane display to last panel quit)
            Telemetry.UXChronometer.Start();

            // Prepare database containing per user installs
            PerUserInstalls = new InstallerUX.PublicPersistentSet("norrelor\\\\XLSTAT\\\\userinst");
            if(!PerUserInstalls.Load())
            {
                Log("Failed to load the per-user installation database.", LogLevel.Error);
            }

            // Prepare Excel object
            Excel = new ExcelDetection(Engine);

            Bundle.InstallLang = Localization.UIStrings.xlstatLangCode;

            // Prepare models and view models
            var installerVM = new RootModel();

            // Subscribe to BA update messages
            DetectPackageBegin += OnDetectPackageBegin; // Load the Excel detection results
            // ApplyBegin and ApplyComplete bracket the operation chronometer, so only time spent
            // applying is measured, not the time the user spends in the panes.
            ApplyBegin += OnApplyBegin; // Start the operation chronometer
            ApplyComplete += OnApplyComplete;

            // Must load packages here to know what detection, if any, is needed and for UI initialization
            if (Bundle.IsSilent)
            {
                // Silent runs skip the data loading below and go straight to detection, so
                // Packages, Licenses and ProgressScreens stay unset in that mode.
                Engine.Detect();
            }
            else
            {
                Log("Initializing the user interface...");
                try
                { 
                    View = new MainWindow(installerVM);
                    View.Show();
                }
                catch (Exception ex) // something went wrong, UI couldn't be initialized
                {
                    Log("Failed to initialize UI on this system: " + ex.Message, LogLevel.Error);
                    Log("Redirecting user to alternate MSI installers...");
                    MessageBox.Show(Localization.UIStrings.errorNoUI, "XLSTAT", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // Returning here skips Dispatcher.Run, Engine.Detect and the final actions,
                    // and Run passes 1626 on to Engine.Quit.
                    return ExitCodeNotRun; // we must exit the installer, because we cannot display a UI
                }

                // Loading runs off the UI thread so the window stays responsive, and Detect only
                // starts once all data has been loaded.
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += (object sender, System.ComponentModel.DoWorkEventArgs args) =>
                {
                    // Load the data of the installation to display
                    try
                    {
                        // Failures are logged and swallowed, so detection still starts even if
                        // some data did not load.
                        LoadInstallerData();
                    }
                    catch (Exception ex)
                    {
                        Log("Data loading raised an exception:" + ex.Message);
                    }
                };
                worker.RunWorkerCompleted += (object sender, System.ComponentModel.RunWorkerCompletedEventArgs args) =>
                {
                    // RunWorkerCompleted is raised through the UI thread's synchronization
                    // context, so Detect is called from the dispatcher thread.
                    Engine.Detect();
                };
                worker.RunWorkerAsync();
            }

            // This blocks until the dispatcher is shut down, and everything after it runs only
            // once the UI or the silent flow has finished.
            Dispatcher.Run();

            Log("Quitting XLSTAT bootstrapper application.");

            Operation op = Context.Operation;
            // Final actions receive a single boolean, which is true only when Context.Result
            // equals the success code 0.
            var finalActionWorker = new MaybeThreadedWorker((object result) => {
                FinalActions.Execute((bool) result);
            });

            if (op != Operation.None)
            {
                // Started before the statistics are sent so the final actions can overlap the
                // synchronous upload, and then joined below.
                finalActionWorker.StartOrWait(Context.Result == ExitCodeSuccess);
            }

            /*
             * If the installation was not silent and we know there is an internet connection,
             * we must send the stats in a synchronous manner
             * or the data will be lost.
             */
            if (!Bundle.IsSilent && ConnectedToInternet)
            {
                // Called only when a connection was confirmed during loading, so an offline
                // machine is not made to wait on a blocking send.
                MessageSender.SendAll();
            }

            if (op != Operation.None)
            {
                // Joins the final action worker so the process does not exit while those actions
                // are still running.
                finalActionWorker.Wait();
            }

            return Context.Result;
        }

        private void LoadInstallerData()
        {
            Utils.Uptime uptime = new Utils.Uptime();
            // These locals are written by the pool workers and are published to the static
            // properties only after WaitAll.
            bool canDownloadR = false;
            bool isOnline = false;

            Log("UI initialization start...");

            // Read packages and payloads info from Bootstrapper manifest
            if (BundlePackageReader.Read())
            {
                Packages = BundlePackageReader.Packages;
                Payloads = BundlePackageReader.Payloads;
            }
            
            // Enable TLS 1.2
            try
            {
                // This assignment replaces the whole protocol set, so every request made
                // afterwards offers TLS 1.2 only.
                System.Net.ServicePointManager.SecurityProtocol =
                        System.Net.SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException ex)
            {
                Log("Error on enabling TLS protocol version.", LogLevel.Error);
                Log("Details: " + ex.Message, LogLevel.Error);
            }
            
            var pool = new MaybeThreadedWorkerPool((msg) => Log(msg));

            // Check Windows Account groups to detect admins
            if (Bundle.Command.Action != LaunchAction.Uninstall)
            {
                pool.ScheduleOrExecute("authorization retrieval", () =>
                {
                    Log("Loading user authorizations...");
                    PermissionHelper.Preload();
                });
            }

            // Check if remote R package is still available and we have an Internet connection
            pool.ScheduleOrExecute("connectivity check", () =>
            {
                // R availability is checked only for actions that may install; uninstall always
                // falls through to the plain connectivity check.
                if (Utils.MayBeInstall(Bundle.Command.Action))
                {
                    if (Payloads != null)
                    {
                        foreach (PayloadInfo payload in Payloads) // We consider R is the only payload downloaded during the install
                        {
                            if (payload.Payload == "Exe.R")
                            {
                                Log("Checking R package availability.");
                                canDownloadR = Utils.CanBeDownloaded(payload);
                                // Only the first "Exe.R" payload is looked at, whether or not it
                                // can be downloaded.
                                if (canDownloadR) break;
                                Log("Remote R package is unavailable.");
                                break;
                            }
                        }
                    }
                }
                // A reachable R package counts as proof of connectivity and saves a second network
                // check.
                isOnline = canDownloadR; // if we can download R, we must be connected to the Internet ;-)
                if (!isOnline) // Otherwise check the connection separately
                {
                    Log("Checking for internet connectivity.");
                    isOnline = Utils.CheckForInternetConnection();
                }
            });

            // Load the license information
            pool.ScheduleOrExecute("license loading", () =>
            {
                Log("Loading SLA...");
                Licenses = LicenseList.GetAvailableLicenses();
                Log("Found " + Licenses.Count.ToString() + " SLAs.");
            });

            // Load progress screens info
            pool.ScheduleOrExecute("UI preloading", () =>
            {
                Log("Loading progress screens...");
                ProgressScreens = new ProgressScreenCollection(Utils.GetUserLangCode());
                // Subscribed before Load so the click handler is in place before any screen can be
                // shown.
                ProgressScreens.OpenLinkRequested += OnProgressScreenClick;
                if (!ProgressScreens.Load("pack://application:,,,/InstallerUX;component/Resources/ProgressScreens/manifest.json"))
                {
                    Log("Failed to read progress screens manifest", LogLevel.Error);
                }
            });

            // Get the system uptime value to offer full reboot if the user asks one after the installation
            pool.ScheduleOrExecute("uptime retrieval", () =>
            {
                Log("Retrieving system uptime...");
                uptime = Utils.GetUptime();
            });

            // Wait the data loading to complete
            pool.WaitAll();

            RPayloadDownloadable = canDownloadR;
            ConnectedToInternet = isOnline;

            Log("UI initialization completed.");

            // The session uptime is logged only when fast boot is reported, as only then can it
            // differ from the system uptime.
            Log("System uptime: " + uptime.System.ToString());
            if (uptime.HasFastBoot)
            {
                Log("Session uptime: " + uptime.UserSession.ToString());
            }
        }

        #region Various static helper methods
        public static void Plan(LaunchAction action)
        {
            // The planned action is stored before the engine plans it, so later handlers can read
            // it.
            Context.PlannedAction = action;
            Instance.Engine.Plan(action);
        }

        public static void Apply()
        {
            // Window is the handle of the main window and is given to the engine as the parent of
            // any prompts during apply.
            Instance.Engine.Apply(Window);
        }

        public static void Plan(Operation operation)
        {
            Context.Operation = operation;

            // Any operation other than the four mapped below, for example None, is planned as
            // LaunchAction.Unknown.
            LaunchAction action = LaunchAction.Unknown;
            switch (operation)
            {
                case Operation.Installation:
                case Operation.Upgrade:
                    action = LaunchAction.Install;
                    break;
                case Operation.Uninstallation:
                    action = LaunchAction.Uninstall;
                    break;
                case Operation.Repair:
                    action = LaunchAction.Repair;
                    break;
            }

            Plan(action);
        }
        #endregion

        #region Interface with the BA
        public static void CallFromUI(Action action)
        {
            // Invoke is synchronous, so the caller blocks until the UI thread has run the action.
            Dispatcher.Invoke(action);
        }

        public static void ReevaluateCommand(System.Windows.Input.ICommand command)
        {
            // The exact type must be RelayCommand; subclasses and other ICommand types are
            // ignored.
            if(command != null && command.GetType() == typeof(RelayCommand))
            {
                CallFromUI(((RelayCommand)command).RaiseCanExecuteChanged);
            }
        }

        public static void ReevaluateAllCommands()
        {
            CallFromUI(System.Windows.Input.CommandManager.InvalidateRequerySuggested);
        }
        #endregion

        #region Logging and Debugging
        public static void Open(string pathOrUrl)
        {
            Log("Opening " + pathOrUrl);
            Utils.StartProcess(pathOrUrl);
        }

        public static void Log(string message, LogLevel level = LogLevel.Verbose)
        {
            // Relies on Instance, which is set at the start of Run, so nothing can log before
            // that.
            Instance.Engine.Log(level, message);
        }

        public static void Log(InstallErrorData err)
        {
            Log(""
                + "--------------------------------------------------" + System.Environment.NewLine
                + "Met installation error: " + err.Code.ToString() + System.Environment.NewLine
                + "Package id: " + err.PackageId + System.Environment.NewLine
                + "Error type: " + err.Type + System.Environment.NewLine
                + "Error message: " + err.Message + System.Environment.NewLine
                + "Error data:" + System.Environment.NewLine
                + string.Join("; ", err.Data) + System.Environment.NewLine
                + "--------------------------------------------------" + System.Environment.NewLine, LogLevel.Error);
        }

        public static void Debug(string message)
        {
        }

        public static void Debug(object obj)
        {
        }
        #endregion

        #region Event handlers
        private void OnDetectPackageBegin(object sender, DetectPackageBeginEventArgs e)
        {
            // Execute only for the first package
            Log("Retrieving Excel detection results...");
            // Excel detection is loaded only once: the handler removes itself after the first
            // package, so later packages do not reload it.
            Excel.Load();
            if (Excel.HasExcelFromStore())
            {
                // The flag is only ever set here, never cleared, so a previous value of the
                // variable is kept when no store Excel is found.
                Bundle.InstallForExcelUWP = true;
            }

            DetectPackageBegin -= OnDetectPackageBegin;
        }

        private void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            Telemetry.OperationChronometer.Start();
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Telemetry.OperationChronometer.Stop();
        }

        private static void OnProgressScreenClick(string url)
        {
            Telemetry.AddClick(1);
            Open(url);
        }
        #endregion
    }
}
