/*
 * Request arguments for removing several targets, with an optional prm switch.
 */
namespace CyleNo.Connector.Request
{
    public class RmArgs : MultiTargetArgs
    {
        public int? prm { get; set; }
    }
}
