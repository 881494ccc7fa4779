using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Ralleria.VOCALOID.WebConfig
{
    /// <summary>
    /// Addresses of the content service and the analytics endpoint, and the service
    /// credentials, read from "services.json" in the user settings folder (the activation
    /// address is fixed in VSGMain; no setting moves it). Each address has the built-in one as
    /// its default, so a run points at another machine by writing the file; credentials have no
    /// default, so without the file no authenticated request is sent.
    /// </summary>
    public class ServiceSettings
    {
        public const string FileName = "services.json";

        [JsonProperty("contentServiceUrl")]
        public string ContentServiceUrl { get; set; } = "https://api.content-service.example/api/v2";

        [JsonProperty("analyticsEndpointUrl")]
        public string AnalyticsEndpointUrl { get; set; } = GoogleAnalytics.EndPointUrl.AbsoluteUri;

        /// <summary>
        /// Keyed by the name of a DSE credential type ("Server", "Activation", "GA", "GASandbox").
        /// </summary>
        [JsonProperty("credentials")]
        public Dictionary<string, ServiceCredential> Credentials { get; set; } = new Dictionary<string, ServiceCredential>();

        private static ServiceSettings shared;

        /// <summary>
        /// Read once from the settings folder; a missing file gives the defaults.
        /// </summary>
        public static ServiceSettings Shared
        {
            get
            {
                if (shared == null)
                {
                    shared = Load(Path.Combine(PathResource.DirectoryPath.UserSettings, FileName));
                }
                return shared;
            }
        }

        /// <summary>
        /// A missing file gives the defaults; a file that is not valid JSON throws, so a broken
        /// setting is not silently replaced.
        /// </summary>
        public static ServiceSettings Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new ServiceSettings();
            }
            return Parse(File.ReadAllText(path));
        }

        public static ServiceSettings Parse(string json)
        {
            var settings = JsonConvert.DeserializeObject<ServiceSettings>(json) ?? new ServiceSettings();
            settings.Credentials ??= new Dictionary<string, ServiceCredential>();
            return settings;
        }
    }

    public class ServiceCredential
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
