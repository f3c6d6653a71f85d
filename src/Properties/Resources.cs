using System.IO;

namespace bralafen.Properties
{
    /// <summary>
    /// Texts embedded in the assembly.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Properties/SamlManager.js, the script that SamlLoginView adds to every page it loads.
        /// </summary>
        public static string SamlManagerJs { get; } = ReadText("bralafen.Properties.SamlManager.js");

        private static string ReadText(string name)
        {
            using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
