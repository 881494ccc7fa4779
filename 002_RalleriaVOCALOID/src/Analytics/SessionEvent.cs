/*
 * Records tracked events for one session at a time through a shared ScopedEventTracker instance.
 * BeginSession sets which kinds are kept, MarkEvent stores events of those kinds, and EndSession
 * closes the session. Events returns the recorded lists only after the session has ended.
 * ScopedEventTrackerGuard begins a session when it is constructed, and its Dispose ends the
 * session and passes each kind's list to an optional callback.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralleria.VOCALOID.Analytics
{
    //implement ITrackedEvent to emit event with some detail

    public enum SessionEventKind
    {
        ChangeStylePreset,
    }

    public abstract class SessionEvent
    {
        public abstract SessionEventKind Kind { get; }
    }

    public class ScopedEventTracker
    {
        private bool sessionIsActive;
        private static ScopedEventTracker instance;
        public static ScopedEventTracker Instance
        {
            get
            {
                if (instance == null)
                    instance = new ScopedEventTracker();
                return instance;
            }
        }

        private Dictionary<TrackedEventKind, List<ITrackedEvent>> recordedEvents = new Dictionary<TrackedEventKind, List<ITrackedEvent>>();

        private ScopedEventTracker()
        {

        }

        public bool BeginSession(IEnumerable<TrackedEventKind> trackedKinds)
        {
            // A second call while a session is active returns false and leaves the current lists
            // untouched.
            if (sessionIsActive)
                return false;
            // Discards the previous session's lists. Distinct removes duplicate kinds, because
            // ToDictionary would throw on a repeated key.
            recordedEvents = trackedKinds.Distinct().ToDictionary(kind => kind, kind => new List<ITrackedEvent>());
            sessionIsActive = true;
            return true;
        }
        public bool MarkEvent(ITrackedEvent ev)
        {
            // Rejects null events, calls made outside a session, and kinds that were not passed to
            // BeginSession.
            if (ev == null || !sessionIsActive || !recordedEvents.ContainsKey(ev.Kind))
                return false;
            recordedEvents[ev.Kind].Add(ev);
            return true;
        }
        public void EndSession()
        {
            sessionIsActive = false;
        }

        public List<ITrackedEvent> Events(TrackedEventKind kind)
        {
            // While a session is active, the caller gets a fresh empty list instead of the live
            // one.
            if (sessionIsActive)
                return new List<ITrackedEvent>();
            // Returns the stored list itself rather than a copy, and it stays available until the
            // next BeginSession.
            if (recordedEvents.TryGetValue(kind, out var result))
                return result;
            return new List<ITrackedEvent>();
        }
    }

    public sealed class ScopedEventTrackerGuard : System.IDisposable
    {
        private readonly ScopedEventTracker tracker;
        private readonly HashSet<TrackedEventKind> kinds;
        private readonly System.Action<TrackedEventKind, List<ITrackedEvent>> postAction;

        public ScopedEventTrackerGuard(ScopedEventTracker tracker,
            IEnumerable<TrackedEventKind> trackedKinds)
        {
            this.tracker = tracker;
            this.kinds = trackedKinds.ToHashSet();
            this.tracker.BeginSession(trackedKinds);
        }
        public ScopedEventTrackerGuard(ScopedEventTracker tracker,
            IEnumerable<TrackedEventKind> trackedKinds,
            System.Action<TrackedEventKind, List<ITrackedEvent>> postAction)
        {
            this.tracker = tracker;
            this.kinds = trackedKinds.ToHashSet();
            this.postAction = postAction;
            this.tracker.BeginSession(trackedKinds);
        }

        public void Dispose()
        {
            tracker.EndSession();
            // Runs after EndSession, so Events returns the recorded lists instead of empty ones.
            if (postAction != null)
            {
                foreach (TrackedEventKind kind in kinds)
                    postAction.Invoke(kind, tracker.Events(kind));
            }
        }
    }
}
