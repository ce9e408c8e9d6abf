/*
 * Keeps the uninstall feedback form's state (reason, email and free message) and checks it for a
 * bound UI. It also turns that state into an HTTP feedback message. Each setter raises change
 * notifications for the computed properties that read its field (Valid, Error, IsEnabled,
 * MessagePlaceholder), so the bound view refreshes them without them storing anything. GetMessage
 * combines the form fields with user, machine and session identifiers and a few environment items.
 * GetAdditionalHeaders supplies a message-version header to send alongside it.
 */
using System;
using System.Collections.Generic;
using InstallerUX.Localization;

namespace InstallerUX.Models
{
    public class UninstallFeedback : PropertyNotifyBase, IHttpMessageFactory
    {
        private UninstallReason mReason = UninstallReason.Unspecified;
        private string mEmail = "";
        /// <summary>
        /// Starts true so an email field that was never touched does not fail validation; it is
        /// only recomputed in the Email setter.
        /// </summary>
        private bool mEmailValid = true;
        private string mMsg = "";
        private const string mVersHeader = "X-msg-version";
        private const int mMsgVersion = 1;

        /// <summary>
        /// Derived from Error being empty, so any rule added to Error also gates Valid.
        /// </summary>
        public bool Valid
        {
            get
            {
                return this.Error.Length == 0;
            }
        }

        public string EmailPlaceholder { get { return GetOptional(UIStrings.textFeedbackEmail); } }

        public string MessagePlaceholder {
            get
            {
                string message = "";
                bool optional = true;
                // Only Other makes the message mandatory, matching the rule in Error; every other
                // reason gets the optional suffix, e.g. TechnicalProblem yields the problems text
                // followed by " (" plus the optional label plus ")".
                switch (UninstallReason)
                {
                    case UninstallReason.MissingFeature:
                        message = UIStrings.textFeedbackMsgMissFeature;
                        break;

                    case UninstallReason.TechnicalProblem:
                        message = UIStrings.textFeedbackMsgProblems;
                        break;

                    case UninstallReason.Other:
                        message = UIStrings.textFeedbackMsgOther;
                        optional = false;
                        break;

                    default:
                        message = UIStrings.textFeedbackMsg;
                        break;
                }
                if (optional)
                {
                    return GetOptional(message);
                }
                else
                {
                    return message;
                }
            }
        }

        public string Error
        {
            // Rules are checked in order and the first failure wins, so with no reason selected an
            // invalid email or empty message is not reported.
            get
            {
                // UninstallReason not selected
                if (UninstallReason == UninstallReason.Unspecified)
                {
                    return UIStrings.textFeedbackErrorSelectOption;
                }
                // Invalid email
                else if (!mEmailValid)
                {
                    return UIStrings.textFeedbackErrorInvalidEmail;
                }
                // Empty message when Other selected
                else if ((UninstallReason == UninstallReason.Other) && string.IsNullOrWhiteSpace(mMsg))
                {
                    return UIStrings.textFeedbackErrorMessage;
                }
                else
                {
                    return "";
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return (UninstallReason > UninstallReason.Unspecified);
            }
        }

        public UninstallReason UninstallReason
        {
            get
            {
                return mReason;
            }
            set
            {
                if (mReason != value)
                {
                    mReason = value;
                    // Every computed property that depends on mReason is notified here, since none
                    // of them raise their own events.
                    OnPropertyChanged("UninstallReason");
                    OnPropertyChanged("Valid");
                    OnPropertyChanged("Error");
                    OnPropertyChanged("IsEnabled");
                    OnPropertyChanged("MessagePlaceholder");
                    // Reset message/email when unspecify is selected
                    if (mReason == UninstallReason.Unspecified)
                    {
                        // Cleared through the setters rather than the fields so the Message and
                        // Email notifications fire and mEmailValid is recomputed for the new empty
                        // value.
                        Message = "";
                        Email = "";
                    }
                }
            }
        }

        public string Message
        {
            get
            {
                return mMsg;
            }
            set
            {
                if (mMsg != value)
                {
                    mMsg = value;
                    OnPropertyChanged("Message");
                    OnPropertyChanged("Error");
                    OnPropertyChanged("Valid");
                }
            }
        }

        public string Email
        {
            get
            {
                return mEmail;
            }
            set
            {
                if (mEmail != value)
                {
                    mEmail = value;
                    // Validity is cached at assignment so the Error getter does not re-run the
                    // email check on every binding read.
                    mEmailValid = Utils.IsValidEmail(mEmail);
                    OnPropertyChanged("Email");
                    OnPropertyChanged("Valid");
                    OnPropertyChanged("Error");
                }
            }
        }

        private static string GetOptional(string message)
        {
            return message + " (" + UIStrings.textFeedbackOptional + ")";
        }

        #region IHTTPMessageFactory
        public bool HasMessage()
        {
            return (int)UninstallReason >= 0;
        }

        public string GetURL()
        {
            return "https://feedback.example/api/InstallerFeedback";
        }

        public IHttpMessage GetMessage()
        {
            // The reason is sent as its integer enum value, and the identifiers are gathered fresh
            // on each call.
            var message = new FeedbackMessage()
            {
                product = Settings.FeedbackProductId,
                message = Utils.NullIfEmpty(mMsg),
                email = Utils.NullIfEmpty(this.Email),
                uid = Utils.GetUserIdentificator(),
                hid = Utils.GetMachineIdentificator(false),
                sid = Utils.GetSessionIdentifier(),
                lang = Utils.GetUserLangCode(),
                reason = (int)UninstallReason
            };
            var items = new List<FeedbackMessageItem>();
            items.Add(NewItem("version", XLSTATBA.Bundle.Version.ToString(3)));
            items.Add(NewItem("excels", XLSTATBA.Excel.GetVersionStrings()));
            items.Add(NewItem("os", Utils.GetOS()));

            message.items = items;
            return message;
        }

        private static FeedbackMessageItem NewItem(string name, object data)
        {
            return new FeedbackMessageItem() { name = name, data = data };
        }

        public string[] GetAdditionalHeaders()
        {
            // Yields the single header line "X-msg-version: 1" from the two constants.
            return new string[] { mVersHeader + ": " + mMsgVersion.ToString() };
        }
        #endregion IHTTPMessageFactory
    }

    /// <summary>
    /// Name/data pair for extra message details; data is typed object so it can hold a plain string
    /// or whatever GetVersionStrings returns.
    /// </summary>
    public class FeedbackMessageItem
    {
        public string name { get; set; }
        public object data { get; set; }
    }

    public class FeedbackMessage : IHttpMessage
    {
        public string uid { get; set; }
        public string hid { get; set; }
        public string sid { get; set; }
        public int product { get; set; }
        public int reason { get; set; }
        public string message { get; set; }
        public string email { get; set; }
        public string lang { get; set; }
        public List<FeedbackMessageItem> items { get; set; }
    }
}
