// bralafen stub: a stand-in for the CaldarelWork server, which can't be had here. It answers the
// API calls that src/Net/APIClient.cs and src/Properties/SamlManager.js make, on HttpListener:
//
//   mono CaldarelServer.exe --port N [--saml-corp ID]... [--idp-url URL] [--idp-logout-url URL]
//                           [--saml-user ID] [--outbox FILE] [--otp-seconds N]
//
// POST /api/<action> takes form fields and an optional ?arrayid=, and answers JSON
// {"result": ...} or {"error": {"code": n, "args": [...]}}. Any other path gets an HTML page, as a
// proxy or a portal would answer. One-time passwords are "mailed" by appending
// "<jsessionid> <code>" to the outbox file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace bralafen.Stubs
{
    public class CaldarelServerOptions
    {
        public int Port { get; set; } = 8080;
        public List<string> SamlCorpIds { get; } = new List<string>();
        public string IdpUrl { get; set; } = "";
        public string IdpLogoutUrl { get; set; } = "";
        public string SamlUser { get; set; } = "";
        public string Outbox { get; set; } = "outbox.txt";
        public int OtpSeconds { get; set; } = 300;

        public static CaldarelServerOptions Parse(string[] args)
        {
            var options = new CaldarelServerOptions();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                var value = args[i + 1];
                switch (args[i])
                {
                    case "--port": options.Port = int.Parse(value); break;
                    case "--saml-corp": options.SamlCorpIds.Add(value); break;
                    case "--idp-url": options.IdpUrl = value; break;
                    case "--idp-logout-url": options.IdpLogoutUrl = value; break;
                    case "--saml-user": options.SamlUser = value; break;
                    case "--outbox": options.Outbox = value; break;
                    case "--otp-seconds": options.OtpSeconds = int.Parse(value); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return options;
        }
    }

    public class CaldarelServer : IDisposable
    {
        private const int ErrorNotGiven = 1001;
        private const int ErrorNoOneTimePassword = 1002;

        /// <summary>The texts of the error codes answered here; {0} stands for the first arg.</summary>
        private static readonly object[] ErrorMessages =
        {
            new { code = ErrorNotGiven, ja = "{0} が指定されていません。", en = "{0} is not given." },
            new { code = ErrorNoOneTimePassword, ja = "ワンタイムパスワードが発行されていません。", en = "No one-time password has been issued." },
        };

        private readonly CaldarelServerOptions options;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, KeyValuePair<string, DateTime>> issuedCodes = new Dictionary<string, KeyValuePair<string, DateTime>>();

        public CaldarelServer(CaldarelServerOptions options)
        {
            this.options = options;
            listener.Prefixes.Add($"http://127.0.0.1:{options.Port}/");
        }

        public static void Main(string[] args)
        {
            using (var server = new CaldarelServer(CaldarelServerOptions.Parse(args)))
            {
                server.Start();
                Console.WriteLine($"CaldarelServer stand-in on http://127.0.0.1:{server.options.Port}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var fields = ParseForm(body);
            object answer = null;
            if (context.Request.HttpMethod == "POST" && path.StartsWith("/api/"))
            {
                answer = Call(path.Substring("/api/".Length), fields);
            }
            if (answer == null)
            {
                Write(context.Response, "text/html", $"<!DOCTYPE html>\n<html><body><h1>Portal</h1><p>{WebUtility.HtmlEncode(path)} is not an API.</p></body></html>");
            }
            else
            {
                Write(context.Response, "application/json", JsonConvert.SerializeObject(answer));
            }
        }

        /// <summary>The answer of an action, or null when there is no such action.</summary>
        private object Call(string action, Dictionary<string, string> fields)
        {
            fields.TryGetValue("jsessionid", out var jsessionId);
            switch (action)
            {
                case "getErrorMessages":
                    return Result(ErrorMessages);
                case "getSAMLLoginInfo":
                    if (!fields.TryGetValue("corpId", out var corpId) || corpId == "")
                        return Error(ErrorNotGiven, "corpId");
                    var enabled = options.SamlCorpIds.Contains(corpId);
                    return Result(new { enabled, idPUrl = enabled ? options.IdpUrl : "", saml = enabled ? "SAML2" : "" });
                case "sendOneTimePasswordMail":
                    if (string.IsNullOrEmpty(jsessionId))
                        return Error(ErrorNotGiven, "jsessionid");
                    var code = NewCode();
                    lock (issuedCodes)
                    {
                        issuedCodes[jsessionId] = new KeyValuePair<string, DateTime>(code, DateTime.UtcNow);
                        File.AppendAllText(options.Outbox, $"{jsessionId} {code}\n");
                    }
                    return Result(true);
                case "activateSessionWithOneTimePassword":
                    KeyValuePair<string, DateTime> issued;
                    lock (issuedCodes)
                    {
                        if (jsessionId == null || !issuedCodes.TryGetValue(jsessionId, out issued))
                            return Error(ErrorNoOneTimePassword);
                        if ((DateTime.UtcNow - issued.Value).TotalSeconds > options.OtpSeconds)
                            return Result(2);
                        if (!fields.TryGetValue("password", out var password) || password != issued.Key)
                            return Result(1);
                        issuedCodes.Remove(jsessionId);
                    }
                    return Result(0);
                case "getLoginUserInfo":
                    return string.IsNullOrEmpty(jsessionId) ? Error(ErrorNotGiven, "jsessionid") : Result(new { userId = options.SamlUser });
                case "logout":
                    return string.IsNullOrEmpty(jsessionId) ? Error(ErrorNotGiven, "jsessionid") : Result(new { idpUrl = options.IdpLogoutUrl });
                default:
                    return null;
            }
        }

        private static object Result(object result) => new { result };

        private static object Error(int code, params object[] args) => new { error = new { code, args } };

        private static string NewCode()
        {
            var bytes = new byte[4];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6");
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
            return body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(kv => Decode(kv[0]))
                .ToDictionary(g => g.Key, g => Decode(g.First().Length > 1 ? g.First()[1] : ""));
        }

        private static void Write(HttpListenerResponse response, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
