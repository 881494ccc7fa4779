using Ralleria.VOCALOID.VSM;

#nullable enable
using System.Collections.Generic;
using System.Linq;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Data structure to hold a VSM object which on the selection of track editor.
    /// </summary>
    public class SelectionObject
    {
        /// <summary>
        /// Type of the target VSM object.
        /// </summary>
        public SelectionObjectType Type { get; private set; }
        /// <summary>
        /// Target VSM object, when Type is Track.
        /// </summary>
        public WIVSMTrack? Track { get; private set; }
        /// <summary>
        /// Target VSM object, when Type is Part.
        /// </summary>
        public WIVSMPart? Part { get; private set; }
        /// <summary>
        /// Target VSM object, when Type is Note.
        /// </summary>
        public WIVSMNote? Note { get; private set; }

        /// <summary>
        /// Create an instance with Type=Track.
        /// </summary>
        /// <param name="track">Target VSM track object.</param>
        public SelectionObject(WIVSMTrack track)
        {
            // Only the member that matches Type is set; the other two stay null for the object's
            // lifetime because the setters are private.
            Type = SelectionObjectType.Track;
            Track = track;
        }
        /// <summary>
        /// Create an instance with Type=Part.
        /// </summary>
        /// <param name="part">Target VSM part object.</param>
        public SelectionObject(WIVSMPart part)
        {
            Type = SelectionObjectType.Part;
            Part = part;
        }
        /// <summary>
        /// Create an instance with Type=Note.
        /// </summary>
        /// <param name="note">Target VSM note object.</param>
        public SelectionObject(WIVSMNote note)
        {
            Type = SelectionObjectType.Note;
            Note = note;
        }

        /// <summary>
        /// Compare object.
        /// </summary>
        /// <param name="obj">object instance to compare.</param>
        /// <returns>Return a value indicating whether target object is equal to this instance; otherwise, false.</returns>
        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any non-SelectionObject argument compares unequal instead of throwing.
            SelectionObject? target = obj as SelectionObject;
            if (target == null)
            {
                return false;
            }

            // Objects of different types never compare equal, even if the wrapped objects would.
            if (Type != target.Type)
            {
                return false;
            }

            // Equality delegates to the wrapped VSM object's own Equals, so two wrappers made
            // separately for the same track, part or note are equal. Append and Remove rely on
            // this through IndexOf and Contains.
            switch (Type)
            {
                case SelectionObjectType.Track:
                    if (Track != null)
                    {
                        return Track.Equals(target.Track);
                    }
                    break;

                case SelectionObjectType.Part:
                    if (Part != null)
                    {
                        return Part.Equals(target.Part);
                    }
                    break;

                case SelectionObjectType.Note:
                    if (Note != null)
                    {
                        return Note.Equals(target.Note);
                    }
                    break;
            }

            // Reached only when the matching member is null. Such an instance is unequal to
            // everything, including itself.
            return false;
        }

        /// <summary>
        /// Get hash code.
        /// </summary>
        /// <returns>Hash code of this object.</returns>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals: equal wrappers share a Type and an equal wrapped
            // object, so they get the same hash.
            switch (Type)
            {
                case SelectionObjectType.Track:
                    if (Track != null)
                    {
                        // Adding the Type value shifts the hash per type. For example, a wrapped
                        // hash of 100 gives 100 plus the Track value.
                        return Track.GetHashCode() + (int)Type;
                    }
                    break;

                case SelectionObjectType.Part:
                    if (Part != null)
                    {
                        return Part.GetHashCode() + (int)Type;
                    }
                    break;

                case SelectionObjectType.Note:
                    if (Note != null)
                    {
                        return Note.GetHashCode() + (int)Type;
                    }
                    break;
            }

            // Only a wrapper whose matching member is null gets here, and Equals never treats such
            // a wrapper as equal to anything.
            return 0;
        }

        /// <summary>
        /// Compare priority of the well-known editing state for these objects.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns>Return true, if the left hand argument is more prior than the right hand argument; otherwise, false.</returns>
        public static bool ComparePriority(SelectionObject? lhs, SelectionObject? rhs)
        {
            // With a null side the result is false, so MaxPriorityObject keeps its current
            // candidate.
            if (lhs == null || rhs == null)
            {
                return false;
            }

            // Track > Any type > Note
            switch (lhs.Type)
            {
                // A Track on the left yields true whatever rhs is, so MaxPriorityObject always
                // replaces its candidate with a Track element.
                case SelectionObjectType.Track:
                    return true;// lhs(Track) > rhs(Any type)

                case SelectionObjectType.Part:
                    switch (rhs.Type)
                    {
                        case SelectionObjectType.Part:
                        case SelectionObjectType.Note:
                            return true;// lhs(Part) > rhs(Part/Note)
                    }
                    // A Part on the left against a Track on the right yields false.
                    break;

                case SelectionObjectType.Note:
                    if (rhs.Type == SelectionObjectType.Note)
                    {
                        return true;// lhs(Note) > rhs(Note)
                    }
                    // A Note on the left against a Track or Part on the right yields false.
                    break;
            }

            return false;
        }
    }
    /// <summary>
    /// Data structure to hold editing operation on the selection of track editor.
    /// </summary>
    public class SelectionState
    {
        /// <summary>
        /// The VSM objects which appended to selection.
        /// </summary>
        public List<SelectionObject> AddedElements { get; private set; } = new List<SelectionObject>();
        /// <summary>
        /// The VSM objects which removed from selection.
        /// </summary>
        public List<SelectionObject> RemovedElements { get; private set; } = new List<SelectionObject>();

        #region Constructor/Destructor
        /// <summary>
        /// Create an instance.
        /// </summary>
        public SelectionState()
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Check whether the element lists are empty.
        /// </summary>
        public bool IsEmpty
        {
            // A select followed by a deselect of the same object cancels out, so this can be true
            // after several Select calls.
            get { return AddedElements.Count == 0 && RemovedElements.Count == 0; }
        }
        /// <summary>
        /// Check whether the preferable object is set.
        /// </summary>
        public bool HasPreferableObject
        {
            get { return PreferableObject != null; }
        }
        /// <summary>
        /// Check whether this state has anything to notify.
        /// </summary>
        public bool NeedsNotification
        {
            // A preferable object alone is enough to notify, even when both lists are empty.
            get { return !IsEmpty || HasPreferableObject; }
        }
        /// <summary>
        /// Clear all elements on the lists.
        /// </summary>
        public void Clear()
        {
            AddedElements.Clear();
            RemovedElements.Clear();
            // Clearing also drops the preferable object, so a reused state does not carry it into
            // the next operation.
            PreferableObject = null;
        }
        // To select a VSM track, part or note object.
        // If it is selected already, remove from RemovedElements list.
        // If not selected already, append to AddedElements list.
        /// <summary>
        /// Select a VSM track object.
        /// </summary>
        /// <param name="track">Target track object.</param>
        /// <param name="selected">Set true if select the target object. Otherwise set false.</param>
        public void Select(WIVSMTrack track, bool selected)
        {
            if (selected)
            {
                // Append first cancels a pending removal of an equal object, so a deselect
                // followed by a reselect leaves both lists unchanged.
                Append(new SelectionObject(track));
            }
            else
            {
                // Remove first cancels a pending addition of an equal object, so an object stays
                // in at most one list.
                Remove(new SelectionObject(track));
            }
        }
        /// <summary>
        /// Select a VSM part object.
        /// </summary>
        /// <param name="part">Target part object.</param>
        /// <param name="selected">Set true if select the target object. Otherwise set false.</param>
        public void Select(WIVSMPart part, bool selected)
        {
            if (selected)
            {
                Append(new SelectionObject(part));
            }
            else
            {
                Remove(new SelectionObject(part));
            }
        }
        /// <summary>
        /// Select a VSM note object.
        /// </summary>
        /// <param name="note">Target note object.</param>
        /// <param name="selected">Set true if select the target object. Otherwise set false.</param>
        public void Select(WIVSMNote note, bool selected)
        {
            if (selected)
            {
                Append(new SelectionObject(note));
            }
            else
            {
                Remove(new SelectionObject(note));
            }
        }

        /// <summary>
        /// Set preferable object which are can be highest priority element.
        /// </summary>
        /// <param name="element"></param>
        public void SetPreferableObject(SelectionObject? element)
        {
            // The preferable object is higher priority than all of AddedElements, RemovedElements.
            PreferableObject = element;
        }

        /// <summary>
        /// Get an element as primary object. Other elements regard as selected or deselected.
        /// </summary>
        public SelectionObject? PrimarySelectionObject
        {
            get
            {
                // If exist the preferable object, it has priority.
                if (PreferableObject != null)
                {
                    // The preferable object wins even if it is in neither list.
                    return PreferableObject;
                }

                // list contains highest element of either AddedElements or RemovedElements.
                var queue = new List<SelectionObject>();
                // Each list is reduced to one candidate first, then the two candidates are
                // compared. When both exist, the candidate from AddedElements is the starting one.
                SelectionObject? elementInAdded = MaxPriorityObject(AddedElements);
                if (elementInAdded != null)
                {
                    queue.Add(elementInAdded);
                }
                SelectionObject? elementInRemoved = MaxPriorityObject(RemovedElements);
                if (elementInRemoved != null)
                {
                    queue.Add(elementInRemoved);
                }

                // Track > Any type > Note
                return MaxPriorityObject(queue);
            }
        }

        /// <summary>
        /// Get a highest priority object in the list.
        /// </summary>
        /// <param name="elements">List of an objects.</param>
        /// <returns>a highest priority object in the list, null if the list is null or empty.</returns>
        public static SelectionObject? MaxPriorityObject(List<SelectionObject>? elements)
        {
            if (elements == null)
            {
                return null;
            }

            // FirstOrDefault returns null for an empty list, so an empty list gives null.
            SelectionObject? highest = elements.FirstOrDefault();
            if (highest == null)
            {
                return null;
            }

            // Starts at 1 because element 0 is already the candidate. The candidate is replaced
            // whenever ComparePriority(next, candidate) is true. For example, with [Note a, Note
            // b] the result is b, and with [Track t, Part p] the result is t.
            for (int i = 1; i < elements.Count; ++i)
            {
                var target = elements[i];
                if (SelectionObject.ComparePriority(target, highest))
                {
                    highest = target;
                }
            }

            return highest;
        }

        /// <summary>
        /// Check whether a track object is contained.
        /// </summary>
        public bool HasTrack
        {
            get { return HasType(SelectionObjectType.Track); }
        }
        /// <summary>
        /// Check whether a part object is contained.
        /// </summary>
        public bool HasPart
        {
            get { return HasType(SelectionObjectType.Part); }
        }
        /// <summary>
        /// Check whether a note object is contained.
        /// </summary>
        public bool HasNote
        {
            get { return HasType(SelectionObjectType.Note); }
        }
        #endregion

        #region Private methods

        #region Accessors
        private bool HasType(SelectionObjectType type)
        {
            // The preferable object counts as contained even though it sits in neither list.
            var element = PreferableObject;
            if (element != null && element.Type == type)
            {
                return true;
            }
            if (AddedElements.Exists(x => x.Type == type))
            {
                return true;
            }
            // Removed elements count too, so these flags mean "touched by this operation", not
            // "currently selected".
            if (RemovedElements.Exists(x => x.Type == type))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Mutators
        // Add the element to AddedElements or cancel its removal, no check at if another type exists already
        public void Append(SelectionObject element)
        {
            // Undoing a pending removal takes precedence over adding. The element is then in
            // neither list, which means there is no net change.
            int index = RemovedElements.IndexOf(element);
            if (index != -1)
            {
                RemovedElements.RemoveAt(index);
                return;
            }
            // Duplicates are never added, so each object appears at most once in AddedElements.
            if (AddedElements.Contains(element))
            {
                return;
            }
            AddedElements.Add(element);
        }

        public void Remove(SelectionObject element)
        {
            // Mirror of Append: undoing a pending addition takes precedence over recording a
            // removal.
            int index = AddedElements.IndexOf(element);
            if (index != -1)
            {
                AddedElements.RemoveAt(index);
                return;
            }
            // Duplicates are never added, so each object appears at most once in RemovedElements.
            if (RemovedElements.Contains(element))
            {
                return;
            }
            RemovedElements.Add(element);
        }
        #endregion

        #endregion

        #region Private fields
        /// <summary>
        /// Set only through SetPreferableObject and reset by Clear.
        /// </summary>
        SelectionObject? PreferableObject = null;
        #endregion
    }
}
