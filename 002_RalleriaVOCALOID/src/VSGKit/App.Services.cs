using System.Collections.Generic;
using System.Windows;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSGKit;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// The services part of the standalone start and end: the consent to data
    /// use and the usage events, the launch checks for updates of the program and of the voice
    /// banks, and the activation validation of the installed products.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Once the modules are ready (the key store made, the service clients set up by
        /// InitializeModule): asks for the consent to data use once and sends the start event,
        /// runs the launch checks (each skipped when the setting turns it off) and validates the
        /// activation of the installed products.
        /// </summary>
        public static void StartServices(Window owner)
        {
            AnalyticsController.AskDataUseOnce(owner);
            AnalyticsController.Instance.SendInitialization();

            var appVersionManager = new VSGAppVersionManager
            {
                AppName = WebConfig.AppVersion.AppName,
                AppVersionCheckOnLaunchingFromPreference = VSGMain.ReadCheckForUpdatesOnLaunching,
                WriteAppVersionCheckOnLaunchingToPreference = VSGMain.WriteCheckForUpdatesOnLaunching,
            };
            appVersionManager.ExecuteAppVersionCheck(VSGAppVersionManager.CheckType.Launch, owner, VSGMain.CurrentLang());

            var voiceBanks = new List<VoiceBank>();
            if (DatabaseManager is { } databaseManager)
            {
                var num = databaseManager.GetNumVoiceBanks(VDMVoiceBankType.Dnn);
                for (ulong i = 0; i < num; i++)
                {
                    if (databaseManager.GetVoiceBankByIndex(i, VDMVoiceBankType.Dnn) is { } voiceBank)
                    {
                        voiceBanks.Add(voiceBank);
                    }
                }
            }
            var voiceBankVersionManager = new VSGVoiceBankVersionManager(voiceBanks)
            {
                VoiceBankVersionCheckOnLaunchingFromPreference = VSGMain.ReadCheckForUpdatesOnLaunching,
            };
            voiceBankVersionManager.ExecuteVoiceBankVersionCheck(VSGVoiceBankVersionManager.CheckType.Launch, owner);

            new VSGActivationManager().ExecuteValidation(owner);
        }

        /// <summary>
        /// At the end of a standalone run: the end event.
        /// </summary>
        public static void EndServices()
        {
            AnalyticsController.Instance.SendTermination();
        }
    }
}
