/*
 * Stand-in for the Cleanup library: the audit of the products installed before, found from their
 * entries under the machine's Uninstall key, and the audit of a folder as XML. It finds each
 * product by the key of its entry instead of the library's own detection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Cleanup
{
    public class ProductVersion
    {
        private readonly string Text;
        internal Version Parsed { get; private set; }

        public ProductVersion(string text)
        {
            Text = text;
            Version parsed;
            Parsed = Version.TryParse(text, out parsed) ? parsed : null;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class Product
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public ProductVersion Version { get; set; }
        public string InstallLocation { get; set; }
    }

    public class Audit
    {
        public List<Product> DetectedProducts = new List<Product>();
    }

    public static class CleanupControl
    {
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

        // Each product name with the entries that show it.
        private static readonly string[][] Entries =
        {
            new[] { "SM17.1-19.0", "{95129D61-FF52-4FA8-A403-3E31FC5D9696}" },
            new[] { "SM17.0", "{BF979795-8FC8-4FB5-AC26-CC753CA140BE}" },
            new[] { "SM16.5", "{DD0DFA41-5139-45D0-986C-3C1A5C648CAA}" },
            new[] { "SM15.5", "{1E5E7177-5156-4541-B8D5-B0C7E9064329}" },
            new[] { "SM12", "{55FD1D5A-7AEF-4DA3-8FAF-A71B2A52FFC7}_is1" },
            new[] { "P360", "{AE251E8F-2A54-49D8-84CC-914D86A0A207}" },
            new[] { "PG", "PrivacyGuardian" },
            new[] { "MK", "{8F0CD7D1-42F3-4195-95CD-833578D45057}_is1" },
            new[] { "SCU", "{78B3977C-FE07-4D6C-8ECB-614482F24494}" },
            new[] { "ActiveCore", "{5E8CEF9E-8C14-4DEC-86E8-435E2A9194F2}", "{0E7CDD4F-06C5-4609-9D0A-E056AEA54096}" },
        };

        public static Audit AuditSystem()
        {
            Audit audit = new Audit();
            foreach (string[] entry in Entries)
            {
                Product product = entry.Skip(1).Select(Find).FirstOrDefault(found => found != null);
                if (product == null)
                    continue;
                // The entry of 17.1 to 19.0 is kept by the newer versions, this program among them.
                Version version = product.Version.Parsed;
                if (entry[0] == "SM17.1-19.0" && (version == null || version < new Version(17, 1) || version >= new Version(19, 1)))
                    continue;
                product.Name = entry[0];
                audit.DetectedProducts.Add(product);
            }
            return audit;
        }

        private static Product Find(string key)
        {
            foreach (RegistryView view in new[] { RegistryView.Registry32, RegistryView.Default })
                using (RegistryKey found = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(UninstallKey + key))
                    if (found != null)
                        return new Product
                        {
                            DisplayName = Convert.ToString(found.GetValue("DisplayName", key)),
                            Version = new ProductVersion(Convert.ToString(found.GetValue("DisplayVersion", ""))),
                            InstallLocation = Convert.ToString(found.GetValue("InstallLocation", ""))
                        };
            return null;
        }

        /// <summary>The folder's files, each with its path relative to the folder and its size.</summary>
        public static string AuditFilePathToXML(string folder)
        {
            DirectoryInfo root = new DirectoryInfo(folder);
            XElement xml = new XElement("Folder", new XAttribute("Path", root.FullName));
            foreach (FileInfo file in root.EnumerateFiles("*", SearchOption.AllDirectories))
                xml.Add(new XElement("File",
                    new XAttribute("Path", file.FullName.Substring(root.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1)),
                    new XAttribute("Size", file.Length)));
            return xml.ToString();
        }
    }
}
