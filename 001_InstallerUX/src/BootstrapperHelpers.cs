/*
 * Provides small helpers for the bootstrapper: a success test for status codes, a processor that
 * turns Windows Installer execute messages into one progress line, a wall-clock stopwatch, and a
 * named mutex that limits the installer to one running instance. ProgressMessageProcessor keeps
 * state between calls. An ActionStart message sets the current action text and decides whether
 * later ActionData messages add detail. Any other message type ends that detail phase.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;

using LogLevel = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel;
using InstallMessage = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.InstallMessage;


namespace InstallerUX
{
    class Hresult
    {
        // Returns true if status code is success or informational.
        public static bool Succeeded(int status)
        {
            // Zero and positive values count as success, so informational codes such as 1 pass.
            // Only values with the sign bit set fail.
            return status >= 0;
        }
    }

    /// <summary>
    /// ProcessEvent returns true when LastMessage holds something new to show, and false when the
    /// caller should keep its current text.
    /// </summary>
    class ProgressMessageProcessor
    {
        /// <summary>
        /// True while the current action expects ActionData records to fill in the detail part of
        /// the message.
        /// </summary>
        private bool mActionGetData = false;
        /// <summary>
        /// Position in an ActionData record's Data list that supplies the detail text;
        /// SetCurrentAction sets it.
        /// </summary>
        private int mActionDataIndex = 0;
        private string mActionText = "";
        private string mActionData = "";

        public ProgressMessageProcessor()
        {
            // The action text goes first and the data second, e.g. "Copying new files" and
            // "setup.dll" give "Copying new files: setup.dll".
            MessageDataFormat = "{0}: {1}";
        }

        public string MessageDataFormat
        {
            get;
            set;
        }

        /// <summary>
        /// Composes the message on each read and always appends a period. Without detail data the
        /// result is just the action text, e.g. "Removing files.".
        /// </summary>
        public string LastMessage
        {
            get
            {
                string str = "";

                if (mActionGetData)
                    str = String.Format(MessageDataFormat, mActionText, mActionData);
                else
                    str = mActionText;

                return str + ".";
            }
        }

        public bool ProcessEvent(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecuteMsiMessageEventArgs e)
        {
            // XLSTATBA.Debug has empty bodies, so this dump of the raw message produces no output.
            XLSTATBA.Debug("++++++++++++++++++");
            XLSTATBA.Debug("MessageType: " + e.MessageType.ToString());
            XLSTATBA.Debug("Message: " + e.Message);
            XLSTATBA.Debug("Display param: " + e.DisplayParameters.ToString());
            XLSTATBA.Debug("Package Id: " + e.PackageId);
            XLSTATBA.Debug("Data:");
            XLSTATBA.Debug(e.Data);
            XLSTATBA.Debug("------------------");
            if (e.MessageType == InstallMessage.ActionStart)
            {
                return ProcessActionStart(e.Data);
            }
            else if (e.MessageType == InstallMessage.ActionData)
            {
                return SetActionData(e.Data);
            }
            else
            {
                // Any other message ends the detail phase, so a stray ActionData record arriving
                // later is ignored.
                mActionGetData = false;
                return false;
            }
        }

        private bool ProcessActionStart(IList<string> data)
        {
            // data[0] is the action name and data[1] its description, so every ActionStart record
            // reaching this switch must carry at least two entries.
            switch (data[0])
            {
                case "FindRelatedProducts":
                case "AppSearch":
                case "LaunchConditions":
                case "CostInitialize":
                case "MigrateFeatureStates":
                case "InstallValidate":
                case "RemoveExistingProducts":
                case "ProcessComponents":
                case "UnpublishFeatures":
                case "RemoveRegistryValues":
                case "RemoveShortcuts":
                case "RemoveEnvironmentStrings":
                case "CreateShortcuts":
                case "WriteRegistryValues":
                case "WriteEnvironmentStrings":
                case "RegisterUser":
                case "RegisterProduct":
                case "PublishFeatures":
                case "PublishProduct":
                case "RollbackCleanup":

                    return SetCurrentAction(data[1]); //action start message, 2nd parameter is the text

                case "GenerateScript":
                case "RemoveFiles":
                case "InstallFiles":
                    {
                        return SetCurrentAction(data[1], true); //action start message, 2nd parameter is the text, no ActionData, this action produces ActionData
                    }
                // An unlisted action leaves the previous text in place but stops accepting detail
                // data.
                default:
                    mActionGetData = false;
                    return false;
            }
        }

        /// <summary>
        /// Clears any previous detail so an earlier action's file name never sticks to the new
        /// action. The return value tells ProcessEvent whether the title alone is worth showing.
        /// </summary>
        private bool SetCurrentAction(string currentAction, bool hasData = false, int dataIndex = 0)
        {
            mActionText = currentAction;
            mActionGetData = hasData;
            mActionData = "";
            mActionDataIndex = dataIndex;
            return !hasData; // Don't show the title when getting action data... 
            // otherwise we get garbage in the log regarding install actions executed.
        }

        private bool SetActionData(IList<string> data)
        {
            if (!mActionGetData)
                return false;

            // Skips records shorter than the expected index; with index 0, an empty Data list is
            // ignored.
            if (mActionDataIndex >= data.Count)
                return false;

            mActionData = data[mActionDataIndex];
            return true;
        }
    }

    /// <summary>
    /// Measures elapsed time with DateTime.Now. TimeSpan is zero before Start, grows while running,
    /// and is frozen after Stop.
    /// </summary>
    public class Chronometer
    {
        private DateTime mStart;
        private DateTime mEnd;
        private bool mStarted;
        private bool mEnded;

        public Chronometer()
        {
            mStarted = false;
            mEnded = false;
        }

        public void Start()
        {
            mStart = DateTime.Now;
            // Calling Start again discards an earlier Stop and begins a fresh measurement.
            mEnd = DateTime.MinValue;
            mEnded = false;
            mStarted = true;
        }

        public void Stop()
        {
            // A second Stop keeps the first end time. A Stop before any Start has no visible
            // effect, because TimeSpan still returns zero and Start clears the flag.
            if (mEnded)
            {
                return;
            }

            mEnd = DateTime.Now;
            mEnded = true;
        }

        public TimeSpan TimeSpan
        {
            get
            {
                if (!mStarted)
                {
                    return TimeSpan.Zero;
                }

                if (!mEnded)
                {
                    return DateTime.Now - mStart;
                }

                return mEnd - mStart;
            }
        }
    }

    /// <summary>
    /// Holds a machine-wide named mutex. Only the first process to create it may run, unless the
    /// check is bypassed.
    /// </summary>
    public class ApplicationMutex
    {
        private System.Threading.Mutex mMutex;
        private bool mBypassed;
        private bool mGrabbed;

        public ApplicationMutex(bool bypass = false)
        {
            mBypassed = bypass;

            if (!bypass)
            {
                try
                {
                    // The mutex is owned here only when this call created it. A second instance
                    // gets createdNew false, so CanRun is false for it.
                    mMutex = new System.Threading.Mutex(initiallyOwned: true, 
                           name: "BELRODEX Installer 575465EA-3681-4CE0-BBA1-CC65BB5F29F3", 
                           createdNew: out mGrabbed);
                }
                catch
                {
                    XLSTATBA.Log("Error while trying to lock instance.", LogLevel.Error);
                    // If creating the mutex fails, the instance is treated as unable to run.
                    mGrabbed = false;
                }
            }
        }

        public bool CanRun
        {
            get
            {
                return mBypassed || mGrabbed;
            }
        }

        public void Release()
        {
            // Acts only once. A later call, including the one from the finalizer, finds mGrabbed
            // false and does nothing.
            if (mMutex != null && mGrabbed)
            {
                mGrabbed = false;
                mMutex.Close();
                mMutex = null;
            }
        }

        /// <summary>
        /// Fallback for when Release was never called explicitly.
        /// </summary>
        ~ApplicationMutex()
        {
            Release();
        }
    }
}
