using InstallerUX.Localization;
using InstallerUX.UI;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace InstallerUX.Models
{
   /// <summary>
   /// A view-model that provides data for a running installation process, how much progress was made and if there are any
   /// blocking applications (e.g. Excel being open).
   /// </summary>
   class ProgressViewModel : PhaseViewModelBase
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="rootModel">Reference to the root model underlying all the view models.</param>
      public ProgressViewModel(RootModel rootModel)
      {
         // The model subscribes to the bootstrapper events in the constructor. It therefore has to
         // exist before the apply phase begins, or early progress and files-in-use callbacks go
         // unhandled.
         mRootModel = rootModel;
         mRootModel.PropertyChanged += OnMainPropertyChanged;

         // The event starts unsignalled, so the files-in-use handler blocks until the user clicks
         // Retry or Cancel.
         mBlockingAppWaiter = new ManualResetEvent(false);

         XLSTATBA instance = XLSTATBA.Instance;
         instance.ApplyPhaseCount        += OnApplyPhaseCount;
         instance.ExecuteMsiMessage      += OnExecuteMsiMessage;
         instance.ExecuteProgress        += OnExecuteProgress;
         instance.Progress               += OnProgress;
         instance.CacheAcquireProgress   += OnCacheAcquireProgress;
         instance.CacheComplete          += OnCacheComplete;
         instance.ExecuteFilesInUse      += OnExecuteFilesInUse;
         instance.ExecutePackageBegin    += OnExecutePackageBegin;
         instance.ExecutePackageComplete += OnExecutePackageComplete;
      }

      /// <summary>
      /// Handles property change events from the main view-model.
      /// </summary>
      /// <param name="sender">The model raising the event.</param>
      /// <param name="e">The event details.</param>
      public void OnMainPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "DetectState" || e.PropertyName == "InstallState" || e.PropertyName == "LastError")
            OnPropertyChanged("Enabled");
      }

      /// <summary>
      /// Tells whether or not this view is encapsulated within an HTML page.
      /// </summary>
      public override bool Embedded
      {
         get { return false; }
      }

      /// <summary>
      /// Tells whether or not the user may interact with this view.
      /// </summary>
      public override bool Enabled
      {
         get { return mRootModel.LastError == Error.None && mRootModel.InstallState == InstallationState.Applying; }
      }

      /// <summary>
      /// Holds the currently displayed screen.  Note that rotation is done implicitly upon request.
      /// </summary>
      public ProgressScreen CurrentScreen
      {
         get
         {
            // Start image-rotation timer on-demand when the UI requests an image.
            if (mScreenTimer == null)
            {
               // Don't even bother setting the timer if there aren't any screens to display...
               if (XLSTATBA.ProgressScreens == null)
                  return null;
               mScreenTimer = new Timer(UpdateImage, null, 0, IMAGE_ROTATION_TIMEOUT);
            }
            return mCurrentScreen;
         }
         private set
         {
            if (mCurrentScreen != value)
            {
               mCurrentScreen = value;
               OnPropertyChanged("CurrentScreen");
            }
         }
      }

      /// <summary>
      /// Holds the overall progress of the phase.
      /// </summary>
      public int Progress
      {
         get { return mProgress;  }
         set
         {
            if (mProgress != value)
            {
               mProgress = value;
               OnPropertyChanged("Progress");
            }
         }
      }

      /// <summary>
      /// Encapsulates the action of clicking on the "Retry" button when a blocking application is detected.
      /// </summary>
      public ICommand RetryCommand
      {
         get
         {
            if (mRetryCommand == null)
               mRetryCommand = new RelayCommand(param => { mBlockingAppChoice = Result.Retry; if (mBlockingAppWaiter != null) mBlockingAppWaiter.Set(); });
            return mRetryCommand;
         }
      }

      /// <summary>
      /// Encapsulates the action of clicking on the "Cancel" button when a blocking application is detected.
      /// </summary>
      public ICommand CancelCommand
      {
         get
         {
            if (mCancelCommand == null)
               mCancelCommand = new RelayCommand(param => { mBlockingAppChoice = Result.Cancel; if (mBlockingAppWaiter != null) mBlockingAppWaiter.Set(); });
            return mCancelCommand;
         }
      }

      /// <summary>
      /// Has there been any files-in-use messages?  These would indicate that Excel or some other blocking application has been started
      /// after the user has clicked "OK" during the pre-checks.
      /// </summary>
      public bool HasBlockingApplications
      {
         get { return mBlockingApps != null && mBlockingApps.Count > 0;  }
      }

      /// <summary>
      /// What are the blocking applications, i.e. the files that are in use?
      /// </summary>
      public ObservableCollection<string> BlockingApplications
      {
         get { return mBlockingApps; }

         private set
         {
            if (mBlockingApps != value)
            {
               mBlockingApps = value;
               OnPropertyChanged("BlockingApplications");
               OnPropertyChanged("HasBlockingApplications");
            }
         }
      }

      /// <summary>
      /// Holds the phase description in use.
      /// </summary>
      public string Message
      {
         get
         {
            // An empty or whitespace message means "no package running". The operation-specific
            // initializing text is then filled in lazily and cached in mMessage.
            if (string.IsNullOrWhiteSpace(mMessage))
            {
               switch (XLSTATBA.Context.Operation)
               {
                  case Operation.Uninstallation:
                     mMessage = UIStrings.textInitializingUninstall;
                     break;
                  case Operation.Repair:
                     mMessage = UIStrings.textInitializingRepair;
                     break;
                  case Operation.Upgrade:
                     mMessage = UIStrings.textInitializingUpdate;
                     break;
                  case Operation.Installation:
                  default:
                     mMessage = UIStrings.textInitializing;
                     break;
               }
            }
            return mMessage;
         }
         set
         {
            if (mMessage != value)
            {
               mMessage = value;
               OnPropertyChanged("Message");
            }
         }
      }

      /// <summary>
      /// Sets up the next screen display.
      /// </summary>
      /// <param name="obj">The object that was passed to the Timer constructor that called this function.</param>
      void UpdateImage(object obj)
      {
         if (XLSTATBA.ProgressScreens == null)
            return;

         CurrentScreen = XLSTATBA.ProgressScreens.NextAvailable(XLSTATBA.Context.Operation);
      }


      void OnApplyPhaseCount(object sender, ApplyPhaseCountArgs e)
      {
         // Progress is divided by this count. Until the engine reports it, the count is 0, and any
         // progress callback before then would divide by zero.
         mPhasesCount = e.PhaseCount;
      }

      void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
      {
         // The package id is stored on the context before the message is built.
         XLSTATBA.Context.LastPackageId = e.PackageId;

         // Try to find a package's description
         var description = "";
         if (XLSTATBA.Packages != null)
         {
            foreach (var package in XLSTATBA.Packages)
            {
               if (package.PackageId == e.PackageId)
               {
                  description = package.Description;
                  break;
               }
            }
         }

         // Select appropriate message prefix
         var messagePrefix = "";
         switch (XLSTATBA.Context.Operation)
         {
            case Operation.Uninstallation: messagePrefix = UIStrings.textUninstalling;  break;
            case Operation.Repair:         messagePrefix = UIStrings.textRepairing;     break;
            case Operation.Upgrade:        messagePrefix = UIStrings.textUpdating;      break;
            case Operation.Installation:
            default:                       messagePrefix = UIStrings.textInstalling;    break;
         }

         // If no matching package entry exists, or its description is blank, the raw package id is
         // shown instead.
         if (String.IsNullOrWhiteSpace(description))
            description = e.PackageId;

         // Set overall phase description
         Message = String.Format(messagePrefix, description);

         // Cancel if cancelled.
         if (mRootModel.MustCancel)
         {
            // Setting Cancel asks the engine to stop. Shutting down the dispatcher also closes the
            // UI.
            e.Result = Result.Cancel;
            XLSTATBA.Dispatcher.InvokeShutdown();
         }
      }

      void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
      {
         // Clearing the message makes the Message getter fall back to the operation's initializing
         // text.
         Message = "";

         // Cancel if cancelled.
         if (mRootModel.MustCancel)
         {
            e.Result = Result.Cancel;
            XLSTATBA.Dispatcher.InvokeShutdown();
         }
      }

      void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
      {
         // Display caching progress in addition to installation progress.
         lock (this)
         {
            // Only the payload with this exact id gets the download message. Other payloads keep
            // whatever message is current.
            if (e.PayloadId == "Exe.R")
               Message = String.Format(UIStrings.textDownloading, "R");
            mCacheProgress = e.OverallPercentage;
            // Cache and execute percentages are each 0–100, and their sum is split over the
            // phases. For example, with 2 phases, cache 100 and execute 40, the result is 140/2 =
            // 70. The lock keeps the two halves consistent across engine threads.
            Progress = (mCacheProgress + mExecuteProgress) / mPhasesCount;
         }

         // Cancel if cancelled.
         if (mRootModel.MustCancel)
         {
            e.Result = Result.Cancel;
            XLSTATBA.Dispatcher.InvokeShutdown();
         }
      }

      void OnCacheComplete(object sender, CacheCompleteEventArgs e)
      {
         lock (this)
         {
            Message = "";
            // The cache half is pinned at 100 so it counts in full, even if the last acquire
            // callback reported less.
            mCacheProgress = 100;
            Progress = (mCacheProgress + mExecuteProgress) / mPhasesCount;
         }
      }

      void OnProgress(object sender, ProgressEventArgs e)
      {
         // Cancel if cancelled.
         if (mRootModel.MustCancel)
         {
            e.Result = Result.Cancel;
            XLSTATBA.Dispatcher.InvokeShutdown();
         }
      }

      void OnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
      {
         // During an uninstall, files-in-use messages are ignored and keep the default result,
         // without asking the user.
         if (XLSTATBA.Context.PlannedAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall)
            return;

         FileInUseMessageProcessor processor = new FileInUseMessageProcessor(e);
         if (!processor.IsValid)
            return;

         // Provide the user with a list of applications in use, so that he can retry later or cancel
         // to take care of those applications.
         mBlockingAppChoice = Result.None;
         BlockingApplications = new ObservableCollection<string>(processor.ProcessNames);
         // This blocks the engine thread until Retry or Cancel signals. It is then reset so the
         // next files-in-use message waits again.
         mBlockingAppWaiter.WaitOne();
         mBlockingAppWaiter.Reset();
         e.Result = mBlockingAppChoice;
         // Setting the list to null hides the blocking-applications panel again once the user has
         // answered.
         BlockingApplications = null;
      }

      void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
      {
         lock (this)
         {
            mExecuteProgress = e.OverallPercentage;
            Progress = (mCacheProgress + mExecuteProgress) / mPhasesCount;

            // Forward for embedded chaining if asked
            if (XLSTATBA.Bundle.Command.Display == Display.Embedded)
            {
               // When running embedded, the parent bundle receives the per-package percentage
               // along with the overall value just computed.
               XLSTATBA.Bundle.Engine.SendEmbeddedProgress(e.ProgressPercentage, Progress);
            }
         }

         // Cancel if cancelled.
         if (mRootModel.MustCancel)
         {
            e.Result = Result.Cancel;
            XLSTATBA.Dispatcher.InvokeShutdown();
         }
      }

      void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
      {
         // Show the Windows Installer action under way as the status line.
         if (mMsiMessageProcessor.ProcessEvent(e))
            Message = mMsiMessageProcessor.LastMessage;

         // Cancel if cancelled.
         if (mRootModel.MustCancel)
         {
            e.Result = Result.Cancel;
            XLSTATBA.Dispatcher.InvokeShutdown();
         }
      }

      #region Private member variables
      /// <summary>Delay in milliseconds between two progress screens.</summary>
      const int IMAGE_ROTATION_TIMEOUT = Settings.ProgressScreenCycleInterval;

      /// <summary>Reference to the root model underlying all the view models.</summary>
      RootModel mRootModel;
      /// <summary>Provides Retry.</summary>
      ICommand mRetryCommand;
      /// <summary>Provides Cancel.</summary>
      ICommand mCancelCommand;

      /// <summary>Turns MSI action messages into a status line.</summary>
      ProgressMessageProcessor mMsiMessageProcessor = new ProgressMessageProcessor();
      /// <summary>Message that describes the current package.</summary>
      string mMessage = "";
      /// <summary>Current value to report to the progress bar.</summary>
      int mProgress = 0;
      /// <summary>Number of phases to complete an installation.</summary>
      int mPhasesCount = 0;
      /// <summary>Currently computed cache progress.</summary>
      int mCacheProgress = 0;
      /// <summary>Currently computed install progress.</summary>
      int mExecuteProgress = 0;
      /// <summary>Currently displayed screen.</summary>
      ProgressScreen mCurrentScreen;
      /// <summary>The timer manager for progress screen changes.</summary>
      Timer mScreenTimer;

      /// <summary>The actual collection of process names in use.</summary>
      ObservableCollection<string> mBlockingApps;
      /// <summary>Used to hold off while the user decides which action to take with regards to file-in-use messages.</summary>
      ManualResetEvent mBlockingAppWaiter;
      /// <summary>What did the user decide to do about the blocking application issue ?</summary>
      Result mBlockingAppChoice;
      #endregion
   }
}
