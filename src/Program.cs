/*
 * Runs a console novel reader that searches two hard-coded web book sites and scrapes their search
 * hits, chapter lists and chapter text with per-site regular expressions. It shows all of this one
 * window-sized page at a time. Main loads the bookshelf from userConfig.json into the static user
 * object, builds the source list and enters Menu; each screen then moves on by calling the next
 * screen directly, so navigation nests deeper in the call stack instead of returning. Both lists
 * and chapter pages go through ConsoleWriteLine, which splits lines into pages on a background
 * thread, records the reading position for the entry with the given guid and saves the config
 * while a page is shown. The guid is an MD5 of a file path or book uri and ties a shelf entry to
 * its position. A configurable boss key swaps the reader for a fake cleanup screen and back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace 摸鱼神器
{
    class Program
    {
        /// <summary>
        /// Returns the state of a virtual key; ConsoleWriteLine uses it only to read Caps Lock, so
        /// that option letters can be told apart by case.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern short GetKeyState(int keyCode);
        static void Main(string[] args)
        {
            // Keeps moyu.exe, the copy made by menu option 5, in step with the running executable.
            // When the two file sizes differ, the copy is replaced, so the moyu command starts
            // this program; a file with equal size but different content is left as it is.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "moyu.exe"))
            {
                if (new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "moyu.exe").Length !=
                    new FileInfo(AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName).Length)
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "moyu.exe");
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName,
                AppDomain.CurrentDomain.BaseDirectory + "moyu.exe");
                }
            }
            Console.Title = "摸鱼神器";
            tmpNovel = new Dictionary<string, Novel>();
            #region 加载配置
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "userConfig.json"))
            {
                try
                {
                    string data = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "userConfig.json");
                    // A config that contains a "source" key is in the older layout and is not
                    // read.
                    if (data.Contains("\"source\""))
                    {
                        Console.WriteLine("当前配置数据已过期,软件将不会继续读取该版本数据");
                        Console.WriteLine("如需查看旧数据请打开软件目录下的userConfig.json查看！");
                        Console.WriteLine();
                        // The text is swapped for a token that is not JSON, so the old data is not
                        // loaded; deserializing it is expected to throw and reach the reset prompt
                        // below.
                        data = "asd";
                    }
                    // Restores the whole bookshelf, including the boss key name and each entry's
                    // chapter and page position.
                    user = new JavaScriptSerializer().Deserialize<UserData>(data);
                }

                catch (Exception)
                {
                    // Any read or parse failure lands here. Y replaces user with an empty
                    // UserData, and the file is overwritten on the next SaveConfig; N returns from
                    // Main and ends the program. Other keys are ignored and the loop keeps
                    // waiting.
                    Console.WriteLine("数据文件加载失败,将进行重置数据操作,请确认是否继续(Y/N)");
                    Console.WriteLine();
                    Console.WriteLine("Y:重置数据");
                    Console.WriteLine("N:结束");
                    while (true)
                    {
                        var c = Console.ReadKey(true);
                        if (c.Key == ConsoleKey.Y)
                        {
                            user = new UserData();
                            Console.WriteLine("数据已重置");
                            break;
                        }
                        else if (c.Key == ConsoleKey.N)
                        {
                            return;
                        }
                    }
                }

            }
            else
            {
                // With no config file the shelf starts empty; the file is first written by
                // SaveConfig.
                user = new UserData();
            }

            #endregion

            // Each source is a set of URL and regex templates. Fields ending in Field map regex
            // group numbers to Novel or Chapter property names; for example,
            // "1=uri|2=name|3=author" puts group 1 in uri and group 3 in author. Shelf entries
            // store sourceIndex, the position in this list, so reordering or inserting sources
            // changes which site a saved book loads from.
            bookSources = new List<BookSource>();
            bookSources.AddRange(new List<BookSource>
            {
                new BookSource
                {
                    // encoding names the charset used to URL-encode the search term. chapterRegex1
                    // cuts the directory page down to the part from the 正文卷 marker onwards before
                    // chapterRegex2 picks out each chapter link. The content replaces turn
                    // line-break tags into newlines and non-breaking space entities into spaces.
                    name="笔趣阁",
                    queryUrl="https://so.biqusoso.com/s.php?ie=gbk&siteid=biqugex.com&q=",
                    queryRegex="href=\"(.*?)\".*?>(.*?)</a>.*?\n\\s.*\"s4\">(.*?)</span>",
                    queryField="1=uri|2=name|3=author",
                    encoding="gbk",
                    chapterRegex1="正文卷.*",
                    chapterRegex2="<dd><a .*?href.*?=.*?\"(.*?)\".*?>(.*?)</a></dd>",
                    chapterField="1=uri|2=name",
                    chapterUriAddHost="https://www.biqiugex.com",
                    chapterContentRegex="app2\\(\\).*?<br />(.*?)<br /><script>",
                    chapterContentReplaces=new Dictionary<string, string>{
                        { "<br />","\n" },
                         { "&nbsp;"," " },


                    },
                    chapterTitle="<h1>(.*?)</h1>",
                    chapterLeftUriRegex="<li><a href=\"([^\"]+)\">上一章</a></li>",
                    chapterMuluUriRegex="<li><a href=\"([^\"]+)\">返回目录</a></li>" ,
                    chapterRightUriRegex="<li><a href=\"([^\"]+)\">下一章</a></li>"
                },
                new BookSource
                {
                     name="顶点小说",
                    queryUrl="https://www.dingdiann.com/searchbook.php?keyword=",
                    queryRegex="class=\"s2\".*?href=\"(.*?)\"\\s*.*?>(.*?)<.*\\s*.*\\s*.*\\s*class=\"s4\".*?>(.*?)<",
                    queryField="1=uri|2=name|3=author",
                    encoding="utf-8",
                    chapterRegex1="正文卷.*",
                    chapterRegex2="<dd>.*?<a.*?href=\"(.*?)\">(.*?)<",
                    chapterField="1=uri|2=name",
                    chapterUriAddHost="https://www.dingdiann.com",
                    chapterContentRegex="<div id=\"content\">(.*?)<script>",
                    chapterContentReplaces=new Dictionary<string, string>{
                        { "<br/>","\n" },
                         { "&nbsp;"," " },
                    },
                    chapterTitle="<h1>(.*?)</h1>",
                    chapterLeftUriRegex="<a href=\"([^\"]+)\"[^>]+>上一章</a>",
                    chapterMuluUriRegex="<a href=\"([^\"]+)\"[^>]+>章节列表</a>" ,
                    chapterRightUriRegex="<a href=\"([^\"]+)\"[^>]+>下一章</a>"
                }
            });
            // Control stays inside Menu and the screens it calls; Main has no further work after
            // it.
            Menu();
        }

        /// <summary>
        /// Shared by search, shelf and chapter reading; the position of a source in this list is
        /// what sourceIndex refers to.
        /// </summary>
        public static List<BookSource> bookSources { get; set; }
        /// <summary>
        /// 书架列表
        /// </summary>
        public static void MyBooks()
        {
            // An empty shelf prints a note and shows the menu without clearing, so the note stays
            // visible above it.
            if (user.histories.Count == 0)
            {
                Console.Clear();
                Console.WriteLine("小说列表为空~");
                Console.WriteLine();
                Menu(false);
            }
            else
            {
                // Each entry is shown as "name(author)" plus, for web books, the current and
                // latest chapter titles. The chosen option comes back as that same display text,
                // not as an index.
                string select = Program.ConsoleWriteLine(string.Join("\n", user.histories.Select(x => x.name + "(" + x.author + ")  " + (x.local ? string.Empty : "当前读到:" + x.nowChapterTitle + " 最新章:" + x.maxChapterTitle))) , true, "按\"←\"和\"→\"翻页(now/max),按下\"序号(注意大小写!)\"选择小说,按\"Home\"返回主目录");
                // null means Home was pressed and Menu has already run.
                if (select == null) return;
                // The entry is found again by rebuilding its display text and comparing; two
                // entries with identical text resolve to the first.
                var item = user.histories.Where(x => select == x.name + "(" + x.author + ")  " + (x.local ? string.Empty : "当前读到:" + x.nowChapterTitle + " 最新章:" + x.maxChapterTitle)).FirstOrDefault();
                // Local entries are read from disk and opened at the saved page; page is stored
                // 1-based by the pager, hence the minus one.
                if (item.local)
                {
                    Console.WriteLine("读取小说文件中...");
                    string[] str = File.ReadAllLines(item.uri);
                    Console.WriteLine("文件读取完毕");
                    Console.WriteLine("处理小说分页中...");
                    Program.ConsoleWriteLine(str, false, "按\"←\"和\"→\"翻页(now/max),按\"Home\"返回目录", false, item.guid, item.page - 1);
                }
                else
                {
                    Console.Clear();
                    Console.WriteLine("读取小说列表中...");
                    var http = new HttpMoudel();
                    // A Novel is rebuilt from the shelf entry, with no chapters yet; the list is
                    // fetched fresh from the site each time the book is opened.
                    var novel = new Novel
                    {
                        uri = item.uri,
                        author = item.author,
                        bookSource = bookSources[item.sourceIndex],
                        name = item.name,
                    };
                    try
                    {
                        Console.Title = "摸鱼神器 - " + item.name + "(" + item.author + ")";
                        // Reloading the chapter list lets the shelf record the site's latest
                        // chapter title before reading resumes.
                        getNovel(bookSources[item.sourceIndex], http, ref novel);
                        foreach (var history in user.histories)
                        {
                            if (history.guid == item.guid) history.maxChapterTitle = novel.chapters.LastOrDefault().name;
                        }
                        // Reading resumes at the saved chapter uri with readCount 0; the count
                        // only matters for books that are not on the shelf.
                        ReadNovelChapters(bookSources[item.sourceIndex], http, novel, item.nowChapterUri, item.guid, 0);
                    }
                    catch (Exception ex)
                    {
                        Console.Clear();
                        Console.WriteLine("这是异常消息:" + ex.Message);
                        Console.WriteLine("在执行操作的时候出现了异常,可能是书源不稳定导致,是否要进行重试(Y/N)");
                        Console.WriteLine("Y:重试");
                        Console.WriteLine("N:返回主菜单");
                        Console.WriteLine("C:复制异常信息");
                        // The loop has no exit of its own: Y reopens the chapter directory through
                        // ShowNovel, N calls Menu, and C can copy the error any number of times.
                        while (true)
                        {
                            var c = Console.ReadKey(true);
                            if (c.Key == ConsoleKey.Y)
                            {
                                Console.WriteLine("正在重试...");
                                ShowNovel(bookSources[item.sourceIndex], http, novel, item.guid);
                            }
                            else if (c.Key == ConsoleKey.C)
                            {
                                SetClipboard(ex.Message + "\r\n" + ex.StackTrace);
                                Console.WriteLine("异常信息复制成功!");
                            }
                            else if (c.Key == ConsoleKey.N)
                            {
                                Menu(true);
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// 主菜单
        /// </summary>
        public static void Menu(bool useClear = true)
        {
            // useClear false keeps a status message printed just above the menu visible.
            if(useClear)Console.Clear();
            Console.WriteLine("欢迎使用摸鱼神器！");

            Console.WriteLine("1.小说列表");
            Console.WriteLine("2.搜索小说");
            Console.WriteLine("3.导入本地小说");
            Console.WriteLine("4.设置老板键");
            Console.WriteLine("5.设置快捷启动(cmd命令moyu,需要管理员权限)");
            Console.WriteLine("摸鱼神器版本:" + version);
            // Only the digit keys on the main row or the number pad choose an item; any other key
            // redraws the menu by calling Menu again.
            var c = Console.ReadKey(true);
            switch (c.Key)
            {
                case ConsoleKey.D1:
                case ConsoleKey.NumPad1:
                    MyBooks();
                    break;
                case ConsoleKey.D2:
                case ConsoleKey.NumPad2:
                    SearchBook();
                    break;
                case ConsoleKey.D3:
                case ConsoleKey.NumPad3:
                    DrbdNovel(true);
                    break;
                case ConsoleKey.D4:
                case ConsoleKey.NumPad4:
                    Setlbj();
                    break;
                case ConsoleKey.D5:
                case ConsoleKey.NumPad5:
                    try
                    {
                        // Option 5 makes the program reachable as moyu from a command prompt. The
                        // base directory is passed to SysEnvironment.SetPathAfter when the check
                        // reports it absent, then the executable is copied to moyu.exe. Errors,
                        // such as missing admin rights, are shown and the menu is drawn again.
                        if (!SysEnvironment.CheckSysEnvironmentExist(AppDomain.CurrentDomain.BaseDirectory))
                        {
                            SysEnvironment.SetPathAfter(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        // File.Copy fails when the target exists, so any old copy is deleted
                        // first.
                        if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "moyu.exe"))
                        {
                            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "moyu.exe");
                        }
                        File.Copy(AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName, AppDomain.CurrentDomain.BaseDirectory + "moyu.exe");
                        Console.Clear();
                        Console.WriteLine("设置成功!(部分电脑可能需要重启~)");
                        Console.WriteLine();
                        Menu(false);
                    }
                    catch (Exception ex)
                    {
                        Console.Clear();
                        Console.WriteLine("设置失败!可能原因:权限不足,异常消息:" + ex.Message);
                        Console.WriteLine();
                        Menu(false);
                    }
                    break;
                default:
                    Menu();
                    break;
            }
        }
        /// <summary>
        /// Gives the lowercase hex MD5 of the text's GB2312 bytes: 16 bytes become 32 hex
        /// characters. The same path or uri always gives the same value, so it serves as the guid
        /// for shelf lookups and saved positions.
        /// </summary>
        public static string StrToMD5(string str)
        {
            byte[] data = Encoding.GetEncoding("GB2312").GetBytes(str);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] md5Data = md5.ComputeHash(data);
            string res = "";
            for (int i = 0; i < md5Data.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, padding values below 16 with
                // a leading zero.
                res += md5Data[i].ToString("x2");
            }
            return res.ToLower();
        }
        /// <summary>
        /// Loaded bookshelf and settings; SaveConfig writes this object back to userConfig.json.
        /// </summary>
        public static UserData user { get; set; }
        /// <summary>
        /// 读取本地小说
        /// </summary>
        public static void DrbdNovel(bool useClear = true)
        {
            if(useClear)Console.Clear();
            Console.WriteLine("欢迎使用摸鱼神器！");
            Console.WriteLine("摸鱼神器版本:" + version);
            Console.WriteLine("请输入本地文件路径,可将文件拖入程序(输入\"#\"返回目录):");
            // Dragging a file onto the console types its path; "#" returns to the menu, and a path
            // that does not exist prompts again without clearing the screen.
            var path = Console.ReadLine();
            if (path == "#")
            {
                Menu();
            }
            else
            {
                if (File.Exists(path))
                {
                    Console.WriteLine("正在努力读取文件中...请耐心等待一下~");

                    // The whole file is read into memory as lines before paging starts.
                    var data = File.ReadAllLines(path);

                    #region 书架添加
                    // The guid comes from the path, while the duplicate check compares uri with
                    // the path, so each file path is added to the shelf once.
                    var guid = StrToMD5(path);
                    if (user.histories.Where(x => x.uri == path).Count() == 0)
                    {
                        var normalFile = new FileInfo(path);
                        // maxPage is a placeholder until the pager stores the real page count;
                        // page 0 marks a file that has not been read yet.
                        user.histories.Add(new HistoryMoudel
                        {
                            guid = guid,
                            name = normalFile.Name,
                            uri = path,
                            author = "本地文件",
                            local = true,
                            maxPage = int.MaxValue,
                            page = 0
                        });
                    }
                    #endregion
                    // Opens at the first page here, even for a file already on the shelf; the
                    // saved page is used only when the file is opened from the shelf.
                    Program.ConsoleWriteLine(data, false, "按\"←\"和\"→\"翻页(now/max),按\"Home\"返回目录", false, guid);
                }
                else
                {
                    Console.WriteLine();
                    Console.WriteLine("文件不存在:" + path);
                    Console.WriteLine();
                    DrbdNovel(false);
                }
            }
        }
        /// <summary>
        /// Console title saved when the boss key hides the reader, put back when it is pressed
        /// again.
        /// </summary>
        public static string lastTitle { get; set; }
        /// <summary>
        /// Overwrites userConfig.json with the whole user object each time. It is called from the
        /// pager's key loop and after each chapter load, so it runs often; any IO exception goes to
        /// the caller.
        /// </summary>
        public static void SaveConfig()
        {
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "userConfig.json",
                new JavaScriptSerializer().Serialize(Program.user)
                );
        }
        public static void Setlbj()
        {
            Console.Clear();
            Console.WriteLine("欢迎使用摸鱼神器！");
            Console.WriteLine("摸鱼神器版本:" + version);
            // The stored key is shown only when one has been set.
            if (user.lbj != null && user.lbj.Length > 0) Console.WriteLine("当前老板键为:" + user.lbj);
            Console.Write("请按下要设置的老板键:");
            // The key's ConsoleKey name is what gets stored, and ConsoleWriteLine compares that
            // name with key.ToString(); Shift or Ctrl held with the key make no difference.
            var c = Console.ReadKey(true);
            Console.WriteLine();
            Console.WriteLine("请确认是否要将\"" + c.Key + "\"设为老板键吗?(Y/N/H)");
            Console.WriteLine("Y:确认");
            Console.WriteLine("N:重新设置");
            Console.WriteLine("H:返回主菜单");
            while (true)
            {
                var c2 = Console.ReadKey(true);
                if (c2.Key == ConsoleKey.Y)
                {
                    user.lbj = c.Key.ToString();
                    SaveConfig();
                    Console.WriteLine("设置成功!");
                    Console.WriteLine();
                    Menu(false);
                    break;
                }
                else if (c2.Key == ConsoleKey.N)
                {
                    // N starts the prompt over by calling Setlbj again.
                    Setlbj();
                    SaveConfig();
                }
                else if (c2.Key == ConsoleKey.H)
                {
                    Menu();
                    break;
                }
            }
        }
        public static void SearchBook()
        {
            Console.Clear();
            string bookName = string.Empty;
            String result;
            List<Thread> threads;
            List<(HttpMoudel, BookSource, Novel)> hits;
            Stopwatch sw;
            string guid;
            while (true)
            {
                Console.WriteLine("欢迎使用摸鱼神器！");
                Console.WriteLine("摸鱼神器版本:" + version);
                Console.Write("请输入小说名称(输入\"#\"返回目录):");
                bookName = string.Empty;
                while (true)
                {
                    bookName = Console.ReadLine();
                    // Input made only of spaces is read again without reprinting the prompt.
                    if (bookName.Replace(" ", "").Replace("\n", "").Length == 0)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                if (bookName == "#")
                {
                    Menu();
                    return;
                }
                else
                {

                    Console.WriteLine("搜索中...");

                    threads = new List<Thread>();
                    hits = new List<(HttpMoudel, BookSource, Novel)>();
                    sw = new Stopwatch();
                    sw.Start();
                    // One thread per book source. Each writes its finished results into the shared
                    // hits list. Any failure in a source is swallowed, so a source that is down
                    // just adds no results.
                    foreach (var item in bookSources)
                    {
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                var http = new HttpMoudel();
                                // The search term is URL-encoded in the charset named by the
                                // source and appended to its query URL.
                                string html = http.GetString(item.queryUrl + StringExt.UrlEncode(bookName, Encoding.GetEncoding(item.encoding)));
                                var novels = new List<Novel>();
                                var ts = new List<Thread>();
                                foreach (Match match in Regex.Matches(html, item.queryRegex))
                                {
                                    var n = new Novel();
                                    // Each "group=property" pair copies one regex group into the
                                    // Novel property of that name by reflection.
                                    foreach (var field in item.queryField.Split('|'))
                                    {
                                        typeof(Novel).GetProperty(field.Split('=')[1]).SetValue(n, match.Groups[int.Parse(field.Split('=')[0])].Value);
                                    }
                                    // Spins until at most three helper threads are alive before
                                    // starting another, so about four run at once; each helper
                                    // only adds n to novels under a lock.
                                    while (ts.Where(x => x.IsAlive).Count() > 3) { }
                                    Thread t = new Thread(() =>
                                    {
                                        lock (novels) novels.Add(n);
                                    });
                                    t.IsBackground = true;
                                    t.Start();
                                    ts.Add(t);
                                }
                                // Spins until every helper has finished, so novels is complete
                                // before it is copied to hits.
                                while (ts.Where(x => x.IsAlive).Count() > 0) { }
                                Console.WriteLine();
                                // sw is shared by all source threads and started before them, so
                                // each time printed is measured from the start of the whole
                                // search, not from the start of that source.
                                Console.WriteLine("书源:" + item.name + "搜索完毕,耗时:" + sw.ElapsedMilliseconds + "ms");
                                // Locking hits keeps the adds from two sources from interleaving
                                // in the shared list.
                                lock (hits)
                                for (int i = 0; i < novels.Count; i++)
                                {
                                    hits.Add((http, item, novels[i]));
                                }
                            }
                            catch (HttpRequestException)
                            {

                            }
                            catch (Exception)
                            {

                            }
                        });
                        thread.IsBackground = true;
                        thread.Start();
                        threads.Add(thread);

                    }
                    // Busy-waits for every source thread; after this, hits no longer changes and
                    // is read without a lock.
                    while (threads.Where(x => x.IsAlive).Count() > 0) { }
                    sw.Stop();
                    // With no hits from any source, the prompt asks for a new name.
                    if (hits.Count != 0)
                    {
                        break;
                    }
                    else
                    {
                        Console.WriteLine("没有搜索结果~");
                        Console.WriteLine();
                        continue;
                    }
                }
            }

            // Each hit is shown as "name(author) 书源:sourceName"; the choice comes back as that
            // text and is matched against the same text below.
            result = Program.ConsoleWriteLine(string.Join("\n", hits.Select(x => x.Item3.name + "(" + x.Item3.author + ") 书源:" + x.Item2.name).ToArray()), true, "\"←\"和\"→\"翻页(now/max),按下\"序号(注意大小写!)\"选择小说,\"Home\"返回主目录");
            // No match means Home was pressed and the menu has already been shown, so the search
            // screen just ends.
            if (hits.Where(x => result == x.Item3.name + "(" + x.Item3.author + ") 书源:" + x.Item2.name).Count() == 0) return;
            var source = hits.Where(x => result == x.Item3.name + "(" + x.Item3.author + ") 书源:" + x.Item2.name).FirstOrDefault();
            // The guid is the MD5 of the book uri as scraped, the same key used for shelf lookups
            // and reading positions.
            guid = StrToMD5(source.Item3.uri);
            if (user.histories.Where(x => x.guid == guid).Count() == 0)
            {
                while (true)
                {
                    Console.WriteLine();
                    Console.WriteLine("请问是否需要将该小说(" + source.Item3.name + ")加入书架内？(Y/N)");
                    Console.WriteLine();
                    Console.WriteLine("Y:将小说加入书架");
                    Console.WriteLine("N:试读(如浏览5章后会自动加入书架中)");
                    var c = Console.ReadKey(true);
                    if (c.Key == ConsoleKey.Y)
                    {
                        (HttpMoudel http, BookSource bookSource, Novel novel) item = (source.Item1, source.Item2, source.Item3);
                        // getNovel fills the chapter list so that the first chapter becomes the
                        // starting position and the last chapter's title is recorded.
                        getNovel(item.bookSource, item.http, ref item.novel);
                        var firstChapter = item.novel.chapters.FirstOrDefault();
                        user.histories.Add(new HistoryMoudel
                        {
                            author = item.novel.author,
                            guid = guid,
                            maxPage = int.MaxValue,
                            page = 0,
                            nowChapterUri = firstChapter.uri,
                            nowChapterTitle = firstChapter.name,
                            maxChapterTitle = item.novel.chapters.LastOrDefault().name,
                            sourceIndex = bookSources.IndexOf(item.bookSource),
                            local = false,
                            uri = item.novel.uri,
                            name = item.novel.name,
                        });
                        SaveConfig();
                        Console.WriteLine("书架加入成功~2秒后跳转到章节目录");
                        // Pauses so the success message can be read before the directory replaces
                        // it.
                        Thread.Sleep(2000);
                        break;
                    }
                    else if (c.Key == ConsoleKey.N)
                    {
                        break;
                    }
                }
            }
            Console.Title = "摸鱼神器 - " + source.Item3.name + "(" + source.Item3.author + ")";
            // Reuses the HttpMoudel from the search thread; when Y already loaded the chapter
            // list, ShowNovel does not fetch it again.
            ShowNovel(source.Item2, source.Item1, source.Item3, guid);
        }
        public static void ShowNovel(BookSource source, HttpMoudel http, Novel n, string guid)
        {
            try
            {
                // Chapters load only when the Novel has none, so a Novel loaded by the shelf or by
                // Y is not fetched twice, while the new Novel objects passed from
                // ReadNovelChapters always are.
                if (n.chapters == null) getNovel(source, http, ref n);
                // Chapter names are the options. Passing guid makes the pager store the
                // directory's page position in the same shelf entry that chapter pages use.
                string result = Program.ConsoleWriteLine(string.Join("\n", n.chapters.Select(x => x.name)), true, "按\"←\"和\"→\"翻页(now/max),按下\"序号(注意大小写!)\"进入章节,按\"Home\"返回主目录", false, guid);
                // The chapter is found by name; chapters with duplicate names resolve to the
                // first.
                if (n.chapters.Where(x => x.name == result).Count() > 0)
                {
                    Console.Clear();
                    var item = n.chapters.Where(x => x.name == result).FirstOrDefault();
                    Console.WriteLine("正在读取章节:" + item.name);
                    ReadNovelChapters(source, http, n, item.uri, guid, 0);
                }
            }
            catch (Exception ex)
            {
                Console.Clear();
                Console.WriteLine("这是异常消息:" + ex.Message);
                Console.WriteLine("在执行操作的时候出现了异常,可能是书源不稳定导致,是否要进行重试(Y/N)");
                Console.WriteLine("Y:重试");
                Console.WriteLine("N:返回主菜单");
                Console.WriteLine("C:复制异常信息");
                // Y retries the directory with the same Novel, N returns to the menu, and C copies
                // the message and stack trace.
                while (true)
                {
                    var c = Console.ReadKey(true);
                    if (c.Key == ConsoleKey.Y)
                    {
                        Console.WriteLine("正在重试...");
                        ShowNovel(source, http, n, guid);
                    }
                    else if (c.Key == ConsoleKey.C)
                    {
                        SetClipboard(ex.Message + "\r\n" + ex.StackTrace);
                        Console.WriteLine("异常信息复制成功!");
                    }
                    else if (c.Key == ConsoleKey.N)
                    {
                        Menu();
                    }
                }
            }
        }

        private static void getNovel(BookSource source, HttpMoudel http, ref Novel n)
        {
            Console.WriteLine();
            Console.WriteLine("加载小说章节信息中...");
            // Relative uris are prefixed with chapterUriAddHost; a uri starting with "http" is
            // used as it is.
            string html = http.GetString(n.uri.StartsWith("http") ? n.uri : source.chapterUriAddHost + n.uri);
            // Newlines are removed so that chapterRegex1, whose "." does not cross line breaks,
            // runs from the marker to the end of the page; "正文卷.*" keeps everything after the 正文卷
            // heading and drops earlier links.
            html = html.Replace("\n", "");
            n.chapters = new List<Chapter>();
            // Without the marker, Match.Value is empty and the chapter list stays empty.
            var c = Regex.Match(html, source.chapterRegex1).Value;
            foreach (Match match in Regex.Matches(c, source.chapterRegex2))
            {
                var chapter = new Chapter();

                foreach (var field in source.chapterField.Split('|'))
                {
                    // Each "group=property" pair in chapterField copies one regex group into a
                    // Chapter property by reflection.
                    typeof(Chapter).GetProperty(field.Split('=')[1]).SetValue(chapter, match.Groups[int.Parse(field.Split('=')[0])].Value);
                }
                n.chapters.Add(chapter);
            }
        }

        public static Dictionary<string, Novel> tmpNovel { get; set; }
        /// <summary>
        /// 读取小说章节
        /// </summary>
        /// <param name="source">小说书源</param>
        /// <param name="n">小说信息</param>
        /// <param name="url">小说链接如/xiaoshuo/1/1.html</param>
        public static void ReadNovelChapters(BookSource source, HttpMoudel http, Novel n, string url, string guid, int readCount, int page = 0)
        {
            try
            {
                // Every chapter url is appended to chapterUriAddHost, so the uris used here must
                // be relative to the site. Newlines become a marker so that chapterContentRegex
                // can match across the whole page with "."; they are turned back after the
                // replacements.
                string html = http.GetString(source.chapterUriAddHost + url).Replace("\n", "$$$$$$$$$$");
                string allHtml = html;
                // With no match, group 1 is empty and the chapter shows only its title.
                html = Regex.Match(html, source.chapterContentRegex).Groups[1].Value;
                foreach (var item in source.chapterContentReplaces)
                {
                    html = html.Replace(item.Key, item.Value);
                }
                html = html.Replace("$$$$$$$$$$", "\n");
                //保存历史浏览记录(未加入书架的小说浏览5章后自动加入书架)
                string title = Regex.Match(allHtml, source.chapterTitle).Groups[1].Value;
                // The title comes from the full page, not from the content fragment.
                Console.Title = "摸鱼神器 - " + n.name + "(" + n.author + ") - " + title;
                // The title is indented by four spaces and followed by a blank line before the
                // text.
                html = "    " + title + "\n\n" + html;
                // readCount is the net number of chapters moved: plus one for each next and minus
                // one for each previous, starting at 0 whenever reading is entered from the
                // directory or the shelf. A book not on the shelf is added when a chapter is shown
                // with readCount 5 or more, that is after five net forward moves.
                if (user.histories.Where(x => x.guid == guid).Count() == 0)
                {
                    if (readCount >= 5)
                    {

                        user.histories.Add(new HistoryMoudel
                        {
                            author = n.author,
                            guid = guid,
                            maxPage = int.MaxValue,
                            page = 0,
                            nowChapterTitle = title,
                            nowChapterUri = url,
                            maxChapterTitle = n.chapters.LastOrDefault().name,
                            sourceIndex = bookSources.IndexOf(source),
                            local = false,
                            uri = n.uri,
                            name = n.name,
                        });
                        SaveConfig();
                    }
                }
                else
                {
                    // For books on the shelf, the current chapter is updated and saved on every
                    // chapter load.
                    foreach (var item in user.histories)
                    {
                        if (item.guid == guid)
                        {
                            item.nowChapterUri = url;
                            item.nowChapterTitle = title;
                        }
                    }
                    SaveConfig();
                }
                // A missing link gives an empty url, so the target becomes chapterUriAddHost
                // alone.
                string leftUrl = Regex.Match(allHtml, source.chapterLeftUriRegex).Groups[1].Value;
                string muluUrl = Regex.Match(allHtml, source.chapterMuluUriRegex).Groups[1].Value;
                string rightUrl = Regex.Match(allHtml, source.chapterRightUriRegex).Groups[1].Value;
                // The directory url is made absolute here, which is why the comparisons below add
                // the host to the left and right urls too.
                muluUrl = source.chapterUriAddHost + muluUrl;
                string result = Program.ConsoleWriteLine(html, false, "\"←\"和\"→\"翻页(now/max),\"BackSpace\"返回目录,\"PageUp\"和\"PageDown\"上一章和下一章,\"Home\"返回菜单", true, guid);
                if (result == null) return;
                if (result == "left")
                {
                    // When the previous link points at the directory, as on a first chapter, the
                    // directory is shown instead. The new Novel has no chapters, so its list is
                    // fetched from that url.
                    if (source.chapterUriAddHost + leftUrl == muluUrl)
                    {
                        ShowNovel(source, http, new Novel { uri = muluUrl }, guid);
                    }
                    else
                    {
                        Console.Clear();
                        Console.WriteLine("正在加载上一章");
                        readCount--;
                        // The previous chapter opens at its first page; the recursion adds one
                        // call level per chapter read.
                        ReadNovelChapters(source, http, n, leftUrl, guid, readCount);
                    }
                }
                else if (result == "right")
                {
                    Console.Clear();
                    Console.WriteLine("正在加载下一章");
                    // The same check is made for the last chapter, whose next link leads back to
                    // the directory.
                    if (source.chapterUriAddHost + rightUrl == muluUrl)
                    {
                        ShowNovel(source, http, new Novel { uri = muluUrl }, guid);
                    }
                    else
                    {
                        readCount++;
                        ReadNovelChapters(source, http, n, rightUrl, guid, readCount);
                    }
                }
                else if (result == "mulu")
                {
                    // Backspace returns to the chapter directory.
                    ShowNovel(source, http, new Novel { uri = muluUrl }, guid);
                }
            }
            catch (Exception ex)
            {
                Console.Clear();
                Console.WriteLine("这是异常消息:" + ex.Message);
                Console.WriteLine("在执行操作的时候出现了异常,可能是书源不稳定导致,是否要进行重试(Y/N)");
                Console.WriteLine("Y:重试");
                Console.WriteLine("N:返回主菜单");
                Console.WriteLine("C:复制异常信息");
                // Y retries the same chapter url with the same readCount; N goes to the menu; C
                // copies the error.
                while (true)
                {
                    var c = Console.ReadKey(true);
                    if (c.Key == ConsoleKey.Y)
                    {
                        Console.WriteLine("正在重试...");
                        ReadNovelChapters(source, http, n, url, guid, readCount);
                    }
                    else if (c.Key == ConsoleKey.C)
                    {
                        SetClipboard(ex.Message+"\r\n"+ex.StackTrace);
                        Console.WriteLine("异常信息复制成功!");
                    }
                    else if (c.Key == ConsoleKey.N)
                    {
                        Menu();
                    }
                }
            }

        }

        [STAThread]
        public static void SetClipboard(string text)
        {
            // Create a thread to set clipboard
            var t = new Thread(() => { Clipboard.SetText(text); });
            // Clipboard calls need an STA thread, so the text is set on a new thread marked STA;
            // SetClipboard returns without waiting for it to finish.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }
        //读取文本文件
        public static string ReadFile(string path)
        {
            // Reads a file in pieces of 1 MiB: a 2.5 MiB file gives buffers of 1 MiB, 1 MiB and
            // 0.5 MiB. Each ReadAsync call on the stream is started before any of them completes.
            FileInfo fileInfo = new FileInfo(path);
            long size = fileInfo.Length;
            long remainder = size % (1024 * 1024);
            Dictionary<int, List<byte>> block = new Dictionary<int, List<byte>>();
            List<Thread> threads = new List<Thread>();

            Stopwatch sw = new Stopwatch();
            sw.Start();
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                var tasks = new Dictionary<Task<int>, byte[]>();
                var idx = 1;
                while (size > 0)
                {
                    int length = 0;
                    if (size > 1024 * 1024)
                    {
                        length = 1024 * 1024;
                        size -= (1024 * 1024);
                    }
                    else
                    {
                        length = (int)size;
                        size = 0;
                    }
                    var data =new byte[length];
                    var task = stream.ReadAsync(data, 0, length);
                    tasks.Add(task, data);
                    idx++;
                }
                // Spins until every read has completed, then prints the elapsed time and the total
                // byte count.
                while (tasks.Where(x => !x.Key.IsCompleted).Count() > 0)
                {
                }
                sw.Stop();
                Console.WriteLine(sw.ElapsedMilliseconds + "ms");
                Console.WriteLine(tasks.Sum(x => x.Value.Length));

                var data2 = new List<byte>();
                // Buffers are joined in the dictionary's enumeration order and decoded as UTF-8.
                foreach (var item in tasks)
                {
                    data2.AddRange(item.Value);
                }
                
                return Encoding.UTF8.GetString(data2.ToArray());
            }
        }

        /// <summary>
        /// True while the boss-key screen is shown; ConsoleWriteLine then ignores Home and the
        /// arrow keys.
        /// </summary>
        public static bool uselbj { get; set; }

        /// <summary>  
        /// 字符换串截取 
        /// </summary>  
        /// <param name="str"></param>  
        /// <param name="index">索引（汉字占2个字数位）</param>  
        /// <param name="count">截取的长度（汉字占2个字数位）</param>  
        /// <returns>string</returns>  
        public static string ISubString(string str, int index, int count)
        {
            // Cuts by display width: characters that IsChinese accepts count 2, all others 1.
            // faceindex is the width used before the current character.
            string returnStr = string.Empty;
            int faceindex = 0;//汉字 表情等占2个字节 字母数字等一个字节  
            foreach (char item in str)
            {
                int l = 0;
                if (IsChinese(item))
                    l = 2;
                else
                    l = 1;
                // A wide character that starts one column before index is dropped. For "中a" with
                // index 1, '中' covers columns 0 and 1 and 1+1 equals 0+2, so it is skipped and the
                // result starts at 'a'.
                if (l == 2 && index + 1 == faceindex + l)
                {
                    faceindex = faceindex + l;
                    continue;
                }
                else if (faceindex >= index)
                {
                    // A character is kept whenever it starts before index+count, so a wide one at
                    // the end can run one column over: "a中b" with index 0 and count 2 returns
                    // "a中", three columns wide.
                    if (faceindex < index + count)
                    {
                        faceindex = faceindex + l;
                        returnStr = returnStr + item.ToString();
                    }
                    else
                        break;
                }
                else
                {
                    faceindex = faceindex + l;
                    continue;
                }
            }
            return returnStr;
        }
        /// <summary>
        /// 控制台text输出代替Console.writeLine()
        /// </summary>
        /// <param name="msg">文本信息</param>
        /// <param name="xh">是否增加序号</param>
        /// <param name="tips">提示信息</param>
        /// <param name="endReturn">结尾是否增加返回标记</param>
        /// <returns>返回值为空或uri</returns>
        public static string ConsoleWriteLine(string msg, bool xh = false, String tips = "\"←\"和\"→\"翻页(now/max),按\"Home\"返回目录",bool endReturn=false,string guid="",int page=0)
        {
            // Carriage returns are dropped so that both \r\n and \n line endings split into the
            // same lines.
            var v = msg.Replace("\r", "").Split('\n');
            return Program.ConsoleWriteLine(v, xh, tips,endReturn,guid, page);
        }

        /// <summary>
        /// Static event through which each paging thread hands out its pages; every listing adds a
        /// handler, and each handler filters by thread.
        /// </summary>
        public static event EventHandler PageReady;
        /// <summary>
        /// 控制台text输出代替Console.writeLine()
        /// </summary>
        /// <param name="v">文本信息</param>
        /// <param name="xh">是否增加序号</param>
        /// <param name="tips">提示信息</param>
        /// <param name="endReturn">结尾是否增加返回标记</param>
        /// <returns>返回值为空或uri</returns>
        private static string ConsoleWriteLine(string[] v, bool xh = false, String tips = "按\"←\"和\"→\"翻页(now/max),按\"Home\"返回目录", bool endReturn = false,string guid="",int page =0)
        {
            // Option keys in keyboard order: lower case letters, then digits, then upper case
            // letters, 62 in all. The nth item of a key cycle gets args[n-1].
            string args = "qwertyuiopasdfghjklzxcvbnm0123456789MNBVCXZLKJHGFDSAPOIUYTREWQ";
            int xhIndex = 1;
            List<string> newv = new List<string>();
            int maxHeight = Console.WindowHeight;
            // sub is the number of window lines kept free below the text for the blank line and
            // the tips line.
            int sub = 3;
            // A numbered page holds no more lines than there are keys, however tall the window.
            if (xh) maxHeight = Math.Min(maxHeight, args.Length + sub);
            List<List<string>> strs = new List<List<string>>();
            
            // Maps each key letter to an item's original text, for every item in order across all
            // pages.
            var options = new List<KeyValuePair<string, string>>();

            // Splitting into pages runs on a background thread. Each page of maxHeight - sub lines
            // is handed out through PageReady as soon as it fills, so the first page can be shown
            // before a long file is fully split.
            Thread thread = new Thread(() =>
            {
                foreach (var item in v)
                {
                    #region 分页模式
                    // The width is read for each item, so resizing the window during splitting
                    // affects the lines that follow. Five columns are kept as a margin, and five
                    // more for the "  x. " prefix of numbered lists.
                    int windowWidth = Console.WindowWidth;
                    windowWidth -= 5;
                    if (xh)
                    {
                        windowWidth -= 5;
                        options.Add(new KeyValuePair<string, string>(args[xhIndex - 1].ToString(), item));
                        AddWrappedLines(newv, "  " + args[xhIndex - 1] + ". " + item, windowWidth);
                        // The letters restart every maxHeight - sub items; a 30-line window gives
                        // 27 items per cycle.
                        if (++xhIndex > maxHeight - sub)
                        {
                            xhIndex = 1;
                        }
                    }
                    else
                    {
                        AddWrappedLines(newv, item, windowWidth);
                    }
                    #endregion

                    while (true)
                    {
                        // Full pages are emitted as soon as they fill, so the reader can start
                        // before splitting ends.
                        if (newv.Count >= maxHeight - sub)
                        {
                            PageReady(newv.GetRange(0, maxHeight - sub), null);
                            newv.RemoveRange(0, maxHeight - sub);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                while (true)
                {
                    // After the inner loop fewer than a page of lines are left, so the else branch
                    // sends them as the last page.
                    if (newv.Count >= maxHeight - sub)
                    {
                        PageReady(newv.GetRange(0, maxHeight + sub), null);
                        newv.RemoveRange(0, maxHeight + sub);
                    }
                    else
                    {
                        PageReady(newv.ToList(), null);
                        newv.Clear();
                        break;
                    }
                }
            });
            strs = new List<List<string>>();
            // PageReady is a static event that every listing's paging thread raises, so this
            // handler, in place before the thread starts, keeps only the pages of its own thread.
            PageReady += (x, y) =>
              {
                  if (Thread.CurrentThread != thread) return;
                  lock (strs)
                  strs.Add((x as List<string>));
              };
            thread.IsBackground = true;
            thread.Start();
            // Blocks only until the paging thread has produced page number `page` or has finished.
            // This lets a saved page position be shown without waiting for the whole text to be
            // split into pages. Pages are added and read under the lock on strs. A page saved in a
            // smaller window can lie past the last page here; the last page is shown then.
            while (strs.Count <= page && thread.IsAlive) { }
            if (strs.Count > 0)
            {
                // A saved page past the end is clamped to the last page that exists.
                if (page >= strs.Count) page = strs.Count - 1;
                Console.Clear();
                lock (strs)
                Console.WriteLine(string.Join("\r\n", strs[page]));
                Console.WriteLine();
                // "now" and "max" in the tips become the 1-based page and the count of pages so
                // far; max grows on later redraws while the thread keeps adding pages.
                Console.WriteLine(tips.Replace("now", (page + 1).ToString()).Replace("max", strs.Count.ToString()));
                while (true)
                {

                    // The position is saved on every pass of the key loop: maxPage is the number
                    // of pages known so far, and page is 1-based.
                    foreach (var item in user.histories)
                    {
                        if (item.guid == guid)
                        {
                            item.maxPage = strs.Count;
                            item.page = page+1;
                        }
                    }
                    SaveConfig();

                    var key = Console.ReadKey(true).Key;
                    // The lock keeps strs from growing while a page is read from it.
                    lock (strs)
                    switch (key)
                    {

                        // Home opens the menu and returns null once Menu comes back; with the boss
                        // screen up it does nothing.
                        case ConsoleKey.Home:
                            if (!uselbj)
                            {
                                Menu();
                                return null;
                            }
                            break;
                        case ConsoleKey.LeftArrow:
                            if (!uselbj)
                            {
                                // On the first page, chapter mode returns "left" to go to the
                                // previous chapter; plain lists stay where they are.
                                if (page == 0)
                                {
                                    if (endReturn) return "left";
                                    break;
                                }
                                page--;
                                Console.Clear();
                                Console.WriteLine(string.Join("\r\n", strs[page]));
                                Console.WriteLine();
                                Console.WriteLine(tips.Replace("now", (page + 1).ToString()).Replace("max", strs.Count.ToString()));
                            }
                            break;
                        //上一章
                        case ConsoleKey.PageUp:
                            // PageUp, PageDown and Backspace act only in chapter mode and do not
                            // check uselbj.
                            if (endReturn) return "left";
                            break;
                        //下一章
                        case ConsoleKey.PageDown:
                            if (endReturn) return "right";
                            break;

                        //删除键
                        case ConsoleKey.Backspace:
                            if (endReturn) return "mulu";
                            break;
                        case ConsoleKey.RightArrow:
                            if (!uselbj)
                            {
                                // The last page is judged against the pages known so far; in
                                // chapter mode it returns "right" for the next chapter.
                                if (page == strs.Count - 1)
                                {
                                    if (endReturn) return "right";
                                    break;
                                }
                                page++;
                                Console.Clear();
                                Console.WriteLine(string.Join("\r\n", strs[page]));
                                Console.WriteLine();
                                Console.WriteLine(tips.Replace("now", (page + 1).ToString()).Replace("max", strs.Count.ToString()));
                            }
                            break;
                        default:
                            // The boss key is compared by ConsoleKey name, the same form Setlbj
                            // stores. Pressed once, it saves the title and shows a fake cleanup
                            // screen. Pressed again, it clears uselbj, puts the title back and
                            // redraws the same text at the same page. While uselbj is set, Home
                            // and the arrow keys are ignored.
                            if (key.ToString()==user.lbj)
                            {
                                if (!uselbj)
                                {
                                    lastTitle = Console.Title;
                                    uselbj = true;
                                    Console.Clear();
                                    Console.Title= "C:\\Windows\\system32\\cmd.exe";
                                    // Five steps, each drawing one more dot and waiting a random
                                    // 500 to 2999 ms, so the fake screen takes roughly 2.5 to 15
                                    // seconds before keys are read again.
                                    for (int o2 = 0; o2 < 5; o2++)
                                    {
                                        Console.Clear();
                                        Console.Write("电脑缓存文件清理中");
                                        for(int o3 = 0; o3<=o2; o3++)
                                        {
                                            Console.Write(".");
                                        }
                                        Console.WriteLine();
                                        Thread.Sleep(new Random().Next(500, 3000));
                                    }
                                    // The file count is random, from 20 to 49; the key loop
                                    // carries on after this text.
                                    Console.WriteLine("成功清除" + new Random().Next(20,50) + "个缓存文件,按任意键退出程序!");
                                }
                                else
                                {
                                    uselbj = false;
                                    Console.Title = lastTitle;
                                    // The redraw is a new recursive ConsoleWriteLine call, so the
                                    // text is split into pages again and a further PageReady
                                    // handler is added; its choice is this call's answer.
                                    return Program.ConsoleWriteLine(v, xh, tips, endReturn, guid, page);
                                }
                                // Back to the key loop with the fake screen still shown.
                                break;
                            }
                            else
                            {
                                string keyStr = key.ToString();
                                // The Caps Lock state picks upper or lower case, because the
                                // option letters use both cases and ConsoleKey names carry no
                                // case.
                                bool isCaps = (GetKeyState((int)Keys.CapsLock) & 0xffff) != 0;
                                if (isCaps) keyStr = keyStr.ToUpper();
                                else keyStr = keyStr.ToLower();
                                {
                                    // ConsoleKey names for digits are "D1" or "NumPad1", "d1" or
                                    // "numpad1" after the case change, and both become "1" to
                                    // match the digits in args.
                                    if (keyStr.Length == 2 && keyStr.ToLower().StartsWith("d")) keyStr = keyStr.Substring(1, 1);
                                    else if (keyStr.Length == 7 && keyStr.ToLower().StartsWith("numpad")) keyStr = keyStr.Substring(6, 1);
                                }
                                // Each letter recurs once per key cycle, so the page-th option
                                // with this letter is taken; with 27 items per cycle, pressing "q"
                                // on the second page picks the 28th item. The return value is that
                                // item's original text, which callers match against their own
                                // display text.
                                if (options.Where(x => x.Key == keyStr).Count() > 0 && options.Where(x => x.Key == keyStr).ElementAtOrDefault(page).Key == keyStr)
                                {
                                    return options.Where(x => x.Key == keyStr).ElementAt(page).Value;
                                }
                                break;
                            }
                    }

                }
            }
            // Reached only when no page was collected; the lines are printed without paging.
            Console.WriteLine(string.Join("\n", v));
            return null;
        }

        /// <summary>
        /// Splits a line into slices of windowWidth display columns: width 10 and a 25-column line
        /// give slices starting at 0, 10 and 20, the last one 5 wide. A line that fits is added
        /// whole. ISubString decides which wide characters fall in each slice.
        /// </summary>
        private static void AddWrappedLines(List<string> newv, string item, int windowWidth)
        {
            if (getStrLength(item) > windowWidth)
            {
                int i = 0;
                while (i < getStrLength(item))
                {
                    if (i + windowWidth > getStrLength(item)) newv.Add(ISubString(item, i, getStrLength(item) - i));
                    else newv.Add(ISubString(item, i, windowWidth));
                    i += windowWidth;
                }
            }
            else
            {
                newv.Add(item);
            }
        }
      
        /// <summary>
        /// 获取字符长度
        /// </summary>
        /// <param name="str">字符串</param>
        public static int getStrLength(string str)
        {
            // Display width used by the wrapper: 2 for each character IsChinese accepts and 1 for
            // any other, so "ab中" gives 4.
            int strlength = 0;
            foreach (char item in str)
            {
                if (IsChinese(item))
                {
                    strlength = strlength + 2;
                }
                else
                {
                    strlength = strlength + 1;
                }
            }
            return strlength;
        }

        /// <summary>  
        /// 字符是否是汉字或中文符号(非ascii码，支持汉字和中文符号)  
        /// </summary>  
        /// <param name="str"></param>  
        /// <returns>bool</returns>  
        public static bool IsChinese(char str)
        {
            // True for CJK ideographs from U+4E00 to U+9FBB and for the listed full-width
            // punctuation; other wide characters, such as full-width Latin letters, count as
            // narrow. The symbol list is built anew on every call.
            var chineseSymbol = new List<string>() { "。", "，", "“", "”", "‘", "’", "：", "、", "—", "！", "￥", "…", "（", "）", "《", "》", "？", "【", "】" };
            if (0x4E00 <= str && str <= 0x9FBB)
            {
                return true;
            }
            else if (chineseSymbol.Contains(str.ToString()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shown on the menu and on the input screens.
        /// </summary>
        public static string version { get; set; } = "1.0.5";
    }
}
