/*
 * Runs Command.Process through its audit, add-product and bad-argument paths, and tests the log.
 * Registry entries are made under HKEY_LOCAL_MACHINE with NewRegistryKey, which deletes afterwards
 * only the part of the path it created. Command keeps its state in static members, and tests run
 * one at a time, so each test sets or resets what it reads. Log output comes from pool threads, so
 * tests wait for it with WaitForLog.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace Bootstrap.Tests
{
    public class CommandTests
    {
        private const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

        public CommandTests()
        {
            Plugins.Attach();
        }

        [Fact]
        public void AuditOfProductsFindsLegacyEntryAndSkipsOwnNewerEntry()
        {
            // The legacy entry has a DisplayName and version 17.0.3. The own entry has only
            // version 21.0.0.1. The audit must report the legacy entry and list it as SM17.0,
            // built from its major and minor version. The newer own entry must not appear in the
            // list.
            string legacy = Uninstall + "{BF979795-8FC8-4FB5-AC26-CC753CA140BE}";
            string own = Uninstall + "{95129D61-FF52-4FA8-A403-3E31FC5D9696}";
            using (new NewRegistryKey(legacy))
            using (new NewRegistryKey(own))
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(legacy, true))
                {
                    key.SetValue("DisplayName", "Legacy Mechanic");
                    key.SetValue("DisplayVersion", "17.0.3");
                }
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(own, true))
                    key.SetValue("DisplayVersion", "21.0.0.1");

                // DetectedProductsList is static, so it is cleared first to make the audit fill it
                // afresh. It is cleared again afterwards so later tests do not see it.
                Command.DetectedProductsList = null;
                Assert.Equal(0, new Command(new[] { "-a" }).Process());
                Assert.Contains("Detected Installation: Legacy Mechanic v17.0.3", Plugins.WaitForLog("Detected Installation"));
                Assert.Equal(new[] { "SM17.0" }, Command.DetectedProductsList.Select(p => p.Name));
                Command.DetectedProductsList = null;
            }
        }

        [Fact]
        public void AuditOfFolderLogsItsXmlAndOfMissingFolderFails()
        {
            // The folder has a unique name under temp. It holds sub/a.txt with three bytes, so the
            // XML must give Size="3" and a path relative to the audited folder. An audit of a
            // folder that does not exist returns -1.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "a.txt"), "abc");
            try
            {
                Assert.Equal(0, new Command(new[] { "-a", folder }).Process());
                string log = Plugins.WaitForLog("</Folder>");
                Assert.Contains(String.Format("<File Path=\"{0}\" Size=\"3\" />", Path.Combine("sub", "a.txt")), log);

                Assert.Equal(-1, new Command(new[] { "-a", Path.Combine(folder, "missing") }).Process());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AddProductWritesBrandEcommIdOnceThenRefuses()
        {
            // The brand is set up first so that ProductID is known for the key path. The first -p
            // writes eeci as the lowercased EcommID and returns 0. The second -p finds the value
            // already there and returns -1.
            Command.InitializeBrand();
            string product = @"Software\talnenia technologies\entinf\" + Command.Brand.ProductID;
            using (new NewRegistryKey(product))
            {
                Assert.Equal(0, new Command(new[] { "-p" }).Process());
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(product))
                    Assert.Equal(Command.Brand.EcommID.ToLower(), key.GetValue("eeci"));

                Assert.Equal(-1, new Command(new[] { "-p" }).Process());
            }
        }

        [Theory]
        [InlineData("-z")]
        [InlineData("-k")]
        public void BadArgumentGivesUsageAndTouchesNothing(string argument)
        {
            // Mode is set beforehand so the test can check that a bad argument leaves it
            // unchanged. Console output is captured, and restored in finally even if Process
            // throws. "-z" is not an option, and "-k" lacks the value that should follow it. The
            // usage text must reach both the console and the log file.
            Command.Mode = "UPGRADE";
            StringWriter console = new StringWriter();
            TextWriter before = Console.Out;
            Console.SetOut(console);
            try
            {
                Assert.Equal(-1, new Command(new[] { "-i", argument }).Process());
            }
            finally
            {
                Console.SetOut(before);
            }
            Assert.Contains("Usage: Bootstrap.exe", console.ToString());
            Assert.Contains("Usage: Bootstrap.exe", File.ReadAllText(Command.LogFile));
            Assert.Equal("UPGRADE", Command.Mode);
        }

        [Fact]
        public void LogTakesTimestampedLinesFromManyThreadsAndMovesToTemp()
        {
            // A hundred appends from parallel threads must give exactly a hundred whole lines,
            // each starting with a millisecond timestamp.
            string first = Command.LogFile;
            Parallel.For(0, 100, i => Command.AppendToLog("line " + i));
            string[] lines = File.ReadAllLines(first);
            Assert.Equal(100, lines.Length);
            Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} line \d+$"), lines[0]);

            // RedirectLog moves the log to Bootstrap.log in temp and removes the old file. One
            // more append must then give 101 lines. The moved file is not per test, so finally
            // deletes it.
            Command.RedirectLog();
            try
            {
                Assert.Equal(Path.Combine(Path.GetTempPath(), "Bootstrap.log"), Command.LogFile);
                Assert.False(File.Exists(first));
                Command.AppendToLog("after the move");
                Assert.Equal(101, File.ReadAllLines(Command.LogFile).Length);
            }
            finally
            {
                File.Delete(Command.LogFile);
            }
        }
    }
}
