/*
 * Parameters for a content-detail request: an integer id plus a key made of serial code, component
 * id and hardware address. The key can render itself as JSON object text with snake_case field
 * names for a request body.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSContentDetailParam
    {
        public int Id { get; set; }
        public VCSContentDetailKey Key { get; set; }

        /// <summary>
        /// Defaults to id 0 and a non-null key whose three fields are empty strings.
        /// </summary>
        public VCSContentDetailParam()
        {
            Id = 0;
            Key = new VCSContentDetailKey();
        }
        /// <summary>
        /// The key is stored as given, so it may be null.
        /// </summary>
        public VCSContentDetailParam(int id, VCSContentDetailKey key)
        {
            Id = id;
            Key = key;
        }
    }

    public class VCSContentDetailKey: IVCSJsonSerializable
    {
        public string SerialCode { get; set; }
        public string ComponentId { get; set; }
        public string HWAddress { get; set; }
        
        public VCSContentDetailKey()
        {
            SerialCode = string.Empty;
            ComponentId = string.Empty;
            HWAddress = string.Empty;
        }
        public VCSContentDetailKey(string serialCode, string componentId, string hwAddress)
        {
            SerialCode = serialCode;
            ComponentId = componentId;
            HWAddress = hwAddress;
        }
        /// <summary>
        /// Builds the JSON by concatenation in the fixed order serial_code, component_id,
        /// hw_address. Each name and value passes through VCSStringExtension.DoubleQuatation and is
        /// joined with ":" and ",".
        /// </summary>
        public string  ToJsonString()
        {
            var s = "{";
            s  = s + VCSStringExtension.DoubleQuatation("serial_code") + ":" + VCSStringExtension.DoubleQuatation(SerialCode);
            s += "," + VCSStringExtension.DoubleQuatation("component_id") + ":" + VCSStringExtension.DoubleQuatation(ComponentId);
            s += "," + VCSStringExtension.DoubleQuatation("hw_address") + ":" + VCSStringExtension.DoubleQuatation(HWAddress);
            s += "}";
            return s;
        }

        /// <summary>
        /// Gives one "label:value" line per field for readable output, not JSON.
        /// </summary>
        public override string ToString()
        {
            return  "serial_code:"  + SerialCode    + "\n" +
                    "compoent_id:"  + ComponentId   + "\n" +
                    "hw_address:"   + HWAddress     + "\n";
        }
    }
}
