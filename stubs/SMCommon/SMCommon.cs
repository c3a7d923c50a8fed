/*
 * Stand-in for the SMCommon library's telemetry client: an exception goes to telemetry.log in the
 * temp folder instead of the telemetry service.
 */
using System;
using System.IO;

namespace SMCommon
{
    public static class Telemetry
    {
        public static class Active
        {
            public static void TrackException(Exception exception)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "telemetry.log"), String.Format("{0:u}\tEXCEPTION\t{1}{2}", DateTime.Now, exception.ToString().Replace("\r", "").Replace("\n", " | "), Environment.NewLine));
            }
        }
    }
}
