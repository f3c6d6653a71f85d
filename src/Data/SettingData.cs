/*
 * Plain settings record with defaults: proxy off on port 8000; cache clearing, password saving,
 * auto login and file logging off; main site on; and the production domain selected. SiteUrl and
 * SiteMainUrl are computed from SiteDomain on each read. Clone copies every settable property into
 * a new instance, and ToString prints them all with the proxy password passed through Masked().
 */
namespace bralafen.Data
{
    /// <summary>
    /// 設定データ
    /// </summary>
    public class SettingData
    {
        /// <summary>
        /// プロキシを使用するか
        /// </summary>
        public bool UseProxy { get; set; } = false;

        /// <summary>
        /// 使用するプロキシの種類(http or Socks5)
        /// </summary>
        public int ProxyTypeValue { get; set; } = 0;

        /// <summary>
        /// プロキシのホスト
        /// </summary>
        public string ProxyHost { get; set; }

        /// <summary>
        /// プロキシのポート
        /// </summary>
        public int ProxyPort { get; set; } = 8000; // Default

        /// <summary>
        /// プロキシのユーザ名
        /// </summary>
        public string ProxyUserName { get; set; }

        /// <summary>
        /// プロキシのパスワード
        /// </summary>
        public string ProxyPassword { get; set; }

        /// <summary>
        /// プロキシを使わないアドレス
        /// </summary>
        public string ProxyExcludedHost { get; set; }

        /// <summary>
        /// 起動時にキャッシュをクリアするかどうか
        /// </summary>
        public bool IsAutoClearCache { get; set; } = false;

        /// <summary>
        /// パスワードを保存するかどうか
        /// </summary>
        public bool IsSavePassword { get; set; } = false;

        /// <summary>
        /// 自動ログインするかどうか
        /// </summary>
        public bool IsAutoLogin { get; set; } = false;

        /// <summary>
        /// ドライブ
        /// </summary>
        public string Drive { get; set; }

        /// <summary>
        /// デバッグログをファイルに出力するかどうか
        /// </summary>
        public bool IsOutputLog { get; set; } = false;

        public bool UseMainSite { get; set; } = true;
        public string SiteDomain { get; set; } = CaldarelSites.GetDefaultDomain(); // default main domain

        public string SiteUrl => CaldarelSites.ToUrl(SiteDomain);
        public string SiteMainUrl => CaldarelSites.ToUrl(CaldarelSites.ToMainDomain(SiteDomain));

        /// <summary>
        /// Has no initialiser, so SAML is off by default, with SamlCorporateId null.
        /// </summary>
        public bool UseSaml { get; set; }

        // SAML認証を使う場合は企業ID要
        public string SamlCorporateId { get; set; }
        
        /// <summary>
        /// Every copied member is a string, int or bool, so the copy shares no mutable state and
        /// can be edited without touching the original.
        /// </summary>
        public SettingData Clone()
            => new SettingData()
            {
                UseProxy = UseProxy,
                ProxyTypeValue = ProxyTypeValue,
                ProxyHost = ProxyHost,
                ProxyPort = ProxyPort,
                ProxyUserName = ProxyUserName,
                ProxyPassword = ProxyPassword,
                ProxyExcludedHost = ProxyExcludedHost,
                IsAutoClearCache = IsAutoClearCache,
                IsSavePassword = IsSavePassword,
                IsAutoLogin = IsAutoLogin,
                Drive = Drive,
                IsOutputLog = IsOutputLog,
                UseMainSite = UseMainSite,
                SiteDomain = SiteDomain,
                UseSaml = UseSaml,
                SamlCorporateId = SamlCorporateId
            };

        /// <summary>
        /// The ?. keeps a null proxy password printing as empty instead of calling Masked() on
        /// null.
        /// </summary>
        public override string ToString()
            => $"[SettingData "
            + $"UseProxy={UseProxy}, ProxyTypeValue={ProxyTypeValue}, ProxyHost={ProxyHost}, ProxyPort={ProxyPort}, "
            + $"ProxyUserName={ProxyUserName}, ProxyPassword={ProxyPassword?.Masked()}, ProxyExcludedHost={ProxyExcludedHost}, "
            + $"IsAutoClearCache={IsAutoClearCache}, IsSavePassword={IsSavePassword}, IsAutoLogin={IsAutoLogin}, Drive={Drive}, "
            + $"IsOutputLog={IsOutputLog}, UseMainSite={UseMainSite}, SiteDomain={SiteDomain}, "
            + $"UseSaml={UseSaml}, SamlCorporateId={SamlCorporateId}]";
    }
}
