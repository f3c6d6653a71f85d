/*
 * Keeps a fixed allow list of site domains, each a main domain with an optional PKI domain, and
 * answers static lookups over it: whether a domain is listed, which main domain it belongs to,
 * which production domain fits given DR, PKI and SAML flags, and how a domain becomes an https
 * URL. The private constructor and all-static members mean the class serves only as a holder for
 * these lookups.
 */
using System.Collections.Generic;
using System.Linq;

namespace bralafen.Data
{
    public class CaldarelSites
    {
        /// <summary>
        /// One allow-list entry; the one-argument constructor leaves Pki null, meaning the site has
        /// no separate PKI domain.
        /// </summary>
        private sealed class Site
        {
            public Site(string main, string pki)
            {
                Main = main;
                Pki = pki;
            }

            public Site(string main) : this(main, null)
            {
            }

            public string Main { get; private set; }
            public string Pki { get; private set; }

            /// <summary>
            /// Matching is exact, case-sensitive string equality; a null or empty Pki is skipped,
            /// so it cannot match anything.
            /// </summary>
            public bool Include(string domain)
                => Main == domain || (!string.IsNullOrEmpty(Pki) && Pki == domain);
        }

        private const string ACTUAL_DOMAIN = "storage.example";
        private const string ACTUAL_PKI_DOMAIN = "secure." + ACTUAL_DOMAIN;
        /// <summary>
        /// Derived names: the DR domain is "s.storage.example" and its PKI form is
        /// "secure.s.storage.example", both built at compile time from ACTUAL_DOMAIN.
        /// </summary>
        private const string ACTUAL_DR_DOMAIN = ("s." + ACTUAL_DOMAIN);
        private const string ACTUAL_DR_PKI_DOMAIN = "secure." + ACTUAL_DR_DOMAIN;

        /// <summary>
        /// ホワイトリスト
        /// </summary>
        private static readonly List<Site> whiteLists = new List<Site>()
        {
            // 本番
            new Site(ACTUAL_DOMAIN, ACTUAL_PKI_DOMAIN),

            // 本番DR
            new Site(ACTUAL_DR_DOMAIN, ACTUAL_DR_PKI_DOMAIN),

            // SB環境(専用GW)
            new Site("sb-biz.storage.example", "sb-secure.storage.example"),

            // SB環境(HULFT共用GW)
            new Site("sb-biz.staging.example"),

            // SB-DR
            new Site("dev.storage.example", "devpki.storage.example"),
            new Site("dev.s.storage.example", "devpki.s.storage.example"),
            new Site("staging.example", "devpki.staging.example"),
            new Site("s.staging.example", "secure.s.staging.example"),

            // アポステージ
            new Site("customer1.storage.example", "customer1.secure.storage.example"),
            new Site("customer1.s.storage.example", "customer1.s.secure.storage.example"),

            // STG環境(専用GW)
            new Site("stg.staging.example"),

            new Site("customer2.example"),

            new Site("customer3.example"),
        };

        private CaldarelSites()
        { }

        /// <summary>
        /// 実際のドメインか判別
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static bool IsActualDr(string domain)
            => domain == ACTUAL_DR_DOMAIN || domain == ACTUAL_DR_PKI_DOMAIN;

        public static string GetDefaultDomain() => ACTUAL_DOMAIN;
        public static string GetDefaultUrl() => ToUrl(GetDefaultDomain());

        /// <summary>
        /// SAML wins over PKI: a PKI domain is returned only when usePKI is set and useSAML is not,
        /// e.g. (true, true, true) gives "s.storage.example" and (false, true, false) gives
        /// "secure.storage.example".
        /// </summary>
        public static string GetDefaultDomain(bool useDR, bool usePKI, bool useSAML)
        {
            if (useDR)
            {
                if (usePKI && !useSAML)
                    return ACTUAL_DR_PKI_DOMAIN;
                else
                    return ACTUAL_DR_DOMAIN;
            }
            else
            {
                if (usePKI && !useSAML)
                    return ACTUAL_PKI_DOMAIN;
                else
                    return ACTUAL_DOMAIN;
            }
        }

        public static string GetDefaultUrl(bool useDR, bool usePKI, bool useSAML)
            => ToUrl(GetDefaultDomain(useDR, usePKI, useSAML));

        /// <summary>
        /// ドメインのチェック
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static bool IsValid(string domain)
        {
            // Null and empty are rejected before the scan, so they never reach Include.
            if (string.IsNullOrEmpty(domain)) return false;

            return whiteLists.Any(s => s.Include(domain));
        }

        /// <summary>
        /// ドメインのチェック
        /// </summary>
        /// <param name="domain">対象ドメイン</param>
        /// <param name="usePKI">PKI用</param>
        /// <returns></returns>
        public static bool IsValid(string domain, bool usePKI)
        {
            // Checks a single column: with usePKI only PKI domains count, otherwise only main
            // domains, so "secure.storage.example" passes with true but fails with false.
            if (usePKI)
                return whiteLists.Any(s => s.Pki == domain);
            else
                return whiteLists.Any(s => s.Main == domain);
        }

        /// <summary>
        /// 主ドメイン変換
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static string ToMainDomain(string domain)
        {
            // Takes the first entry whose main or PKI domain equals the input, e.g.
            // "devpki.storage.example" maps to "dev.storage.example"; an unlisted domain gives an
            // empty string rather than null.
            var site = whiteLists.Find(s => s.Include(domain));
            return site != null ? site.Main : string.Empty;
        }

        /// <summary>
        /// URL変換
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static string ToUrl(string domain)
            => "https://" + domain + "/";
    }
}
