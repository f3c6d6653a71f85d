using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using bralafen.Net;
using bralafen.Public;
using bralafen.Stubs;
using Xunit;

namespace bralafen.Tests
{
    /// <summary>The jobs that call the server, through API as the program calls it, against the stand-in.</summary>
    public class ApiTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file empty; every server this instance starts appends its
        /// codes here.
        /// </summary>
        private readonly string outbox = Path.GetTempFileName();
        private readonly CaldarelServer server;
        private readonly string baseUrl;

        public ApiTests()
        {
            (server, baseUrl) = StartServer(300);
            API.ResetUrl(baseUrl);
        }

        public void Dispose()
        {
            server.Dispose();
            API.Dispose();
            File.Delete(outbox);
        }

        /// <summary>
        /// Binding a TcpListener to port 0 lets the OS choose a free port, which is read and
        /// released before the server is started on it.
        /// </summary>
        private (CaldarelServer, string) StartServer(int otpSeconds)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // This IdpUrl is the value that SamlIsEnabledOnlyForAConfiguredCorp expects back.
            var options = new CaldarelServerOptions { Port = port, Outbox = outbox, OtpSeconds = otpSeconds, IdpUrl = "https://idp.example/" };
            // "acme" is the only SAML corp, so any other corp id answers enabled false.
            options.SamlCorpIds.Add("acme");
            var started = new CaldarelServer(options);
            started.Start();
            return (started, $"http://127.0.0.1:{port}/");
        }

        /// <summary>Mails a code for a new session, as the one-time password window does, and reads it from the outbox.</summary>
        private async Task<string> MailCode(string jsessionId)
        {
            API.SetSessionInfo(jsessionId, "1");
            Assert.True(await API.SendOneTimePasswordMail());
            // Takes the last outbox line for this session, "<jsessionid> <code>", and returns its
            // second field, the six-digit code.
            return File.ReadAllLines(outbox).Last(line => line.StartsWith(jsessionId + " ")).Split(' ')[1];
        }

        [Fact]
        public async Task SamlIsEnabledOnlyForAConfiguredCorp()
        {
            var info = await API.GetSAMLLoginInfo("acme");
            Assert.True(info.Enabled);
            Assert.Equal("https://idp.example/", info.IdPUrl);
            Assert.False((await API.GetSAMLLoginInfo("other")).Enabled);
        }

        [Fact]
        public async Task MailedOneTimePasswordActivatesTheMountedSession()
        {
            Assert.Equal(0, YassfsDll.Init(baseUrl, "ja", false, (code, message) => { }));
            Assert.Equal(0, YassfsDll.Mount("Z:", "acme", "alice", "pass"));
            YassfsDll.GetSessionInfo(out string jsessionId, out string arrayId);
            Assert.NotEqual("", jsessionId);

            var code = await MailCode(jsessionId);

            Assert.Equal(API.ActivateResult.Success, await API.ActivateSessionWithOneTimePassword(code));
            Assert.Equal(0, YassfsDll.OnActivatedSessionWithOneTimePassword("Z:"));
            YassfsDll.Unmount();
        }

        [Fact]
        public async Task WrongOneTimePasswordIsAMismatch()
        {
            var code = await MailCode(Guid.NewGuid().ToString("N"));
            // Adding one modulo 1000000 always gives a different six-digit code, e.g. "999999"
            // becomes "000000".
            var wrong = ((int.Parse(code) + 1) % 1000000).ToString("D6");

            Assert.Equal(API.ActivateResult.Mismatch, await API.ActivateSessionWithOneTimePassword(wrong));
            Assert.Equal(API.ActivateResult.Success, await API.ActivateSessionWithOneTimePassword(code));
        }

        [Fact]
        public async Task OldOneTimePasswordHasExpired()
        {
            // With otpSeconds 0, any elapsed time counts as expired; the 50 ms sleep makes sure
            // some time has passed.
            var (expiring, expiringUrl) = StartServer(0);
            using (expiring)
            {
                // Points API at the second server; the instance's own server keeps running and is
                // still disposed in Dispose.
                API.ResetUrl(expiringUrl);
                var code = await MailCode(Guid.NewGuid().ToString("N"));
                Thread.Sleep(50);

                Assert.Equal(API.ActivateResult.Expired, await API.ActivateSessionWithOneTimePassword(code));
            }
        }

        [Fact]
        public async Task ServerErrorIsTheMessageOfItsCodeWithArgsInTheLanguage()
        {
            var ja = await Assert.ThrowsAsync<Exception>(() => API.GetSAMLLoginInfo(""));
            Assert.Equal("corpId が指定されていません。", ja.Message);
            Assert.IsType<APIException>(ja.InnerException);

            // Language is static, so the finally block restores "ja" for the tests that follow.
            Yassfs.Language = "en";
            try
            {
                API.SetSessionInfo(Guid.NewGuid().ToString("N"), "1");
                var en = await Assert.ThrowsAsync<Exception>(() => API.ActivateSessionWithOneTimePassword("123456"));
                Assert.Equal("No one-time password has been issued.", en.Message);
            }
            finally
            {
                Yassfs.Language = "ja";
            }
        }

        [Fact]
        public async Task HtmlAnswerRaisesHtmlResponseExceptionWithThePage()
        {
            API.ResetUrl(baseUrl + "portal/");

            var exception = await Assert.ThrowsAsync<HtmlResponseException>(() => API.GetSAMLLoginInfo("acme"));
            Assert.StartsWith("<!DOCTYPE html>", exception.HtmlContent);
            Assert.Contains("/portal/api/getSAMLLoginInfo", exception.HtmlContent);
        }
    }
}
