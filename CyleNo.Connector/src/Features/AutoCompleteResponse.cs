/*
 * Carries autocomplete candidates as JSON: a total count plus a sequence of file or folder
 * entries, each with a hash, child counts, flags, name, full path and size. The hash-visitor pass
 * rewrites each candidate's Hash in place from its current value and its numeric Id, and the Id
 * itself never reaches the JSON. The model-visitor pass does nothing, so only the hash-visitor
 * pass changes this response.
 */
using Newtonsoft.Json;
using CyleNo.Connector.Response;
using System.Collections.Generic;

namespace CyleNo.Connector.Features
{
    [JsonObject]
    public class AutoCompleteResponse : JSONResponse
    {
        [JsonProperty("total")]
        public int Total { get; private set; }

        [JsonProperty("data")]
        public IEnumerable<CandidateModel> Data { get; private set; }

        public AutoCompleteResponse(IEnumerable<CandidateModel> data, int total)
        {
            this.Total = total;
            this.Data = data;
        }

        /// <summary>
        /// Data must not be null and should hold materialized objects, because the new hashes are
        /// written onto the enumerated items and a deferred query that rebuilds items on each pass
        /// would drop them.
        /// </summary>
        public override void Accept(IResponseVisitor vistor)
        {
            foreach (var d in Data)
            {
                d.Hash = vistor.Apply(d.Hash, d.Id);
            }
        }

        public override void Accept(IResponseModelVisitor modelVisitor)
        {
        }


        /// <summary>
        /// Hash is the only member with a public setter, so it is the only field the visitor can
        /// replace.
        /// </summary>
        public class CandidateModel 
        {
            public CandidateModel(long id, string hash, string name, string path, long size, bool isDir, bool isDeleted,
                int fileCount, int folderCount)
            {
                this.Id = id;
                this.Hash = hash;
                this.Name = name;
                this.Path = path;
                this.Size = size;
                this.IsDirectory = isDir;
                this.FileCount = fileCount;
                this.FolderCount = folderCount;
                this.IsDeleted = isDeleted;
            }

            [JsonIgnore]
            public long Id { get; private set; }

            [JsonProperty("hash")]
            public string Hash { get; set; }

            [JsonProperty("fileCount")]
            public int FileCount { get; private set; }

            [JsonProperty("folderCount")]
            public int FolderCount { get; private set; }

            [JsonProperty("isDeleted")]
            public bool IsDeleted { get; private set; }

            [JsonProperty("isDir")]
            public bool IsDirectory { get; private set; }

            [JsonProperty("name")]
            public string Name { get; private set; }

            [JsonProperty("fullpath")]
            public string Path { get; private set; }

            [JsonProperty("size")]
            public long Size { get; private set; }
        }
    }
}
