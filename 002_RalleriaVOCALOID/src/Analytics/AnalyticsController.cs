using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralleria.VOCALOID.DSE;
using Ralleria.VOCALOID.VMM;

namespace Ralleria.VOCALOID.Analytics
{
    using static EnumExtension;

    /// <summary>
    /// Forms the usage events of the program (actions with their dimensions and metrics) and
    /// posts them to the analytics endpoint. Nothing is formed or sent unless the user allowed data
    /// use, which gives the client id; revoking the consent clears the id.
    /// </summary>
    public class AnalyticsController
    {
        private static AnalyticsController instance;

        /// <summary>
        /// Sends with the user's client id, the analytics key of the build (the sandbox key in a
        /// debug build) and the endpoint of the service settings.
        /// </summary>
        public static AnalyticsController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AnalyticsController(
                        () => WebConfig.ServiceSettings.Shared,
                        () => UserSettings.Instance.AnalyticsClientId,
                        () => App.DSEManager?.GetCredential(
#if DEBUG
                            DSECredentialType.GASandbox
#else
                            DSECredentialType.GA
#endif
                            ));
                }
                return instance;
            }
        }

        private static readonly HttpClient client = new HttpClient { Timeout = WebConfig.GoogleAnalytics.DefaultTimeout };

        private readonly Func<WebConfig.ServiceSettings> settings;
        private readonly Func<string> clientId;
        private readonly Func<Credential> credential;

        public AnalyticsController(Func<WebConfig.ServiceSettings> settings, Func<string> clientId, Func<Credential> credential)
        {
            this.settings = settings;
            this.clientId = clientId;
            this.credential = credential;
        }

        /// <summary>
        /// The user's consent: true while a client id is held.
        /// </summary>
        public static bool IsEnabled => !string.IsNullOrEmpty(UserSettings.Instance.AnalyticsClientId);

        public static void AssignNewClientId()
        {
            UserSettings.Instance.RegisterAnalyticsClientId(Guid.NewGuid().ToString());
            UserSettings.Instance.Save();
        }

        public static void RevokeClientId()
        {
            UserSettings.Instance.RegisterAnalyticsClientId(string.Empty);
            UserSettings.Instance.Save();
        }

        /// <summary>
        /// Asks for the consent once (the data use dialog); allowing it assigns the client id.
        /// </summary>
        public static void AskDataUseOnce(System.Windows.Window owner)
        {
            if (UserSettings.Instance.DataUseAsked)
            {
                return;
            }
            var dialog = new DataUseDlg();
            if (owner != null && owner.IsVisible)
            {
                dialog.Owner = owner;
            }
            if (dialog.ShowDialog() == true)
            {
                AssignNewClientId();
            }
            UserSettings.Instance.RegisterDataUseAsked(true);
            UserSettings.Instance.Save();
        }

        #region events

        public void SendInitialization()
        {
            Send(Event(AnalyticsAction.Initialization, new[]
            {
                Dimension(AnalyticsCustomDimension.Dimension.SystemVersion, SystemStatus.SystemVersion),
                Dimension(AnalyticsCustomDimension.Dimension.Host, SystemStatus.HostName),
                Dimension(AnalyticsCustomDimension.Dimension.PluginExtension, SystemStatus.AddOnApp.GetItemName()),
                Dimension(AnalyticsCustomDimension.Dimension.AppVersion, SystemStatus.AppVersion),
                Dimension(AnalyticsCustomDimension.Dimension.Language, SystemStatus.SystemLanguageCode),
                Dimension(AnalyticsCustomDimension.Dimension.Region, SystemStatus.SystemCountryCode),
                Dimension(AnalyticsCustomDimension.Dimension.AppMode, App.PluginController == null ? WebConfig.UserAgent.SubAppNameStandalone : SystemStatus.HostName),
            }, new[]
            {
                Metric(AnalyticsCustomMetric.Metric.InstallationDate, InstallationDate()),
                Metric(AnalyticsCustomMetric.Metric.Uptime, UptimeSeconds()),
            }));
        }

        public void SendTermination()
        {
            Send(Event(AnalyticsAction.Termination, null, new[] { Metric(AnalyticsCustomMetric.Metric.Uptime, UptimeSeconds()) }));
        }

        public void SendCloseProject(int trackCount, int partCount)
        {
            Send(Event(AnalyticsAction.CloseProject, null, new[]
            {
                Metric(AnalyticsCustomMetric.Metric.TrackCount, trackCount),
                Metric(AnalyticsCustomMetric.Metric.PartCount, partCount),
            }));
        }

        public void SendUsedVoicebanks(IEnumerable<string> voiceBankNames)
        {
            SendPerVoiceBank(AnalyticsAction.UsedVoicebanks, voiceBankNames);
        }

        public void SendUsedVoiceChangerTargets(IEnumerable<string> voiceBankNames)
        {
            SendPerVoiceBank(AnalyticsAction.UsedVoiceChangerTargets, voiceBankNames);
        }

        public void SendUsedTakes(IEnumerable<TakeContext> takes)
        {
            SendPerVoiceBank(AnalyticsAction.UsedTakes, takes?.Select(take => take.VoiceBank?.Name));
        }

        public void SendVariousPartAudioEffects(bool isVarious)
        {
            Send(Event(AnalyticsAction.VariousPartEffect, new[] { Dimension(AnalyticsCustomDimension.Dimension.Choice, isVarious ? "true" : "false") }, null));
        }

        public void SendEditedAir(IEnumerable<string> voiceBankNames)
        {
            SendPerVoiceBank(AnalyticsAction.EditedAir, voiceBankNames);
        }

        public void SendUsedExtendedAir670()
        {
            Send(Event(AnalyticsAction.UsedExtendedAir670, null, null));
        }

        public void SendEditedCharacter(IEnumerable<string> voiceBankNames)
        {
            SendPerVoiceBank(AnalyticsAction.EditedCharacter, voiceBankNames);
        }

        public void SendEditedExpression(IEnumerable<string> voiceBankNames)
        {
            SendPerVoiceBank(AnalyticsAction.EditedExpression, voiceBankNames);
        }

        public void SendEditedVowelTiming(EditedVowelTimingContext context)
        {
            if (context == null)
            {
                return;
            }
            SendPerVoiceBank(AnalyticsAction.EditedVowelTiming, new[] { context.VoiceBank?.Name });
        }

        public void SendPastedMedia(Clip clip)
        {
            if (clip == null)
            {
                return;
            }
            Send(Event(AnalyticsAction.PasteMedia, new[] { Dimension(AnalyticsCustomDimension.Dimension.Choice, clip.PartType.ToString()) }, null));
        }

        public void SendExecuteCommand(string commandName)
        {
            if (string.IsNullOrEmpty(commandName))
            {
                return;
            }
            Send(Event(AnalyticsAction.ExecuteCommand, new[] { Dimension(AnalyticsCustomDimension.Dimension.Choice, commandName) }, null));
        }

        public void SendChangeStylePreset(AnalyticsEventLocation location, string voiceBankName, string stylePresetName)
        {
            Send(Event(AnalyticsAction.ChangeStylePreset, new[]
            {
                Dimension(AnalyticsCustomDimension.Dimension.VoiceBankName, voiceBankName),
                Dimension(AnalyticsCustomDimension.Dimension.StylePresetName, stylePresetName),
                Dimension(AnalyticsCustomDimension.Dimension.PreferenceStylePresetChangeMode, UserSettings.Instance.StylePresetChangeMode.GetItemName()),
            }, null, new Dictionary<string, object> { { "location", location.GetItemName() } }));
        }

        public void SendConfirmStylePresetReplacement(bool confirmed)
        {
            Send(Event(AnalyticsAction.ConfirmDialog, new[]
            {
                Dimension(AnalyticsCustomDimension.Dimension.DialogName, "style_preset_replacement"),
                Dimension(AnalyticsCustomDimension.Dimension.Choice, confirmed ? "yes" : "no"),
                Dimension(AnalyticsCustomDimension.Dimension.PreferenceStylePresetChangeMode, UserSettings.Instance.StylePresetChangeMode.GetItemName()),
            }, null));
        }

        #endregion

        /// <summary>
        /// One event per distinct, non-empty voice bank name.
        /// </summary>
        private void SendPerVoiceBank(AnalyticsAction action, IEnumerable<string> voiceBankNames)
        {
            if (voiceBankNames == null)
            {
                return;
            }
            var events = voiceBankNames.Where(name => !string.IsNullOrEmpty(name)).Distinct()
                .Select(name => Event(action, new[] { Dimension(AnalyticsCustomDimension.Dimension.VoiceBankName, name) }, null))
                .ToArray();
            Send(events);
        }

        private static AnalyticsCustomDimension Dimension(AnalyticsCustomDimension.Dimension dimension, string value)
        {
            return new AnalyticsCustomDimension { CustomDimension = dimension, Value = value ?? string.Empty };
        }

        private static AnalyticsCustomMetric Metric(AnalyticsCustomMetric.Metric metric, int value)
        {
            return new AnalyticsCustomMetric { CustomMetric = metric, Value = value };
        }

        /// <summary>
        /// The event takes the report key of the action as its name, and the report keys of its
        /// dimensions and metrics as parameter names (the place of a style change, which has no
        /// dimension, goes as "location"), with the program's host name as "hostname".
        /// </summary>
        private static object Event(AnalyticsAction action, IEnumerable<IAnalyticsCustomDimension> dimensions, IEnumerable<IAnalyticsCustomMetric> metrics, IDictionary<string, object> extra = null)
        {
            var parameters = new Dictionary<string, object>(extra ?? new Dictionary<string, object>()) { ["hostname"] = WebConfig.GoogleAnalytics.HostName };
            foreach (var dimension in dimensions ?? Enumerable.Empty<IAnalyticsCustomDimension>())
            {
                parameters[dimension.Name] = dimension.Value;
            }
            foreach (var metric in metrics ?? Enumerable.Empty<IAnalyticsCustomMetric>())
            {
                parameters[metric.Name] = metric.Value;
            }
            return new { name = action.GetItemName(), @params = parameters };
        }

        /// <summary>
        /// Without the user's consent (no client id) nothing is sent. Events go
        /// in batches of at most the service's maximum, each posted to the endpoint of the service
        /// settings with the key's measurement id and secret as query parameters. The posts run
        /// off the caller's thread and a failed one is dropped.
        /// </summary>
        private void Send(params object[] events)
        {
            string id = clientId?.Invoke();
            if (string.IsNullOrEmpty(id) || events == null || events.Length == 0)
            {
                return;
            }
            var key = credential?.Invoke();
            Uri endpoint;
            try
            {
                endpoint = new Uri(settings().AnalyticsEndpointUrl + "?measurement_id=" + Uri.EscapeDataString(key?.Name ?? string.Empty) + "&api_secret=" + Uri.EscapeDataString(key?.Value ?? string.Empty));
            }
            catch (Exception)
            {
                return;
            }
            for (int start = 0; start < events.Length; start += WebConfig.GoogleAnalytics.MaxEvents)
            {
                var body = JsonConvert.SerializeObject(new { client_id = id, events = events.Skip(start).Take(WebConfig.GoogleAnalytics.MaxEvents).ToArray() });
                Task.Run(async () =>
                {
                    try
                    {
                        using var response = await client.PostAsync(endpoint, new StringContent(body, Encoding.UTF8, "application/json"));
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        private static int UptimeSeconds()
        {
            return (int)(SystemStatus.Instance.Uptime / 1000.0);
        }

        /// <summary>
        /// The date the program was installed (the creation date of its executable) as yyyyMMdd.
        /// </summary>
        private static int InstallationDate()
        {
            try
            {
                var path = Environment.ProcessPath;
                if (string.IsNullOrEmpty(path))
                {
                    return 0;
                }
                return int.Parse(File.GetCreationTime(path).ToString("yyyyMMdd", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
