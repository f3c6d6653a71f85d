/*
 * Converts between UserSetting and the settings INI file through IniFileReader and IniFileWriter,
 * using IniFileKeys names. Load returns null when the file does not exist. Otherwise it reads
 * every field with its default and then enforces the rules that tie auto login to saved passwords
 * and exclude both under SAML. Save rewrites the whole file, encrypts passwords with
 * Encryption.Encrypt and always stamps the current format version.
 */
using System.IO;
using bralafen.Data;
using bralafen.Logs;
using bralafen.Public;

namespace bralafen.IO
{
    internal class UserSettingIO
    {
        /// <summary>
        /// Written as regVersion on every save, whatever version was loaded.
        /// </summary>
        private const int LATEST_REG_VERSION = 3;

        public static UserSetting? Load()
        {
            if (!File.Exists(Paths.IniFilePath))
            {
                return null;
            }
            var reader = new IniFileReader(Paths.IniFilePath);
            // When a key is missing or unreadable, the defaults are proxy port 8000, proxy type 0,
            // regVersion 0, false for booleans and empty text for strings. Certificate fields are
            // null when absent.
            var setting = new UserSetting()
            {
                CorpId = reader.ReadString(IniFileKeys.CorpId),
                UserId = reader.ReadString(IniFileKeys.UserId),
                Password = reader.ReadPassword(IniFileKeys.Password),
                MountPoint = reader.ReadString(IniFileKeys.MountPoint),
                UseProxy = reader.ReadBool(IniFileKeys.UseProxy),
                ProxyHost = reader.ReadString(IniFileKeys.ProxyHost),
                ProxyPort = reader.ReadInt(IniFileKeys.ProxyPort, 8000),
                ProxyTypeValue = reader.ReadInt(IniFileKeys.ProxyType, 0),
                ProxyUserName = reader.ReadString(IniFileKeys.ProxyUserName),
                ProxyPassword = reader.ReadPassword(IniFileKeys.ProxyPassword),
                ProxyExcludedHost = reader.ReadString(IniFileKeys.ProxyExcludedHost),
                OutputLog = reader.ReadBool(IniFileKeys.OutputLog),
                AutoClearCache = reader.ReadBool(IniFileKeys.AutoClearCache),
                SavePassword = reader.ReadBool(IniFileKeys.SavePassword),
                AutoLogin = reader.ReadBool(IniFileKeys.AutoLogin),
                SamlEnabled = reader.ReadBool(IniFileKeys.SamlEnabled),
                SamlCorpId = reader.ReadString(IniFileKeys.SamlCorpId),
                UseSubSite = reader.ReadBool(IniFileKeys.UseSubSite),
                SiteDomain = reader.ReadString(IniFileKeys.SiteDomain),
                UseCert = reader.ReadBool(IniFileKeys.UseCert),
                CertIssuer = reader.ReadCertIssuer(),
                CertSerialNumber = reader.ReadCertSerialNumber(),
                RegVersion = reader.ReadInt(IniFileKeys.RegVersion, 0)
            };
            // SAML sign-in turns off both the saved password and auto login; without SAML, auto
            // login needs a saved password. For example, SamlEnabled=false, SavePassword=false and
            // AutoLogin=true loads with AutoLogin=false.
            if (setting.SamlEnabled)
            {
                setting.SavePassword = false;
                setting.AutoLogin = false;
            }
            else
            {
                if (!setting.SavePassword)
                {
                    setting.AutoLogin = false;
                }
            }
            D.WriteLine(string.Format("UserSettingIO#Load: result={0}", setting));
            return setting;
        }

        public static void Save(UserSetting value)
        {
            D.WriteLine(string.Format("UserSettingIO#Save(value={0})", value));
            // Disposing the writer at the end of the using block is what flushes and closes the
            // file.
            using (var writer = new IniFileWriter(Paths.IniFilePath))
            {
                // The reader ignores this header line, since it never matches a "key=" prefix.
                writer.WriteSection("General");
                writer.WriteString(IniFileKeys.CorpId, value.CorpId);
                writer.WriteString(IniFileKeys.UserId, value.UserId);
                // An unsaved password is still written as an empty "password=" line, which loads
                // back as an empty string passed to Decrypt.
                if (value.SavePassword)
                {
                    writer.WriteString(IniFileKeys.Password, Encryption.Encrypt(value.Password));
                }
                else
                {
                    writer.WriteString(IniFileKeys.Password, null);
                }
                writer.WriteString(IniFileKeys.MountPoint, value.MountPoint);
                writer.WriteBool(IniFileKeys.UseProxy, value.UseProxy);
                writer.WriteString(IniFileKeys.ProxyHost, value.ProxyHost);
                writer.WriteInt(IniFileKeys.ProxyPort, value.ProxyPort);
                writer.WriteInt(IniFileKeys.ProxyType, value.ProxyTypeValue);
                writer.WriteString(IniFileKeys.ProxyUserName, value.ProxyUserName);
                // The proxy password is always encrypted and stored, whatever SavePassword is set
                // to.
                writer.WriteString(IniFileKeys.ProxyPassword, Encryption.Encrypt(value.ProxyPassword));
                writer.WriteString(IniFileKeys.ProxyExcludedHost, value.ProxyExcludedHost);
                writer.WriteBool(IniFileKeys.OutputLog, value.OutputLog);
                writer.WriteBool(IniFileKeys.AutoClearCache, value.AutoClearCache);
                writer.WriteBool(IniFileKeys.SavePassword, value.SavePassword);
                writer.WriteBool(IniFileKeys.AutoLogin, value.AutoLogin);
                writer.WriteBool(IniFileKeys.SamlEnabled, value.SamlEnabled);
                writer.WriteString(IniFileKeys.SamlCorpId, value.SamlCorpId);
                writer.WriteBool(IniFileKeys.UseSubSite, value.UseSubSite);
                writer.WriteString(IniFileKeys.SiteDomain, value.SiteDomain);
                writer.WriteBool(IniFileKeys.UseCert, value.UseCert);
                // An empty issuer or serial number writes no line for that key.
                writer.WriteCertIssuer(value.CertIssuer);
                writer.WriteCertSerialNumber(value.CertSerialNumber);
                writer.WriteInt(IniFileKeys.RegVersion, LATEST_REG_VERSION);
            }
        }
    }
}
