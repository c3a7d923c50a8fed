/*
 * Stand-in for the Telemetry library: the uninstall event goes to telemetry.log in the temp folder
 * instead of the telemetry service.
 */
using System;
using System.IO;

namespace Telemetry
{
    public static class TelemetryControl
    {
        public static void RecordUninstallEvent(string serialNumber)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "telemetry.log"), String.Format("{0:u}\tUNINSTALL\t{1}{2}", DateTime.Now, serialNumber, Environment.NewLine));
        }
    }
}
