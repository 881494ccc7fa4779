/*
 * One product entry for validation, written by hand as a JSON object with the keys in a fixed
 * order: serialCode, componentIDs, macAddress, detail. Strings are quoted with DoubleQuatation and
 * are not escaped; detail is a bare JSON boolean. For example, serial "A", IDs x and y, MAC "m"
 * and detail true give {"serialCode":"A","componentIDs":["x","y"],"macAddress":"m","detail":true}.
 * ToString gives one key:value line per field.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSValidationParamProduct : IVCSJsonSerializable
    {
        public String SerialCode { get; init; }
        public Collection<string> ComponentIDs { get; init; }
        public String MacAddress { get; init; }
        public bool Detail { get; init; }

        public VCSValidationParamProduct(String serialCode, Collection<string> componenetIDs, String macAddress, bool detail)
        {
            SerialCode = serialCode;
            ComponentIDs = componenetIDs;
            MacAddress = macAddress;
            Detail = detail;
        }

        public String ToJsonString()
        {
            String jsonStr = "{";

            jsonStr += VCSStringExtension.DoubleQuatation("serialCode") + ":" +
                VCSStringExtension.DoubleQuatation(SerialCode);

            jsonStr += "," + VCSStringExtension.DoubleQuatation("componentIDs") + ":";
            // Each ID is quoted and joined by commas; an empty collection gives [].
            jsonStr += "[" +
                String.Join(",", ComponentIDs.Select((item) =>
                {
                    return VCSStringExtension.DoubleQuatation(item);
                }))
                + "]";

            jsonStr += "," + VCSStringExtension.DoubleQuatation("macAddress") + ":" +
                VCSStringExtension.DoubleQuatation(MacAddress);
            jsonStr += "," + VCSStringExtension.DoubleQuatation("detail") + ":" +
                (Detail ? "true" : "false");

            jsonStr += "}";
            return jsonStr;
        }

        public override string ToString()
        {
            return "" +
                "serialCode:" + SerialCode + "\n" +
                "componentIDs:" + String.Join(",", ComponentIDs) + "\n" +
                "macAddress:" + MacAddress + "\n" +
                "detail:" + Detail.ToString() + "\n";
        }
    }
}
