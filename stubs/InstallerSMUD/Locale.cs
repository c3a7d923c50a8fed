/*
 * Stand-in for Locale of the InstallerSMUD library: the strings of one language, read by
 * reflection from the LocaleControl of a locale library such as Locale_en-us.
 */
using System;
using System.Reflection;

namespace InstallerCommon
{
    public class Locale
    {
        public string Name { get; set; }
        public string RegistryCode { get; set; }
        public object LocaleControl { get; set; }
        public Type PluginType { get; set; }

        /// <summary>The public string property named key, formatted with args; a missing one gives the key.</summary>
        public string GetString(string key, params object[] args)
        {
            PropertyInfo property = LocaleControl == null ? null : LocaleControl.GetType().GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || property.PropertyType != typeof(string))
                return key;
            return String.Format((string)property.GetValue(LocaleControl), args);
        }
    }
}
