/*
 * Holds an OAuth2 login against a REST API and sends company-scoped requests over it. A session
 * can be created only through StartNew, UserLogin (interactive PKCE login) or ServerLogin
 * (certificate login); each stores the token and the endpoint. StartNew also keeps the settings,
 * which are later needed to renew an expired token, and sets the company key. Every request helper
 * goes through GetCompanyHttpClient. That method first checks the token and renews it if needed,
 * then lazily builds one shared HttpClient that carries the bearer token and a CompanyKey header.
 * Changing the company or renewing the token disposes that client, so the next call rebuilds it.
 */
using IdentityModel.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Pelbenor.OAuth2;
using System.Threading.Tasks;

using Pelbenor.Platform.Models;
using Pelbenor.Platform.Baseregisters;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Transformers;
using System.Diagnostics;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform
{
    /// <summary>
    /// Klasse til at holde login-session aktiv mod REST api'en
    /// 
    /// Endpoint data but including additional data for OAuth2
    /// </summary>
    public class PlatformSession : IDisposable
    {
        /// <summary>
        /// Null until a login has stored a token; while it is null, HasAccessToken is false and
        /// CheckRefreshAuthToken does nothing.
        /// </summary>
        private WrappedSecurityToken? _wrappedToken = null;
        private PelbenorMicroEndPoint _endpoint = null;
        /// <summary>
        /// Built for one company key and one access token, because both are written into it when it
        /// is created.
        /// </summary>
        private HttpClient _companyHttpClient = null;
        private PlatformSettings _settings = null;
        private bool _isDisposed = false;
        //Framework key or company key aka Tenant-key.
        private String _companyKey = null;


        /// <summary>
        /// Lookups are built lazily per company and reset by ClearCompanyCache.
        /// </summary>
        private LinkedDimensionsLookup _linkedDimsLookup = null;
        private NumberSeriesLookup _numberseriesLookup = null;
        private VatCodeLookup _vatCodeLookup = null;
        private EntityLinkLookup _entityLinkLookup = null;

        public bool HasAccessToken
        {
            get
            {
                if (!_wrappedToken.HasValue)
                {
                    return false;
                }
                return _wrappedToken.Value.HasAccessToken;
            }
        }

        public String CurrentCompanyKey
        {
            get { return _companyKey; }
            // The cache is cleared only when the key actually changes, so assigning the same key
            // keeps the current client and lookups. Setting null or a blank key makes later
            // company requests throw until a key is set again.
            set
            {
                if (value != _companyKey)
                {
                    //Clear cached data
                    ClearCompanyCache();
                    _companyKey = value;
                }
            }
        }

        public String EndPointDisplayName
        {
            get
            {
                // Null when no endpoint has been stored.
                if (_endpoint == null) { return null; }
                return _endpoint.GetDisplayName();
            }
        }

        /// <summary>
        /// Returns the PlatformSettings provided to the PlatformSession when using StartNew
        /// Will return null if none has been provided.
        /// </summary>
        public PlatformSettings SessionSettings { get { return _settings; } }

        /// <summary>
        /// Runs once, before the type is first used. It registers the transformer mappings, calls
        /// CheckDBTable on the entity-link and API-log stores, and adds three entity-link
        /// registers: customer, product and account.
        /// </summary>
        static PlatformSession()
        {
            Transformers.Mapping.RegisterMappingForAllTypes();
            //Her kan vi tilføje flere Register ting
            PlatformEntityLink.CheckDBTable();
            PlatformAPILogRepository.CheckDBTable();

            EntityLinkLookup.AddRegister("customer", "customernumber", "debitor", false);
            EntityLinkLookup.AddRegister("product", "partname", "varer", true);
            EntityLinkLookup.AddRegister("account", "AccountNumber", "konto", false);

        }

        /// <summary>
        /// Private, so sessions come only from the static login methods below.
        /// </summary>
        private PlatformSession() { }

        /// <summary>
        /// Authenticaties en log brugeren på API'en
        /// 
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static async Task<PlatformSession> StartNew(PlatformSettings settings)
        {
            if (settings == null) { throw new ArgumentNullException(nameof(settings)); }

            PlatformSession session = null;
            // With a certificate in the settings, login is a non-interactive server login;
            // otherwise the user logs in interactively with an empty secret, on the port taken
            // from the settings.
            if (settings.HasCertificate)
            {
                X509Certificate2 cert = settings.GetCertificate();
                PelbenorMicroEndPoint endpoint = await settings.GetEndPointInfo();
                session = await PlatformSession.ServerLogin(cert, endpoint, settings.ClientID, settings.Scope);
            }
            else
            {
                session = await PlatformSession.UserLogin(await settings.GetEndPointInfo(), settings.ClientID, "", settings.Scope, settings.GetListenPort());
            }
            // Set only here. CheckRefreshAuthToken needs these settings to renew a token, so a
            // session made directly by UserLogin or ServerLogin throws once its token expires.
            session._settings = settings;
            // Assigned through the property so that its cache-clearing logic runs.
            session.CurrentCompanyKey = settings.CompanyKey;
            return session;
        }


        /// <summary>
        /// A listen port of 0 becomes 5757. A failed login throws with the helper's error message
        /// instead of returning a session.
        /// </summary>
        public static async Task<PlatformSession> UserLogin(PelbenorMicroEndPoint endPoint, string clientID, string secret, string scope = "AppFramework", int listenPort = 0)
        {
            //OAuth2 er en god måde at auth på
            //Til brug her har vi tilføjet endpoint info så der login på rette server. 
            var param = new PKCEAuthParams
            {
                AuthorizationEndPoint = endPoint.AuthorizationEndPoint,
                TokenEndPoint = endPoint.TokenEndPoint,
                ClientID = clientID,
                Scope = scope,
                ListenPort = (listenPort == 0 ? 5757 : listenPort),
                EnableCodeChallenge = true,

            };

            OAuth2Helper helper = new OAuth2Helper();
            var response = await helper.UserLoginAsync(param);
            if (!response.IsSuccess)
            {
                throw new Exception(response.ErrorMessage);
            }

            var session = new PlatformSession();

            // Keeps the refresh token as well, so CheckRefreshAuthToken can renew without asking
            // the user to log in again.
            session._wrappedToken = new WrappedSecurityToken(response.AccessToken, response.RefreshToken);

            session._endpoint = endPoint;
            return session;
        }

        /// <summary>
        /// A certificate login returns no refresh token, so renewal repeats this login.
        /// </summary>
        public static async Task<PlatformSession> ServerLogin(X509Certificate2 certificate, PelbenorMicroEndPoint endPoint, string clientID, string scope = "AppFramework")
        {
            //OAuth2 er en god måde at auth på
            //Til brug her har vi tilføjet endpoint info så der login på rette server. 

            var param = new ServerAuthParams
            {
                Certificate = certificate,
                TokenEndPoint = endPoint.TokenEndPoint,
                ClientID = clientID,
                Scope = scope
            };

            OAuth2Helper helper = new OAuth2Helper();
            var response = await helper.ServerLogin(param);
            if (!response.IsSuccess)
            {
                throw new Exception(response.ErrorMessage);
            }

            var session = new PlatformSession();
            session._wrappedToken = new WrappedSecurityToken(response.AccessToken, null);

            session._endpoint = endPoint;
            return session;
        }

        //Call when set company or change endpoint.
        private void ClearCompanyCache()
        {
            // Resetting the lookups makes the next Get* call build them again for the current
            // company.
            _numberseriesLookup = null;
            _linkedDimsLookup = null;
            _vatCodeLookup = null;
            _entityLinkLookup = null;
            if (_companyHttpClient != null)
            {
                // The client is disposed rather than reused, because its CompanyKey header belongs
                // to the previous company.
                _companyHttpClient.Dispose();
                _companyHttpClient = null;
            }
        }

        /// <summary>
        /// Each Get*Lookup method creates its lookup with this session on first use and returns the
        /// same instance until the company changes.
        /// </summary>
        public EntityLinkLookup GetEntityLinkLookup()
        {
            if (_entityLinkLookup == null)
            {
                _entityLinkLookup = new EntityLinkLookup(this);
            }
            return _entityLinkLookup;
        }

        public LinkedDimensionsLookup GetDimensionsLookup()
        {
            if (_linkedDimsLookup == null)
            {
                _linkedDimsLookup = new LinkedDimensionsLookup(this);
            }
            return _linkedDimsLookup;
        }

        public NumberSeriesLookup GetNumberSeriesLookup()
        {
            if (_numberseriesLookup == null)
            {
                _numberseriesLookup = new NumberSeriesLookup(this);
            }
            return _numberseriesLookup;
        }

        public VatCodeLookup GetVATCodeLookup()
        {
            if (_vatCodeLookup == null)
            {
                _vatCodeLookup = new VatCodeLookup(this);
            }
            return _vatCodeLookup;
        }

        /// <summary>
        /// Goes through the cached lookup instead of calling the API directly.
        /// </summary>
        public async Task<List<NumberSeries>> GetNumberSeries(int seriesType)
        {
            return await GetNumberSeriesLookup().GetNumberSeries(seriesType);
        }

        /// <summary>
        /// ID, number and name of a model's entities, read through the statistics route. Filter and
        /// expand may be null.
        /// </summary>
        public async Task<List<PlatformEntitySlim>> GetSlimEntityList(string model, string numberField, string nameField, string filter, string expand)
        {
            // The select clause renames the chosen fields to ID, NumberValue and NameValue, so any
            // model maps onto PlatformEntitySlim. Filter and expand are joined in unencoded and
            // left out when blank.
            string route = $"api/statistics?model={model}&select=ID as ID,{numberField} as NumberValue,{nameField} as NameValue"
                + (string.IsNullOrWhiteSpace(filter) ? "" : "&filter=" + filter)
                + (string.IsNullOrWhiteSpace(expand) ? "" : "&expand=" + expand);
            // Expects the statistics response to hold its rows in a "Data" array.
            return JObject.Parse(await Get(route))["Data"].ToObject<List<PlatformEntitySlim>>();
        }

        /// <summary>The ID of the model's entity whose lookup field holds the key; null when there is none.</summary>
        public async Task<int?> GetEntityID(string model, string lookupField, string key, bool isAlphaNumeric)
        {
            // Text keys are wrapped in single quotes with any inner quote doubled (O'Neil becomes
            // 'O''Neil'); numeric keys go in as they are.
            string value = isAlphaNumeric ? "'" + key.Replace("'", "''") + "'" : key;
            // The lookup field fills both the number and name columns. The first row's ID is
            // returned, or null when no row matches.
            return (await GetSlimEntityList(model, lookupField, lookupField, $"{lookupField} eq {value}", null)).FirstOrDefault()?.ID;
        }

        /// <summary>The ID of the platform dimension value with the given number; null when there is none.</summary>
        public async Task<int?> GetDimensionID(int platformType, int number)
        {
            // DimensionTransformer supplies the model name, fields, filter and expand for this
            // dimension type and number.
            var info = DimensionTransformer.GetModelInfo(platformType, new List<string> { number.ToString() });
            // The result is also checked on the client side for an exact numeric match, so only a
            // row whose number equals the requested one is taken.
            return (await GetSlimEntityList(info.Name, info.NumberField, info.NameField, info.Filter, info.ExpandProperty)).FirstOrDefault(e => e.NumberValueNumeric == number)?.ID;
        }

        /// <summary>The platform dimension value with the given ID; null when it can't be read.</summary>
        public async Task<IDimensionModel> GetDimension(int platformType, int id)
        {
            // SafeGet reports HTTP and network errors as a failed response, so a missing dimension
            // returns null here.
            var response = await SafeGet(RouteHelper.GetDimensionRoute(platformType) + "/" + id);
            if (!response.IsSuccess) { return null; }
            // Type 1 is read as Project, type 2 as Department, and any other type as
            // CustomDimension.
            return (IDimensionModel)JsonConvert.DeserializeObject(response.ResponseRaw, platformType == 1 ? typeof(Project) : platformType == 2 ? typeof(Department) : typeof(CustomDimension));
        }

        /// <summary>
        /// Uses its own short-lived client without a CompanyKey header, so companies can be listed
        /// before a company key is chosen.
        /// </summary>
        public async Task<List<Company>> GetCompanies()
        {
            if (!HasAccessToken)
            {
                throw new Exception("No access token set. No login performed or login failed");
            }
            await CheckRefreshAuthToken();
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(_endpoint.URL);
                // The token is read after CheckRefreshAuthToken, so it is the renewed one if
                // renewal happened.
                client.SetBearerToken(_wrappedToken.Value.AccessToken);
                //Route til api/init/companies
                var companiesJson = await client.GetStringAsync(GetFullRoute("api/init/companies"));
                List<Company> companiesList = JsonConvert.DeserializeObject<List<Company>>(companiesJson);
                return companiesList;
            }
        }

        public async Task<APIResponse> Put<T>(T entity, string route)
        {
            var json = JsonConvert.SerializeObject(entity);
            var result = await Send(json, route, "put");
            return result;
        }
        public async Task<APIResponse> Post<T>(T entity, string route)
        {
            var json = JsonConvert.SerializeObject(entity);
            var result = await Send(json, route, "post");
            return result;
        }
        public async Task<APIResponse> Send<T>(T entity, string route, string verb)
        {
            var json = JsonConvert.SerializeObject(entity);
            var result = await Send(json, route, verb);
            return result;
        }
        /// <summary>
        /// Besides nulls, properties equal to their default value (0, false and so on) are left out
        /// of the body, so this variant can't send such values.
        /// </summary>
        public async Task<APIResponse> SendIgnoreNulls<T>(T entity, string route, string verb)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            var json = JsonConvert.SerializeObject(entity, settings);
            var result = await Send(json, route, verb);
            return result;
        }

        /// <summary>
        /// Bad arguments, an unknown verb, network errors and token failures are all caught and
        /// returned as a failed APIResponse instead of being thrown. Only "post" and "put" are
        /// accepted, in any letter case.
        /// </summary>
        public async Task<APIResponse> Send(string json, string route, string verb)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(json))
                {
                    throw new ArgumentException("JSON body missing");
                }
                if (string.IsNullOrWhiteSpace(route))
                {
                    throw new ArgumentException("Route missing");
                }
                if (string.IsNullOrWhiteSpace(verb))
                {
                    throw new ArgumentException("Verb missing (put/post)");
                }

                //Send changes to REST app
                HttpClient httpClient = await GetCompanyHttpClient();
                // The body is always sent as UTF-8 JSON.
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage resp = null;
                if (verb.Equals("post", StringComparison.OrdinalIgnoreCase))
                {
                    resp = await httpClient.PostAsync(GetFullRoute(route), content);
                }
                else if (verb.Equals("put", StringComparison.OrdinalIgnoreCase))
                {
                    resp = await httpClient.PutAsync(GetFullRoute(route), content);
                }
                else
                {
                    throw new ArgumentException("Verb \"" + verb + "\" was not recognized as valid");
                }

                var result = await APIResponse.FromHttpResponseMessage(resp);
                return result;
            }
            catch (Exception e)
            {
                return APIResponse.Fail(e);
            }
        }

        /// <summary>
        /// Unlike the SafeGet variants, this logs the error and throws it again. GetStringAsync
        /// throws on any non-success HTTP status.
        /// </summary>
        public async Task<T> Get<T>(string route)
        {
            try
            {
                var httpClient = await GetCompanyHttpClient();
                var json = await httpClient.GetStringAsync(GetFullRoute(route));

                T model = JsonConvert.DeserializeObject<T>(json);
                return model;
            }
            catch (Exception e)
            {
                PELBENORHelper.LogException(new StackFrame(), e);
                throw;
            }
        }

        /// <summary>
        /// Null JSON values are skipped, so the defaults already set on T stay in place.
        /// </summary>
        public async Task<APIResponse<T>> SafeGetIgnoreNulls<T>(string route)
        {
            try
            {
                var httpClient = await GetCompanyHttpClient();
                var json = await httpClient.GetStringAsync(GetFullRoute(route));
                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                T model = JsonConvert.DeserializeObject<T>(json, settings);
                var apiresponse = APIResponse<T>.Ok(model);
                return apiresponse;
            }
            catch (Exception e)
            {
                var apiresponse = APIResponse<T>.Fail(e);
                return apiresponse;
            }
        }

        public async Task<APIResponse<T>> SafeGet<T>(string route)
        {
            try
            {
                var httpClient = await GetCompanyHttpClient();
                var json = await httpClient.GetStringAsync(GetFullRoute(route));
                T model = JsonConvert.DeserializeObject<T>(json);
                var apiresponse = APIResponse<T>.Ok(model);
                return apiresponse;
            }
            catch (Exception e)
            {
                var apiresponse = APIResponse<T>.Fail(e);
                return apiresponse;
            }
        }
        /// <summary>
        /// Wraps the raw JSON string returned by Get(route) in a response; errors become a failed
        /// response.
        /// </summary>
        public async Task<APIResponse> SafeGet(string route)
        {
            try
            {
                var result = await Get(route);
                var apiresponse = APIResponse.Ok(result);
                return apiresponse;
            }
            catch (Exception e)
            {
                var apiresponse = APIResponse.Fail(e);
                return apiresponse;
            }
        }

        /// <summary>
        /// Returns the response body unparsed; errors go to the caller.
        /// </summary>
        public async Task<String> Get(string route)
        {
            var httpClient = await GetCompanyHttpClient();
            var json = await httpClient.GetStringAsync(GetFullRoute(route));
            return json;
        }

        /// <summary>
        /// The token check comes first, because a renewal disposes the shared client and it must be
        /// rebuilt with the new token. The token and company-key checks run only when a new client
        /// is built.
        /// </summary>
        private async Task<HttpClient> GetCompanyHttpClient()
        {
            await CheckRefreshAuthToken();
            if (_companyHttpClient == null)
            {
                if (!HasAccessToken)
                {
                    throw new Exception("No access token set. Possible reason: Login failed");
                }
                if (String.IsNullOrWhiteSpace(_companyKey))
                {
                    throw new Exception("No company key is set");
                }

                _companyHttpClient = new HttpClient();
                _companyHttpClient.BaseAddress = new Uri(_endpoint.URL);
                _companyHttpClient.SetBearerToken(_wrappedToken.Value.AccessToken);
                // Every request sent through this client carries the current company key.
                _companyHttpClient.DefaultRequestHeaders.Add("CompanyKey", _companyKey);
            }
            return _companyHttpClient;
        }

        private async Task CheckRefreshAuthToken()
        {
            if (!_wrappedToken.HasValue)
            {
                //Null som forventet under initialization
                return;
            }
            // SafeGetIsValid treats a token as expired 5 minutes before its ValidTo, and treats a
            // token without an expiry as valid.
            if (_wrappedToken.Value.SafeGetIsValid())
            {
                return;
            }
            else
            {
                if (_settings == null)
                {
                    throw new Exception("Token lifetime has ended. Can not refresh token. PlatformSettings not set");
                }
                OAuth2Helper helper = new OAuth2Helper();
                var endPoint = await _settings.GetEndPointInfo();
                if (!_settings.HasCertificate)
                {
                    //Standard Login
                    var currentToken = _wrappedToken.Value;
                    if (!currentToken.HasRefreshToken)
                    {
                        throw new NotImplementedException("Token lifetime has ended. But no refresh-token present");
                    }
                    // A user session renews with its refresh token; a session without one throws.
                    var response = helper.RefreshUserToken(_settings.ClientID, "", currentToken.RefreshToken, endPoint.TokenEndPoint);
                    if (!response.IsSuccess)
                    {
                        throw new Exception("Failed to refresh token. " + response.ErrorMessage);
                    }
                    // The new refresh token replaces the old one for the next renewal.
                    _wrappedToken = new WrappedSecurityToken(response.AccessToken, response.RefreshToken);
                }
                else
                {
                    //Server Login
                    var param = new ServerAuthParams
                    {
                        Certificate = _settings.GetCertificate(),
                        TokenEndPoint = endPoint.TokenEndPoint,
                        ClientID = _settings.ClientID,
                        Scope = _settings.Scope
                    };

                    // A certificate session has no refresh token, so it logs in again with the
                    // certificate.
                    var response = await helper.ServerLogin(param);
                    if (!response.IsSuccess)
                    {
                        throw new Exception("Token lifetime has ended. New serverlogin failed. " + response.ErrorMessage);
                    }
                    _wrappedToken = new WrappedSecurityToken(response.AccessToken, null);
                }
                // The shared client still carries the old bearer token, so it is dropped and
                // GetCompanyHttpClient builds a new one.
                if (_companyHttpClient != null)
                {
                    _companyHttpClient.Dispose();
                    _companyHttpClient = null;
                }
            }
        }

        //Handles ensure/required ending slash
        private String GetFullRoute(String route)
        {
            string baseUrl = _endpoint.URL;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            return baseUrl + route;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first; the shared client is released
            // only on an explicit Dispose.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_companyHttpClient != null)
                    {
                        _companyHttpClient.Dispose();
                    }
                }
                _isDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
