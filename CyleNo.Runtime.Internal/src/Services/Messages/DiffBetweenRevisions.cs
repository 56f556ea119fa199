using System.Collections.Generic;

namespace CyleNo.Runtime.Internal.Services.Messages
{
    /// <summary>
    /// Represents the difference between 2 different revisions
    /// </summary>
    public class DiffBetweenRevisions
    {
        /// <summary>
        /// Get the newly added & renamed & moved descendants
        /// </summary>
        public IEnumerable<IFileOrDirFullFledgedDesc> NewlyAdded { get; set; }
        /// <summary>
        /// Get the newly deleted or moved-to-trash descendants
        /// </summary>
        public IEnumerable<IFileOrDirFullFledgedDesc> JustDeleted { get; set; }
    }
}
