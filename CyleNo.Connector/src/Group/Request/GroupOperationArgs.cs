/*
 * Carries a group operation's arguments: the inherited multiple targets plus group id, provider
 * id, permission byte and version string.
 */
namespace CyleNo.Connector.Group.Request
{
    /// <summary>
    /// Represents operation arguments
    /// </summary>
    public class GroupOperationArgs : CyleNo.Connector.Request.MultiTargetArgs
    {
        public int groupId { get; set; }
        public short providerId { get; set; }
        public byte permission { get; set; }
        public string version { get; set; }

    }
}
