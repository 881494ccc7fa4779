using System.Collections.Generic;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Result of importing files
    /// </summary>
    public class ImportResult
    {
        /// <summary>
        /// Whether file is imported successfully
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message while file is failed to import.
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;

        /// <summary>
        /// Contextual data of imported parts.
        /// </summary>
        public List<WIVSMPart> Parts { get; private set; } = new();

        /// <summary>
        /// Failure of importing
        /// </summary>
        public static ImportResult Failure => new();
        /// <summary>
        /// Set when the import would exceed the track count limit; not reset by the Failure
        /// factory, which starts it as false.
        /// </summary>
        public bool IsTrackCountLimitExceeded { get; set; }
    }
}
