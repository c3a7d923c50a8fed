/*
 * Drives the launcher. App hands it the command line for batch mode, or asks it for the setup
 * window; either way the mode runs through Control, whose events all go to the log, and those
 * meant for the user also to the console or the window. It holds what the run shares: the locale,
 * the brand, the options, the products found on the machine and the log file.
 *
 * Command line: -i install, -u upgrade (also when no mode is given), -p add the brand's product,
 * -x uninstall, -a [WHAT] audit (the products, or a folder); -g runs the mode in the window;
 * -l CODE language, -k KEY licence key, -s CODE source code, -o TEXT arguments for the product;
 * -t staging, -c remove System Checkup, -d debug.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Cleanup;
using InstallerUI;
using talnenia.Common;
using talnenia.Controller;

namespace Bootstrap
{
    class Command
    {
        public static string ProductName = TalneniaFolderPaths.CompanyNameProduct;
        public static InstallerCommon.Locale Locale;
        public static string LanguageCode;
        public static InstallerCommon.Brand Brand;
        public static bool DebugMode = false;
        /// <summary>INSTALL, UPGRADE, ADDPRODUCT, UNINSTALL or AUDIT.</summary>
        public static string Mode = "UPGRADE";
        public static string ARGS;
        public static string EAK;
        public static bool IsStaging = false;
        public static bool UninstallSCU = false;
        public static bool SelfDestruct = false;
        public static string InstallationTarget;
        public static List<Product> DetectedProductsList;
        // Set before any product audit, since the audit of a folder goes through it too.
        public static BootstrapPlugin CleanupPlugin = new BootstrapPlugin("Cleanup");
        public static string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), TalneniaFolderPaths.CompanyNameFolder, "Bootstrap.log");

        private const string Usage = "Usage: Bootstrap.exe [-i | -u | -p | -x | -a [WHAT]] [-g] [-l CODE] [-k KEY] [-s CODE] [-o TEXT] [-t] [-c] [-d]";
        private static readonly object LogLock = new object();
        private static string SourceCode;
        private static string AuditTarget = "";

        private bool ShowWindow = false;
        private string LanguageOption;
        private string Error;

        /// <summary>
        /// Reads the command line. Only a command line that reads whole sets the shared options;
        /// otherwise Process reports the error.
        /// </summary>
        public Command(string[] args)
        {
            string mode = "UPGRADE", what = "", key = null, source = null, text = null;
            bool staging = false, scu = false, debug = false;
            for (int i = 0; i < args.Length && Error == null; i++)
            {
                switch (args[i])
                {
                    case "-i": mode = "INSTALL"; break;
                    case "-u": mode = "UPGRADE"; break;
                    case "-p": mode = "ADDPRODUCT"; break;
                    case "-x": mode = "UNINSTALL"; break;
                    case "-a":
                        mode = "AUDIT";
                        if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                            what = args[++i];
                        break;
                    case "-g": ShowWindow = true; break;
                    case "-l": LanguageOption = Value(args, ref i); break;
                    case "-k": key = Value(args, ref i); break;
                    case "-s": source = Value(args, ref i); break;
                    case "-o": text = Value(args, ref i); break;
                    case "-t": staging = true; break;
                    case "-c": scu = true; break;
                    case "-d": debug = true; break;
                    default: Error = String.Format("Unknown Argument: {0}", args[i]); break;
                }
            }
            if (Error != null)
                return;
            Mode = mode;
            AuditTarget = what;
            EAK = key;
            SourceCode = source;
            ARGS = text;
            IsStaging = staging;
            UninstallSCU = scu;
            DebugMode = debug;
        }

        private string Value(string[] args, ref int i)
        {
            if (i + 1 < args.Length)
                return args[++i];
            Error = String.Format("Missing Value For {0}", args[i]);
            return null;
        }

        /// <summary>
        /// Runs the mode: -1 for a command line that does not read, 1 while the window runs it
        /// (the process goes on), else what the mode returned.
        /// </summary>
        public int Process()
        {
            if (Error != null)
            {
                AppendToLog(String.Format("{0}. {1}", Error, Usage));
                Console.WriteLine(Error);
                Console.WriteLine(Usage);
                return -1;
            }
            if (LanguageOption != null)
                Locale = new BootstrapPlugin("Locale").invoke_Locale_Initialize(LanguageOption);
            InitializeBrand();
            if (ShowWindow)
            {
                DisplayWindow();
                return 1;
            }
            return Run((text, percent) => Console.WriteLine(text));
        }

        private static int Run(Action<string, int> show)
        {
            Control control = new Control();
            control.ControlEvent += (sender, e) =>
            {
                AppendToLog(e.DisplayString);
                if (e.Display)
                    show(e.DisplayString, e.PercentDone);
            };

            int code;
            switch (Mode)
            {
                case "INSTALL":
                    code = control.Install();
                    break;
                case "ADDPRODUCT":
                    // 1 means done here, but would keep the process running.
                    code = control.Upgrade(true);
                    if (code == 1)
                        code = 0;
                    break;
                case "UNINSTALL":
                    code = control.Uninstall();
                    break;
                case "AUDIT":
                    code = control.Audit(AuditTarget);
                    break;
                default:
                    code = control.Upgrade();
                    break;
            }

            if ((Mode == "INSTALL" || Mode == "UPGRADE") && code == 0)
            {
                control.CreateSMUDTasks(InstallationTarget);
                control.EnableTasks();
                Control.ActivateTrials(InstallationTarget);
            }
            AppendToLog(String.Format("{0} Returned {1}", Mode, code));
            return code;
        }

        /// <summary>
        /// Opens the setup window, whose button runs the mode on a worker thread and shows the
        /// code it returned.
        /// </summary>
        public static void DisplayWindow()
        {
            InitializeBrand();
            InstallerWindow Window = new InstallerWindow(
                Brand,
                Assembly.GetExecutingAssembly().GetName().Version.ToString()
            );
            Window.InitializeLocale(Locale);
            Window.InitializeUI();

            Window.InitializeInstaller(() =>
            {
                int code = Run(Window.ShowProgress);
                RecordTelemetryEvent(null, "", "", false, false);
                if (SelfDestruct)
                    Destruct();
                return code;
            });

            Window.Show();
        }

        public static void InitializeLocale()
        {
            Locale = new BootstrapPlugin("Locale").invoke_Locale_Initialize();
        }

        public static void InitializeBrand()
        {
            Brand = new BootstrapPlugin("Branding").invoke_Branding_Initialize();
            Brand.SourceCode = SourceCode;
            Brand.SerialKey = EAK;
        }

        public static void InitializeCleanupPlugin()
        {
            // The products are shut down before anything but an audit.
            DetectedProductsList = CleanupPlugin.invoke_Cleanup_auditSystem(Mode != "AUDIT");
        }

        /// <summary>
        /// Adds a timestamped line, in ASCII, as the crash handlers read it. Events arrive on pool
        /// threads, so one line is written at a time.
        /// </summary>
        public static void AppendToLog(string text)
        {
            lock (LogLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, text, Environment.NewLine), Encoding.ASCII);
                }
                catch
                {
                    // A log that cannot be written stops nothing.
                }
            }
        }

        /// <summary>
        /// Moves the log, with what it holds, to the temp folder, since Uninstall deletes the
        /// folder it is in.
        /// </summary>
        public static void RedirectLog()
        {
            lock (LogLock)
            {
                string target = Path.Combine(Path.GetTempPath(), "Bootstrap.log");
                try
                {
                    if (File.Exists(LogFile))
                    {
                        File.Copy(LogFile, target, true);
                        File.Delete(LogFile);
                    }
                    LogFile = target;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Logs the event and records it, with the install event's fields, through telemetry.
        /// Every caller passes "", false, false for the last three, whose use is not shown here.
        /// </summary>
        public static void RecordTelemetryEvent(string name, string details, string extra, bool flag1, bool flag2)
        {
            AppendToLog(String.Format("Telemetry Event {0}: {1} {2}", name, TelemetryController.installEvent.InstallResult, details));
            TelemetryController.RecordInstallEvent(name, details);
        }

        public static void Bootstrap_Exit(int code)
        {
            AppendToLog(String.Format("Exiting With Code {0}", code));
            Environment.Exit(code);
        }

        /// <summary>Has Windows delete the running executable at the next reboot.</summary>
        public static void Destruct()
        {
            string self = Assembly.GetEntryAssembly().Location;
            try
            {
                if (Control.NativeMethods.MoveFileEx(self, null, Control.MoveFileFlags.DelayUntilReboot))
                    AppendToLog(String.Format("Scheduled Deletion Of {0} On Next Reboot", self));
                else
                    AppendToLog(String.Format("ERROR: Could Not Schedule Delete Of {0} On Reboot", self));
            }
            catch (Exception ex)
            {
                AppendToLog(String.Format("Exception Scheduling Delete Of {0}\n{1}", self, ex));
            }
        }
    }
}
