/*
 * Shows one shelf group as a collapsible header above a panel of ShelfItemControl tiles, and turns
 * pointer input on those tiles into run, menu and drag actions that it reports through its Action
 * callbacks. Setup builds one tile per entry of GroupData.Items. Every later change keeps
 * ShelfPanel.Children and GroupData.Items in the same order, so one index addresses both. A press
 * runs a two-stage scale animation, and the end of that animation marks a long press. Moving after
 * a long press starts a drag that carries a DDItem, so another group can take the entry and call
 * back to remove it here. Dropped folders and shortcuts become new entries.
 */
using CatalogViewer;
using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace NorreVo.Shelf
{
	public partial class ShelfGroupControl : UserControl, INotifyPropertyChanged, IDisposable
	{
		#region Property

		/// <summary>
		/// Set only by Setup. Every handler below reads and edits this list directly, so Setup must
		/// run before any user input reaches the control.
		/// </summary>
		public ShelfList GroupData { get; private set; }
		/// <summary>
		/// Bound from XAML through DataContext. ApplyGroupName raises the change notification
		/// because this setter does not.
		/// </summary>
		public string GroupName { get; private set; }

		#endregion



		#region Event

		// PropertyChanged 
		public event PropertyChangedEventHandler PropertyChanged;

		// Deleted 削除
		public Action<ShelfGroupControl> Deleted { get; set; }

		// OrderChanged 順序変更
		public Action<ShelfGroupControl, int> OrderChanged { get; set; }

		// ItemExecuted 本棚の実行
		public Action<ShelfListItem> ItemExecuted { get; set; }

		// ItemMenuOpened 本棚の右クリックメニュー
		public Action<ShelfListItem> ItemMenuOpened { get; set; }

		// ItemDragStarted 本棚のドラッグ
		public Action<ShelfListItem> ItemDragStarted { get; set; }

		#endregion



		#region Constructor

		public ShelfGroupControl()
		{
			this.InitializeComponent();

			// Makes the XAML bindings, such as GroupName, resolve against this control.
			this.DataContext = this;
			this.AllowDrop = true;
			// The group-level Item_Drop takes an entry dropped on the group but not on a tile and
			// appends it to the end. FileDragDrop takes files and folders.
			this.Drop += this.Item_Drop;
			this.Drop += this.FileDragDrop;
			// Hooked to DragOver rather than DragEnter, so the Copy effect is set again on every
			// move over the control.
			this.DragOver += this.FileDragEnter;
		}

		protected virtual void Dispose(bool disposing)
		{
			// The drag ghost exists only while a drag is in progress; it is the only thing
			// released here.
			if (disposing && this.ShelfItemAdorner != null)
				this.ShelfItemAdorner.Dispose();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion



		#region Function

		/// <summary>
		/// Rebuilds every tile from scratch, so FileDragDrop also uses it to refresh after adding
		/// entries. With null it clears the panel and the name and returns before the expansion
		/// state is read.
		/// </summary>
		public void Setup(ShelfList groupData)
		{
			this.GroupData = groupData;

			this.ShelfPanel.Children.Clear();

			if (this.GroupData == null)
			{
				this.GroupName = "";
				return;
			}

			this.ApplyGroupName();

			foreach (ShelfListItem item in this.GroupData.Items)
			{
				var ctrl = this.GenShelfItemControl(item);
				this.ShelfPanel.Children.Add(ctrl);
			}

			this.ApplyExpantion();
		}

		private void ApplyGroupName()
		{
			// For a group named "Comics" with 3 entries the header reads "Comics (3)". Callers
			// rerun this after every add or remove so the count stays current.
			this.GroupName = this.GroupData.Name + " (" + this.GroupData.Items.Count.ToString() + ")";
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GroupName"));
		}

		private void ApplyExpantion()
		{
			// The panel, the separator and the toggle all follow the stored Expand flag, so the
			// state survives a rebuild by Setup.
			Visibility visible = this.GroupData.Expand ? Visibility.Visible : Visibility.Collapsed;
			this.ShelfPanel.Visibility = visible;
			this.TitleSeparator.Visibility = visible;
			this.ExpandButton.IsChecked = this.GroupData.Expand;
		}

		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			// Stores the new state on the data first, then ApplyExpantion redraws from it. An
			// indeterminate check counts as collapsed.
			this.GroupData.Expand = this.ExpandButton.IsChecked.GetValueOrDefault();
			this.ApplyExpantion();
		}

		private void ToggleButton_Loaded(object sender, RoutedEventArgs e)
		{
			var btn = (System.Windows.Controls.Primitives.ToggleButton)sender;
			// IsChecked binds two-way by default. Pressing the button therefore opens the menu,
			// and closing the menu unchecks the button.
			btn.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding() { Path = new PropertyPath("IsOpen"), Source = btn.ContextMenu });
			// Makes the menu drop down below the button that opened it.
			btn.ContextMenu.PlacementTarget = btn;
			btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
		}

		private void GropNameChange_Click(object sender, RoutedEventArgs e)
		{
			TextInputDialog dialog = new TextInputDialog();
			Window window = Window.GetWindow(this);
			dialog.Owner = window;
			dialog.ShowInTaskbar = false;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			// The owner window stays blurred while the modal dialog is open, and the blur is
			// cleared afterwards whatever the result.
			System.Windows.Media.Effects.BlurEffect be = new System.Windows.Media.Effects.BlurEffect();
			be.Radius = 10.0;
			window.Effect = be;

			dialog.Text = this.GroupData.Name;
			dialog.ShowDialog();
			// Only OK renames. The header is rebuilt so the count suffix is kept.
			if (dialog.DialogResult.GetValueOrDefault())
			{
				this.GroupData.Name = dialog.Text;
				this.ApplyGroupName();
			}

			window.Effect = null;
		}

		private void GropDelete_Click(object sender, RoutedEventArgs e)
		{
			bool delete = false;

			// A group with entries asks for confirmation because its entries go with it. An empty
			// group is removed at once.
			if (this.GroupData.Items.Count > 0)
			{
				string message = string.Format("「{0}」に含まれる本棚（{1}架）の登録が抹消されます。\n続行してもよろしいでしょうか？", this.GroupData.Name, this.GroupData.Items.Count);
				if (MessageBox.Show(Window.GetWindow(this), message, "グループの削除", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
					delete = true;
			}
			else
			{
				delete = true;
			}

			// The control only reports the request; whoever receives Deleted does the removal.
			if (delete)
				this.Deleted?.Invoke(this);
		}

		private void MoveUp_Click(object sender, RoutedEventArgs e)
		{
			// The offset tells the OrderChanged receiver which way to move this group: -1 up, 1
			// down.
			this.OrderChanged?.Invoke(this, -1);
		}

		private void MoveDown_Click(object sender, RoutedEventArgs e)
		{
			this.OrderChanged?.Invoke(this, 1);
		}



		// ファイルドロップ - エンター
		private void FileDragEnter(object sender, DragEventArgs e)
		{
			// Accepts with Copy only when the data carries file paths; other drag data is left
			// alone here.
			if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				e.Effects = DragDropEffects.Copy;
				e.Handled = true;
			}
		}

		// ファイルドロップ - ドロップ
		private void FileDragDrop(object sender, DragEventArgs e)
		{
			// ドロップされたファイル
			string[] drops = e.Data.GetData(DataFormats.FileDrop) as string[];
			// Each path is resolved to a folder. A .lnk file resolves to its shortcut target and
			// any other file to its containing folder. A folder resolves to itself, unless a
			// target.lnk among its first two files points elsewhere.
			if (drops != null)
			{
				e.Handled = true;
				bool changed = false;

				foreach (string drop in drops)
				{
					string target = "";

					if (System.IO.File.Exists(drop))
					{
						// 単体のファイル
						if (System.IO.Path.GetExtension(drop) == ".lnk")
							target = Common.Utility.GetShortcutTarget(drop);
						else
							target = System.IO.Path.GetDirectoryName(drop);
					}
					else if (System.IO.Directory.Exists(drop))
					{
						// 単体のフォルダ
						target = drop;

						int count = 0;
						System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(drop);
						foreach (System.IO.FileInfo f in di.GetFiles())
						{
							// Only the first two files returned are examined. If target.lnk comes
							// third, the folder itself is kept.
							if (++count > 2)	// 高速化目的
								break;

							if (System.IO.Path.GetFileName(f.FullName).CompareTo("target.lnk") == 0)
							{
								target = Common.Utility.GetShortcutTarget(f.FullName);
								break;
							}
						}
					}

					// A path that resolves to nothing, or to a folder that does not exist, is
					// skipped without notice.
					if (target.Length > 0 && System.IO.Directory.Exists(target))
					{
						// リストに追加
						ShelfListItem item = new ShelfListItem();
						// For example, "D:\Books\Manga" gives the name "Manga". CheckDrive then
						// fills Drive from the new Uri.
						item.Name = System.IO.Path.GetFileName(target);
						item.Uri = (XmlUri)new Uri(target);
						item.ID = Guid.NewGuid();
						item.UpdateDateTime = DateTime.Now;
						item.CheckDrive();
						this.GroupData.Items.Add(item);
						changed = true;
					}
				}

				// A single Setup after the loop rebuilds the panel once for all new entries and
				// refreshes the count.
				if (changed)
					this.Setup(this.GroupData);
			}
		}



		/// <summary>
		/// Every tile, whether built in Setup or for a moved entry in Item_Drop, comes from here so
		/// it gets the same input and drag-drop handlers.
		/// </summary>
		private ShelfItemControl GenShelfItemControl(ShelfListItem source)
		{
			ShelfItemControl ctrl = new ShelfItemControl { DataContext = source };

			ctrl.MouseLeftButtonUp += this.Item_MouseLeftButtonUp;
			ctrl.PreviewMouseDown += this.Item_PreviewMouseDown;
			ctrl.PreviewTouchDown += this.Item_PreviewTouchDown;
			ctrl.PreviewStylusDown += this.Item_PreviewStylusDown;

			ctrl.MouseRightButtonUp += this.Item_MouseRightButtonUp;

			ctrl.PreviewMouseMove += this.Item_PreviewMouseMove;
			ctrl.PreviewStylusMove += this.Item_PreviewStylusMove;
			ctrl.PreviewTouchMove += this.Item_PreviewTouchMove;

			ctrl.PreviewDragEnter += this.Item_PreviewDragEnter;
			ctrl.Drop += this.Item_Drop;

			return ctrl;
		}

		#endregion



		#region UI

		private void Item_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Mouse events promoted from stylus or touch are skipped so one press is not handled
			// twice.
			if (e.StylusDevice != null)
				return;

			this.Item_ButtonDown(sender, e, e.GetPosition(this));
		}

		private void Item_PreviewTouchDown(object sender, TouchEventArgs e)
		{
			this.Item_ButtonDown(sender, e, e.GetTouchPoint(this).Position);
		}

		private void Item_PreviewStylusDown(object sender, StylusDownEventArgs e)
		{
			this.Item_ButtonDown(sender, e, e.GetPosition(this));
		}

		private void Item_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// A right click cancels any press animation and opens the entry menu directly, without
			// the long-press timing.
			this.StopPressAnimation();

			ShelfListItem item = (sender as ShelfItemControl).DataContext as ShelfListItem;
			this.ItemMenuOpened?.Invoke(item);
		}

		private void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.StopPressAnimation();

			ShelfListItem item = (sender as ShelfItemControl).DataContext as ShelfListItem;

			// Phase 1 means the release came before the press animation finished. Phase 2 means
			// the long press finished without a drag. Phase 3, after a drag, runs neither.
			if (this._MDPhase == 1)	// 軽押し
				this.ItemExecuted?.Invoke(item);

			if (this._MDPhase == 2)	// 長押し
				this.ItemMenuOpened?.Invoke(item);

			// With the phase reset to 0, later moves ignore this press.
			this._MDPhase = 0;
			this.DDComplete();
		}

		private void Item_ButtonDown(object sender, InputEventArgs e, Point pos)
		{
			// Marking the preview event handled stops the press from travelling further along the
			// route.
			e.Handled = true;

			FrameworkElement element = sender as FrameworkElement;

			this._MDPhase = 1;
			// Stored in screen coordinates so movement can be measured against it from any
			// handler. The item-relative copy keeps where on the tile the press landed and is
			// passed to ContentAdorner for the drag ghost.
			this._MDPoint = this.PointToScreen(pos);
			this._MDPointItemOffset = element.PointFromScreen(this._MDPoint);

			// PressCompleted runs only if both stages finish, about 400 ms after the press: a 300
			// ms shrink, then a 100 ms grow.
			this.StartPressAnimation(sender as ShelfItemControl, this.PressCompleted);
		}

		private Point _MDPoint;             // ドラッグ開始時のマウス座標（スクリーン座標系）
		private Point _MDPointItemOffset;   // ドラッグ開始時のマウス座標（アイテム座標系）
		/// <summary>
		/// 0 means no press is being tracked.
		/// </summary>
		private int _MDPhase = 0;           // 軽押し = 1, 長押し = 2, ドラッグ = 3
		/// <summary>
		/// The tile being dragged stays dimmed while the drag lasts. DDComplete restores and clears
		/// it.
		/// </summary>
		private ShelfItemControl _MDItem;



		/// <summary>
		/// The shrink stage; its completion starts StoryboardB.
		/// </summary>
		private Storyboard StoryboardA;
		/// <summary>
		/// The grow stage, held at its end value until stopped. Its completion marks the long
		/// press.
		/// </summary>
		private Storyboard StoryboardB;

		private void PressCompleted()
		{
			this._MDPhase = 2;
		}

		/// <summary>
		/// Both storyboards animate the first child of the tile's RenderTransform group. The tile
		/// must therefore supply a transform group whose first child has ScaleX and ScaleY.
		/// </summary>
		private void StartPressAnimation(ShelfItemControl item, Action action)
		{
			Duration interval = new Duration(new TimeSpan(0, 0, 0, 0, 300));
			DoubleAnimation scaleXAnimeA = new DoubleAnimation();
			scaleXAnimeA.Duration = interval;
			scaleXAnimeA.From = 1.0;
			scaleXAnimeA.To = 0.9;
			DoubleAnimation scaleYAnimeA = new DoubleAnimation();
			scaleYAnimeA.Duration = interval;
			scaleYAnimeA.From = 1.0;
			scaleYAnimeA.To = 0.9;
			scaleYAnimeA.Completed += (s, e) =>
			{
				// StopPressAnimation may already have cleared StoryboardB, in which case nothing
				// further starts.
				if (this.StoryboardB != null)
					this.StoryboardB.Begin();
			};

			Storyboard.SetTargetProperty(scaleXAnimeA, new PropertyPath("RenderTransform.Children[0].ScaleX"));
			Storyboard.SetTargetProperty(scaleYAnimeA, new PropertyPath("RenderTransform.Children[0].ScaleY"));
			Storyboard.SetTarget(scaleXAnimeA, item);
			Storyboard.SetTarget(scaleYAnimeA, item);

			this.StoryboardA = new Storyboard();
			this.StoryboardA.Children.Add(scaleXAnimeA);
			this.StoryboardA.Children.Add(scaleYAnimeA);

			this.StoryboardA.Begin();

			// Stage B is built now but starts only from stage A's completion.
			Duration interval2 = new Duration(new TimeSpan(0, 0, 0, 0, 100));
			DoubleAnimation scaleXAnimeB = new DoubleAnimation();
			scaleXAnimeB.Duration = interval2;
			scaleXAnimeB.From = 0.9;
			scaleXAnimeB.To = 1.2;
			DoubleAnimation scaleYAnimeB = new DoubleAnimation();
			scaleYAnimeB.Duration = interval2;
			scaleYAnimeB.From = 0.9;
			scaleYAnimeB.To = 1.2;
			scaleYAnimeB.Completed += (s, e) =>
			{
				if (action != null)
					action.Invoke();
			};

			Storyboard.SetTargetProperty(scaleXAnimeB, new PropertyPath("RenderTransform.Children[0].ScaleX"));
			Storyboard.SetTargetProperty(scaleYAnimeB, new PropertyPath("RenderTransform.Children[0].ScaleY"));
			Storyboard.SetTarget(scaleXAnimeB, item);
			Storyboard.SetTarget(scaleYAnimeB, item);

			this.StoryboardB = new Storyboard();
			this.StoryboardB.FillBehavior = FillBehavior.HoldEnd;
			this.StoryboardB.Children.Add(scaleXAnimeB);
			this.StoryboardB.Children.Add(scaleYAnimeB);
		}

		private void StopPressAnimation()
		{
			if (this.StoryboardA != null)
				this.StoryboardA.Stop();

			if (this.StoryboardB != null)
				this.StoryboardB.Stop();

			// After this, a stage-A completion finds StoryboardB null and starts nothing.
			this.StoryboardA = null;
			this.StoryboardB = null;
		}



		private void Item_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.StylusDevice != null)
				return;

			this.Item_PreviewMove(sender, e, e.GetPosition(this));
		}

		private void Item_PreviewTouchMove(object sender, TouchEventArgs e)
		{
			this.Item_PreviewMove(sender, e, e.GetTouchPoint(this).Position);
		}

		private void Item_PreviewStylusMove(object sender, StylusEventArgs e)
		{
			this.Item_PreviewMove(sender, e, e.GetPosition(this));
		}

		private void Item_PreviewMove(object sender, InputEventArgs e, Point pos)
		{
			// Distance is measured in screen coordinates from the press point. In phase 1, a move
			// beyond 50 cancels the press, so the later release executes nothing. In phase 2, a
			// move of at least 20 starts the drag.
			Point point = this.PointToScreen(pos);
			Vector vec = this._MDPoint - point;

			if (this._MDPhase == 0)
				return;

			if (this._MDPhase == 1)
			{
				if (vec.Length > 50)
				{
					this.StopPressAnimation();
					this.DDComplete();
					this._MDPhase = 0;
				}
			}
			else if (this._MDPhase == 2)
			{
				// Once a long press is held, moves are consumed here and go no further along the
				// route.
				e.Handled = true;

				// ドラッグ開始
				if (vec.Length < 20)
					return;

				this.StopPressAnimation();

				this._MDPhase = 3;
				this._MDItem = sender as ShelfItemControl;
				// The source tile stays in place, dimmed, until the drop decides where the entry
				// goes.
				this._MDItem.Opacity = 0.3;

				DDItem value = new DDItem();
				value.GroupCtrl = this;
				value.ItemCtrl = this._MDItem;
				// The receiving group's Item_Drop calls this after adding its own copy. Removing
				// by index works only because tiles and entries share positions.
				value.Accepted = () =>
				{
					int index = this.ShelfPanel.Children.IndexOf(this._MDItem);
					this.ShelfPanel.Children.RemoveAt(index);
					this.GroupData.Items.RemoveAt(index);
					this.ApplyGroupName();
				};

				// The ghost gets a fresh tile bound to the same entry, since the original tile
				// stays in the panel.
				ShelfItemControl ctrl = new ShelfItemControl();
				ctrl.DataContext = this._MDItem.DataContext;

				this.ShelfItemAdorner = new ContentAdorner(this, ctrl, null, this._MDPointItemOffset);
				this.ShelfItemAdorner.SetScreenPosition(point);

				// Hooked on the main window so the ghost follows the pointer across the whole
				// window, not just this group.
				Application.Current.MainWindow.PreviewDragOver += this.AdornerDragOver;
				Application.Current.MainWindow.PreviewDragLeave += this.AdornerDragLeave;
				Application.Current.MainWindow.PreviewDragEnter += this.AdornerDragEnter;

				DataObject data = new DataObject("NorreVoShelf", value);

				// DoDragDrop blocks until the drag ends, so the cleanup and unhooking below run
				// after the drop or cancel. The phase stays 3 until the next press or left-button
				// release.
				DragDrop.DoDragDrop(this, data, DragDropEffects.Move | DragDropEffects.Scroll);

				this.DDComplete();				

				Application.Current.MainWindow.PreviewDragOver -= this.AdornerDragOver;
				Application.Current.MainWindow.PreviewDragLeave -= this.AdornerDragLeave;
				Application.Current.MainWindow.PreviewDragEnter -= this.AdornerDragEnter;
			}
		}

		private void AdornerDragOver(object s, DragEventArgs e)
		{
			// Converts the pointer to screen coordinates because the ghost is positioned in screen
			// space.
			if (this.ShelfItemAdorner != null)
				this.ShelfItemAdorner.SetScreenPosition(this.PointToScreen(e.GetPosition(this)));
		}

		private void AdornerDragLeave(object s, DragEventArgs e)
		{
			// Leaving the window hides the ghost; AdornerDragEnter shows it again at 0.7 opacity.
			if (this.ShelfItemAdorner != null)
				this.ShelfItemAdorner.Opacity = 0;
		}

		private void AdornerDragEnter(object s, DragEventArgs e)
		{
			if (this.ShelfItemAdorner != null)
				this.ShelfItemAdorner.Opacity = 0.7;
		}

		#endregion



		#region D&D

		/// <summary>
		/// Payload of the "NorreVoShelf" drag format. It records which group and tile started the
		/// drag and holds the callback that removes the entry from that group.
		/// </summary>
		private class DDItem
		{
			public ShelfGroupControl GroupCtrl;
			public ShelfItemControl ItemCtrl;
			public Action Accepted;
		}

		private ContentAdorner ShelfItemAdorner;

		// D&D入力のPreview
		private void Item_PreviewDragEnter(object sender, DragEventArgs e)
		{
			// Only entry drags are handled here; file drops fall through.
			if (!e.Data.GetDataPresent("NorreVoShelf"))
				return;

			DDItem ddItem = e.Data.GetData("NorreVoShelf") as DDItem;
			e.Effects = DragDropEffects.Move;

			// For a drag from another group only the Move effect is set; the transfer happens in
			// Item_Drop.
			if (ddItem.GroupCtrl != this)
				return;

			ShelfItemControl target = sender as ShelfItemControl;

			// Reorders live while hovering, with both indexes taken before removal. For [A,B,C,D],
			// dragging A onto C gives target 2 and source 0. Removing A leaves [B,C,D], and
			// inserting at 2 gives [B,C,A,D]. The entry list gets the same two steps so positions
			// stay aligned.
			int target_idx = this.ShelfPanel.Children.IndexOf(target);
			int src_idx = this.ShelfPanel.Children.IndexOf(ddItem.ItemCtrl);

			this.ShelfPanel.Children.RemoveAt(src_idx);
			this.ShelfPanel.Children.Insert(target_idx, ddItem.ItemCtrl);

			ShelfListItem item = this.GroupData.Items.ElementAt(src_idx);
			this.GroupData.Items.RemoveAt(src_idx);
			this.GroupData.Items.Insert(target_idx, item);
		}

		// D&D入力のドロップ
		private void Item_Drop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent("NorreVoShelf"))
				return;

			DDItem ddItem = e.Data.GetData("NorreVoShelf") as DDItem;
			e.Handled = true;

			// A same-group drop needs nothing more, since the reordering already happened during
			// the hover.
			if (ddItem.GroupCtrl == this)
				return;

			// 新しいコントロールを作って追加し、元のは削除(デタッチするだけだとマウス座標系が変わり正常に動作しない)
			ShelfListItem src = ddItem.ItemCtrl.DataContext as ShelfListItem;
			ShelfItemControl item = this.GenShelfItemControl(src);
			// The entry is appended, so a tile from another group always lands at the end.
			this.GroupData.Items.Add(src);
			this.ShelfPanel.Children.Add(item);
			this.ApplyGroupName();

			// The source group's removal runs last, once this group holds the entry.
			ddItem.Accepted.Invoke();
		}



		/// <summary>
		/// Each part is guarded by a null check, so this can run after a plain press as well as
		/// after a drag.
		/// </summary>
		private void DDComplete()
		{
			if (this._MDItem != null)
			{
				this._MDItem.Opacity = 1;
				this._MDItem = null;
			}

			if (this.ShelfItemAdorner != null)
			{
				this.ShelfItemAdorner.Detach();
				this.ShelfItemAdorner.Dispose();
				this.ShelfItemAdorner = null;
			}
		}

		#endregion
	}
}
