/*
 * Shows, for the Duos team under the cursor, each teammate's last recorded enemy board, stacked in
 * the same top-to-bottom order as the team's two leaderboard portraits. Display finds the lobby
 * heroes at the hovered leaderboard place, sizes and places the window, then starts
 * ObservePortrait. ObservePortrait asks the client which leaderboard entity is hovered and
 * combines that with the cursor's portrait row to learn the pair's order. Orders are cached per
 * pair and dropped when the match key changes, and only a waiting message is drawn until a pair
 * has an order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens {
    // Floating overview of a Duos team's last revealed boards, in leaderboard portrait order.
    public class DuosHistoryPopup : Floating {
        private readonly Main main;
        private int place;
        /// <summary>
        /// The heroes to draw, top row first. This is empty while no order is cached for the
        /// hovered pair.
        /// </summary>
        private Entity[] displayHeroes = new Entity[0];
        /// <summary>
        /// Maps a PairKey to the pair's player IDs in portrait order, top first.
        /// </summary>
        private readonly Dictionary<string, int[]> portraitOrders = new Dictionary<string, int[]>();
        /// <summary>
        /// Pixel heights of the top and bottom rows, rewritten by each Display.
        /// </summary>
        private int[] rowHeights = { 64, 64 };
        /// <summary>
        /// When Display sees a different key, it empties portraitOrders.
        /// </summary>
        private string matchKey;
        /// <summary>
        /// Allows only one hovered-entity read in flight at a time.
        /// </summary>
        private bool readingPortrait;
        private DateTime nextPortraitRead;
        public DuosHistoryPopup(Main m) { main = m; PassThrough(true); }

        /// <summary>
        /// Returns the 1-based team under p, or -1. The board sits in a centred 4:3 area, and each
        /// team slot holds two portraits of height r plus a gap. For 1920x1080, r ≈ 80.39 and gap ≈
        /// 34.03, so slots start at y = 162 + t·194.81 and the hit zone spans x 232 to about 353.
        /// </summary>
        public static int TeamAt(Point p, Rectangle game) {
            double r = game.Height * 0.69 * 0.863 / 8, gap = game.Height * 0.69 * 0.137 / 3;
            double left = game.Left + (game.Width - game.Height * 4.0 / 3) / 2;
            for (int t = 0; t < 4; t++) {
                double top = game.Top + game.Height * 0.15 + t * (r * 2 + gap);
                if (p.Y >= top && p.Y < top + r * 2 && p.X >= left - 8 && p.X <= left + game.Height * 0.105) return t + 1;
            }
            return -1;
        }

        /// <summary>
        /// Places the hovered hero at the cursor's row: row 0 puts it first and row 1 puts it
        /// second. It returns empty unless there are exactly two heroes with distinct PLAYER_IDs
        /// and one of them is hovered.
        /// </summary>
        public static Entity[] OrderHeroes(Entity[] heroes, int hoveredPlayerId, int row) {
            if (heroes.Length != 2 || row < 0 || row > 1 ||
                heroes.Select(h => h.N("PLAYER_ID")).Distinct().Count() != 2) return new Entity[0];
            var hovered = heroes.FirstOrDefault(h => h.N("PLAYER_ID") == hoveredPlayerId);
            if (hovered == null) return new Entity[0];
            var other = heroes.First(h => h.N("PLAYER_ID") != hoveredPlayerId);
            return row == 0 ? new[] { hovered, other } : new[] { other, hovered };
        }

        /// <summary>
        /// The slot splits r pixels below its top: 0 is the upper portrait and 1 the lower.
        /// </summary>
        public static int PortraitRowAt(Point p, Rectangle game) {
            int team = TeamAt(p, game);
            if (team < 1) return -1;
            double r = game.Height * 0.69 * 0.863 / 8, gap = game.Height * 0.69 * 0.137 / 3;
            double top = game.Top + game.Height * 0.15 + (team - 1) * (r * 2 + gap);
            return p.Y >= top + r ? 1 : 0;
        }

        /// <summary>
        /// IDs are sorted numerically, so both orders of a pair share one key; for example, 8 and 3
        /// give "3/8".
        /// </summary>
        private string PairKey(Entity[] heroes) {
            return string.Join("/", heroes.Select(h => h.N("PLAYER_ID")).OrderBy(id => id));
        }

        /// <summary>
        /// Fire-and-forget read of the hovered leaderboard entity. It is throttled to one start per
        /// 120 ms and skipped in diagnostic mode.
        /// </summary>
        private async void ObservePortrait(Entity[] heroes, int team, Rectangle game) {
            if (Program.DiagnosticMode || readingPortrait || DateTime.UtcNow < nextPortraitRead ||
                heroes.Length != 2) return;
            int row = PortraitRowAt(Cursor.Position, game);
            if (row < 0 || TeamAt(Cursor.Position, game) != team) return;
            readingPortrait = true;
            nextPortraitRead = DateTime.UtcNow.AddMilliseconds(120);
            // The match key is captured before the await so that a match change during the read is
            // noticed.
            string key = main.State.Key, expected = PairKey(heroes);
            try {
                var hovered = await System.Threading.Tasks.Task.Run(() =>
                    HearthMirror.Reflection.Client.GetBattlegroundsLeaderboardHoveredEntityId());
                // The result is dropped if the popup closed, the match changed or ended, a scene
                // is loading, or the cursor left the team or row it was read for, because that row
                // decides the order.
                if (IsDisposed || !Visible || main.State.Key != key || main.State.Complete ||
                    main.Scenes.Loading || TeamAt(Cursor.Position, game) != team ||
                    PortraitRowAt(Cursor.Position, game) != row || hovered == null ||
                    !main.State.Entities.TryGetValue(hovered.Value, out var ent)) return;

                var ordered = OrderHeroes(heroes, ent.N("PLAYER_ID"), row);
                if (ordered.Length != 2) return;
                portraitOrders[expected] = ordered.Select(h => h.N("PLAYER_ID")).ToArray();
                // readingPortrait is still true here, so the ObservePortrait call inside Display
                // returns at once instead of starting another read.
                Display(team, game);
            } catch { } finally { readingPortrait = false; }
        }

        public void Display(int team, Rectangle game) {
            place = team;
            if (matchKey != main.State.Key) { matchKey = main.State.Key; portraitOrders.Clear(); }
            var candidates = main.State.Lobby.Where(h => h.N("PLAYER_LEADERBOARD_PLACE") == place).Take(2).ToArray();
            // Orders the candidates by the cached IDs; with no cached order, nothing is shown yet.
            displayHeroes = candidates.Length == 2 && portraitOrders.TryGetValue(PairKey(candidates), out var order)
                ? order.Select(id => candidates.First(h => h.N("PLAYER_ID") == id)).ToArray() : new Entity[0];
            int width = 300;
            // Each row is measured for its hero's last enemy board, with a missing snapshot
            // counted as zero cards; the width is at least 300 px.
            for (int r = 0; r < 2; r++) {
                FightSnapshot snap = null;
                if (r < displayHeroes.Length) main.State.LastFights.TryGetValue(displayHeroes[r].N("PLAYER_ID"), out snap);
                var size = HistoryLayout.Measure(snap == null ? 0 : snap.Enemy.Count, 270, game);
                width = Math.Max(width, size.Width);
                rowHeights[r] = size.Height;
            }
            int height = displayHeroes.Length == 2 ? rowHeights.Sum() : 64;
            Place(new Rectangle(game.X + (game.Width - width) / 2, game.Y + 16, width, height));
            Invalidate();
            // Candidates are passed rather than displayHeroes, so an uncached pair can still get
            // its order read.
            ObservePortrait(candidates, team, game);
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            var heroes = displayHeroes;
            if (heroes.Length != 2) {
                using (var f = Theme.Font(10)) TextRenderer.DrawText(e.Graphics, "Matching leaderboard portrait order…", f, new Point(12, 18), Theme.Muted);
                return;
            }
            int y = 0;
            for (int r = 0; r < 2; r++) {
                var hero = heroes[r];
                main.State.LastFights.TryGetValue(hero.N("PLAYER_ID"), out var snap);
                // The header shows the hero name and the turn of its recorded fight, gold for the
                // top row and green for the bottom.
                using (var f = Theme.Font(9.5f, true))
                    TextRenderer.DrawText(e.Graphics, main.Catalog.Name(hero.CardId) + (snap == null ? " · board not revealed" : " · Turn " + snap.Turn), f,
                        new Rectangle(12, y + 8, Width - 24, 26), r == 0 ? Theme.Gold : Theme.Green, TextFormatFlags.EndEllipsis);
                if (snap != null) {
                    // Cards share the width at up to 112 px each and are centred. Max(1, …) avoids
                    // dividing by zero on an empty board. With Width 300 and 7 cards, cardWidth = 40 and
                    // startX = 10.
                    int cardWidth = Math.Min(112, (Width - 20) / Math.Max(1, snap.Enemy.Count)), startX = (Width - cardWidth * snap.Enemy.Count) / 2;
                    for (int i = 0; i < snap.Enemy.Count; i++) {
                        var m = snap.Enemy[i];
                        var img = PortraitCache.Get(main.Catalog.BaseId(m.CardId), main.Catalog.Cards.build);
                        // Each box starts 40 px below the row top and leaves 4 px between cards
                        // and 8 px at the bottom.
                        var box = new Rectangle(startX + i * cardWidth, y + 40, cardWidth - 4, rowHeights[r] - 48);
                        if (img != null) RecordedCard.Draw(e.Graphics, img, box, m, RecordedCard.Golden(m, main.Catalog));
                        else using (var f = Theme.Font(8)) TextRenderer.DrawText(e.Graphics, main.Catalog.Name(m.CardId), f, box, Theme.Ink, TextFormatFlags.WordBreak);
                    }
                }
                y += rowHeights[r];
            }
        }
    }
}
