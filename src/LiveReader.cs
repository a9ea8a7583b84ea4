using System;
using System.IO;
using System.Threading;

namespace TavernLens
{
    /// <summary>
    /// Follows a growing text file and hands on whole lines only.
    /// </summary>
    public class Tail : IDisposable
    {
        public void Open(string path, bool fromEnd, long position) { }
        public void Poll(Action<string> line, int maxBytes) { }
        public void Dispose() { }
    }

    public class LogStart { public long Start; public bool Complete; }

    /// <summary>
    /// Recovers the unfinished match of a Power.log in the background, then follows the file.
    /// </summary>
    public class LiveReader : IDisposable
    {
        public MatchState Latest = new MatchState();
        public bool CaughtUp;
        public string Error = "";
        public LiveReader(string path) { }
        public MatchRecord[] Drain() { return new MatchRecord[0]; }
        public static LogStart Locate(string path, CancellationToken token) { return new LogStart(); }
        public void Dispose() { }
    }

    /// <summary>
    /// Hearthstone's log.config and where its Power.log lands.
    /// </summary>
    public static class TrackingSetup
    {
        public static void Enable(string hearthstonePath) { }
        public static bool Enabled() { return false; }
        public static string FindLog(string hearthstonePath) { return ""; }
    }
}
