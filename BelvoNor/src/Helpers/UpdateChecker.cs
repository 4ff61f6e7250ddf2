/*
 * Runs an external updater from the add-in's folder. It does nothing if a process with the
 * updater's name is already running. Otherwise it runs a /justcheck pass and waits for it, and
 * only on exit code 0 launches a /checknow pass without waiting. Any exception is logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BelvoNor.Helpers
{
    public static class UpdateChecker
    {
        const string processName = "zi-updater";

        static string GetApplicationFolder()
        {
            // CodeBase is a file URI. LocalPath turns it into a file system path, and
            // GetDirectoryName strips the assembly file name.
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }

        static bool IsUpdateRunning()
        {
            // GetProcessesByName matches names without the .exe extension, so the name lacks it
            // here.
            return Process.GetProcessesByName(processName).Length != 0;
        }

        static Process CreateUpdateProcess(string arguments)
        {
            return new Process
            {
                StartInfo =
                {
                    WorkingDirectory = GetApplicationFolder(),
                    FileName = "zi-updater.EXE",
                    Arguments = arguments,
                    WindowStyle = ProcessWindowStyle.Maximized
                }
            };
        }

        public static void CheckUpdate()
        {
            try
            {
                if (IsUpdateRunning())
                    return;

                var proc = CreateUpdateProcess("/justcheck");
                proc.Start();
                // This blocks the calling thread until the check process exits.
                proc.WaitForExit();

                if (proc.ExitCode == 0)
                {
                    var nowUpdateProcess = CreateUpdateProcess("/checknow");
                    nowUpdateProcess.Start();
                }                
            }
            catch (Exception ex)
            {
                Bratatra.Framework.Core.Log.Interface.LogManager.Log(ex, "Failed to launch updater");
            }
        }
    }
}
