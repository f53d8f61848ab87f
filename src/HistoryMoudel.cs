/*
 * Stores a reading position and book details as plain settable values with no checks: nothing
 * keeps page within maxPage or ties the current chapter title to its uri.
 */
namespace 摸鱼神器
{
    public class HistoryMoudel
    {
        public string guid { get; set; }
        public bool local { get; set; }
        public int page { get; set; }
        public int sourceIndex { get; set; }
        public string nowChapterTitle { get; set; }
        public string maxChapterTitle { get; set; }
        public string nowChapterUri { get; set; }
        public string uri { get; set; }
        public string name { get; set; }
        public string author { get; set; }
        public int maxPage { get; set; }

    }
}
