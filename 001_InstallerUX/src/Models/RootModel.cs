using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUX.Models
{
    /// <summary>
    /// Central state of the setup UI: owns the phase view models, mirrors detection, scope and
    /// install state into the shared bootstrapper context, and reacts to Burn events. Detection
    /// results arrive as Burn events and are merged in OnDetectComplete before any plan is made.
    /// </summary>
    public class RootModel : PropertyNotifyBase
    {
        ICommand mCloseCommand;
        ICommand mMinimizeCommand;

        /// <summary>
        /// Once a related bundle has been reported, related MSI package events stop overriding
        /// DetectState and the installed version.
        /// </summary>
        bool mDetectedBundle = false;    // has the bundle's related detection been performed?
        InstalledState mDetectedState = new InstalledState();    // state deduced from detection data
        InstalledState mReadState = new InstalledState();    // state read from the registry
        bool mCancelled = false;
        /// <summary>
        /// Guards mCancelled, which may be read from a bootstrapper thread while the UI thread sets
        /// it.
        /// </summary>
        object mCancelledLock = new object();
        List<PhaseViewModelBase> mPhaseViewModels;
        PhaseViewModelBase mCurrentPhaseViewModel;
        IViewModel mCurrentViewModel;
        PleaseWaitViewModel mWaitModel = null;
        /// <summary>
        /// LaunchAction.Unknown means "no override", so the command-line action is used.
        /// </summary>
        LaunchAction mOverrideAction = LaunchAction.Unknown;
        /// <summary>
        /// Stays null until OnDetectComplete assigns the merged state; until then InstalledState
        /// falls back to the detected or read record.
        /// </summary>
        private InstalledState _InstalledState;

        /// <summary>
        /// Constructor
        /// </summary>
        public RootModel()
        {
            // First create a "Please wait..." model and use it as initial view
            mWaitModel = new PleaseWaitViewModel();
            // Shown until a phase view model raises Enabled, so the window is never without a view
            // during detection.
            CurrentViewModel = mWaitModel;

            // then create the main phase view model and cancel command
            mPhaseViewModels = new List<PhaseViewModelBase>();
            // Every phase view model receives this model and is watched for Enabled changes;
            // adding a phase here is enough for it to be shown when it enables itself.
            mPhaseViewModels.Add(new CloseExcelViewModel(this));
            mPhaseViewModels.Add(new ErrorViewModel(this));
            mPhaseViewModels.Add(new InstallationViewModel(this));
            mPhaseViewModels.Add(new UpgradeViewModel(this));
            mPhaseViewModels.Add(new MaintenanceViewModel(this));
            mPhaseViewModels.Add(new FeedbackViewModel(this));
            mPhaseViewModels.Add(new ProgressViewModel(this));
            mPhaseViewModels.Add(new EndViewModel(this));
            // we also need to be informed when the current phase VM changes
            mPhaseViewModels.ForEach(
                viewModel => viewModel.PropertyChanged +=
                    new PropertyChangedEventHandler(OnPhaseViewModelPropertyChanged)
                );

            // Attach to all needed bootstrapper events
            XLSTATBA bootstrapper = XLSTATBA.Instance;
            bootstrapper.DetectBegin += OnDetectBegin;
            bootstrapper.DetectPackageComplete += OnDetectPackageComplete;
            bootstrapper.DetectRelatedMsiPackage += OnDetectedRelatedMsiPackage;
            bootstrapper.DetectRelatedBundle += OnDetectedRelatedBundle;
            bootstrapper.DetectComplete += OnDetectComplete;
            bootstrapper.ResolveSource += OnResolveSource;
            bootstrapper.Error += OnError;
            bootstrapper.PlanComplete += OnPlanComplete;

            ExcelProcess = new RunningExcelProcess();
            // Re-raises the process IsRunning change as ExcelProcessIsRunning, so bindings on this
            // model refresh.
            PropagateChanges(ExcelProcess, "IsRunning", "ExcelProcessIsRunning");
        }

        /// <summary>
        /// Whether the current view has declared itself embedded in the UI.
        /// </summary>
        public bool IsViewEmbedded
        {
            get
            {
                // With no view yet, the layout is treated as embedded.
                if (mCurrentViewModel == null)
                    return true;
                return mCurrentViewModel.Embedded;
            }
        }

        /// <summary>
        /// The current ViewModel, whose data template is displayed by the UI.
        /// </summary>
        public IViewModel CurrentViewModel
        {
            get
            {
                return mCurrentViewModel;
            }
            private set
            {
                // IsViewEmbedded depends on the current view, so its change is raised together.
                Set(ref mCurrentViewModel, value, "CurrentViewModel", "IsViewEmbedded");
            }
        }

        /// <summary>
        /// The ViewModel for the main current installer phase, set when enabled.
        /// Note that this VM may be temporarily interrupted by a contextual one;
        /// use CurrentViewModel to determine the phase view model for display.
        /// </summary>
        public PhaseViewModelBase CurrentPhaseViewModel
        {
            get
            {
                return mCurrentPhaseViewModel;
            }
            private set
            {
                Set(ref mCurrentPhaseViewModel, value, "CurrentPhaseViewModel");
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (mCloseCommand == null)
                    mCloseCommand = new RelayCommand(
                        (p) => { XLSTATBA.View.Close(); }
                        );
                return mCloseCommand;
            }
        }

        public ICommand MinimizeCommand
        {
            get
            {
                if (mMinimizeCommand == null)
                    mMinimizeCommand = new RelayCommand(
                        (p) => { XLSTATBA.View.WindowState = WindowState.Minimized; }
                        );
                return mMinimizeCommand;
            }
        }

        /// <summary>
        /// The last error stored into the current model state, or Error.None.
        /// </summary>
        public Error LastError
        {
            get
            {
                return XLSTATBA.Context.Error;
            }
            private set
            {
                // Writes and notifies only on an actual change, so repeated errors raise no extra
                // events.
                if (XLSTATBA.Context.Error != value)
                {
                    XLSTATBA.Context.Error = value;    // Store it only if different
                    OnPropertyChanged("LastError");
                }
            }
        }

        public string Version
        {
            get
            {
                // Always the running bundle's version, not the installed one.
                return XLSTATBA.Bundle.Version.ToString();
            }
        }

        public Version InstalledVersion
        {
            get
            {
                // If detection found something, use that value
                if (mDetectedState.Version != null)
                    return mDetectedState.Version;

                // Otherwise use the current bundle version, assuming there was no conflict
                if (DetectState == DetectionState.Same)
                    return XLSTATBA.Bundle.Version;

                return null;    // Otherwise return null, which means "we don't know"
            }
            set
            {
                // Writes straight into the detection record, so this value feeds DeduceState.
                Set(ref mDetectedState.Version, value, "InstalledVersion");
            }
        }

        public InstalledState InstalledState
        {
            get
            {
                if (_InstalledState != null)    // set at the end of OnDetectComplete based on what we have
                    return _InstalledState;

                // An invalid detection record means detection was cut short, for example by a
                // downgrade, so the registry record is used instead.
                if (mDetectedState == null || !mDetectedState.IsValid())    // detection was stopped early
                    return mReadState;

                return mDetectedState;
            }
            private set
            {
                Set(ref _InstalledState, value, "InstalledState");
            }
        }

        public DetectionState DetectState
        {
            get
            {
                return XLSTATBA.Context.DetectState;
            }
            set
            {
                if (XLSTATBA.Context.DetectState != value)
                {
                    // The value lives in the shared context, so other components see the change at
                    // once; the log keeps a trail of the transitions.
                    XLSTATBA.Context.DetectState = value;
                    XLSTATBA.Log("Detection state changed to " + value, LogLevel.Verbose);
                    OnPropertyChanged("DetectState");
                }
            }
        }

        public InstallationState InstallState
        {
            get
            {
                return XLSTATBA.Context.InstallState;
            }
            set
            {
                if (XLSTATBA.Context.InstallState != value)
                {
                    XLSTATBA.Context.InstallState = value;
                    XLSTATBA.Log("Installation state changed to " + value, LogLevel.Verbose);
                    OnPropertyChanged("InstallState");
                }
            }
        }

        public LaunchAction LaunchAction
        {
            get
            {
                // The command-line action applies until something assigns an override.
                if (mOverrideAction == LaunchAction.Unknown)
                    return XLSTATBA.Bundle.Command.Action;
                else
                    return mOverrideAction;
            }
            set
            {
                this.Set(ref mOverrideAction, value, "LaunchAction");
            }
        }

        /// <summary>
        /// Whether the bundle should be installed per user or per machine.
        /// The bundle's value may change during processing to try to match the detected scope.
        /// </summary>
        public bool InstallPerUser
        {
            get
            {
                return XLSTATBA.Bundle.InstallPerUser;
            }
            set
            {
                // The context scope and the bundle flag are kept in step; both change only when
                // the value differs.
                if (value != XLSTATBA.Bundle.InstallPerUser)
                {
                    XLSTATBA.Context.InstallScope = value ? InstallScope.PerUser : InstallScope.PerMachine;
                    XLSTATBA.Bundle.InstallPerUser = value;
                    OnPropertyChanged("InstallPerUser");
                }
            }
        }

        /// <summary>
        /// Monitored Excel process object.
        /// </summary>
        public RunningExcelProcess ExcelProcess { get; private set; }

        /// <summary>
        /// Whether one or more excel processes are running.
        /// </summary>
        public bool ExcelProcessIsRunning
        {
            get
            {
                return ExcelProcess.IsRunning;
            }
        }

        /// <summary>
        /// Whether the installation was canceled.
        /// </summary>
        public bool MustCancel
        {
            get
            {
                // The getter and setter take the same lock, so a cancel request is never read
                // half-set.
                lock (mCancelledLock)
                {
                    return mCancelled;
                }
            }
            set
            {
                lock (mCancelledLock)
                {
                    // Set returns true only on change, so the cancel is logged once, when it turns
                    // on.
                    if (Set(ref mCancelled, value, "MustCancel") && value)
                    {
                        XLSTATBA.Log("Will cancel the installation...", LogLevel.Verbose);
                    }
                }
            }
        }

        /// <summary>
        /// To be called when the main window is closed.
        /// Informs the bootstrapper that the installation was canceled if needed,
        /// or shuts down the application for other states.
        /// </summary>
        public void HandleViewClosed()
        {
            // We must cancel in those states
            if (InstallState >= InstallationState.Planning && InstallState <= InstallationState.Applying)
            {
                // From planning through apply an engine callback will pick the cancel up, so
                // closing only marks it. Other states simply end the dispatcher.
                MustCancel = true;
            }
            else
            {
                XLSTATBA.Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Display the specified error message in an error screen.
        /// </summary>
        /// <param name="error">The error to show.</param>
        public void HandleError(Error error)
        {
            // Success and any value ordered below it are ignored, so callers can pass any result
            // code.
            if (error <= Error.None)
                return;

            InstallState = InstallationState.Failed;
            LastError = error;

            // Silent runs have no error screen to show, so they exit with the error kept in the
            // context.
            if (XLSTATBA.Bundle.IsSilent)
            {
                // Just exit for silent modes
                XLSTATBA.Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Activates a contextual model once.
        /// </summary>
        /// <param name="model">View model to activate.</param>
        public void BindContextualModel(IViewModel model)
        {
            // A null model is ignored, and rebinding the current model raises no change.
            if (model == null)
                return;

            if (CurrentViewModel != model)
                CurrentViewModel = model;
        }

        /// <summary>
        /// Activates a contextual chain.
        /// </summary>
        /// <param name="chain">Chain of contextual view models to activate.</param>
        /// <param name="before">Phase or contextual model to activate before the chain start.</param>
        /// <param name="after">Phase or contextual model to activate after the chain end.</param>
        public void BindContextualViewModelsChain(ItemChain<ContextualViewModelBase> chain, IViewModel before = null, IViewModel after = null)
        {
            // If the chain cannot advance, nothing is subscribed or shown, and the current view
            // stays.
            if (!chain.CommandNext.CanExecute(null))
                return;

            // force re-evaluation of Next button
            chain.ItemAdded += (_, __) => XLSTATBA.ReevaluateCommand(chain.CommandNext);

            // point views back to the embedded chain instead of the phase viewmodel
            chain.ItemChanged += (_, newItem) => BindContextualModel(newItem);

            // return to the main views if we come back to the start of the chain
            chain.OriginReached += (sender, e) => UnbindContextualModel(before);
            // Null before or after values fall back to the current phase view model through
            // UnbindContextualModel.
            chain.EndReached += (sender, e) => UnbindContextualModel(after);

            // let's start
            chain.CommandNext.Execute(null);
        }

        /// <summary>
        /// Reverts a contextual model.
        /// </summary>
        public void UnbindContextualModel(IViewModel returnTo = null)
        {
            // With no target given, the phase view model is restored, and only if it is not
            // already shown.
            if (returnTo != null)
                CurrentViewModel = returnTo;
            else if (CurrentViewModel != CurrentPhaseViewModel)
                CurrentViewModel = CurrentPhaseViewModel;
        }

        /// <summary>
        /// Computes the default installation folder.
        /// Depends on the install scope and the current Excel architecture(s).
        /// </summary>
        /// <param name="for32bit">If true, returns the appropriate folder for the 32-bit add-in.</param>
        /// <returns></returns>
        public string GetDefaultInstallFolder(bool for32bit)
        {
            // Per-user installs use a single folder whatever Excel's bitness.
            if (InstallPerUser)
            {
                // no need to bother with bitness in per-user mode (AppData is accessed via environment variable)
                return XLSTATBA.Bundle.DefaultPerUserInstallFolder;
            }

            // When both Excel bitnesses are present, each add-in gets its own folder, chosen by
            // for32bit.
            if (XLSTATBA.Excel.IsMixedBitness)
            {
                if (!for32bit)
                    return XLSTATBA.Bundle.DefaultInstallFolderX64; // might happen to be the same
                else
                    return XLSTATBA.Bundle.DefaultInstallFolderX86;
            }
            else
            {
                // Either all Excel copies are 64-bit, or we are on a 64-bit system
                // where Excel may or may not be installed at all.
                // In that situation, we prefer the 64-bit folder if Excel exists
                // in that bitness.
                if (XLSTATBA.Bundle.IsSystem64bit && XLSTATBA.Excel.HasExcel(ExcelDetection.Bitness.X64))
                    return XLSTATBA.Bundle.DefaultInstallFolderX64;
                else
                    return XLSTATBA.Bundle.DefaultInstallFolderX86;
            }
        }

        /// <summary>
        /// Should be called at the completion of detection, once the initial "detection scope" is known.
        /// Tries to resolve conflicts and switch the bundle scope to match the detected scope when necessary.
        /// </summary>
        /// <returns>The updated install scope value.</returns>
        InstallScope AdaptInstallScope()
        {
            XLSTATBA.Log("Checking installation scope...", LogLevel.Verbose);
            // NotSet leaves the bundle scope unchanged; otherwise the bundle is switched to
            // the scope already on disk so the upgrade or removal acts on the same install.
            var installScope = InstalledState.Scope;
            if (installScope != InstallScope.NotSet)
            {
                XLSTATBA.Log("Found scope: " + installScope, LogLevel.Verbose);

                if (InstallPerUser && installScope == InstallScope.PerMachine)
                {
                    InstallPerUser = false;
                }
                else if (!InstallPerUser && installScope == InstallScope.PerUser)
                {
                    InstallPerUser = true;
                }
            }

            return installScope;
        }

        /// <summary>
        /// Should be called at the completion of detection, once the initial "detection scope" is known.
        /// Tries to resolve conflicts and switch the bundle installation folder to match the detected one when necessary.
        /// </summary>
        /// <returns>The updated install folder.</returns>
        string AdaptInstallFolder()
        {
            XLSTATBA.Log("Checking installation folder...", LogLevel.Verbose);
            string folder = XLSTATBA.Bundle.InstallFolder;
            // A folder already set on the bundle, for example from the command line, is never
            // replaced.
            if (string.IsNullOrEmpty(folder))
            {
                if (InstalledState.InstallationDetected && !String.IsNullOrEmpty(InstalledState.Folder))
                {
                    folder = InstalledState.Folder;
                    XLSTATBA.Log("Installation folder detected: " + folder, LogLevel.Verbose);
                }
                else
                {
                    // Passing true asks for the 32-bit folder; this differs from it only when both
                    // Excel bitnesses are present.
                    folder = GetDefaultInstallFolder(true);
                    XLSTATBA.Log("Using default installation folder: " + folder, LogLevel.Verbose);
                }

                XLSTATBA.Bundle.InstallFolder = folder;
            }

            return folder;
        }

        /// <summary>
        /// Generates an installed state record based on installer detection and registry reading.
        /// When values are conflicting, prefers detection data, and per-machine.
        /// </summary>
        /// <param name="detected">Detection data.</param>
        /// <param name="read">Factory-read registry data.</param>
        /// <returns>The resulting deducted state record.</returns>
        static InstalledState DeduceState(InstalledState detected, InstalledState read)
        {
            // Each field prefers the detected value, or the detected result when true, and falls
            // back to the registry value when detection gave none.
            var s = new InstalledState();

            // Product version (detected prevails because it goes hand in hand with the package type/ID)
            s.InstallationDetected = detected.InstallationDetected || read.InstallationDetected;

            // Folder (if detected not empty, use detected, otherwise better than nothing)
            s.Folder = !String.IsNullOrEmpty(detected.Folder) ? detected.Folder : read.Folder;

            // Bitness (use detection data when there is one)
            if (detected.Platform == InstallPlatform.X64 || detected.Platform == InstallPlatform.X86)
                s.Platform = detected.Platform;
            else
                s.Platform = read.Platform;

            // UWP installation (if detected by setup, use this data, otherwise better than nothing)
            s.InstalledForUwp = detected.InstalledForUwp || read.InstalledForUwp;

            // Scope (use detection data when there is one, e.g. not on unelevated admin installations)
            if (detected.Scope == InstallScope.PerMachine || detected.Scope == InstallScope.PerUser)
                s.Scope = detected.Scope;
            else
                s.Scope = read.Scope;

            // Version (detected prevails because it goes hand in hand with the package type/ID)
            s.Version = detected.Version != null ? detected.Version : read.Version;

            return s;
        }

        void OnPhaseViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Enabled drives navigation; other phase properties are ignored.
            if (e.PropertyName != "Enabled")
                return;

            var viewModel = (PhaseViewModelBase)sender;
            if (viewModel.Enabled)
            {
                // The phase that enables itself becomes the current phase and the view at once,
                // replacing any contextual view.
                CurrentPhaseViewModel = viewModel;
                CurrentViewModel = viewModel;
            }
            else if (CurrentViewModel == viewModel)
            {
                // The wait screen is shown only when the phase being disabled is the one
                // displayed.
                CurrentViewModel = mWaitModel;
            }
        }

        /// <summary>
        /// DetectBegin should always be followed by zero or more DetectRelated*Package events,
        /// followed by zero or more DetectRelatedBundle events, and then DetectComplete.
        /// </summary>
        void OnDetectBegin(object sender, DetectBeginEventArgs e)
        {
            // Detection may be aborted by downgrade detection, in which case package detection
            // will not be performed and detect state will be left as "Unknown". So we try to
            // deduce version-related detect state at this early point, to make sure the UI
            // won't show "contextual" buttons with reference to the current version.
            DetectState = e.Installed ? DetectionState.Same : DetectionState.Absent;

            // Try to guess the (bundle) installed version at this point, if available
            if (e.Installed)
                mDetectedState.Version = XLSTATBA.Bundle.Version;

            // Cleared so no action planned in an earlier pass survives a new detection.
            XLSTATBA.Context.PlannedAction = LaunchAction.Unknown;
        }

        void OnDetectedRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            switch (e.Operation)
            {
                case RelatedOperation.Downgrade:
                    // for downgrades, we get a status call on the bundle, not on the detected package.
                    DetectState = DetectionState.Older;
                    break;
                case RelatedOperation.MinorUpdate:
                case RelatedOperation.MajorUpgrade:
                    DetectState = DetectionState.Newer;
                    break;
                // A same-version, upgrade-type bundle while nothing was found yet counts as a
                // conflict; any other None report leaves DetectState unchanged.
                case RelatedOperation.None:
                    // for same version, we get it on the bundle for some reason (bug?)...
                    if (DetectState == DetectionState.Absent && e.Version == XLSTATBA.Bundle.Version &&
                        e.RelationType == RelationType.Upgrade)
                    {
                        // but it's a conflict unless we know for sure that it's the same bundle
                        DetectState = DetectionState.Conflict;
                    }
                    // ...but in some other cases the bundle detection event is not reliable at all,
                    //    as can be the case when downgrading to an older test version which erroneously
                    //    has the same upgrade code as the current one.
                    break;
            }

            // Store version in any case, since "same version" situation can occur
            // if the detection process did not perfom package detections...
            InstalledVersion = e.Version;

            mDetectedBundle = true;    // remember we have those results
        }

        void OnDetectedRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            // Install facts are recorded only for packages with this prefix, and the first folder
            // found is kept.
            if (e.PackageId.StartsWith("Msi.XLSTAT"))
            {
                mDetectedState.InstallationDetected = true;
                if (e.PackageId == "Msi.XLSTATuwp")
                {
                    mDetectedState.InstalledForUwp = true;
                }
                else
                {
                    // Package IDs without "x64" are taken as X86.
                    mDetectedState.Platform = e.PackageId.Contains("x64") ? InstallPlatform.X64 : InstallPlatform.X86; // should match new package type
                    mDetectedState.Scope = e.PerMachine ? InstallScope.PerMachine : InstallScope.PerUser;
                    if (String.IsNullOrEmpty(mDetectedState.Folder))
                        mDetectedState.Folder = Utils.GetInstallationFolder(e.ProductCode, "{6D7533C8-961C-45ED-9A58-3BC70668A7F9}");
                }
            }

            // Bundle results take priority; the rest below applies only when no related bundle was
            // reported.
            if (mDetectedBundle)
                return;

            // Some scenarios may have related MSI upgrades without any related bundle...
            // Detect it here for safety!
            switch (e.Operation)
            {
                case RelatedOperation.Downgrade:
                    DetectState = DetectionState.Older;
                    break;
                case RelatedOperation.MinorUpdate:
                case RelatedOperation.MajorUpgrade:
                    DetectState = DetectionState.Newer;
                    break;
                case RelatedOperation.None:
                    break;
            }

            // Only packages with this prefix set the bundle scope, from the related package's
            // per-machine flag.
            if (e.PackageId.StartsWith("Msi.XLSTATx"))
            {
                // update install scope
                InstallPerUser = !e.PerMachine;
            }

            InstalledVersion = e.Version;
        }

        void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // look for same version for detection pass
            if (DetectState != DetectionState.Same)
                return;

            if (e.State != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present)
                return;

            if (e.PackageId.StartsWith("Msi.XLSTAT"))
            {
                // Remember we found something
                mDetectedState.InstallationDetected = true;

                if (e.PackageId == "Msi.XLSTATuwp")
                {
                    mDetectedState.InstalledForUwp = true;
                    // UWP packages carry no platform, scope or folder, so the rest of this record
                    // is left unset.
                    return;
                }

                mDetectedState.Platform = e.PackageId.Contains("x64") ? InstallPlatform.X64 : InstallPlatform.X86; // should match new package type

                // Try to determine the scope (only available on Win7+)
                if (e.PackageId.EndsWith(".User"))
                {
                    mDetectedState.Scope = InstallScope.PerUser;
                }
                else if (e.PackageId.EndsWith(".Machine") || e.PackageId.EndsWith("x86") || e.PackageId.EndsWith("x64"))
                {
                    mDetectedState.Scope = InstallScope.PerMachine;
                }

                // Keep track of the installation directory, if we don't already have it.
                if (String.IsNullOrEmpty(mDetectedState.Folder) && XLSTATBA.Packages != null)
                {
                    // try to find the matching package descriptor
                    var package = XLSTATBA.Packages.Find(p => p.PackageId == e.PackageId);
                    if (package != null)
                    {
                        mDetectedState.Folder = Utils.GetInstallationFolder(package.ProductCode, "{6D7533C8-961C-45ED-9A58-3BC70668A7F9}");
                    }
                }
            }
        }

        void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            try
            {
                // If packages were detected, detected state should be updated: if not we must use the read state.
                XLSTATBA.Bundle.ReadState(mReadState);
                XLSTATBA.Log("Read state: " + mReadState, LogLevel.Verbose);    // based on registry factory records

                XLSTATBA.Log("Detected state: " + mDetectedState, LogLevel.Verbose);    // based on actual packages

                // Set before the branches below, since AdaptInstallScope, AdaptInstallFolder and
                // the error checks all read InstalledState.
                InstalledState = DeduceState(mDetectedState, mReadState);
                XLSTATBA.Log("Final state: " + InstalledState, LogLevel.Verbose);    // combination of both, attempt to prevail by detected data

                if (XLSTATBA.Bundle.Command.Action == LaunchAction.Uninstall)
                {
                    // This is an automatic uninstall. Plan it directly unless the full UI is shown.
                    if (XLSTATBA.Bundle.Command.Display != Display.Full)
                    {
                        XLSTATBA.Log("Invoking automatic uninstall plan.", LogLevel.Verbose);
                        XLSTATBA.Plan(Operation.Uninstallation);
                    }
                }
                else if (Hresult.Succeeded(e.Status))
                {
                    // The scope must be fixed before the requirement checks and before the folder
                    // is chosen, since the default folder depends on it.
                    AdaptInstallScope();    // fix the scope early if necessary

                    // Check for requirements
                    XLSTATBA.Log("Checking BELRODEX installation requirements...", LogLevel.Verbose);
                    Requirements.CheckErrors();
                    // Warnings apply only to fresh installs and are passed to telemetry.
                    if (DetectState == DetectionState.Absent)
                    {
                        XLSTATBA.Log("Checking for troublesome situations...", LogLevel.Verbose);
                        Requirements.CheckWarnings();
                        XLSTATBA.Telemetry.SetWarningList(Requirements.Warnings);
                    }

                    // Check for errors and if pertinent, automatically prepare a plan for non-interactive modes
                    if (Requirements.Result != Error.None)
                    {
                        HandleError(Requirements.Result);
                    }
                    else if (DetectState == DetectionState.Older)
                    {
                        // block downgrades
                        XLSTATBA.Log("Detected illegal downgrade attempt.", LogLevel.Error);
                        HandleError(Error.DowngradeDetected);
                    }
                    else if (DetectState == DetectionState.Newer && !InstalledState.InstallationDetected)
                    {
                        // we know nothing about the currently installed version, can't upgrade
                        XLSTATBA.Log("Found no install info in upgrade scenario.", LogLevel.Error);
                        HandleError(Error.NoPreviousInstallInfo);
                    }
                    else if (DetectState == DetectionState.Conflict)
                    {
                        // block conflicting installations
                        XLSTATBA.Log("Found conflict with currently installed version.", LogLevel.Verbose);
                        HandleError(Error.InstalledVersionConflict);
                    }
                    else if (XLSTATBA.Bundle.Command.Display != Display.Full)
                    {
                        // no UI: plan automatically
                        XLSTATBA.Log("Invoking automatic plan for non-interactive mode.", LogLevel.Verbose);
                        LaunchAction action = XLSTATBA.Bundle.Command.Action;
                        XLSTATBA.Context.Operation = Utils.GuessOperation(action);
                        XLSTATBA.Plan(action);
                    }
                    else
                    {
                        // preselect the install scope: if we don't have any, prefer per-user to avoid dealing with permissions and to avoid over-installs
                        if (DetectState == DetectionState.Absent && !InstallPerUser && Utils.IsW7Plus())
                        {
                            // Casting to bool throws if CurrentUserIsAdmin is null; the catch
                            // below logs it and skips the rest of this step.
                            if ((bool)PermissionHelper.CurrentUserIsAdmin && XLSTATBA.PerUserInstalls.HasValues())
                            {
                                XLSTATBA.Log("Preselecting per-user mode: other users already installed the software.", LogLevel.Verbose);
                                InstallPerUser = true;
                            }
                            else if (!(bool)PermissionHelper.CurrentUserIsAdmin && !XLSTATBA.Excel.HasExcelFromStore())
                            {
                                XLSTATBA.Log("Preselecting per-user mode: user is not an admin.", LogLevel.Verbose);
                                InstallPerUser = true;
                            }
                        }
                    }

                    // In any case, we can now fix the install folder if necessary
                    AdaptInstallFolder();
                }
                else
                {
                    XLSTATBA.Log("Detection failed.", LogLevel.Error);
                    InstallState = InstallationState.Failed;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the screen still leaves the detecting
                // state below.
                XLSTATBA.Log("Exception during detection processing: " + ex.Message, LogLevel.Verbose);
            }

            // Raised only, never lowered, so a Failed state set above or by HandleError is kept.
            if (InstallState < InstallationState.Waiting)
                InstallState = InstallationState.Waiting;

            // Commands whose CanExecute depends on detection results are refreshed now that those
            // results are final.
            XLSTATBA.ReevaluateAllCommands();
        }

        void OnResolveSource(object sender, ResolveSourceEventArgs e)
        {
            // Downloads only when the local file is missing and a download URL exists; otherwise
            // Burn's default result stands.
            if (!File.Exists(e.LocalSource) && !String.IsNullOrEmpty(e.DownloadSource))
            {
                // only set the download page if we know where to download from (ie. web install only)
                XLSTATBA.Log("Will download " + e.PackageOrContainerId + " from " + e.DownloadSource, LogLevel.Verbose);
                e.Result = Result.Download;
            }
        }

        void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (Hresult.Succeeded(e.Status))
            {
                // For safety, unregister the current user install record just before the install is applied...
                if (InstalledState.Scope == InstallScope.PerUser && XLSTATBA.Context.PlannedAction == LaunchAction.Uninstall)
                {
                    // The name is captured now, so the deferred action removes the record of the
                    // user who ran the setup.
                    string usr = System.Environment.UserName;
                    if (XLSTATBA.PerUserInstalls.Contains(usr))
                    {
                        // We need to do that on final success.
                        XLSTATBA.Log("Planning removal of per-user install record.", LogLevel.Verbose);
                        // Deferred to overall success, so a failed uninstall keeps the user's
                        // install record.
                        XLSTATBA.FinalActions.PushBack(FinalActionScheduler.ExecuteOn.Success, _ => {
                            XLSTATBA.Log("Removing current user install record.", LogLevel.Verbose);
                            XLSTATBA.PerUserInstalls.Remove(usr, true);
                        });
                    }
                }

                // Set before Apply, so HandleViewClosed treats a close during apply as a cancel.
                InstallState = InstallationState.Applying;
                XLSTATBA.Apply();
            }
            else
            {
                XLSTATBA.Log("Plan failed.", LogLevel.Verbose);
                InstallState = InstallationState.Failed;
            }
        }

        void OnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            XLSTATBA.Log("Detected package installation error.", LogLevel.Verbose);
            var error = new InstallErrorData();
            error.Code = e.ErrorCode;
            // Copied into a new list so the stored record does not share Burn's collection.
            error.Data = new List<string>(e.Data);
            error.PackageId = e.PackageId;
            error.Message = e.ErrorMessage;
            error.Type = e.ErrorType.ToString();
            XLSTATBA.Log(error);
            // Every package error is kept, not only the last one, for the report.
            XLSTATBA.Context.ErrorsData.Add(error);
        }
    }
}
