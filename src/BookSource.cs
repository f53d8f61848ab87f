/*
 * Holds one site's crawling settings: the search address and request shape, the text encoding, the
 * regular expressions for search results, book pages, chapter lists and chapter text, the
 * replacements applied to chapter text, and a prefix for incomplete chapter links. Every member is
 * a settable property with no defaults or validation, so an instance is only as complete as
 * whatever fills it.
 */
using System.Collections.Generic;

namespace 摸鱼神器
{
    public class BookSource
    {
        public string name { get;set; }
        public string queryUrl { get; set; }//搜索榜单的链接，例如：http://www.23wxw.com/modules/article/search.php
        /// <summary>
        /// This dictionary is null until assigned, as is chapterContentReplaces; nothing here
        /// creates either one, so reading code must set them or allow for null.
        /// </summary>
        public Dictionary<string,string> RecommendUrls { get; set; }//自定义首页的链接地址，例如：http://www.23wxw.com/中的 {{ "玄幻","http://www.23wxw.com/xuanhuanxiaoshuo/" }}
        public string queryRegex { get; set; }//搜索榜单的请求方式，例如：{“searchkey=”,“searchtype=”,“searchsite”,“Submit={0}”}
        public string encoding { get; set; }//搜索请求的编码方式，例如GB2312和UTF-8，剩余的两个暂时没遇到过，不做赘述
        public string chapterTitle { get; set; }//匹配章节的章节名正则
        public string chapterLeftUriRegex { get; set; }//匹配章节的上一章链接正则
        public string chapterMuluUriRegex { get; set; }//匹配章节的目录链接正则
        public string chapterRightUriRegex { get; set; }//匹配章节的下一章链接正则
        public string queryField { get; set; }//匹配搜索的字段，例如（“<li><a href=\"(.*?)/\">(.*?)<\\/a><span>(.*?)<\\/span><em>(.*?)<\\/em><\\/li>”,”uri,name,author,chapter”）
        public string bookRegex { get; set; }//匹配书本的字段，例如（“<div class=\"btnlinks\">[\\s\\S]*<a href=\"(.*?)read\" class=\"read\">开始阅读<\\/a>”,”uri
        public string bookField { get; set; }//和queryField一样
        public string chapterRegex1 { get; set; }//匹配章节的字段，使用较多的一条链接，较为详细，例如（“<li><a href=\"(.*?)\">(.*?)<\\/a><span>(.*?)<\\/span><em>(.*?)<\\/em><\\/li>”,”uri,name,author,chapter”）
        public string chapterRegex2 { get; set; }//匹配章节的字段，使用但并不常用的一天链接，不太详细，例如（“<li><a href=\"(.*?)\">(.*?)<\\/a><\\/li>”,”uri,name”）
        public string chapterField { get; set; }//同上
        public string chapterContentRegex { get; set; }//匹配章节内容的字段，例如（“<div id=\"chaptercontent\">[\\s\\S]*?>([\\s\\S]*)?<\\/div>”）
        public Dictionary<string, string> chapterContentReplaces { get; set; }//匹配章节内容替换某些广告之类的字段，例如（正则：“\((.*?)\)”,替换为空）
        public string chapterUriAddHost { get; set; }//匹配章节内容链接时的补全，个别网站返回的地址有部分字段缺失，例如（例如：“http://cdn.23wxw.com/files/article/html/1/1129/”，返回的值为：“1/1129/91465.html”，所以就要再章节匹配的时候补全URL，剩下为：“http://cdn.23wxw.com/files/article/html/1/1129/1129/91465.html”)
    }
}
