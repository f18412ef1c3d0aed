/*
 * Lets the user rename the configured color labels. The constructor copies each label's name and
 * color into ItemList for binding, and OK writes the names back by position and sets Edited.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common
{
	public partial class LabelEditDialog : Window
	{
		public bool Edited { get; private set; }
		public List<LabelItem> ItemList
		{
			get; set;
		}

		public class LabelItem
		{
			public Brush Brush
			{
				get; set;
			}
			public string Name
			{
				get; set;
			}
		}

		public LabelEditDialog()
		{
			InitializeComponent();
			this.DataContext = this;
			Edited = false;
			this.MouseLeftButtonDown += (sender, e) => { this.DragMove(); };

			this.ItemList = new List<LabelItem>();
			foreach (var label in Config.nv.ColorLabels)
			{
				var item = new LabelItem();
				// The packed color keeps red, green and blue in its three high bytes and ignores
				// the low byte; 0xFF800000 gives 255, 128, 0.
				var r = (byte)(label.Color >> 24);
				var g = (byte)(label.Color >> 16);
				var b = (byte)(label.Color >> 8);
				item.Name = label.Name;
				item.Brush = new SolidColorBrush(Color.FromRgb(r, g, b));
				ItemList.Add(item);
			}
		}
		private void Apply()
		{
			try
			{
				int idx = 0;
				foreach (var label in Config.nv.ColorLabels)
				{
					var item = ItemList[idx++];
					// An empty name becomes "ラベル" plus its 1-based position. Any exception, such
					// as a list shorter than the labels, is swallowed.
					label.Name = item.Name.Length > 0 ? item.Name : string.Format("ラベル{0}", idx);
				}
			}
			catch
			{

			}
		}
		private void OkClicked(object sender, RoutedEventArgs e)
		{
			Edited = true;
			Apply();
			this.Close();

		}
	}
}
