/*
 * Sets up the shared content-server and activation API clients with base URLs, timeouts and
 * user-agent names. Converts the install list between JSON and a dictionary of string to bool,
 * picks the content language from the current culture, and reads or saves two launch preferences.
 * Initialize applies the content-server timeout through UpdateAPIServerTimeout, which can be
 * called again whenever the timeout setting changes.
 */
using System;
using System.Collections.Generic;
using Ralleria.VOCALOID.VCSLib;
using Newtonsoft.Json;

namespace Ralleria.VOCALOID.VSGKit
{
    public static class VSGMain {
        /// <summary>
        /// 各種初期化を行います。
        /// </summary>
        public static void Initialize()
        {
            // The user agent becomes "vocaloid editor/" plus the version, for example "vocaloid
            // editor/1.2.3".
            var versionStr = VSGExtensions.DisplayDescription(VSGAppVersionManager.AppVersion());
            var appName = "vocaloid editor/" + versionStr;
            // Falls back to "Unknown Host" when there is no plugin controller or it reports no
            // host name.
            var hostName = App.PluginController?.VSTHostName ?? "Unknown Host";

            VCSServerAPI server = VCSServerAPI.Shared();
            VCSActivationAPI activateAPI = VCSActivationAPI.Shared();
            // The content service address is a setting (the example host by default), so a run
            // can point it at another machine; the activation address stays fixed.
            server.BaseURL = WebConfig.ServiceSettings.Shared.ContentServiceUrl;
            activateAPI.BaseURL = "https://activate.content-service.example/activation";

            // The content server takes its timeout from the user setting, while activation uses a
            // fixed five seconds.
            UpdateAPIServerTimeout();

            server.UserAgentAppName = appName;
            server.UserAgentSubAppName = hostName;
            activateAPI.Timeout = TimeSpan.FromSeconds(5);
            activateAPI.UserAgentAppName = appName;
            activateAPI.UserAgentSubAppName = hostName;
        }

        public static Dictionary<string, bool> ContentInstallListJSONToDic(string jsonstring)
        {
            // Null or empty input, like a JSON null literal, yields an empty dictionary, so
            // callers never receive null.
            if (string.IsNullOrEmpty(jsonstring))
            {
                return new();
            }

            var dic = JsonConvert.DeserializeObject<Dictionary<string, bool>>(jsonstring);
            if (dic == null)
            {
                return new();
            }
            return dic;
        }
        public static string ContentInstallListDicToJSON(Dictionary<string,bool> dictionary)
        {
            // A null dictionary gives an empty string, which ContentInstallListJSONToDic turns
            // back into an empty dictionary.
            if (dictionary == null)
            {
                return string.Empty;
            }

            var json = JsonConvert.SerializeObject(dictionary);
            if (json == null)
            {
                return string.Empty;
            }
            return json;
        }

        /// <summary>
        /// Japanese for a Japanese culture, English otherwise (the language of the update page
        /// and of the news).
        /// </summary>
        public static VCSLang CurrentLang()
        {
            // Compares the whole culture name as an exact string, and any other name selects
            // English.
            return System.Globalization.CultureInfo.CurrentCulture.Name == App.CultureKindEnum.Japanese.GetItemName()
                ? VCSLang.JP
                : VCSLang.EN;
        }

        public static bool ReadCheckForUpdatesOnLaunching()
        {
            return UserSettings.Instance.CheckForUpdatesOnLaunching;
        }

        /// <summary>
        /// The setting is saved right after it is registered, so the change persists at once.
        /// </summary>
        public static void WriteCheckForUpdatesOnLaunching(bool value)
        {
            UserSettings.Instance.RegisterCheckForUpdatesOnLaunching(value);
            UserSettings.Instance.Save();
        }

        public static bool ReadShowHomeOnLaunching()
        {
            return UserSettings.Instance.ShowHomeOnLaunching;
        }

        public static void WriteShowHomeOnLaunching(bool value)
        {
            UserSettings.Instance.RegisterShowHomeOnLaunching(value);
            UserSettings.Instance.Save();
        }

        public static void UpdateAPIServerTimeout()
        {
            // ApiTimeout is read as seconds and changes only the content server, not the
            // activation client.
            VCSServerAPI.Shared().Timeout = TimeSpan.FromSeconds(UserSettings.Instance.ApiTimeout);
        }
    }
}
