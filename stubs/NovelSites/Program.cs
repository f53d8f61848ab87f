// Stand-in for the two novel web sites that the program's book sources name, which this machine
// cannot reach: 笔趣阁 (search at so.biqusoso.com, books at www.biqiugex.com, GBK pages with the
// charset in a meta tag) and 顶点小说 (www.dingdiann.com, UTF-8). It answers by Host name over HTTPS
// on 127.0.0.1:443 from a small catalogue of its own, with pages shaped so that each site's rules
// in the program match them. Arguments: the certificate and key files (PEM) that stubs/setup makes.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var gbk = Encoding.GetEncoding("gbk");

// 笔趣阁's 星河纪元 has a chapter that the site answers with 404, as a broken site does.
var biquge = new[] { new Book(1, "剑来长歌", "青山客", 3), new Book(2, "星河纪元", "北辰", 3, 2) };
var dingdian = new[] { new Book(1, "剑来长歌", "青山客", 3), new Book(3, "凡人问道", "白石", 7) };

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 443,
    listen => listen.UseHttps(X509Certificate2.CreateFromPemFile(args[0], args[1]))));
var app = builder.Build();
app.Run(async context =>
{
    var path = context.Request.Path.Value;
    var query = context.Request.QueryString.Value ?? "";
    string html = null;
    var encoding = Encoding.UTF8;
    switch (context.Request.Host.Host)
    {
        case "so.biqusoso.com":
            encoding = gbk;
            if (path == "/s.php")
                html = BiqugeSearch(Find(biquge, Param(query, "q", gbk)));
            break;
        case "www.biqiugex.com":
            encoding = gbk;
            html = Page(biquge, path, "/book/{0}/", BiqugeContents, BiqugeChapter);
            break;
        case "www.dingdiann.com":
            html = path == "/searchbook.php"
                ? DingdianSearch(Find(dingdian, Param(query, "keyword", Encoding.UTF8)))
                : Page(dingdian, path, "/ddk{0}/", DingdianContents, DingdianChapter);
            break;
    }
    if (html == null)
    {
        context.Response.StatusCode = 404;
        await context.Response.WriteAsync("404 Not Found");
        return;
    }
    context.Response.ContentType = encoding == gbk ? "text/html" : "text/html; charset=utf-8";
    await context.Response.Body.WriteAsync(encoding.GetBytes(html));
});
app.Run();

// A query parameter decoded in the encoding the site expects it in.
static string Param(string query, string name, Encoding encoding)
{
    var match = Regex.Match(query, "[?&]" + name + "=([^&]*)");
    return HttpUtility.UrlDecode(match.Groups[1].Value, encoding).Trim();
}

static IEnumerable<Book> Find(Book[] books, string words) =>
    books.Where(book => words.Length > 0 && (book.name.Contains(words) || book.author.Contains(words)));

// The contents page of a book, or one of its chapters; null where the site has no such page.
static string Page(Book[] books, string path, string bookPath, Func<Book, string, string> contents, Func<Book, string, int, string> chapter)
{
    foreach (var book in books)
    {
        var root = string.Format(bookPath, book.id);
        if (path == root) return contents(book, root);
        var match = Regex.Match(path, "^" + Regex.Escape(root) + "(\\d+)\\.html$");
        if (!match.Success) continue;
        var number = int.Parse(match.Groups[1].Value);
        if (number < 1 || number > book.chapters || number == book.broken) return null;
        return chapter(book, root, number);
    }
    return null;
}

static string Title(int number) => "第" + number + "章";

// Paragraphs as the sites write them: indented with &nbsp; and parted by a blank line.
static string Text(Book book, int number, string br) =>
    string.Join(br + br, Enumerable.Range(1, 3).Select(k => "&nbsp;&nbsp;&nbsp;&nbsp;" + book.name + "第" + number + "章的第" + k + "段。"));

// Links to the other chapters; the first chapter's previous link and the last one's next link are
// the contents link.
static (string previous, string next) Links(Book book, string root, int number) =>
    (number == 1 ? root : root + (number - 1) + ".html", number == book.chapters ? root : root + (number + 1) + ".html");

// The table of contents lists the latest chapter first, then every chapter after "正文卷".
static string Contents(Book book, string root) =>
    "<dl>\n<dt>《" + book.name + "》最新章节</dt>\n<dd><a href=\"" + root + book.chapters + ".html\">" + Title(book.chapters) + "</a></dd>\n"
    + "<dt>《" + book.name + "》正文卷</dt>\n"
    + string.Concat(Enumerable.Range(1, book.chapters).Select(n => "<dd><a href=\"" + root + n + ".html\">" + Title(n) + "</a></dd>\n"))
    + "</dl>\n";

const string gbkHead = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=gbk\" />";

static string BiqugeSearch(IEnumerable<Book> books) =>
    gbkHead + "<title>搜索结果</title></head><body>\n<div class=\"search-list\"><ul>\n"
    + string.Concat(books.Select(book => "<li><span class=\"s2\"><a href=\"https://www.biqiugex.com/book/" + book.id + "/\" target=\"_blank\">" + book.name + "</a></span>\n"
        + " <span class=\"s4\">" + book.author + "</span></li>\n"))
    + "</ul></div>\n</body></html>\n";

static string BiqugeContents(Book book, string root) =>
    gbkHead + "<title>" + book.name + "</title></head><body>\n<div id=\"info\"><h1>" + book.name + "</h1><p>作者：" + book.author + "</p></div>\n"
    + "<div class=\"listmain\">" + Contents(book, root) + "</div>\n</body></html>\n";

static string BiqugeChapter(Book book, string root, int number)
{
    var links = Links(book, root, number);
    return gbkHead + "<title>" + Title(number) + "</title></head><body>\n<div class=\"content\"><h1>" + Title(number) + "</h1>\n"
        + "<div id=\"content\" class=\"showtxt\"><script>app2();</script><br />" + Text(book, number, "<br />") + "<br /><script>app3();</script></div>\n"
        + "<div class=\"page_chapter\"><ul>\n<li><a href=\"" + links.previous + "\">上一章</a></li>\n<li><a href=\"" + root + "\">返回目录</a></li>\n"
        + "<li><a href=\"" + links.next + "\">下一章</a></li>\n</ul></div></div>\n</body></html>\n";
}

static string DingdianSearch(IEnumerable<Book> books) =>
    "<html><head><title>搜索结果</title></head><body>\n<div class=\"novelslist\"><ul>\n"
    + string.Concat(books.Select(book => "<li><span class=\"s1\">[玄幻]</span><span class=\"s2\"><a href=\"/ddk" + book.id + "/\" target=\"_blank\">" + book.name + "</a></span>\n"
        + "<span class=\"s3\"><a href=\"/ddk" + book.id + "/" + book.chapters + ".html\">" + Title(book.chapters) + "</a></span>\n"
        + "<span class=\"s4\">" + book.author + "</span></li>\n"))
    + "</ul></div>\n</body></html>\n";

static string DingdianContents(Book book, string root) =>
    "<html><head><title>" + book.name + "</title></head><body>\n<div id=\"info\"><h1>" + book.name + "</h1><p>作&nbsp;&nbsp;者：" + book.author + "</p></div>\n"
    + "<div id=\"list\">" + Contents(book, root) + "</div>\n</body></html>\n";

static string DingdianChapter(Book book, string root, int number)
{
    var links = Links(book, root, number);
    return "<html><head><title>" + Title(number) + "</title></head><body>\n<div class=\"bookname\"><h1>" + Title(number) + "</h1>\n"
        + "<div class=\"bottem1\"><a href=\"" + links.previous + "\" id=\"pager_prev\">上一章</a> &larr; <a href=\"" + root + "\" rel=\"nofollow\">章节列表</a> &rarr; "
        + "<a href=\"" + links.next + "\" id=\"pager_next\">下一章</a></div></div>\n"
        + "<div id=\"content\">" + Text(book, number, "<br/>") + "<br/><script>chaptererror();</script></div>\n</body></html>\n";
}

record Book(int id, string name, string author, int chapters, int broken = 0);
