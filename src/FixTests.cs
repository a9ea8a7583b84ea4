using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace TavernLens
{
    /// <summary>
    /// Checks of the parts written while finishing the program that no other suite reaches.
    /// </summary>
    public static class FixTests
    {
        public static int Run()
        {
            int n = 0;
            Action<bool, string> ok = (b, s) => { if (!b) throw new Exception("Fix test: " + s); n++; };
            // Combat odds through the simulator: a stronger board wins more, and the figures sum to 100.
            Func<int, string, int, Entity> m = (id, c, a) => { var e = new Entity { Id = id, CardId = c }; e.Tags["ATK"] = e.Tags["HEALTH"] = a + ""; e.Tags["CARDTYPE"] = "MINION"; return e; };
            // Runs start off the UI thread: a Wait there would block the continuation they post back.
            var run = new CombatRunner();
            Func<int, Odds> sim = a => { Task.Run(() => run.Run(new FightSnapshot { Key = "k" + a, Turn = 3, Friendly = { m(1, "BGS_049", a) }, Enemy = { m(2, "BGS_049", 3), m(3, "BGS_049", 2) } })).Wait(); return run.Result; };
            var weak = sim(1); var strong = sim(9);
            ok(weak.status == "estimate" && weak.key == "k1" && Math.Abs(weak.win.Value + weak.draw.Value + weak.loss.Value - 100) < 0.2 && strong.win > weak.win + 20, "simulated odds");
            Task.Run(() => run.Run(new FightSnapshot { Key = "x", Friendly = { m(1, "NOT_A_CARD", 1) } })).Wait();
            ok(run.Result.status == "withheld" && run.Result.win == null && CombatRunner.Explain(run.Result.reason) != run.Result.reason, "unknown card withholds odds");
            // A rating reading applies only once the same mode and value are read twice in a row.
            var r = new RatingReader(null);
            ok(!r.Confirm("Solo", 6150) && r.Confirm("Solo", 6150), "rating confirmed on second reading");
            r.ResetConfirmation();
            ok(!r.Confirm("Solo", 6150) && !r.Confirm("Duos", 6150), "reset and mode change unconfirm");
            var plain = new Entity { CardId = "BG31_803" };
            ok(!RecordedCard.Golden(plain, new Catalog()) && RecordedCard.Golden(new Entity { CardId = "BG31_803_G" }, new Catalog()), "recorded golden minion");
            // The art helper writes what is an image and refuses an error page (sample sources).
            var build = new Catalog().Cards.build; var art = Path.Combine(Store.Data, "art", "verified-v2", build);
            foreach (var id in new[] { "BG31_803", "BGS_061" }) File.Delete(Path.Combine(art, id + ".png"));
            var start = new ProcessStartInfo(Path.Combine(Store.Root, "runtime", "node.exe"), "\"" + Path.Combine(Store.Root, "src", "cache-art.cjs") + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true };
            using (var p = Process.Start(start)) { p.StandardInput.Write("[\"BG31_803\",\"BGS_061\"]"); p.StandardInput.Close(); p.StandardError.ReadToEnd(); p.WaitForExit(60000); }
            ok(File.Exists(Path.Combine(art, "BG31_803.png")) && !File.Exists(Path.Combine(art, "BGS_061.png")), "art helper keeps images only");
            // A Duos game's placement is coloured by the Duos rule (top two), whatever the log calls the mode.
            using (var main = new Main()) using (var b = new System.Drawing.Bitmap(260, 360)) using (var g = System.Drawing.Graphics.FromImage(b))
            {
                main.Session = new SessionData(); main.Session.Games.Add(new MatchRecord { key = "duo", hero = "x", placement = 3, mode = "GT_BATTLEGROUNDS_DUO" });
                MatchHud.Session(g, 260, 360, main, null, false);
                bool red = false; for (int x = 130; x < 195; x++) for (int y = 316; y < 350; y++) { var c = b.GetPixel(x, y); red |= c.R > 150 && c.G < 120; }
                ok(red, "Duos third place counts as a loss");
                // A buff icon file that is not an image draws as no icon, in the counters and the session panel.
                var icons = Path.Combine(Store.Root, "assets", "buffs"); bool made = !Directory.Exists(Path.Combine(Store.Root, "assets")), drawn = true;
                Directory.CreateDirectory(icons); File.WriteAllText(Path.Combine(icons, "Beast.jpg"), "not an image");
                try { BuffCounters.DrawChip(g, new System.Drawing.Rectangle(0, 0, 150, 64), ChipKind.Beast, "+1"); MatchHud.Session(g, 260, 360, main, null, false); }
                catch (OutOfMemoryException) { drawn = false; }
                finally { File.Delete(Path.Combine(icons, "Beast.jpg")); if (made) Directory.Delete(Path.Combine(Store.Root, "assets"), true); }
                ok(drawn, "a buff icon that is no image draws as none");
            }
            return n;
        }
    }
}
