/*
 * Stand-in for the talnenia.Controller namespace of talnenia.Common: the install telemetry event,
 * a process check and the licence client. Telemetry goes to telemetry.log in the temp folder
 * instead of the telemetry service. The licence client stands in for the licence server: it holds
 * no licence and refuses every activation, and it has no URL to give.
 */
using System;
using System.IO;
using talnenia.EntitlementDefinitions;

namespace talnenia.Controller
{
    public enum InstallType
    {
        Install,
        Update,
        Uninstall
    }

    public enum InstallResult
    {
        Success,
        Failure
    }

    public class InstallEvent
    {
        public string Version { get; set; }
        public InstallType InstallType { get; set; }
        public InstallResult InstallResult { get; set; }
        public string InstallLocation { get; set; }
        public string VersionFrom { get; set; }
        public string SerialNumber { get; set; }
    }

    public static class TelemetryController
    {
        public static InstallEvent installEvent = new InstallEvent();

        /// <summary>Appends one line for the event, with the install event's fields.</summary>
        public static void RecordInstallEvent(string name, string details)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "telemetry.log"), String.Format(
                "{0:u}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}{9}", DateTime.Now, name, installEvent.Version,
                installEvent.InstallType, installEvent.InstallResult, installEvent.InstallLocation,
                installEvent.VersionFrom, installEvent.SerialNumber, details.Replace("\r", "").Replace("\n", " | "), Environment.NewLine));
        }
    }

    public static class BrowserHelper
    {
        public static bool IsProcessRunning(string name)
        {
            return talnenia.Common.CommonUtil.IsProcessRunning(name);
        }
    }

    public static class EntitlementController
    {
        public static string SerialNumber
        {
            get { return ""; }
        }

        public static void InitializeReadOnly()
        {
        }

        public static bool Initialize(bool writable)
        {
            return true;
        }

        public static class Performance
        {
            public static class Product
            {
                public static string EmailAddress
                {
                    get { return ""; }
                }
            }
        }

        public static Entitlements.EntitlementErrorCode ActivateTrial(string productId, string applicationId, string ecommId, string emailAddress, string version)
        {
            return Entitlements.EntitlementErrorCode.Refused;
        }

        public static Entitlements.EntitlementErrorCode ActivateLicense(string key, string emailAddress)
        {
            return Entitlements.EntitlementErrorCode.Refused;
        }

        public static string GetUrl(string ecommId, string productId, string pageId, string language, string version)
        {
            return "";
        }
    }
}
