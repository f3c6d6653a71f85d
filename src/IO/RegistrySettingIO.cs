/*
 * Loads, saves and clears RegistrySetting values under one fixed subkey of HKEY_CURRENT_USER,
 * storing each value under a name from the nested Keys class. Every method opens the subkey, works
 * on it and closes it in a finally block. None of them creates the subkey: when it is absent, Load
 * returns defaults and Save and RemoveAll do nothing. The class has only static members and a
 * private constructor.
 */
using System;
using Microsoft.Win32;
using bralafen.Data;
using bralafen.Logs;

namespace bralafen.IO
{
    internal class RegistrySettingIO
    {
        private class Keys
        {
            public const string ArrayId = "arrayid";
            public const string BaseUrl = "baseURL";
            public const string CorpId = "corpId";
            public const string JsessionId = "jsessionid";
            public const string Language = "language";
            public const string MountPoint = "mountPoint";
            public const string UserId = "userId";
        }
        private RegistrySettingIO()
        {
        }

        private static RegistryKey? OpenSubKey(bool writable)
        {
            return Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Peltador\PrimeDrive", writable);
        }

        public static RegistrySetting Load()
        {
            RegistryKey? key = null;
            RegistrySetting setting;
            try
            {
                key = RegistrySettingIO.OpenSubKey(true);
                // No subkey means a RegistrySetting with its own defaults, including the "ja"
                // language.
                if (key == null)
                {
                    setting = new RegistrySetting();
                }
                else
                {
                    // Only BaseUrl falls back to the default. Any other missing value, Language
                    // included, becomes null here and overrides the class's "ja" default.
                    setting = new RegistrySetting()
                    {
                        BaseUrl = (string?)key.GetValue(Keys.BaseUrl) ?? CaldarelSites.GetDefaultUrl(),
                        Language = (string?)key.GetValue(Keys.Language),
                        CorpId = (string?)key.GetValue(Keys.CorpId),
                        UserId = (string?)key.GetValue(Keys.UserId),
                        MountPoint = (string?)key.GetValue(Keys.MountPoint),
                        ArrayId = (string?)key.GetValue(Keys.ArrayId),
                        JsessionId = (string?)key.GetValue(Keys.JsessionId),
                    };
                }
            }
            finally
            {
                // Runs even if a read throws, so the handle is not left open.
                key?.Close();
            }
            D.WriteLine(string.Format("RegistrySettingIO#Load: result={0}", setting));
            return setting;
        }

        public static void Save(RegistrySetting setting)
        {
            D.WriteLine(string.Format("RegistrySettingIO#Save(setting={0})", setting));
            RegistryKey? key = null;
            try
            {
                key = OpenSubKey(true);
                if (key != null)
                {
                    // Each value is written under the same name that Load reads.
                    key.SetValue(Keys.BaseUrl, setting.BaseUrl);
                    key.SetValue(Keys.Language, setting.Language);
                    key.SetValue(Keys.CorpId, setting.CorpId);
                    key.SetValue(Keys.UserId, setting.UserId);
                    key.SetValue(Keys.MountPoint, setting.MountPoint);
                    key.SetValue(Keys.ArrayId, setting.ArrayId);
                    key.SetValue(Keys.JsessionId, setting.JsessionId);
                }
            }
            finally
            {
                key?.Close();
            }
        }

        private static void DeleteValue(RegistryKey key, string name)
        {
            // Checking first avoids RegistryKey.DeleteValue throwing when the value does not
            // exist, so RemoveAll works on a partly filled key.
            if (Array.Exists(key.GetValueNames(), n => n == name))
            {
                key.DeleteValue(name);
            }
        }

        public static void RemoveAll()
        {
            D.WriteLine("RegistrySettingIO#RemoveAll()");
            RegistryKey? key = null;
            try
            {
                key = OpenSubKey(true);
                if (key != null)
                {
                    // Deletes only the seven known values; the subkey itself and any other values
                    // under it remain.
                    DeleteValue(key, Keys.BaseUrl);
                    DeleteValue(key, Keys.Language);
                    DeleteValue(key, Keys.CorpId);
                    DeleteValue(key, Keys.UserId);
                    DeleteValue(key, Keys.MountPoint);
                    DeleteValue(key, Keys.ArrayId);
                    DeleteValue(key, Keys.JsessionId);
                }
            }
            finally
            {
                key?.Close();
            }
        }
    }
}
