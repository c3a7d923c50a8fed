namespace Bootstrap.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx: the ResourceManager through which BootstrapPlugin
    /// loads the component libraries, the .NET prerequisite and the icon.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("Bootstrap.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static byte[] Dotnet462_Web
        {
            get { return (byte[])ResourceManager.GetObject("Dotnet462_Web", resourceCulture); }
        }

        internal static global::System.Drawing.Icon sm
        {
            get { return new global::System.Drawing.Icon(new global::System.IO.MemoryStream((byte[])ResourceManager.GetObject("sm", resourceCulture))); }
        }
    }
}
