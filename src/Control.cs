/*
 * Installs, upgrades and removes the desktop application on Windows. Upgrade walks
 * Command.DetectedProductsList and tears down each older installation it recognises (processes,
 * COM registrations, uninstall entries, shortcuts, scheduled tasks), copies entitlement registry
 * values and database files forward, sweeps the legacy folders and then calls Install. Install
 * unpacks the embedded payload, copies the running bootstrapper beside it, and writes branding and
 * uninstall registry entries, shortcuts and a firewall rule; Uninstall reverses these and deletes
 * data folders and registry trees. Progress and diagnostics flow through RaiseControlEvent, which
 * the InstallTools and downloader helpers are also wired to, so ControlEvent subscribers see one
 * stream. Shared state lives mostly in the static Command settings, InstallTools.InstallMode and
 * TelemetryController.installEvent, which each entry point fills in as it goes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Drawing;
using Microsoft.Win32;

using Cleanup;

using InstallerCommon;
using Win32TaskScheduler;
using IWshRuntimeLibrary;
using talnenia.Controller;
using talnenia.Common;



namespace Bootstrap
{
    /// <summary>
    /// Most methods catch and log their own exceptions so that later steps still run. For that
    /// reason a 0 returned by Install or Uninstall means the sequence reached its end, not that
    /// every step inside it succeeded.
    /// </summary>
    class Control
    {
        //consts separated out for easier future editing
        private const string _phoenixFolderName = "Phoenix360";
        /// <summary>
        /// Folder name of the current layout, used under ProgramData, Program Files, the user
        /// profile, LocalAppData and a temp subfolder. _phoenixFolderName above names the older
        /// layout, which upgrade and uninstall migrate from or delete.
        /// </summary>
        private const string _iolotechnologiesFolderName = "talnenia technologies";
        /// <summary>
        /// Folder name for the governor data. RemoveGovernorUserDataFolderAndFiles and
        /// RemoveGovernorProgramDataFolderAndFiles delete it from the user profile and from
        /// ProgramData near the end of Uninstall.
        /// </summary>
        private const string _talneniaGvrFolderName = "talneniaGovernor";

        /// <summary>
        /// Root key that RemoveioloBaseKeyFromReg deletes from both the 32-bit and the default HKLM
        /// views. _talneniaEntitlementInfoKey sits under it, so any entitlement values still
        /// present go in the same step.
        /// </summary>
        private const string _talneniaBaseKey = @"Software\talnenia";
        /// <summary>
        /// First source of the entitlement values epi, eak, eaeml, eeci and ebi read by both copy
        /// methods. RemoveEntitlementInfoFromReg deletes it from both registry views during
        /// Uninstall.
        /// </summary>
        private const string _talneniaEntitlementInfoKey = @"Software\talnenia\entinf";
        /// <summary>
        /// Holds the RegisteredApps multi-string edited by removeFromRegisteredApps and the
        /// ActiveBridgePath, args, staging and Locale values that Install writes. Uninstall deletes
        /// this whole tree as its last registry step.
        /// </summary>
        private const string _phoenixBaseKey = @"Software\talnenia technologies";
        /// <summary>
        /// Parent of the per-product branding keys: Install and the product-only upgrade write
        /// under this path plus a backslash and Command.Brand.ProductID. It is also the fallback
        /// source, and the alternate target, of CopyEntitlementAndRegistry.
        /// </summary>
        private const string _p360EntitlementInfoKey = @"Software\talnenia technologies\entinf";
        /// <summary>
        /// Default target for copied entitlement values. Its presence in a registry view is also
        /// the test CopyEntitlementAndRegistry uses to decide whether to copy database files for
        /// that view.
        /// </summary>
        private const string _phoenixEntitlementInfoKey = @"Software\talnenia technologies\entinf\SystemMechanic";

        /// <summary>
        /// Passed as the wait argument of every InstallTools.ExecuteProcess call in this class.
        /// Changing it changes the wait given to each external tool launch: regsvr32, schtasks,
        /// msiexec, net, regasm and the product executables.
        /// </summary>
        private const int _MSG_SHORT_WAIT = 8;
        
        //used to determine if we should run cleanup immediately on uninstall or wait until detected like phoenix360 did
        private bool CleanupSSRegistryAndAVEngineRan = false; // Record if Cleanup CleanupSSRegistryAndAVEngine ran while upgrading

        /// <summary>
        /// RaiseControlEvent invokes each subscriber separately through BeginInvoke on a
        /// thread-pool thread. Handlers must therefore be thread-safe and cannot rely on receiving
        /// two messages in the order they were raised.
        /// </summary>
        public event EventHandler<ControlEventArgs> ControlEvent;

        /// <summary>
        /// Shared helper for file, registry, process and shortcut work. The constructor routes its
        /// log messages into RaiseControlEvent, so they reach the same ControlEvent subscribers as
        /// this class's own messages.
        /// </summary>
        public InstallerCommon.InstallTools InstallTools;

        /// <summary>
        /// Downloader instance built in the constructor. Its download events are forwarded to
        /// RaiseControlEvent in the same way as the InstallTools events.
        /// </summary>
        private Downloader.DownloaderControl CyrenDownloader;
        

        /// <summary>
        /// P/Invoke declaration of kernel32 MoveFileEx. RemoveLegacyActiveCore calls it with a null
        /// destination and DelayUntilReboot so that Windows deletes a folder at the next restart.
        /// SetLastError lets Marshal.GetLastWin32Error explain a false return.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool MoveFileEx(
                string lpExistingFileName,
                string lpNewFileName,
                MoveFileFlags dwFlags);
        }

        /// <summary>
        /// Bit flags carrying the Win32 MOVEFILE_* values, combinable with | because of [Flags].
        /// Within this class only DelayUntilReboot is passed.
        /// </summary>
        [Flags]
        internal enum MoveFileFlags
        {
            None                = 0,
            ReplaceExisting     = 1,
            CopyAllowed         = 2,
            DelayUntilReboot    = 4,
            WriteThrough        = 8,
            CreateHardlink      = 16,
            FailIfNotTrackable  = 32,
        }

        //constructor
        public Control()
        {

            // Both helpers are created and hooked up first, so any log they emit during later
            // calls is already forwarded through this instance's ControlEvent.
            InstallTools = new InstallerCommon.InstallTools();
            InstallTools.InitializeEventHandler(new InstallerCommon.InstallTools.InstallToolsEventHandler(RaiseControlEvent));

            CyrenDownloader = new Downloader.DownloaderControl();
            CyrenDownloader.InitializeEventHandler(new Downloader.DownloaderControl.DownloadEventHandler(RaiseControlEvent));

            // Read-only entitlement initialisation is best effort: any exception is swallowed so
            // construction itself never fails. Later reads of EntitlementController.SerialNumber
            // in GetSerialNumber sit inside their own try.
            try
            {
                talnenia.Controller.EntitlementController.InitializeReadOnly();
            }
            catch
            {
            }

        } // end Control constructor


        /// <summary>
        /// Asks the tray process to exit by setting the named manual-reset event from
        /// CommonConstants._SSTrayAbortEvent, then polls its presence every 100 ms. After more than
        /// 10 seconds it falls back to KillProcess. The event is reset before the handle is closed,
        /// so if other handles keep it alive, a tray started later does not find it already
        /// signalled.
        /// </summary>
        public static void StopSystemShieldTray(){

            // Terminate SSTray

            EventWaitHandle MyAbortEvent = new EventWaitHandle(false, EventResetMode.ManualReset, CommonConstants._SSTrayAbortEvent);
            // Because the event is ManualReset, it stays signalled until the Reset below, so every
            // waiter on the named event sees it, not just the first one.
            MyAbortEvent.Set();

            DateTime procStart = DateTime.Now;
            // With a 100 ms sleep per pass, the 10-second limit allows roughly 100 checks before
            // the forced kill. The loop ends early as soon as the process is gone.
            while(talnenia.Controller.BrowserHelper.IsProcessRunning("SSTray"))
            {
                System.Threading.Thread.Sleep(100);
                if ((DateTime.Now - procStart).TotalSeconds > 10)
                {
                    // Close process by force
                    KillProcess("SSTray");
                    break;
                }
            }

            MyAbortEvent.Reset();
            MyAbortEvent.Close();

        }

        /// <summary>
        /// Uses the same shutdown handshake and the same named event as StopSystemShieldTray, but
        /// waits on the talneniaTrayApp process. It allows only 2 seconds, about 20 polls at 100
        /// ms, before killing it.
        /// </summary>
        public static void StopTrayApp(){

            //   Terminate TrayApp

            // Inform TrayApp to terminate

            EventWaitHandle MyAbortEvent = new EventWaitHandle(false, EventResetMode.ManualReset, CommonConstants._SSTrayAbortEvent);
            MyAbortEvent.Set();

            // Wait for TrayApp to terminate. If not patiently, terminate it by force

            DateTime procStart = DateTime.Now;
            while(talnenia.Controller.BrowserHelper.IsProcessRunning("talneniaTrayApp"))
            {
                System.Threading.Thread.Sleep(100);
                if ((DateTime.Now - procStart).TotalSeconds > 2)
                {
                    // Close process by force
                    KillProcess("talneniaTrayApp");
                    break;
                }
            }

            MyAbortEvent.Reset();
            MyAbortEvent.Close();
        }

        /// <summary>
        /// Kills pggateway.exe, and then the executable named by
        /// TalneniaFolderPaths.PrivacyGuardianExecutableName, whenever either is running. With
        /// upgrading true and PGTrackingEnabled false, the setting is turned on before the kill.
        /// Uninstall calls this without arguments, so that setting is left alone there.
        /// </summary>
        public static void StopPGGateway(bool upgrading = false){
            if (CommonUtil.IsProcessRunning("pggateway.exe"))
            {
                if (upgrading && talnenia.Common.Settings.UserData.PGTrackingEnabled == false)
                {
                    talnenia.Common.Settings.UserData.PGTrackingEnabled = true;
                }
                KillProcess("pggateway.exe");
            }

            if (CommonUtil.IsProcessRunning(TalneniaFolderPaths.PrivacyGuardianExecutableName))
            {
                KillProcess(TalneniaFolderPaths.PrivacyGuardianExecutableName);
            }

        }

        /// <summary>
        /// Kills the two named executables if they are running. KillProcess strips the .exe suffix
        /// itself, so passing it here is harmless.
        /// </summary>
        public static void StopOldApps()
        {
            if (CommonUtil.IsProcessRunning("SystemMechanic.exe"))
            {
                KillProcess("SystemMechanic.exe");
            }

            if (CommonUtil.IsProcessRunning("Toolkit.exe"))
            {
                KillProcess("Toolkit.exe");
            }

        }


        /// <summary>
        /// Kills every process with the given image name except the current one, so the
        /// bootstrapper is never killed even if it shares the name. Example: "Toolkit.exe" becomes
        /// "toolkit", the extension-less form Process.GetProcessesByName expects. All errors are
        /// swallowed, including access denied or a process exiting mid-loop, so callers get no sign
        /// of failure.
        /// </summary>
        public static void KillProcess(string processName)
        {

            try
            {
                // Attempt to remove the '.exe' extension if the caller passed it.
                // In any case reduce the characters to lower case.
                processName = processName.ToLower().Replace(".exe", "");

                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    // Do not get further processes running on current process
                    if (process.Id != Process.GetCurrentProcess().Id)
                        process.Kill();
                }

            }
            catch
            {
                // Dont cause false positives
            }

        }


        /// <summary>
        /// Deletes three files from a GUID-named subfolder of the ProgramData folder named by
        /// _iolotechnologiesFolderName. Upgrade calls it in the same try as, and after,
        /// StopPGGateway and the tray stoppers. The second DeleteFile argument differs between the
        /// JSON file and the .dat files; its meaning belongs to InstallTools.
        /// </summary>
        private void ClearPGData()
        {

            string phoenixFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _iolotechnologiesFolderName);
            InstallTools.DeleteFile(Path.Combine(phoenixFolder, "{97653814-8BC4-4439-BF04-07D054443D89}", "pg_data.json"), false);
            InstallTools.DeleteFile(Path.Combine(phoenixFolder, "{97653814-8BC4-4439-BF04-07D054443D89}", "access.dat"), true);
            InstallTools.DeleteFile(Path.Combine(phoenixFolder, "{97653814-8BC4-4439-BF04-07D054443D89}", "profiles.dat"), true);

        }


        /// <summary>
        /// Upgrade entry point. With AddProductOnly it only ensures the branding key for
        /// Command.Brand.ProductID exists and writes eeci when that value is absent, returning 1 on
        /// that write and -1 on every other path. Otherwise an empty DetectedProductsList leads to
        /// a plain Install. A non-empty list is torn down product by product, the legacy folders,
        /// tasks and firewall rule are swept, and Install(true, ...) runs, whose result is
        /// returned. Any failure it catches returns -1.
        /// </summary>
        public Int32 Upgrade(bool AddProductOnly = false)
        {
            //Bootstrap Upgrade
            talnenia.Controller.TelemetryController.installEvent.InstallType = InstallType.Update;

            // Called for its side effects: it logs the serial number and stores it on the
            // telemetry install event before any branch can return.
            GetSerialNumber();

            if (AddProductOnly)
            {
                // Builds the same key Install fills, the entinf key under _phoenixBaseKey plus the
                // product ID. Example: ProductID X gives Software\talnenia technologies\entinf\X.
                string baseReg = @"Software\talnenia technologies" + @"\entinf\" + Command.Brand.ProductID;

                // Opened writable in the default view and created with ReadWriteSubTree if
                // missing, so the SetValue below has write access.
                RegistryKey productKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(baseReg, true);
                if (productKey == null)
                {
                    productKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(baseReg, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                if (productKey != null)
                {
                    Object ecommID = productKey.GetValue("eeci");
                    // eeci is written only when it is absent. An EcommID set by an earlier install
                    // is never replaced; in that case the method falls through to the failure
                    // message and returns -1.
                    if (ecommID == null)
                    {
                        try
                        {
                            productKey.SetValue("eeci", Command.Brand.EcommID.ToLower(), RegistryValueKind.String);
                            this.RaiseControlEvent(String.Format("INSTALL Set {0} Product EcommID As: {1}", Command.Brand.ProductID, Command.Brand.EcommID.ToLower()), 100, 10, false);
                            // The only success exit of the product-only path. A SetValue exception
                            // is logged and then also ends in the failure message and -1.
                            return 1;
                        }
                        catch (Exception ex)
                        {
                            // Dont continue
                            this.RaiseControlEvent(String.Format("Exception Setting Branding Registry: {0}\r\n{1}", ex.Message, ex.StackTrace), 100, 10, false);
                        }
                    }

                }
                else
                {
                    this.RaiseControlEvent(String.Format("INSTALL EcommID And ProductID Are Already Set, Leaving Them As Is"), 100, 10, false);
                }
                this.RaiseControlEvent(String.Format("INSTALL Failed To Set {0} Product EcommID As: {1}", Command.Brand.ProductID, Command.Brand.EcommID.ToLower()), 100, 10, false);

                return -1;
            }

            // Filled only by the P360 branch of the loop below and handed to Install as its third
            // argument.
            string oldP360InstallationPath = null;
            bool hasActiveCore = false;

            // InstallMode is shared static state on InstallTools. Install overwrites it with
            // "Install" once its disk-space check passes.
            InstallerCommon.InstallTools.InstallMode = "Upgrade";

            // The cleanup plugin fills DetectedProductsList on first use. Audit and Uninstall use
            // the same guard, so whichever entry point runs first initialises it.
            if (Command.DetectedProductsList == null)
            {
                Command.InitializeCleanupPlugin();
            }

            // No older product found, so the upgrade becomes a fresh install. Install(false)
            // resets the telemetry InstallType from Update to Install, so this case is reported as
            // an install.
            if (Command.DetectedProductsList.Count == 0)
            {
                this.RaiseControlEvent(String.Format("Preparing To Install System Mechanic v{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()), 0, 10, false);
                int RCode = Install();
                // Install already opens the PostInstall page when it succeeds, so this path can
                // open two pages. WebUpdate is browsed whatever RCode is.
                RedirectURLBrowse("WebUpdate");
                return RCode;
            }
            else
            {
                try
                {
                    // Each detected product is handled by the first branch whose name test
                    // matches. Contains tests catch families (ActiveCore, SCU), equality tests
                    // catch exact versions, and names that match no branch are ignored.
                    foreach (Product p in Command.DetectedProductsList)
                    {
                        // ActiveCore is only flagged here. Its two uninstall entries are removed
                        // once, after the loop, however many ActiveCore products were detected.
                        if (p.Name.Contains("ActiveCore"))
                        {
                            hasActiveCore = true;
                        }
                        else if (p.Name == "SM17.1-19.0")
                        {
                            // This branch does the most work. In order it disables tasks, stops
                            // processes and the filter driver, unregisters COM servers from the
                            // old folder and drops the uninstall entry. It then migrates
                            // entitlement and settings, and finally deletes ProgramData\talnenia.
                            // Migration has to come before that delete, because
                            // CopyLegacyEntitlementAndRegistry reads database files from that same
                            // folder.
                            this.RaiseControlEvent(String.Format("Preparing System Mechanic For Upgrade to v{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()), 0, 10, false);
                            // Runs before the stop calls below, so both task folders are already
                            // disabled when their processes are killed.
                            DisableTasks();

                            // One empty catch covers the whole stop sequence. If StopPGGateway
                            // throws, for example, the tray stoppers, ClearPGData and the driver
                            // uninstall after it are all skipped silently.
                            try
                            {
                                StopOldApps();
                                // true marks an upgrade, so PGTrackingEnabled is switched on
                                // before the gateway is killed if it was off.
                                StopPGGateway(true);
                                StopSystemShieldTray();
                                StopTrayApp();
                                ClearPGData();
                                this.RaiseControlEvent(String.Format("Uninstalling PGFilter Driver"), 3, 10, false);
                                InstallTools.UninstallPGFilterDriver();
                            }
                            catch
                            {

                            }

                            // Undoes COM and shell registrations from the old InstallLocation
                            // before its files are removed. Each DLL and executable is checked for
                            // existence first, except sstray.exe, which is launched without a
                            // check. Exceptions are logged and do not stop the upgrade.
                            try
                            {
                                // Resolve the absolute path of the Toolkit executable. Then unregister it
                                string toolkitexePath = System.IO.Path.Combine(p.InstallLocation, "toolkit.exe");

                                if (System.IO.File.Exists(toolkitexePath))
                                {
                                    this.RaiseControlEvent(String.Format("UNINSTALL Unregistering ToolKit.exe"), 5, 10, false);
                                    InstallTools.ExecuteProcess(toolkitexePath, " /unregserver", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                                }

                                // Attempt to resolve Incinerator 
                                string incineratorPath = System.IO.Path.Combine(p.InstallLocation, "incinerator.dll");
                                if (System.IO.File.Exists(incineratorPath))
                                {
                                    // regsvr32 /u /s unregisters the DLL silently. Quoting the
                                    // path keeps spaces in InstallLocation from splitting the
                                    // argument. The root, x86 and x64 copies are each tried in
                                    // turn.
                                    InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "regsvr32.exe"), "\"" + incineratorPath + "\" /u /s", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                                }

                                incineratorPath = System.IO.Path.Combine(p.InstallLocation, "x86", "incinerator.dll");
                                if (System.IO.File.Exists(incineratorPath))
                                {
                                    InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "regsvr32.exe"), "\"" + incineratorPath + "\" /u /s", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);

                                }

                                incineratorPath = System.IO.Path.Combine(p.InstallLocation, "x64", "incinerator.dll");
                                if (System.IO.File.Exists(incineratorPath))
                                {
                                    InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "regsvr32.exe"), "\"" + incineratorPath + "\" /u /s", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                                }

                                incineratorPath = System.IO.Path.Combine(p.InstallLocation, "incinerator.exe");
                                if (System.IO.File.Exists(incineratorPath))
                                {
                                    // The executable copy is unregistered with /unregserver, the
                                    // counterpart of the /regserver call Install makes on the new
                                    // copy.
                                    InstallTools.ExecuteProcess(incineratorPath, " /unregserver", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                                }

                                // Attemp to unregister SSTray by calling it directly
                                InstallTools.ExecuteProcess(System.IO.Path.Combine(p.InstallLocation, "sstray.exe"), " /unregister", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                            }

                            catch (Exception ex)
                            {
                                RaiseControlEvent(String.Format("Upgrade Exception: {0}", ex), 0, 3, false);
                            }

                            // Failing to remove the old uninstall entry aborts the whole upgrade
                            // with -1. That happens before shortcuts, entitlement or data are
                            // touched. The true second argument differs from most other branches;
                            // its meaning belongs to InstallTools.
                            try
                            {
                                // Same GUID that Install registers the new uninstall entry under
                                // and that Uninstall removes.
                                InstallTools.RemoveLegacyUninstallEntryProduct("{95129D61-FF52-4FA8-A403-3E31FC5D9696}", true);
                            }
                            catch (Exception ex)
                            {
                                RaiseControlEvent(String.Format("SM19 Upgrade Exception: {0}", ex), 0, 3, false);
                                return -1;
                            }

                            // Old shortcuts are removed by name here; Install creates the new ones
                            // later with InstallShortcut.
                            InstallTools.DeleteDesktopShortcuts(TalneniaFolderPaths.CompanyNameProduct);
                            InstallTools.DeleteDesktopShortcuts("Privacy Guardian");
                            InstallTools.DeleteDesktopShortcuts("Malware Killer");
                            InstallTools.DeleteStartMenuShortcuts();
                            // Copies entitlement values and database files into the new layout. It
                            // must precede the RecursiveDelete of ProgramData\talnenia at the end
                            // of this branch, which removes the legacy copy's source folder.
                            CopyEntitlementAndRegistry();
                            // Moves the ProgramData data folder from the
                            // CommonConstants.SystemMechanic name to the CommonConstants.talnenia
                            // name, replacing any folder already at the new name.
                            CopySettings();
                            SM17UpgradeCleanup(false);

                            // Telemetry records the location and version being upgraded from. When
                            // several branches run, the last one to set these values wins.
                            talnenia.Controller.TelemetryController.installEvent.InstallLocation = p.InstallLocation;
                            talnenia.Controller.TelemetryController.installEvent.VersionFrom = p.Version.ToString();

                            // Cleanup
                            string AppDataDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "talnenia");
                            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(AppDataDir), 0, true);

                        }
                        else if (p.Name == "SM17.0")
                        {
                            // Same pattern as the branch above, but without stopping processes,
                            // unregistering COM servers or moving settings. A failure removing the
                            // uninstall entry still aborts with -1.
                            this.RaiseControlEvent(String.Format("Preparing System Mechanic 17.0 For Upgrade to v{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()), 0, 10, false);
                            DisableTasks();

                            try
                            {
                                InstallTools.RemoveLegacyUninstallEntryProduct("{BF979795-8FC8-4FB5-AC26-CC753CA140BE}", false);
                            }
                            catch (Exception ex)
                            {
                                this.RaiseControlEvent(String.Format("SM17 Upgrade Exception: {0}", ex), 0, 3, false);
                                return -1;
                            }

                            InstallTools.DeleteDesktopShortcuts(TalneniaFolderPaths.CompanyNameProduct);
                            InstallTools.DeleteStartMenuShortcuts();
                            CopyEntitlementAndRegistry();
                            SM17UpgradeCleanup(false);


                            talnenia.Controller.TelemetryController.installEvent.InstallLocation = p.InstallLocation;
                            talnenia.Controller.TelemetryController.installEvent.VersionFrom = p.Version.ToString();

                            // Cleanup
                            string AppDataDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "talnenia");
                            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(AppDataDir), 0, true);
                        }
                        else if (p.Name == "SM16.5")
                        {

                            // Unlike the two branches above, this one deletes ProgramData\talnenia
                            // inside the try, before entitlement copying runs. It also deletes
                            // HKLM SOFTWARE\talnenia, stops the service and kills the service
                            // manager.
                            this.RaiseControlEvent(String.Format("Preparing System Mechanic 16.5 For Upgrade to v{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()), 0, 10, false);
                            DisableTasks();

                            try
                            {
                                InstallTools.RemoveLegacyUninstallEntryProduct("{DD0DFA41-5139-45D0-986C-3C1A5C648CAA}", false);


                                // Cleanup data
                                string AppDataDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "talnenia");
                                InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(AppDataDir), 0, true);
                            }
                            catch (Exception ex)
                            {
                                this.RaiseControlEvent(String.Format("SM16.5 Upgrade Exception: {0}", ex), 0, 3, false);
                                return -1;
                            }

                            InstallTools.DeleteDesktopShortcuts(TalneniaFolderPaths.CompanyNameProduct);
                            InstallTools.DeleteDesktopShortcuts("System Mechanic Professional");
                            InstallTools.DeleteStartMenuShortcuts();
                            CopyEntitlementAndRegistry();
                            SM17UpgradeCleanup(false);
                            // Removes the whole HKLM SOFTWARE\talnenia tree, which contains
                            // _talneniaEntitlementInfoKey. That is why CopyEntitlementAndRegistry
                            // must run before it.
                            InstallTools.DeleteRegistries(RegistryHive.LocalMachine, @"SOFTWARE\talnenia");

                            // Stops the service through net.exe, then kills the service manager by
                            // name. ProcessManager.localProcessKillByName is a separate helper
                            // from this class's KillProcess.
                            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "net.exe"), "stop \"talneniaSystemService\"", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                            ProcessManager.localProcessKillByName("talneniaServiceManager");



                            talnenia.Controller.TelemetryController.installEvent.InstallLocation = p.InstallLocation;
                            talnenia.Controller.TelemetryController.installEvent.VersionFrom = p.Version.ToString();
                        }
                        else if (p.Name == "SM15.5")
                        {

                            // Three older uninstall entries are removed here. An exception on any
                            // of them aborts with -1 and skips the rest of this branch and every
                            // later product.
                            this.RaiseControlEvent(String.Format("Preparing System Mechanic 15.5 For Upgrade to v{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()), 0, 10, false);
                            DisableTasks();

                            try
                            {
                                InstallTools.RemoveLegacyUninstallEntryProduct("{1E5E7177-5156-4541-B8D5-B0C7E9064329}", false);
                                InstallTools.RemoveLegacyUninstallEntryProduct("{55FD1D5A-7AEF-4DA3-8FAF-A71B2A52FFC7}_is1", false);
                                InstallTools.RemoveLegacyUninstallEntryProduct("{BBD3F66B-1180-4785-B679-3F91572CD3B4}_is1", false);

                                // Cleanup data
                                string AppDataDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "talnenia");
                                InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(AppDataDir), 0, true);
                            }
                            catch (Exception ex)
                            {
                                this.RaiseControlEvent(String.Format("SM15 Upgrade Exception: {0}", ex), 0, 3, false);
                                return -1;
                            }

                            InstallTools.DeleteDesktopShortcuts(TalneniaFolderPaths.CompanyNameProduct);
                            InstallTools.DeleteDesktopShortcuts("System Mechanic Professional");
                            InstallTools.DeleteStartMenuShortcuts();
                            CopyEntitlementAndRegistry();
                            SM17UpgradeCleanup(false);
                            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "net.exe"), "stop \"talneniaSystemService\"", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                            ProcessManager.localProcessKillByName("talneniaServiceManager");

                            talnenia.Controller.TelemetryController.installEvent.InstallLocation = p.InstallLocation;
                            talnenia.Controller.TelemetryController.installEvent.VersionFrom = p.Version.ToString();
                        }
                        else if (p.Name == "SM12")
                        {
                            this.RaiseControlEvent(String.Format("Preparing System Mechanic 12 For Upgrade to v{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()), 0, 10, false);
                            DisableTasks();
                            try
                            {
                                InstallTools.RemoveLegacyUninstallEntryProduct("{55FD1D5A-7AEF-4DA3-8FAF-A71B2A52FFC7}_is1", false);

                                // Cleanup data
                                string AppDataDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "talnenia");
                                InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(AppDataDir), 0, true);
                            }
                            catch (Exception ex)
                            {
                                RaiseControlEvent(String.Format("SM12 Upgrade Exception: {0}", ex), 0, 3, false);
                                return -1;
                            }

                            InstallTools.DeleteDesktopShortcuts(TalneniaFolderPaths.CompanyNameProduct);
                            InstallTools.DeleteDesktopShortcuts("System Mechanic Professional");
                            InstallTools.DeleteStartMenuShortcuts();
                            CopyEntitlementAndRegistry();
                            SM17UpgradeCleanup(false);


                            talnenia.Controller.TelemetryController.installEvent.InstallLocation = p.InstallLocation;
                            talnenia.Controller.TelemetryController.installEvent.VersionFrom = p.Version.ToString();
                        }
                        else if (p.Name == "P360")
                        {
                            // For this product the old install location is only remembered and
                            // passed to Install; its files are not touched in this branch, and
                            // tasks are not disabled here.
                            this.RaiseControlEvent(String.Format("Preparing Phoenix360 For Upgrade"), 0, 10, false);


                            try
                            {
                                InstallTools.RemoveLegacyUninstallEntryProduct("{AE251E8F-2A54-49D8-84CC-914D86A0A207}", false);
                            }
                            catch (Exception ex)
                            {
                                this.RaiseControlEvent(String.Format("P360 Upgrade Exception: {0}", ex), 0, 3, false);
                                return -1;
                            }

                            // The desktop shortcut here is named after _phoenixFolderName rather
                            // than CompanyNameProduct.
                            InstallTools.DeleteDesktopShortcuts(_phoenixFolderName);
                            oldP360InstallationPath = p.InstallLocation;


                        }
                        else if (p.Name == "PG")
                        {
                            // There is no try around these calls. An exception from
                            // RemoveLegacyUninstallEntryProduct escapes to the outer catch, which
                            // marks telemetry as Failure and returns -1; the same holds for the MK
                            // and SCU branches.
                            this.RaiseControlEvent(String.Format("INSTALL Removing Legacy PrivacyGuardian"), 0, 10, false);
                            InstallTools.DeleteDesktopShortcuts("PrivacyGuardian");
                            InstallTools.RemoveLegacyUninstallEntryProduct("PrivacyGuardian", false);
                        }
                        else if (p.Name == "MK")
                        {
                            this.RaiseControlEvent(String.Format("INSTALL Removing Legacy Malware Killer"), 0, 10, false);
                            InstallTools.RemoveLegacyUninstallEntryProduct("{8F0CD7D1-42F3-4195-95CD-833578D45057}_is1", false);
                            InstallTools.DeleteDesktopShortcuts("Malware Killer");
                        }
                        else if (p.Name.Contains("SCU"))
                        {
                            // Matches any name containing SCU. It removes the uninstall entry and
                            // the SCU tasks the same way Install does when Command.UninstallSCU is
                            // set.
                            this.RaiseControlEvent(String.Format("INSTALL Removing Legacy System Checkup"), 0, 10, false);
                            InstallTools.RemoveLegacyUninstallEntryProduct("{78B3977C-FE07-4D6C-8ECB-614482F24494}", true);

                            // Remove SCU tasks
                            Win32TaskScheduler.Win32TaskSchedulerControl.DeleteSCUTasks();
                        }
                    }

                    // Uninstall ActiveCore for all cases

                    if(hasActiveCore){
                        // Runs once after the loop. An exception aborts with -1, before the folder
                        // sweep and before Install.
                        this.RaiseControlEvent(String.Format("Preparing ActiveCore For Upgrade"), 0, 10, false);

                        try
                        {
                            InstallTools.RemoveLegacyUninstallEntryProduct("{5E8CEF9E-8C14-4DEC-86E8-435E2A9194F2}", false);
                            InstallTools.RemoveLegacyUninstallEntryProduct("{0E7CDD4F-06C5-4609-9D0A-E056AEA54096}", false);
                        }
                        catch (Exception ex)
                        {
                            this.RaiseControlEvent(String.Format("ActiveCore Upgrade Exception: {0}", ex), 0, 3, false);
                            return -1;
                        }

                    }

                    // All loop paths meet here. The legacy folders named _phoenixFolderName and
                    // talnenia are removed from both ProgramFiles and ProgramFilesX86, each
                    // RecursiveDelete receiving 1 rather than the 0 used elsewhere.
                    this.RaiseControlEvent(Command.Locale.GetString("ProgressUpgradeClearing"), 0, 10, true);
                    string folderName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), _phoenixFolderName);
                    InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(folderName), 1, true);
                    folderName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), _phoenixFolderName);
                    InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(folderName), 1, true);

                    folderName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), "talnenia");
                    InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(folderName), 1, true);
                    folderName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "talnenia");
                    InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(folderName), 1, true);

                    InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "PrivacyGuardian ")), 1, true);

                    // Removing the event log source is best effort: a failure is logged and the
                    // upgrade continues.
                    try
                    {
                        EventLogger.UnInstall(talnenia.Common.InstalledProduct.SystemMechanic);
                    }
                    catch (Exception ex)
                    {
                        this.RaiseControlEvent(String.Format("ERROR Uninstalling event logger: {0}\n{1}", ex, ex.StackTrace), 0, 10, false);
                    }

                    this.RaiseControlEvent(String.Format("UPGRADE Removing Legacy Phoenix360 Tasks"), 0, 10, false);
                    // Deletes the legacy tasks through the Win32TaskScheduler plugin; DisableTasks
                    // earlier in the branches only disabled them with schtasks.
                    DeleteTasks();
                    // Install adds the rule back under the same name, because AddFirewallRule
                    // names the rule after the tray executable's file name without extension.
                    DeleteFirewallRule("talneniaTrayApp");

                    // A percentdone of 0 keeps its progress messages at 0; the returned value is
                    // ignored here.
                    RemoveLegacyActiveCore(0);
                    // Deletes the _phoenixFolderName and talnenia ProgramData folders. By this
                    // point the product branches have already copied what they migrate.
                    RemoveLegacyioloProgramDataFolderAndFiles();
                    // isUpgrade true keeps InstallType as Update and starts Install's progress at
                    // 10 instead of 0.
                    int exitValue = Install(true, null, oldP360InstallationPath);
                    RedirectURLBrowse("WebUpdate");
                    return exitValue;
                }
                catch (Exception ex)
                {
                    // Any uncaught exception from the loop or the sweep ends here. Telemetry is
                    // set to Failure, and only the stack trace is logged, not the exception
                    // message.
                    talnenia.Controller.TelemetryController.installEvent.InstallResult = InstallResult.Failure;
                    this.RaiseControlEvent(String.Format("UPGRADE Caught Exception: {0}", ex.StackTrace), 0, 10, false);
                    return -1;
                }
            }

        }//end of Upgrade

        /// <summary>
        /// Reads the serial number from EntitlementController, logs whether one was found, and
        /// always stores the result on the telemetry install event. If the read throws, the initial
        /// empty string is stored and returned.
        /// </summary>
        private string GetSerialNumber()
        {
            string serialNumber = "";
            try
            {
                serialNumber = talnenia.Controller.EntitlementController.SerialNumber;

                // Process serial number 
                if (!String.IsNullOrEmpty(serialNumber))
                {
                    // Write serialnumber value to log
                    this.RaiseControlEvent(String.Format("Serial Number Detected: {0}", serialNumber), 0, 10, false);
                }
                else
                {
                    this.RaiseControlEvent(string.Format("Serial Number Not Detected"), 0, 10, false);
                }
            }
            catch
            {
            }

            talnenia.Controller.TelemetryController.installEvent.SerialNumber = serialNumber;

            return serialNumber;
        }

        /*//overload when upgrading from a version that doesn't set the app name in the registry like p360 since it's neither compulsory or even needed
     anymore only lets copy if it exists - to be on stand by until p360 upgrades are put back in */
        private bool CopyLegacyEntitlementAndRegistry()
        {
            // Migrates entitlement data from the oldest layout for each HKLM view, 32-bit first
            // and then default. It reads the five values from _talneniaEntitlementInfoKey.
            // Database files are copied only when p360ProductID\SystemMechanic exists in that
            // view, and values missing so far are read from p360ProductID as a fallback. Empty
            // values in the target key are then filled without overwriting any. It returns true in
            // every case.
            string p360EcommID = "a50de83f-efec-48d0-b4dc-3e98620fc509";
            string p360ProductID = @"Software\Phoenix360\entinf";
            this.RaiseControlEvent("Legacy InstallHelper CopyRegistry start", 0, 10, false);
            string ak = "";
            string ae = "";
            string af = "";
            string ag = "";
            string ah = "";


            try
            {
                // Reading both views covers values written through 32-bit registry redirection as
                // well as native ones. On a 32-bit OS both entries open the same view.
                RegistryKey[] bases = new RegistryKey[] {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
            };

                foreach (RegistryKey localKey in bases)
                {
                    if (localKey != null)
                    {
                        string keyName;
                        // get talnenia ent info and store in variables if there
                        using (RegistryKey key = localKey.OpenSubKey(_talneniaEntitlementInfoKey))
                        {
                            try
                            {
                                if (key != null)
                                {
                                    this.RaiseControlEvent("InstallHelper taking talnenia/entinf backup", 0, 10, false);
                                    // When the key exists in this view, every variable is
                                    // reassigned. A value missing here therefore replaces one read
                                    // from the previous view with null.
                                    ag = key.GetValue("epi")?.ToString();
                                    ak = key?.GetValue("eak")?.ToString();
                                    ae = key.GetValue("eaeml")?.ToString();
                                    af = key.GetValue("eeci")?.ToString();
                                    ah = key.GetValue("ebi")?.ToString();
                                }
                            }
                            catch
                            { }
                        }
                        // if there is data in the new location, copy the database files and go to the next regkey
                        if (localKey.OpenSubKey(p360ProductID + @"\SystemMechanic") != null)
                        {
                            // Files go into the new ProgramData folder from two sources in turn,
                            // the plain talnenia folder first and then
                            // _phoenixFolderName\SystemMechanic. Whether the second copy replaces
                            // the first is decided by InstallTools.CopyFileIfExists.
                            string fileName_legacy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "talnenia");
                            string fileName_original = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _phoenixFolderName, "SystemMechanic");
                            string fileName_new = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _iolotechnologiesFolderName, CommonConstants.ApplicationName);


                            string Database = "TalneniaUserDB.idb";
                            string UserDatabase = "UserDB.idb";
                            string Settings = "Settings.idb";
                            string SafetyNet = "SafetyNet.idb";

                            InstallTools.CopyFileIfExists(fileName_legacy, fileName_new, Database);
                            InstallTools.CopyFileIfExists(fileName_original, fileName_new, Database);
                            InstallTools.CopyFileIfExists(fileName_legacy, fileName_new, UserDatabase);
                            InstallTools.CopyFileIfExists(fileName_original, fileName_new, UserDatabase);
                            InstallTools.CopyFileIfExists(fileName_original, fileName_new, Settings);
                            InstallTools.CopyFileIfExists(fileName_original, fileName_new, SafetyNet);


                            // Creates _phoenixEntitlementInfoKey in this view. This is also what
                            // makes CopyEntitlementAndRegistry's presence test pass afterwards on
                            // such machines.
                            localKey?.CreateSubKey(_phoenixEntitlementInfoKey);
                        }
                        else
                        {
                            // This return ends the whole method, not just the current view. If the
                            // 32-bit view lacks the key, the default view is never examined and
                            // the finished message is not logged.
                            return true;
                        }

                        // Fallback: only when the first key gave no eak are all five values
                        // re-read from p360ProductID, overwriting whatever the first read
                        // produced.
                        if (string.IsNullOrEmpty(ak))
                        {
                            using (RegistryKey key = localKey.OpenSubKey(p360ProductID, true))
                            {
                                try
                                {
                                    if (key != null)
                                    {
                                        ag = key.GetValue("epi")?.ToString();
                                        this.RaiseControlEvent(String.Format("InstallHelper taking phoenix360/entinf backup: {0}", ag), 0, 10, false);
                                        ak = key?.GetValue("eak")?.ToString();
                                        ae = key.GetValue("eaeml")?.ToString();
                                        af = key.GetValue("eeci")?.ToString();
                                        ah = key.GetValue("ebi")?.ToString();
                                    }
                                }
                                catch
                                { }
                            }
                        }
                        // Target choice: when epi, lowercased, equals p360EcommID, the values go
                        // to _p360EntitlementInfoKey; otherwise they go to
                        // _phoenixEntitlementInfoKey. An epi differing from the literal only in
                        // letter case still matches.
                        keyName = _phoenixEntitlementInfoKey;
                        if (!string.IsNullOrEmpty(ag) && ag.ToLower().Equals(p360EcommID))
                        {
                            keyName = _p360EntitlementInfoKey;
                        }

                        // Always opened in the default view whichever view localKey is. It is
                        // opened only if it exists, so a missing target means nothing is written
                        // for this pass.
                        using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(keyName, true)) //nothing currently installed
                        {
                            if (key != null)
                            {
                                this.RaiseControlEvent("InstallHelper setting phoenix360/entinf registries", 0, 10, false);
                                // Each value is written only when a source value was found and the
                                // target's current value is empty or absent, so existing data is
                                // never overwritten. Example: source eak "K" with target eak
                                // absent writes "K"; with target eak "J" it stays "J".
                                if (!string.IsNullOrEmpty(ak))
                                {
                                    if (string.IsNullOrEmpty(key?.GetValue("eak")?.ToString()))
                                    {
                                        key.SetValue("eak", ak);
                                    }
                                }
                                if (!string.IsNullOrEmpty(ae))
                                {
                                    if (string.IsNullOrEmpty(key?.GetValue("eaeml")?.ToString()))
                                    {
                                        key.SetValue("eaeml", ae);
                                    }
                                }
                                if (!string.IsNullOrEmpty(af))
                                {
                                    if (string.IsNullOrEmpty(key?.GetValue("eeci")?.ToString()))
                                    {
                                        key.SetValue("eeci", af);
                                    }
                                }
                                if (!string.IsNullOrEmpty(ag))
                                {
                                    if (string.IsNullOrEmpty(key?.GetValue("epi")?.ToString()))
                                    {
                                        key.SetValue("epi", ag);
                                    }
                                }
                                if (!string.IsNullOrEmpty(ah))
                                {
                                    if (string.IsNullOrEmpty(key?.GetValue("ebi")?.ToString()))
                                    {
                                        key.SetValue("ebi", ah);
                                    }
                                }


                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as lacking write access to HKLM, abandons the remaining
                // views and is only logged. The method still returns true.
                this.RaiseControlEvent(String.Format("CopyRegistry Exception: {0}", e), 0, 10, false);

            }
            this.RaiseControlEvent(String.Format("CopyEntitlementRegistry finished"), 0, 10, false);
            return true;
        }

        /// <summary>
        /// Runs the legacy migration first, then repeats the read, copy and fill-empty sequence for
        /// the newer layout. Presence is tested on _phoenixEntitlementInfoKey, files come only from
        /// _phoenixFolderName\SystemMechanic, and the fallback source is _p360EntitlementInfoKey.
        /// Like the legacy method, it returns true in every case and stops at the first view that
        /// lacks the key.
        /// </summary>
        private bool CopyEntitlementAndRegistry()
        {
            CopyLegacyEntitlementAndRegistry();
            string p360EcommID = "a50de83f-efec-48d0-b4dc-3e98620fc509";
            string p360ProductID = _p360EntitlementInfoKey;
            this.RaiseControlEvent("InstallHelper CopyRegistry start", 0, 10, false);
            string ak = "";
            string ae = "";
            string af = "";
            string ag = "";
            string ah = "";


            try
            {
                RegistryKey[] bases = new RegistryKey[] {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
            };

                foreach (RegistryKey localKey in bases)
                {

                    string keyName;
                    // get talnenia ent info and store in variables if there
                    using (RegistryKey key = localKey.OpenSubKey(_talneniaEntitlementInfoKey))
                    {
                        try
                        {
                            if (key != null)
                            {
                                this.RaiseControlEvent("InstallHelper taking talnenia/entinf backup", 0, 10, false);
                                ag = key.GetValue("epi")?.ToString();
                                ak = key?.GetValue("eak")?.ToString();
                                ae = key.GetValue("eaeml")?.ToString();
                                af = key.GetValue("eeci")?.ToString();
                                ah = key.GetValue("ebi")?.ToString();
                            }
                        }
                        catch
                        { }
                    }
                    // if there is data in the new location, copy the database files and go to the next regkey
                    if (localKey.OpenSubKey(_phoenixEntitlementInfoKey) != null)
                    {
                        // Unlike the legacy method, there is a single source folder, and
                        // History.idb is copied along with the four other database files.
                        string fileName_original = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _phoenixFolderName, "SystemMechanic");
                        string fileName_new = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _iolotechnologiesFolderName, CommonConstants.ApplicationName);


                        string Database = "TalneniaUserDB.idb";
                        string UserDatabase = "UserDB.idb";
                        string Settings = "Settings.idb";
                        string SafetyNet = "SafetyNet.idb";
                        string History = "History.idb";

                        InstallTools.CopyFileIfExists(fileName_original, fileName_new, Database);
                        InstallTools.CopyFileIfExists(fileName_original, fileName_new, UserDatabase);
                        InstallTools.CopyFileIfExists(fileName_original, fileName_new, Settings);
                        InstallTools.CopyFileIfExists(fileName_original, fileName_new, SafetyNet);
                        InstallTools.CopyFileIfExists(fileName_original, fileName_new, History);
                    }
                    else
                    {
                        // Leaves the method entirely: no later view is processed and the finished
                        // message is skipped.
                        return true;
                    }

                    if (string.IsNullOrEmpty(ak))
                    {
                        using (RegistryKey key = localKey.OpenSubKey(p360ProductID, true))
                        {
                            try
                            {
                                if (key != null)
                                {
                                    ag = key.GetValue("epi")?.ToString();
                                    this.RaiseControlEvent(String.Format("InstallHelper taking phoenix360/entinf backup: {0}", ag), 0, 10, false);
                                    ak = key?.GetValue("eak")?.ToString();
                                    ae = key.GetValue("eaeml")?.ToString();
                                    af = key.GetValue("eeci")?.ToString();
                                    ah = key.GetValue("ebi")?.ToString();
                                }
                            }
                            catch
                            { }
                        }
                    }
                    keyName = _phoenixEntitlementInfoKey;
                    if (!string.IsNullOrEmpty(ag) && ag.ToLower().Equals(p360EcommID))
                    {
                        keyName = _p360EntitlementInfoKey;
                    }

                    // As in the legacy method, the target is opened in the default view and only
                    // if it already exists; values are filled only where the target is empty.
                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(keyName, true)) 
                    {
                        if (key != null)
                        {
                            this.RaiseControlEvent("InstallHelper setting phoenix360/entinf registries", 0, 10, false);
                            if (!string.IsNullOrEmpty(ak))
                            {
                                if (string.IsNullOrEmpty(key?.GetValue("eak")?.ToString()))
                                {
                                    key.SetValue("eak", ak);
                                }
                            }
                            if (!string.IsNullOrEmpty(ae))
                            {
                                if (string.IsNullOrEmpty(key?.GetValue("eaeml")?.ToString()))
                                {
                                    key.SetValue("eaeml", ae);
                                }
                            }
                            if (!string.IsNullOrEmpty(af))
                            {
                                if (string.IsNullOrEmpty(key?.GetValue("eeci")?.ToString()))
                                {
                                    key.SetValue("eeci", af);
                                }
                            }
                            if (!string.IsNullOrEmpty(ag))
                            {
                                if (string.IsNullOrEmpty(key?.GetValue("epi")?.ToString()))
                                {
                                    key.SetValue("epi", ag);
                                }
                            }
                            if (!string.IsNullOrEmpty(ah))
                            {
                                if (string.IsNullOrEmpty(key?.GetValue("ebi")?.ToString()))
                                {
                                    key.SetValue("ebi", ah);
                                }
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception here is logged and the method still returns true, so callers always
                // proceed to the next upgrade step.
                this.RaiseControlEvent(String.Format("CopyRegistry Exception: {0}", e), 0, 10, false);

            }
            this.RaiseControlEvent(String.Format("CopyEntitlementRegistry finished"), 0, 10, false);
            return true;
        }

        /// <summary>
        /// Renames the ProgramData data folder from CommonConstants.SystemMechanic to
        /// CommonConstants.talnenia under the _iolotechnologiesFolderName parent, and does nothing
        /// if the old folder is missing. Errors are swallowed; if the Move fails after the delete
        /// below, only the old folder remains.
        /// </summary>
        private void CopySettings()
        {
            String baseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _iolotechnologiesFolderName);
            string oldFolder = Path.Combine(baseFolder, CommonConstants.SystemMechanic);
            string newFolder = Path.Combine(baseFolder, CommonConstants.talnenia);
            if (!Directory.Exists(oldFolder))
                return;
            try
            {
                // An existing destination is removed first because Directory.Move throws when the
                // target already exists.
                if (Directory.Exists(newFolder))
                    InstallTools.RecursiveDelete(new DirectoryInfo(newFolder), 0, true);
                Directory.Move(oldFolder, newFolder);
            }
            catch
            {
            }
        }

        //legacy
        private void CleanupSSRegistryAndAVEngine()
        {
            // Make sure that this is called just once

            if (CleanupSSRegistryAndAVEngineRan)
                return;

            // The CleanupSSRegistryAndAVEngineRan field limits this to one run per Control
            // instance. The flag is set only after all four calls return, and UnRegisterAVEngine
            // catches its own exceptions. Each GUID causes work only when a matching Uninstall
            // registry entry exists.
            string[] skipEngines = new[] { "{D4A6E342-907C-4CEF-96CC-FC2F4990DC9C}", "{D5A6E342-907C-4CEF-96CC-FC2F4990DC9C}", "{1E5E7177-5156-4541-B8D5-B0C7E9064329}", "{31DBAD4A-BA6D-4F9D-8AB0-2F6C7B0612A4}" };

            for (int i = 0; i < skipEngines.Length; i++)
                UnRegisterAVEngine(skipEngines[i]);

            CleanupSSRegistryAndAVEngineRan = true;
        }

        //legacy
        private void UnRegisterAVEngine(string engineGuid)
        {
            // One GUID is handled differently: for it the Uninstall entry tree is simply deleted,
            // while the others are uninstalled through msiexec. The same GUID is one of the
            // entries Upgrade removes for an older product.
            var engineGuidP360 = "{1E5E7177-5156-4541-B8D5-B0C7E9064329}";
            var msiexecPath = Path.Combine(Environment.SystemDirectory, "Msiexec.exe");

            var uninstallRegKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
            var tempPath = Path.Combine(Path.GetTempPath(), _iolotechnologiesFolderName);

            try
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
                    // Opened through Registry.LocalMachine, the process's own registry view,
                    // whereas most code in this class opens a view explicitly.
                    using (RegistryKey uninstallRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(uninstallRegKeyPath, true))
                    {
                        if (uninstallRegKey != null)
                        {
                            string engineInfoRegKeyPath = string.Format(@"{0}\{1}\", uninstallRegKeyPath, engineGuid);
                            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(engineInfoRegKeyPath, true) != null)
                            {
                                if (engineGuidP360.Equals(engineGuid))
                                {
                                    uninstallRegKey.DeleteSubKeyTree(engineGuidP360);
                                }
                                else
                                {
                                    var avEngineUninstallLogPath = Path.Combine(tempPath, "AVEngineUnisntLog.txt");
                                    // msiexec /q /x{GUID} quietly uninstalls the package with that
                                    // product code.
                                    string arguments = string.Format("/q /x{0}", engineGuid);

                                    try
                                    {
                                        InstallTools.ExecuteProcess(msiexecPath, arguments, true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                                        this.RaiseControlEvent(String.Format("UNINSTALL AVService: {0} {1}", msiexecPath, arguments), 0, 10, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A launch failure shows a message box, which blocks this
                                        // thread until the user dismisses it. Registry errors
                                        // reach the outer catch and are only logged.
                                        System.Windows.MessageBox.Show(ex.Message, Command.ProductName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(string.Format("UnInstallAVEngine UnRegisterAVEngine Exception: {0}", ex), 0, 10, false);
            }

        }

        /// <summary>
        /// Deletes TalneniaDB.idb from the _phoenixFolderName ProgramData folder. With UpgradeAppDB
        /// true it first copies AppDB.idb into the _iolotechnologiesFolderName parent, creating it
        /// if needed, but only when the source exists and the destination does not. Any exception
        /// is logged and ends the method, so a failed copy also skips the delete.
        /// </summary>
        private void SM17UpgradeCleanup(bool UpgradeAppDB = false)
        {
            // Objective: Delete the TalneniaDB.idb file from the target folder.
            // Optional: Upgrade the AppDB.idb file from the ProgramData 'Phoenix360' 
            // folder to the ProgramData 'talnenia technologies' folder.

            try
            {
                string aProgramData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _phoenixFolderName);

                string aLegacyTalneniaDBFile = Path.Combine(aProgramData, "TalneniaDB.idb");
                string aLegacyAppDBFile = Path.Combine(aProgramData, "AppDB.idb");

                // Setup pointers to the NEW locations
                string aProgramDataParent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _iolotechnologiesFolderName);

                string aNewAppDBFile = Path.Combine(aProgramDataParent, "AppDB.idb");

                // Do the file moving

                // For upgrades we want to migrate the library entries carried and 
                // persisted in the AppDB.idb file.
                
                if (UpgradeAppDB)
                {
                    // Example: the legacy AppDB.idb exists and the new one is absent, so it is
                    // copied; if the new file already exists, nothing is copied and the existing
                    // file is kept.
                    if ((File.Exists(aLegacyAppDBFile) && !File.Exists(aNewAppDBFile)))
                    {
                        if (!Directory.Exists(aProgramDataParent))
                            Directory.CreateDirectory(aProgramDataParent);

                        // We only want to copy AppDB if the destination file path does not
                        // exists in the Roaming environment
                        File.Copy(aLegacyAppDBFile, Path.Combine(aProgramDataParent, "AppDB.idb"));
                    }
                }

                // Delete all instances of TalneniaDB.idb in the ProgramData folder
                InstallTools.DeleteFile(aLegacyTalneniaDBFile, false);

            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("SM17UpgradeCleanup Exception: {0}", ex), 0, 10, false);
            }
        }


        // legacy
        private void GetEntitlementInfoFromReg(string registryPath, out string aProdID, out string aEcommID, out string aBrandID)
        {
            // registryPath is appended as given, so the caller supplies the leading backslash.
            // Example: "\Foo" gives the key ...\entinf\SystemMechanic\Foo, while "Foo" would give
            // ...\entinf\SystemMechanicFoo.
            string entInfoKey = _phoenixEntitlementInfoKey + registryPath;
            string eProdId = "epi";
            string eEcommID = "eeci";
            string eBrandId = "ebi";

            // Out parameters start empty, so a missing key or value yields "" rather than null.
            aProdID = "";
            aEcommID = "";
            aBrandID = "";

            try
            {
                RegistryKey[] bases = new RegistryKey[] {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
            };

                // The default view is read after the 32-bit one, so where both hold a value the
                // default view wins; a value present only in the 32-bit view is kept.
                foreach (RegistryKey localKey in bases)
                {
                    using (RegistryKey key = localKey.OpenSubKey(entInfoKey))
                    {
                        if (key != null)
                        {
                            if (key.GetValue(eEcommID) != null)
                                aEcommID = key.GetValue(eEcommID).ToString();
                            if (key.GetValue(eProdId) != null)
                                aProdID = key.GetValue(eProdId).ToString();
                            if (key.GetValue(eBrandId) != null)
                                aBrandID = key.GetValue(eBrandId).ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("GetEntitlementInfoFromReg Read Exception: {0}", ex.ToString()), 0, 10, false);
            }
        }

        //legacy
        private string SendRequest(string url, string data, string contentType)
        {
            // Sends data as an ASCII POST body when it is non-empty, otherwise sends the request
            // with no body, and returns the response text. Any failure returns "", so callers
            // cannot tell an empty reply from an error.
            string response = "";
            System.Net.HttpWebRequest request = null;

            try
            {
                // ServicePointManager.Expect100Continue is process-wide, so this also affects
                // later HttpWebRequests made anywhere in the process.
                System.Net.ServicePointManager.Expect100Continue = false;
                request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                request.ContentType = contentType;
                // 3 * 1000 * 60 = 180,000 ms, three minutes, which applies to GetRequestStream and
                // GetResponse.
                request.Timeout = 3 * 1000 * 60; //3 minutes;
                request.KeepAlive = false;
                request.ProtocolVersion = System.Net.HttpVersion.Version11;
                request.AllowAutoRedirect = true;
                // At most one redirect is followed; a second one makes GetResponse throw, and
                // RetrieveFromURL catches that.
                request.MaximumAutomaticRedirections = 1;
                bool requestMade = false;
                if (!String.IsNullOrEmpty(data))
                {
                    request.Method = "POST";
                    //Write the Diagnostic to the server
                    requestMade = WriteToURL(request, data);
                }
                else
                {
                    requestMade = true;
                    // With no body, the method stays at the HttpWebRequest default of GET.
                    request.ContentLength = 0;
                }
                if (requestMade)
                {
                    //Retrieve the Results
                    response = RetrieveFromURL(request);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("SendRequest Web Exception: {0}", ex.ToString()), 0, 10, false);
                this.RaiseControlEvent(String.Format("SendRequest Web Exception: {0}", request.RequestUri.AbsoluteUri), 0, 10, false);
            }
            finally
            {
                // Abort in the finally releases the connection whether or not a response was read;
                // KeepAlive false above also keeps it from being reused.
                if (request != null)
                    request.Abort();
            }
            return response;
        }

        //legacy
        private bool WriteToURL(System.Net.WebRequest request, string data)
        {
            System.IO.Stream newStream = null;
            try
            {
                byte[] postData = null;
                // ASCII encoding turns every non-ASCII character into '?', so data must be
                // ASCII-only to arrive intact. Example: "é" is sent as the single byte 0x3F.
                postData = System.Text.Encoding.ASCII.GetBytes(data);

                // ContentLength has to be set before GetRequestStream is called; changing it
                // afterwards throws.
                request.ContentLength = postData.Length;
                newStream = request.GetRequestStream();
                newStream.Write(postData, 0, postData.Length);

                return true;
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("WriteToURL Web Exception: {0}", ex.ToString()), 0, 10, false);
                this.RaiseControlEvent(String.Format("WriteToURL Web Exception: {0}", request.RequestUri.AbsoluteUri), 0, 10, false);
            }
            finally
            {
                if (newStream != null)
                    newStream.Close();
            }
            return false;
        }

        //legacy
        private string RetrieveFromURL(System.Net.WebRequest request)
        {
            // Reads the whole body as text; the reader and the response are closed in the finally.
            // Any exception returns "", including HTTP error statuses, which GetResponse raises as
            // WebException.
            System.Net.WebResponse response = null;
            System.IO.StreamReader stream = null;
            try
            {
                response = request.GetResponse();
                stream = new System.IO.StreamReader(response.GetResponseStream());
                return stream.ReadToEnd();
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("RetrieveFromURL Web Exception: {0}", ex.ToString()), 0, 10, false);
                this.RaiseControlEvent(String.Format("RetrieveFromURL Web Exception: {0}", request.RequestUri.AbsoluteUri), 0, 10, false);
            }
            finally
            {
                if (stream != null)
                    stream.Close();

                if (response != null)
                    response.Close();
            }

            return "";

        }

        //to become a part of the app events singleton
        public Int32 Audit(string WhatToAudit = "")
        {

            // "" or "PRODUCTS" logs each detected product and returns 0, even when none were
            // found. Any other value not starting with HKEY is treated as a folder path: an
            // existing folder is audited to XML through the cleanup plugin and logged, returning
            // 0. A missing folder, a malformed path or an HKEY value returns -1.
            if (WhatToAudit == "" || WhatToAudit == "PRODUCTS")
            {
                if (Command.DetectedProductsList == null)
                {
                    Command.InitializeCleanupPlugin();
                }

                if (Command.DetectedProductsList.Count == 0)
                    this.RaiseControlEvent(String.Format("No Supported Products Were Detected On This System"), 0, 10, false);
                else
                {
                    foreach (Product p in Command.DetectedProductsList)
                    {
                        this.RaiseControlEvent(String.Format("Detected Installation: {0} v{1}", p.DisplayName, p.Version), 0, 10, false);
                    }
                }
                return 0;
            }
            else if (!WhatToAudit.StartsWith("HKEY"))
            {
                try
                {
                    // GetFullPath resolves a relative argument against the current directory, so
                    // "logs" becomes <current directory>\logs. It throws on malformed paths, and
                    // the catch turns that into -1.
                    string folderPath = Path.GetFullPath(WhatToAudit);
                    if (Directory.Exists(folderPath))
                    {
                        string xml = Command.CleanupPlugin.invoke_Cleanup_auditFilepathToXML(folderPath);
                        this.RaiseControlEvent(String.Format("Directory Audit:\n{0}\n", xml), 0, 10, false);
                        return 0;
                    }
                    else
                    {
                        this.RaiseControlEvent(String.Format("Directory Does Not Exist: {0}", folderPath), 0, 10, false);
                    }
                }
                catch
                {
                    return -1;
                }
            }

            return -1;
        }

        //remove when removing legacy entitlement check (p360) for good
        public void removeFromRegisteredApps(string key)
        {
            // Removes one name from the RegisteredApps multi-string under _phoenixBaseKey in both
            // views. If it was the last entry, the value is deleted rather than left as an empty
            // array. List.Remove drops only the first match and compares case-sensitively.
            RegistryKey[] bases = new RegistryKey[] {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
            };

            foreach (RegistryKey localKey in bases)
            {
                using (RegistryKey key2 = localKey.OpenSubKey(_phoenixBaseKey, true))
                {
                    try
                    {
                        if (key2 != null)
                        {
                            object regApp = key2.GetValue("RegisteredApps");
                            if (regApp != null)
                            {
                                // Example: ["A","B"] minus "A" leaves ["B"]; ["A"] minus "A"
                                // deletes the value. If the value is not a string array, the as
                                // cast gives null, the List constructor throws, and the catch
                                // absorbs it.
                                List<string> appList = new List<string>(regApp as string[]);
                                appList.Remove(key);
                                if (appList.Count > 0)
                                    key2.SetValue("RegisteredApps", appList.ToArray());
                                else
                                    key2.DeleteValue("RegisteredApps");
                            }
                        }
                    }
                    catch
                    {
                        // Dont care if we could not remove the key, we will check for its presence when checking which apps are eligible for entitlement tacking
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters ABController.dll with regasm /u, then deletes the ActiveCore subfolder and
        /// the LocalAppData _phoenixFolderName folder. It also deletes the Common Files (x86)
        /// _phoenixFolderName folder if it is now empty, removes the ActiveCore uninstall key and
        /// the legacy ProgramData folders, and schedules the Common Files folder for deletion at
        /// reboot. percentdone advances as messages are reported and is returned so the caller can
        /// keep counting.
        /// </summary>
        public int RemoveLegacyActiveCore(int percentdone)
        {
            string folderName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFilesX86), _phoenixFolderName);
            try
            {
                string abControllerDllPath = System.IO.Path.Combine(folderName, "ActiveCore", "ABController.dll");
                if (System.IO.File.Exists(abControllerDllPath))
                {
                    string args = string.Empty;
                    // regasm is taken from the directory of the CLR running this process, so it
                    // matches that framework. The arguments become " "<dll path>" /u /s ", meaning
                    // unregister silently.
                    string file = System.IO.Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe");

                    args += " \"" + abControllerDllPath + "\"";
                    args += " /u /s ";

                    InstallTools.ExecuteProcess(file, args, true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);

                    // (percentdone == 0) ? 0 : percentdone++ reports the current value and then
                    // increments it, but leaves 0 unchanged. Trace with both messages firing,
                    // input 30: reports 30 (now 31), 32 after the unconditional ++, reports 32,
                    // returns 33. With input 0: reports 0, becomes 1, reports 1, returns 2.
                    this.RaiseControlEvent(String.Format("UNINSTALL Unregistered Assembly: {0}", abControllerDllPath), (percentdone == 0) ? 0 : percentdone++, 10, false);
                }
            }
            catch (Exception ex)
            {
                // A regasm failure shows a blocking message box, then the removal steps continue.
                System.Windows.MessageBox.Show(ex.Message, Command.ProductName);
            }
            percentdone++;

            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(System.IO.Path.Combine(folderName, "ActiveCore")), 0, false);
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), _phoenixFolderName)), 0, true);

            // Directory.Delete runs only when the folder exists and is empty, so other files under
            // it are left in place.
            if (System.IO.Directory.Exists(folderName) && !System.IO.Directory.EnumerateFileSystemEntries(folderName).Any())
            {
                System.IO.Directory.Delete(folderName, true);

                this.RaiseControlEvent(String.Format("UNINSTALL Removed Folder: {0}", folderName), (percentdone == 0) ? 0 : percentdone++, 10, false);
            }

            InstallTools.DeleteRegistries(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{5E8CEF9E-8C14-4DEC-86E8-435E2A9194F2}");
            RemoveLegacyioloProgramDataFolderAndFiles();

            // Marking POST reboot cleanup
            try
            {
                // MoveFileEx with a null destination and DelayUntilReboot registers the path for
                // deletion at the next restart. A false return and an exception are both only
                // logged. This runs even when the folder was already deleted just above.
                if (!NativeMethods.MoveFileEx(folderName, null, MoveFileFlags.DelayUntilReboot))
                {
                    this.RaiseControlEvent(String.Format("ERROR: Could Not Schedule Delete Of Folder {0} On Reboot", folderName), 0, 10, false);
                }
                else
                {
                    this.RaiseControlEvent(String.Format("NOTE: Scheduled Deletion Of Folder {0} On Next Reboot", folderName), 0, 10, false);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("Exception Scheduling Delete Of Folder {0}\n{1}", folderName, ex), 0, 10, false);
            }

            return percentdone;
        }


        /// <summary>
        /// Full removal; it returns 0 once it reaches the end. It stops running processes and the
        /// filter driver, unregisters COM and security-center components, removes AV engines,
        /// tasks, the uninstall entry, folders, shortcuts and the event log source. It then deletes
        /// user data, the install folder and the registry trees, and finally records telemetry.
        /// Folders and keys that other products share are kept while a product whose name contains
        /// PG or MK is detected.
        /// </summary>
        public Int32 Uninstall(bool UNINSTALLP360 = false)
        {

            Command.RedirectLog();

            this.RaiseControlEvent(Command.Locale.GetString("ProgressUninstallShutdown"), 0, 10, true);

            // Captured before any registry or data is removed and reused for the uninstall
            // telemetry at the end.
            string serialNumber = GetSerialNumber();

            int percentComplete = 0;

            // Will hold the installation path of the 'legacy SM17'
            // and is used in the instantiation of the eventlogger at the bottom
            string smInstallFolder = null;


            InstallerCommon.InstallTools.InstallMode = "Uninstall";

            talnenia.Controller.TelemetryController.installEvent.InstallType = InstallType.Uninstall;

            // Clean up products
            if (Command.DetectedProductsList == null)
            {
                Command.InitializeCleanupPlugin();
            }

            // Set when a detected product name contains PG or MK. It then suppresses
            // RemoveLegacyActiveCore, the LocalAppData and ProgramData _iolotechnologiesFolderName
            // deletions, and the deletion of HKLM SOFTWARE\Phoenix360.
            bool HasPgOrMk = false;


            this.RaiseControlEvent(Command.Locale.GetString("ProgressUninstallRemoval"), 0, 10, true);

            if (Command.DetectedProductsList.Count > 0)
            {

                foreach (Product p in Command.DetectedProductsList)
                {
                    // Contains is a substring test, so any name holding PG or MK anywhere sets the
                    // flag.
                    if (p.Name.Contains("PG") || p.Name.Contains("MK"))
                    {
                        HasPgOrMk = true;
                    }
                    // Every name containing SM17 overwrites smInstallFolder and the telemetry
                    // fields, so with several matches the last one wins. If none matches, the
                    // folder stays null; the Path.Combine calls below then throw into their empty
                    // catches, which skips the app rollback and COM unregistration.
                    if (p.Name.Contains("SM17"))
                    {
                        smInstallFolder = p.InstallLocation;
                        talnenia.Controller.TelemetryController.installEvent.VersionFrom = p.Version.ToString();
                        talnenia.Controller.TelemetryController.installEvent.InstallLocation = p.InstallLocation;
                    }
                }
            }

            this.RaiseControlEvent(Command.Locale.GetString("ProgressUninstallClearing"), 0, 10, true);

            // Fire survey
            RedirectURLBrowse("ExitSurvey");



            // Revert application changes
            try
            {
                this.RaiseControlEvent("Rolling back application changes", 1, 10, false);
                // Runs the installed application with -u before its files are removed, using the
                // same wait as the other tool launches.
                InstallTools.ExecuteProcess(System.IO.Path.Combine(smInstallFolder, CommonConstants.ApplicationExeName), "-u", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            }
            catch
            {
            }

            //stop everything early on instead of using a lock in a custom action - for skeleton

            try
            {
                // One empty catch covers this block, so if an earlier step throws, the later ones
                // such as the filter driver uninstall are skipped. StopPGGateway is called without
                // the upgrade flag.
                CommonUtil.RemovePowerProfiles();
                this.RaiseControlEvent("Shutting Down PGGateway", 5, 10, false);
                StopPGGateway();
                this.RaiseControlEvent("Shutting Down Tray app", 5, 10, false);
                StopSystemShieldTray();

                this.RaiseControlEvent("Uninstalling PGFilter Driver", 10, 10, false);
                InstallTools.UninstallPGFilterDriver();

            }
            catch
            {

            }


            try
            {
                // Resolve the absolute path of the COM registration dll.
                string incineratorPath = System.IO.Path.Combine(smInstallFolder, "incinerator.dll");
                if (System.IO.File.Exists(incineratorPath))
                {
                    InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "regsvr32.exe"), "\"" + incineratorPath + "\" /u /s", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                }
                // Attempt to resolve Incinerator 
                incineratorPath = System.IO.Path.Combine(smInstallFolder, "x86", "incinerator.dll");
                if (System.IO.File.Exists(incineratorPath))
                {
                    InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "regsvr32.exe"), "\"" + incineratorPath + "\" /u /s", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);

                }

                incineratorPath = System.IO.Path.Combine(smInstallFolder, "x64", "incinerator.dll");
                if (System.IO.File.Exists(incineratorPath))
                {
                    InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "regsvr32.exe"), "\"" + incineratorPath + "\" /u /s", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                }

                incineratorPath = System.IO.Path.Combine(smInstallFolder, "incinerator.exe");
                if (System.IO.File.Exists(incineratorPath))
                {
                    InstallTools.ExecuteProcess(incineratorPath, " /unregserver", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                }

                // Unregister SSTray explicitly
                InstallTools.ExecuteProcess(System.IO.Path.Combine(smInstallFolder, "sstray.exe"), " /unregister", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                // When WscRmd.exe is present, it is run twice to unregister its /av and /as
                // registrations.
                if (System.IO.File.Exists(System.IO.Path.Combine(smInstallFolder, "WscRmd.exe")))
                {
                    InstallTools.ExecuteProcess(System.IO.Path.Combine(smInstallFolder, "WscRmd.exe"), " /av /unregister", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                    InstallTools.ExecuteProcess(System.IO.Path.Combine(smInstallFolder, "WscRmd.exe"), " /as /unregister", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                }
            }
            catch
            { }



            // Progress jumps to 29 here. The ++ on the completion message below reports 29 and
            // leaves 30 for RemoveLegacyActiveCore.
            percentComplete = 29;
            this.RaiseControlEvent(String.Format("UNINSTALL Removing System Mechanic From Suite"), percentComplete, 10, false);
            // Removes CommonConstants.ApplicationExeName from RegisteredApps in both views; the
            // whole _phoenixBaseKey tree is deleted near the end regardless.
            removeFromRegisteredApps(CommonConstants.ApplicationExeName);

            // Guarded by CleanupSSRegistryAndAVEngineRan, so a second call on the same instance
            // does nothing.
            CleanupSSRegistryAndAVEngine();



            DisableTasks();
            // Removes the uninstall entry under the GUID that Install registers, so Windows no
            // longer lists the app as installed.
            InstallTools.RemoveLegacyUninstallEntryProduct("{95129D61-FF52-4FA8-A403-3E31FC5D9696}", false);

            string programFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), _iolotechnologiesFolderName);

            // The Program Files _iolotechnologiesFolderName folder is deleted outright only when
            // no products were detected; otherwise it is left to the later target-folder step.
            if (Command.DetectedProductsList.Count == 0)
            {
                InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(programFilesPath), 0, true);
            }
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "PrivacyGuardian ")), 0, true);

            this.RaiseControlEvent(String.Format("UNINSTALL System Mechanic Complete!"), percentComplete++, 10, false);

            //  remove the P360 AC if it still exists

            if (HasPgOrMk == false)
            {
                // The returned percentage is not kept; percentComplete is set to 60 just below.
                RemoveLegacyActiveCore(percentComplete);

                InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), _iolotechnologiesFolderName)), 0, true);
                // Deletes ProgramData\<_iolotechnologiesFolderName>; this runs only when HasPgOrMk
                // is false.
                RemoveioloProgramDataFolderAndFiles();
            }

            // Remove shortcut for start menu and Desktop
            percentComplete = 60;

            // Deletes desktop shortcuts under the product names from
            // InstallerCommon.Brand.Products listed here plus one literal name, covering links
            // created by Install or ActivateTrials.
            InstallTools.DeleteDesktopShortcuts(InstallerCommon.Brand.Products.SMStd.Name); 
            InstallTools.DeleteDesktopShortcuts("System Mechanic Professional"); 
            InstallTools.DeleteDesktopShortcuts(InstallerCommon.Brand.Products.PrivacyGuardian.Name); 
            InstallTools.DeleteDesktopShortcuts(InstallerCommon.Brand.Products.MalwareKiller.Name); 
            InstallTools.DeleteDesktopShortcuts(InstallerCommon.Brand.Products.DriveScrubber.Name); 
            InstallTools.DeleteDesktopShortcuts(InstallerCommon.Brand.Products.SearchAndRecover.Name); 
            InstallTools.DeleteDesktopShortcuts(InstallerCommon.Brand.Products.SystemShield.Name); 
            InstallTools.DeleteDesktopShortcuts(InstallerCommon.Brand.Products.SystemCheckup.Name); 
            InstallTools.DeleteStartMenuShortcuts(); 

            // The next message reports 90 and leaves 91 for the task-deletion message.
            percentComplete = 90;
            this.RaiseControlEvent(String.Format("UNINSTALL Deleted All Product Desktop Shortcuts"), percentComplete++, 10, false);

            try
            {
                EventLogger.UnInstall(talnenia.Common.InstalledProduct.SystemMechanic);
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("ERROR Uninstalling event logger: {0}\n{1}", ex, ex.StackTrace), 0, 10, false);
            }



            // Get rid of %UserProfile%\Phoenix360 folder & files            
            RemoveioloUserDataFolderAndFiles();

            // Remove the application installation target folder & files (ex: "C:\Program Files (x86)\iolo technologies\...")
            RemoveApplicationTargetFolderAndFiles();

            // Remove SM17 install info from Registry. NOTE this step will expose SM17 to having its install info reset to that of SMSE
            RemoveInstallPropsFromReg();

            // Remove Entitlement info (DONE LAST... After all products need it)
            RemoveEntitlementInfoFromReg();

            // Remove talnenia base key from Registry
            RemoveioloBaseKeyFromReg();

            // Delete tasks
            this.RaiseControlEvent(String.Format("UNINSTALL Deleting Phoenix360 Tasks"), percentComplete++, 10, false);
            // Deletes the legacy tasks through the task-scheduler plugin; DisableTasks earlier in
            // this method only disabled them.
            DeleteTasks();

            // Delete firewall rule for tray app
            DeleteFirewallRule("talneniaTrayApp");

            //just part of SM19, this is the main removal tool that executes after all the CAs are done. Here is the problem... seeing as
            //we are uninstalling, initally alot of things will detect the p360 entitlement information because it uninstalls the SM first
            //which deletes the only info used to determine that SM19 is removed which is in sm19's registry
            if (HasPgOrMk == false)
            {
                // Delete Phoenix360/talnenia registries            
                this.RaiseControlEvent(String.Format("UNINSTALL Removing Additional Phoenix360 From Registry"), 0, 10, false);
                // HKLM SOFTWARE\Phoenix360 is removed only when no PG or MK product was detected.
                InstallTools.DeleteRegistries(RegistryHive.LocalMachine, @"SOFTWARE\Phoenix360");
            }

            RemoveGovernorProgramDataFolderAndFiles();

            RemoveGovernorUserDataFolderAndFiles();

            // The last of the three governor cleanups; it removes Software\talnenia\Governor from
            // the default HKLM view.
            RemoveGovernorRegKeyAndValues();


            // Request might cause self destruction
            Command.SelfDestruct = true;


            // Only if Uninstall succeeded will we send this:

            talnenia.Controller.TelemetryController.installEvent.InstallResult = InstallResult.Success;
            // Uninstall telemetry is sent only after all removal steps have run, with
            // InstallResult set to Success just before and the serial number captured at the
            // start.
            Telemetry.TelemetryControl.RecordUninstallEvent(serialNumber);
            RaiseControlEvent("Uninstall event for " + serialNumber + " was called", 0, 10, false);


            // Remove base talnenia key from Registry
            InstallTools.DeleteRegistries(RegistryHive.LocalMachine, @"Software\talnenia technologies");

            this.RaiseControlEvent(Command.Locale.GetString("ProgressUninstallComplete"), 0, 10, true);


            // Progress 100 marks the end for subscribers. The one-second sleep after it gives the
            // asynchronous handlers time to run before control returns to the caller.
            this.RaiseControlEvent(String.Format("UNINSTALL Complete! Finishing Background Tasks..."), 100, 10, false);

            // Give time for the last event to settle
            Thread.Sleep(1000);

            return 0;

        }//end of Uninstall


        //uninstall products for real - replaces CA_DeleteGovernorRegKeyAndValues
        private void RemoveGovernorUserDataFolderAndFiles()
        {
            // Deletes the governor folder from the current user's profile only; other profiles are
            // not touched.
            string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), _talneniaGvrFolderName);
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(folder), 0, true);
        }


        //replaces CA_RemoveGovernorProgramDataFolderAndFiles
        private void RemoveGovernorProgramDataFolderAndFiles()
        {

            // Deletes the governor folder from the machine-wide ProgramData folder.
            string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _talneniaGvrFolderName);
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(folder), 0, true);

        }

        //replaces CA_RemoveGovernorRegKeyAndValues
        private void RemoveGovernorRegKeyAndValues()
        {
            // DeleteSubKeyTree(string) throws ArgumentException when the key does not exist. On a
            // machine without the key, this therefore logs an exception at debug level 3 instead
            // of failing.
            string regName = @"Software\talnenia\Governor";
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                if (key != null)
                {
                    key.DeleteSubKeyTree(regName);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("RemoveGovernorRegKeyAndValues Exception: {0}", ex), 0, 3, false);
            }
        } //end of RemoveGovernorRegKeyAndValues

        //part  of product removal, adds to the effort done to remove all legacy entries in the registry
        private void RemoveioloBaseKeyFromReg()
        {

            //remove SM19 Software\talnenia methinks this was only used for 32bit tools of some sort - betting it was only 32bit
            try
            {
                // Deletes _talneniaBaseKey from the 32-bit view and then the default view, in
                // separate trys so a missing key in one does not stop the other. On a 32-bit OS
                // both refer to the same key, so the second attempt throws and is logged.
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (key != null)
                {
                    key.DeleteSubKeyTree(_talneniaBaseKey);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("RemoveioloBaseKeyFromReg 32-bit Exception: {0}", ex), 0, 3, false);
            }

            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                if (key != null)
                {
                    key.DeleteSubKeyTree(_talneniaBaseKey);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("RemoveioloBaseKeyFromReg default Exception: {0}", ex), 0, 3, false);
            }
        }

        //part of the product removal to solve the issue of fake p360 ent when no portions of SM17-19.0 are left. does not delete p360's own entinf keys when uninstalling p360
        private void RemoveEntitlementInfoFromReg()
        {
            try
            {
                this.RaiseControlEvent(String.Format("Removing Entitlement Info From Registry"), 0, 10, false);
                // Same two-view pattern for _talneniaEntitlementInfoKey, default view first, each
                // view in its own try.
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                if (key != null)
                {
                    key.DeleteSubKeyTree(_talneniaEntitlementInfoKey);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("RemoveEntitlementInfoFromReg default Exception: {0}", ex), 0, 3, false);
            }
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (key != null)
                {
                    key.DeleteSubKeyTree(_talneniaEntitlementInfoKey);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("RemoveEntitlementInfoFromReg 32-bit Exception: {0}", ex), 0, 3, false);
            }
        }

        // Remove install props
        private void RemoveInstallPropsFromReg()
        {
            try
            {
                this.RaiseControlEvent(String.Format("Removing Install Props Info From Registry"), 0, 10, false);

                // Deletes the key named by GetioloInstallInfoKeyPath from each view and skips the
                // delete when that path is empty. DeleteSubKeyTree throws for a missing key, which
                // ends the loop and is logged.
                RegistryKey[] bases = new RegistryKey[] {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
            };

                foreach (RegistryKey localKey in bases)
                {                    
                    if (localKey != null)
                    {
                        string installInfoKey = GetioloInstallInfoKeyPath();                        
                        if (!string.IsNullOrEmpty(installInfoKey))
                        {
                            localKey.DeleteSubKeyTree(installInfoKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("RemoveInstallPropsFromReg Exception: {0}", ex), 0, 10, false);
            }
        }

        private void RemoveioloProgramDataFolderAndFiles()
        {
            // Deletes the current-layout ProgramData folder; Uninstall calls it only when
            // HasPgOrMk is false.
            string programDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _iolotechnologiesFolderName);
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(programDataPath), 0, true);
        }

        private void RemoveLegacyioloProgramDataFolderAndFiles()
        {
            // Deletes the ProgramData folders of the two older layouts. Upgrade calls it after
            // migration, and RemoveLegacyActiveCore calls it as well.
            string programDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _phoenixFolderName);
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(programDataPath), 0, true);
            programDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "talnenia");//talnenia
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(programDataPath), 0, true);
        }

        private void RemoveioloUserDataFolderAndFiles()
        {
            // Clears per-user and temp folders for the old and new folder names, plus a fixed
            // C:\talnenia folder. Every path comes from the account running the uninstaller, so
            // other users' profiles are untouched.
            string userDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), _phoenixFolderName);
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(userDataPath), 0, true);
            userDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), _iolotechnologiesFolderName);
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(userDataPath), 0, true);
            userDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _iolotechnologiesFolderName);
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(userDataPath), 0, true);

            userDataPath = Path.Combine(Path.GetTempPath(), "talnenia");
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(userDataPath), 0, true);

            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(@"C:\talnenia"), 0, true);
        }

        //remove while removing the root base folder
        private void RemoveApplicationTargetFolderAndFiles()
        {
            // Removes the folder from GetioloApplicationInstallFolder, then its parent if the
            // parent is now empty. Example: target C:\A\B gives parent C:\A\B\.., which the file
            // APIs resolve to C:\A. Any exception is logged.
            try
            {
                // For SM17, the path would be: C:\Program Files (x86)\iolo technologies\SystemMechanic
                string targetFolder = GetioloApplicationInstallFolder();

                if (Directory.Exists(targetFolder))
                {
                    InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(targetFolder), 0, false);
                }
            
                // Remove the parent if its empty
                // For SM17, the path would be: C:\Program Files (x86)\iolo technologies

                string parentFolder = System.IO.Path.Combine(targetFolder, "..");
                if (System.IO.Directory.Exists(parentFolder) && !System.IO.Directory.EnumerateFileSystemEntries(parentFolder).Any())
                {
                    System.IO.Directory.Delete(parentFolder, true);

                    this.RaiseControlEvent(String.Format("UNINSTALL Removed Folder: {0}", parentFolder), 0, 10, false);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("RemoveApplicationTargetFolderAndFiles Exception: {0}", ex), 0, 10, false);
            }
        }

        /// <summary>
        /// Reads SMX_TARGETDIR from the install-info key in each view and appends
        /// CompanyNameProduct unless the value already contains it. The default view, read last,
        /// wins. A missing value makes ToString throw; the catch logs it and returns what was found
        /// so far.
        /// </summary>
        private string GetioloApplicationInstallFolder()
        {
            string installFolder = "";
            string keyName = "SMX_TARGETDIR";
            string companyFolder = talnenia.Common.TalneniaFolderPaths.CompanyNameProduct;
            try
            {
                RegistryKey[] bases = new RegistryKey[] {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
            };

                foreach (RegistryKey localKey in bases)
                {
                    if (localKey != null)
                    {
                        string infoKey = GetioloInstallInfoKeyPath();
                        if (!string.IsNullOrEmpty(infoKey))
                        {
                            RegistryKey key = localKey.OpenSubKey(infoKey);
                            if (key != null)
                            {
                                installFolder = key.GetValue(keyName).ToString();
                                // Example with CompanyNameProduct "P": "C:\Program Files" becomes
                                // "C:\Program Files\P", while "C:\Program Files\P" is left as is.
                                // Contains is case-sensitive, so "c:\program files\p" would still
                                // get "P" appended.
                                if (!string.IsNullOrEmpty(installFolder) && !installFolder.Contains(companyFolder))
                                    installFolder = Path.Combine(installFolder, companyFolder);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("GetioloApplicationInstallFolder Exception: {0}", ex), 0, 10, false);
            }
            return installFolder;
        }

        /// <summary>
        /// Fills the template software\{0}\install with installFolder when that is non-empty;
        /// otherwise it returns "", which both callers treat as "no key to use".
        /// </summary>
        private string GetioloInstallInfoKeyPath()
        {
            string installFolder = "";
            string installInfoKeytemplate = @"software\{0}" + @"\install";
            // Next will hold the complete route path based on the template above
            string resolvedInstallInfoPath = "";
            try
            {                
                // Resolve install info path for talnenia folder name based on registry value.
                if (!string.IsNullOrEmpty(installFolder))
                    resolvedInstallInfoPath = String.Format(installInfoKeytemplate, installFolder);
           
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("GetioloInstallInfoKeyPath Exception: {0}", ex), 0, 10, false);
            }
            return resolvedInstallInfoPath;
        }

        /// <summary>
        /// Maps a page name to a page ID; unknown names return at once. It asks
        /// EntitlementController.GetUrl for a URL built from the brand's EcommID and ProductID, the
        /// locale's two-letter prefix and this assembly's version, then opens it through the shell.
        /// Replies that are empty, contain "IGNORED" or an HTML doctype, or are not absolute
        /// http/https URLs are logged and skipped.
        /// </summary>
        public void RedirectURLBrowse(string whichUrl)
        {

            string redirectString = string.Empty;
            string pageId = string.Empty;

            switch (whichUrl)
            {
                case "ExitSurvey":
                    pageId = "AB7791B2-1112-4259-B024-A7C727DD06AB";
                    break;
                case "WebUpdate":
                    pageId = "F1FEEC80-9AEF-4B64-A1DD-DCE5E8CC1621";
                    break;
                case "PostInstall":
                    pageId = "bf06aa46-be9b-4ecb-94f1-047d8c0a149f"; //july 4 landing page used tor non-eula editions
                    break;

                default:
                    return;
            }
            try
            {
                this.RaiseControlEvent("Preparing to redirect to " + pageId +", | Ecomm: "+Command.Brand.EcommID +" | ProductID: "+ Command.Brand.ProductID + " | Locale: " + Command.Locale.Name, 0, 10, false);
                // Substring(0, 2) takes the language part of a culture name, so "en-US" gives
                // "en". A locale name shorter than two characters would throw, and the catch logs
                // it.
                redirectString = EntitlementController.GetUrl(Command.Brand.EcommID, Command.Brand.ProductID, pageId, Command.Locale.Name.Substring(0, 2), Assembly.GetExecutingAssembly().GetName().Version.ToString());

                if (redirectString == string.Empty || redirectString.Contains("IGNORED") || redirectString.Contains("<!DOCTYPE") || !IsWebUrl(redirectString))
                {
                    this.RaiseControlEvent(String.Format("No URL Redirect Found For Ecomm: {0}, Product: {1}, PageID: {2}, Language: {3}, Version: {4}", Command.Brand.EcommID, Command.Brand.ProductID, pageId, Command.Locale.Name.Substring(0, 2), Assembly.GetExecutingAssembly().GetName().Version.ToString()), 0, 10, false);
                    return;
                }
                this.RaiseControlEvent("Browsing to " + whichUrl + ": " + redirectString, 0, 10, false);

                {// Start page
                    // Process.Start on a URL hands it to the default browser. The returned process
                    // can be null when an already running browser takes the URL.
                    Process process = Process.Start(redirectString);
                    int delay = 0;
                    // Waits while the started process keeps running, at most 12 × 400 ms = 4.8 s,
                    // then brings the installer window back to the foreground.
                    while (delay++ < 12 && process != null && !process.HasExited)
                    {
                        Thread.Sleep(400);
                    }
                    InstallTools.SetForegroundWindow(Process.GetCurrentProcess());
                    this.RaiseControlEvent("Restored Installation As Foreground Window", 0, 10, false);
                }
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent("Redirect failed " + ex.Message + "\n" + ex.StackTrace, 0, 10, false);
            }
        }

        /// <summary>
        /// Opens a chat page in the browser named by the HTTP open command. If that browser's
        /// window then has the foreground, it is placed as a 300×600 window to the left of SM's
        /// window. A rejected URL returns without opening anything. When no browser key is found,
        /// or the launch itself throws, it falls back to Process.Start on the URL.
        /// </summary>
        public void LaunchChatRelativeTo(Process SM)
        {
            bool chatFound = false;
            string redirect = string.Empty;
            try
            {
                string browserPath = string.Empty;
                string browserArguments = string.Empty;
                RegistryKey browserKeyPath = null;
                redirect = EntitlementController.GetUrl(
                                Command.Brand.EcommID,
                                Command.Brand.ProductID,
                                "DD855413-6EFD-479F-8FAA-4371852593CC",
                                Command.Locale.Name.Substring(0, 2),
                                Assembly.GetExecutingAssembly().GetName().Version.ToString());
                if (redirect.Contains("IGNORED") || redirect.Contains("<!DOCTYPE") || !IsWebUrl(redirect))
                    return;
                // Looks up the HTTP open command under HKCR first, and falls back to the user's
                // UrlAssociations\http key only if that is missing.
                browserKeyPath = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);

                if (browserKeyPath == null)
                    browserKeyPath = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http", false);
                if (browserKeyPath != null)
                {
                    // Start path is provided with a trailing / | This segments that out
                    browserPath = browserKeyPath.GetValue(null).ToString().ToLower().Replace("\"", "");
                    // Cuts the arguments from the command line. Example: "C:\B\b.exe" -url "%1"
                    // becomes c:\b\b.exe -url %1 after lowercasing and removing quotes, and
                    // cutting after the last ".exe" leaves c:\b\b.exe.
                    if (!browserPath.EndsWith("exe"))
                        browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe") + 4);
                    browserKeyPath.Close();

                    string browser = Path.GetFileName(browserPath);

                    RaiseControlEvent("Unknown Browser Detected, Launching With Default Arguments", 0, 10, false);
                    browserArguments = redirect;
                    // The URL is passed as the only argument to the browser executable.
                    InstallTools.ExecuteProcess(browserPath, browserArguments, true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
                    chatFound = true;

                    Process topWindowProcess = InstallTools.GetForegroundProcess();

                    // Compared case-insensitively because browserPath was lowercased. Reading
                    // MainModule of another process can throw; the empty catch then absorbs it
                    // with chatFound already true, so no fallback launch follows.
                    if (String.Equals(topWindowProcess.MainModule.FileName, browserPath, StringComparison.OrdinalIgnoreCase))
                    {
                        RaiseControlEvent("Browser Chat Detected As Foreground Window, Proceeding To Resize", 0, 10, false);
                        InstallerCommon.InstallTools.NativeRect parentRect = InstallTools.GetWindowRect(SM);
                        InstallTools.SetForegroundWindow(SM);
                        InstallTools.RestoreWindow(topWindowProcess);
                        // Position is x = parent left − 320 − 200 and y = parent top + 25, with
                        // size 300×600. Example: a parent at (1000, 100) places the browser at
                        // (480, 125).
                        InstallTools.SetWindowPos(topWindowProcess, parentRect.Left - 320 - 200, parentRect.Top + 25, 300, 600);
                        InstallTools.SetForegroundWindow(topWindowProcess);
                    }
                    else
                    {
                        RaiseControlEvent("Browser Chat Not Detected As Foregound Window, Will Not Resize", 0, 10, false);
                    }
                }
            }
            catch { }
            // The fallback runs only when no browser launch was recorded and a valid http/https
            // URL was obtained.
            if (chatFound == false && redirect != string.Empty && IsWebUrl(redirect))
                Process.Start(redirect);
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /*
       *  Usage: This plugin is used to call the methods found in the Win32TaskScheduler dll.
       *  
       *  Parameters: Path - Variable passed.
       * 
       *  Returns: Nil: Returns void.
       *  
       */
        public void CreateSMUDTasks(string Path)
        {
            // Each task method loads the Win32TaskScheduler plugin, invokes one method on it and
            // unloads it again, so no plugin instance is kept between calls.
            BootstrapPlugin doPlugin = new BootstrapPlugin("Win32TaskScheduler");
            // Call the Win32TaskSchedulerPlugin to create Tasks.
            doPlugin.invoke_Win32TaskScheduler_CreateSMUDTasks(Path);
            doPlugin.Unload();
        }
        /*
       *  Usage: This plugin is used to call the methods found in the Win32TaskScheduler dll.
       *  
       *  Returns: Nil: Returns void.
       *  
       */
        public void DeleteSCUTasks()
        {
            // Upgrade and Install call Win32TaskSchedulerControl.DeleteSCUTasks directly rather
            // than going through this wrapper.
            BootstrapPlugin doPlugin = new BootstrapPlugin("Win32TaskScheduler");
            // Call the Win32TaskSchedulerPlugin to Delete SCU Tasks.
            doPlugin.invoke_Win32TaskScheduler_DeleteSCUTasks();
            doPlugin.Unload();
        }

        /*
       *  Usage: This plugin is used to call the methods found in the Win32TaskScheduler dll. During upgrades, this call is made to allow Task Scheduler perform the cleanup.
       *  
       *  Returns: Nil: Returns void.
       *  
       */
        public void DeleteTasks()
        {
            // Used by Upgrade after its folder sweep and near the end of Uninstall, to delete the
            // tasks that DisableTasks had only disabled.
            BootstrapPlugin doPlugin = new BootstrapPlugin("Win32TaskScheduler");
            // Call the Win32TaskSchedulerPlugin to Delete p360 Tasks.
            doPlugin.invoke_Win32TaskScheduler_DeletePhoenix360Tasks();
            doPlugin.Unload();
        }

        /// <summary>
        /// Runs schtasks /change /tn &lt;folder&gt;\&lt;task&gt; /DISABLE for the same twelve task
        /// names under both the _phoenixFolderName and _iolotechnologiesFolderName task folders,
        /// one process per task. A task that does not exist only makes that one schtasks run fail;
        /// no result is checked.
        /// </summary>
        public void DisableTasks()
        {
            // silently allow failure
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\talneniaActiveCare\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\talneniaAVDefsDownloader\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\talneniaSystemShield\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\talneniaTUDsDownloader\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\ActiveMessenger-PrivacyGuardian\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\ActiveMessenger-SystemMechanic\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\ActiveReporter-Phoenix360\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\ActiveReporter-PrivacyGuardian\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\ActiveReporter-SystemMechanic\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\ActiveSync-Phoenix360\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\ActiveSync-PrivacyGuardian\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\Phoenix360\\ActiveSync-SystemMechanic\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);

            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\talneniaActiveCare\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\talneniaAVDefsDownloader\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\talneniaSystemShield\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\talneniaTUDsDownloader\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveMessenger-PrivacyGuardian\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveMessenger-SystemMechanic\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveReporter-Phoenix360\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveReporter-PrivacyGuardian\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveReporter-SystemMechanic\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveSync-Phoenix360\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveSync-PrivacyGuardian\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveSync-SystemMechanic\" /DISABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
        }

        /// <summary>
        /// Re-enables the twelve tasks in the _iolotechnologiesFolderName folder only, mirroring
        /// the second half of DisableTasks.
        /// </summary>
        public void EnableTasks()
        {
            // silently allow failure
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\talneniaActiveCare\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\talneniaAVDefsDownloader\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\talneniaSystemShield\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\talneniaTUDsDownloader\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveMessenger-PrivacyGuardian\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveMessenger-SystemMechanic\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveReporter-Phoenix360\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveReporter-PrivacyGuardian\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveReporter-SystemMechanic\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveSync-Phoenix360\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveSync-PrivacyGuardian\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            InstallTools.ExecuteProcess(System.IO.Path.Combine(System.Environment.SystemDirectory, "schtasks.exe"), "/change /tn \"\\talnenia technologies\\ActiveSync-SystemMechanic\" /ENABLE", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
        }

        /// <summary>
        /// Static helper for retail downloads. It returns unless InstallFolder is non-null and the
        /// upper-cased Command.Brand.EcommID equals one of three fixed IDs. For a matching product
        /// ID it initialises entitlement and, if an email address is known, activates a trial; on
        /// success it creates shortcuts and shows a message box. Any exception is logged with a
        /// fixed message and ignored.
        /// </summary>
        public static void ActivateTrials(string InstallFolder)
        {
            if (InstallFolder == null)
                return;

            try
            {
                // Comparison is on the upper-cased EcommID, so the stored ID may use any letter
                // case.
                if (!(Command.Brand.EcommID.ToUpper() == "CEE849E6-38B8-4228-B8C7-722E8B6379F5" || Command.Brand.EcommID.ToUpper() == "7EA577E2-896A-41C6-9D61-EDF60B54ED96" || Command.Brand.EcommID.ToUpper() == "FB8302B0-4A3D-40D7-AFE7-CAF5DA572D69"))
                    return;

                // It is a  retail download for pg
                if (Command.Brand.ProductID.ToUpper() == InstallerCommon.Brand.Products.PrivacyGuardian.ProductId)
                {
                    Command.AppendToLog(String.Format("Installation Of Privacy Guardian Detected, Will Attempt To Activate Trial"));
                    if (EntitlementController.Initialize(true))
                    {
                        Command.AppendToLog(String.Format("Entitlement Controller Successfully Initialized"));

                        string emailAddress = EntitlementController.Performance.Product.EmailAddress;
                        Command.AppendToLog(String.Format("Email Detected: {0}", emailAddress));
                        if (!string.IsNullOrEmpty(emailAddress))
                        {
                            if (EntitlementController.ActivateTrial(Command.Brand.ProductID, talnenia.Common.ApplicationConstants.PG_ApplicationId, Command.Brand.EcommID, emailAddress, Assembly.GetExecutingAssembly().GetName().Version.ToString()) == talnenia.EntitlementDefinitions.Entitlements.EntitlementErrorCode.OperationSuccessful)
                            {
                                // A new Control is needed because this method is static. Nothing
                                // subscribes to its ControlEvent, so InstallShortcut's progress
                                // messages are not delivered anywhere.
                                Control c = new Control();
                                String shortcutPath = Path.Combine(InstallFolder, talnenia.Common.CommonConstants.ApplicationExeName);
                                // Passes the -c pg argument and an icon file from the install
                                // folder; the second branch below passes neither.
                                c.InstallShortcut(InstallerCommon.Brand.Products.PrivacyGuardian.Name, InstallerCommon.Brand.Products.PrivacyGuardian.Name, shortcutPath, "-c pg", Path.Combine(InstallFolder, "PrivacyGuardian.ico"));
                                Command.AppendToLog(String.Format("Privacy Guardian Trial Activated"));
                                System.Windows.MessageBox.Show(Command.Locale.GetString("PG_Trial_Activated"), Command.ProductName);
                            }
                                
                        }
                    }
                }

                // It is a  retail download for sm
                if (Command.Brand.ProductID.ToUpper() == InstallerCommon.Brand.Products.SMStd.ProductId)
                {
                    Command.AppendToLog(String.Format("Installation Of System Mechanic Upon Privacy Guardian Detected, Will Attempt To Activate Trial"));
                    if (EntitlementController.Initialize(true))
                    {
                        Command.AppendToLog(String.Format("Entitlement Controller Successfully Initialized"));

                        string emailAddress = EntitlementController.Performance.Product.EmailAddress;
                        Command.AppendToLog(String.Format("Email Detected: {0}", emailAddress));
                        if (!string.IsNullOrEmpty(emailAddress))
                        {
                            if (EntitlementController.ActivateTrial(Command.Brand.ProductID, talnenia.Common.ApplicationConstants.SMX_ApplicationId, Command.Brand.EcommID, emailAddress, Assembly.GetExecutingAssembly().GetName().Version.ToString()) == talnenia.EntitlementDefinitions.Entitlements.EntitlementErrorCode.OperationSuccessful)
                            {
                                Control c = new Control();
                                String shortcutPath = Path.Combine(InstallFolder, talnenia.Common.CommonConstants.ApplicationExeName);
                                c.InstallShortcut(InstallerCommon.Brand.Products.SMStd.Name, InstallerCommon.Brand.Products.SMStd.Name, shortcutPath);
                                Command.AppendToLog(String.Format("System Mechanic Product Family Trial Activated"));
                                System.Windows.MessageBox.Show(Command.Locale.GetString("SM_Trial_Activated"), Command.ProductName);
                            }                               
                        }
                    }
                }
            }
            catch
            {
                Command.AppendToLog(String.Format("Error Activating Privacy Guardian Trial Ignored"));
                // Dont care
            }
        }

        /*Method below used by OEMs to activate keys that are embedded in the app as its being installed*/
        public static void ActivateKey(string key)
        {
            // Returns at once for a null or empty key, so Install can pass Command.EAK
            // unconditionally. Otherwise it initialises entitlement and activates the license with
            // an empty second argument, logging success or the returned error code. Exceptions are
            // logged and never rethrown.
            if (string.IsNullOrEmpty(key))
                return;
            try
            {
                if (EntitlementController.Initialize(true))
                {
                    {
                        Command.AppendToLog(String.Format("Entitlement Controller Successfully Initialized"));
                        // The resulting error code is only logged; nothing is returned to the
                        // caller, so Install proceeds the same whether activation succeeded or
                        // not.
                        talnenia.EntitlementDefinitions.Entitlements.EntitlementErrorCode ecode = EntitlementController.ActivateLicense(key, "");
                        if (ecode == talnenia.EntitlementDefinitions.Entitlements.EntitlementErrorCode.OperationSuccessful)
                        {
                            Command.AppendToLog("License key activated");
                        }
                        else
                        {
                            Command.AppendToLog(String.Format("Failed to activate the license key. Error code: {0}", ecode));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Command.AppendToLog("Failed to activate the license key. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Installs into installationPath, which defaults to Program
        /// Files\&lt;_iolotechnologiesFolderName&gt;\&lt;CompanyNameProduct&gt;, and returns 0. It
        /// returns -1 only when the drive has less than 256 MiB free. The steps run in a fixed
        /// order: payload unzip and filter driver, then icon and bootstrapper copy, ProgramData
        /// permissions, branding and uninstall registry, COM registration, firewall rule, shortcuts
        /// and settings keys. Legacy cleanup, the Explorer check, the event log, key activation,
        /// settings reset and the PostInstall page follow.
        /// </summary>
        public Int32 Install(bool isUpgrade = false, string installationPath = null, string oldP360InstallationPath = null)
        {

            // Set siteinfo to install
            if (!isUpgrade)
            {
                talnenia.Controller.TelemetryController.installEvent.InstallType = InstallType.Install;
            }

            // When Upgrade passes no path, the default location is used.
            if (installationPath == null)
                installationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), _iolotechnologiesFolderName, TalneniaFolderPaths.CompanyNameProduct);

            talnenia.Controller.TelemetryController.installEvent.InstallLocation = installationPath;

            // Published on Command before any file work begins.
            Command.InstallationTarget = installationPath;

            try
            {
                // A file sitting at the target path would block creating the folder, so it is
                // deleted first. Failures are ignored here.
                if (File.Exists(installationPath))
                {
                    File.Delete(installationPath);
                }
            }
            catch
            {
            }


            DirectoryInfo di = new DirectoryInfo(installationPath);
            DriveInfo installationDrive = new DriveInfo(di.Root.FullName);
            // 256 * 1024 * 1024 = 268,435,456 bytes. TotalFreeSpace counts all free space on the
            // volume, not only what this user's quota allows.
            if (installationDrive.TotalFreeSpace < 256 * 1024 * 1024)
            {
                System.Windows.MessageBox.Show(Command.Locale.GetString("Not_Enough_Space", installationDrive.Name), Command.ProductName);

                Command.RecordTelemetryEvent("FAILUREINSTALL", string.Format("Not Enough Space Available On Installation Drive"), "", false, false);

                return -1;
            }

            // Set only after the space check, so a -1 return leaves the mode the caller set, for
            // example "Upgrade".
            InstallerCommon.InstallTools.InstallMode = "Install";

            // Remove SCU
            if (Command.UninstallSCU == true)
            {
                this.RaiseControlEvent(String.Format("INSTALL Removing Legacy System Checkup"), 0, 10, false);
                // Removes the SCU uninstall entry and its tasks, as Upgrade does when it detects
                // an SCU product.
                InstallTools.RemoveLegacyUninstallEntryProduct("{78B3977C-FE07-4D6C-8ECB-614482F24494}", true);

                // Remove SCU tasks
                Win32TaskScheduler.Win32TaskSchedulerControl.DeleteSCUTasks();
            }

            // Path of the running entry executable. It is copied below as bootstrap.exe in the
            // install folder, and the uninstall string registered later points at that copy.
            string currentPath = Assembly.GetEntryAssembly().Location;

            // Upgrades start at 10. UnzipStream reports progress from this value up to 75, after
            // which the value is fixed at 75.
            int percentComplete = isUpgrade ? 10 : 0;

            // The whole payload is an embedded resource held in memory and unzipped into
            // installationPath. The filter driver is installed with the same path right after.
            byte[] SystemMechanic = InstallerCommon.InstallTools.GetSMResourceSystemMechanic();
            MemoryStream SMStream = new MemoryStream(SystemMechanic);
            InstallTools.UnzipStream(SMStream, installationPath, percentComplete, 75);
            percentComplete = 75;
            InstallTools.InstallPGFilterDriver(installationPath);

            string iconPath = Path.Combine(installationPath, "sm.ico");
            string bootstrapPath = Path.Combine(installationPath, "bootstrap.exe");
            try
            {
                // The embedded icon is written to sm.ico, which becomes the uninstall entry's
                // DisplayIcon.
                System.Drawing.Icon iconRes = Bootstrap.Properties.Resources.sm;
                using (FileStream fsrc = new FileStream(iconPath, FileMode.Create))
                {
                    iconRes.Save(fsrc);
                    fsrc.Flush();
                }

                this.RaiseControlEvent(String.Format("INSTALL Copied File: {0}", iconPath), 0, 10, false);

                // The bootstrapper copy is written byte for byte after
                // ClearFromPendingRenameOperations runs on its path. The icon and the copy share
                // one try, so an icon failure also skips the copy.
                InstallTools.ClearFromPendingRenameOperations(new FileInfo(bootstrapPath));
                byte[] b = System.IO.File.ReadAllBytes(currentPath);
                System.IO.File.WriteAllBytes(bootstrapPath, b);

                this.RaiseControlEvent(String.Format("INSTALL Copied File: {0}", bootstrapPath), percentComplete++, 10, false);
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("INSTALL Unknown Exception Writing Bootstrap/Icon: {0}\r\n{1}", ex.Message, ex.StackTrace), 0, 10, false);
            }

            try
            {
                this.RaiseControlEvent(String.Format("Setting All Users Permission On Application Program Data Folder"), percentComplete++, 10, false);

                string p360Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _iolotechnologiesFolderName);
                DirectoryInfo dInfo = new DirectoryInfo(p360Path);
                // Grants the local Users group ReadAndExecute on the ProgramData folder, inherited
                // by subfolders and files (ContainerInherit | ObjectInherit). The rule is added to
                // the existing ACL rather than replacing it.
                FileSystemAccessRule accessRule = new FileSystemAccessRule(@".\Users", FileSystemRights.ReadAndExecute, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                           PropagationFlags.None, AccessControlType.Allow);
                DirectorySecurity dSecurity = null;

                try
                {
                    // A file carrying the folder's name is deleted first so that the directory can
                    // be created.
                    if (System.IO.File.Exists(p360Path))
                    {
                        System.IO.File.Delete(p360Path);
                    }
                }
                catch
                { }

                if (!dInfo.Exists)
                {
                    Directory.CreateDirectory(dInfo.FullName);
                }

                dSecurity = dInfo.GetAccessControl();
                dSecurity.AddAccessRule(accessRule);
                dInfo.SetAccessControl(dSecurity);

                this.RaiseControlEvent(String.Format("Set All Users Permission On {0}", dInfo.FullName), percentComplete++, 10, false);
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("INSTALL Unknown Exception Setting Permissions Of ProgramData Folder: {0}\r\n{1}", ex.Message, ex.StackTrace), 0, 10, false);
            }


            #region LocalStuff

            RegistryKey key = null;
            RegistryKey subkey = null;

            //Create branding registry


            string baseReg = _p360EntitlementInfoKey + @"\" + Command.Brand.ProductID;

            // Values are written only when eeci is missing, so a reinstall over an existing
            // branding key keeps its EcommID, ProductID, source code and serial key. EcommID,
            // ProductID and source code are stored lowercased; the serial key keeps its case.
            key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(baseReg, true);
            if (key == null)
            {
                key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(baseReg, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            if (key != null)
            {
                Object ecommID = key.GetValue("eeci");
                if (ecommID == null)
                {
                    try
                    {
                        this.RaiseControlEvent(String.Format("INSTALL Setting {0} Product EcommID As: {1}", Command.Brand.ProductID, Command.Brand.EcommID.ToLower()), percentComplete++, 10, false);
                        key.SetValue("eeci", Command.Brand.EcommID.ToLower(), RegistryValueKind.String);

                        this.RaiseControlEvent(String.Format("INSTALL Setting ProductID As: {0}", Command.Brand.ProductID.ToLower()), percentComplete++, 10, false);
                        key.SetValue("epi", Command.Brand.ProductID.ToLower(), RegistryValueKind.String);

                        if (!String.IsNullOrEmpty(Command.Brand.SourceCode))
                        {
                            this.RaiseControlEvent(String.Format("INSTALL Setting SourceCode As: {0}", Command.Brand.SourceCode.ToLower()), percentComplete++, 10, false);
                            key.SetValue("esrc", Command.Brand.SourceCode.ToLower(), RegistryValueKind.String);
                        }

                        if (!String.IsNullOrEmpty(Command.Brand.SerialKey))
                        {
                            this.RaiseControlEvent(String.Format("INSTALL Setting SerialKey"), percentComplete++, 10, false);
                            key.SetValue("eak", Command.Brand.SerialKey, RegistryValueKind.String);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Dont continue
                        this.RaiseControlEvent(String.Format("Exception Setting Branding Registry: {0}\r\n{1}", ex.Message, ex.StackTrace), 0, 10, false);
                    }
                }
            }
            else
            {
                this.RaiseControlEvent(String.Format("INSTALL EcommID And ProductID Are Already Set, Leaving Them As Is"), 0, 10, false);
            }

            // For this one EcommID, compared in lower case, ActiveBridge.exe from the new install
            // is run with the argument shown.
            if (Command.Brand.EcommID.ToLower() == "ed0694bc-07fa-4cfd-8200-fa5d03e4650e")
            {
                // Encode brabevia1
                InstallTools.ExecuteProcess(Path.Combine(installationPath, "ActiveBridge.exe"), "run -brabevia1", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);
            }


            // Create the Uninstall entry
            string reg = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            // To enable upgrade to occur

            key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(reg, true);
            // The HKCU Uninstall key is only made sure to exist; no entry is written there.
            if (key == null)
            {
                this.RaiseControlEvent(String.Format("INSTALL Created HKCU Uninstall Registry"), 0, 10, false);
                key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                key = key.CreateSubKey(reg, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            // The app's entry lives under HKLM in the default view, keyed by the same GUID that
            // upgrades and Uninstall remove.
            key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(reg, true);

            this.RaiseControlEvent(String.Format("INSTALL Creating Uninstall Registry Entry"), 0, 10, false);

            subkey = key.CreateSubKey("{95129D61-FF52-4FA8-A403-3E31FC5D9696}");
            subkey.SetValue("Publisher", "LorneNor LLC", RegistryValueKind.String);
            subkey.SetValue("DisplayName", TalneniaFolderPaths.CompanyNameProduct, RegistryValueKind.String);
            subkey.SetValue("InstallLocation", installationPath, RegistryValueKind.String);
            // Path.Combine yields <installationPath>\Bootstrap.exe -g -x, the bootstrapper copy
            // above run with those switches. Windows file names are case-insensitive, so
            // Bootstrap.exe names the same file as bootstrap.exe.
            subkey.SetValue("UninstallString", Path.Combine(installationPath, "Bootstrap.exe -g -x"), RegistryValueKind.String);
            subkey.SetValue("DisplayVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString(), RegistryValueKind.String);
            subkey.SetValue("DisplayIcon", iconPath, RegistryValueKind.String);

            if (Command.Locale != null)
                subkey.SetValue("InstallLanguage", Command.Locale.Name, RegistryValueKind.String);


            // Register APIs
            InstallTools.ExecuteProcess(Path.Combine(installationPath, "incinerator.exe"), "/regserver", true, _MSG_SHORT_WAIT, ProcessWindowStyle.Hidden);

            // Adds an inbound allow rule named talneniaTrayApp, the name that DeleteFirewallRule
            // removes. It is skipped if the executable is absent.
            AddFirewallRule(Path.Combine(installationPath, "talneniaTrayApp.exe"));
            
            // The literal is the upper-case form of p360EcommID from the copy methods.
            // isSystemMechanic is true unless the product is SystemCheckup, so the SMStd shortcut
            // is created for every other product. xforClient only changes that outcome if this ID
            // is also the SystemCheckup product ID.
            bool xforClient = Command.Brand.ProductID.ToUpper() == "A50DE83F-EFEC-48D0-B4DC-3E98620FC509";
            bool isSystemCheckup = Command.Brand.ProductID.ToUpper() == InstallerCommon.Brand.Products.SystemCheckup.ProductId;
            bool isSystemMechanic = true;

            if (isSystemCheckup)
                isSystemMechanic = false;

            string startPath = Path.Combine(installationPath, CommonConstants.ApplicationExeName);
           
            if (isSystemCheckup)
            {
                InstallShortcut(InstallerCommon.Brand.Products.SystemCheckup.Name, InstallerCommon.Brand.Products.SystemCheckup.Name, startPath);
            }

            if (isSystemMechanic || xforClient)
            {
                InstallShortcut(InstallerCommon.Brand.Products.SMStd.Name, InstallerCommon.Brand.Products.SMStd.Name, startPath);
            }

            // Store active bridge for reg
            key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(_phoenixBaseKey, true);
            // _phoenixBaseKey is created if missing. ActiveBridgePath, the optional args and
            // Locale are stored there, and staging is stored as an empty string whose presence
            // alone carries the meaning.
            if (key == null)
                key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(_phoenixBaseKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (key != null)
            {
                key.SetValue("ActiveBridgePath", installationPath, RegistryValueKind.String);                
                if (!string.IsNullOrEmpty(Command.ARGS))
                {
                    this.RaiseControlEvent(String.Format("INSTALL Setting args key"), percentComplete++, 10, false);
                    key.SetValue("args", Command.ARGS, RegistryValueKind.String);
                }
                if (Command.IsStaging)
                {
                    this.RaiseControlEvent(String.Format("INSTALL Setting staging key"), percentComplete++, 10, false);
                    key.SetValue("staging", "", RegistryValueKind.String);
                }

                if (Command.Locale != null)
                {
                    this.RaiseControlEvent(String.Format("INSTALL Setting Installation Locale To: {0}", Command.Locale.RegistryCode), 0, 10, false);
                    key.SetValue("Locale", Command.Locale.RegistryCode, RegistryValueKind.String);
                }
            }

            //the file below is part of the legacy backup while uninstalling. since we support not even recognizing p360, we can safely delete it
            //since it will never be reused. Granted that this folder is a modern one used in 19 too, rest assured that everything will be reinstalled 
            //in this folder when uninstalling. all materials from SM19 and any other supported app i.e., pg would be recreated
            string programDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _phoenixFolderName);

            this.RaiseControlEvent(String.Format("INSTALL Removing Legacy Data Folder: {0}", programDataPath), 0, 10, false);
            // Deleting ProgramData\<_phoenixFolderName> here comes after Upgrade has already
            // migrated its contents.
            InstallTools.RecursiveDelete(new System.IO.DirectoryInfo(programDataPath), 0, true);

            // Refresh the Windows Explorer so we can see the Start Menu and Desktop icon when we display them
            Process[] explorerProc = Process.GetProcessesByName("explorer");

            // Restart the Explorer since it might have crashed, five times at most
            int explorerRestarts = 0;
            // Starts explorer.exe while none is running and checks again after 2 s, for at most
            // five tries, 10 s in the worst case.
            while (explorerProc.Length == 0 && explorerRestarts++ < 5)
            {
                this.RaiseControlEvent(String.Format("INSTALL Restarting Explorer"), percentComplete++, 10, false);
                Process.Start("explorer.exe");
                System.Threading.Thread.Sleep(2000);
                explorerProc = Process.GetProcessesByName("explorer");
            }


            // Only on 64-bit Windows is the 32-bit view a separate registry; the keys there are
            // deleted with throwOnMissingSubKey false, so missing keys are not errors.
            if (Environment.Is64BitOperatingSystem)
            {

                try
                {
                    // Remove any previously registered items from 32-bit mode (Can cause 64-bit SM19 not to start up)
                    RegistryKey params32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    if (params32 != null)
                    {
                        params32.DeleteSubKeyTree(@"Software\Phoenix360", false);
                        params32.DeleteSubKeyTree(_phoenixBaseKey, false);
                        params32.DeleteSubKeyTree(_phoenixBaseKey, false);
                        this.RaiseControlEvent(String.Format("Deleted Old 32-bit Registry Keys"), 0, 10, false);
                    }
                }
                catch (Exception ex)
                {
                    this.RaiseControlEvent(String.Format("32-bit Cleanup Exception: {0}", ex), 0, 3, false);
                }
            }


            try
            {
                // Registers the event log source with the install path; a failure is logged and
                // installation continues.
                EventLogger.Install(installationPath, talnenia.Common.InstalledProduct.SystemMechanic);
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("ERROR Installing event logger: {0}\n{1}", ex, ex.StackTrace), 0, 10, false);
            }

            // Write trial key if applicable
            ActivateKey(Command.EAK);

            // Reset Settings
            ResetSettings();

            // Success is recorded after all the steps above, even those that logged and skipped an
            // error.
            talnenia.Controller.TelemetryController.installEvent.InstallResult = InstallResult.Success;

            this.RaiseControlEvent(String.Format("INSTALL System Mechanic {0} Complete! Finishing Background Tasks...",Assembly.GetExecutingAssembly().GetName().Version.ToString()), 100, 10, false);

            // Upgrade opens its WebUpdate page after this returns, so an upgrade can browse twice.
            RedirectURLBrowse("PostInstall");

            #endregion LocalStuff

            return 0;



        }


        /// <summary>
        /// Reloads the default application settings through Settings.AppData.ReloadData; any
        /// exception is swallowed.
        /// </summary>
        public void ResetSettings()
        {
            try
            {
                //  Load default properties.
                talnenia.Common.Settings.AppData.ReloadData();
            }
            catch
            {
            }
        }

        //done - i don't want to use the firewall custom action since i'll have to rewrite the entire file to incorporate the legacy uninstall settings
        public void AddFirewallRule(string path)
        {
            // Example: C:\P\talneniaTrayApp.exe gives: advfirewall firewall add rule
            // name=talneniaTrayApp dir=in action=allow program="C:\P\talneniaTrayApp.exe"
            // enable=yes. netsh is started without waiting, so its exit code is never checked.
            if (!System.IO.File.Exists(path))
            {
                return;
            }

            this.RaiseControlEvent("Adding firewall rule for " + path, 0, 10, false);
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "netsh.exe";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                psi.Arguments = string.Format("advfirewall firewall add rule name={0} dir=in action=allow program=\"{1}\" enable=yes", Path.GetFileNameWithoutExtension(path), path);
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("ERROR Adding firewall rule for tray app: {0}\n{1}", ex, ex.StackTrace), 0, 10, false);
            }
        }

        //helper to remove legacy runonce key in uninstallation process if firewall exists since it doesn't exist anymore
        public void DeleteFirewallRule(string name)
        {
            // netsh advfirewall firewall delete rule name=<name> removes every rule with that
            // name. netsh is started without waiting for it to finish.
            this.RaiseControlEvent("Deleting firewall rule \"" + name + "\"", 0, 10, false);
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "netsh.exe";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                psi.Arguments = "advfirewall firewall delete rule name=" + name;
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("ERROR Deleting firewall rule {0}: {1}\n{2}", name, ex, ex.StackTrace), 0, 10, false);
            }
        }

        /*Used BEFORE INSTALL for desk top shortcuts */
        public void InstallShortcut(string ShortcutFileName, string ShortcutName, string ShortcutPath, string Args = null, string IconPath = null)
        {

            // Writes <ShortcutFileName>.lnk to the current user's desktop and to
            // CommonStartMenu\Programs\talnenia through the Windows Script Host shell. Each
            // location has its own try, so a desktop failure still leaves the Start menu link.
            // IconLocation is set only when IconPath is given.
            this.RaiseControlEvent(String.Format("INSTALL Writing Desktop Shortcut"), 0, 10, false);

            // Get paths to Desktop
            string path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            try
            {
                WshShell shell = new WshShell();
                string shortcutPath = path + @"\" + ShortcutFileName + @".lnk";
                // CreateShortcut opens the existing shortcut when the file is already there, so
                // Save overwrites it with the new target and arguments.
                dynamic shortcut = shell.CreateShortcut(shortcutPath);
                shortcut.Description = ShortcutName;
                shortcut.TargetPath = ShortcutPath;
                shortcut.Arguments = Args;
                if (IconPath != null)
                {
                    shortcut.IconLocation = IconPath;
                }
                shortcut.Save();
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("ERROR  Writing Desktop Shortcut: {0}\n{1}", ex, ex.StackTrace), 0, 10, false);
            }

            this.RaiseControlEvent(String.Format("INSTALL Writing Start Menu Shortcut"), 0, 10, false);
            // Get paths to Start Menu
            try
            {
                // The Start menu folder is the all-users one and is created on demand, unlike the
                // per-user desktop path above.
                path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu), "Programs", "talnenia");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                WshShell shell = new WshShell();
                string shortcutPath = path + @"\" + ShortcutFileName + @".lnk";
                dynamic shortcut = shell.CreateShortcut(shortcutPath);
                shortcut.Description = ShortcutName;
                shortcut.TargetPath = ShortcutPath;
                shortcut.Arguments = Args;
                if (IconPath != null)
                {
                    shortcut.IconLocation = IconPath;
                }
                shortcut.Save();
            }
            catch (Exception ex)
            {
                this.RaiseControlEvent(String.Format("ERROR  Writing Start Menu Shortcut: {0}\n{1}", ex, ex.StackTrace), 0, 10, false);
            }

        }

        /*Class again defined after the fact of raising an event in boot strap and creates an overload that works in this class only*/
        public void RaiseControlEvent(string DisplayString, int PercentDone = 0, int DebugLevel = 10, Boolean Display = false)
        {

            //kick off the threads that will raise all the ControlEvents
            if (ControlEvent != null)
            {
                //Get the list of subscribers
                Delegate[] invkList = ControlEvent.GetInvocationList();
                // Each subscriber is started separately with BeginInvoke, so a slow or throwing
                // handler does not block the install. EndAsyncEvent collects each result. Delegate
                // BeginInvoke is a .NET Framework feature; on .NET Core and later it throws
                // PlatformNotSupportedException.
                for (int i = 0; i < invkList.Count(); i++)
                {
                    EventHandler<ControlEventArgs> CntrlEvntHndlr = (EventHandler<ControlEventArgs>)invkList[i];

                    ControlEventArgs CntrlEvntArgs = new ControlEventArgs(DisplayString, PercentDone, DebugLevel, Display);
                    // Each call gets its own ControlEventArgs, so one handler cannot change the
                    // arguments another handler sees.
                    CntrlEvntHndlr.BeginInvoke(this, CntrlEvntArgs, new AsyncCallback(EndAsyncEvent), null);
                }
            }
            // The 20 ms sleep runs after every message, even with no subscribers, so a burst of n
            // messages adds about n × 20 ms.
            Thread.Sleep(20);
        }

        //when the thread finishes, it is automatically called - good for what's needed
        private void EndAsyncEvent(IAsyncResult iar)
        {
            // The AsyncResult cast recovers the delegate that BeginInvoke ran. EndInvoke rethrows
            // any exception from the handler, and that exception is reported back through
            // RaiseControlEvent at level 3.
            EventHandler<ControlEventArgs> ctlEvntHndlr = (EventHandler<ControlEventArgs>)((System.Runtime.Remoting.Messaging.AsyncResult)iar).AsyncDelegate;
            try
            {
                ctlEvntHndlr.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                RaiseControlEvent(String.Format("EndAsyncEvent Exception: {0}", ex), 0, 3, false);
            }
        }

    }  //end of class Control

}
