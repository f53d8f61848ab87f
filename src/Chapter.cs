/*
 * Pairs a chapter's display name with its link; both start null.
 */
namespace 摸鱼神器
{
    public class Chapter
    {
        public string name { get; set; }
        public string uri { get; set; }
    }
}
