/*
 * Binding model for the settings screen, carrying the fields of SettingData plus a cache-usage
 * byte count and two SAML auth-code strings. Every settable property follows one pattern: store
 * the value and raise PropertyChanged with its own name only when it changed. Nothing here copies
 * to or from SettingData, validates values or links one property to another; SiteUrl is computed
 * on each read, and the SiteDomain setter announces only SiteDomain.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace bralafen.Data
{
    /// <summary>
    /// 設定画面のデータモデル
    /// </summary>
    public class SettingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// プロキシを使用するか
        /// </summary>
        private bool _useProxy;

        /// <summary>
        /// 使用するプロキシの種類(http or Socks5)
        /// </summary>
        private int _proxyTypeValue;

        /// <summary>
        /// プロキシのホスト
        /// </summary>
        private string _proxyHost;

        /// <summary>
        /// プロキシのポート
        /// </summary>
        private int _proxyPort;

        /// <summary>
        /// プロキシのユーザ名
        /// </summary>
        private string _proxyUserName;

        /// <summary>
        /// プロキシのパスワード
        /// </summary>
        private string _proxyPassword;

        /// <summary>
        /// プロキシを使わないアドレス
        /// </summary>
        private string _proxyExcludedHost;

        /// <summary>
        /// キャッシュ使用量
        /// </summary>
        private long _cacheUsage;

        /// <summary>
        /// 起動時にキャッシュをクリアするかどうか
        /// </summary>
        private bool _isAutoClearCache;

        /// <summary>
        /// パスワードを保存するかどうか
        /// </summary>
        private bool _isSavePassword;

        /// <summary>
        /// 自動ログインするかどうか
        /// </summary>
        private bool _isAutoLogin;

        /// <summary>
        /// ドライブ
        /// </summary>
        private string _drive;

        /// <summary>
        /// デバッグログをファイルに出力するかどうか
        /// </summary>
        private bool _isOutputLog;

        /// <summary>
        /// Starts false, whereas SettingData.UseMainSite starts true, so a fresh instance does not
        /// hold SettingData's defaults.
        /// </summary>
        private bool _useMainSite;
        private string _siteDomain;

        private bool _useSaml;

        private string _samlCorporateId;
        /// <summary>
        /// Both auth-code fields start as empty strings, unlike the other string fields, so their
        /// bindings see "" rather than null from the outset.
        /// </summary>
        private string _samlAuthCode = "";
        private string _samlInputAuthCode = "";

        /// <summary>
        /// プロパティ変更通知イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool UseProxy
        {
            get => _useProxy;
            set
            {
                if (_useProxy != value)
                {
                    _useProxy = value;
                    // Raising with nameof keeps the event name tied to the property if it is
                    // renamed; listeners that match on the name string depend on it.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseProxy)));
                }
            }
        }

        /// <summary>
        /// An int code for the proxy kind; this class maps it to no names and stores any int.
        /// </summary>
        public int ProxyTypeValue
        {
            get => _proxyTypeValue;
            set
            {
                if (_proxyTypeValue != value)
                {
                    _proxyTypeValue = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProxyTypeValue)));
                }
            }
        }

        /// <summary>
        /// Null and empty are distinct values here, so switching between them raises
        /// PropertyChanged.
        /// </summary>
        public string ProxyHost
        {
            get => _proxyHost;
            set
            {
                if (_proxyHost != value)
                {
                    _proxyHost = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProxyHost)));
                }
            }
        }

        /// <summary>
        /// No range check: any int is stored, and the field starts at 0 here, not at SettingData's
        /// 8000.
        /// </summary>
        public int ProxyPort
        {
            get => _proxyPort;
            set
            {
                if (_proxyPort != value)
                {
                    _proxyPort = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProxyPort)));
                }
            }
        }

        public string ProxyUserName
        {
            get => _proxyUserName;
            set
            {
                if (_proxyUserName != value)
                {
                    _proxyUserName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProxyUserName)));
                }
            }
        }

        public string ProxyPassword
        {
            get => _proxyPassword;
            set
            {
                if (_proxyPassword != value)
                {
                    _proxyPassword = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProxyPassword)));
                }
            }
        }

        public string ProxyExcludedHost
        {
            get => _proxyExcludedHost;
            set
            {
                if (_proxyExcludedHost != value)
                {
                    _proxyExcludedHost = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProxyExcludedHost)));
                }
            }
        }

        /// <summary>
        /// A long, the one type ByteFormatLongConverter formats; the same value held as an int
        /// would come back from that converter as UnsetValue.
        /// </summary>
        public long CacheUsage
        {
            get => _cacheUsage;
            set
            {
                // A recalculated usage with the same byte count raises nothing.
                if (_cacheUsage != value)
                {
                    _cacheUsage = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CacheUsage)));
                }
            }
        }

        /// <summary>
        /// Defaults to false, matching SettingData, as do the other bool flags except UseMainSite.
        /// </summary>
        public bool IsAutoClearCache
        {
            get => _isAutoClearCache;
            set
            {
                if (_isAutoClearCache != value)
                {
                    _isAutoClearCache = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAutoClearCache)));
                }
            }
        }

        public bool IsSavePassword
        {
            get => _isSavePassword;
            set
            {
                if (_isSavePassword != value)
                {
                    _isSavePassword = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSavePassword)));
                }
            }
        }

        /// <summary>
        /// Independent of IsSavePassword here; turning one on does not change the other.
        /// </summary>
        public bool IsAutoLogin
        {
            get => _isAutoLogin;
            set
            {
                if (_isAutoLogin != value)
                {
                    _isAutoLogin = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAutoLogin)));
                }
            }
        }

        /// <summary>
        /// Any string is accepted, including null or empty.
        /// </summary>
        public string Drive
        {
            get => _drive;
            set
            {
                if (_drive != value)
                {
                    _drive = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Drive)));
                }
            }
        }

        public bool IsOutputLog
        {
            get => _isOutputLog;
            set
            {
                if (_isOutputLog != value)
                {
                    _isOutputLog = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOutputLog)));
                }
            }
        }

        public bool UseMainSite
        {
            get => _useMainSite;
            set
            {
                if (_useMainSite != value)
                {
                    _useMainSite = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseMainSite)));
                }
            }
        }

        /// <summary>
        /// Not checked against CaldarelSites, so an unlisted domain is stored and announced as
        /// given.
        /// </summary>
        public string SiteDomain
        {
            get => _siteDomain;
            set
            {
                // String != compares contents, so assigning an equal but separate string raises no
                // event.
                if (_siteDomain != value)
                {
                    _siteDomain = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SiteDomain)));
                }
            }
        }

        public string SiteUrl => CaldarelSites.ToUrl(SiteDomain);

        public bool UseSaml
        {
            get => _useSaml;
            set
            {
                if (_useSaml != value)
                {
                    _useSaml = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UseSaml)));
                }
            }
        }

        /// <summary>
        /// Starts null and is held apart from MainViewModel.CorporateId.
        /// </summary>
        public string SamlCorporateId
        {
            get => _samlCorporateId;
            set
            {
                if (_samlCorporateId != value)
                {
                    _samlCorporateId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SamlCorporateId)));
                }
            }
        }

        /// <summary>
        /// Starts as an empty string and, like every setter here, ignores a repeat of the current
        /// value.
        /// </summary>
        public string SamlAuthCode
        {
            get => _samlAuthCode;
            set
            {
                if (_samlAuthCode != value)
                {
                    _samlAuthCode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SamlAuthCode)));
                }
            }
        }


        /// <summary>
        /// Held apart from SamlAuthCode; nothing in this class compares the two or clears either.
        /// </summary>
        public string SamlInputAuthCode
        {
            get => _samlInputAuthCode;
            set
            {
                if (_samlInputAuthCode != value)
                {
                    _samlInputAuthCode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SamlInputAuthCode)));
                }
            }
        }
    }
}
