using System;

namespace CyleNo.Exceptions.DatabaseLayer
{
    /// <summary>
    /// The request was made against an older revision than the stored one.
    /// </summary>
    public class OutdatedRevisionError : Exception
    {
        public long ExpectedRevision { get; private set; }

        public OutdatedRevisionError(long expectedRevision)
        {
            ExpectedRevision = expectedRevision;
        }
    }
}

namespace CyleNo.Exceptions.Data
{
    /// <summary>
    /// Requested data is missing or invalid.
    /// </summary>
    public class DataException : Exception
    {
    }

    public class WrongInputArgument : DataException
    {
    }
}

namespace CyleNo.Exceptions.Ops
{
    /// <summary>
    /// An operation cannot proceed in the current state of the file system.
    /// </summary>
    public class OperationException : Exception
    {
    }

    public class NameAlreadyInUse : OperationException
    {
        public string GivenName { get; private set; }
        public string PossibleName { get; private set; }

        public NameAlreadyInUse(string givenName, string possibleName)
        {
            GivenName = givenName;
            PossibleName = possibleName;
        }
    }

    public class FileContentNotAvailable : OperationException
    {
        public long FileId { get; private set; }

        public FileContentNotAvailable(long fileId)
        {
            FileId = fileId;
        }
    }

    public class ParentHasBeenDeleted : OperationException
    {
        public long PId { get; private set; }

        public ParentHasBeenDeleted(long pId)
        {
            PId = pId;
        }
    }

    public class TargetHasBeenDeleted : OperationException
    {
        public long Id { get; private set; }

        public TargetHasBeenDeleted(long id)
        {
            Id = id;
        }
    }
}
