/*
 * Upload reply holding one entry that pairs a target with a file path. The response visitor
 * rewrites only Target and leaves the path untouched, and the model visitor does nothing.
 */
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class SingleUploadMediumResponse : JSONResponse
    {
        [JsonProperty("files")]
        public FileModel[] Files { get; protected set; }

        public SingleUploadMediumResponse(string target, string path)
        {
            Files = new FileModel[] { new FileModel(target, path) };
        }

        public override void Accept(IResponseVisitor visitor)
        {
            foreach (FileModel item in Files)
            {
                item.Target = visitor.Apply(item.Target);
            }
        }

        public override void Accept(IResponseModelVisitor visitor)
        {}

        /// <summary>
        /// This nested FileModel hides CyleNo.Connector.Model.FileModel inside this class, so Files
        /// holds these two-field entries.
        /// </summary>
        public class FileModel
        {
            [JsonProperty("target")]
            public string Target { get; set; }

            [JsonProperty("path")]
            public string FilePath { get; set; }

            public FileModel(string target, string path)
            {
                Target = target;
                FilePath = path;
            }
        }
    }
}
