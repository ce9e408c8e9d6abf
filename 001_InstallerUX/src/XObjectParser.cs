/*
 * Base class for typed views over one XML element. Subclasses call Initialize with the element and
 * read attributes by name through typed getters. Each getter falls back to its default when the
 * attribute is absent or cannot be parsed. Values are read from the element on every call, so
 * later changes to the element show through.
 */
using System;
using System.Xml.Linq;

namespace InstallerUX
{
    public abstract class XObjectParser
    {
        /// <summary>
        /// Until Initialize runs, every getter returns its default without touching XElement.
        /// </summary>
        private bool mInit;
        public XElement XElement;

        public void Initialize(XElement element)
        {
            mInit = true;
            XElement = element;
        }

        protected string GetString(string attributeName, string defval = "")
        {
            return GetAttribute(attributeName, defval);
        }

        protected bool GetBool(string attributeName, bool defval = false)
        {
            // The default is turned into "true" or "false" so that it passes through the same
            // conversion as a real attribute value.
            return StringToBool(GetAttribute(attributeName, defval ? "true" : "false"));
        }

        protected int GetInt(string attributeName, int defval = 0)
        {
            string value = GetAttribute(attributeName, "");
            if (!string.IsNullOrEmpty(value))
            {
                int result = 0;
                // Non-numeric or out-of-range text, e.g. "12kB", falls back to the default.
                if (int.TryParse(value, out result))
                    return result;
            }

            return defval;
        }

        protected Version GetVersion(string attributeName)
        {
            string value = GetAttribute(attributeName, "");
            if (string.IsNullOrWhiteSpace(value))
                return null;

            try
            {
                // The Version constructor needs two to four numeric parts, so "1" or "1.a" throws
                // and gives null.
                return new Version(value);
            }
            catch
            {
                return null;
            }
        }

        private string GetAttribute(string attributeName, string defval = "")
        {
            if (!mInit)
                return defval;

            // Checking HasAttributes first skips the name lookup on elements without attributes.
            if (XElement.HasAttributes)
            {
                var attribute = XElement.Attribute(attributeName);
                if (attribute != null)
                    return attribute.Value;
            }

            return defval;
        }

        private bool StringToBool(string value)
        {
            string lower = value.ToLower();
            // Accepts "yes", "true" or "1" in any letter case. Anything else, including "" or
            // "on", is false even when the default was true, e.g. Vital="" reads as false.
            return lower == "yes" || lower == "true" || lower == "1";
        }
    }
}
