// Stands in for the web platform's REST API and its sign-in: a console HTTP server on 127.0.0.1 that keeps
// what is posted (per company, in memory and optionally in a JSON file) and answers the routes the
// Pelbenor platform code calls. This file: command line, listener loop and route table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class ApiException : Exception
    {
        public int Status { get; }
        public JObject Body { get; set; }
        public ApiException(int status, string message) : base(message) { Status = status; }
    }

    public static class Program
    {
        const string Usage = "Usage: PlatformServer.exe <port> --client <clientId> [--company <key>=<name>[=<orgnr>]]... " +
                             "[--data <file.json>] [--cert <public.cer>] [--token-lifetime <seconds>]";
        static readonly object _lock = new object();
        static Store _store;
        static Auth _auth;
        static string _base;

        public static int Main(string[] args)
        {
            var opt = new Dictionary<string, List<string>>();
            if (args.Length < 1 || args.Length % 2 == 0 || !int.TryParse(args[0], out int port)) { Console.Error.WriteLine(Usage); return 2; }
            for (int i = 1; i < args.Length; i += 2)
                (opt.TryGetValue(args[i], out var l) ? l : opt[args[i]] = new List<string>()).Add(args[i + 1]);
            var unknown = opt.Keys.Except(new[] { "--client", "--company", "--data", "--cert", "--token-lifetime" }).ToList();
            if (unknown.Count > 0 || !opt.ContainsKey("--client")) { Console.Error.WriteLine("Bad options " + string.Join(" ", unknown) + "\n" + Usage); return 2; }
            string Opt(string name) => opt.TryGetValue(name, out var v) ? v.Last() : null;

            _base = $"http://127.0.0.1:{port}/";
            _store = new Store(Opt("--data"));
            foreach (var p in (opt.TryGetValue("--company", out var c) ? c : new List<string>()).Select(s => s.Split('=')))
                _store.AddCompany(p[0], p.Length > 1 ? p[1] : p[0], p.Length > 2 ? p[2] : null);
            _store.Save();
            _auth = new Auth(Opt("--client"), Opt("--cert"), int.Parse(Opt("--token-lifetime") ?? "3600"));

            var listener = new HttpListener();
            listener.Prefixes.Add(_base);
            listener.Start();
            Console.WriteLine($"PlatformServer listening on {_base} (client {Opt("--client")}, {_store.Companies.Count} companies)");
            while (true) { var ctx = listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Handle(ctx)); }
        }

        static void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            JToken body;
            try { lock (_lock) body = Dispatch(ctx); }
            catch (ApiException e) { status = e.Status; body = e.Body ?? new JObject { ["Message"] = e.Message }; }
            catch (Exception e)
            {
                status = e is FormatException || e is JsonException || e is InvalidCastException || e is OverflowException ? 400 : 500;
                body = new JObject { ["Message"] = e.Message };
            }
            Console.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery} -> {(body == null ? 302 : status)}");
            try
            {
                if (body != null) (ctx.Response.StatusCode, ctx.Response.ContentType) = (status, "application/json; charset=utf-8");
                var bytes = Encoding.UTF8.GetBytes(body?.ToString(Formatting.None) ?? "");
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception e) { Console.WriteLine("  reply failed: " + e.Message); }
        }

        /// <summary>Returns the reply body, or null when a redirect was written.</summary>
        static JToken Dispatch(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string verb = req.HttpMethod.ToUpperInvariant();
            string path = string.Join("/", req.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            var q = ParseQuery(req.Url.Query.TrimStart('?'));
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            bool Is(string route) => path.Equals(route, StringComparison.OrdinalIgnoreCase);

            if (Is(".well-known/openid-configuration")) return _auth.Discovery(_base);
            // The key set is empty, so no signature on a token from this server can be verified
            // against published keys.
            if (Is(".well-known/openid-configuration/jwks")) return new JObject { ["keys"] = new JArray() };
            if (Is("connect/authorize")) { ctx.Response.Redirect(_auth.Authorize(q)); return null; }
            if (Is("connect/token") && verb == "POST") return _auth.Token(ParseQuery(body), req.Headers["Authorization"]);
            if (!path.StartsWith("api/", StringComparison.OrdinalIgnoreCase)) throw new ApiException(404, "No route " + path);
            if (!_auth.IsValid(req.Headers["Authorization"])) throw new ApiException(401, "Missing, unknown or expired bearer token");
            if (Is("api/init/companies") && verb == "GET") return _store.Companies;

            string key = req.Headers["CompanyKey"];
            if (string.IsNullOrWhiteSpace(key)) throw new ApiException(400, "CompanyKey header missing");
            var company = _store.Company(key) ?? throw new ApiException(403, "Unknown company key " + key);
            if (Is("api/statistics") && verb == "GET") return Query.Statistics(company, q);

            var parts = path.Split('/');
            if (parts.Length < 3 || parts.Length > 4 || !parts[1].Equals("biz", StringComparison.OrdinalIgnoreCase))
                throw new ApiException(404, "No route " + path);
            string entity = parts[2].ToLowerInvariant();
            int? id = parts.Length == 4 ? int.Parse(parts[3]) : (int?)null;

            if (q.TryGetValue("action", out var action)) return Actions.Run(_store, company, verb, entity, action, q, body);
            if (verb == "GET") return id == null ? Query.List(company, entity, q) : Query.One(company, entity, id.Value, q);
            if (!(verb == "POST" && id == null) && !(verb == "PUT" && id != null)) throw new ApiException(405, verb + " is not supported on " + path);
            var posted = ParseJson(body) as JObject ?? throw new ApiException(400, "The body must be a JSON object");
            JToken result = id == null ? _store.Post(company, entity, posted) : _store.Put(company, entity, id.Value, posted);
            _store.Save();
            return result;
        }

        public static Dictionary<string, string> ParseQuery(string text) =>
            text.Split('&').Where(p => p != "").Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(kv => Uri.UnescapeDataString(kv[0].Replace('+', ' ')), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.Last().Length > 1 ? g.Last()[1].Replace('+', ' ') : ""), StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads JSON keeping dates as the strings sent and decimals exact.</summary>
        public static JToken ParseJson(string text)
        {
            using (var r = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                return JToken.ReadFrom(r);
        }
    }
}
