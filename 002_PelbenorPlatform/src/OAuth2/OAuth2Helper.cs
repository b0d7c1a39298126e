/*
 * Gets OAuth2 tokens three ways: a browser login with authorization code and optional PKCE, a
 * client-credentials login proved by a certificate-signed JWT, and a refresh. Each builds its
 * request with IdentityModel and sends it through a new HttpClient. OAuth2Result.From turns the
 * token response into either an error message or the tokens. The browser login opens a loopback
 * listener and launches the browser, then takes the first request to the listener as the answer.
 * It checks the error and the state before trading the code for tokens.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using IdentityModel;
using IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;

namespace Pelbenor.OAuth2
{
    /// <summary>Browser login with authorization code (and PKCE); the answer comes to http://127.0.0.1:{ListenPort}/.</summary>
    public class PKCEAuthParams
    {
        public string AuthorizationEndPoint { get; set; }
        public string TokenEndPoint { get; set; }
        public string ClientID { get; set; }
        public string Scope { get; set; }
        public int ListenPort { get; set; }
        /// <summary>
        /// When false, neither a challenge nor a verifier is sent, and the flow is plain
        /// authorization code.
        /// </summary>
        public bool EnableCodeChallenge { get; set; }
    }

    /// <summary>Client credentials login where the client proves itself with a JWT signed by its certificate.</summary>
    public class ServerAuthParams
    {
        public X509Certificate2 Certificate { get; set; }
        public string TokenEndPoint { get; set; }
        public string ClientID { get; set; }
        public string Scope { get; set; }
    }

    public class OAuth2Result
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }

        /// <summary>
        /// On error only ErrorMessage is set and IsSuccess stays false. Trim drops the trailing
        /// space when ErrorDescription is empty.
        /// </summary>
        internal static OAuth2Result From(TokenResponse response)
        {
            return response.IsError
                ? new OAuth2Result { ErrorMessage = $"Pålogging feilet. {response.Error} {response.ErrorDescription}".Trim() }
                : new OAuth2Result { IsSuccess = true, AccessToken = response.AccessToken, RefreshToken = response.RefreshToken };
        }
    }

    public class OAuth2Helper
    {
        public async Task<OAuth2Result> UserLoginAsync(PKCEAuthParams param)
        {
            // The same address goes to both the authorize and the token request, as the code
            // exchange requires. The trailing slash is needed by HttpListener prefixes.
            string redirectUri = $"http://127.0.0.1:{param.ListenPort}/";
            string verifier = CryptoRandom.CreateUniqueId(32);
            string state = CryptoRandom.CreateUniqueId(16);
            // S256 challenge: base64url of the SHA-256 of the verifier's ASCII bytes. The verifier
            // itself is sent only with the code exchange.
            string challenge = Base64Url.Encode(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(verifier)));
            string url = new RequestUrl(param.AuthorizationEndPoint).CreateAuthorizeUrl(param.ClientID, OidcConstants.ResponseTypes.Code, param.Scope, redirectUri, state,
                codeChallenge: param.EnableCodeChallenge ? challenge : null, codeChallengeMethod: param.EnableCodeChallenge ? OidcConstants.CodeChallengeMethods.Sha256 : null);

            HttpListenerContext context;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(redirectUri);
                // Listening starts before the browser opens, so the redirect can't arrive before
                // the listener is ready.
                listener.Start();
                try
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch (Win32Exception)
                {
                    // Mono can't shell-start an address; the desktop's opener starts the user's browser.
                    Process.Start("xdg-open", url);
                }
                // Only the first request to the listener is taken. If none comes within 5 minutes,
                // the using block closes the listener and the login fails.
                var answer = listener.GetContextAsync();
                if (await Task.WhenAny(answer, Task.Delay(TimeSpan.FromMinutes(5))) != answer)
                {
                    return new OAuth2Result { ErrorMessage = "Pålogging ble ikke fullført i nettleseren innen 5 minutter" };
                }
                // The task has completed here, so Result does not block.
                context = answer.Result;
                // The page is sent before the query is checked, so the browser shows it even when
                // the login then fails.
                byte[] page = Encoding.UTF8.GetBytes("<html><body>Du er logget inn. Du kan lukke dette vinduet.</body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }

            // Order of checks: an error reply from the server first, then a state that differs
            // from the one sent. Only then is the code used.
            var query = context.Request.QueryString;
            if (!string.IsNullOrEmpty(query["error"]))
            {
                return new OAuth2Result { ErrorMessage = $"Pålogging feilet. {query["error"]} {query["error_description"]}".Trim() };
            }
            if (query["state"] != state)
            {
                return new OAuth2Result { ErrorMessage = "Pålogging feilet. Svaret fra nettleseren hører ikke til denne påloggingen" };
            }

            using (var client = new HttpClient())
            {
                // Code and redirect address go to the token endpoint, and the verifier goes only
                // when a challenge was sent.
                return OAuth2Result.From(await client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest
                {
                    Address = param.TokenEndPoint,
                    ClientId = param.ClientID,
                    Code = query["code"],
                    RedirectUri = redirectUri,
                    CodeVerifier = param.EnableCodeChallenge ? verifier : null
                }));
            }
        }

        public async Task<OAuth2Result> ServerLogin(ServerAuthParams param)
        {
            var now = DateTime.UtcNow;
            // Assertion: issuer and subject are the client id, the audience is the token endpoint,
            // and a fresh jti is added. It is valid for 5 minutes from now and signed with the
            // certificate's key.
            var assertion = new JwtSecurityToken(param.ClientID, param.TokenEndPoint,
                new[] { new Claim(JwtClaimTypes.Subject, param.ClientID), new Claim(JwtClaimTypes.JwtId, Guid.NewGuid().ToString()) },
                now, now.AddMinutes(5), new X509SigningCredentials(param.Certificate));

            using (var client = new HttpClient())
            {
                // The signed JWT is sent as a jwt-bearer client assertion in place of a client
                // secret.
                return OAuth2Result.From(await client.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
                {
                    Address = param.TokenEndPoint,
                    ClientId = param.ClientID,
                    Scope = param.Scope,
                    ClientAssertion = new ClientAssertion { Type = OidcConstants.ClientAssertionTypes.JwtBearer, Value = new JwtSecurityTokenHandler().WriteToken(assertion) }
                }));
            }
        }

        /// <summary>Synchronous; runs the request off the caller's thread so a UI caller can't deadlock.</summary>
        public OAuth2Result RefreshUserToken(string clientId, string secret, string refreshToken, string tokenEndPoint)
        {
            // Task.Run keeps the async continuations off the caller's context.
            // GetAwaiter().GetResult() rethrows the original exception, not an AggregateException.
            return Task.Run(async () =>
            {
                using (var client = new HttpClient())
                {
                    return OAuth2Result.From(await client.RequestRefreshTokenAsync(new RefreshTokenRequest
                    {
                        Address = tokenEndPoint,
                        ClientId = clientId,
                        ClientSecret = string.IsNullOrEmpty(secret) ? null : secret,
                        RefreshToken = refreshToken
                    }));
                }
            }).GetAwaiter().GetResult();
        }
    }
}
