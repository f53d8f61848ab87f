using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace 摸鱼神器.Tests
{
    /// <summary>
    /// The built program, run from a temporary copy of its folder in a tmux window of 100x30
    /// (or more rows), read and typed at as a user does.
    /// </summary>
    public class Screen : IDisposable
    {
        static int count;
        public readonly string dir;
        readonly string name;

        public Screen(string config = null, bool staleMoyu = false, int rows = 30)
        {
            name = "moyu" + Process.GetCurrentProcess().Id + "_" + Interlocked.Increment(ref count);
            dir = Path.Combine(Path.GetTempPath(), name) + "/";
            Directory.CreateDirectory(dir);
            var exe = typeof(HttpMoudel).Assembly.Location;
            File.Copy(exe, dir + "摸鱼神器.exe");
            if (config != null) File.WriteAllText(dir + "userConfig.json", config);
            if (staleMoyu) File.WriteAllText(dir + "moyu.exe", "旧的副本");
            Tmux("new-session -d -s " + name + " -x 100 -y " + rows + " \"cd " + dir + " && LANG=C.UTF-8 DISPLAY=:99 MONO_THREADS_SUSPEND=preemptive mono 摸鱼神器.exe; echo 程序已退出; sleep 600\"");
        }

        public string exe => dir + "摸鱼神器.exe";

        /// <summary>The saved config; the program rewrites it on every key, so a read cut short is read again.</summary>
        public string config
        {
            get
            {
                string text;
                for (int i = 0; !(text = File.ReadAllText(dir + "userConfig.json")).EndsWith("}") && i < 50; i++)
                    Thread.Sleep(100);
                return text;
            }
        }

        /// <summary>Types text literally; ends with Enter when asked.</summary>
        public void Type(string text, bool enter = false)
        {
            Tmux("send-keys -t " + name + " -l \"" + text + "\"");
            if (enter) Key("Enter");
        }

        /// <summary>Presses tmux-named keys such as Right, Home, NPage, F12, BSpace.</summary>
        public void Key(string key)
        {
            Tmux("send-keys -t " + name + " " + key);
        }

        public string Text => Tmux("capture-pane -p -t " + name);

        /// <summary>Waits until the screen shows the text and returns the screen.</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            var sw = Stopwatch.StartNew();
            string screen;
            while (!(screen = Text).Contains(text))
            {
                if (sw.Elapsed.TotalSeconds > seconds)
                    throw new Xunit.Sdk.XunitException("\"" + text + "\" not shown; the screen:\n" + screen);
                Thread.Sleep(200);
            }
            return screen;
        }

        /// <summary>Presses a key once the screen shows the text.</summary>
        public string Answer(string text, string key)
        {
            var screen = WaitFor(text);
            Key(key);
            return screen;
        }

        static string Tmux(string args)
        {
            var info = new ProcessStartInfo("tmux", "-u -L moyutests " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            Tmux("kill-session -t " + name);
            Directory.Delete(dir, true);
        }
    }
}
