/*
 * Drives the built program through Screen and checks the jobs that read only a local file, the
 * saved config and the registry. One 100-line text file in the temp folder is the book for every
 * test. Each test waits for a prompt, presses keys, then looks at the screen or the
 * userConfig.json the program writes. Screen's assembly attribute runs the tests one at a time, so
 * they do not compete over the shared tmux server or the book file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace 摸鱼神器.Tests
{
    /// <summary>
    /// The jobs that need no novel site: start, import, the shelf's local books, boss key, quick start.
    /// A 30-row window pages 27 lines at a time, so page 2 starts at line 28.
    /// </summary>
    public class LocalJobsTests
    {
        /// <summary>
        /// Built once for the class, with lines "第 1 行" to "第 100 行", so the first and last lines
        /// on screen show which page is open.
        /// </summary>
        static readonly string book = MakeBook();

        static string MakeBook()
        {
            var path = Path.Combine(Path.GetTempPath(), "摸鱼测试书.txt");
            File.WriteAllLines(path, Enumerable.Range(1, 100).Select(i => "第 " + i + " 行"));
            return path;
        }

        /// <summary>
        /// The last main-menu item, so seeing it means the main menu is fully drawn.
        /// </summary>
        const string menu = "5.设置快捷启动";

        [Fact]
        public void Start_OldConfigIsResetOnY_StaleMoyuRefreshed()
        {
            // The config has an unknown shape, and moyu.exe differs from the program; after y,
            // moyu.exe must be a fresh copy with the same length as the program.
            using (var screen = new Screen("{\"source\":\"旧书源\"}", staleMoyu: true))
            {
                screen.WaitFor("当前配置数据已过期");
                screen.Answer("Y:重置数据", "y");
                screen.WaitFor(menu);
                Assert.Equal(new FileInfo(screen.exe).Length, new FileInfo(screen.dir + "moyu.exe").Length);
            }
        }

        [Fact]
        public void Start_BrokenConfigQuitsOnN()
        {
            using (var screen = new Screen("{残缺"))
            {
                screen.Answer("N:结束", "n");
                // Unreadable JSON answered with N quits at once, so the menu never appears before
                // the shell prints "程序已退出".
                Assert.DoesNotContain(menu, screen.WaitFor("程序已退出"));
            }
        }

        [Fact]
        public void Import_AsksAgainForMissingPath_PagesAndJoinsShelfOnce()
        {
            using (var screen = new Screen())
            {
                screen.Answer(menu, "3");
                screen.WaitFor("请输入本地文件路径");
                // A missing file is reported and the path is asked for again; the program stays on
                // the prompt.
                screen.Type(screen.dir + "无此文件.txt", true);
                screen.WaitFor("文件不存在:" + screen.dir + "无此文件.txt");
                screen.Type(book, true);
                Assert.Contains("第 27 行", screen.WaitFor("翻页(1/"));
                screen.Key("Right");
                Assert.Contains("第 28 行", screen.WaitFor("翻页(2/"));
                screen.Key("Home");
                // Importing the same file a second time must update its shelf entry, not add a new
                // one.
                screen.Answer(menu, "3");
                screen.WaitFor("请输入本地文件路径");
                screen.Type(book, true);
                screen.Answer("翻页(1/", "Right");
                screen.Answer("翻页(2/", "Home");
                screen.WaitFor(menu);
                // Exactly one local entry, and leaving on page 2 saved "page":2, so the saved page
                // counts from 1.
                Assert.Single(Regex.Matches(screen.config, "\"local\":true").Cast<Match>());
                Assert.Contains("\"page\":2", screen.config);
            }
        }

        [Fact]
        public void Shelf_LocalBookReopensAtSavedPage_EmptyShelfSaysSo()
        {
            using (var screen = new Screen())
            {
                screen.Answer(menu, "1");
                screen.WaitFor("小说列表为空~");
            }
            // The second entry was saved at page 9 in a shorter window; here the book has 4 pages.
            Func<string, int, string> entry = (name, page) => "{\"guid\":\"" + name + "\",\"local\":true,\"page\":" + page + ",\"uri\":\"" + book + "\",\"name\":\"" + name + "\",\"author\":\"本地文件\"}";
            // 摸鱼测试书.txt is saved at page 3, and 旧窗口的书 points at the same file.
            var config = "{\"histories\":[" + entry("摸鱼测试书.txt", 3) + "," + entry("旧窗口的书", 9) + "]}";
            using (var screen = new Screen(config))
            {
                screen.Answer(menu, "1");
                screen.Answer("q. 摸鱼测试书.txt(本地文件)", "q");
                Assert.Contains("第 55 行", screen.WaitFor("翻页(3/"));
                screen.Key("Home");
                screen.Answer(menu, "1");
                screen.Answer("w. 旧窗口的书(本地文件)", "w");
                Assert.Contains("第 100 行", screen.WaitFor("翻页(4/4)"));
            }
            // A 70-row window has room for 67 lines, but there are 62 option keys.
            var many = Enumerable.Range(1, 65).Select(i => entry("书" + i, 0));
            using (var screen = new Screen("{\"histories\":[" + string.Join(",", many) + "]}", rows: 70))
            {
                screen.Answer(menu, "1");
                // 书62 takes the last key, Q, on page 1; page 2 starts the keys again, so 书65, the
                // third entry there, shows as e.
                Assert.Contains("Q. 书62(本地文件)", screen.Answer("翻页(1/", "Right"));
                Assert.Contains("e. 书65(本地文件)", screen.WaitFor("翻页(2/2)"));
            }
        }

        [Fact]
        public void BossKey_DisguisesTheTextAndBringsItBack()
        {
            using (var screen = new Screen())
            {
                screen.Answer(menu, "4");
                // The boss key is set by pressing it, and after the y confirmation it is saved as
                // "lbj".
                screen.Answer("请按下要设置的老板键", "F12");
                screen.Answer("Y:确认", "y");
                screen.WaitFor("设置成功!");
                Assert.Contains("\"lbj\":\"F12\"", screen.config);
                screen.Key("3");
                screen.WaitFor("请输入本地文件路径");
                screen.Type(book, true);
                screen.Answer("翻页(1/", "Right");
                screen.Answer("翻页(2/", "F12");
                // F12 takes the book off the screen until "成功清除" shows, with up to 30 seconds
                // allowed; no line of the page may stay visible.
                Assert.DoesNotContain("第 28 行", screen.WaitFor("成功清除", 30));
                screen.Key("F12");
                // A second F12 brings back the same page 2.
                Assert.Contains("第 28 行", screen.WaitFor("翻页(2/"));
                // Brought back on the shelf list, a letter still opens the book.
                screen.Key("Home");
                screen.Answer(menu, "1");
                screen.Answer("q. 摸鱼测试书.txt(本地文件)", "F12");
                screen.WaitFor("成功清除", 30);
                screen.Key("F12");
                // After the disguise on the shelf list is undone, q must still open the book.
                screen.Answer("q. 摸鱼测试书.txt(本地文件)", "q");
                Assert.Contains("第 28 行", screen.WaitFor("翻页(2/"));
            }
        }

        [Fact]
        public void QuickStart_AppendsFolderToMachinePath_MakesMoyu()
        {
            const string environment = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            using (var screen = new Screen())
            {
                screen.Answer(menu, "5");
                screen.WaitFor("设置成功!");
                Assert.Equal(new FileInfo(screen.exe).Length, new FileInfo(screen.dir + "moyu.exe").Length);
                using (var key = Registry.LocalMachine.CreateSubKey(environment))
                {
                    var path = (string)key.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames);
                    // SetPathAfter appends, so the test folder must be the last ';' entry.
                    Assert.Equal(screen.dir, path.Split(';').Last());
                    // Every entry equal to the test folder is removed, so the machine Path does
                    // not grow with each run.
                    key.SetValue("Path", string.Join(";", path.Split(';').Where(x => x != screen.dir)), RegistryValueKind.ExpandString);
                }
            }
        }
    }
}
