/*
 * Tests BootstrapPlugin's assembly resolve handler and Command's brand setup. The constructor
 * attaches the handler through Plugins.Attach before any test touches a component library, and
 * starts a fresh log. Resolve calls the handler directly with a null sender and returns the simple
 * name of the assembly it hands back, or null when it gives none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Bootstrap.Tests
{
    public class BootstrapPluginTests
    {
        public BootstrapPluginTests()
        {
            Plugins.Attach();
        }

        private static string Resolve(string name)
        {
            return BootstrapPlugin.PluginResolveHandler(null, new ResolveEventArgs(name))?.GetName().Name;
        }

        [Fact]
        public void ResolveHandlerServesLibrariesFromResources()
        {
            // A request for InstallerSCU is answered with the assembly named InstallerSMUD, so the
            // handler maps that name to another library. A request ending in .resources, which the
            // runtime makes when it looks for satellite resources, must give null, just as a name
            // with no matching library does.
            Assert.Equal("InstallerSMUD", Resolve("InstallerSCU, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            Assert.Equal("Cleanup", Resolve("Cleanup"));
            Assert.Null(Resolve("Cleanup.resources, Version=1.0.0.0, Culture=en-US, PublicKeyToken=null"));
            Assert.Null(Resolve("NoSuchLibrary"));
        }

        [Fact]
        public void OnePluginLoadsASecondLibraryNotYetInTheDomain()
        {
            // As the locale's fallback to en-us does after a library whose type did not serve.
            BootstrapPlugin plugin = new BootstrapPlugin("Locale");
            // InitializePluginBasicTypeModule is private, so it is reached by reflection. The
            // first call passes Branding with no type name. The second passes Locale_en-us with
            // LocaleControl, and that library is not yet loaded into the domain. PluginType must
            // then come from the second library, whose namespace has an underscore where the
            // library name has a hyphen.
            MethodInfo initialize = typeof(BootstrapPlugin).GetMethod("InitializePluginBasicTypeModule", BindingFlags.NonPublic | BindingFlags.Instance);
            initialize.Invoke(plugin, new object[] { "Branding", null });
            initialize.Invoke(plugin, new object[] { "Locale_en-us", "LocaleControl" });
            Assert.Equal("Locale_en_us.LocaleControl", plugin.PluginType.FullName);
        }

        [Fact]
        public void ResourcesAreReadableByMscorlibAlone()
        {
            var keys = new List<string>();
            // The embedded resource table is read with ResourceReader from mscorlib and no
            // Bootstrap code. This works only if the entries are stored in a form that mscorlib
            // can read on its own. The three keys checked must all be present.
            using (var stream = typeof(Command).Assembly.GetManifestResourceStream("Bootstrap.Properties.Resources.resources"))
            using (var reader = new ResourceReader(stream))
                foreach (DictionaryEntry entry in reader)
                    keys.Add((string)entry.Key);
            Assert.Contains("Installer", keys);
            Assert.Contains("talnenia_Common", keys);
            Assert.Contains("sm", keys);
        }

        [Fact]
        public void BrandTakesDebugModeSerialKeyAndSourceCodeFromCommandLine()
        {
            // -d selects the DEFAULT brand, and -k and -s carry the serial key and source code.
            // The second Command, built with no arguments, must give another brand and a null
            // serial key. This shows that the earlier arguments do not carry over into
            // InitializeBrand.
            new Command(new[] { "-d", "-k", "KEY-1", "-s", "SRC" });
            Command.InitializeBrand();
            Assert.Equal("DEFAULT", Command.Brand.ShortName);
            Assert.Equal("KEY-1", Command.Brand.SerialKey);
            Assert.Equal("SRC", Command.Brand.SourceCode);

            new Command(new string[0]);
            Command.InitializeBrand();
            Assert.NotEqual("DEFAULT", Command.Brand.ShortName);
            Assert.Null(Command.Brand.SerialKey);
        }
    }
}
