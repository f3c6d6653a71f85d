/*
 * Posts form-encoded requests to the server's api/ endpoints and turns the JSON replies into typed
 * results. Each public call builds its parameter set and goes through PostAsync. A server-side
 * error (an APIException) is turned into a plain Exception whose text comes from the server's own
 * error message list, which is fetched through the same PostAsync path. Callers set the session
 * state beforehand in JsessionId and ArrayId: jsessionid travels in the form body and arrayid in
 * the query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace bralafen.Net
{
    internal class APIClient
    {
        public delegate void ErrorHandler(ErrorCode e);
        /// <summary>
        /// Always throws, so in PostAsync a reply carrying an error object never reaches the result
        /// conversion.
        /// </summary>
        private static readonly ErrorHandler onErrorDefault = (e) => { throw new APIException(e); };

        /// <summary>Session ID</summary>
        public string JsessionId { get; set; }
        /// <summary>RAS's array</summary>
        public string ArrayId { get; set; }

        private HttpClient client;

        /// <summary>コンストラクタ</summary>
        /// <param name="baseUrl">base URL to remote.cgi with trailing slash</param>
        public APIClient(string baseUrl)
        {
            // Cookies are off, so the session travels only as the jsessionid form field, never
            // through a cookie jar.
            client = new HttpClient(new HttpClientHandler() { UseCookies = false });
            // Sets a 5-minute lease (300000 ms) on the service point for this host, after which a
            // pooled connection is closed rather than reused.
            ServicePointManager.FindServicePoint(new Uri(baseUrl)).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
            // Relative action names resolve under this address, so baseUrl needs its trailing
            // slash: action getErrorMessages becomes baseUrl + "api/getErrorMessages".
            client.BaseAddress = new Uri(baseUrl + "api/");
            client.DefaultRequestHeaders.Accept.Clear();
        }

        public void Dispose()
        {
            client?.Dispose();
            client = null;
        }

        private async Task<ErrorMessage> GetErrorMessage(int code)
        {
            // Downloads the whole list on every lookup, and the first entry with a matching code
            // wins. No match throws, so CreateException falls back to its generic text.
            ErrorMessage[] messages = await GetErrorMessages();
            return messages.FirstOrDefault(e => e.Code == code) ?? throw new Exception(
                $"E999: エラーメッセージが見つかりません。code={code}");
        }

        /// <summary>
        /// Builds, but does not throw, the exception that each public call rethrows. The server's
        /// message template is filled with ErrorCode.Args through string.Format, and the
        /// APIException is kept as the inner exception.
        /// </summary>
        private async Task<Exception> CreateException(APIException yaex)
        {
            try
            {
                var message = await GetErrorMessage(yaex.ErrorCode.Code);
                return new Exception(string.Format(message.GetMessage(), yaex.ErrorCode.Args), yaex);
            }
            catch (Exception e)
            {
                // Any failure while building the message gives this generic text with the numeric
                // code instead. Such failures include the lookup request, a missing code or bad
                // format placeholders.
                return new Exception(
                    $"API呼び出しで不明なエラーが発生しました。\nError code={yaex.ErrorCode.Code}\n{e.Message}", e);
            }
        }
        
        /// <summary>SAMLログイン情報を取得する</summary>
        /// <param name="corpId">企業 ID</param>
        /// <returns>SAMLログイン情報</returns>
        public async Task<GetSAMLLoginInfoResult> GetSAMLLoginInfo(string corpId)
        {
            // Unlike the other public calls, this one sends an empty jsessionid and does not
            // require JsessionId.
            var parameters = new Dictionary<string, string>
            {
                { "_client", "dta" },
                { "_version", Yassfs.Version },
                { "corpId", corpId },
                { "jsessionid", "" },
                { "uiVersion", "2" },
            };
            try
            {
                return await PostAsync<GetSAMLLoginInfoResult>("getSAMLLoginInfo", parameters);
            }
            catch (APIException yaex)
            {
                throw await CreateException(yaex);
            }
        }
        
        /// <summary>OTPでログインする</summary>
        /// <param name="password">ワンタイムパスワード</param>
        /// <returns>結果</returns>
        public async Task<int> ActivateSessionWithOneTimePassword(string password)
        {
            // Checked before any request is made, so a missing session fails without network
            // traffic; SendOneTimePasswordMail does the same.
            if (string.IsNullOrEmpty(JsessionId))
            {
                throw new Exception("E999: jsessionidが設定されていません。");
            }
            var parameters = new Dictionary<string, string>
            {
                { "_client", "dta" },
                { "_version", Yassfs.Version },
                { "jsessionid", JsessionId },
                { "password", password },
            };
            try
            {
                // API casts this integer to ActivateResult, e.g. 2 becomes Expired.
                int ret = await PostAsync<int>("activateSessionWithOneTimePassword", parameters);
                return ret;
            }
            catch (APIException yaex)
            {
                throw await CreateException(yaex);
            }
        }

        /// <summary>OTPメールを送信する</summary>
        /// <returns>送信成功したか</returns>
        public async Task<bool> SendOneTimePasswordMail()
        {
            if (string.IsNullOrEmpty(JsessionId))
            {
                throw new Exception("E999: jsessionidが設定されていません。");
            }
            var parameters = new Dictionary<string, string>
            {
                { "_client", "dta" },
                { "_version", Yassfs.Version },
                { "jsessionid", JsessionId },
                { "kind", "2" },
            };
            try
            {
                return await PostAsync<bool>("sendOneTimePasswordMail", parameters);
            }
            catch (APIException yaex)
            {
                throw await CreateException(yaex);
            }
        }

        /// <summary>エラーメッセージの一覧を取得する</summary>
        /// <returns>エラーメッセージの一覧</returns>
        private async Task<ErrorMessage[]> GetErrorMessages()
        {
            Logs.D.WriteLine("APIClient#GetErrorMessages()");
            var parameters = new Dictionary<string, string>
            {
                { "_client", "dta" },
                { "_version", Yassfs.Version },
                { "uiVersion", "2" },
            };
            // Not wrapped in a try, so an APIException here propagates into the catch in
            // CreateException.
            return await PostAsync<ErrorMessage[]>("getErrorMessages", parameters);
        }
        
        private async Task<T> PostAsync<T>(string action, Dictionary<string, string> paramContent)
        {
            var content = new FormUrlEncodedContent(paramContent);

            // A null or empty ArrayId adds nothing; otherwise, e.g., ArrayId "a1" makes the
            // request path getErrorMessages?arrayid=a1.
            string arrayidParam = string.IsNullOrEmpty(ArrayId) ? "" : "?arrayid=" + ArrayId;
            Logs.D.WriteLine("action: " + action + arrayidParam);
            var response = await client.PostAsync(action + arrayidParam, content);
            // The body is read whatever the HTTP status is; only its content decides success or
            // failure.
            var strResponse = await response.Content.ReadAsStringAsync();
            // Trimmed and lower-cased only for the check, so "<HTML" or leading whitespace still
            // match; the exception keeps the original text.
            var strResponseTrim = strResponse.Trim().ToLower();
            if (strResponseTrim.StartsWith("<html") || strResponseTrim.StartsWith("<!doctype html>"))
            {
                throw new HtmlResponseException(action + " の呼び出しに失敗しました。", strResponse.Trim());
            }

            // The reply must be a JSON object; anything else makes Parse throw.
            var o = JObject.Parse(strResponse);
            // result takes priority: a reply holding both result and error counts as success.
            if (o["result"] == null)
            {
                if (o["error"] != null)
                {
                    onErrorDefault(o["error"].ToObject<ErrorCode>());
                }
                else
                {
                    throw new Exception($"API呼び出しで不明なエラーが発生しました。 Action={action}, Response={o}");
                }
            }

            // Converts result to T, e.g. {"result": true} gives true for SendOneTimePasswordMail.
            return o["result"].ToObject<T>();
        }
    }
}
