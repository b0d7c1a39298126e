// Stands in for the web platform's REST API and its sign-in. This file: the sign-in service, a plain
// OAuth2 token endpoint for the flows the code uses (client credentials with a certificate client
// assertion; PKCE authorization code with refresh tokens). Tokens are unsigned JWTs kept in memory.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Auth
    {
        class Grant { public string Scope, RedirectUri, Challenge, Method; public DateTime Expires; }

        const string AssertionType = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
        readonly string _client;
        readonly X509Certificate2 _cert;
        readonly int _lifetime;
        readonly Dictionary<string, DateTime> _tokens = new Dictionary<string, DateTime>();
        readonly Dictionary<string, Grant> _codes = new Dictionary<string, Grant>();
        readonly Dictionary<string, Grant> _refreshTokens = new Dictionary<string, Grant>();

        public Auth(string clientId, string certFile, int lifetimeSeconds)
        {
            _client = clientId;
            _cert = certFile == null ? null : new X509Certificate2(certFile);
            _lifetime = lifetimeSeconds;
        }

        /// <summary>
        /// The discovery document has only these four entries. OpenID Connect discovery also
        /// requires fields such as response_types_supported, subject_types_supported and
        /// id_token_signing_alg_values_supported, so a strict discovery client may refuse this one.
        /// </summary>
        public JObject Discovery(string baseUrl) => new JObject
        {
            ["issuer"] = baseUrl,
            ["authorization_endpoint"] = baseUrl + "connect/authorize",
            ["token_endpoint"] = baseUrl + "connect/token",
            ["jwks_uri"] = baseUrl + ".well-known/openid-configuration/jwks",
        };

        /// <summary>No login page: a known client is sent straight back to its redirect_uri with a code.</summary>
        public string Authorize(Dictionary<string, string> q)
        {
            if (Val(q, "client_id") != _client) throw new ApiException(400, "Unknown client_id " + Val(q, "client_id"));
            if (Val(q, "response_type") != "code") throw new ApiException(400, "response_type must be code");
            string redirect = Val(q, "redirect_uri") ?? throw new ApiException(400, "redirect_uri missing");
            string code = NewSecret();
            _codes[code] = new Grant { Scope = Val(q, "scope"), RedirectUri = redirect, Challenge = Val(q, "code_challenge"),
                                       Method = Val(q, "code_challenge_method") ?? "plain", Expires = DateTime.UtcNow.AddMinutes(5) };
            string state = Val(q, "state");
            return redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code + (state == null ? "" : "&state=" + Uri.EscapeDataString(state));
        }

        public JObject Token(Dictionary<string, string> form, string authorization)
        {
            string client = Val(form, "client_id");
            if (client == null && authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                client = Uri.UnescapeDataString(Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim())).Split(':')[0]);
            switch (Val(form, "grant_type"))
            {
                case "client_credentials":
                    CheckAssertion(form, client);
                    return Issue(Val(form, "scope"), _client, false);
                case "authorization_code":
                    CheckClient(client);
                    string code = Val(form, "code") ?? "";
                    if (!_codes.TryGetValue(code, out var g) || g.Expires < DateTime.UtcNow) throw Error("invalid_grant", "Unknown or expired code");
                    _codes.Remove(code);
                    // The redirect_uri is compared only when the token request sends one. Under
                    // OAuth 2.0, a code whose authorization request carried a redirect_uri must be
                    // redeemed with that same value, so leaving it out would be refused there.
                    if (Val(form, "redirect_uri") != null && Val(form, "redirect_uri") != g.RedirectUri) throw Error("invalid_grant", "redirect_uri does not match");
                    if (g.Challenge != null)
                    {
                        string verifier = Val(form, "code_verifier") ?? "";
                        string computed = g.Method == "S256" ? Base64Url(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(verifier))) : verifier;
                        if (computed != g.Challenge) throw Error("invalid_grant", "code_verifier does not match the code_challenge");
                    }
                    return Issue(Val(form, "scope") ?? g.Scope, "user", true);
                case "refresh_token":
                    CheckClient(client);
                    string refresh = Val(form, "refresh_token") ?? "";
                    if (!_refreshTokens.TryGetValue(refresh, out var rg)) throw Error("invalid_grant", "Unknown refresh token");
                    _refreshTokens.Remove(refresh);
                    return Issue(Val(form, "scope") ?? rg.Scope, "user", true);
                default:
                    throw Error("unsupported_grant_type", "Unsupported grant_type " + Val(form, "grant_type"));
            }
        }

        public bool IsValid(string authorization) => authorization?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true &&
            _tokens.TryGetValue(authorization.Substring(7).Trim(), out var expires) && expires > DateTime.UtcNow;

        void CheckClient(string client) { if (client != _client) throw Error("invalid_client", "Unknown client " + client); }

        /// <summary>The assertion is a JWT from the client (iss = sub = client id); its RS256 signature is checked when --cert is given.</summary>
        void CheckAssertion(Dictionary<string, string> form, string client)
        {
            string assertion = Val(form, "client_assertion");
            if (assertion == null || Val(form, "client_assertion_type") != AssertionType) throw Error("invalid_client", "Certificate client assertion missing");
            var parts = assertion.Split('.');
            if (parts.Length != 3) throw Error("invalid_client", "Client assertion is not a JWT");
            var payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            string iss = (string)payload["iss"], sub = (string)payload["sub"];
            CheckClient(client ?? iss);
            if (iss != _client || (sub != null && sub != _client)) throw Error("invalid_client", "Client assertion is for another client: " + iss);
            if (payload["exp"] != null && DateTimeOffset.FromUnixTimeSeconds((long)payload["exp"]) < DateTimeOffset.UtcNow)
                throw Error("invalid_client", "Client assertion has expired");
            if (_cert != null && !_cert.GetRSAPublicKey().VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                throw Error("invalid_client", "Client assertion is not signed by the configured certificate");
        }

        JObject Issue(string scope, string subject, bool withRefresh)
        {
            var now = DateTimeOffset.UtcNow;
            var claims = new JObject { ["iss"] = "PlatformServer", ["sub"] = subject, ["client_id"] = _client, ["scope"] = scope, ["jti"] = NewSecret(),
                ["iat"] = now.ToUnixTimeSeconds(), ["nbf"] = now.ToUnixTimeSeconds(), ["exp"] = now.AddSeconds(_lifetime).ToUnixTimeSeconds() };
            // The access token is an unsigned JWT: alg is none and the signature part is empty. A
            // client that checks token signatures against the keys the provider publishes would
            // reject it.
            string token = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"none\",\"typ\":\"JWT\"}")) + "." +
                           Base64Url(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None))) + ".";
            _tokens[token] = now.AddSeconds(_lifetime).UtcDateTime;
            var reply = new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = _lifetime, ["scope"] = scope };
            if (withRefresh) _refreshTokens[(string)(reply["refresh_token"] = NewSecret())] = new Grant { Scope = scope };
            return reply;
        }

        static ApiException Error(string error, string description) =>
            new ApiException(400, description) { Body = new JObject { ["error"] = error, ["error_description"] = description } };
        static string Val(Dictionary<string, string> d, string key) => d.TryGetValue(key, out var v) && v != "" ? v : null;

        static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();
        static string NewSecret() { var bytes = new byte[32]; Rng.GetBytes(bytes); return Base64Url(bytes); }
        static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static byte[] FromBase64Url(string s) => Convert.FromBase64String(s.Replace('-', '+').Replace('_', '/') + new string('=', (4 - s.Length % 4) % 4));
    }
}
