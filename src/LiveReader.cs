using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace TavernLens
{
    /// <summary>
    /// Follows a growing text file and hands on whole lines only.
    /// </summary>
    public class Tail : IDisposable
    {
        FileStream stream;
        long position;
        readonly MemoryStream partial = new MemoryStream();

        public void Open(string path, bool fromEnd, long position)
        {
            Dispose();
            stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            this.position = fromEnd ? stream.Length : position;
        }

        public void Poll(Action<string> line, int maxBytes)
        {
            if (stream == null) return;
            // A shorter file was started again.
            if (stream.Length < position) { position = 0; partial.SetLength(0); }
            var buffer = new byte[(int)Math.Min(maxBytes, stream.Length - position)];
            stream.Position = position;
            int read = stream.Read(buffer, 0, buffer.Length), from = 0;
            position += read;
            for (int i = 0; i < read; i++)
            {
                if (buffer[i] != '\n') continue;
                partial.Write(buffer, from, i - from); from = i + 1;
                line(Encoding.UTF8.GetString(partial.GetBuffer(), 0, (int)partial.Length).TrimEnd('\r'));
                partial.SetLength(0);
            }
            partial.Write(buffer, from, read - from);
        }

        public void Dispose() { if (stream != null) stream.Dispose(); stream = null; partial.SetLength(0); }
    }

    public class LogStart { public long Start; public bool Complete; }

    /// <summary>
    /// Recovers the unfinished match of a Power.log in the background, then follows the file.
    /// </summary>
    public class LiveReader : IDisposable
    {
        // The match is recovered on the worker into a state nobody else reads; after that the worker only queues
        // lines, and Latest feeds them on the caller's thread, so the UI never reads a state that is being changed.
        MatchState latest = new MatchState();
        readonly MatchState recovering = new MatchState();
        readonly ConcurrentQueue<string> pending = new ConcurrentQueue<string>();
        public MatchState Latest { get { Apply(); return latest; } }
        void Apply() { string l; if (CaughtUp) lock (pending) while (pending.TryDequeue(out l)) latest.Feed(l); }
        public volatile bool CaughtUp;
        public string Error = "";
        readonly List<MatchRecord> done = new List<MatchRecord>();
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        readonly Thread worker;

        public LiveReader(string path)
        {
            recovering.Stream = path;
            recovering.OnComplete = r => { lock (done) done.Add(r); };
            worker = new Thread(() => Follow(path)) { IsBackground = true };
            worker.Start();
        }

        void Follow(string path)
        {
            using (var tail = new Tail())
            {
                try { tail.Open(path, false, Locate(path, stop.Token).Start); }
                catch (Exception e) { Error = e.Message; return; }
                while (!stop.IsCancellationRequested)
                {
                    int lines = 0;
                    try { tail.Poll(l => { lines++; if (CaughtUp) pending.Enqueue(l); else recovering.Feed(l); }, 1048576); Error = ""; }
                    catch (Exception e) { Error = e.Message; }
                    // The replay is done once a poll finds nothing new; from then on the file is followed.
                    if (lines == 0) { latest = recovering; CaughtUp = true; stop.Token.WaitHandle.WaitOne(100); }
                }
            }
        }

        /// <summary>
        /// Results completed since the last call; the recovered match was unfinished, so none is old.
        /// </summary>
        public MatchRecord[] Drain() { Apply(); lock (done) { var a = done.ToArray(); done.Clear(); return a; } }

        /// <summary>
        /// Where the last match starts (its GameState CREATE_GAME, ahead of the game description lines), and whether it
        /// is complete; a complete one leaves Start at the end of the read lines.
        /// </summary>
        public static LogStart Locate(string path, CancellationToken token)
        {
            var found = new LogStart();
            bool taskSeen = true; long at = 0;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var line = new MemoryStream())
            {
                var buffer = new byte[1048576]; int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    int from = 0;
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != '\n') continue;
                        line.Write(buffer, from, i - from); from = i + 1;
                        string text = Encoding.UTF8.GetString(line.GetBuffer(), 0, (int)line.Length);
                        if (text.Contains("CREATE_GAME")) { if (taskSeen) { found.Start = at; found.Complete = false; } taskSeen = text.Contains("PowerTaskList"); }
                        else if (taskSeen && text.Contains("PowerTaskList") && text.Contains("tag=STATE value=COMPLETE")) found.Complete = true;
                        at += line.Length + 1; line.SetLength(0);
                    }
                    line.Write(buffer, from, read - from);
                }
            }
            if (found.Complete) found.Start = at;
            return found;
        }

        public void Dispose() { stop.Cancel(); worker.Join(2000); }
    }

    /// <summary>
    /// Hearthstone's log.config and where its Power.log lands.
    /// </summary>
    public static class TrackingSetup
    {
        static readonly string[] Sections = { "[Power]", "[LoadingScreen]" };
        static string Config { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Blizzard", "Hearthstone", "log.config"); } }

        /// <summary>
        /// Writes the Power and LoadingScreen sections; other sections stay, and the first old file is kept as log.config.bak.
        /// </summary>
        public static void Enable(string hearthstonePath)
        {
            string path = Config;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var kept = new List<string>(); bool ours = false;
            if (File.Exists(path))
            {
                if (!File.Exists(path + ".bak")) File.Copy(path, path + ".bak");
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim().StartsWith("[")) ours = Sections.Contains(line.Trim());
                    if (!ours) kept.Add(line);
                }
            }
            while (kept.Count > 0 && kept[kept.Count - 1].Trim() == "") kept.RemoveAt(kept.Count - 1);
            if (kept.Count > 0) kept.Add("");
            kept.AddRange(new[] { "[Power]", "LogLevel=1", "FilePrinting=true", "ConsolePrinting=false", "ScreenPrinting=false", "Verbose=true", "",
                "[LoadingScreen]", "LogLevel=1", "FilePrinting=true", "ConsolePrinting=false", "ScreenPrinting=false" });
            File.WriteAllLines(path, kept);
        }

        /// <summary>
        /// Both sections are present and print to file.
        /// </summary>
        public static bool Enabled()
        {
            string path = Config, section = "";
            if (!File.Exists(path)) return false;
            var printing = new HashSet<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                string t = line.Trim();
                if (t.StartsWith("[")) section = t;
                else if (t.Replace(" ", "").Equals("FilePrinting=true", StringComparison.OrdinalIgnoreCase)) printing.Add(section);
            }
            return Sections.All(printing.Contains);
        }

        /// <summary>
        /// The newest Power.log in the Logs folder or one of its immediate sub-folders, "" when none.
        /// </summary>
        public static string FindLog(string hearthstonePath)
        {
            string logs = Path.Combine(hearthstonePath, "Logs");
            if (!Directory.Exists(logs)) return "";
            return new[] { logs }.Concat(Directory.GetDirectories(logs)).Select(d => Path.Combine(d, "Power.log")).Where(File.Exists)
                .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault() ?? "";
        }
    }
}
