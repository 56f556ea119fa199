/*
 * Request arguments applying one integer option to several favorite targets.
 */
namespace CyleNo.Connector.Request
{
    public class FavoriteArgs : MultiTargetArgs
    {
        public int option { get; set; }
    }
}
