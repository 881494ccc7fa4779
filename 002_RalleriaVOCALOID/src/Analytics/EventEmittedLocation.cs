/*
 * Lists where an event was emitted, each location with a string key.
 */
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.Analytics
{
    using static EnumExtension;

    public enum EventEmittedLocation
    {
        [ItemName("musicalEditor")] MusicalEditor,
        [ItemName("partInspector")] PartInspector,
    }
}
