/*
 * Holds one shelf's saved settings and last-viewed state for XML serialization. Properties marked
 * XmlIgnore are not stored: UpdateDate and BookCountText are derived from stored values, and Drive
 * stays empty until CheckDrive fills it from Uri. CheckDrive therefore has to run after the object
 * is loaded before Drive can be shown. ToString prints the fields for inspection.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace CatalogViewer
{
    #region ShelfList

    [System.Reflection.Obfuscation(Exclude = true)]
    public class ShelfListItem
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public Common.XmlUri Uri { get; set; }
        public DateTime UpdateDateTime { get; set; }
        /// <summary>
        /// The "d" format gives the current culture's short date pattern, so the text depends on
        /// the machine's locale.
        /// </summary>
        [XmlIgnore]
        public string UpdateDate { get { return UpdateDateTime.ToString("d"); } }
        [XmlIgnore]
        public string Drive { get; set; }
        public string LastSelectedItem { get; set; }
        public Common.XmlUri LastSelectedFolder { get; set; }
        public string LastSelectedAuthor { get; set; }
        public string LastSelectedBox { get; set; }
        public SortMode SortMode { get; set; }
        public ViewMode ViewMode { get; set; }
        public double ScrollPercent { get; set; }
        public int BookCount { get; set; }
        /// <summary>
        /// A count of zero shows as empty text instead of "0".
        /// </summary>
        [XmlIgnore]
        public string BookCountText
        {
            get
            {
                if (BookCount== 0)
                    return "";
                return BookCount.ToString();
            }
        }
        public BookFileInfo.BoxingRule BoxingRule { get; set; }
        public BookFileInfo.BookNameRule BookNameRule { get; set; }
        public bool SupportVirtualArchive { get; set; }
        public int ItemSizeLevel_AllBook { get; set; }
        public int ItemSizeLevel_Author { get; set; } 
        public int ItemSizeLevel_Folder { get; set; }
        public int ItemSizeLevel_InBox { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before it applies stored values, so any element
        /// missing from the XML keeps these defaults.
        /// </summary>
        public ShelfListItem()
        {
            SupportVirtualArchive = true;
            ItemSizeLevel_AllBook = 1;
            ItemSizeLevel_Author = 1;
            ItemSizeLevel_Folder = 1;
            ItemSizeLevel_InBox = 2;
        }

        public void CheckDrive()
        {
            // Any exception leaves Drive as it was, including the one thrown when Uri is null.
            try
            {
                //ドライブ確認
                if (Uri.Uri.IsUnc)
                    Drive = Uri.Uri.Host;
                else if (Uri.Uri.IsLoopback)
                {
                    // For example, the root of D:\Books\x is "D:\".
                    string root = System.IO.Path.GetPathRoot(Uri.Uri.LocalPath);
                    // Only drive-letter roots pass this check, so other non-UNC paths leave Drive
                    // unset.
                    if (root.Length > 1 && root.ElementAt(1) == ':')
                    {
                        var di = new System.IO.DriveInfo(root);
                        // These labels are used when the volume has no label or the drive is not
                        // ready.
                        string type = 
                            di.DriveType == System.IO.DriveType.CDRom ? "光学ドライブ" :
                            di.DriveType == System.IO.DriveType.Fixed ? "ローカルドライブ" :
                            di.DriveType == System.IO.DriveType.Network ? "ネットワークドライブ" :
                            di.DriveType == System.IO.DriveType.NoRootDirectory ? "ルートなし" :
                            di.DriveType == System.IO.DriveType.Ram ? "RAMディスク" :
                            di.DriveType == System.IO.DriveType.Removable ? "リムーバブルドライブ" :
                            "タイプ不明";


                        // VolumeLabel is read only when the drive is ready, because DriveInfo
                        // throws otherwise. Substring(0, 2) keeps just "D:". A ready drive with an
                        // empty label falls back to the type text, so a fixed drive gives
                        // "ローカルドライブ (D:)".
                        if (di.IsReady)
                            Drive = (di.VolumeLabel.Length>0 ? di.VolumeLabel : type ) + " ("+ root.Substring(0,2) + ")";
                        else
                            Drive = type + " (" + root.Substring(0, 2) + ") NotReady";
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes one "Name: value" pair per line. BookNameRule, SupportVirtualArchive and the item
        /// size levels are not printed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();

            buff.Append("ID: ");
            buff.Append(ID);
            buff.Append("\nName: ");
            buff.Append(Name);
            buff.Append("\nUri: ");
            buff.Append(Uri);
            buff.Append("\nUpdateDateTime: ");
            buff.Append(UpdateDateTime);
            buff.Append("\nLastSelectedItem: ");
            buff.Append(LastSelectedItem);
            buff.Append("\nLastSelectedFolder: ");
            buff.Append(LastSelectedFolder);
            buff.Append("\nLastSelectedAuthor: ");
            buff.Append(LastSelectedAuthor);
            buff.Append("\nLastSelectedBox: ");
            buff.Append(LastSelectedBox);

            buff.Append("\nSortMode: ");
            buff.Append(this.SortMode);

            buff.Append("\nViewMode: ");
            buff.Append(this.ViewMode);

            buff.Append("\nScrollPercent: ");
            buff.Append(ScrollPercent);

            buff.Append("\nBookCount: ");
            buff.Append(BookCount);

            buff.Append("\nBoxingRule: ");
            buff.Append(BoxingRule);

            buff.Append("\nDrive: ");
            buff.Append(Drive);

            return buff.ToString();
        }

    }

    #endregion
}
