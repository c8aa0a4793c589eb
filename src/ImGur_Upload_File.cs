using System.Runtime.Serialization;

namespace Sniptool
{
    /// <summary>
    /// The image host's answer to an upload.
    /// </summary>
    [DataContract]
    public class ImGur_Upload_File
    {
        [DataMember(Name = "data")]
        public ImGur_Image data { get; set; }
        [DataMember(Name = "success")]
        public bool success { get; set; }
        [DataMember(Name = "status")]
        public int status { get; set; }
    }

    /// <summary>
    /// One uploaded image, as the host describes it and as the upload history keeps it.
    /// </summary>
    [DataContract]
    public class ImGur_Image
    {
        [DataMember(Name = "id")]
        public string id { get; set; }
        [DataMember(Name = "link")]
        public string link { get; set; }
        [DataMember(Name = "deletehash")]
        public string deletehash { get; set; }
        // Seconds since 1970 (UTC)
        [DataMember(Name = "datetime")]
        public long datetime { get; set; }
    }
}
