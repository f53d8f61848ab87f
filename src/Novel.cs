/*
 * Describes one book: listing details kept as strings, the BookSource it came from, and its
 * chapter list, which stays null until assigned; numbers such as wordNumber and now_line are
 * stored as text.
 */
using System.Collections.Generic;

namespace 摸鱼神器
{
    public class Novel
    {
        public string name { get; set; }
        public string uri { get; set; }
        public string author { get; set; }
        public string classification { get; set; }
        public string status { get; set; }
        public string wordNumber { get; set; }
        public string updateTime { get; set; }
        public string chapter { get; set; }
        public string now_chapter { get; set; }
        public string now_line { get; set; }
        public BookSource bookSource { get; set; }

        public List<Chapter> chapters { get; set; }
    }
}
