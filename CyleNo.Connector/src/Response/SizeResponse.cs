/*
 * Reply carrying one integer size, serialized as size; neither visitor changes anything.
 */
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class SizeResponse : JSONResponse
    {
        [JsonProperty("size")]
        public int Size { get; protected set; }

        public SizeResponse(int size)
        {
            Size = size;
        }

        public override void Accept(IResponseVisitor vistor)
        {}

        public override void Accept(IResponseModelVisitor modelVisitor)
        {}
    }
}
