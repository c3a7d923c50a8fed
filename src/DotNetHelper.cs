/*
 * Detects the Visual C++ 14 runtime and a .NET Framework 4.x release through registry checks, and
 * runs an embedded prerequisite installer. Results are kept in static flags shared with the rest
 * of the app, and App.Prevent_Shutdown reads DotNetDetected to block logoff. When the .NET check
 * fails, App calls ShowWindow, which opens the setup window and hands it InstallDotNet462 as its
 * install action. That action writes the embedded installer to disk and starts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using talnenia.Common;
using System.Windows;
using InstallerUI;
using Microsoft.Win32;

namespace Bootstrap
{
    public class DotNetHelper
    {
        /// <summary>
        /// Set only by a successful SupportsDotNet462.
        /// </summary>
        public static bool DotNetDetected = false;
        /// <summary>
        /// Set by a successful SupportsDotNet462, and also when a started prerequisite process
        /// exits.
        /// </summary>
        public static bool DotNetInstalled = false;
        public static bool VCRedistInstalled = false;


        public static void ShowWindow()
        {
            // The brand must be initialised first, because the window's constructor takes it.
            Command.InitializeBrand();
            InstallerWindow Window = new InstallerWindow(
                Command.Brand,
                Assembly.GetExecutingAssembly().GetName().Version.ToString()
            );
            Window.InitializeLocale(Command.Locale);
            Window.InitializeUI();

            Window.InitializeDotNetInstaller(InstallDotNet462);

            Window.Show();
        }

        public static bool SupportsVCRedist14()
        {
            // The Runtimes subkey for the OS bitness (X64 or X86) must hold an integer "Installed"
            // value of at least 1. A missing key returns false directly; a missing value makes the
            // cast throw, and the catch turns that into false.
            String path = "SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\";
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            if (System.Environment.Is64BitOperatingSystem)
                path += "X64";
            else
                path += "X86";
            try
            {
                if(key != null)
                using (RegistryKey rk = key.OpenSubKey(path))
                    if (rk != null && (int)rk.GetValue("Installed") >= 1)
                    {
                        VCRedistInstalled = true;
                        return true;
                    }
            }
            catch
            { }

            return false;
        }

        public static bool SupportsDotNet462()
        {
            try
            {
                // The 32-bit registry view is checked before the default view, and the first Full
                // key with a Release value of at least 394802 wins. A missing Release value makes
                // the cast throw, which ends the whole check as false even if the other view would
                // pass.
                foreach (RegistryKey key in new RegistryKey[] { RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32), RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default) })
                    if (key != null)
                        using (RegistryKey rk = key.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                            if (rk != null && (int)rk.GetValue("Release") >= 394802)
                            {
                                DotNetDetected = true;
                                DotNetInstalled = true;
                                return true;
                            }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Writes the given installer bytes to a new GUID-named .exe in the company folder under
        /// common application data, then starts it with the given arguments without waiting for it.
        /// Every failure, including the rethrown write error, is swallowed here, so callers get no
        /// signal beyond DotNetInstalled.
        /// </summary>
        public static void InstallPreReq(byte[] resourceProperty, string args = "")
        {
            String companyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), TalneniaFolderPaths.CompanyNameFolder);
            string PreReqEXE = System.IO.Path.Combine(companyFolder, Guid.NewGuid().ToString() + ".exe");
            try
            {
                if (!Directory.Exists(companyFolder))
                    Directory.CreateDirectory(companyFolder);

                // A new GUID name practically never exists already; if it does and cannot be
                // deleted, a second GUID name is used.
                if (File.Exists(PreReqEXE))
                    try
                    {
                        File.Delete(PreReqEXE);
                        Thread.Sleep(1000);
                    }
                    catch
                    {
                        PreReqEXE = System.IO.Path.Combine(companyFolder, Guid.NewGuid().ToString() + ".exe");
                    }

                try
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(PreReqEXE, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                    {
                        using (System.IO.BinaryWriter br = new System.IO.BinaryWriter(fs))
                        {
                            br.Write(resourceProperty);
                            br.Flush();
                            br.Close();
                        }
                        fs.Close();
                    }
                }
                catch
                {
                    throw new Exception("Prerequisite Installation Error");
                }

                ProcessStartInfo processInfo = new ProcessStartInfo(PreReqEXE);
                processInfo.Arguments = args;
                processInfo.CreateNoWindow = true;
                processInfo.UseShellExecute = true;
                processInfo.RedirectStandardError = false;
                processInfo.RedirectStandardOutput = false;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.Verb = "runas";
                // EnableRaisingEvents is what makes Exited fire; the handler then marks the
                // runtime as installed, whatever the process's exit code, and deletes the
                // installer, which cannot be deleted while it runs.
                Process process = new Process() { StartInfo = processInfo, EnableRaisingEvents = true };
                process.Exited += (sender, e) => { DotNetInstalled = true; try { File.Delete(PreReqEXE); } catch { } };
                process.Start();
            }
            catch
            { }

            if (File.Exists(PreReqEXE))
                try
                {
                    File.Delete(PreReqEXE);
                    Thread.Sleep(1000);
                }
                catch
                {}

        }

        public static void InstallDotNet462()
        {
            // Installs from the embedded Dotnet462_Web resource with no arguments.
            InstallPreReq(Bootstrap.Properties.Resources.Dotnet462_Web);
        }
    }
}
