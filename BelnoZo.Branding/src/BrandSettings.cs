namespace BelnoZo.Branding
{
    /// <summary>
    /// Brand constants: the product name used for service, event log and registry names, the
    /// desktop client's process name and the branding id sent to the controller API.
    /// </summary>
    public static class BrandSettings
    {
        public static string AppName => "SoldeLor";

        /// <summary>
        /// Shown to the user; may hold a no-break space (U+00A0) that callers replace for keys.
        /// </summary>
        public static string AppDisplayName => "SoldeLor";

        /// <summary>
        /// Process name of the desktop client (BelnoZo.exe), without extension.
        /// </summary>
        public static string AppExeName => "BelnoZo";

        public static string BrandingID => "soldelor";
    }
}
