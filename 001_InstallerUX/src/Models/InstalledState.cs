/*
 * Holds what is known about an existing installation: scope, platform, folder, version and a UWP
 * flag, all starting unset. ToString builds a debugging summary, and IsValid checks that the
 * required fields are set without reading anything from the system.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace InstallerUX.Models
{
   public class InstalledState
   {
      public InstallScope       Scope;
      public InstallPlatform    Platform;
      public string             Folder;
      public Version            Version;
      public bool               InstallationDetected;
      public bool               InstalledForUwp;

      public InstalledState()
      {
         Scope = InstallScope.NotSet;
         Platform = InstallPlatform.NotSet;
         Folder = String.Empty;
         Version = null;
         InstallationDetected = false;
         InstalledForUwp = false;
      }

      public override string ToString()
      {  // Mostly for debugging purposes
         try
         {
            if (!InstallationDetected)
               return "Not detected";
            string version;
            try
            {
                try
                {
                    version = Version.ToString(4);
                }
                catch
                {
                    version = Version.ToString(3);
                }
            }
            catch
            {
               version = "unknown";
            }
            return "Version: " + version + ", platform: " + Platform.ToString() + ", scope: " + Scope.ToString()
               + ", folder: " + (String.IsNullOrEmpty(Folder) ? "unknown" : Folder)  + ", with UWP: " + InstalledForUwp.ToString();
         }
         catch
         {
            return "invalid";
         }
      }

      /// <summary>
      /// Checks for the presence of mandatory properties.
      /// Does not try to load any information from the system.
      /// </summary>
      public bool IsValid()
      {
         // Folder and InstalledForUwp are not needed for a valid state.
         if (!InstallationDetected)
            return false;
         if (Version == null)
             return false;
         if (Platform == InstallPlatform.NotSet || Platform == InstallPlatform.Unknown)
             return false;
         if (Scope == InstallScope.NotSet)
             return false;
         return true;
      }
   }
}
