using System.Collections.Generic;
using System.Linq;

namespace Ralleria.VOCALOID.Analytics
{
    //inherit SessionEvent to emit event with some detail

    public enum SessionEventKind
    {
        ChangeStylePreset,
    }

    public abstract class SessionEvent
    {
        public abstract SessionEventKind Kind { get; }
    }

    public class SessionEventTracker
    {
        private bool sessionIsActive;
        private static SessionEventTracker instance;
        public static SessionEventTracker Instance
        {
            get
            {
                if (instance == null)
                    instance = new SessionEventTracker();
                return instance;
            }
        }

        private Dictionary<SessionEventKind, List<SessionEvent>> recordedEvents = new Dictionary<SessionEventKind, List<SessionEvent>>();

        private SessionEventTracker()
        {

        }

        public bool BeginSession(IEnumerable<SessionEventKind> trackedKinds)
        {
            // Sessions do not nest: a second BeginSession leaves the current session and its
            // tracked kinds unchanged.
            if (sessionIsActive)
                return false;
            // Distinct keeps ToDictionary from throwing on duplicate kinds. Replacing the
            // dictionary drops the events of the previous session.
            recordedEvents = trackedKinds.Distinct().ToDictionary(kind => kind, kind => new List<SessionEvent>());
            sessionIsActive = true;
            return true;
        }
        public bool MarkEvent(SessionEvent ev)
        {
            // Null events, events outside a session and kinds not tracked are dropped.
            if (ev == null || !sessionIsActive || !recordedEvents.ContainsKey(ev.Kind))
                return false;
            recordedEvents[ev.Kind].Add(ev);
            return true;
        }
        public void EndSession()
        {
            sessionIsActive = false;
        }

        public List<SessionEvent> Events(SessionEventKind kind)
        {
            // Events can only be read after EndSession. The list returned is the tracker's own and
            // stays until the next BeginSession.
            if (sessionIsActive)
                return new List<SessionEvent>();
            if (recordedEvents.TryGetValue(kind, out var result))
                return result;
            return new List<SessionEvent>();
        }
    }

    public sealed class SessionEventGuard : System.IDisposable
    {
        private readonly SessionEventTracker tracker;
        private readonly HashSet<SessionEventKind> kinds;
        private readonly System.Action<SessionEventKind, List<SessionEvent>> postAction;

        public SessionEventGuard(SessionEventTracker tracker,
            IEnumerable<SessionEventKind> trackedKinds)
        {
            this.tracker = tracker;
            this.kinds = trackedKinds.ToHashSet();
            this.tracker.BeginSession(trackedKinds);
        }
        public SessionEventGuard(SessionEventTracker tracker,
            IEnumerable<SessionEventKind> trackedKinds,
            System.Action<SessionEventKind, List<SessionEvent>> postAction)
        {
            this.tracker = tracker;
            this.kinds = trackedKinds.ToHashSet();
            this.postAction = postAction;
            this.tracker.BeginSession(trackedKinds);
        }

        public void Dispose()
        {
            // The session ends first because Events returns an empty list while it is active. The
            // HashSet makes postAction run once per distinct kind.
            tracker.EndSession();
            if (postAction != null)
            {
                foreach (SessionEventKind kind in kinds)
                    postAction.Invoke(kind, tracker.Events(kind));
            }
        }
    }
}
