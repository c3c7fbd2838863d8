namespace eFiscalTray.Properties
{
    /// <summary>The tray's resources, embedded in the assembly from this folder.</summary>
    internal static class Resources
    {
        /// <summary>The tray icon: a plain 16x16 placeholder (eFiscalTrayIcon.ico).</summary>
        internal static System.Drawing.Icon eFiscalTrayIcon
        {
            get { return new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("eFiscalTray.Properties.eFiscalTrayIcon.ico")); }
        }
    }
}
