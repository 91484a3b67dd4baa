using System;

namespace LorneZo.Configuration
{
    /// <summary>
    /// Retrieve the Pen Ids from a coding head.
    /// </summary>
    public class GetPenIds
    {
        /// <summary>
        /// Request data naming the coding head whose pen ids are wanted.
        /// </summary>
        public Guid Guid { get; set; }

        public GetPenIds(Guid guid)
        {
            Guid = guid;
        }
    }

    /// <summary>
    /// Result of GetPenIds job
    /// </summary>
    public class GetPenIdsResult
    {
        /// <summary>
        /// Result of the pen-id request; Error marks a failed request for that Guid.
        /// </summary>
        public Guid Guid { get; set; }

        public bool Error { get; set; }

        public GetPenIdsResult(Guid guid, bool error)
        {
            Guid = guid;
            Error = error;
        }
    }
}
