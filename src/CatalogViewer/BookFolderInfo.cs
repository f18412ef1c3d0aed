using Common;
using Common.Tasks;
using System.IO;
using Common.UI.Converters;
using System.Xml.Serialization;

namespace CatalogViewer
{
    public class BookFolderInfo : BookFileInfo
    {
        protected override string GetFileName()
        {
            return Path.GetFileName(_uri.LocalPath);
        }
    }
}
