/*
 * Builds a rotating set of progress screens from a JSON manifest. The manifest can be read from a
 * file, from a pack resource or from a URL. JavaScriptSerializer fills the data classes below, and
 * each entry becomes a ProgressScreen. A ProgressScreen keeps only the text items that resolve to
 * the user's language or English, and starts an asynchronous download when its image is remote.
 * NextAvailable cycles through screens that are ready for the current operation. A click on a
 * linked text goes from ProgressScreenText.Clicked to ProgressScreen.TextClicked and then to
 * OpenLinkRequested, and the collection counts each one in Clicks.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Web.Script.Serialization;

namespace InstallerUX.UI
{
    // JSon data structures
    public class ProgressScreenPosition
    {
        /// <summary>
        /// ProgressScreenText reads these offsets. A positive value becomes a left or top margin. A
        /// negative value becomes a right or bottom margin of its absolute size.
        /// </summary>
        [CLSCompliant(false)]
        public int X { get; set; }
        [CLSCompliant(false)]
        public int Y { get; set; }
    }

    /// <summary>
    /// One language variant of a text. lang is compared with the user's language and with "en".
    /// </summary>
    public class ProgressScreenTextContent 
    {
        public string lang { get; set; }

        public string value { get; set; }
    }

    /// <summary>
    /// Lowercase names match the manifest keys for JavaScriptSerializer. Fields left empty or zero
    /// get defaults in ProgressScreenText, and a non-empty content takes priority over contents.
    /// </summary>
    public class ProgressScreenTextData
    {
        public string color { get; set; }

        public int size { get; set; }

        public string weight { get; set; }

        public string style { get; set; }

        public string font { get; set; }

        public string decoration { get; set; }

        public string align { get; set; }

        public string link { get; set; }

        public ProgressScreenPosition pos { get; set; }

        public ProgressScreenTextContent[] contents { get; set;  }

        public string content { get; set; }
    }

    /// <summary>
    /// phases is either "a", for every operation, or any mix of the letters i, u, r and d. An image
    /// beginning with "http" is downloaded; anything else is used as given.
    /// </summary>
    public class ProgressScreenData
    {
        public string image { get; set; }

        public string link { get; set; }

        public bool logo { get; set; }

        public string phases { get; set; }

        public List<ProgressScreenTextData> texts { get; set; }
    }

    public class ProgressScreenCollectionData
    {
        public ProgressScreenData[] screens { get; set; }
    }

    /// <summary>
    /// Wraps one manifest screen with the user's language. It tracks the download state of its
    /// background and forwards link clicks from its texts.
    /// </summary>
    public class ProgressScreen
    {
        private ProgressScreenData mData;
        private string mUserLang;
        /// <summary>
        /// Stays empty for local images. For remote ones it holds the temp file the download writes
        /// to.
        /// </summary>
        private string mCachedPath = "";
        /// <summary>
        /// mCached and mFailed are set by the download callback, or by DownloadImage when the temp
        /// file or the request fails.
        /// </summary>
        private bool mCached = false;
        private bool mFailed = false;

        public ProgressScreen(string userLang, ProgressScreenData data)
        {
            mUserLang = userLang;
            mData = data;
            Texts = new System.Collections.ObjectModel.ObservableCollection<ProgressScreenText>();
            ProcessTextElements();
        }

        /// <summary>
        /// The prefix check also covers "https".
        /// </summary>
        public ScreenSource Source
        {
            get
            {
                if (!string.IsNullOrEmpty(mData.image) && mData.image.StartsWith("http"))
                {
                    return ScreenSource.Remote;
                }
                else
                {
                    return ScreenSource.Local;
                }
            }
        }

        public event ScreenTextClickedEventHandler TextClicked;

        public string BackgroundOrigin
        {
            get { return mData.image; }
        }

        public bool ShowLogo
        {
            get { return mData.logo; }
        }

        public System.Collections.ObjectModel.ObservableCollection<ProgressScreenText> Texts
        { get; private set; }

        /// <summary>
        /// Failed gives an empty path. Local gives the configured path. A remote image that has
        /// finished downloading gives the temp file, and one still downloading gives its URL.
        /// </summary>
        public string BackgroundPath
        {
            get
            {
                if (mFailed)
                {
                    return "";
                }
                else if (Source == ScreenSource.Local)
                {
                    return BackgroundOrigin;
                }
                else if (mCached)
                {
                    return mCachedPath;
                }
                else
                {
                    return BackgroundOrigin;
                }
            }
        }

        public bool IsReady(Operation currentOperation)
        {
            // Ready means: not failed, downloaded (if remote) and meant for the current operation
            if (mFailed)
            {
                return false;
            }

            if (Source == ScreenSource.Remote && !mCached)
            {
                return false;
            }

            if (!MeantFor(currentOperation))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For example, phases "iu" is true for Installation and Upgrade and false for Repair and
        /// Uninstallation.
        /// </summary>
        public bool MeantFor(Operation operation)
        {
            if (mData.phases == "a")
            {
                // For all
                return true;
            }
            else
            {
                switch (operation)
                {
                    case Operation.Installation:
                        return mData.phases.Contains("i");
                    case Operation.Upgrade:
                        return mData.phases.Contains("u");
                    case Operation.Repair:
                        return mData.phases.Contains("r");
                    case Operation.Uninstallation:
                        return mData.phases.Contains("d");
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Texts whose resolved link is empty raise nothing.
        /// </summary>
        private void OnProgressScreenTextClicked(ProgressScreenText sender)
        {
            string url = sender.LinkURL;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            TextClicked(this, url);
        }

        /// <summary>
        /// Starts the download and returns before it finishes. IsReady stays false for a remote
        /// screen until the completion callback sets mCached.
        /// </summary>
        public void DownloadImage()
        {
            if (Source == ScreenSource.Local)
            {
                return;
            }

            try
            {
                // GetTempFileName creates an empty file, and the download later writes over it.
                mCachedPath = Path.GetTempFileName();
            }
            catch(IOException)
            {
                // Can't download
                mFailed = true;
                return;
            }

            using (WebClient wcl = new WebClient())
            {
                // Runs when the asynchronous download ends. A cancellation or error marks the
                // screen failed, so it is never shown.
                wcl.DownloadFileCompleted += (sender, e) =>
                {
                    if (e.Cancelled || e.Error != null)
                    {
                        mFailed = true;
                    }
                    else
                    {
                        mCached = true;                        
                    }
                };

                Uri uri = new Uri(BackgroundOrigin);
                try
                {
                    wcl.DownloadFileAsync(uri, mCachedPath);
                }
                catch
                {
                    // Anything at this point is a failure.
                    mFailed = true;
                }
            }
        }

        /// <summary>
        /// Texts without usable content are dropped here and never subscribed.
        /// </summary>
        private void ProcessTextElements()
        {
            foreach (ProgressScreenTextData data in mData.texts)
            {
                ProgressScreenText t = new ProgressScreenText(mUserLang, data);
                if (t.Valid)
                {
                    // Listen to clicks
                    t.Clicked += OnProgressScreenTextClicked;

                    Texts.Add(t);
                }
            }
            
        }
    }

    /// <summary>
    /// Owns the loaded screens and the rotation position. It turns text clicks into link requests.
    /// </summary>
    public class ProgressScreenCollection
    {
        public event OpenLinkRequestedEventHandler OpenLinkRequested;

        private List<ProgressScreen> mScreens;
        /// <summary>
        /// Starts at 0, so the first NextAvailable call checks index 1 first and index 0 last.
        /// </summary>
        private int mCurrent;
        private string mUserLanguage;

        public ProgressScreenCollection(string userLanguage)
        {
            Clicks = 0;
            mScreens = new List<ProgressScreen>();
            mUserLanguage = userLanguage;
        }
        

        /// <summary>
        /// Returns false if the manifest can't be read. Otherwise it returns whatever
        /// ProcessManifest returns.
        /// </summary>
        public bool Load(string manifestPath)
        {
            string manifestContent = "";
            
            try
            {
                if (manifestPath.StartsWith("pack://"))
                {
                    // We support the pack URI scheme on the InstallerUX.dll 
                    if (!UriParser.IsKnownScheme("pack")) { string packScheme = PackUriHelper.UriSchemePack; };

                    using (StreamReader reader = new StreamReader(Application.GetResourceStream(new Uri(manifestPath, UriKind.Absolute)).Stream))
                    {
                        manifestContent = reader.ReadToEnd();
                    }
                }
                else
                {
                    manifestContent = File.ReadAllText(manifestPath);
                }
            }

            catch
            {
                XLSTATBA.Log("Failed to read progress screens manifest.", LogLevel.Verbose);
                return false;
            }

            
            return ProcessManifest(manifestContent);
        }

        /// <summary>
        /// Selectors become a query string. For example, {os: x64, lang: fr} becomes
        /// "?os=x64&amp;lang=fr", and no selectors leave a bare "?". It returns false only when the
        /// download throws.
        /// </summary>
        public bool Fetch(string manifestUrl, Dictionary<string, string>selectors)
        {
            string parameters = "?";

            foreach(KeyValuePair<string, string> kv in selectors)
            {
                if (parameters != "?")
                {
                    parameters += "&";
                }

                parameters += kv.Key + "=" + kv.Value; 
            }

            string manifestContent = "";
            using (WebClient wc = new WebClient())
            {
                try
                {
                    manifestContent = wc.DownloadString(manifestUrl + parameters);
                }
                catch
                {
                    return false;
                }
            }

            ProcessManifest(manifestContent);
            return true;
        }

        public int Clicks
        { get; private set; }

        public List<ProgressScreen> Screens
        {
            get
            {
                return mScreens;
            }
        }

        /// <summary>
        /// Walks forward from the current screen, wrapping around, and checks each index once,
        /// ending at the current screen itself. For example, with 3 screens, mCurrent 0, screen 1
        /// not ready and screen 2 ready, it returns screen 2 and stores 2. It returns null if none
        /// are ready.
        /// </summary>
        public ProgressScreen NextAvailable(Operation currentOperation)
        {
            int count = mScreens.Count;
            if (count == 0)
            {
                return null;
            }

            int next = mCurrent;
            do
            {
                next = (next + 1) % count;

                ProgressScreen candidate = mScreens.ElementAt(next);
                if (candidate.IsReady(currentOperation))
                {
                    mCurrent = next;
                    return candidate;
                }

            } while (next != mCurrent);

            return null;
        }

        /// <summary>
        /// Adds screens to the existing list, so repeated loads add to it. Any exception returns
        /// false, and the screens added before it stay in the list.
        /// </summary>
        private bool ProcessManifest(string manifestContent)
        {
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                ProgressScreenCollectionData data = serializer.Deserialize<ProgressScreenCollectionData>(manifestContent);

                foreach (ProgressScreenData screenData in data.screens)
                {
                    ProgressScreen screen = new ProgressScreen(mUserLanguage, screenData);

                    if (screen.Source == ScreenSource.Remote)
                    {
                        // Remote images start downloading as soon as their screen is created, so
                        // they may be cached by the time the rotation reaches them.
                        screen.DownloadImage();
                    }

                    screen.TextClicked += OnScreenTextClicked;

                    mScreens.Add(screen);
                }

                return true;
            }
            catch
            {
                XLSTATBA.Log("Failed to process progress screens manifest.", LogLevel.Verbose);
                return false;
            }
        }

        /// <summary>
        /// Counts each forwarded click before asking the owner to open the URL.
        /// </summary>
        private void OnScreenTextClicked(ProgressScreen sender, string url)
        {
            Clicks++;

            OpenLinkRequested(url);
        }
    }
}
