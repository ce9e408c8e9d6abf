/*
 * Finds the RTF license texts in a "License" folder beside the running assembly and pairs each
 * with the culture its file name names, for example "fr.rtf" for French. Each License loads its
 * RTF into a FlowDocument only when first asked. LicenseList picks the license for the current
 * culture and falls back to the "en" file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;

namespace InstallerUX
{
	public class License
	{
		public License(string filePath, CultureInfo culture)
		{
			mPath = filePath;
			mCulture = culture;
		}

		public bool IsLoaded { get { return mLoaded; } }

		/// <summary>
		/// While loading keeps failing, every access retries Load and then returns null.
		/// </summary>
		public FlowDocument Document
		{
			get
			{
				if (!IsLoaded)
					Load();
				return mDocument;
			}
		}

		public CultureInfo CultureInfo { get { return mCulture; } }

		public string LanguageName
		{
			get { return mCulture == CultureInfo.InvariantCulture ? "English" : mCulture.NativeName; }
		}

		public string LanguageCode
		{
			// A null or invariant culture gives "en"; otherwise the result is the lowercased
			// two-letter code, such as "de" for de-DE.
			get { return mCulture == null || mCulture == CultureInfo.InvariantCulture ? "en" : mCulture.TwoLetterISOLanguageName.ToLower(); }
		}

		/// <summary>
		/// Failures opening or parsing the file are caught, leaving mLoaded false and the document
		/// null.
		/// </summary>
		public bool Load()
		{
			mLoaded = false;

			try
			{
				var document = new FlowDocument();

				var textRange = new TextRange(document.ContentStart, document.ContentEnd);
				using (FileStream fs = File.Open(mPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					textRange.Load(fs, DataFormats.Rtf);
				}
				mDocument = document;
				mLoaded = true;
			}
			catch
			{
				mDocument = null;
			}

			return mLoaded;
		}

		private CultureInfo mCulture;
		private FlowDocument mDocument;
		private bool mLoaded;
		private string mPath = "";
	}

	public class LicenseList : List<License>
	{
		/// <summary>
		/// Private, so a list can only be built by GetAvailableLicenses.
		/// </summary>
		private LicenseList()
		{
			DefaultLicense = null;
		}

		public License DefaultLicense { get; private set; }

		/// <summary>
		/// Matches on the two-letter language of the current culture, so pt-BR selects a pt-PT
		/// file. The first match in folder order wins. Without a match the result is
		/// DefaultLicense, which is null when no en.rtf exists.
		/// </summary>
		public License GetCurrentCultureLicense()
		{
			foreach (License license in this)
			{
				if (CultureInfo.CurrentCulture == CultureInfo.InvariantCulture && license.LanguageCode == "en")
					return license;
				if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == license.CultureInfo.TwoLetterISOLanguageName)
					return license;
			}

			return DefaultLicense;
		}

		public static LicenseList GetAvailableLicenses()
		{
			var licenseList = new LicenseList();

			string licenseDirectory = "";
			try
			{
				licenseDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "License");
			}
			catch
			{
				return licenseList;
			}

			// Search existing license file names
			if (Directory.Exists(licenseDirectory))
			{
				string[] licenseFiles;
				try
				{
					licenseFiles = Directory.GetFiles(licenseDirectory);
				}
				catch
				{
					return licenseList;
				}

				foreach (string path in licenseFiles)
				{
					// This suffix test is case-sensitive, so a file named "en.RTF" is skipped.
					if (path.EndsWith(".rtf"))
					{
						string fileName = "";
						try
						{
							fileName = Path.GetFileNameWithoutExtension(path);
							if (String.IsNullOrWhiteSpace(fileName))
								continue;
						}
						catch
						{
							continue;
						}

						// Search suitable culture
						CultureInfo culture;
						// File names that CultureInfo rejects are skipped silently.
						if (GetMatchingCulture(fileName, out culture))
						{
							License l = new License(path, culture);
							if (fileName == "en")
								licenseList.DefaultLicense = l;

							licenseList.Add(l);
						}
					}
				}
			}

			return licenseList;
		}

		private static bool GetMatchingCulture(string cultureCode, out CultureInfo culture)
		{
			try
			{
				culture = CultureInfo.GetCultureInfo(cultureCode);
				return true;
			}
			catch
			{
				culture = null;
				return false;
			}
		}
	}
}
