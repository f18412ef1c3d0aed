// WPF の CatalogViewer.BookManager の代わり (BookFileInfo.InitBox が FolderList だけを使う)
using System.Collections.Generic;

namespace CatalogViewer
{
    public class BookManager
    {
        /// <summary>
        /// Starts empty, and each boxing test passes a fresh instance.
        /// </summary>
        public List<string> FolderList = new List<string>();
    }
}
