/*
 * Holds one page-list entry and shows its file name as list text.
 */
namespace PageViewer
{
    // ページ一覧に表示する 1 ページ分の情報
    public class EntryFileData
    {
        public int PageIndex;
        public string FileName;

        public override string ToString()
        {
            return FileName;
        }
    }
}
