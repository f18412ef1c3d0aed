/*
 * Tile for one shelf entry, with all of its layout defined in XAML.
 */
using System.Windows.Controls;

namespace NorreVo.Shelf
{
	public partial class ShelfItemControl : UserControl
	{
		public ShelfItemControl()
		{
			this.InitializeComponent();
		}
	}
}
