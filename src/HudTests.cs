/*
 * Runs a set of self-checks for the HUD rules and the lobby tribe roster, and renders sample HUD
 * images from a fixed fixture. Run builds one match state and one odds object, then changes one
 * condition at a time and asserts the outcome of MatchHud.Valid. It then checks placement labels,
 * the LobbyTribes reset and roster, and Catalog filtering. Screenshots fills the Main session with
 * eight made-up games and draws the session and combat panels to PNG files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using HearthMirror.Objects;

namespace TavernLens
{
    public static class HudTests
    {
        public static int Run()
        {
            int count = 0;
            // A failing check throws with a "HUD: " prefix, which stops the run at the first
            // failure; each passing check increments count, and that count is what Run returns.
            Action<bool, string> ok = (pass, why) => { if (!pass) throw new Exception("HUD: " + why); count++; };
            // The state's match key "game" matches the fight's MatchKey, and the odds are keyed to
            // the fight's key "fight", so the only thing left to vary is the turn tag on the game
            // entity.
            var state = new MatchState { Key = "game", Started = true, CurrentFight = new FightSnapshot { MatchKey = "game", Key = "fight", Turn = 1 } };
            state.E(state.GameId).Tags["TURN"] = "3";
            var odds = new Odds { key = "fight", status = "estimate" };
            ok(MatchHud.Valid(state, odds), "previous combat remains available during recruit");
            state.E(state.GameId).Tags["TURN"] = "4";
            // Only the TURN tag differs from the previous check: it is 3 there and 4 here.
            ok(!MatchHud.Valid(state, odds), "next combat never reuses previous combat odds");
            // This puts the turn back to 3 before changing the match key, so the key is the only
            // difference from the passing case.
            state.E(state.GameId).Tags["TURN"] = "3"; state.Key = "next-game"; ok(!MatchHud.Valid(state, odds), "previous game's odds never leak");
            // Each later step undoes the previous change first, so every assertion tests exactly
            // one failing condition.
            state.Key = "game"; state.LogTruncated = true; ok(!MatchHud.Valid(state, odds), "truncated log hides percentages");
            state.LogTruncated = false; odds.status = "running"; ok(!MatchHud.Valid(state, odds), "running simulation has no percentages");
            ok(MatchHud.Ordinal(1) == "1st" && MatchHud.Ordinal(2) == "2nd" && MatchHud.Ordinal(8) == "8th" && MatchHud.Ordinal(0) == "—", "placement labels");
            var tribes = new LobbyTribes { Available = new System.Collections.Generic.HashSet<int> { 20 } };
            // Tick only clears Available when it sees a new key, so this check relies on the state
            // counting as a started Battlegrounds match.
            tribes.Tick(new MatchState { Key = "new", Started = true, Mode = "GT_BATTLEGROUNDS" });
            ok(tribes.Available == null, "new game clears previous lobby's tribes");
            ok(LobbyTribes.Races.Distinct().Count() == 10 && !LobbyTribes.Races.Contains(92) && !LobbyTribes.Names.Contains("Naga"), "current ten-type roster excludes rotated Naga");
            var solo = new Catalog();
            // Takes the first pooled card whose slash-separated tribe list includes NAGA; First
            // throws if the catalog has no such card.
            var retiredNaga = solo.Cards.cards.First(c => c.pool && c.tribe.Split('/').Any(t => t.Trim() == "NAGA"));
            ok(!solo.Available(retiredNaga), "retired Naga excluded from Solo browser");
            solo.Duos = true;
            ok(!solo.Available(retiredNaga), "retired Naga excluded from Duos browser");
            // The card is still found by id even though both browser modes exclude it.
            ok(solo.Get(retiredNaga.id) != null, "historical Naga details retained for fight history");
            return count;
        }

        // Renders the application's own controls from a local fixture. No Hearthstone process,
        // no match, no previous game, and no real match history.
        public static void Screenshots(string directory)
        {
            Directory.CreateDirectory(directory);
            using (var application = new Main())
            {
                // The start and current ratings are set directly and are separate from the
                // per-game deltas below.
                application.Session.StartRating = 20027;
                application.Session.CurrentRating = 19887;
                application.Session.Games.Clear();
                application.Session.Ratings.Clear();
                var names = new[] { "Nguyen", "Denathrius", "Genn", "Zerek", "Gallywix", "Kragg", "Clocksworth", "Maiev" };
                var placements = new[] { 8, 1, 1, 1, 1, 4, 2, 5 };
                var deltas = new[] { -159, 30, 32, 32, 38, -41, 7, -80 };
                // The loop counts down from 7, so the games are added to the list in reverse order
                // of the arrays.
                for (int i = 7; i >= 0; i--)
                {
                    // Heroes are matched by a case-insensitive substring of the card name; if
                    // nothing matches, the raw name is stored as the hero id.
                    var hero = application.Catalog.Cards.cards.FirstOrDefault(c => c.hero && c.name.IndexOf(names[i], StringComparison.OrdinalIgnoreCase) >= 0);
                    application.Session.Games.Add(new MatchRecord { key = "example-" + i, hero = hero == null ? names[i] : hero.id, placement = placements[i], mode = "Solo" });
                    // Each game's rating goes from 20000 to 20000 plus its delta; for example,
                    // index 0 gives 20000 − 159 = 19841.
                    application.Session.Ratings["example-" + i] = new RatingChange { Before = 20000, After = 20000 + deltas[i] };
                }
                using (var session = new System.Drawing.Bitmap(260, 588)) using (var graphics = System.Drawing.Graphics.FromImage(session))
                {
                    // The width and height passed here match the bitmap size, and the set holds
                    // the first five ids of LobbyTribes.Races.
                    MatchHud.Session(graphics, 260, 588, application, new HashSet<int> { 126, 20, 17, 14, 43 }, false);
                    session.Save(Path.Combine(directory, "TavernLens-left-menu.png"));
                }
                using (var combat = new System.Drawing.Bitmap(500, 90)) using (var graphics = System.Drawing.Graphics.FromImage(combat))
                {
                    // The odds show a certain loss with no lethal chance.
                    MatchHud.Combat(graphics, 500, 90, new Odds { win = 0, draw = 0, loss = 100, winLethal = 0, lossLethal = 0 }, true, "Previous Combat");
                    combat.Save(Path.Combine(directory, "TavernLens-combat-menu.png"));
                }
            }
        }
    }
}
