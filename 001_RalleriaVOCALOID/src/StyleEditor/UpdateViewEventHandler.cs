/*
 * View update callback for the style editor, with flags plus optional observer and extra data.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public delegate void UpdateViewEventHandler(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null);
}
