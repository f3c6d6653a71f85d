/*
 * Flat record of one user's login identity, proxy, logging, SAML, site and certificate settings.
 * Only ProxyPort and SiteDomain start with non-default values; SiteUrl and CertIssuerCN are
 * recomputed from SiteDomain and CertIssuer on each read. ToString lists every property except
 * SiteUrl, passing both passwords through Masked().
 */
namespace bralafen.Data
{
    public class UserSetting
    {
        public string CorpId { get; set; }
        public string UserId { get; set; }

        public string MountPoint {  get; set; }

        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; } // default blank
        public int ProxyPort { get; set; } = 8000; // default 8000
        public int ProxyTypeValue { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyExcludedHost { get; set; }

        public bool OutputLog { get; set; }
        public bool AutoClearCache { get; set; }
        public bool SavePassword { get; set; }
        public bool AutoLogin { get; set; }

        public bool SamlEnabled { get; set; } // SAML認証を利用する
        public string SamlCorpId { get; set; }
        /// <summary>
        /// Stored separately from SiteDomain; nothing here derives one from the other, so the flag
        /// and the domain can disagree.
        /// </summary>
        public bool UseSubSite { get; set; } // サブサイト(DR)
        public string SiteDomain { get; set; } = CaldarelSites.GetDefaultDomain();

        public string SiteUrl => CaldarelSites.ToUrl(SiteDomain);

        public string Password { get; set; } // デバッグログに出力しない
        public bool UseCert { get; set; } // クライアント証明書を利用する
        public string CertIssuer { get; set; }
        public string CertIssuerCN => CertIssuer?.CN();
        public string CertSerialNumber { get; set; }

        public int RegVersion { get; set; }

        /// <summary>
        /// The ?. keeps null passwords printing as empty instead of calling Masked() on null.
        /// </summary>
        public override string ToString()
            => $"[UserSetting CorpId={CorpId}, UserId={UserId}, MountPoint={MountPoint}, "
            + $"UseProxy={UseProxy}, ProxyHost={ProxyHost}, ProxyPort={ProxyPort}, ProxyTypeValue={ProxyTypeValue}, "
            + $"ProxyUserName={ProxyUserName}, ProxyPassword={ProxyPassword?.Masked()}, ProxyExcludedHost={ProxyExcludedHost}, "
            + $"OutputLog={OutputLog}, AutoClearCache={AutoClearCache}, SavePassword={SavePassword}, AutoLogin={AutoLogin}, "
            + $"SamlEnabled={SamlEnabled}, SamlCorpId={SamlCorpId}, "
            + $"UseSubSite={UseSubSite}, SiteDomain={SiteDomain}, Password={Password?.Masked()}, "
            + $"UseCert={UseCert}, CertIssuer={CertIssuer}, CertIssuerCN={CertIssuerCN}, CertSerialNumber={CertSerialNumber}, "
            + $"RegVersion={RegVersion}]";
    }
}
