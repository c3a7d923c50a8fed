using System;
using System.IO;
using System.Threading;
using Bootstrap;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bootstrap.Tests
{
    /// <summary>
    /// The tests reach the component libraries as the program does: through PluginResolveHandler,
    /// attached before anything touches them. Each test class calls Attach in its constructor,
    /// which also starts each test on a log of its own.
    /// </summary>
    static class Plugins
    {
        private static bool Attached = false;

        public static void Attach()
        {
            if (!Attached)
                AppDomain.CurrentDomain.AssemblyResolve += BootstrapPlugin.PluginResolveHandler;
            Attached = true;
            StartLog();
        }

        // Apart from Attach, as App keeps it: the method that touches Command is compiled only
        // once the handler is attached.
        private static void StartLog()
        {
            Command.LogFile = Path.Combine(Path.GetTempPath(), "Bootstrap.Tests", Guid.NewGuid().ToString(), "Bootstrap.log");
        }

        /// <summary>Control's events reach the log on pool threads: waits for the text.</summary>
        public static string WaitForLog(string text)
        {
            string log = "";
            for (int i = 0; i < 100 && !log.Contains(text); i++)
            {
                Thread.Sleep(50);
                if (File.Exists(Command.LogFile))
                    using (StreamReader reader = new StreamReader(new FileStream(Command.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        log = reader.ReadToEnd();
            }
            return log;
        }
    }

    /// <summary>
    /// A key under HKEY_LOCAL_MACHINE for a test: at the end, the part of its path that the test
    /// created is removed again.
    /// </summary>
    sealed class NewRegistryKey : IDisposable
    {
        private readonly string Created;

        public NewRegistryKey(string path)
        {
            string[] parts = path.Split('\\');
            for (int i = 1; i <= parts.Length && Created == null; i++)
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Join("\\", parts, 0, i)))
                    if (key == null)
                        Created = String.Join("\\", parts, 0, i);
            Registry.LocalMachine.CreateSubKey(path).Close();
        }

        public void Dispose()
        {
            if (Created != null)
                Registry.LocalMachine.DeleteSubKeyTree(Created, false);
        }
    }
}
