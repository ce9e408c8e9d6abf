/*
 * Runs a WiX Burn bootstrapper application. Run blocks a second concurrent instance, then
 * RunInstaller builds the shared static services. Unless the run is silent, it shows the WPF
 * window and loads installer data on a background worker, and engine detection starts only once
 * that loading ends. Control stays in Dispatcher.Run until the UI loop stops. After that,
 * scheduled final actions run with a success flag taken from Context.Result, queued messages are
 * sent when the run is interactive and online, and Context.Result becomes the exit code. The
 * static properties are the state shared with the UI and models, and Plan, Apply and Log relay to
 * the engine through Instance.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using InstallerUX.UI;
using InstallerUX.Models;

using InstallerUX.Localization;

namespace InstallerUX
{
    /// <summary>
    /// Describes the installer's core.
    /// 
    /// The BundleBA object is the entry point for the framework.
    /// </summary>
    public class BundleBA : BootstrapperApplication
    {
        /// <summary>
        /// Assigned first thing in Run; the static Plan, Apply and Log helpers all dereference it,
        /// so they must not be called before Run starts.
        /// </summary>
        public static BundleBA Instance { get; private set; }
        public static BundleInterface Bundle { get; private set; }
        /// <summary>
        /// Created in RunInstaller; Plan writes Operation and PlannedAction into it, and its Result
        /// is returned as the process exit code.
        /// </summary>
        public static OperationContext Context { get; set; }

        public static MessageSender MessageSender { get; private set; }

        public static ExcelDetection Excel { get; private set; }

        /// <summary>
        /// Not assigned in this class; Apply passes whatever handle it holds at that moment to the
        /// engine.
        /// </summary>
        public static IntPtr Window { get; set; }

        public static MainWindow View { get; private set; }
        public static Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Written by LoadInstallerData only after all init tasks finish; at exit, queued messages
        /// are sent only when this is true and the run is not silent.
        /// </summary>
        public static bool ConnectedToInternet { get; set; }

        public static FinalActionScheduler FinalActions { get; private set; }
        public static Telemetry Telemetry { get; set; }

        public static PublicPersistentSet PerUserInstalls { get; private set; }

        public static LicenseList Licenses { get; private set; }
        public static ProgressScreenCollection ProgressScreens { get; private set; }

        /// <summary>
        /// Set only when BundlePackageReader.Read succeeds; otherwise, and in silent runs, both
        /// lists stay null.
        /// </summary>
        public static List<PackageInfo> Packages { get; private set; }
        public static List<PayloadInfo> Payloads { get; private set; }

        protected override void Run()
        {
            Instance = this;
            Bundle = new BundleInterface(this);

            ApplicationMutex appMutex = new ApplicationMutex(!Bundle.IsFullDisplay);
            // When another instance is running, the process quits with 1626 before any service is
            // created; the return keeps the installer body from running as well.
            if (!appMutex.CanRun)
            {
                Log("Cannot run as another instance is running already.", LogLevel.Error);
                MessageBox.Show(UIStrings.errorInstanceRunning, "XLRISK", MessageBoxButton.OK, MessageBoxImage.Information);
                Engine.Quit(1626);
                return;
            }

            // An exception escaping RunInstaller is logged and becomes exit code 127; in both
            // cases the mutex is released before Engine.Quit.
            int exitCode = 0;
            try
            {
                exitCode = RunInstaller();
            }
            catch (Exception fatalException)
            {
                Log("Unhandled global exception: " + fatalException.Message, LogLevel.Error);
                MessageBox.Show(UIStrings.errorUnhandledException, "XLRISK", MessageBoxButton.OK, MessageBoxImage.Error);
                exitCode = 127;
            }

            appMutex.Release();

            Engine.Quit(exitCode);
        }

        /// <summary>
        /// Returns 1626 when the window cannot be created, otherwise Context.Result read after the
        /// dispatcher loop ends.
        /// </summary>
        protected int RunInstaller()
        {
            Log("Running the XLRISK installation user experience.");
            Log("Bundle version is: " + Bundle.Version);
            #region Initialisations
            // Captured on the thread that runs Run, so CallFromUI from background threads marshals
            // back here; Dispatcher.Run below pumps this same thread.
            Dispatcher = Dispatcher.CurrentDispatcher;

            Context = new OperationContext();
            FinalActions = new FinalActionScheduler();
            MessageSender = new MessageSender();

            Telemetry = new Telemetry(Context);
            Telemetry.SetVersion(Bundle.Version);

            MessageSender.SendLater(Telemetry);

            Telemetry.UXChronometer.Start();

            PerUserInstalls = new PublicPersistentSet(
                "Norrelor\\\\XLRISK\\\\userinst"
            );
            // A load failure is only logged; installation continues.
            if (!PerUserInstalls.Load())
            {
                Log("Failed to load the per-user installation database.", LogLevel.Error);
            }

            Excel = new ExcelDetection(Engine);

            Bundle.InstallLang = UIStrings.xlstatLangCode;
            RootModel model = new RootModel();
            #endregion

            #region Event handlers
            // Attached before Detect is requested on either path, so the first package detection
            // triggers Excel loading.
            DetectPackageBegin += OnDetectPackageBegin;
            ApplyBegin += OnApplyBegin;
            ApplyComplete += OnApplyComplete;
            #endregion

            if (!Bundle.IsSilent)
            {
                Log("Initializing the user interface...");
                try
                {
                    View = new MainWindow(model);
                    View.Show();
                }
                catch (Exception e)
                {
                    Log("Failed to initialize UI on this system: " + e.Message, LogLevel.Error);
                    Log("Redirecting user to alternate MSI installers...");
                    MessageBox.Show(UIStrings.errorNoUI, "XLRISK", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // Returns before Detect and Dispatcher.Run; Run then releases the mutex and
                    // quits with this code.
                    return 1626;
                }

                // Data loading runs off the UI thread so the window stays responsive; its
                // exceptions are logged and swallowed so that Detect is still requested.
                BackgroundWorker preload = new BackgroundWorker();
                preload.DoWork += (object sender, DoWorkEventArgs e) => {
                    try
                    {
                        LoadInstallerData();
                    }
                    catch (Exception ex)
                    {
                        Log("Data loading raised an exception:" + ex.Message);
                    }
                };
                // Detect waits for loading to finish, so Packages, Licenses and the other fields
                // are already set, or left null on failure, before detection begins.
                preload.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                {
                    // UX is now ready to begin packages.
                    Engine.Detect();
                };
                preload.RunWorkerAsync();
            }
            else
            {
                // Silent runs skip the UI and data loading and detect at once, so Packages,
                // Licenses, ProgressScreens and ConnectedToInternet stay unset.
                Engine.Detect();
            }

            // Blocks until the dispatcher is shut down; everything below runs only after the UI
            // loop ends.
            Dispatcher.Run();

            Log("Quitting XLRISK bootstrapper application.");

            // Read once; None means nothing was planned, so final actions are neither started nor
            // awaited.
            var operation = Context.Operation;
            MaybeThreadedWorker finalTask = new MaybeThreadedWorker(
                new MaybeThreadedWorker.WorkWithParameterDelegate(
                    (object result) => FinalActions.Execute((bool) result)
                )
            );
            
            // The flag is Context.Result == 0, e.g. result 0 gives Execute(true) and any nonzero
            // result gives false. The worker is started before sending and awaited after it, so
            // the two can overlap.
            if (operation != Operation.None)
                finalTask.StartOrWait(Context.Result == 0);

            if (!Bundle.IsSilent && ConnectedToInternet)
                MessageSender.SendAll();

            if (operation != Operation.None)
                finalTask.Wait();

            return Context.Result;
        }

        /// <summary>
        /// Runs on the background worker thread and fills the static data that the UI and the exit
        /// path read.
        /// </summary>
        private void LoadInstallerData()
        {
            Log("UI initialization start...");

            #region Embedded package configuration reading
            if (BundlePackageReader.Read())
            {
                Packages = BundlePackageReader.Packages;
                Payloads = BundlePackageReader.Payloads;
            }
            #endregion

            #region Network initialization
            // Captured by the connectivity task and copied to ConnectedToInternet only after
            // WaitAll, so the static is written once, after every task has finished.
            bool isOnline = false;
            // If the platform rejects this protocol set, the error is logged and loading continues
            // with the previous setting.
            try
            {
                // Extra security protocols for servers with strict options (for example VSTO website)
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                        SecurityProtocolType.Tls11 |
                                                        SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException e)
            {
                Log("Error on enabling TLS protocol version.", LogLevel.Error);
                Log("Details: " + e.Message, LogLevel.Error);
            }
            #endregion

            // Overwritten by the uptime task; the default value remains if that task fails.
            Utils.Uptime uptime = new Utils.Uptime();
            var initTasks = new MaybeThreadedWorkerPool(
                msg => Log(msg)
            );

            // Plutôt que d'obtenir à la demande, vérifier les droits maintenant
            // pour réduire le temps d'attente au moment du clic sur installer
            if (Bundle.Command.Action != LaunchAction.Uninstall) {
                // Skipped only for uninstall runs.
                initTasks.ScheduleOrExecute(
                    "authorization retrieval", () =>
                    {
                        Log("Loading user authorizations...");
                        PermissionHelper.Preload();
                    }
                );
            }

            initTasks.ScheduleOrExecute(
                "connectivity check", () =>
                {
                    Log("Checking for internet connectivity.");
                    isOnline = Utils.CheckForInternetConnection();
                }
            );

            initTasks.ScheduleOrExecute(
                "license loading", () =>
                {
                    Log("Loading SLA...");
                    Licenses = LicenseList.GetAvailableLicenses();
                    Log("Found " + Licenses.Count.ToString() + " SLAs.");
                }
            );

            initTasks.ScheduleOrExecute(
                "UI preloading", () =>
                {
                    Log("Loading progress screens...");
                    ProgressScreens = new ProgressScreenCollection(Utils.GetUserLangCode());
                    // A link click on a progress screen is routed to OnProgressScreenClick, which
                    // records telemetry and opens the URL.
                    ProgressScreens.OpenLinkRequested += OnProgressScreenClick;
                    // A manifest read failure is only logged; the collection stays assigned.
                    if (!ProgressScreens.Load(
                        "pack://application:,,,/InstallerUX;component/Resources/ProgressScreens/manifest.json"
                    )) Log("Failed to read progress screens manifest", LogLevel.Error);
                }
            );

            initTasks.ScheduleOrExecute(
                "uptime retrieval", () =>
                {
                    Log("Retrieving system uptime...");
                    uptime = Utils.GetUptime();
                }
            );

            // Blocks until every scheduled task completes, so the locals read below hold their
            // final values.
            initTasks.WaitAll();
            
            ConnectedToInternet = isOnline;
            Log("UI initialization completed.");
            Log("System uptime: " + uptime.System.ToString());
            if (uptime.HasFastBoot) {
                Log("Session uptime: " + uptime.UserSession.ToString());
            }
        }
        
        /// <summary>
        /// Maps Installation and Upgrade to Install, Uninstallation to Uninstall and Repair to
        /// Repair. Any other value, None included, leaves Unknown, which is still passed to the
        /// engine. The operation is stored first because the exit path reads it.
        /// </summary>
        public static void Plan(Operation operation)
        {
            Context.Operation = operation;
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
                default:
                    break;
            }

            Plan(action);
        }

        public static void Plan(LaunchAction action)
        {
            // Recorded before the engine is asked to plan.
            Context.PlannedAction = action;
            Instance.Engine.Plan(action);
        }

        public static void Apply()
        {
            Instance.Engine.Apply(Window);
        }

        public static void CallFromUI(Action action)
        {
            // Invoke is synchronous: a background caller blocks until the UI thread has run the
            // action.
            Dispatcher.Invoke(action);
        }

        public static void ReevaluateCommand(System.Windows.Input.ICommand command)
        {
            // Exact type match: null, other ICommand implementations and subclasses of
            // RelayCommand are all ignored.
            if (command != null && command.GetType() == typeof(RelayCommand))
            {
                CallFromUI(((RelayCommand)command).RaiseCanExecuteChanged);
            }
        }

        public static void ReevaluateAllCommands()
        {
            // Makes WPF re-query CanExecute on commands tracked by CommandManager.
            CallFromUI(System.Windows.Input.CommandManager.InvalidateRequerySuggested);
        }
        
        
        public static void Open(string pathOrUrl)
        {
            Log("Opening " + pathOrUrl);
            Utils.StartProcess(pathOrUrl);
        }

        public static void Log(string message, LogLevel level = LogLevel.Verbose)
        {
            Instance.Engine.Log(level, message);
        }

        /// <summary>
        /// Logged at Error level as one framed block, with the Data entries joined by "; ".
        /// </summary>
        public static void Log(InstallErrorData err)
        {
            Log(
                "--------------------------------------------------" + Environment.NewLine +
                "Met installation error: " + err.Code + Environment.NewLine +
                "Package id: " + err.PackageId + Environment.NewLine +
                "Error type: " + err.Type + Environment.NewLine +
                "Error message: " + err.Message + Environment.NewLine +
                "Error data:" + Environment.NewLine +
                string.Join("; ", err.Data) + Environment.NewLine +
                "--------------------------------------------------" + Environment.NewLine,
                LogLevel.Error
            );
        }

        /// <summary>
        /// Calls are dropped when DEBUG is not defined, and the body is empty, so nothing is logged
        /// in either build.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(string message)
        {
        }

        [Conditional("DEBUG")]
        public static void Debug(object obj)
        {
        }

        // Package handlers

        private void OnDetectPackageBegin(object sender, DetectPackageBeginEventArgs e)
        {
            Log("Retrieving Excel detection results...");
            Excel.Load();
            // Unsubscribes after the first call, so Excel.Load runs once even though the engine
            // raises this event for each package.
            DetectPackageBegin -= OnDetectPackageBegin;
        }

        private void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            // Paired with the Stop in OnApplyComplete, so the chronometer spans the apply phase.
            Telemetry.OperationChronometer.Start();
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Telemetry.OperationChronometer.Stop();
        }
        
        private static void OnProgressScreenClick(string url)
        {
            // Records the click in telemetry before opening the link.
            Telemetry.AddClick(1);
            Open(url);
        }
    }
}
