/*
 * Runs built-in self-checks against live objects and returns how many expectations passed. The
 * first failing expectation throws an exception that carries its name, so a partial count is never
 * returned. The checks cover the overlay window styles, golden card pairing, finding a rating
 * among OCR blocks, pin and tribe watches in the main form, and a match state fed with log lines.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens
{
    public static class AutoTests
    {
        public static int Run()
        {
            int count = 0; Action<bool, string> expect = delegate(bool ok, string name)
            { if (!ok) throw new Exception("Auto overlay test: " + name); ++count; };
            using (Floating overlay = new Floating())
            {
                overlay.PassThrough(true); uint key, flags; byte alpha;
                expect(Native.GetLayeredWindowAttributes(overlay.Handle, out key, out alpha, out flags), "layered popup has compositor attributes");
                // Flag bit 2 is the Win32 LWA_ALPHA flag, so the window must report alpha opacity
                // at the full value 255.
                expect(alpha == 255 && (flags & 2) != 0, "full opacity initialized for popup");
                overlay.PassThrough(false);
                // Index -20 reads the extended window style, and bit 0x20 is WS_EX_TRANSPARENT,
                // which must be clear once pass-through is off.
                expect((Native.GetWindowLong(overlay.Handle, -20) & 0x20) == 0, "popup interaction toggle");
            }
            Catalog gold = new Catalog();
            // Each pool card with a premium id must map to a golden card whose ids point back to
            // it, and looking up the golden id again must return the same object.
            foreach (Card pool in gold.Cards.cards.Where(c => c.pool && c.premium > 0))
            {
                Card premium = gold.Golden(pool.id);
                expect(premium != null && premium.dbfId == pool.premium
                    && premium.normal == pool.dbfId, "explicit golden identity: " + pool.id);
                expect(ReferenceEquals(gold.Golden(premium.id), premium), "golden hover resolves same pair");
            }
            expect(gold.Golden("BG31_803").attack == 2
                && gold.Golden("BG31_803").health == 2, "golden base stats from data");
            OcrBlock[] blocks = new OcrBlock[] {
                new OcrBlock { text = "Ratine", x = 139, y = 76, w = 139, h = 35 },
                new OcrBlock { text = "4067", x = 154, y = 139, w = 118, h = 41 },
                new OcrBlock { text = "200", x = 800, y = 400, w = 80, h = 30 } };
            // Only the digits placed below the label block are taken, not the distant 200.
            // Dropping the label, or adding a second label with other digits, yields null.
            expect(RatingReader.Locate(blocks) == 4067, "rating found automatically near label");
            expect(RatingReader.Locate(blocks.Skip(1)) == null, "unanchored digits ignored");
            expect(RatingReader.Locate(blocks.Concat(new[] {
                new OcrBlock { text = "Rating", x = 600, y = 76, w = 139, h = 35 },
                new OcrBlock { text = "8000", x = 600, y = 139, w = 118, h = 41 } })) == null,
                "conflicting rating widgets rejected");
            using (Main main = new Main())
            {
                Card beast = main.Catalog.Cards.cards.First(c => c.pool && c.tribe.Contains("BEAST"));
                main.Settings.PinnedCards.Add(beast.id);
                expect(OverlayContext.Watched(main, beast.id), "individual card watch");
                expect(main.Overlay.HasPins, "individual pin reserves collapsed shelf");
                using (Bitmap shelf = new Bitmap(340, 150))
                {
                    var row = main.Overlay.Guide.Controls.OfType<PinnedShelf>().Single();
                    row.Size = shelf.Size;
                    row.DrawToBitmap(shelf, new Rectangle(Point.Empty, shelf.Size));
                }
                // Reaching this point only shows that drawing the shelf did not throw.
                expect(true, "individual pin renders without a build");
                main.Settings.PinnedCards.Clear();
                main.Settings.PinnedTribes.Add("BEAST");
                expect(OverlayContext.Watched(main, beast.id), "tribe watch");
                // With no match data, selecting mode 3 must leave the waiting row in the ribbon
                // list.
                main.Overlay.Guide.SelectMode(3);
                expect(main.Overlay.Guide.Controls.OfType<RibbonList>().Single().Rows
                    .Any(r => r.Title == "Waiting for your next match"), "context empty state");
            }
            MatchState live = new MatchState { Stream = @"C:\fixture\Power.log" };
            // Entity 20 is created as player 2's hero at tier 2 and raised to tier 3 after the
            // turn tag becomes 7, which gives that player two timeline entries.
            foreach (string line in new[] {
                "CREATE_GAME", "GameEntity EntityID=1", "tag=TURN value=3",
                "FULL_ENTITY - Creating ID=20 CardID=hero", "tag=CARDTYPE value=HERO",
                "tag=PLAYER_ID value=2", "tag=PLAYER_TECH_LEVEL value=2",
                "TAG_CHANGE Entity=1 tag=TURN value=7",
                "TAG_CHANGE Entity=20 tag=PLAYER_TECH_LEVEL value=3" })
                live.Feed("D 12:00:00 PowerTaskList.DebugPrintPower() - " + line);
            expect(live.TierHistory[2].Count == 2 && live.TierHistory[2][1].Turn == 4, "observed opponent tier timeline");
            // These lines make the local controller 1, so of the two offered heroes only the one
            // marked player=1 is kept.
            foreach (string line in new[] { "Player EntityID=2 PlayerID=1", "tag=CONTROLLER value=1" })
                live.Feed("D 12:00:00 PowerTaskList.DebugPrintPower() - " + line);
            live.Feed("GameState.DebugPrintEntityChoices() - ChoiceType=MULLIGAN");
            live.Feed("GameState.DebugPrintEntityChoices() - Entities[0]=[cardId=BG20_HERO_280 player=1]");
            live.Feed("GameState.DebugPrintEntityChoices() - Entities[1]=[cardId=other player=2]");
            expect(live.Choices.Count == 1 && live.Choices[0] == "BG20_HERO_280", "offered heroes limited to own controller");
            expect(HeroChoices.BaseHero("TB_BaconShop_HERO_70_SKIN_I") == "TB_BaconShop_HERO_70", "cosmetic hero resolves to stats identity");
            // A second CREATE_GAME line starts a new match and must empty the tier history.
            live.Feed("D 12:00:01 PowerTaskList.DebugPrintPower() - CREATE_GAME");
            expect(live.TierHistory.Count == 0, "timeline clears for new match");
            return count;
        }
    }
}
