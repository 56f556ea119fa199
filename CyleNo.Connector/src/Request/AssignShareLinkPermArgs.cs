/*
 * Request arguments that assign one permission value to several share link targets.
 */
namespace CyleNo.Connector.Request
{
    public class AssignShareLinkPermArgs : MultiTargetArgs
    {
        public int permission { get; set; }
    }
}
