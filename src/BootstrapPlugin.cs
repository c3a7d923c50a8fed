/*
 * Loads component libraries stored as byte arrays in the executable's resources and calls into
 * them. PluginResolveHandler is attached to the app domain's assembly-resolve event and supplies
 * any library the runtime cannot find, using a resource keyed on the assembly's simple name. The
 * instance methods either call component types directly, which triggers that handler, or load a
 * named library explicitly and create its control type by reflection. Locale setup writes the
 * shared Command.LanguageCode. Each reflective load overwrites the instance's PluginType and
 * MemberInfo, so they describe only the most recent one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Collections;
using System.Globalization;
using System.Threading;
using talnenia.Common;
using talnenia.Controller;
using Microsoft.Win32;

namespace Bootstrap
{
    internal class BootstrapPlugin 
    {
        public string PluginName
        {
            get;
            set;
        }

        public Type PluginType;
        public MemberInfo[] MemberInfo;
        /// <summary>
        /// Set to true by InitializePluginBasicTypeModule whenever it finds or loads a library;
        /// nothing in this class sets it back to false.
        /// </summary>
        public Boolean Loaded = false;
        /// <summary>
        /// Holds the keys of the embedded resource set. It is filled on the first resolve request
        /// and shared by all instances, so the resource table is enumerated only once per process.
        /// </summary>
        private static List<string> ResourceNameCache;

        public void Unload()
        {}

        public BootstrapPlugin(string pluginName)
        {
            // The stored name always carries the "Plugin_" prefix; constructing an instance loads
            // nothing.
            this.PluginName = "Plugin_" + pluginName;
        }

        public static Assembly PluginResolveHandler(Object source, ResolveEventArgs args)
        {
            // Satellite resource requests, whose names contain ".resources", are declined at once,
            // so the runtime falls back to neutral resources instead of searching the embedded
            // table.
            if (args.Name.Contains(".resources"))
                return null;

            try
            {
                if (ResourceNameCache == null)
                {
                    List<string> names = new List<string>();
                    // Enumerates the resource set for the current UI culture, creating it and
                    // falling back to parent cultures as needed, and records every key. The cache
                    // is shared only once it is whole, since another thread may resolve meanwhile.
                    foreach (DictionaryEntry rs in Bootstrap.Properties.Resources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
                    {
                        names.Add(rs.Key.ToString());
                    }
                    ResourceNameCache = names;
                }

                String key = new AssemblyName(args.Name).Name.Replace(".", "_");

                // Two variants of the installer library share one embedded copy stored under
                // "Installer", and their two UI libraries share one stored under "InstallerUI".
                if (key == "InstallerSMUD" || key == "InstallerSCU") key = "Installer"; 
                else if (key == "InstallerSMUDUI" || key == "InstallerSCUUI") key = "InstallerUI";

                // When no key matches, the bare exception below is swallowed by the empty catch.
                // Every failure path (missing key, bad cast or load error) therefore ends by
                // returning null, which tells the runtime that this handler could not supply the
                // assembly.
                if (ResourceNameCache.Contains(key))
                {
                    return Assembly.Load((byte[])Bootstrap.Properties.Resources.ResourceManager.GetObject(key));
                }
                else
                    throw new Exception();
            }
            catch
            {}
            return null;
        }

        /// <summary>
        /// Finds the library whose manifest module is named basename plus ".dll", first among
        /// assemblies already in the domain and otherwise by loading it from resources, and then
        /// resolves the control type in it. The type name is the basename with dashes turned into
        /// underscores, a dot, and controltype, which defaults to basename plus "Control". For
        /// example, "Locale_en-us" with "LocaleControl" searches module "Locale_en-us.dll" for type
        /// "Locale_en_us.LocaleControl". A missing module makes the GetType call throw; a missing
        /// type leaves PluginType null.
        /// </summary>
        private Module InitializePluginBasicTypeModule(string basename, string controltype = null)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Assembly plugin = null;
            if (controltype == null)
                controltype = basename + "Control";

            foreach (var assembly in assemblies)
            {
                // The loop has no break, so if several loaded assemblies match, the last one in
                // the domain's list is used.
                if (assembly.ManifestModule.ScopeName == basename + ".dll")
                {
                    plugin = assembly;
                    Loaded = true;
                }
            }
            if (plugin == null)
            {
                plugin = this.load_PluginFromPluginFiles(basename);
                Loaded = true;
            }

            // The module lookup keeps the dashed name; only the type name and the resource key
            // used in load_PluginFromPluginFiles take underscores.
            Module PluginModule = plugin.GetModule(basename + ".dll");

            basename = basename.Replace('-', '_');

            PluginType = PluginModule.GetType(
                basename + "." + controltype);
            return PluginModule;
        }

        /// <summary>
        /// Loads the library, records every member the control type itself declares at any
        /// visibility, and creates an instance with its parameterless constructor. Failures while
        /// loading or looking up the type reach the caller as exceptions (a null PluginType fails
        /// at GetMembers), and invoke_Locale_Initialize relies on this for its fallback.
        /// Constructor failures are instead shown in a message box and return null.
        /// </summary>
        private object GetPluginInvocationInstance(string basename, string controltype = null)
        {
            InitializePluginBasicTypeModule(basename, controltype);

            MemberInfo = this.PluginType.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return Activator.CreateInstance(this.PluginType);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(string.Format("{0}: {1}", e.Message, e.StackTrace), Command.ProductName);
            }
            return null;
        }



        /// <summary>
        /// Passes straight through to the cleanup library; referencing that type is what makes the
        /// runtime ask PluginResolveHandler for it.
        /// </summary>
        public string invoke_Cleanup_auditFilepathToXML(string PathToFiles)
        {
            return Cleanup.CleanupControl.AuditFilePathToXML(PathToFiles);
        }

        public void invoke_InstallTools_Initialize()
        {
            // The instance is discarded; the call only forces the installer library to load and
            // runs its constructor.
            new InstallerCommon.InstallTools();
        }

        /// <summary>
        /// Builds the locale in three steps. The language code comes from the argument, or else
        /// from the InstallLanguage value in this program's own entry under the machine's Uninstall
        /// key, where Control.Install writes it, or else from the current thread culture; it is
        /// lowercased into Command.LanguageCode. The matching
        /// "Locale_&lt;code&gt;" library is then loaded, with "en-us" as the fallback. RegistryCode
        /// is read from the Locale value of two vendor keys under Software, where the second key's
        /// value, when present, overrides the first; if neither supplies a value, RegistryCode is
        /// derived from the language code.
        /// </summary>
        public InstallerCommon.Locale invoke_Locale_Initialize(string _language = null)
        {
            InstallerCommon.Locale returnObject = new InstallerCommon.Locale();
            if (string.IsNullOrEmpty(_language))
                try
                {
                    {
                        String InstalledKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{95129D61-FF52-4FA8-A403-3E31FC5D9696}";
                        RegistryKey Reginstalled = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(InstalledKey, true);
                        Command.LanguageCode = Reginstalled?.GetValue("InstallLanguage")?.ToString();
                        Reginstalled?.Close();
                        Reginstalled = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey("Software\\Phoenix360", true);
                        if (Reginstalled != null)
                            returnObject.RegistryCode = Reginstalled.GetValue("Locale") == null ? null : Reginstalled.GetValue("Locale").ToString();
                        Reginstalled?.Close();
                        Reginstalled = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey("Software\\talnenia technologies", true);
                        if (Reginstalled?.GetValue("Locale") != null)
                            returnObject.RegistryCode = Reginstalled.GetValue("Locale") == null ? null : Reginstalled.GetValue("Locale").ToString();
                        Reginstalled?.Close();
                    }
                }
                catch
                { }
            else
                Command.LanguageCode = _language;

            if (Command.LanguageCode == null)
                Command.LanguageCode = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
            Command.LanguageCode = Command.LanguageCode.ToLower();
            // A bare "zh" read from the registry is widened to "zh-TW".
            if (returnObject.RegistryCode == "zh")
                returnObject.RegistryCode = "zh-TW";
            try
            {
                // Any exception while loading or resolving the culture's library switches to
                // "en-us"; if that also fails, the exception propagates to the caller.
                returnObject.LocaleControl = GetPluginInvocationInstance("Locale_" + Command.LanguageCode, "LocaleControl");
            }
            catch
            {
                Command.LanguageCode = "en-us";
                returnObject.LocaleControl = GetPluginInvocationInstance("Locale_" + Command.LanguageCode, "LocaleControl");
            }
            returnObject.PluginType = PluginType;
            returnObject.Name = Command.LanguageCode;
            // This applies only when no registry value was found. "pt-br" and "zh-tw" keep their
            // region in upper case, and every other code is cut to its first two letters, so
            // "fr-ca" gives "fr". The Substring call needs a code at least two characters long.
            if (returnObject.RegistryCode == null)
                switch (Command.LanguageCode)
                {
                    case "pt-br":
                        returnObject.RegistryCode = "pt-BR";
                        break; 
                    case "zh-tw":
                        returnObject.RegistryCode = "zh-TW";
                        break;
                    default:
                        returnObject.RegistryCode = Command.LanguageCode.Substring(0, 2);
                        break;
                };
            return returnObject;
        }
        
        /// <summary>
        /// Dashes become underscores for the resource key, so "Locale_en-us" is looked up as
        /// "Locale_en_us". A missing key yields null, and Assembly.Load then throws.
        /// </summary>
        private Assembly load_PluginFromPluginFiles(string basename)
        {
            basename = basename.Replace('-', '_');
            return Assembly.Load((byte[])Bootstrap.Properties.Resources.ResourceManager.GetObject(basename));
        }

        public InstallerCommon.Brand invoke_Branding_Initialize()
        {
            InstallerCommon.Brand returnObject = new InstallerCommon.Brand();
            // Debug mode forces the short name "DEFAULT"; all other fields are copied from the
            // branding library's static values in either mode.
            if (Command.DebugMode)
                returnObject.ShortName = "DEFAULT";
            else
                returnObject.ShortName = Branding.BrandingControl.ShortName;
            returnObject.EcommID = Branding.BrandingControl.ECommID;
            returnObject.ProductID = Branding.BrandingControl.ProductID;
            returnObject.Department = Branding.BrandingControl.Department;
            returnObject.Partner = Branding.BrandingControl.Partner;
            returnObject.Channel = Branding.BrandingControl.Channel;
            returnObject.Campaign = Branding.BrandingControl.Campaign;
            returnObject.Language = Branding.BrandingControl.Language;
            return returnObject;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, and any exception from the task library is
        /// discarded.
        /// </summary>
        public void invoke_Win32TaskScheduler_CreateSMUDTasks(string Path)
        {
            try
            {
                Win32TaskScheduler.Win32TaskSchedulerControl.CreateSMUDTasks(Path);
            }
            catch (Exception e)
            { }
        }

        public void invoke_Win32TaskScheduler_DeleteSCUTasks()
        {
            try
            {
                // The deletion runs on a new STA thread that is not awaited, so the method returns
                // before the tasks are removed. An exception inside that thread reaches the app
                // domain's unhandled-exception handler rather than this catch.
                Thread ThreadWorker = new Thread(new ThreadStart(delegate() { Win32TaskScheduler.Win32TaskSchedulerControl.DeleteSCUTasks(); }));
                ThreadWorker.SetApartmentState(ApartmentState.STA);
                ThreadWorker.Start();
            }
            catch (Exception e)
            { }
        }

        public void invoke_Win32TaskScheduler_DeletePhoenix360Tasks()
        {
            try
            {
                // Uses the same fire-and-forget STA thread as DeleteSCUTasks, with the same
                // exception behaviour.
                Thread ThreadWorker = new Thread(new ThreadStart(delegate() { Win32TaskScheduler.Win32TaskSchedulerControl.DeletePhoenix360Tasks(); }));
                ThreadWorker.SetApartmentState(ApartmentState.STA);
                ThreadWorker.Start();
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// Plain property bag describing one installed product entry.
        /// </summary>
        public class Audit
        {
            public String ProductName { get; set; }
            public String ProductVersion { get; set; }
            public Cleanup.ProductVersion RawVersion { get; set; }
            public String RegistryXML { get; set; }
            public String UninstallString { get; set; }
            public String InstallLocation { get; set; }
            public String InstallLanguage { get; set; }
        }

        /// <summary>
        /// The audit runs first, and its DetectedProducts list is returned unchanged. When
        /// shutDownProducts is true, a fixed set of related product processes and the process named
        /// by CommonConstants.ApplicationName are then killed by name.
        /// </summary>
        public List<Cleanup.Product> invoke_Cleanup_auditSystem(bool shutDownProducts = false)
        {
            Cleanup.Audit _audit = Cleanup.CleanupControl.AuditSystem();
            if (shutDownProducts)
            {
                InstallerCommon.ProcessManager.KillZAM();
                InstallerCommon.ProcessManager.localProcessKillByName("PrivacyGuardianApplication");
                InstallerCommon.ProcessManager.localProcessKillByName("PrivacyGuardianFilter");
                InstallerCommon.ProcessManager.localProcessKillByName("Phoenix360");
                InstallerCommon.ProcessManager.localProcessKillByName("SystemMechanic");
                InstallerCommon.ProcessManager.localProcessKillByName(CommonConstants.ApplicationName);
            }
            return _audit.DetectedProducts;
        }

        /// <summary>
        /// Reads the whole file into a buffer sized from the stream length; the int cast limits it
        /// to files under 2 GB.
        /// </summary>
        private static byte[] loadFile(string filename)
        {
            using (FileStream fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] buffer = new byte[(int)fs.Length];

                fs.Read(buffer, 0, buffer.Length);

                fs.Close();

                return buffer;
            }
        }
    }
}
