/*
 * Wraps one manifest text item for display. The constructor picks the content: the explicit
 * content first, then the entry for the user's language, then the English entry. If none is found,
 * the item is marked invalid. The getters supply the display values, substituting defaults for
 * empty fields and turning the position into margins and alignment. LinkURL fills a placeholder in
 * the link with the language, and ClickCommand raises Clicked so the owning ProgressScreen can
 * forward the URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace InstallerUX.UI
{
    public class ProgressScreenText
    {
        private ICommand mClickCommand;
        private string mLang = "";
        /// <summary>
        /// mLinkOrigin remembers the link that mLinkCache was built from. The cache is rebuilt when
        /// Data.link changes.
        /// </summary>
        private string mLinkOrigin = "";
        private string mLinkCache = "";        

        /// <summary>
        /// Valid is false when there is no content and no contents, or when no entry matches the
        /// user's language or "en".
        /// </summary>
        public ProgressScreenText(string userLang, ProgressScreenTextData data)
        {
            Data = data;
            Valid = true;
            mLang = userLang;

            // Process content field
            if (string.IsNullOrEmpty(Data.content))
            {
                if (Data.contents == null)
                {
                    Valid = false;
                    return;
                }

                string altText = "";
                string str = "";
                foreach(ProgressScreenTextContent cont in Data.contents)
                {
                    // If several entries share a language, the last one in the array wins.
                    if (cont.lang == mLang)
                    {
                        str = cont.value;
                    }
                    else if (cont.lang == "en")
                    {
                        altText = cont.value;
                    }
                }

                if (string.IsNullOrEmpty(str))
                {
                    str = altText;
                }

                // Neither the user's language nor English
                if (string.IsNullOrEmpty(str))
                {
                    Valid = false;
                    return;
                }

                // Writes the chosen text back into the data object, so Content and later readers
                // see a single string.
                Data.content = str;
            }

            // Turns every "\n" into "\r\n", including those in an explicit content.
            Data.content = Data.content.Replace("\n", "\r\n");
        }

        public event TextClickedEventHandler Clicked;

        public bool Valid
        {
            get;
            private set;
        }

        public ProgressScreenTextData Data
        {
            get;
            private set;
        }

        /// <summary>
        /// Resolves the first {...} placeholder. "{lang}" becomes the user's language. For
        /// "{en|fr}", a user with "fr" gets "fr" and a user with "de" gets the first option, "en".
        /// A single option is used as is. An empty result is recomputed on each read.
        /// </summary>
        public string LinkURL
        {
            get {
                if (string.IsNullOrEmpty(mLinkCache) || mLinkOrigin != Data.link)
                {
                    mLinkOrigin = Data.link;
                    // Matches braces holding only ASCII letters and '|'. Group 1 is the text
                    // inside.
                    MatchCollection mc = Regex.Matches(mLinkOrigin, "\\{([A-Za-z\\|]*)\\}");

                    if (mc.Count > 0 && mc[0].Groups.Count > 1)
                    {
                        string completion = mc[0].Groups[1].Value;
                        string actual = "";

                        if (completion == "lang")
                        {
                            actual = mLang;
                        }
                        else
                        {
                            List<string> options = new List<string>(completion.Split('|'));

                            if (options.Count == 1)
                            {
                                actual = options[0];
                            }
                            else if (options.Contains(mLang))
                            {
                                actual = mLang;
                            }
                            else
                            {
                                actual = options[0];
                            }
                        }

                        // Replace swaps every occurrence of the first placeholder's exact text.
                        // Other placeholders stay.
                        mLinkCache = mLinkOrigin.Replace(mc[0].Value, actual);
                    }
                    else
                    {
                        mLinkCache =  mLinkOrigin;
                    }
                }

                return mLinkCache;
            }
        }

        public string Content
        {
            get
            {
                if (!Valid)
                {
                    return "";
                }
                else
                {
                    return Data.content;
                }
            }
        }

        public int Size
        {
            get
            {
                if (Data.size == 0)
                {
                    // A size of 0, the default when the manifest omits size, uses the configured
                    // default.
                    return Settings.ScreenTextDefaultSize;
                }
                else
                {
                    return Data.size;
                }
            }
        }

        public string Color
        {
            get
            {
                if (string.IsNullOrEmpty(Data.color))
                {
                    return "white";
                }
                else
                {
                    return Data.color;
                }
            }
        }

        public string Decoration
        {
            get
            {
                if (string.IsNullOrEmpty(Data.decoration))
                {
                    return "none";
                }
                else
                {
                    return Data.decoration;
                }
            }
        }

        public string Align
        {
            get
            {
                if (string.IsNullOrEmpty(Data.align))
                {
                    return "left";
                }
                else
                {
                    return Data.align;
                }
            }
        }

        public string Style
        {
            get
            {
                if (string.IsNullOrEmpty(Data.style))
                {
                    return "normal";
                }
                else
                {
                    return Data.style;
                }
            }
        }

        public string Font
        {
            get
            {
                if (string.IsNullOrEmpty(Data.font))
                {
                    return "Arial";
                }
                else
                {
                    return Data.font;
                }
            }
        }

        public string Weight
        {
            get
            {
                if (string.IsNullOrEmpty(Data.weight))
                {
                    return "normal";
                }
                else
                {
                    return Data.weight;
                }
            }
        }

        public string Cursor
        {
            get
            {
                if (!string.IsNullOrEmpty(Data.link))
                {
                    return "Hand";
                }
                else
                {
                    return "Arrow";
                }
            }
        }

        /// <summary>
        /// Splits the position into left, top, right and bottom margins. For example, X = -20 and Y
        /// = 15 gives "0,15,20,0".
        /// </summary>
        public string Margins
        {
            get
            {
                int hor = Data.pos.X;
                int ver = Data.pos.Y;

                return string.Format("{0},{1},{2},{3}",
                    hor >= 0 ? hor.ToString() : "0",
                    ver >= 0 ? ver.ToString() : "0",
                    hor < 0 ? Math.Abs(hor).ToString() : "0",
                    ver < 0 ? Math.Abs(ver).ToString() : "0");
            }
        }

        /// <summary>
        /// Used with Margins: a positive X anchors the text left. Zero or a negative X anchors it
        /// right, so X = 0 sits flush against the right edge.
        /// </summary>
        public string HorizontalAlign
        {
            get
            {
                return Data.pos.X > 0 ? "left" : "right";
            }
        }

        public string VerticalAlign
        {
            get
            {
                return Data.pos.Y > 0 ? "top" : "bottom";
            }
        }

        /// <summary>
        /// Built on first use. The first lambda raises Clicked. The second returns true only for a
        /// valid text with a non-empty link.
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                if (mClickCommand == null)
                {
                    mClickCommand = new RelayCommand
                    (
                        (param) =>
                        {
                            Clicked(this);
                        },

                        (param) =>
                        {
                            return Valid && !string.IsNullOrEmpty(Data.link);
                        }
                    );
                }

                return mClickCommand;
            }
        }
    }
}
