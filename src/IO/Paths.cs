/*
 * Builds the application's folder and file paths once from the current user's roaming and local
 * application data folders. The settings INI file sits in the roaming folder, and the WebView2
 * data sits in a subfolder of the local one.
 */
using System;
using System.IO;

namespace bralafen.IO
{
    public class Paths
    {
        public static readonly string ApplicationDataPath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Softbank\PrimeDrive\");
        public static readonly string LocalApplicationDataPath = (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Softbank\PrimeDrive\");
        public static readonly string IniFilePath = ApplicationDataPath + "user_settings.ini";
        public static readonly string WebView2DataPath = LocalApplicationDataPath + @"webview2\";

        /// <summary>
        /// CreateDirectory also creates missing parents, so the local folder appears together with
        /// its webview2 subfolder.
        /// </summary>
        public static void CreateDirectories()
        {
            if (!Directory.Exists(ApplicationDataPath))
            {
                Directory.CreateDirectory(ApplicationDataPath);
            }
            if (!Directory.Exists(WebView2DataPath))
            {
                Directory.CreateDirectory(WebView2DataPath);
            }
        }
    }
}
