using System;
using System.Diagnostics;
using System.IO;

namespace lanrinia
{
    /// <summary>
    /// Hands over to the updater beside the program (AutoUpdate.exe), which restarts the program with an argument once it is done.
    /// </summary>
    public static class AutoUpdateStart
    {
        /// <summary>
        /// True when the updater was started and the program must exit now.
        /// </summary>
        public static bool doUpdate(string[] args)
        {
            string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdate.exe");
            if (!File.Exists(updater))
                return false;
            Process.Start(new ProcessStartInfo(updater) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            return true;
        }
    }
}
