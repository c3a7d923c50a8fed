/*
 * Stand-in for ProcessManager of the InstallerSMUD library: ends processes by name, never the
 * current one.
 */
using System.Diagnostics;

namespace InstallerCommon
{
    public static class ProcessManager
    {
        public static void localProcessKillByName(string name)
        {
            int current = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcessesByName(name))
            {
                try
                {
                    if (process.Id != current)
                        process.Kill();
                }
                catch
                {
                    // Gone already, or not ours to end.
                }
            }
        }

        /// <summary>Ends the anti-malware engine's process.</summary>
        public static void KillZAM()
        {
            localProcessKillByName("ZAM");
        }
    }
}
