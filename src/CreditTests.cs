/*
 * Checks StatisticsCredit.Apply and the data refresh script, returning the count of passed checks
 * and throwing on the first failure. Apply must rewrite one known legacy source once, keep its old
 * address as retrievalUrl, and change nothing on a repeat call or for other sources. The refresh
 * script is then run in a temporary folder that holds a known cards.json, with its sources pointed
 * at an unreachable address through an environment variable.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TavernLens
{
    public static class CreditTests
    {
        public static int Run()
        {
            int n = 0;
            Action<bool, string> ok = (b, s) => { if (!b) throw new Exception("Credit test: " + s); n++; };
            var legacy = new Meta { source = "Battlegrounds Buddy", url = "https://bgbuddy.gg/stats" };
            StatisticsCredit.Apply(legacy);
            ok(legacy.source == StatisticsCredit.Name && legacy.url == StatisticsCredit.Url && legacy.retrievalUrl == "https://bgbuddy.gg/stats", "legacy source renamed, old address kept");
            StatisticsCredit.Apply(legacy);
            ok(legacy.source == StatisticsCredit.Name && legacy.url == StatisticsCredit.Url && legacy.retrievalUrl == "https://bgbuddy.gg/stats", "second call changes nothing");
            var other = new Meta { source = "Other", url = "https://example.org/" };
            StatisticsCredit.Apply(other);
            ok(other.source == "Other" && other.url == "https://example.org/" && other.retrievalUrl == "", "other sources untouched");
            // Every source fails (nothing listens on the address): the earlier cache stays and the
            // failures are recorded.
            var dir = Path.Combine(Path.GetTempPath(), "tavernlens-update-test"); Directory.CreateDirectory(Path.Combine(dir, "data"));
            var cards = Path.Combine(dir, "data", "cards.json"); File.WriteAllText(cards, "{\"cards\":[],\"build\":\"1\"}");
            // The working directory is the temporary folder, so the checks below look for the
            // script's output in that folder's data directory rather than the real cache.
            var start = new ProcessStartInfo(Path.Combine(Store.Root, "runtime", "node.exe"), "\"" + Path.Combine(Store.Root, "src", "update-data.cjs") + "\"") { UseShellExecute = false, WorkingDirectory = dir };
            start.EnvironmentVariables["TAVERNLENS_SOURCES"] = "http://127.0.0.1:9";
            using (var p = Process.Start(start)) { p.WaitForExit(60000); ok(p.ExitCode != 0, "failed refresh exits non-zero"); }
            // The cached file must still match the seed text exactly, and status.json must name
            // the failed card source.
            ok(File.ReadAllText(cards) == "{\"cards\":[],\"build\":\"1\"}" && File.ReadAllText(Path.Combine(dir, "data", "status.json")).Contains("HearthstoneJSON cards"), "failed source keeps its cache and is recorded");
            return n;
        }
    }
}
