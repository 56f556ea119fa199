using System;

namespace CyleNo.WinApp.BLL.Repository
{
    /// <summary>
    /// One unit of sync work on the item its property describes. Only the task's own fields are
    /// stored in the task files; the property is stored apart and found again by PropertyUId.
    /// </summary>
    public class ScheduleTask
    {
        /// <summary>
        /// Stored as its number, so the order of these values must stay as it is.
        /// </summary>
        public enum ErrorCode
        {
            NoError = 0,
            Unknown,
            ServerCommunication,
            ServerBusy,
            ServerRetError,
            ResourceRestricted,
            NameAlreadyInUse,
            LogicError
        }

        private ScheduleTask(string uid, string propertyUId, int stateId, DateTime createdOn)
        {
            UId = uid;
            PropertyUId = propertyUId;
            StateId = stateId;
            CreatedOn = createdOn;
        }

        /// <summary>
        /// A new task under a fresh GUID uid, taking its state from the property.
        /// </summary>
        public ScheduleTask(TaskProperty properties)
            : this(System.Guid.NewGuid().ToString(), properties.UId, properties.StateId, DateTime.Now)
        {
            Properties = properties;
        }

        /// <summary>
        /// Rebuilds a stored task. Its Properties stay null until they are looked up by PropertyUId.
        /// </summary>
        public static ScheduleTask Load(string uid, string propUId, int stateId, int attempts, DateTime createdOn, int lastError)
        {
            return new ScheduleTask(uid, propUId, stateId, createdOn)
                {
                    Attempts = attempts,
                    LastError = (ErrorCode)lastError
                };
        }

        public TaskProperty Properties { get; set; }

        public string UId { get; private set; }

        public string PropertyUId { get; private set; }

        public int StateId { get; private set; }

        public ObjectState State
        {
            get { return (ObjectState)StateId; }
        }

        /// <summary>
        /// Counts every scheduling of the task across sessions; it is stored.
        /// </summary>
        public int Attempts { get; set; }

        /// <summary>
        /// Attempts within the current session, which set the back-off; it is not stored.
        /// </summary>
        public int SessionAttempts { get; set; }

        public ErrorCode LastError { get; set; }

        /// <summary>
        /// LastError as the number that is stored.
        /// </summary>
        public int LastErrorCode
        {
            get { return (int)LastError; }
        }

        public DateTime CreatedOn { get; private set; }

        public bool IsBeingProcessed { get; set; }

        /// <summary>
        /// A task on an item in the Normal state carries no change, so it can only check the item.
        /// </summary>
        public bool IsVerficationPurpose
        {
            get { return State == ObjectState.Normal; }
        }

        /// <summary>
        /// One "name: value" line per field, each indented by the given number of spaces.
        /// </summary>
        public string PrettyPrint(int indent)
        {
            string pad = new string(' ', indent);
            return string.Join(Environment.NewLine, new[]
                {
                    pad + "UId: " + UId,
                    pad + "PUId: " + PropertyUId,
                    pad + "State: " + State,
                    pad + "Tried: " + Attempts,
                    pad + "Error: " + LastError,
                    pad + "CreatedOn: " + CreatedOn
                });
        }
    }
}
