/*
 * SingingSkill is the record that LuaManager builds and searches; JsonParseSingingSkill maps the
 * JSON keys name, pluginID, genres and timing for deserialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralleria.VOCALOID
{
    public class SingingSkill
    {
        public string Name { get; set; }
        public string PluginID { get; set; }
        public List<string> GenreTags { get; private set; } = new List<string>();
        public TimingType Timing { get; set; } = TimingType.Rendering;
        public string LuaFilePath { get; set; }
    }

    public class JsonParseSingingSkill
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("pluginID")]
        public string PluginID { get; set; }
        [JsonProperty("genres")]
        public List<string> GenreTags { get; private set; } = new List<string>();
        /// <summary>
        /// Stays -1 when the key is absent, and LuaManager turns that into Rendering, as it does
        /// every value except 1.
        /// </summary>
        [JsonProperty("timing")]
        public int Timing { get; set; } = -1;
    }
}
