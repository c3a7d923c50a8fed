/*
 * Entry point of the launcher. Startup first connects assembly resolution to the embedded
 * libraries and attaches two crash handlers. It then checks the Windows version, the .NET runtime
 * and whether another copy is already running. Command-line arguments select batch mode, driven
 * through Command; no arguments, or a last argument ending in "exe", open the setup window
 * instead. Both crash handlers send the exception and the tail of the log file to telemetry and to
 * the log, then exit with -1.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using talnenia.Common;
using talnenia.Controller;
using System.Reflection;
using System.Diagnostics;
using SMCommon;
using System.Windows.Threading;
using System.IO;
using InstallerCommon;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Bootstrap
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        public static extern bool AttachConsole(int processID);

        /// <summary>
        /// The resolve handler must be in place before any type from an embedded library is used.
        /// The remaining work lives in Bootstrap_Initialize, so the assemblies that method
        /// references are resolved only after this handler is attached.
        /// </summary>
        private void Bootstrap_Start(object sender, StartupEventArgs e)
        {
            AppDomain _appDomain = AppDomain.CurrentDomain;

            _appDomain.AssemblyResolve += BootstrapPlugin.PluginResolveHandler;
            System.Windows.Application.Current.DispatcherUnhandledException += DispatcherUnhandledExceptionCallback;
            _appDomain.UnhandledException += ExceptionHandler;

            Bootstrap_Initialize(e.Args);
        }

        private void Bootstrap_Initialize(string[] Args)
        {
            // The locale is set up first because even the unsupported-OS message is looked up
            // through it.
            Command.InitializeLocale();
            if (!IsWindowsSupported())
            {
                MessageBox.Show(Command.Locale.GetString("OS_Not_Supported"), Command.ProductName);
                Command.Bootstrap_Exit(-1);
            }

            InitializeTelemetry();

            // Without the runtime, the window offering to install it is shown and the rest of
            // startup is skipped.
            if (!DotNetHelper.SupportsDotNet462()) {
                DotNetHelper.ShowWindow();
                return;
            }

            //detect if already running
            var pList = Process.GetProcesses();
            Process _current = Process.GetCurrentProcess();
            // Another process counts as a running copy when its main module has the same product
            // name and original file name but a different process id. Processes whose modules
            // cannot be read throw and are skipped.
            foreach (Process _p in pList)
            {
                try
                {
                    if
                    (
                        _current.MainModule.FileVersionInfo.ProductName == _p.MainModule.FileVersionInfo.ProductName
                        &&
                        _current.MainModule.FileVersionInfo.OriginalFilename == _p.MainModule.FileVersionInfo.OriginalFilename
                        &&
                        _current.Id != _p.Id
                    )
                    {
                        MessageBox.Show(Command.Locale.GetString("Process_Already_Running"), Command.ProductName);
                        Command.Bootstrap_Exit(-1);
                    }
                } catch { }
            }

            bool executorParam = false;
            // A last argument ending in "exe", in any letter case, means the arguments are not
            // treated as a command, so such a launch opens the window.
            if (Args.Length != 0 && Args.Last().ToLower().EndsWith("exe"))
                executorParam = true;

            // AttachConsole(-1) attaches to the parent process's console so that command output
            // can appear there; its result is ignored.
            if (Args.Length != 0 && !executorParam)
            {
                //this works because the OS library look into the exe manifest to allow non managed apps to pipe into the parent process
                AttachConsole(-1);

                // In UNINSTALL mode the command is handed to a relaunched copy and this process
                // exits with 0. When already running as that copy, RunCopy returns false and the
                // command runs here instead.
                Command _command = new Command(Args);

                //system mechanic runs from windows temp
                // Each argument is quoted, its backslashes before a quote or the end doubled, so
                // that the copy reads the same arguments.
                if (Command.Mode == "UNINSTALL" && RunCopy(String.Join(" ", Args.Select(a => "\"" + Regex.Replace(Regex.Replace(a, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"")), _command))
                    System.Environment.Exit(0);
      
                // A return code of 1 leaves the process running. Any other code exits with that
                // code, after telemetry is recorded and, if requested, self-destruction runs.
                int returncode = _command.Process();
                Command.RecordTelemetryEvent(null, "", "", false, false);
                if (Command.SelfDestruct)
                    Command.Destruct();
                if (returncode != 1)
                    Command.Bootstrap_Exit(returncode);
            }
            else
            {
                Command.DisplayWindow();
            }
        }

        /// <summary>
        /// Copies the running executable to bootstrap.exe in a fixed folder under the user's own
        /// temp folder, which other users cannot write, and starts the copy elevated with the same
        /// arguments. It returns true once the copy is made and started. When this process already
        /// is that copy, deleting its own running file throws, and the catch returns false; so does
        /// a start that fails or is declined, and the command then runs here.
        /// </summary>
        private bool RunCopy(string args, Command c){
            try
            {
                string path = Path.Combine(Path.GetTempPath(), "{95129D61-FF52-4FA8-A403-3E31FC5D9696}");
                string rootExecuteName = Assembly.GetEntryAssembly().Location;
                string sysExecuteName = Path.Combine(path, "bootstrap.exe");
                if (File.Exists(sysExecuteName))
                    File.Delete(sysExecuteName);
                if (!rootExecuteName.Equals(sysExecuteName, StringComparison.OrdinalIgnoreCase))
                {
                    Directory.CreateDirectory(path);
                    File.Copy(rootExecuteName, sysExecuteName);
                    return ExecuteProcess(sysExecuteName, args) != null;
                }
            }
            catch{ }
            return false;
        }

        private void InitializeTelemetry()
        {
            // Stamps the install telemetry event with this assembly's version before any command
            // runs.
            TelemetryController.installEvent.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void DispatcherUnhandledExceptionCallback(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            Exception exception = args.Exception;
            SMCommon.Telemetry.Active.TrackException(exception);
            string LogMessageSnippet = "";
            if (File.Exists(Command.LogFile))
            {
                using (StreamReader sr = new StreamReader(Command.LogFile, System.Text.Encoding.ASCII))
                {
                    String LogString = sr.ReadToEnd();
                    if (LogString.Length > 1024)
                    {
                        // Keeps at most the last 1024 characters, starting just after the first
                        // newline among them so that no partial line is sent. For a 3000-character
                        // log whose first tail newline sits 9 characters in, the snippet starts at
                        // index 1985 (3000 - 1024 + 9 + 1). With no newline, IndexOf returns -1
                        // and the full 1024-character tail is kept.
                        int firstNewLine = LogString.Substring(LogString.Length - 1024).IndexOf('\n');
                        LogMessageSnippet = LogString.Substring(LogString.Length - 1024 + firstNewLine + 1);
                    }
                    else
                    {
                        LogMessageSnippet = LogString;
                    }
                }
            }
            TelemetryController.installEvent.InstallResult = InstallResult.Failure;
            Command.RecordTelemetryEvent("CRASH", String.Format("{0}:\n{1}\n{2}\n{3}", exception.Message, exception.StackTrace, exception.ToString(), LogMessageSnippet), "", false, false);
            Command.AppendToLog(String.Format("CRASH {0}:\n{1}\n{2}\n{3}", exception.Message, exception.StackTrace, exception.ToString(), LogMessageSnippet));

            // Marking the exception handled stops WPF's default crash behaviour, and
            // Bootstrap_Exit then ends the process with -1.
            args.Handled = true;
            Command.Bootstrap_Exit(-1);
        }

        /// <summary>
        /// Gives the same report as the dispatcher handler for exceptions raised off the UI thread,
        /// such as on the task-scheduler threads. These event args have no Handled flag, so exiting
        /// is the only outcome.
        /// </summary>
        private static void ExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception exception = (Exception)args.ExceptionObject;
            SMCommon.Telemetry.Active.TrackException(exception);
            string LogMessageSnippet = "";
            if (File.Exists(Command.LogFile))
            {
                using (StreamReader sr = new StreamReader(Command.LogFile, System.Text.Encoding.ASCII))
                {
                    String LogString = sr.ReadToEnd();
                    if (LogString.Length > 1024)
                    {
                        int firstNewLine = LogString.Substring(LogString.Length - 1024).IndexOf('\n');
                        LogMessageSnippet = LogString.Substring(LogString.Length - 1024 + firstNewLine + 1);
                    }
                    else
                    {
                        LogMessageSnippet = LogString;
                    }
                }
            }
            TelemetryController.installEvent.InstallResult = InstallResult.Failure;
            Command.RecordTelemetryEvent("CRASH", String.Format("{0}:\n{1}\n{2}\n{3}", exception.Message, exception.StackTrace, exception.ToString(), LogMessageSnippet), "", false, false);
            Command.AppendToLog(String.Format("CRASH {0}:\n{1}\n{2}\n{3}", exception.Message, exception.StackTrace, exception.ToString(), LogMessageSnippet));
            Command.Bootstrap_Exit(-1);
        }

        private void Prevent_Shutdown(object sender, System.Windows.SessionEndingCancelEventArgs e)
        {
            // DotNetDetected is set only by a successful SupportsDotNet462, so logoff or shutdown
            // is cancelled, after a message, whenever that check passed in this run.
            if (DotNetHelper.DotNetDetected)
            {
                MessageBox.Show(String.Format("{0}. Please Press OK To Finish The Installation Before Rebooting.", e.ReasonSessionEnding), "Installation In Progress", MessageBoxButton.OK);
                e.Cancel = true;
            }
        }

        private bool IsWindowsSupported()
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;
                // Versions are compared as Major*100+Minor: 6.1 gives 601 and passes, 6.0 gives
                // 600 and fails, and 10.0 gives 1000 and passes.
                int platformVersion = os.Version.Major * 100 + os.Version.Minor;
                return platformVersion >= 601;
            }
            catch { }        
            return false;
        }

        /// <summary>
        /// Starts the process through the shell with the runas verb, which requests elevation. If
        /// the start fails or elevation is declined, the exception is swallowed and null is
        /// returned.
        /// </summary>
        public static System.Diagnostics.Process ExecuteProcess(string executable, string arguments = "")
        {
            try
            {
                return System.Diagnostics.Process.Start(new ProcessStartInfo(executable)
                {
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = true,
                    LoadUserProfile = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas"
                });
            }
            catch { }
            return null;
        }
    }
}
