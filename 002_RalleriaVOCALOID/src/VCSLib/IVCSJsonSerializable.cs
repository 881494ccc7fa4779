/*
 * Implementers inside this assembly render themselves as a JSON string.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    internal interface IVCSJsonSerializable
    {
        string ToJsonString();
    }
}
