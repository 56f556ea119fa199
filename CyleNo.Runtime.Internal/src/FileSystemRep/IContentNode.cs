/*
 * Declares a content-node shape marked obsolete with the error flag set, so any code that
 * references IContentNode fails to compile.
 */
using System;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    [Obsolete("Do not used any more", true)]
    public interface IContentNode
    {
        long ID { get; }

        byte NParam { get;  }

        byte KParam { get; }

        long Size { get; }

        bool IsSecureCoding { get; }

        string ReferenceID { get; }

        DateTime CreatedOn { get; }

        bool IsPermDeleted { get; }

        bool IsGraceDeleted { get; }

        byte Status { get; }
    }

}
