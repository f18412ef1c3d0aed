/*
 * Declares catalog view mode, thumbnail size and sort order enums, each numbered upward from zero.
 */
namespace CatalogViewer
{
    public enum ViewMode
    {
        AllBook = 0,
        Folder,
        Author,
        Box,
    }

    public enum ThumbSize
    {
        Small=0, Middle, Large,
    }

    public enum SortMode
    {
        Normal = 0,
        AddedDate,
        ReadedDate,
    }
}
