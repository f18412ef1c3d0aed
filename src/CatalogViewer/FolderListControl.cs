/*
 * Shows the immediate subfolders of a current folder, taken from a flat list of full local folder
 * paths below a root. The user can walk down by clicking, go back up through a stack of visited
 * folders, or jump straight to the folder that holds a given path. Navigation replaces
 * CurrentFolder, rebuilds the list through Update and then reports the new folder through
 * FolderChanged, except for Init when told not to. Init has to run first, since Update, Back and
 * JumpIn read RootFolder's uri and AllFolderList. Each FolderListItem derives its display name
 * from its uri at the moment the uri is set.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;

using Common;
using NorreVo.Properties;

namespace CatalogViewer
{
    public class FolderListItem
    {
        private Uri     _uri;
        public Uri      uri
        {
            get
            {
                return _uri;
            }

            set
            {
                SetURI(value);
            }
        }

        public string   FolderName  {get; set;}

        /// <summary>
        /// The folder's last path segment is parsed as a book file name; a non-empty author gives a
        /// two-line name with the author above the title, and the parsed keywords are discarded.
        /// </summary>
        private void SetURI(Uri arg_uri)
        {
            _uri = arg_uri;
            List<string>    keywords = new List<string>();

            string file = Path.GetFileName(_uri.LocalPath);

            string author = "";
            string title = "";
            BookUtility.GetBookInfoByFileName(file, ref title, ref author, keywords);
            
            if (author != "")
            {
                FolderName = author + "\n" + title;
            }
            else
            {
                FolderName = title;
            }
        }
    }

    public class FolderListItem_Compare : Comparer<FolderListItem>
    {
        public override int Compare(FolderListItem x, FolderListItem y)
        {
            // Orders the list by display name, which can begin with the author.
            return x.FolderName.CompareTo(y.FolderName);
        }
    }

    /// <summary>
    /// FolderListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FolderListControl : UserControl
    {
        public Action<Uri>          FolderChanged;

        /// <summary>
        /// The folder the control cannot go above: Back stops there, and JumpIn measures paths
        /// relative to it.
        /// </summary>
        private FolderListItem      RootFolder          = new FolderListItem();

        private FolderListItem      CurrentFolder       = new FolderListItem();
        private List<FolderListItem> CurrentList         = new List<FolderListItem>();
        /// <summary>
        /// Full local paths of all known folders; only folders named here can appear in the list.
        /// </summary>
        private List<String>        AllFolderList;

        /// <summary>
        /// Folders to return to on Back, with the most recent on top.
        /// </summary>
        private Stack<FolderListItem>
                                    FolderStack         = new Stack<FolderListItem>();

        public Uri      SelectedItem
        {
            get
            {
                return CurrentFolder.uri;
            }

            set
            {
                // Because isFolder is true, setting a folder uri lands in that folder itself
                // rather than in its parent.
                JumpIn(value, true);
            }
        }

        public FolderListControl()
        {
            InitializeComponent();
        }

        public void Init(Uri root, List<String> folder_list, bool call_FolderChanged)
        {
            RootFolder.uri = root;
            CurrentFolder = RootFolder;
            // The root is pushed so that Back from a first-level folder pops back to it; the stack
            // is not cleared here.
            FolderStack.Push(CurrentFolder);

            AllFolderList = folder_list;
            Update();

            if (call_FolderChanged && FolderChanged != null)
                FolderChanged(CurrentFolder.uri);
        }

        private void Update(FolderListItem obj = null)
        {
            CurrentFolderName.Text = CurrentFolder.FolderName;

            if (CurrentFolder.uri.Equals(RootFolder.uri))
            {
                BackMark.Visibility = Visibility.Hidden;
            }
            else
            {
                BackMark.Visibility = Visibility.Visible;
            }

            CurrentList.Clear();
            FolderList.Items.Clear();

            HashSet<string> folderset = new HashSet<string>();

            string lpath = CurrentFolder.uri.LocalPath;
            foreach (string item in AllFolderList)
            {
                // Keeps only paths strictly below the current folder: with current R and entry
                // R\A\B, the rest is \A\B, the separator check rejects siblings like RX, and the
                // first segment A is kept.
                if (lpath.Length >= item.Length)
                    continue;

                if (lpath != item.Substring(0, lpath.Length))
                    continue;

                string sub = item.Substring(lpath.Length);

                if (sub[0] != '\\')
                    continue;
                sub = sub.Substring(1);

                int idx = sub.IndexOf('\\');
                if(idx > 0)
                {
                    sub = sub.Substring(0, idx);
                }

                // The set merges entries that share a first segment, so R\A and R\A\B list A once.
                folderset.Add(sub);
            }
           
            foreach (string item in folderset)
            {
                FolderListItem folderitem = new FolderListItem();
                // Each child's uri is built from the current path, so later Equals and LocalPath
                // comparisons line up with it.
                folderitem.uri = new Uri(lpath + @"\" + item);

                CurrentList.Add(folderitem);
            }

            CurrentList.Sort(new FolderListItem_Compare());

            int selected_index = -1;
            int count = 0;
            foreach (FolderListItem item in CurrentList)
            {
                FolderList.Items.Add(item);

                // When coming back from a folder, that folder is found in the rebuilt list so it
                // can be selected.
                if (obj != null && item.uri.Equals(obj.uri))
                {
                    selected_index = count;
                }

                count++;
            }

            // Layout is updated before selecting and scrolling so that ScrollIntoView works on the
            // new items.
            this.UpdateLayout();
            if (selected_index >= 0)
            {
                FolderList.SelectedItem = FolderList.Items[selected_index];
                FolderList.ScrollIntoView(FolderList.Items[selected_index]);
            }
        }

        public void Back()
        {
            // Does nothing before Init or at the root.
            if (CurrentFolder.uri == null)
                return;

            if (RootFolder.uri == null)
                return;

            if (CurrentFolder.uri.Equals(RootFolder.uri))
                return;

            FolderListItem exfolder = CurrentFolder;

            CurrentFolder = FolderStack.Pop();
            // Passing the folder just left makes Update highlight it in the parent's list.
            Update(exfolder);

            if (FolderChanged != null)
                FolderChanged(CurrentFolder.uri);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Back();
        }

        private void FolderList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private new void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FolderListItem item = ((ListViewItem)sender).Content as FolderListItem;

            if (item != null)
            {
                // Clicking an entry descends into it and remembers the current folder for Back.
                FolderStack.Push(CurrentFolder);
                CurrentFolder = item;
                Update();

                if(FolderChanged != null)
                    FolderChanged(CurrentFolder.uri);
            }
        }

        public void JumpIn(Uri uri, bool isFolder = false)
        {
            // Paths no longer than the root's are ignored, with no callback.
            if (RootFolder.uri.LocalPath.Length >= uri.LocalPath.Length)
                return;

            // Navigation restarts from the root with a fresh history and then descends one level
            // at a time.
            CurrentFolder = RootFolder;
            FolderStack.Clear();
            FolderStack.Push(CurrentFolder);
            Update();

            string path = uri.LocalPath.Substring(RootFolder.uri.LocalPath.Length + 1);
            // A trailing separator makes the folder itself count as a path segment instead of
            // being dropped like a file name.
            if (isFolder)
                path += "\\";

            // The last segment is dropped: for root R and R\A\B\f.zip the rest A\B\f.zip becomes
            // A\B, and with no separator (a file directly under the root) the control stays at the
            // root.
            int idx = path.LastIndexOf('\\');

            if (idx > 0)
            {
                path = path.Substring(0, idx);

                List<string> stack = new List<string>();

                // Segments are gathered last-first, so A\B gives [B, A], and the loop below walks
                // them from the end.
                while (true)
                {
                    idx = path.LastIndexOf('\\');
                    if(idx < 0)
                    {
                        stack.Add(path);
                        break;
                    }

                    stack.Add(path.Substring(idx + 1));
                    path = path.Substring(0, idx);
                }

                string cpath = RootFolder.uri.LocalPath;
                for (int i = stack.Count - 1; i >= 0; i--)
                {
                    cpath += "\\";
                    cpath += stack[i];

                    // Each cumulative path, R\A and then R\A\B, is matched against the current
                    // child list; an unmatched segment leaves the current folder in place, deeper
                    // paths then find no match, and descent stops at the deepest known folder.
                    foreach (var item in CurrentList)
                    {
                        if(item.uri.LocalPath == cpath)
                        {
                            FolderStack.Push(CurrentFolder);
                            CurrentFolder = item;
                            Update();
                            break;
                        }
                    }
                }
            }

            // Reported even when no segment matched and the root is still current.
            if (FolderChanged != null)
                FolderChanged(CurrentFolder.uri);
        }

        public void Reset()
        {
            // Returns to the root with cleared history and then notifies.
            CurrentFolder = RootFolder;
            FolderStack.Clear();
            FolderStack.Push(CurrentFolder);
            
            Update();
            
            if (FolderChanged != null)
                FolderChanged(CurrentFolder.uri);
        }
    }
}
