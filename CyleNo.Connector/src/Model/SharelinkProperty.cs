using System;

// ReSharper disable once CheckNamespace

namespace CyleNo.Connector.Model
{
    /// <summary>
    /// Share link property
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    public class SharelinkProperty
    {
        /// <summary>
        /// Not serialized; it stays on the server side.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Int64 NodeId { get; set; }

        /// <summary>
        /// Gets or sets the hash.
        /// </summary>
        /// <value>The hash.</value>
        [Newtonsoft.Json.JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Gets or sets the revision.
        /// </summary>
        /// <value>The revision</value>
        [Newtonsoft.Json.JsonProperty(PropertyName = "propertyRevision")]
        public Int64 Revision { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is shared.
        /// </summary>
        /// <value><c>true</c> if this instance is shared; otherwise, <c>false</c>.</value>
        public Boolean IsShared { get; set; }

        /// <summary>
        /// URL to access the document via ShareLink
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Share link guid
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Guid { get; set; }


        /// <summary>
        /// Gets or sets the ShareLink access code.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "accessCode")]
        public string AccessCode { get; set; }

        /// <summary>
        /// If property is allowed or no.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "accessLevel")]
        public Int16 AccessLevel { get; set; }

        /// <summary>
        /// Permission bits [parent read, parent write, parent delete, child read, child write, child delete]
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "permission")]
        public Byte Permission { get; set; }

        /// <summary>
        /// Gets or sets the created on.
        /// </summary>
        /// <value>The created on.</value>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime CreatedOn { get; set; }
    }
}
