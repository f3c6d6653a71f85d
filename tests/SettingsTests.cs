/*
 * xUnit tests for the settings the client persists: the user_settings.ini file, the values under
 * the HKCU software key, and the Encryption helper used for passwords. The ini tests call Save and
 * then Load against the path from Paths. They check what survives the round trip and what the raw
 * file must never contain. The registry test creates its key itself and deletes it in a finally
 * block.
 */
using System.IO;
using System.Linq;
using bralafen.Data;
using bralafen.IO;
using bralafen.Public;
using Microsoft.Win32;
using Xunit;

namespace bralafen.Tests
{
    /// <summary>
    /// user_settings.ini, the HKCU values and the password encryption. The test command points HOME
    /// and the XDG folders at a temporary profile.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the settings folders are created before
        /// each test writes to them.
        /// </summary>
        public SettingsTests()
        {
            Paths.CreateDirectories();
        }

        [Fact]
        public void SavedPasswordsComeBackAndAreNotStoredInPlainText()
        {
            // Every kind of field is set here, including both passwords, so that one round trip
            // covers them all.
            UserSettingIO.Save(new UserSetting
            {
                CorpId = "acme", UserId = "alice", Password = "s3cret-pass", SavePassword = true, AutoLogin = true,
                UseProxy = true, ProxyHost = "proxy.local", ProxyPort = 3128, ProxyTypeValue = 5,
                ProxyUserName = "bob", ProxyPassword = "proxy-pass", MountPoint = "Z:",
            });

            var loaded = UserSettingIO.Load();
            Assert.Equal("s3cret-pass", loaded.Password);
            Assert.Equal("proxy-pass", loaded.ProxyPassword);
            Assert.True(loaded.AutoLogin);
            // Comparing tuples checks five fields with a single assertion.
            Assert.Equal(("acme", "alice", 3128, 5, "Z:"), (loaded.CorpId, loaded.UserId, loaded.ProxyPort, loaded.ProxyTypeValue, loaded.MountPoint));
            // Reading the file directly, without Load, shows that neither password is written as
            // plain text.
            var text = File.ReadAllText(Paths.IniFilePath);
            Assert.DoesNotContain("s3cret-pass", text);
            Assert.DoesNotContain("proxy-pass", text);
        }

        [Fact]
        public void WithoutSavedPasswordThePasswordLineIsEmptyAndAutoLoginIsOff()
        {
            // AutoLogin is saved as true but is expected back as false, because no password is
            // kept.
            UserSettingIO.Save(new UserSetting { Password = "s3cret-pass", SavePassword = false, AutoLogin = true });

            // The password key is still written, with an empty value, and Load turns that into
            // null rather than an empty string.
            Assert.Contains("password=", File.ReadAllLines(Paths.IniFilePath));
            var loaded = UserSettingIO.Load();
            Assert.Null(loaded.Password);
            Assert.False(loaded.AutoLogin);
        }

        [Fact]
        public void SamlTurnsOffSavedPasswordAndAutoLogin()
        {
            // With SamlEnabled set, both SavePassword and AutoLogin are loaded as false, even
            // though both were saved as true.
            UserSettingIO.Save(new UserSetting { Password = "s3cret-pass", SavePassword = true, AutoLogin = true, SamlEnabled = true });

            var loaded = UserSettingIO.Load();
            Assert.False(loaded.SavePassword);
            Assert.False(loaded.AutoLogin);
        }

        [Fact]
        public void CertificateSerialRoundTrips()
        {
            // 0A is a control byte, which the file keeps as an escape.
            UserSettingIO.Save(new UserSetting { CertSerialNumber = "7F0A41C3" });

            // The serial must come back exactly as it was saved, with the escape undone.
            Assert.Equal("7F0A41C3", UserSettingIO.Load().CertSerialNumber);
        }

        [Fact]
        public void RegistryValuesAreSavedLoadedAndRemoved()
        {
            // The installer creates the key; RegistrySettingIO never does.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Peltador\PrimeDrive").Close();
            // The finally block removes the whole parent key even when an assertion fails, so the
            // next run starts with no key.
            try
            {
                RegistrySettingIO.Save(new RegistrySetting
                {
                    BaseUrl = "https://storage.example/", Language = "en", CorpId = "acme", UserId = "alice",
                    MountPoint = "Z:", ArrayId = "3", JsessionId = "JS1",
                });
                var loaded = RegistrySettingIO.Load();
                Assert.Equal(("en", "acme", "alice", "Z:", "3", "JS1"),
                    (loaded.Language, loaded.CorpId, loaded.UserId, loaded.MountPoint, loaded.ArrayId, loaded.JsessionId));

                // After RemoveAll, Load falls back to the default URL from CaldarelSites for
                // BaseUrl and leaves JsessionId null.
                RegistrySettingIO.RemoveAll();
                var removed = RegistrySettingIO.Load();
                Assert.Equal(CaldarelSites.GetDefaultUrl(), removed.BaseUrl);
                Assert.Null(removed.JsessionId);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Peltador");
            }
        }

        [Fact]
        public void EncryptionRoundTripsWhatThePercentEncodingEscapes()
        {
            // The value mixes characters that percent-encoding escapes with a space and non-ASCII
            // text.
            var value = "p@ss word%/+&=日本";
            var encrypted = Encryption.Encrypt(value);

            // The encrypted form must be pure ASCII so that it can be stored as a line in the ini
            // file.
            Assert.True(encrypted.All(c => c < 128));
            Assert.NotEqual(value, encrypted);
            Assert.Equal(value, Encryption.Decrypt(encrypted));
            // The 16-byte IV and 40 bytes of output pass the 49-byte minimum buffer.
            var longValue = new string('x', 40);
            Assert.Equal(longValue, Encryption.Decrypt(Encryption.Encrypt(longValue)));
        }
    }
}
