using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace InstallerUX
{
    /// <summary>
    /// A set of strings kept in a file under the common application data folder, so that every
    /// user of the machine sees the same values. Each change is saved at once, one value a line.
    /// </summary>
    public class PublicPersistentSet
    {
        private string mPath;
        private List<string> mValues = new List<string>();

        /// <param name="name">Path of the file, relative to the common application data folder.</param>
        public PublicPersistentSet(string name)
        {
            mPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), name);
        }

        /// <summary>
        /// Reads the values saved so far; a missing file is an empty set.
        /// </summary>
        public bool Load()
        {
            mValues.Clear();
            try
            {
                if (File.Exists(mPath))
                {
                    foreach (string line in File.ReadAllLines(mPath))
                    {
                        if (line.Length > 0 && !mValues.Contains(line))
                            mValues.Add(line);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool HasValues()
        {
            return mValues.Count > 0;
        }

        public IEnumerable<string> GetValues()
        {
            return mValues.AsReadOnly();
        }

        public bool Contains(string value)
        {
            return mValues.Contains(value);
        }

        /// <summary>
        /// Adds the value and saves the set. A value already there fails unless forced, which
        /// saves it again.
        /// </summary>
        public bool Add(string value, bool force)
        {
            if (mValues.Contains(value))
                return force && Save();

            mValues.Add(value);
            return Save();
        }

        /// <summary>
        /// Removes the value and saves the set. A value not there fails unless forced, which
        /// saves the set as it is.
        /// </summary>
        public bool Remove(string value, bool force)
        {
            if (!mValues.Remove(value))
                return force && Save();

            return Save();
        }

        private bool Save()
        {
            try
            {
                bool created = !File.Exists(mPath);
                Directory.CreateDirectory(Path.GetDirectoryName(mPath));
                File.WriteAllLines(mPath, mValues);
                if (created)
                    ShareWithAllUsers();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void ShareWithAllUsers()
        {
            // Lets users other than the creator change the file too
            try
            {
                var security = File.GetAccessControl(mPath);
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.Modify, AccessControlType.Allow));
                File.SetAccessControl(mPath, security);
            }
            catch
            {
                // ignored: the file stays readable by all users
            }
        }
    }
}
