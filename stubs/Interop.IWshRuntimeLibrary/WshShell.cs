/*
 * Stand-in for Interop.IWshRuntimeLibrary, the Windows Script Host's shell: a shortcut is saved as
 * a small text file that names its target, arguments and icon, instead of a Windows shell link.
 */
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public WshShortcut CreateShortcut(string path)
        {
            return new WshShortcut(path);
        }
    }

    public class WshShortcut
    {
        private readonly string Path;

        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string IconLocation { get; set; }

        public WshShortcut(string path)
        {
            Path = path;
        }

        public void Save()
        {
            File.WriteAllText(Path, String.Format("[Shortcut]\r\nDescription={0}\r\nTarget={1}\r\nArguments={2}\r\nIcon={3}\r\n", Description, TargetPath, Arguments, IconLocation));
        }
    }
}
