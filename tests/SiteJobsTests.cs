/*
 * Runs searches and reading against the two novel sites and checks what the screen shows and what
 * the config saves. Search opens menu item 2 and types a name. Letter reads an option key off a
 * listed line, so a test does not depend on the order of the hits. Each test starts a fresh
 * Screen, some with a prepared config.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace 摸鱼神器.Tests
{
    /// <summary>
    /// The jobs that go through the two novel sites, answered by stubs/NovelSites (started by stubs/setup).
    /// </summary>
    public class SiteJobsTests
    {
        const string menu = "5.设置快捷启动";

        static void Search(Screen screen, string name)
        {
            screen.Answer(menu, "2");
            screen.WaitFor("请输入小说名称");
            screen.Type(name, true);
        }

        /// <summary>The option letter of the listed line that holds the text.</summary>
        static string Letter(string screen, string text)
        {
            // One word character, ". ", then the escaped text: "w. 剑来长歌(青山客) 书源:顶点小说" gives "w",
            // and no match gives "".
            return Regex.Match(screen, "(\\w)\\. " + Regex.Escape(text)).Groups[1].Value;
        }

        [Fact]
        public void Search_AsksAgainForBlankName_ListsHitsOfBothSources_YAddsToShelf()
        {
            using (var screen = new Screen())
            {
                // A blank name is asked for again, so the next Type answers the same prompt.
                Search(screen, "  ");
                screen.Type("无此书", true);
                screen.WaitFor("没有搜索结果~");
                screen.Type("剑来", true);
                var hits = screen.WaitFor("剑来长歌(青山客) 书源:顶点小说");
                Assert.Contains("剑来长歌(青山客) 书源:笔趣阁", hits);
                // The 顶点小说 hit is picked by its key; adding it to the shelf saves sourceIndex 1
                // and the first chapter's path.
                screen.Key(Letter(hits, "剑来长歌(青山客) 书源:顶点小说"));
                screen.Answer("Y:将小说加入书架", "y");
                screen.WaitFor("w. 第2章");
                Assert.Contains("\"sourceIndex\":1", screen.config);
                Assert.Contains("\"nowChapterUri\":\"/ddk1/1.html\"", screen.config);
            }
        }

        [Fact]
        public void Read_CleansAndPagesChapters_TrialBookJoinsShelfAfterFiveWithItsSource()
        {
            using (var screen = new Screen())
            {
                Search(screen, "凡人");
                screen.Answer("q. 凡人问道(白石) 书源:顶点小说", "q");
                // N reads the book without putting it on the shelf; on the contents list that
                // follows, q opens the first chapter.
                screen.Answer("N:试读", "n");
                screen.Answer("w. 第2章", "q");
                var text = screen.WaitFor("凡人问道第1章的第3段。");
                // Tags and &nbsp; must be stripped from the chapter before it is shown.
                Assert.DoesNotContain("<", text);
                Assert.DoesNotContain("&nbsp;", text);
                // PPage on the first page of chapter 1 goes back to the contents list.
                screen.Key("PPage");
                screen.Answer("w. 第2章", "q");
                // NPage on each chapter's only page opens the next chapter; after chapters 1–6 are
                // read, the trial book is on the shelf with its source and chapter 6's path.
                for (int chapter = 2; chapter <= 6; chapter++)
                {
                    screen.Answer("凡人问道第" + (chapter - 1) + "章的第1段。", "NPage");
                    screen.WaitFor("凡人问道第" + chapter + "章的第1段。");
                }
                Assert.Contains("\"sourceIndex\":1", screen.config);
                Assert.Contains("\"nowChapterUri\":\"/ddk3/6.html\"", screen.config);
                // BSpace from a chapter returns to its contents list.
                screen.Key("BSpace");
                screen.WaitFor("w. 第2章");
            }
        }

        [Fact]
        public void Shelf_OnlineBookResumesAtSavedChapter_RefreshesLatestTitle()
        {
            // Saved at chapter 4 with an out-of-date latest title, "旧".
            var config = "{\"histories\":[{\"guid\":\"1\",\"local\":false,\"sourceIndex\":1,\"nowChapterTitle\":\"第4章\",\"maxChapterTitle\":\"旧\",\"nowChapterUri\":\"/ddk3/4.html\",\"uri\":\"/ddk3/\",\"name\":\"凡人问道\",\"author\":\"白石\"}]}";
            using (var screen = new Screen(config))
            {
                screen.Answer(menu, "1");
                screen.Answer("q. 凡人问道(白石)  当前读到:第4章 最新章:旧", "q");
                screen.WaitFor("凡人问道第4章的第1段。");
                // Opening the book fetches its contents again and saves 第7章, the book's last
                // chapter, as the latest title.
                Assert.Contains("\"maxChapterTitle\":\"第7章\"", screen.config);
            }
        }

        [Fact]
        public void ErrorScreen_CopiesTheExceptionAndGoesBackToMenu()
        {
            using (var screen = new Screen())
            {
                Search(screen, "星河");
                screen.Answer("q. 星河纪元(北辰) 书源:笔趣阁", "q");
                screen.Answer("N:试读", "n");
                // The 笔趣阁 site answers chapter 2 of 星河纪元 with 404, which brings up the error
                // screen; c copies the message, which holds "404", and n returns to the menu.
                screen.Answer("w. 第2章", "w");
                screen.Answer("C:复制异常信息", "c");
                Assert.Contains("404", screen.WaitFor("异常信息复制成功!"));
                screen.Key("n");
                screen.WaitFor(menu);
            }
        }
    }
}
