/*
 * Stand-in for the English locale library, Locale_en-us: the strings that Bootstrap and the setup
 * window ask for, one public property each, in plain English of its own.
 */
namespace Locale_en_us
{
    /// <summary>
    /// Fixed English strings, one public string property each, which Locale.GetString finds by
    /// property name through reflection; Not_Enough_Space and Window_Done hold a {0} filled from
    /// its arguments.
    /// </summary>
    public class LocaleControl
    {
        public string OS_Not_Supported { get { return "This version of Windows is not supported."; } }
        public string Process_Already_Running { get { return "Setup is already running."; } }
        public string Not_Enough_Space { get { return "There is not enough free space on drive {0}."; } }
        public string PG_Trial_Activated { get { return "Your Privacy Guardian trial is active."; } }
        public string SM_Trial_Activated { get { return "Your System Mechanic trial is active."; } }
        public string ProgressUpgradeClearing { get { return "Removing the previous version..."; } }
        public string ProgressUninstallShutdown { get { return "Closing the program..."; } }
        public string ProgressUninstallRemoval { get { return "Finding the installed products..."; } }
        public string ProgressUninstallClearing { get { return "Removing files and settings..."; } }
        public string ProgressUninstallComplete { get { return "The program has been removed."; } }
        public string Window_Ready { get { return "Press Start to begin."; } }
        public string Window_DotNet { get { return "The .NET Framework 4.6.2 is needed first. Press Start to install it."; } }
        public string Window_Button { get { return "Start"; } }
        public string Window_Working { get { return "Working..."; } }
        public string Window_Done { get { return "Finished (code {0}). You may close this window."; } }
    }
}
