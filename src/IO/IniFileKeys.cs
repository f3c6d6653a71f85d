/*
 * Names the keys of the settings INI file, shared by IniFileReader and IniFileWriter through
 * UserSettingIO. Each value is the exact text written before "=" on a line and matched as a "key="
 * prefix when reading. Changing a value therefore leaves settings saved under the old text unread,
 * and they fall back to their defaults.
 */
namespace bralafen.IO
{
    internal class IniFileKeys
    {
        public const string CorpId = "corpId";
        public const string UserId = "userId";
        public const string MountPoint = "mountPoint";
        public const string UseProxy = "useProxy";
        public const string ProxyHost = "proxyHost";
        public const string ProxyPort = "proxyPort";
        public const string ProxyType = "proxyType";
        public const string ProxyUserName = "proxyUsername";
        public const string ProxyPassword = "proxyPassword";
        public const string ProxyExcludedHost = "proxyExcluded";
        public const string OutputLog = "outputLog";
        public const string AutoClearCache = "autoClearCache";
        public const string SavePassword = "savePassword";
        public const string AutoLogin = "autoLogin";
        public const string SamlEnabled = "samlEnabled";
        public const string SamlCorpId = "samlCorpId";
        public const string UseSubSite = "useSubSite";
        public const string SiteDomain = "siteDomain";
        public const string Password = "password";
        public const string UseCert = "useCert";
        public const string CertIssuer = "certIssuer";
        public const string CertSerialNumber = "certSerialNumber";
        public const string RegVersion = "regVersion";
    }
}
