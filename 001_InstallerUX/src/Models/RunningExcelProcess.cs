/*
 * Tracks running processes named EXCEL and reports through IsRunning whether any are still alive.
 * It raises a change notice when the list is rebuilt, when Close is called, or when a watched
 * process exits. The constructor takes the first snapshot.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace InstallerUX.Models
{
   public class RunningExcelProcess : PropertyNotifyBase
   {
      List<Process> _processes;

      public RunningExcelProcess()
      {
         Refresh();
      }

      public void Refresh()
      {
         try
         {
            // Old handles are unhooked and released before a new snapshot replaces them, so their
            // Exited handlers are detached.
            if (_processes != null)
            {
               foreach (var p in _processes)
               {
                  p.Exited -= HandleProcessExit;
                  p.Close();
               }
               _processes.Clear();
            }
            _processes = Process.GetProcessesByName("EXCEL")?.ToList();
            foreach (var p in _processes)
            {
               // Without EnableRaisingEvents, Exited never fires and IsRunning would not update
               // when the user closes Excel. A process that cannot be watched is skipped.
               try
               {
                  p.EnableRaisingEvents = true;
                  p.Exited += HandleProcessExit;
               }
               catch { }
            }
            OnPropertyChanged("IsRunning");
         }
         catch { }
      }

      public void Close()
      {
         if (_processes != null)
         {
            foreach (var p in _processes)
            {
               try
               {
                  if (p.HasExited)
                     continue;

                  // A process with a main window title gets a close request, which it may decline.
                  // One without such a title is killed outright.
                  if (!String.IsNullOrEmpty(p.MainWindowTitle))
                  {
                     p.CloseMainWindow();
                  }
                  else
                  {
                     p.Kill();
                  }
               }
               catch { }
            }
         }
         OnPropertyChanged("IsRunning");
      }

      public bool IsRunning
      {
         get
         {
            // If no snapshot could be taken, there is no list and nothing counts as running.
            if (_processes != null)
               return _processes.Any(p => p != null && !p.HasExited);

            return false;
         }
      }

      void HandleProcessExit(object sender, EventArgs e)
      {
         OnPropertyChanged("IsRunning");
      }
   }
}
