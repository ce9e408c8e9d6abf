/*
 * Turns the Files list of a files-in-use event into process names. Entries are read as pairs, and
 * the first entry of each pair is kept. A null or empty entry stops counting and marks the data
 * invalid, and so does an odd number of entries. ProcessNames stays null whenever the data is
 * invalid.
 */
using System;
using System.Collections.Generic;

namespace InstallerUX
{
    class FileInUseMessageProcessor
    {
        int mEntries = 0;
        bool mValid = true;

        public FileInUseMessageProcessor(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecuteFilesInUseEventArgs e)
        {
            // Gather process count...
            ProcessNames = null;

            foreach (string f in e.Files)
            {
                if (String.IsNullOrEmpty(f))
                {
                    mValid = false;
                    break;
                }

                mEntries = mEntries + 1;
            }

            // Rebuild process names...
            if (IsValid)
            {
                ProcessNames = new List<string>();
                // Steps by two over the counted entries, e.g. four entries give the names at
                // positions 0 and 2.
                for (int i = 0; i < mEntries; i = i + 2)
                {
                    ProcessNames.Add(e.Files[i]);
                }
            }
        }

        public bool IsValid
        {
            get
            {
                // A list of three entries fails here even though none of them is empty.
                return (mValid && (mEntries % 2 == 0));
            }
        }

        public List<string> ProcessNames
        {
            get;
            private set;
        }
    }
}
