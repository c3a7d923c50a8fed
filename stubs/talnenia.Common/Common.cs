/*
 * Stand-in for the talnenia.Common library, namespace talnenia.Common: the names, folders and
 * settings shared by the products. It holds plain values in their place; the event log and the
 * power plans, which only Windows has, are stand-ins that do nothing and return.
 */
using System.Diagnostics;

namespace talnenia.Common
{
    public static class TalneniaFolderPaths
    {
        public const string CompanyNameFolder = "talnenia technologies";
        public const string CompanyNameProduct = "System Mechanic";
        public const string PrivacyGuardianExecutableName = "PrivacyGuardian.exe";
    }

    public static class CommonConstants
    {
        public const string ApplicationExeName = "talnenia.exe";
        public const string ApplicationName = "talnenia";
        // The old and the new name of the settings folder under the company folder.
        public const string SystemMechanic = "SystemMechanic";
        public const string talnenia = "talnenia";
        public const string _SSTrayAbortEvent = "talneniaSSTrayAbortEvent";
    }

    public static class ApplicationConstants
    {
        public const string PG_ApplicationId = "2A9D05E9-6CF8-400D-9882-924D2685E9CE";
        public const string SMX_ApplicationId = "E39910F2-0AFF-4D7E-9BE8-1DBA982D8188";
    }

    public enum InstalledProduct
    {
        SystemMechanic
    }

    public static class CommonUtil
    {
        /// <summary>Takes the name with or without ".exe".</summary>
        public static bool IsProcessRunning(string name)
        {
            if (name.ToLower().EndsWith(".exe"))
                name = name.Substring(0, name.Length - 4);
            return Process.GetProcessesByName(name).Length > 0;
        }

        /// <summary>Stand-in: Windows power plans are not touched.</summary>
        public static void RemovePowerProfiles()
        {
        }
    }

    public static class Settings
    {
        public static class UserData
        {
            public static bool PGTrackingEnabled { get; set; }
        }

        public static class AppData
        {
            /// <summary>Stand-in: there is no product settings store to reload.</summary>
            public static void ReloadData()
            {
            }
        }
    }

    /// <summary>Stand-in for the Windows event log source of a product: nothing is registered.</summary>
    public static class EventLogger
    {
        public static void Install(string path, InstalledProduct product)
        {
        }

        public static void UnInstall(InstalledProduct product)
        {
        }
    }
}
