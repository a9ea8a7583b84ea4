using System.Drawing;
using System.Windows.Forms;

namespace TavernLens
{
    /// <summary>
    /// The gold the player has this turn, shown next to the game's own gold during Recruit.
    /// </summary>
    public class GoldCounter : Floating
    {
        readonly Main main;
        int gold;
        public GoldCounter(Main m) { main = m; Text = "Gold"; BackColor = Color.FromArgb(1, 2, 3); TransparencyKey = BackColor; PassThrough(true); }

        // RESOURCES − RESOURCES_USED + TEMP_RESOURCES, read from the local player entity or, when it
        // has no RESOURCES, its hero; null outside Recruit of a running Battlegrounds match.
        public static int? Amount(MatchState s)
        {
            if (!s.Battlegrounds || !s.Started || s.Complete || s.Phase != "Recruit") return null;
            var owner = s.Player != null && s.Player.Tags.ContainsKey("RESOURCES") ? s.Player : s.Hero;
            if (owner == null || !owner.Tags.ContainsKey("RESOURCES")) return null;
            return owner.N("RESOURCES") - owner.N("RESOURCES_USED") + owner.N("TEMP_RESOURCES");
        }

        public void Follow(Rectangle game)
        {
            var amount = Amount(main.State);
            if (amount == null || main.Scenes.InLobby || main.Scenes.Loading) { Hide(); return; }
            // Right of the hero portrait, level with the game's gold along the bottom edge.
            int h = game.Height * 46 / 1080, w = h * 3;
            Place(new Rectangle(game.X + (int)(game.Width * .62), game.Y + (int)(game.Height * .86), w, h));
            if (gold != amount.Value) { gold = amount.Value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var path = Design.Round(new Rectangle(0, 0, Width - 1, Height - 1), Height / 2))
            using (var fill = new SolidBrush(Color.FromArgb(38, 34, 35)))
            using (var pen = new Pen(Theme.Gold, 2)) { g.FillPath(fill, path); g.DrawPath(pen, path); }
            var coin = new Rectangle(4, 4, Height - 8, Height - 8);
            using (var brush = new SolidBrush(Theme.Gold)) g.FillEllipse(brush, coin);
            using (var font = Theme.Font(Height * .3f, true))
                TextRenderer.DrawText(g, gold.ToString(), font, new Rectangle(coin.Right, 0, Width - coin.Right - 4, Height), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
}
