/*
 * Runs self-checks for rating parsing, tier ordering, per-game rating deltas, JSON persistence,
 * session reset and the overlay's build list, and returns how many checks passed. The deltas are
 * traced through one SessionData in sequence, so each check depends on the ratings applied before
 * it. The overlay part shows a real form so the guide can follow its window handle, then disposes
 * the form and Main.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens
{
    public static class RatingTests
    {
        public static int Run()
        {
            var n = 0;
            // Throws on the first failed check, naming it, so n counts only checks that passed
            // before it and Run never returns a partial count.
            Action<bool, string> ok = (b, s) => { if (!b) throw new Exception("Rating test: " + s); n++; };
            ok(RatingReader.Parse(new[] { "Ratine", "4067", "Full Stats" }) == 4067, "OCR example");
            ok(RatingReader.Parse(new[] { "4,067" }) == 4067, "thousands separator");
            // Two numeric lines make the rating ambiguous, so Parse returns null instead of
            // choosing one.
            ok(RatingReader.Parse(new[] { "4067", "200" }) == null, "ambiguous digits rejected");
            ok(RatingReader.Parse(new[] { "loading" }) == null, "no invented rating");
            ok(TierOrder.Rank("S") < TierOrder.Rank("A") && TierOrder.Rank("F") < TierOrder.Rank("unknown"), "tier order");
            var d = new SessionData();
            // The first rating seen becomes both the session start and the current rating.
            d.ApplyRating(4067);
            ok(d.StartRating == 4067 && d.CurrentRating == 4067, "baseline");
            d.Add(new MatchRecord { key = "one", placement = 2 });
            d.ApplyRating(4150);
            // The game added since the last rating gets after minus before: 4150 - 4067 = 83.
            ok(d.Ratings["one"].Delta == 83, "win gain");
            d.Add(new MatchRecord { key = "two", placement = 8 });
            d.ApplyRating(4075);
            // 4075 - 4150 = -75 for game two, and the session total is 4075 - 4067 = 8.
            ok(d.Ratings["two"].Delta == -75 && d.CurrentRating - d.StartRating == 8, "loss and session total");
            d.ApplyRating(4078);
            // A second rating for the same game keeps the earlier before value: 4078 - 4150 = -72.
            ok(d.Ratings["two"].Delta == -72, "late final rating preserves before value");
            d.Add(new MatchRecord { key = "three" });
            d.Add(new MatchRecord { key = "four" });
            d.ApplyRating(4200);
            // With two games added and no rating between them, the new rating is not given to the
            // last game.
            ok(!d.Ratings.ContainsKey("four"), "missing multiple ratings not assigned to one game");
            var copy = Store.Json().Deserialize<SessionData>(Store.Json().Serialize(d));
            ok(copy.Ratings["one"].Delta == 83, "deltas persist");
            d.Reset();
            // Reset clears games and deltas but keeps the last rating, 4200, as the new baseline.
            ok(d.Ratings.Count == 0 && d.Games.Count == 0 && d.StartRating == 4200, "reset baseline");
            var m = new Main();
            try
            {
                var f = new Form { Bounds = new Rectangle(30, 30, 1100, 800) };
                try
                {
                    f.Show();
                    m.Settings.OverlayEnabled = true;
                    m.Overlay.Guide.Collapsed = false;
                    m.Overlay.Guide.SelectMode(1);
                    m.Overlay.Follow(f.Handle, true);
                    // Pumps pending window messages so the overlay can lay out its guide before
                    // the list is inspected.
                    Application.DoEvents();
                    var list = m.Overlay.Guide.Controls.OfType<RibbonList>().Single();
                    ok(list.Rows.First().Heading && list.Rows.First().Title == "S TIER", "S group first in build list");
                    // Choosing tier B should leave only captions that start with "Tier B".
                    m.Overlay.Guide.BuildTier.SelectedItem = "B";
                    ok(list.Rows.Where(r => r.Caption != null).All(r => r.Caption.StartsWith("Tier B")), "build tier filter");
                    m.Overlay.Follow(f.Handle, false);
                    f.Close();
                }
                finally { f.Dispose(); }
            }
            finally { m.Dispose(); }
            return n;
        }
    }
}
