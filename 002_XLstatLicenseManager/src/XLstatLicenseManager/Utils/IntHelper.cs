namespace XLstatLicenseManager.Utils
{
    public static class IntHelper
    {

        /// <summary>
        /// The number the text holds, or defaultValue when it holds none.
        /// </summary>
        public static int ParseOrDefault(string text, int defaultValue = 0)
        {
            int value;
            return int.TryParse(text, out value) ? value : defaultValue;
        }

    }

}
