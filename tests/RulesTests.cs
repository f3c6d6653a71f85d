/*
 * xUnit tests covering four areas: the domain whitelist and domain mapping in CaldarelSites, the
 * mapping from stored integers to ProxyType, APIClient's one-time password calls made before any
 * session exists, and the SAML script embedded in the resources. The tests share no state and can
 * run in any order.
 */
using System;
using System.Threading.Tasks;
using bralafen.Data;
using bralafen.Net;
using bralafen.Public;
using Xunit;

namespace bralafen.Tests
{
    /// <summary>The site whitelist, the proxy types and the client's own checks.</summary>
    public class RulesTests
    {
        [Fact]
        public void SiteIsValidOnlyInItsOwnColumn()
        {
            // The second argument of IsValid selects the PKI column. A plain domain passes only
            // with false, and its "secure." form passes only with true.
            Assert.True(CaldarelSites.IsValid("storage.example", false));
            Assert.False(CaldarelSites.IsValid("secure.storage.example", false));
            Assert.True(CaldarelSites.IsValid("secure.storage.example", true));
            // A staging domain is not in the PKI column, so it fails when true is passed.
            Assert.False(CaldarelSites.IsValid("sb-biz.staging.example", true));
            // Without the flag, a domain from either column is accepted, but an unlisted one is
            // still rejected.
            Assert.True(CaldarelSites.IsValid("secure.storage.example"));
            Assert.False(CaldarelSites.IsValid("evil.example"));
        }

        [Fact]
        public void PkiDomainMapsToItsMainDomain()
        {
            // ToMainDomain maps a PKI domain to its main domain and returns a main domain
            // unchanged. An unknown domain gives an empty string, not null.
            Assert.Equal("s.storage.example", CaldarelSites.ToMainDomain("secure.s.storage.example"));
            Assert.Equal("staging.example", CaldarelSites.ToMainDomain("staging.example"));
            Assert.Equal("", CaldarelSites.ToMainDomain("evil.example"));
        }

        [Fact]
        public void SamlComesBeforePkiInTheDefaultDomain()
        {
            Assert.Equal("secure.storage.example", CaldarelSites.GetDefaultDomain(useDR: false, usePKI: true, useSAML: false));
            // SAML outranks PKI: with both set, the non-secure domain is returned.
            Assert.Equal("storage.example", CaldarelSites.GetDefaultDomain(useDR: false, usePKI: true, useSAML: true));
            // useDR switches to the "s." domains, and the same SAML-over-PKI rule still applies.
            Assert.Equal("secure.s.storage.example", CaldarelSites.GetDefaultDomain(useDR: true, usePKI: true, useSAML: false));
            Assert.Equal("s.storage.example", CaldarelSites.GetDefaultDomain(useDR: true, usePKI: true, useSAML: true));
        }

        [Fact]
        public void UnknownProxyTypeFallsBackToHttp()
        {
            Assert.Equal(ProxyType.SOCKS4A, ProxyTypeExtend.ToProxyType(6));
            Assert.False(ProxyTypeExtend.HasValue(1));
            // 1 is not a defined value, so ToProxyType returns HTTP instead of throwing.
            Assert.Equal(ProxyType.HTTP, ProxyTypeExtend.ToProxyType(1));
            // Every type that GetAll lists must also pass HasValue, which keeps the two in step.
            Assert.All(ProxyTypeExtend.GetAll(), type => Assert.True(ProxyTypeExtend.HasValue((int)type)));
        }

        [Fact]
        public async Task OneTimePasswordCallsNeedASession()
        {
            var client = new APIClient("http://localhost/");

            // A fresh client has no session, so both calls throw a plain Exception.
            var activate = await Assert.ThrowsAsync<Exception>(() => client.ActivateSessionWithOneTimePassword("123456"));
            await Assert.ThrowsAsync<Exception>(() => client.SendOneTimePasswordMail());
            // The activation error's message starts with the E999 code.
            Assert.StartsWith("E999", activate.Message);
        }

        [Fact]
        public void SamlLoginViewScriptIsEmbedded()
        {
            // The test only checks that these three function signatures appear in the embedded
            // script text.
            var script = Properties.Resources.SamlManagerJs;

            Assert.Contains("function logout(baseUrl, arrayId, jsessionId, corpId)", script);
            Assert.Contains("function getLoginUserId(baseUrl, arrayId, jsessionId, version)", script);
            Assert.Contains("function getCaldarelErrorMessage()", script);
        }
    }
}
