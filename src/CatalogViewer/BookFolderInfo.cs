/*
 * Names a folder entry by the last segment of its Uri's local path, whatever isFile says.
 */
using System.IO;

namespace CatalogViewer
{
    public class BookFolderInfo : BookFileInfo
    {
        protected override string GetFileName(bool isFile)
        {
            return Path.GetFileName(Uri.LocalPath);
        }
    }
}
