using IdentityModel;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;

namespace Pelbenor.Platform
{
    /// <summary>
    /// Holder for access-token and handles JWT inspection
    /// 
    /// Can be used for refresh of Access-Tokens.
    /// </summary>
    public struct WrappedSecurityToken
    {
        private string _token;
        private string _refreshToken;
        private JwtSecurityToken _jwtToken;
        private bool _hasExpirationTime;

        public string AccessToken { get { return _token; } }
        public string RefreshToken { get { return _refreshToken; } }

        public DateTime ValidTo
        {
            get
            {
                if (_jwtToken == null) { return DateTime.MinValue; }
                return _jwtToken.ValidTo;
            }
        }

        public bool HasExpirationTime { get { return _hasExpirationTime; } }

        public bool HasAccessToken => !string.IsNullOrWhiteSpace(this._token);
        public bool HasRefreshToken => !string.IsNullOrWhiteSpace(this._refreshToken);

        /// <summary>
        /// A token that cannot be parsed as a JWT is still stored, but it counts as having no
        /// expiry, so SafeGetIsValid always returns true for it.
        /// </summary>
        public WrappedSecurityToken(string token, string refreshToken)
        {
            _token = token;
            _refreshToken = refreshToken;
            try
            {
                this._jwtToken = new JwtSecurityToken(token);
                this._hasExpirationTime = (this._jwtToken != null && this._jwtToken.ValidTo != DateTime.MinValue);
            }
            catch (Exception)
            {
                this._jwtToken = null;
                this._hasExpirationTime = false;
            }
        }

        /// <summary>
        /// Returns false if the ValidTo time have passed considering a 5 minutes tolerace.
        /// Ie. If ValidTo time - 5 minutes are below present, then return false.
        /// Returns true if the token have no expiration time.
        /// </summary>
        /// <returns></returns>
        public bool SafeGetIsValid()
        {
            if (!HasExpirationTime)
            {
                //If we do not have the expirationTime, simply return true.
                //We can not determine, so we must assume that it is valid
                return true;
            }
            // Example: a token valid until 12:04 UTC is already treated as expired at 12:00.
            var present = DateTime.UtcNow.AddMinutes(5);
            // present måles med 5 minutters grace
            return this.ValidTo > present;
        }
    }
}
