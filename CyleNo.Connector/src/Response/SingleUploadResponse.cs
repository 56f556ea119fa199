/*
 * Upload reply wrapping one model FileModel together with the revision state inherited from
 * RevisionStateResponse.
 */
using Newtonsoft.Json;

using CyleNo.Connector.Model;

namespace CyleNo.Connector.Response
{
    public class SingleUploadResponse : RevisionStateResponse
    {
        [JsonProperty("files")]
        public FileModel[] Files { get; protected set; }

        public SingleUploadResponse(FileModel file)
        {
            Files = new FileModel[] { file };
        }

        /// <summary>
        /// Rewrites each file's Hash and ParentHash, passing the matching Id and PId to the
        /// visitor; the base Accept is not called.
        /// </summary>
        public override void Accept(IResponseVisitor visitor)
        {
            foreach (FileModel item in Files)
            {
                item.Hash = visitor.Apply(item.Hash, item.Id);
                item.ParentHash = visitor.Apply(item.ParentHash, item.PId);
            }
        }

        /// <summary>
        /// Hands every file to the model visitor in array order.
        /// </summary>
        public override void Accept(IResponseModelVisitor visitor)
        {
            foreach (FileModel item in Files)
            {
                visitor.Apply(item);
            }
        }
    }
}
