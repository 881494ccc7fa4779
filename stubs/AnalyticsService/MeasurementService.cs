// Stand-in for the analytics service (not rebuilt): it takes the event batches the program forms
// and keeps them, in order, for the run; nothing is sent anywhere.
using System.Collections.ObjectModel;

namespace AnalyticsService
{
    /// <summary>
    /// One event: its name and its parameters (dimension and metric names to values).
    /// </summary>
    public sealed class MeasurementEvent
    {
        public string Name { get; }
        public IReadOnlyDictionary<string, object> Parameters { get; }

        public MeasurementEvent(string name, IDictionary<string, object> parameters)
        {
            Name = name;
            Parameters = new ReadOnlyDictionary<string, object>(new Dictionary<string, object>(parameters ?? new Dictionary<string, object>()));
        }
    }

    /// <summary>
    /// One batch for the service: where it would go, the keys and client it belongs to, and its
    /// events.
    /// </summary>
    public sealed class MeasurementRequest
    {
        public Uri Endpoint { get; init; }
        public string MeasurementId { get; init; }
        public string ApiSecret { get; init; }
        public string ClientId { get; init; }
        public TimeSpan Timeout { get; init; }
        public IReadOnlyList<MeasurementEvent> Events { get; init; } = Array.Empty<MeasurementEvent>();
    }

    public interface IMeasurementService
    {
        /// <summary>
        /// Takes a batch; false when the batch is refused (no client or no events).
        /// </summary>
        bool Send(MeasurementRequest request);
    }

    /// <summary>
    /// Keeps every batch it takes; a batch without client id or events is refused.
    /// </summary>
    public sealed class MeasurementService : IMeasurementService
    {
        public static MeasurementService Shared { get; } = new MeasurementService();

        private readonly object gate = new object();
        private readonly List<MeasurementRequest> received = new List<MeasurementRequest>();

        public IReadOnlyList<MeasurementRequest> Received
        {
            get
            {
                lock (gate)
                {
                    return received.ToArray();
                }
            }
        }

        public bool Send(MeasurementRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.ClientId) || request.Events == null || request.Events.Count == 0)
            {
                return false;
            }
            lock (gate)
            {
                received.Add(request);
            }
            return true;
        }
    }
}
