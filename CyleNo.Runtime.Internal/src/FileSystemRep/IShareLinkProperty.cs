/*
 * Declares the read-only state of a share link: revision, shared flag, GUID, access code, access
 * level, permission byte and creation time, comparable through IEquatable.
 */
using System;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    public interface IShareLinkProperty : IEquatable<IShareLinkProperty>
    {
        long Revision { get; }

        bool IsShared { get; }

        string Guid { get; }

        string AccessCode { get; }

        short AccessLevel { get; }

        byte Permission { get; }

        DateTime CreatedOn { get; }
    }
}
