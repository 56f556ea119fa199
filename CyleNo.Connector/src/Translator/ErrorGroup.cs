/*
 * Error categories numbered from 1, so 0 matches no group.
 */
namespace CyleNo.Connector.Translator
{
    public enum ErrorGroup
    {
        Security = 1,
        Data = 2,
        Operation = 3,
        System = 4,
    }
}
