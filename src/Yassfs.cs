namespace bralafen
{
    /// <summary>
    /// Values of the running client that the API calls and yassfs.dll are given.
    /// </summary>
    internal static class Yassfs
    {
        /// <summary>
        /// The application's assembly version, sent as _version.
        /// </summary>
        public static string Version { get; } = typeof(Yassfs).Assembly.GetName().Version.ToString();

        /// <summary>
        /// "ja" or "en"; App sets it at start from the registry.
        /// </summary>
        public static string? Language { get; set; } = "ja";
    }
}
