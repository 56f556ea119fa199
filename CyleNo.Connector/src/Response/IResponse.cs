namespace CyleNo.Connector.Response
{
    /// <summary>
    /// Every response can have its hashes rewritten by a visitor and can be merged with another
    /// response.
    /// </summary>
    public interface IResponse
    {
        /// <summary>
        /// どのコマンドに対する返却値か
        /// 
        /// このプロパティは 取得後する時点ではからである。
        /// </summary>
        string Command { get; set; }


        /// <summary>
        /// <para>レスポンスの内容をvisitorで処理する</para>
        /// </summary>
        void Accept(IResponseVisitor vistor);

        /// <summary>
        /// <para>レスポンスの内容をvisitorで処理する</para>
        /// </summary>
        void Accept(IResponseModelVisitor modelVisitor);

        /// <summary>
        /// 自身とaggregatorの返却値のマージを取る
        /// </summary>
        IResponse Union(IResponse aggregator);
    }
}
