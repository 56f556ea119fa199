/*
 * Request arguments pairing one target with the query text q.
 */
namespace CyleNo.Connector.Request
{
    public class AutoCompleteArgs : OneTargetArgs
    {
        public string q { get; set; }
    }
}
