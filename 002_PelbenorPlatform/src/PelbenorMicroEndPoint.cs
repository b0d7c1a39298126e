using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;

namespace Pelbenor.Platform
{
    /// <summary>
    /// A web platform address (API) and its sign-in service (Authority, the API address when not
    /// given). The endpoints are listed by name in PlatformSettings.json; the sign-in addresses are
    /// read from the sign-in service's discovery document.
    /// </summary>
    public class PelbenorMicroEndPoint
    {
        public string Name { get; set; }
        public string URL { get; set; }
        public string Authority { get; set; }
        [JsonIgnore]
        public string AuthorizationEndPoint { get; set; }
        [JsonIgnore]
        public string TokenEndPoint { get; set; }

        public string GetDisplayName()
        {
            return string.IsNullOrWhiteSpace(Name) ? URL : Name;
        }

        public static List<string> GetDefaultEndPoints()
        {
            return PlatformSettings.ReadFile().EndPoints.Select(e => e.GetDisplayName()).ToList();
        }

        /// <summary>
        /// Finds the endpoint by name, or takes the text as an address, and fetches its sign-in
        /// addresses.
        /// </summary>
        public static async Task<PelbenorMicroEndPoint> Lookup(string nameOrURL)
        {
            var endPoint = PlatformSettings.ReadFile().EndPoints.FirstOrDefault(e => string.Equals(e.GetDisplayName(), nameOrURL?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (endPoint == null && Uri.TryCreate(nameOrURL?.Trim(), UriKind.Absolute, out Uri uri) && uri.Scheme.StartsWith("http"))
            {
                endPoint = new PelbenorMicroEndPoint { URL = uri.ToString().TrimEnd('/') };
            }
            if (endPoint == null)
            {
                throw new Exception($"Ukjent endepunkt \"{nameOrURL}\"");
            }

            using (var client = new HttpClient())
            {
                var disco = await client.GetDiscoveryDocumentAsync(string.IsNullOrWhiteSpace(endPoint.Authority) ? endPoint.URL : endPoint.Authority);
                if (disco.IsError)
                {
                    throw new Exception($"Kunne ikke hente påloggingsinformasjon for endepunkt {endPoint.GetDisplayName()}. {disco.Error}");
                }
                endPoint.AuthorizationEndPoint = disco.AuthorizeEndpoint;
                endPoint.TokenEndPoint = disco.TokenEndpoint;
            }
            return endPoint;
        }
    }

    /// <summary>The same endpoint under the platform's product name (Alridor).</summary>
    public class AlriDorEndPoint : PelbenorMicroEndPoint
    {
    }
}
