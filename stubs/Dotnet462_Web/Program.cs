/*
 * Stand-in for the .NET Framework 4.6.2 web installer that Bootstrap carries as Dotnet462_Web: it
 * installs nothing, and records what that installer leaves behind, the Release number of 4.6.2,
 * so that DotNetHelper.SupportsDotNet462 passes after it ran.
 */
using Microsoft.Win32;

namespace Dotnet462_Web
{
    public static class Program
    {
        public static int Main()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                key.SetValue("Release", 394802, RegistryValueKind.DWord);
            return 0;
        }
    }
}
