/*
 * Static entry point for the server API calls. ResetUrl picks a shared APIClient for a base URL
 * from APIClientFactory, and every other method logs its call and forwards it to that client.
 * ResetUrl must run first, because the other methods use client without a null check. Dispose
 * releases every cached client and clears the reference, so ResetUrl is needed again after it.
 */
using System;
using System.Threading.Tasks;
using bralafen.Public;

namespace bralafen.Net
{
    internal class API
    {
        /// <summary>
        /// Shared by all callers; replaced on each ResetUrl and null after Dispose.
        /// </summary>
        private static APIClient client;

        /// <summary>base URL reset and create HTTP client</summary>
        /// <param name="baseUrl">base URL with / but not contain remote.cgi</param>
        public static void ResetUrl(string baseUrl)
        {
            client = APIClientFactory.GetInstance(baseUrl);
        }

        /// <summary>clear APIClient instances</summary>
        public static void Dispose()
        {
            APIClientFactory.Dispose();
            client = null;
        }

        /// <summary>
        /// Mirrors the integer the server returns for OTP activation; an integer outside 0 to 2
        /// still casts, to an unnamed enum value.
        /// </summary>
        public enum ActivateResult
        {
            Success  = 0,
            Mismatch = 1,
            Expired  = 2
        }

        public static async Task<GetSAMLLoginInfoResult> GetSAMLLoginInfo(string corpId)
        {
            Logs.D.WriteLine($"API#GetSAMLLoginInfo(corpId={corpId})");
            return await client.GetSAMLLoginInfo(corpId);
        }

        public static void SetSessionInfo(string jsessionId, string arrayId)
        {
            Logs.D.WriteLine($"API#SetSessionInfo(jsessionId={jsessionId?.Masked()}, arrayId={arrayId})");
            client.JsessionId = jsessionId;
            client.ArrayId = arrayId;
        }

        public static async Task<ActivateResult> ActivateSessionWithOneTimePassword(string password)
        {
            Logs.D.WriteLine($"API#ActivateSessionWithOneTimePassword(password={password?.Masked()})");
            return (ActivateResult)await client.ActivateSessionWithOneTimePassword(password);
        }

        public static async Task<bool> SendOneTimePasswordMail()
        {
            Logs.D.WriteLine($"API#SendOneTimePasswordMail()");
            return await client.SendOneTimePasswordMail();
        }
    }
}
