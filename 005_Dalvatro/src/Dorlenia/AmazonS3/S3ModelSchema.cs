/*
 * XmlSerializer mappings for an S3 bucket listing response: ListBucketResult is the root, and each
 * Contents entry describes one stored object. Elements are matched in the S3 document namespace.
 * IsTruncated and MaxKeys are kept as strings, so callers must parse them themselves.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dorlenia.AmazonS3
{
    [XmlRoot(ElementName = "Contents", Namespace = "http://s3.amazonaws.com/doc/2006-03-01/")]
    public class Contents
    {
        [XmlElement(ElementName = "Key")]
        public string Key { get; set; }
        [XmlElement(ElementName = "LastModified")]
        public string LastModified { get; set; }
        /// <summary>
        /// Size is an unsigned 64-bit value, so sizes above 4 GB fit.
        /// </summary>
        [XmlElement(ElementName = "Size")]
        public ulong Size { get; set; }
        [XmlElement(ElementName = "ETag")]
        public string ETag { get; set; }
        [XmlElement(ElementName = "StorageClass")]
        public string StorageClass { get; set; }
    }

    [XmlRoot(ElementName = "ListBucketResult", Namespace = "http://s3.amazonaws.com/doc/2006-03-01/")]
    public class ListBucketResult
    {
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
        [XmlElement(ElementName = "Prefix")]
        public string Prefix { get; set; }
        [XmlElement(ElementName = "EncodingType")]
        public string EncodingType { get; set; }
        [XmlElement(ElementName = "IsTruncated")]
        public string IsTruncated { get; set; }
        [XmlElement(ElementName = "MaxKeys")]
        public string MaxKeys { get; set; }
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "NextContinuationToken")]
        public string NextContinuationToken { get; set; }
        /// <summary>
        /// Marked XmlElement rather than XmlArray, so each repeated Contents sibling directly under
        /// the root becomes one list entry with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "Contents")]
        public List<Contents> Contents { get; set; }
        [XmlElement(ElementName = "Marker")]
        public string Marker { get; set; }
    }
}
