/*
 * Wraps a Uri so XmlSerializer can write it as element text: the Uri property is skipped, and
 * Value converts to and from a string.
 */
using System;
using System.Xml.Serialization;

namespace Common
{
    // XMLに保存できるUri
    public class XmlUri
    {
        [XmlIgnore]
        public Uri Uri { get; set; }

        // 保存用の文字列表記
        [XmlText]
        public string Value
        {
            // OriginalString keeps the text exactly as given; null or empty text reads back as a
            // null Uri.
            get { return Uri == null ? null : Uri.OriginalString; }
            set { Uri = string.IsNullOrEmpty(value) ? null : new Uri(value, UriKind.RelativeOrAbsolute); }
        }

        public XmlUri()
        {
        }

        public XmlUri(Uri uri)
        {
            Uri = uri;
        }

        public static implicit operator XmlUri(Uri u)
        {
            return u == null ? null : new XmlUri(u);
        }

        public override string ToString()
        {
            return Uri == null ? "" : Uri.ToString();
        }
    }
}
