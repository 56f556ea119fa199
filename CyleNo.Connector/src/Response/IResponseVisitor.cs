namespace CyleNo.Connector.Response
{
    /// <summary>
    /// Responseオブジェクト内部の処理を実装するためのインタフェース
    /// </summary>
    public interface IResponseVisitor
    {
        /// <summary>
        /// ハッシュ値を置き換えて処理する
        /// </summary>
        string Apply(string hash, long targetId);
        string Apply(string hash);
    }
}
