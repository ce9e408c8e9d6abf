using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace XLstatLicenseManager.Utils
{
    /// <summary>
    /// Enumerates the lines of the reader that the factory opens, each time it is enumerated.
    /// </summary>
    public class LineReader : IEnumerable<string>
    {

        Func<TextReader> mOpen;


        public LineReader(Func<TextReader> open)
        {
            mOpen = open;
        }


        public IEnumerator<string> GetEnumerator()
        {
            using (var reader = mOpen())
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

}
