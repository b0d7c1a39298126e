using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pelbenor.BizFactory;

namespace Pelbenor.Platform
{
    /// <summary>
    /// Sign-in settings for the web platform, kept by name in the plain JSON file PlatformSettings.json
    /// beside the program, together with the known endpoints (name and address). The company key is
    /// the V3 client's link to its web company, kept by the host.
    /// </summary>
    public class PlatformSettings
    {
        public static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlatformSettings.json");

        public string SettingName { get; set; }
        /// <summary>Name of one of the file's endpoints, or an address.</summary>
        public string EndPoint { get; set; }
        public string ClientID { get; set; }
        public string Scope { get; set; } = "AppFramework";
        /// <summary>Ports for the browser login's answer, e.g. "5757,5758"; the first free one is used.</summary>
        public string ListenPorts { get; set; }
        /// <summary>A .pfx file (relative to the settings file's folder) for the server login.</summary>
        public string CertificateFilePath { get; set; }

        [JsonIgnore]
        public string CompanyKey { get; set; }

        [JsonIgnore]
        public bool HasCertificate => !string.IsNullOrWhiteSpace(CertificateFilePath);

        public static PlatformSettings Load() => Load(null);

        public static PlatformSettings Load(string settingsName)
        {
            var settings = ReadFile().Settings.FirstOrDefault(s => s.SettingName == settingsName) ?? new PlatformSettings { SettingName = settingsName };
            settings.CompanyKey = PelbenorContextSingleton.Get().GetWebCompanyKey();
            return settings;
        }

        public void Save()
        {
            var file = ReadFile();
            file.Settings.RemoveAll(s => s.SettingName == SettingName);
            file.Settings.Add(this);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(file, Formatting.Indented));
            PelbenorContextSingleton.Get().SetWebCompanyKey(CompanyKey);
        }

        public X509Certificate2 GetCertificate()
        {
            return new X509Certificate2(Path.Combine(Path.GetDirectoryName(FilePath), CertificateFilePath));
        }

        public Task<PelbenorMicroEndPoint> GetEndPointInfo()
        {
            return PelbenorMicroEndPoint.Lookup(EndPoint);
        }

        /// <summary>0 when no ports are given, which the login takes as its default port.</summary>
        public int GetListenPort()
        {
            var ports = (ListenPorts ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            return ports.Count == 0 ? 0 : new NetworkPortHelper().GetFirstAvaliable(ports, true);
        }

        internal class SettingsFile
        {
            public List<PelbenorMicroEndPoint> EndPoints { get; set; } = new List<PelbenorMicroEndPoint>();
            public List<PlatformSettings> Settings { get; set; } = new List<PlatformSettings>();
        }

        internal static SettingsFile ReadFile()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<SettingsFile>(File.ReadAllText(FilePath)) : new SettingsFile();
        }
    }
}
