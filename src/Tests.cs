/*
 * Runs the full self-test suite and writes a JSON summary of it. Run adds up the counts returned
 * by the other test classes and the shared static counter filled by Check. Its own checks cover
 * log parsing in MatchState on synthetic lines, partial-line and truncation handling in Tail, and
 * freshness flags in Catalog. It also covers overlay attachment and card filtering on a real form,
 * and, when a second argument names a log file, a replay of a real match. The output path from the
 * first argument is also the base name for the temporary tail file and the extra debug dumps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TavernLens {
    public static class Tests {
        /// <summary>
        /// Shared by Check and the sub-suite totals, and never reset, so calling Run twice in one
        /// process adds to the earlier total.
        /// </summary>
        static int count;
        static void Check(bool ok, string name) { if (!ok) throw new Exception("TEST FAILED: " + name); count++; }
        /// <summary>
        /// Wraps a raw entry in the PowerTaskList prefix; entries sent with the GameState prefix
        /// are checked separately, because ATK sent that way is not applied.
        /// </summary>
        static string PowerLine(string s) { return "D 12:00:00.0000000 PowerTaskList.DebugPrintPower() - " + s; }

        public static void Run(string[] args) {
            count += HudTests.Run();
            count += CreditTests.Run();
            count += UpdaterTests.Run();
            count += HeroOrderTests.Run();
            count += GoldTests.Run();
            count += BuffTests.Run();
            count += DuosTests.Run();
            count += BoardTests.Run();
            // Without arguments the summary goes to test-results.json under Store.Root.
            string output = args.Length > 0 ? args[0] : Path.Combine(Store.Root, "test-results.json");
            // The timestamp in this folder name is what the completed record's endedAt is checked
            // against after the game ends.
            var s = new MatchState { Stream = @"C:\Logs\Hearthstone_2026_09_11_12_00_00\Power.log" };
            var records = new List<MatchRecord>();
            s.OnComplete = records.Add;
            s.Feed("D 12:00:00 GameState.DebugPrintGame() - GameType=GT_BATTLEGROUNDS");
            // The player name set here lets the later TAG_CHANGE address the player as "Local
            // Test" rather than by id.
            s.Feed("D 12:00:00 GameState.DebugPrintGame() - PlayerID=1, PlayerName=Local Test");
            // The fixture gives player 1 hero 20 and a minion 50 in play at position 1, and marks
            // entity 3 as a dummy player. The raw TURN tag is 3 while the check expects Turn to be
            // 2, so Turn is derived from the tag rather than copied from it.
            foreach (var line in new[] {
                "CREATE_GAME","GameEntity EntityID=1","tag=TURN value=3","Player EntityID=2 PlayerID=1","tag=CONTROLLER value=1","tag=HERO_ENTITY value=20",
                "Player EntityID=3 PlayerID=9","tag=BACON_DUMMY_PLAYER value=1","FULL_ENTITY - Creating ID=20 CardID=BG20_HERO_202","tag=CARDTYPE value=HERO",
                "tag=PLAYER_ID value=1","tag=HEALTH value=30","tag=CONTROLLER value=1","FULL_ENTITY - Creating ID=50 CardID=BG20_100","tag=CARDTYPE value=MINION",
                "tag=CONTROLLER value=1","tag=ZONE value=PLAY","tag=ATK value=12","tag=HEALTH value=14","tag=ZONE_POSITION value=1"}) s.Feed(PowerLine(line));
            Check(s.Solo && s.Controller == 1 && s.Turn == 2, "Solo / player / turn");
            Check(s.Board(1).Count == 1 && s.Board(1)[0].N("ATK") == 12, "Visible board");
            s.Feed("D 12:00:00 GameState.DebugPrintPower() - TAG_CHANGE Entity=50 tag=ATK value=999");
            // The ATK of 999 arrived through a GameState line, so the entity keeps the 12 set
            // through PowerTaskList.
            Check(s.E(50).N("ATK") == 12, "Ignore ahead-of-animation GameState");
            s.Feed(PowerLine("TAG_CHANGE Entity=[entityName=Test id=50 zone=PLAY zonePos=1 cardId=BG20_100 player=1] tag=DAMAGE value=3"));
            Check(s.E(50).N("DAMAGE") == 3, "Bracket entity reference");
            s.Feed(PowerLine("TAG_CHANGE Entity=Local Test tag=PLAYER_TECH_LEVEL value=4"));
            Check(s.Player.N("PLAYER_TECH_LEVEL") == 4, "Named player reference");
            // The tag line that follows SHOW_ENTITY applies to the revealed entity, giving entity
            // 50 both the new card id and ATK 15.
            s.Feed(PowerLine("SHOW_ENTITY - Updating Entity=[entityName=Test id=50] CardID=BG36_622"));
            s.Feed(PowerLine("tag=ATK value=15"));
            Check(s.E(50).CardId == "BG36_622" && s.E(50).N("ATK") == 15, "Entity reveal");
            // The bracketed Updating form adds entity 51, and the tags that follow place it in
            // play for controller 1, so the board grows to two.
            s.Feed(PowerLine("FULL_ENTITY - Updating [entityName=Other id=51 zone=PLAY zonePos=2 cardId=BG20_100 player=1] CardID=BG20_100"));
            foreach (var line in new[] { "tag=CARDTYPE value=MINION", "tag=CONTROLLER value=1", "tag=ZONE value=PLAY" }) s.Feed(PowerLine(line));
            Check(s.Board(1).Count == 2, "PowerTaskList full entity format");
            s.Feed(PowerLine("TAG_CHANGE Entity=20 tag=PLAYER_LEADERBOARD_PLACE value=2"));
            // STATE COMPLETE arrives twice, once through GameEntity and once through id 1, yet the
            // check expects a single record with placement 2.
            s.Feed(PowerLine("TAG_CHANGE Entity=GameEntity tag=STATE value=COMPLETE"));
            s.Feed(PowerLine("TAG_CHANGE Entity=1 tag=STATE value=COMPLETE"));
            Check(records.Count == 1 && records[0].placement == 2 && records[0].endedAt.StartsWith("2026-09-11"), "One result with log date");
            s.Feed(PowerLine("CREATE_GAME"));
            // CREATE_GAME clears the entities and the Complete flag, ready for the next game.
            Check(s.Entities.Count == 0 && !s.Complete, "New game reset");

            string tailPath = output + ".tail";
            var tailLines = new List<string>();
            // The file ends in "part" with no newline, so that fragment must be held back until
            // its line is finished.
            File.WriteAllText(tailPath, "first\npart", new UTF8Encoding(false));
            using (var tail = new Tail()) {
                tail.Open(tailPath, false, 0L);
                // The first poll is capped at 7 bytes and the second reads the rest; only "first"
                // is complete, so "part" stays buffered.
                tail.Poll(tailLines.Add, 7);
                tail.Poll(tailLines.Add, 1048576);
                Check(tailLines.SequenceEqual(new[] { "first" }), "Partial line retained");
                File.AppendAllText(tailPath, "ial\n", new UTF8Encoding(false));
                tail.Poll(tailLines.Add, 1048576);
                Check(tailLines.SequenceEqual(new[] { "first", "partial" }), "Append resumes");
                // Rewriting the file to fewer bytes than have already been read must make Tail
                // restart from the beginning, and the check expects "x".
                File.WriteAllText(tailPath, "x\n", new UTF8Encoding(false));
                tail.Poll(tailLines.Add, 1048576);
                Check(tailLines.Last() == "x", "Truncation reset");
            }
            File.Delete(tailPath);

            var catalog = new Catalog();
            // The thresholds only prove that the cached card and meta data loaded with real
            // content.
            Check(catalog.Cards.cards.Count > 40 && catalog.Meta.heroes.Count > 12 && catalog.Meta.comps.Count > 5, "Cached feeds loaded");
            Check(catalog.Meta.comps.All(c => c.core.Count > 0), "Composition core cards loaded");
            string oldBuild = catalog.Meta.build;
            // Each Meta field changed here is restored afterwards, so later checks and the overlay
            // see the original cache.
            catalog.Meta.build = "0";
            Check(!catalog.MetaFresh, "Mismatched builds flagged");
            string oldUpdated = catalog.Meta.updatedAt;
            string oldAge = catalog.Meta.sourceAge;
            catalog.Meta.updatedAt = DateTime.UtcNow.ToString("o");
            catalog.Meta.sourceAge = "Updated about 3 hours ago";
            // A mismatched build with a current updatedAt is still recent, though not fresh.
            Check(catalog.MetaRecent && !catalog.MetaFresh, "Recent previous-patch rankings usable with a previous-patch label");
            catalog.Meta.updatedAt = DateTime.UtcNow.AddDays(-2).ToString("o");
            Check(!catalog.MetaRecent, "Old rankings not used for hero badges");
            catalog.Meta.updatedAt = oldUpdated;
            catalog.Meta.sourceAge = oldAge;
            catalog.Meta.build = oldBuild;
            string oldMetaTime = catalog.Meta.updatedAt;
            // With the original build restored, an updatedAt three days old is enough to make the
            // data not fresh.
            catalog.Meta.updatedAt = DateTime.UtcNow.AddDays(-3).ToString("o");
            Check(!catalog.MetaFresh, "Stale cache flagged");
            catalog.Meta.updatedAt = oldMetaTime;

            using (var main = new Main()) {
                var form = new Form { Text = "TavernLens test fixture", Bounds = new Rectangle(80, 80, 960, 680) };
                try {
                    form.Show();
                    Application.DoEvents();
                    main.Settings.OverlayEnabled = true;
                    // Follow returns whether it attached to the given window.
                    Check(main.Overlay.Follow(form.Handle, true), "Attach overlay");
                    var bounds = Native.ClientBounds(form.Handle);
                    // The overlay sits 12 pixels in from the right of the client area and 20
                    // pixels down from its top.
                    Check(main.Overlay.Right == bounds.Right - 12 && main.Overlay.Top == bounds.Top + 20, "Client-area attachment geometry");
                    main.Overlay.SetInteractive(false);
                    Check((Native.GetWindowLong(main.Overlay.Handle, -20) & 0x20) != 0, "Click-through style");
                    main.Overlay.SetInteractive(true);
                    Check((Native.GetWindowLong(main.Overlay.Handle, -20) & 0x20) == 0, "Interactive style");
                    form.Location = new Point(140, 110);
                    main.Overlay.Follow(form.Handle, true);
                    Check(main.Overlay.Right == Native.ClientBounds(form.Handle).Right - 12, "Follow moved window");
                    main.Overlay.Tools.Tribe.SelectedItem = "BEAST";
                    main.Overlay.Tools.Tier.SelectedIndex = 3;
                    // The expected count is computed straight from the catalog: available, in the
                    // pool, tier 3, and tribe containing BEAST or equal to "ALL".
                    int beastT3 = main.Catalog.Cards.cards.Count(c => main.Catalog.Available(c) && c.pool && c.tier == 3 &&
                        (c.tribe.Contains("BEAST") || c.tribe == "ALL"));
                    Check(main.Overlay.Tools.Browser.CardCount == beastT3 && beastT3 > 0, "Beast tier 3 gallery filter");
                    main.Overlay.Tools.Tier.SelectedIndex = 1;
                    Check(main.Overlay.Tools.Browser.Controls.OfType<CardTile>().All(c => c.Card.tier == 1), "Tier filter changes shown cards");
                    Check(main.Overlay.Tools.Guide.CardCount > 0, "Illustrated build pieces");
                    // A search with no matches leaves the browser empty rather than falling back
                    // to unfiltered results.
                    main.Overlay.Tools.Search.Text = "__no_matching_card__";
                    Check(main.Overlay.Tools.Browser.CardCount == 0, "Empty search is explicit");
                    main.Overlay.Tools.Search.Clear();
                    Check(main.Overlay.Tools.Browser.CardCount > 0, "Clearing search restores tier results");
                    string sample = main.Overlay.Tools.Browser.Controls.OfType<CardTile>().First().Card.name;
                    main.Overlay.Tools.Search.Text = sample;
                    // Every tile must still contain the sample in its name or text while the tier
                    // and tribe filters stay applied.
                    Check(main.Overlay.Tools.Browser.Controls.OfType<CardTile>().All(c =>
                        (c.Card.name + " " + c.Card.text).IndexOf(sample, StringComparison.OrdinalIgnoreCase) >= 0), "Search combines with tier and tribe");
                    main.Overlay.Tools.Search.Clear();
                    main.Overlay.Tools.Tabs.SelectedIndex = 2;
                    Check(main.Overlay.Tools.Tabs.SelectedIndex == 2, "Field guide page navigation");
                    main.Settings.OverlayWidth = 300;
                    main.Overlay.Follow(form.Handle, true);
                    Check(main.Overlay.Width == 300, "Overlay width setting applied");
                    var fixture = new Rectangle(0, 0, 1920, 1080);
                    // On a 1920x1080 rectangle the points sit at x 260 and y = 162 + (slot + 0.5)
                    // × 93.15; for example slot 0 gives 208.575, read as 208, and slot 7 gives
                    // 860.625, read as 860.
                    for (int slot = 0; slot < 8; slot++)
                        Check(Overlay.HoverSlot(new Point(260, (int)(162 + (slot + 0.5) * 1080 * 0.69 / 8)), fixture) == slot, "Portrait hover geometry " + slot);
                    // A point near the centre of the screen is outside the portrait column, so
                    // HoverSlot returns -1.
                    Check(Overlay.HoverSlot(new Point(960, 500), fixture) == -1, "Board is outside portrait hover targets");

                    main.Overlay.Follow(form.Handle, false);
                    Check(!main.Overlay.Visible && !main.Overlay.Tools.Visible && !main.Overlay.History.Visible && !main.Overlay.Odds.Visible,
                        "Hide every panel on background");
                    form.Close();
                    // The overlay is disposed here before the form and the Main instance are
                    // disposed.
                    main.Overlay.Dispose();
                } finally { form.Dispose(); }
            }
            count += SidebarTests.Run();
            count += FixTests.Run();
            count += RatingTests.Run();
            count += AutoTests.Run();
            object matchResult = null;
            if (args.Length > 1) {
                // The second argument is a real log path, used first by MidgameTests and then
                // replayed below.
                count += MidgameTests.Run(args[1]);
                string log = args[1];
                var match = new MatchState { Stream = log };
                FightSnapshot firstSimulation = null;
                // Only the first combat snapshot is kept; if none arrives, the first entry in
                // Fights is written instead.
                match.OnCombat = c => { if (firstSimulation == null) firstSimulation = c; };
                int lines = 0, results = 0, peakBoard = 0, peakTurn = 0;
                match.OnComplete = r => { results++; Check(r.placement >= 1 && r.placement <= 8, "Real result placement"); };
                foreach (string line in File.ReadLines(log)) {
                    match.Feed(line);
                    // Board size and turn are sampled only every 2000 lines, so a peak between
                    // samples is missed and peakBoard can read low.
                    if (++lines % 2000 == 0) {
                        peakBoard = Math.Max(peakBoard, match.Board(match.Controller).Count);
                        peakTurn = Math.Max(peakTurn, match.Turn);
                    }
                }
                Check(results > 0 && peakBoard >= 7, "Real match log integration");
                // The debug dump records the parser's notes, the final mode and each PLAYER
                // entity's controller, player id, dummy flag and hero.
                File.WriteAllText(output + ".debug.json", Store.Json().Serialize(new {
                    combat = match.SnapshotNotes, captured = match.Fights.Count, finalTurn = match.Turn, finalMode = match.Mode,
                    controller = match.Controller,
                    players = match.Entities.Values.Where(e => e.S("CARDTYPE") == "PLAYER").Select(e => new {
                        e.Id, controller = e.N("CONTROLLER"), playerId = e.N("PLAYER_ID"),
                        dummy = e.N("BACON_DUMMY_PLAYER"), hero = e.N("HERO_ENTITY")
                    })
                }));
                Check(match.Fights.Count >= 10, "Combat snapshots captured");
                // Every snapshot must hold at most seven minions on each side.
                Check(match.Fights.All(f => f.Enemy.Count <= 7 && f.Friendly.Count <= 7), "Snapshot board limits");
                File.WriteAllText(output + ".fight.json", Store.Json().Serialize(firstSimulation ?? match.Fights.First()));
                File.WriteAllText(output + ".late-fight.json", Store.Json().Serialize(match.Fights.Last()));
                matchResult = new { lines, results, peakBoard, peakTurn, completed = match.CompletedCount, fights = match.Fights.Count, opponents = match.LastFights.Count };
            }
            // The summary always records the test count, with match set to null when no log was
            // replayed.
            File.WriteAllText(output, Store.Json().Serialize(new { tests = count, match = matchResult, at = DateTime.UtcNow.ToString("o") }));
        }
    }
}
