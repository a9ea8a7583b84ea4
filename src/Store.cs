using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Web.Script.Serialization;

namespace TavernLens
{
    /// <summary>
    /// Where the program lives and keeps its data. Root is the folder holding src/, runtime/,
    /// simulator/ and assets/; Data holds settings, history, sessions, the cached feeds and art.
    /// </summary>
    public static class Store
    {
        public static readonly string Root = FindRoot();
        public static string Data { get { var d = Path.Combine(Root, "data"); Directory.CreateDirectory(d); return d; } }
        static string FindRoot()
        {
            // A build output folder sits below the root; the first folder upwards that holds src/
            // or runtime/ is the root, else the program's own folder.
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "src")) || Directory.Exists(Path.Combine(d.FullName, "runtime"))) return d.FullName;
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        public static JavaScriptSerializer Json() { return new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 256 }; }
        public static T Read<T>(string file, T fallback)
        {
            try { var path = Path.Combine(Data, file); return File.Exists(path) ? Json().Deserialize<T>(File.ReadAllText(path)) ?? fallback : fallback; }
            catch { return fallback; }
        }
        public static void Write(string file, object value)
        {
            var path = Path.Combine(Data, file);
            File.WriteAllText(path + ".tmp", Json().Serialize(value));
            File.Copy(path + ".tmp", path, true); File.Delete(path + ".tmp");
        }
        /// <summary>
        /// Runs a Node helper (a script below Root) under runtime/node.exe with input on its
        /// standard input; returns its standard output, or null when it ran past timeoutMs and
        /// was killed.
        /// </summary>
        public static string Node(string script, string arguments, string input, int timeoutMs)
        {
            var start = new ProcessStartInfo(Path.Combine(Root, "runtime", "node.exe"), "\"" + Path.Combine(Root, script) + "\" " + arguments)
                { UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(start))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(input ?? "");
                p.StandardInput.Close();
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); return null; }
                return output.Result;
            }
        }
        /// <summary>
        /// The address an outside URL is fetched from: unchanged, or, when TAVERNLENS_SOURCES names
        /// a stand-in server, https://host/path becomes that address + /host/path.
        /// </summary>
        public static string Source(string url)
        {
            var stand = Environment.GetEnvironmentVariable("TAVERNLENS_SOURCES");
            return string.IsNullOrEmpty(stand) ? url : stand.TrimEnd('/') + "/" + url.Substring(url.IndexOf("://", StringComparison.Ordinal) + 3);
        }
    }

    public class Settings
    {
        public string HearthstonePath = @"C:\Program Files (x86)\Hearthstone";
        public bool OverlayEnabled = true;
        public string DataMode = "Solo";
        public int OverlayWidth = 330;
        public double Opacity = 0.97;
        public List<string> PinnedCards = new List<string>();
        public List<string> PinnedTribes = new List<string>();
        public bool SessionCollapsed, GuideCollapsed;
        public Dictionary<string, PanelOffset> Panels = new Dictionary<string, PanelOffset>();
    }

    public class MatchRecord
    {
        public string key, hero, mode, endedAt, build;
        public int placement, turns;
    }
}
