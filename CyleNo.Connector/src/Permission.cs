/*
 * Values combine two bits: 2 allows writing and 1 allows moving, while every value allows reading.
 */
namespace CyleNo.Connector
{
    public enum Permission
    {
        ReadableNotMovable = 0,     // 読み取り可能、移動不可
        ReadableMovable = 1,        // 読み取り可能、移動可能
        WritableNotMovable = 2,     // 書き込み可能、移動不可
        WritableMovable = 3         // 書き込み可能、移動可能
    }
}
