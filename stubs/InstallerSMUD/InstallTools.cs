/*
 * Stand-in for the InstallerSMUD library, namespace InstallerCommon: the file, folder, registry and
 * process work of the installer, done for real, and the product payload, a small zip of blank
 * placeholder files carried in this assembly instead of the product. The parts that only Windows
 * has (the filter driver and the window manager) are stand-ins that report what they were asked
 * through the event handler and return. Failures are reported, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;

namespace InstallerCommon
{
    public class InstallTools
    {
        public delegate void InstallToolsEventHandler(string DisplayString, int PercentDone, int DebugLevel, bool Display);

        public static string InstallMode;

        public struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private InstallToolsEventHandler Handler;

        public void InitializeEventHandler(InstallToolsEventHandler handler)
        {
            Handler = handler;
        }

        private void Report(string text, int percent = 0)
        {
            if (Handler != null)
                Handler(text, percent, 10, false);
        }

        public void ExecuteProcess(string file, string args, bool wait, int seconds, ProcessWindowStyle style)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, CreateNoWindow = true, WindowStyle = style };
                using (Process process = Process.Start(info))
                {
                    if (wait && !process.WaitForExit(seconds * 1000))
                        Report(String.Format("Still Running After {0} Seconds: {1} {2}", seconds, file, args));
                }
                Report(String.Format("Executed: {0} {1}", file, args));
            }
            catch (Exception ex)
            {
                Report(String.Format("Could Not Execute {0}: {1}", file, ex.Message));
            }
        }

        // The flag's meaning is not shown by any caller; the file is deleted either way.
        public void DeleteFile(string path, bool flag)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    Report(String.Format("Deleted File: {0}", path));
                }
            }
            catch (Exception ex)
            {
                Report(String.Format("Could Not Delete File {0}: {1}", path, ex.Message));
            }
        }

        // The flag's meaning is not shown by any caller; the folder is deleted either way.
        public void RecursiveDelete(DirectoryInfo folder, int percent, bool flag)
        {
            try
            {
                if (folder.Exists)
                {
                    folder.Delete(true);
                    Report(String.Format("Deleted Folder: {0}", folder.FullName), percent);
                }
            }
            catch (Exception ex)
            {
                Report(String.Format("Could Not Delete Folder {0}: {1}", folder.FullName, ex.Message), percent);
            }
        }

        public void CopyFileIfExists(string fromFolder, string toFolder, string name)
        {
            string from = Path.Combine(fromFolder, name);
            try
            {
                if (!File.Exists(from))
                    return;
                Directory.CreateDirectory(toFolder);
                File.Copy(from, Path.Combine(toFolder, name), true);
                Report(String.Format("Copied File: {0} To {1}", from, toFolder));
            }
            catch (Exception ex)
            {
                Report(String.Format("Could Not Copy File {0}: {1}", from, ex.Message));
            }
        }

        public void DeleteRegistries(RegistryHive hive, string path)
        {
            DeleteKeyTree(hive, path, RegistryView.Registry32, RegistryView.Default);
        }

        public void RemoveLegacyUninstallEntryProduct(string key, bool flag)
        {
            string path = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + key;
            if (flag)
                DeleteKeyTree(RegistryHive.LocalMachine, path, RegistryView.Default, RegistryView.Registry32);
            else
                DeleteKeyTree(RegistryHive.LocalMachine, path, RegistryView.Default);
        }

        private void DeleteKeyTree(RegistryHive hive, string path, params RegistryView[] views)
        {
            foreach (RegistryView view in views)
            {
                try
                {
                    RegistryKey.OpenBaseKey(hive, view).DeleteSubKeyTree(path, false);
                }
                catch (Exception ex)
                {
                    Report(String.Format("Could Not Delete Registry {0}: {1}", path, ex.Message));
                }
            }
            Report(String.Format("Deleted Registry: {0}", path));
        }

        public void DeleteDesktopShortcuts(string name)
        {
            foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.CommonDesktopDirectory })
                DeleteFile(Path.Combine(Environment.GetFolderPath(folder), name + ".lnk"), false);
        }

        public void DeleteStartMenuShortcuts()
        {
            RecursiveDelete(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "talnenia")), 0, true);
        }

        public static byte[] GetSMResourceSystemMechanic()
        {
            using (Stream stream = typeof(InstallTools).Assembly.GetManifestResourceStream("SystemMechanic.zip"))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public void UnzipStream(Stream stream, string folder, int fromPercent, int toPercent)
        {
            try
            {
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    int done = 0;
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.Combine(folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (entry.Name.Length > 0)
                            using (Stream from = entry.Open())
                            using (FileStream to = new FileStream(target, FileMode.Create))
                                from.CopyTo(to);
                        done++;
                        Report(String.Format("INSTALL Copied File: {0}", target), fromPercent + (toPercent - fromPercent) * done / archive.Entries.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                Report(String.Format("Could Not Unzip To {0}: {1}", folder, ex.Message), fromPercent);
            }
        }

        /// <summary>
        /// PendingFileRenameOperations holds pairs of names, the file and where it goes ("" to
        /// delete it); the pairs whose first name is this file are removed.
        /// </summary>
        public void ClearFromPendingRenameOperations(FileInfo file)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager", true))
                {
                    string[] pairs = key == null ? null : key.GetValue("PendingFileRenameOperations") as string[];
                    if (pairs == null)
                        return;
                    List<string> kept = new List<string>();
                    for (int i = 0; i + 1 < pairs.Length; i += 2)
                        if (!pairs[i].TrimStart('\\', '?', '!').Equals(file.FullName, StringComparison.OrdinalIgnoreCase))
                        {
                            kept.Add(pairs[i]);
                            kept.Add(pairs[i + 1]);
                        }
                    key.SetValue("PendingFileRenameOperations", kept.ToArray(), RegistryValueKind.MultiString);
                }
            }
            catch (Exception ex)
            {
                Report(String.Format("Could Not Clear Pending Rename Of {0}: {1}", file.FullName, ex.Message));
            }
        }

        // Stand-ins for the filter driver and the window manager.

        public void InstallPGFilterDriver(string path)
        {
            Report(String.Format("Stand-In: PGFilter Driver Not Installed From {0}", path));
        }

        public void UninstallPGFilterDriver()
        {
            Report("Stand-In: PGFilter Driver Not Uninstalled");
        }

        public void SetForegroundWindow(Process process)
        {
            Report(String.Format("Stand-In: Window Of {0} Not Brought To The Foreground", process.ProcessName));
        }

        public Process GetForegroundProcess()
        {
            Report("Stand-In: The Current Process Is Taken As The Foreground One");
            return Process.GetCurrentProcess();
        }

        public NativeRect GetWindowRect(Process process)
        {
            Report(String.Format("Stand-In: No Window Rectangle For {0}", process.ProcessName));
            return new NativeRect();
        }

        public void RestoreWindow(Process process)
        {
            Report(String.Format("Stand-In: Window Of {0} Not Restored", process.ProcessName));
        }

        public void SetWindowPos(Process process, int x, int y, int width, int height)
        {
            Report(String.Format("Stand-In: Window Of {0} Not Moved To {1},{2} {3}x{4}", process.ProcessName, x, y, width, height));
        }
    }
}
