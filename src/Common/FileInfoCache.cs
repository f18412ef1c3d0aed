/*
 * Records one scan result, an archive file or a folder of images, in a form XmlSerializer can
 * save.
 */
using System;
using System.Xml.Serialization;

namespace Common
{
    // 本棚のスキャン結果 (本棚キャッシュとして保存される)
    public class FileInfoCache
    {
        [XmlIgnore]
        public Uri Uri { get; set; }

        // 保存用の文字列表記
        [XmlElement("Uri")]
        public string UriString
        {
            // OriginalString writes back the text the Uri was built from; an empty or missing
            // element reads back as a null Uri.
            get { return Uri == null ? null : Uri.OriginalString; }
            set { Uri = string.IsNullOrEmpty(value) ? null : new Uri(value); }
        }

        public bool IsDir { get; set; }
        public long FileSize { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
