using System.Collections.Generic;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Buffers the selection events of a list so that the mouse-up that ends a selecting click (or
    /// a drag that moved the selection) is not taken as a second click, while a click on the item
    /// that is already selected, which raises no selection event, is.
    /// </summary>
    public class ClickEventController
    {
        private readonly List<int> selectEvents = new List<int>();

        /// <summary>
        /// Records the index that a selection change has just selected.
        /// </summary>
        public void AppendSelectEvent(int selectedIndex)
        {
            selectEvents.Add(selectedIndex);
        }

        /// <summary>
        /// Tells whether a click (mouse-up) on the list at the current selection counts as a click
        /// of its own. The buffered selection events are used up by the call. A click whose index
        /// was selected by a buffered event belongs to that selection and does not count; nor does
        /// a click with nothing selected (index below 0).
        /// </summary>
        public bool ValidClickEvent(int selectedIndex)
        {
            var selectedByEvent = selectEvents.Contains(selectedIndex);
            selectEvents.Clear();
            if (selectedIndex < 0)
            {
                return false;
            }
            return !selectedByEvent;
        }
    }
}
