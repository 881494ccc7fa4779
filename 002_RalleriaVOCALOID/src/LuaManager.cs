/*
 * Loads singing-skill descriptions from JSON files in the system and user resource directories
 * into SingingSkillList, pairing each with a .lua script beside its JSON file, and finds the three
 * robot-voice scripts. The constructor runs both loaders and throws ApplicationException if either
 * fails. A constructed instance has therefore seen the system singing-skill directory and every
 * robot-voice script exist at that moment. Lookups match on PluginID and take the first match, and
 * the Set methods copy the matched skill's script path or timing onto a singing-skill effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Ralleria.VOCALOID.PathResource;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public class LuaManager
    {
        private static readonly string jsonStr = ".json";
        private static readonly string luaStr = ".lua";

        /// <summary>
        /// HasDefaultSingingSkillFiles requires both this GUID's .lua and .json files in the system
        /// primary singing-skill directory.
        /// </summary>
        public static readonly string DefaultSingingSkillGuid = "75F04D2B-D8E4-44b8-939B-41CD101E08FD";
        /// <summary>
        /// The position in this list is the index GetRobotVoiceScriptPath reads with (int)mode, so
        /// reordering changes which script each mode gets.
        /// </summary>
        private static readonly List<string> RobotVoiceGuidList = new List<string>()
        {
            "ROBOTHAD-D8E4-44b8-939B-41CD101E08FD",
            "ROBOTNML-D8E4-44b8-939B-41CD101E08FD",
            "ROBOTSFT-D8E4-44b8-939B-41CD101E08FD"
        };

        public List<SingingSkill> SingingSkillList { get; private set; } = new List<SingingSkill>();
        private readonly List<string> robotVoiceLuaPathList = new List<string>();

        public LuaManager()
        {
            if (!this.ReadSingingSkillFiles())
            {
                throw new ApplicationException("failed to read singing skill files");
            }

            if (!this.InitializeForRobotVoice())
            {
                throw new ApplicationException("ロボットボイスのための初期化に失敗した");
            }
        }

        public SingingSkill? GetSingingSkillByPluginID(string pluginID)
        {
            if (this.SingingSkillList == null)
            {
                return null;
            }

            // With duplicate plugin IDs the first skill wins, which follows the directory scan
            // order from GetJsonFilePaths.
            return SingingSkillList.FirstOrDefault(singingSkill => singingSkill.PluginID == pluginID);
        }

        public bool HasDefaultSingingSkillFiles()
        {
            try
            {
                string singingSkillDirPath = ResourceType.SingingSkill.SystemPrimaryPath();

                return File.Exists(Path.Combine(singingSkillDirPath, DefaultSingingSkillGuid + luaStr))
                    && File.Exists(Path.Combine(singingSkillDirPath, DefaultSingingSkillGuid + jsonStr));
            }
            catch
            {
                // Any exception while resolving the directory or checking the files is reported as
                // missing files instead of being passed on.
                return false;
            }
        }

        /// <summary>
        /// The return value says whether the check completed, and the out flag carries the answer.
        /// It returns false for empty inputs, or when a null skill, an empty name, a null tag list
        /// or an empty tag comes before a match. Same-named skills are all searched. E.g. name "A"
        /// with tags ["pop", ""] and tag "rock" returns false at the empty tag, while tags ["pop"]
        /// return true with the flag false.
        /// </summary>
        public bool HasSelectedGanreTag(string? singingSkillName, string? selectedGenreTag, out bool hasSelectedGenreTag)
        {
            hasSelectedGenreTag = false;

            if (string.IsNullOrEmpty(singingSkillName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(selectedGenreTag))
            {
                return false;
            }

            foreach (var singingSkill in this.SingingSkillList)
            {
                if (singingSkill == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(singingSkill.Name))
                {
                    return false;
                }

                if (singingSkillName == singingSkill.Name)
                {
                    if (singingSkill.GenreTags == null)
                    {
                        return false;
                    }

                    foreach (var genreTag in singingSkill.GenreTags)
                    {
                        if (string.IsNullOrEmpty(genreTag))
                        {
                            return false;
                        }

                        if (selectedGenreTag == genreTag)
                        {
                            hasSelectedGenreTag = true;

                            return true;
                        }
                    }
                }
            }

            return true;
        }

        public string? GetSingingSkillNameByPluginID(string? pluginID)
        {
            if (string.IsNullOrEmpty(pluginID))
            {
                return null;
            }

            // Scanning stops with null at the first null entry or empty PluginID, even if a later
            // entry would match; a matching skill with an empty name also gives null.
            foreach (var singingSkill in this.SingingSkillList)
            {
                if (singingSkill == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(singingSkill.PluginID))
                {
                    return null;
                }

                if (pluginID == singingSkill.PluginID)
                {
                    return string.IsNullOrEmpty(singingSkill.Name) ? null : singingSkill.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when the effect or its plugin ID is missing, when no skill matches, or
        /// when the matched non-empty script path points to a missing file; in those cases the
        /// effect's path is left as it was.
        /// </summary>
        public bool SetScriptFilePathToMidiEffectSingingSkill(WIVSMSingingSkillEffect? singingSkillEffect)
        {
            if (singingSkillEffect == null)
            {
                return false;
            }

            string? pluginID = singingSkillEffect.PluginID;
            if (string.IsNullOrEmpty(pluginID))
            {
                return false;
            }

            SingingSkill? matcher = SingingSkillList.FirstOrDefault(singingSkill => singingSkill.PluginID == pluginID);
            if (matcher == null)
            {
                return false;
            }

            // Only a differing path is written; an empty path skips the file check and is stored
            // as an empty string.
            if (singingSkillEffect.ScriptFilePath != matcher.LuaFilePath)
            {
                if (!string.IsNullOrEmpty(matcher.LuaFilePath))
                {
                    if (!File.Exists(matcher.LuaFilePath))
                    {
                        return false;
                    }
                }

                singingSkillEffect.ScriptFilePath = matcher.LuaFilePath ?? string.Empty;
            }

            return true;
        }

        public bool SetTimingToMidiEffectSingingSkill(WIVSMSingingSkillEffect? singingSkillEffect)
        {
            if (singingSkillEffect == null)
            {
                return false;
            }

            string? pluginID = singingSkillEffect.PluginID;
            if (string.IsNullOrEmpty(pluginID))
            {
                return false;
            }

            var matcher = this.SingingSkillList.FirstOrDefault(singingSkill => singingSkill.PluginID == pluginID);
            // A plugin ID with no matching skill still counts as success and resets the timing to
            // Undefined; only an unrecognised TimingType returns false, leaving the timing
            // unchanged.
            if (matcher != null)
            {
                switch (matcher.Timing)
                {
                    case TimingType.Commit:
                        if (singingSkillEffect.Timing != VSMMidiEffectTiming.BeforeCommitting)
                        {
                            singingSkillEffect.Timing = VSMMidiEffectTiming.BeforeCommitting;
                        }
                        break;

                    case TimingType.Rendering:
                        if (singingSkillEffect.Timing != VSMMidiEffectTiming.BeforeRendering)
                        {
                            singingSkillEffect.Timing = VSMMidiEffectTiming.BeforeRendering;
                        }
                        break;

                    default:
                        return false;
                }
            }
            else
            {
                singingSkillEffect.Timing = VSMMidiEffectTiming.Undefined;
            }

            return true;
        }

        public bool ReadSingingSkillFiles()
        {
            // Clearing first means a failure leaves the list empty rather than holding the
            // previous load; files that fail to parse are skipped without failing the whole read.
            this.SingingSkillList.Clear();

            var jsonFilePathList = this.GetJsonFilePaths();
            if (jsonFilePathList == null)
            {
                return false;
            }

            foreach (string jsonFilePath in jsonFilePathList)
            {
                if (!string.IsNullOrEmpty(jsonFilePath))
                {
                    SingingSkill? singingSkill = this.GetSingingSkill(jsonFilePath);
                    if (singingSkill != null)
                    {
                        this.SingingSkillList.Add(singingSkill);
                    }
                }
            }

            return true;
        }

        public bool HasRobotVoiceLuaFiles()
        {
            if (robotVoiceLuaPathList == null)
            {
                return false;
            }

            // Existence is checked again at call time, so this turns false if a script found
            // during construction has since been removed.
            foreach (string path in this.robotVoiceLuaPathList)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                if (!File.Exists(path))
                {
                    return false;
                }
            }

            return true;
        }

        public string GetRobotVoiceScriptPath(VSMRobotVoiceMode mode)
        {
            // A mode value outside the list's three positions makes the List indexer throw
            // ArgumentOutOfRangeException.
            return this.robotVoiceLuaPathList[(int)mode];
        }

        private List<string>? GetJsonFilePaths()
        {
            List<string> jsonFilePathList = new List<string>();

            string singingSkillResourceDir = ResourceType.SingingSkill.SystemPrimaryPath();
            // Without the system primary directory no list is returned, which makes
            // ReadSingingSkillFiles fail, and the constructor with it.
            if (!Directory.Exists(singingSkillResourceDir))
            {
                return null;
            }

            // Union drops repeated directory strings, so a directory listed twice is scanned once.
            // The order is system primary, user primary, system extras, then user extras, and that
            // order decides which duplicate plugin ID wins.
            string[] targetPaths = new string[] { singingSkillResourceDir, ResourceType.SingingSkill.UserPrimaryPath() }
                .Union(ResourceType.SingingSkill.SystemExtraPaths()).Union(ResourceType.SingingSkill.UserExtraPaths()).ToArray();
            foreach (string targetPath in targetPaths)
            {
                if (!Directory.Exists(targetPath))
                {
                    continue;
                }

                // Only .json files directly inside each directory are taken; subdirectories are
                // not searched.
                foreach (string realPath in Directory.GetFiles(targetPath, "*" + jsonStr, System.IO.SearchOption.TopDirectoryOnly))
                {
                    if (string.IsNullOrEmpty(realPath))
                    {
                        return null;
                    }

                    jsonFilePathList.Add(realPath);
                }
            }

            return jsonFilePathList;
        }

        private SingingSkill? GetSingingSkill(string jsonFilePath)
        {
            // check parameter
            if (string.IsNullOrEmpty(jsonFilePath))
            {
                return null;
            }

            // クラッシュ対策
            if (!File.Exists(jsonFilePath))
            {
                return null;
            }

            string jsonParam = File.ReadAllText(jsonFilePath);
            if (string.IsNullOrEmpty(jsonParam))
            {
                return null;
            }

            JsonParseSingingSkill? parseSingingSkill;
            // Malformed JSON yields null so the file is skipped; an I/O error from ReadAllText
            // above is not caught here and reaches the caller.
            try
            {
                parseSingingSkill = JsonConvert.DeserializeObject<JsonParseSingingSkill>(jsonParam);
            }
            catch (JsonException)
            {
                return null;
            }

            if (parseSingingSkill == null)
            {
                return null;
            }

            SingingSkill singingSkill = new SingingSkill();

            if (string.IsNullOrEmpty(parseSingingSkill.Name))
            {
                return null;
            }

            singingSkill.Name = parseSingingSkill.Name;

            if (string.IsNullOrEmpty(parseSingingSkill.PluginID))
            {
                return null;
            }

            singingSkill.PluginID = parseSingingSkill.PluginID;

            // A null tag list rejects the file, while an empty list is accepted.
            if (parseSingingSkill.GenreTags == null)
            {
                return null;
            }

            singingSkill.GenreTags.AddRange(parseSingingSkill.GenreTags);

            // Only timing 1 selects Commit; 0, the default -1 for a missing key, and any other
            // number select Rendering.
            if (parseSingingSkill.Timing == 1)
            {
                singingSkill.Timing = TimingType.Commit;
            }
            else
            {
                // かならすデフォルトが適用されるように
                singingSkill.Timing = TimingType.Rendering;
            }

            // The script is taken to sit beside the JSON file with the same base name, e.g. X.json
            // becomes X.lua; every ".json" in the path is replaced.
            singingSkill.LuaFilePath = jsonFilePath.Replace(jsonStr, luaStr, StringComparison.InvariantCulture);

            return singingSkill;
        }

        /// <summary>
        /// All three robot-voice scripts must exist in the system primary robot-voice directory;
        /// the first missing one fails initialization, and the constructor then throws.
        /// </summary>
        private bool InitializeForRobotVoice()
        {
            string robotVoiceResourceDir = ResourceType.RobotVoice.SystemPrimaryPath();
            if (!Directory.Exists(robotVoiceResourceDir))
            {
                return false;
            }

            this.robotVoiceLuaPathList.Clear();
            foreach (string guid in RobotVoiceGuidList)
            {
                string path = Path.Combine(robotVoiceResourceDir, guid) + luaStr;
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                if (!File.Exists(path))
                {
                    return false;
                }

                this.robotVoiceLuaPathList.Add(path);
            }

            return true;
        }
    }
}
