/*
 * Holds one shelf entry: its folder location, display data and last view state, in a form that
 * XmlSerializer writes and reads. Properties marked XmlIgnore are derived or runtime-only; Drive
 * is rebuilt by CheckDrive after loading. The setters for Name, UpdateDateTime and BookCount go
 * through SetProperty.
 */
using Common;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using CatalogViewer;

namespace NorreVo.Shelf
{
	[Obfuscation(Exclude = true)]
	public class ShelfListItem : BindableBase
	{
		#region Property

		/// <summary>
		/// ShelfListSet.Load replaces Guid.Empty with a new Guid, and FileDragDrop gives each new
		/// entry a fresh one.
		/// </summary>
		public Guid ID { get; set; }

		private string _Name;
		public string Name
		{
			get { return this._Name; }
			set { this.SetProperty(ref this._Name, value); }
		}

		public XmlUri Uri { get; set; }

		private DateTime _UpdateDateTime;
		public DateTime UpdateDateTime
		{
			get { return this._UpdateDateTime; }
			// Passes the name of the derived text property UpdateDate, which formats this value,
			// rather than this property's own name.
			set { this.SetProperty(ref this._UpdateDateTime, value, "UpdateDate"); }
		}

		public string LastSelectedItem { get; set; }

		public XmlUri LastSelectedFolder { get; set; }

		public string LastSelectedAuthor { get; set; }

		public string LastSelectedBox { get; set; }

		public CatalogViewer.SortMode SortMode { get; set; }

		public CatalogViewer.ViewMode ViewMode { get; set; }

		public double ScrollPercent { get; set; }

		private int _BookCount;
		public int BookCount
		{
			get { return this._BookCount; }
			// Likewise passes BookCountText, the text derived from this count.
			set { this.SetProperty(ref this._BookCount, value, "BookCountText"); }
		}

		public CatalogViewer.BookFileInfo.BoxingRule BoxingRule { get; set; }

		public CatalogViewer.BookFileInfo.BookNameRule BookNameRule { get; set; }

		public bool SupportVirtualArchive { get; set; }

		public int ItemSizeLevel_AllBook { get; set; }

        public int ItemSizeLevel_Author { get; set; }

        public int ItemSizeLevel_Folder { get; set; }

        public int ItemSizeLevel_InBox { get; set; }


		#endregion

		#region Non XML Property

		[XmlIgnore]
		public string UpdateDate
		{
			// "d" gives the short date pattern of the current culture.
			get { return this.UpdateDateTime.ToString("d"); }
		}

		[XmlIgnore]
		public string Drive { get; set; }

		[XmlIgnore]
		public string BookCountText
		{
			get
			{
				// A zero count shows as empty text rather than "0".
				if (this.BookCount == 0)
					return "";

				return this.BookCount.ToString();
			}
		}

		[XmlIgnore]
		public Visibility ItemVisibility { get; set; }

		#endregion


		#region Constructor

		/// <summary>
		/// These defaults apply to entries created in code and to XML that lacks these elements:
		/// virtual archives on, size level 1 for three views and 2 for the box view.
		/// </summary>
		public ShelfListItem()
		{
			this.SupportVirtualArchive = true;
			this.ItemSizeLevel_AllBook = 1;
			this.ItemSizeLevel_Author = 1;
			this.ItemSizeLevel_Folder = 1;
			this.ItemSizeLevel_InBox = 2;
        }

		#endregion


		#region Function

		/// <summary>
		/// Fills Drive from Uri. A UNC path gives the server host, so "\\srv\books" gives "srv". A
		/// local path with a drive letter gives the volume label, or a drive type label when the
		/// label is empty, followed by the letter, as in "Data (D:)". An unready drive gets the
		/// type label plus "NotReady". Other URIs leave Drive unchanged, and any exception,
		/// including one from a null Uri, is swallowed.
		/// </summary>
		public void CheckDrive()
		{
			try
			{
				if (this.Uri.Uri.IsUnc)
				{
					this.Drive = this.Uri.Uri.Host;
				}
				else if (this.Uri.Uri.IsLoopback)
				{
					string root = Path.GetPathRoot(this.Uri.Uri.LocalPath);
					// Only roots like "C:\" are looked up; a root without a drive letter is left
					// alone.
					if (root.Length > 1 && root.ElementAt(1) == ':')
					{
						DriveInfo info = new DriveInfo(root);
						string type;

						switch (info.DriveType)
						{
							case DriveType.CDRom:
								type = "光学ドライブ"; break;
							case DriveType.Fixed:
								type = "ローカルドライブ"; break;
							case DriveType.Network:
								type = "ネットワークドライブ"; break;
							case DriveType.NoRootDirectory:
								type = "ルートなし"; break;
							case DriveType.Ram:
								type = "RAMディスク"; break;
							case DriveType.Removable:
								type = "リムーバブルドライブ"; break;
							case DriveType.Unknown:
							default:
								type = "タイプ不明"; break;
						}

						if (info.IsReady)
							this.Drive = (info.VolumeLabel.Length > 0 ? info.VolumeLabel : type) + " (" + root.Substring(0, 2) + ")";
						else
							this.Drive = type + " (" + root.Substring(0, 2) + ") NotReady";
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Multi-line text for debugging, with one field per line.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("ID: "); sb.Append(this.ID);
			sb.Append("\nName: "); sb.Append(this.Name);
			sb.Append("\nUri: "); sb.Append(this.Uri);
			sb.Append("\nUpdateDateTime: "); sb.Append(this.UpdateDateTime);
			sb.Append("\nLastSelectedItem: "); sb.Append(this.LastSelectedItem);
			sb.Append("\nLastSelectedFolder: "); sb.Append(this.LastSelectedFolder);
			sb.Append("\nLastSelectedAuthor: "); sb.Append(this.LastSelectedAuthor);
			sb.Append("\nLastSelectedBox: "); sb.Append(this.LastSelectedBox);
			sb.Append("\nSortMode: "); sb.Append(this.SortMode);
			sb.Append("\nViewMode: "); sb.Append(this.ViewMode);
			sb.Append("\nScrollPercent: "); sb.Append(this.ScrollPercent);
			sb.Append("\nBookCount: "); sb.Append(this.BookCount);
			sb.Append("\nBoxingRule: "); sb.Append(this.BoxingRule);
			sb.Append("\nDrive: "); sb.Append(this.Drive);

			return sb.ToString();
		}

		#endregion
	}
}
