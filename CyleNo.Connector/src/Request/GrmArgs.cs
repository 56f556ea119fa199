/*
 * Request arguments for several targets with an integer shred setting.
 */
namespace CyleNo.Connector.Request
{
    public class GrmArgs : MultiTargetArgs
    {
        public int shred { get; set; }
    }
}
