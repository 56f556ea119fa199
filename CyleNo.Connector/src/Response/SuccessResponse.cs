/*
 * Reply with nothing beyond JSONResponse; both visitor methods do nothing.
 */
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class SuccessResponse : JSONResponse
    {
        public override void Accept(IResponseModelVisitor modelVisitor)
        {}

        public override void Accept(IResponseVisitor vistor)
        {}
    }
}
