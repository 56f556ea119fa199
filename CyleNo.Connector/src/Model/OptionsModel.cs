using System;


namespace CyleNo.Connector.Model
{
    /// <summary>
    /// Explorer connector options params
    /// </summary>
    public class OptionsModel
    {
        /// <summary>
        /// Gets or sets the root path.
        /// </summary>
        /// <value>The path.</value>
        [Newtonsoft.Json.JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the path separator.
        /// </summary>
        /// <value>The separator.</value>
        [Newtonsoft.Json.JsonProperty("separator")]
        public string Separator { get; set; }

        /// <summary>
        /// Gets or sets the connector path url.
        /// </summary>
        /// <value>The URL.</value>
        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the thumbnails URL.
        /// </summary>
        /// <value>The thumbnails URL.</value>
        [Newtonsoft.Json.JsonProperty("tmbUrl")]
        public string ThumbnailsUrl { get; set; }

        /// <summary>
        /// Gets or sets the share link URL.
        /// </summary>
        /// <value>The share link URL.</value>
        [Newtonsoft.Json.JsonProperty("shareUrl")]
        public string SharelinkUrl { get; set; }

        /// <summary>
        /// Gets the size of the upload max.
        /// </summary>
        /// <value>The size of the upload max.</value>
        [Newtonsoft.Json.JsonProperty("uplMaxSize")]
        public Int32 UploadMaxSize { get; set; }

        /// <summary>
        /// Gets the revision.
        /// </summary>
        /// <value>The revision.</value>
        [Newtonsoft.Json.JsonProperty("revision")]
        public Int64 Revision { get; set; }
        /// <summary>
        /// Initializes a new instance of the OptionsModel class
        /// </summary>
        public OptionsModel()
        {
            // Path is an empty string, not null, so "path" is always present in the JSON.
            this.Path = string.Empty; // CYLENO-177 Do not init Root property - empty path supported by Explorer v2.0          
            // The server's own directory separator, for example "\" on Windows.
            this.Separator = System.IO.Path.DirectorySeparatorChar.ToString();
        }
    }
}
