/*
 * Shows the active buff counters of a Battlegrounds match as a strip of pill-shaped chips over the
 * game window, wrapping to a new row after every four chips. Follow takes the game's screen
 * rectangle and reads BuffValues from the match state. It hides the window when there is nothing
 * to show, otherwise sizes and places it, and calls Invalidate only when the chip list or game key
 * changes. OnPaint renders every chip into a larger off-screen bitmap and scales that into the
 * window. Each chip's icon comes from a cached local image, then a card portrait, then a drawn
 * initial or vector glyph.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens {
    public class BuffCounters : Floating {
        private readonly Main main;
        private BuffValues values = new BuffValues();
        private List<KeyValuePair<ChipKind, string>> chips = new List<KeyValuePair<ChipKind, string>>();
        /// <summary>
        /// Game key plus every chip's kind and value as last painted; it starts empty, so the first
        /// non-empty chip list always invalidates.
        /// </summary>
        private string signature = "";
        /// <summary>
        /// The background color doubles as the transparency key, so every pixel cleared to it in
        /// OnPaint lets the game show through.
        /// </summary>
        public BuffCounters(Main m) { main = m; Text = "Buff counters"; Size = new Size(288, 50); BackColor = Color.FromArgb(1, 2, 3); TransparencyKey = BackColor; PassThrough(true); }

        public void Follow(Rectangle game) {
            var s = main.State;
            // Returning here skips reading values, so chips and signature keep their last contents
            // while hidden; a later call with the same chips places the window without calling
            // Invalidate.
            if (!s.Battlegrounds || !s.Started || s.Complete || s.Phase == "Hero selection" || main.Scenes.InLobby || main.Scenes.Loading) { Hide(); return; }
            values = BuffValues.Read(s);
            chips = values.ActiveChips();
            if (chips.Count == 0) { Hide(); return; }
            // For game key K and a single Spell chip with value V this gives "K|Spell=V".
            var sig = s.Key + "|" + string.Join(";", chips.Select(c => c.Key + "=" + c.Value));
            // Up to four chips per row at 144×50 each: 5 chips give 4 columns and 2 rows, 576×100,
            // unless half the game width is smaller and caps the width.
            var columns = Math.Min(4, chips.Count);
            var rows = (chips.Count + 3) / 4;
            var width = Math.Min(144 * columns, game.Width / 2);
            var height = 50 * rows;
            // The left edge sits at 16% of the game width and the bottom stays at 79% of the game
            // height plus 50, so extra rows grow upward: one row puts the top at 79%, two rows 50
            // pixels higher.
            Place(new Rectangle(
                game.Left + (int)(game.Width * 0.16),
                game.Top + (int)(game.Height * 0.79) + 50 - height,
                width,
                height));
            // Moving or resizing alone does not call Invalidate; only a changed signature does.
            if (sig != signature) { signature = sig; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e) {
            e.Graphics.Clear(BackColor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // With no chips, the cleared key color leaves the whole window transparent.
            if (chips.Count == 0) return;
            // Chips are laid out on a 205×70 cell grid in the bitmap, then scaled to the 144×50
            // cells Follow sized the window for, about 0.70 horizontally and 0.71 vertically; a
            // capped window width squeezes only the horizontal scale.
            const int ChipSpacing = 205;
            const int RowSpacing = 70;
            const int PerRow = 4;
            int columns = Math.Min(PerRow, chips.Count), rows = (chips.Count + PerRow - 1) / PerRow;
            using (var source = new Bitmap(ChipSpacing * columns, RowSpacing * rows)) {
                using (var graphics = Graphics.FromImage(source)) {
                    graphics.Clear(BackColor);
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    // Each chip rect is 197×64 at a 2-pixel margin inside its cell; index 4 starts
                    // the second row at (2, 72).
                    for (int i = 0; i < chips.Count; i++)
                        DrawChip(graphics, new Rectangle(2 + (i % PerRow) * ChipSpacing, 2 + (i / PerRow) * RowSpacing, ChipSpacing - 8, 64), chips[i].Key, chips[i].Value, CounterIcon(chips[i].Key));
                }
                e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                e.Graphics.DrawImage(source, ClientRectangle);
            }
        }

        /// <summary>
        /// Kinds listed here get a portrait or an initial letter instead of a built-in vector
        /// glyph, and all of them fall to the default orange accent.
        /// </summary>
        private static readonly Dictionary<ChipKind, string> ExtraLabels = new Dictionary<ChipKind, string> {
            {ChipKind.TavernBeast,"TAVERN BEASTS"},{ChipKind.TavernDemon,"TAVERN DEMONS"},{ChipKind.TavernDragon,"TAVERN DRAGONS"},{ChipKind.TavernMech,"TAVERN MECHS"},{ChipKind.TavernMurloc,"TAVERN MURLOCS"},
            {ChipKind.TavernNaga,"TAVERN NAGA"},{ChipKind.TavernPirate,"TAVERN PIRATES"},{ChipKind.TavernQuilboar,"TAVERN QUILBOAR"},{ChipKind.TavernUndead,"TAVERN UNDEAD"},{ChipKind.TavernMultiRace,"TAVERN ALL TYPES"},
            {ChipKind.TavernLowTier,"TAVERN TIERS 1–3"},{ChipKind.Whelp,"WHELPS"},{ChipKind.Volumizer,"VOLUMIZER"},{ChipKind.Haunted,"HAUNTED CARAPACE"},
            {ChipKind.DeepBlue,"DEEP BLUES"},{ChipKind.Beast,"BEASTS"},{ChipKind.ElementalBonus,"ELEMENTAL BONUS"}
        };
        /// <summary>
        /// Holds one entry per kind, including null for a missing or unreadable file, so each
        /// kind's file is looked up once per process.
        /// </summary>
        private static readonly Dictionary<ChipKind, Image> localIcons = new Dictionary<ChipKind, Image>();

        private static Color Accent(ChipKind kind) { switch (kind) { case ChipKind.Spell: return Color.FromArgb(198, 112, 247); case ChipKind.Deity: return Color.FromArgb(118, 214, 140); case ChipKind.Beetle: return Color.FromArgb(92, 196, 214); case ChipKind.Tavern: return Color.FromArgb(240, 212, 112); case ChipKind.Elemental: return Color.FromArgb(255, 122, 72); case ChipKind.Undead: return Color.FromArgb(176, 186, 206); default: return Color.FromArgb(245, 174, 85); } }
        /// <summary>
        /// Any kind not in ExtraLabels and not one of the six named here is labeled "BLOOD GEM".
        /// </summary>
        private static string Label(ChipKind kind) { string text; return ExtraLabels.TryGetValue(kind, out text) ? text : kind == ChipKind.Spell ? "TAVERN SPELL +" : kind == ChipKind.Deity ? "DEITY · ABERRATIONS" : kind == ChipKind.Beetle ? "BEETLES" : kind == ChipKind.Tavern ? "TAVERN MINIONS" : kind == ChipKind.Elemental ? "TAVERN ELEMENTALS" : kind == ChipKind.Undead ? "UNDEAD ATTACK" : "BLOOD GEM"; }
        /// <summary>
        /// A local file wins; otherwise only ExtraLabels kinds can get a card portrait, and other
        /// kinds return null so DrawChip draws their vector glyph.
        /// </summary>
        private Image CounterIcon(ChipKind kind) {
            var local = LocalIcon(kind);
            if (local != null) return local;
            if (!ExtraLabels.ContainsKey(kind)) return null;
            // Strips the six-letter "Tavern" prefix and uppercases the rest, so TavernBeast gives
            // "BEAST" and TavernMultiRace "MULTIRACE"; any other kind gives an empty tribe, which
            // the Length check below turns into no match.
            var tribe = kind.ToString().StartsWith("Tavern") ? kind.ToString().Substring(6).ToUpperInvariant() : "";
            // The first pooled minion whose uppercased tribe contains that text supplies the
            // portrait, so which card is used follows catalog order.
            var card = main.Catalog.Cards.cards.FirstOrDefault(c => c.pool && c.type == "MINION" && c.tribe.ToUpperInvariant().Contains(tribe) && tribe.Length > 0);
            string id = card == null ? null : card.id;
            // These six kinds ignore the tribe search and always use a fixed card id.
            switch (kind) {
                case ChipKind.Whelp: id = "BG34_402"; break; case ChipKind.Volumizer: id = "BG34_170"; break;
                case ChipKind.Haunted: id = "BG33_112"; break; case ChipKind.DeepBlue: id = "BG26_502"; break;
                case ChipKind.Beast: id = "BG34_Giant_362"; break; case ChipKind.ElementalBonus: id = "BG34_855"; break;
            }
            // A null id means no icon, which leaves DrawChip to draw the label's initial.
            return id == null ? null : PortraitCache.Get(id, main.Catalog.Cards.build);
        }

        private static Image LocalIcon(ChipKind kind) {
            Image image;
            if (localIcons.TryGetValue(kind, out image)) return image;
            var path = Path.Combine(Store.Root, "assets", "buffs", kind + ".jpg");
            // The loaded image is copied into a new Bitmap and disposed, because an Image from
            // FromFile keeps its file locked; bad or unreadable files are cached as null instead
            // of throwing.
            try { if (File.Exists(path)) using (var source = Image.FromFile(path)) image = new Bitmap(source); } catch (ArgumentException) { image = null; } catch (IOException) { image = null; } catch (OutOfMemoryException) { image = null; }
            localIcons[kind] = image;
            return image;
        }

        /// <summary>
        /// Expects r to be about 64 pixels tall: a 52-pixel pill on top and a 13-pixel label band
        /// starting at r.Y+51.
        /// </summary>
        public static void DrawChip(Graphics g, Rectangle r, ChipKind kind, string value, Image icon = null) {
            icon = icon ?? LocalIcon(kind);
            using (var chip = new GraphicsPath()) {
                int radius = 52;
                // Two half-circle arcs of diameter 52, the left one sweeping from 90° to 270° and
                // the right one from 270° round to 90°; the path joins them along the top, and
                // CloseFigure adds the bottom edge.
                chip.AddArc(r.X, r.Y, radius, radius, 90, 180);
                chip.AddArc(r.Right - radius, r.Y, radius, radius, 270, 180);
                chip.CloseFigure();
                using (var fill = new SolidBrush(Color.FromArgb(38, 34, 35))) g.FillPath(fill, chip);
                using (var border = new Pen(Color.FromArgb(14, 12, 13), 2)) g.DrawPath(border, chip);
            }
            // The 46-pixel circle inset by 3 shares its center (26, 26) with the left arc, so it
            // sits inside the pill's rounded end.
            var circle = new Rectangle(r.X + 3, r.Y + 3, 46, 46);
            var accent = Accent(kind);
            using (var back = new LinearGradientBrush(circle, accent, Color.FromArgb(55, 20, 43), 60)) g.FillEllipse(back, circle);
            using (var ring = new Pen(accent, 2)) g.DrawEllipse(ring, circle);
            if (icon != null) {
                // The graphics state is saved and restored so the ellipse clip covers only the
                // icon and not the value and label text drawn afterwards.
                var clip = g.Save();
                using (var path = new GraphicsPath()) { path.AddEllipse(circle); g.SetClip(path); g.DrawImage(icon, circle); }
                g.Restore(clip);
            } else if (ExtraLabels.ContainsKey(kind)) {
                // Initial of the label after removing "TAVERN ": "TAVERN BEASTS" gives "B" and
                // "WHELPS" gives "W".
                using (var font = Theme.Font(17, true)) TextRenderer.DrawText(g, Label(kind).Replace("TAVERN ", "").Substring(0, 1), font, circle, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            } else {
                DrawIcon(g, r, kind);
            }
            // The value is centered in the space right of the circle, from x+54 to 3 pixels short
            // of the right edge.
            using (var valueFont = Theme.Font(13, true))
            TextRenderer.DrawText(g, value, valueFont, new Rectangle(r.X + 54, r.Y + 16, r.Width - 57, 28), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            // The label goes under the pill, in the kind's accent color.
            using (var labelFont = Theme.Font(7.5f, true))
            TextRenderer.DrawText(g, Label(kind), labelFont, new Rectangle(r.X, r.Y + 51, r.Width, 13), accent, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPadding);
        }

        /// <summary>
        /// Offsets are taken from r's origin and all shapes fall inside the circle DrawChip fills
        /// from (3, 3) to (49, 49); only kinds outside ExtraLabels reach here, and only when they
        /// have no icon.
        /// </summary>
        private static void DrawIcon(Graphics g, Rectangle r, ChipKind kind) {
            int x = r.X, y = r.Y;
            switch (kind) {
                case ChipKind.Deity:
                    var halo = new Rectangle(x + 11, y + 13, 30, 18);
                    using (var brush = new SolidBrush(Color.FromArgb(28, 70, 40))) g.FillEllipse(brush, halo);
                    using (var pen = new Pen(Color.FromArgb(205, 255, 214), 2)) {
                        g.DrawEllipse(pen, halo);
                        g.DrawBezier(pen, x + 17, y + 31, x + 13, y + 37, x + 19, y + 41, x + 15, y + 45);
                        g.DrawBezier(pen, x + 26, y + 32, x + 24, y + 38, x + 28, y + 42, x + 26, y + 47);
                        g.DrawBezier(pen, x + 35, y + 31, x + 39, y + 37, x + 33, y + 41, x + 37, y + 45);
                    }
                    using (var brush = new SolidBrush(Color.FromArgb(232, 255, 236))) g.FillEllipse(brush, new Rectangle(x + 21, y + 17, 10, 10));
                    using (var brush = new SolidBrush(Color.FromArgb(20, 40, 26))) g.FillEllipse(brush, new Rectangle(x + 24, y + 20, 4, 4));
                    break;
                case ChipKind.Spell:
                    using (var pen = new Pen(Color.FromArgb(255, 226, 255), 3)) {
                        g.DrawLine(pen, x + 17, y + 35, x + 31, y + 17); g.DrawLine(pen, x + 31, y + 10, x + 31, y + 23);
                        g.DrawLine(pen, x + 25, y + 16, x + 38, y + 16); g.DrawLine(pen, x + 36, y + 31, x + 36, y + 40);
                        g.DrawLine(pen, x + 32, y + 35, x + 40, y + 35);
                    }
                    break;
                case ChipKind.Beetle:
                    using (var pen = new Pen(Color.FromArgb(214, 248, 255), 2)) {
                        for (int i = 0; i < 3; i++) { g.DrawLine(pen, x + 17, y + 20 + i * 7, x + 10, y + 17 + i * 9); g.DrawLine(pen, x + 35, y + 20 + i * 7, x + 42, y + 17 + i * 9); }
                    }
                    using (var body = new SolidBrush(Color.FromArgb(24, 74, 86))) g.FillEllipse(body, new Rectangle(x + 15, y + 15, 22, 28));
                    using (var head = new SolidBrush(Color.FromArgb(214, 248, 255))) g.FillEllipse(head, new Rectangle(x + 20, y + 8, 12, 9));
                    using (var pen = new Pen(Color.FromArgb(214, 248, 255), 2)) { g.DrawEllipse(pen, new Rectangle(x + 15, y + 15, 22, 28)); g.DrawLine(pen, x + 26, y + 16, x + 26, y + 42); }
                    break;
                case ChipKind.Tavern:
                    using (var body = new SolidBrush(Color.FromArgb(92, 62, 22))) g.FillRectangle(body, new Rectangle(x + 13, y + 18, 20, 23));
                    using (var pen = new Pen(Color.FromArgb(255, 238, 180), 2)) {
                        g.DrawRectangle(pen, new Rectangle(x + 13, y + 18, 20, 23));
                        g.DrawArc(pen, new Rectangle(x + 27, y + 22, 13, 13), -90, 180);
                        g.DrawLine(pen, x + 19, y + 22, x + 19, y + 37); g.DrawLine(pen, x + 26, y + 22, x + 26, y + 37);
                    }
                    using (var brush = new SolidBrush(Color.FromArgb(255, 250, 230))) { g.FillEllipse(brush, new Rectangle(x + 11, y + 11, 11, 10)); g.FillEllipse(brush, new Rectangle(x + 18, y + 9, 11, 11)); g.FillEllipse(brush, new Rectangle(x + 25, y + 11, 10, 10)); }
                    break;
                case ChipKind.Elemental:
                    using (var flame = new GraphicsPath()) {
                        flame.AddBezier(x + 26, y + 8, x + 32, y + 18, x + 40, y + 24, x + 38, y + 34);
                        flame.AddBezier(x + 38, y + 34, x + 36, y + 44, x + 16, y + 45, x + 14, y + 34);
                        flame.AddBezier(x + 14, y + 34, x + 13, y + 26, x + 20, y + 22, x + 21, y + 15);
                        flame.AddBezier(x + 21, y + 15, x + 24, y + 19, x + 25, y + 21, x + 26, y + 8);
                        flame.CloseFigure();
                        using (var brush = new SolidBrush(Color.FromArgb(255, 150, 60))) g.FillPath(brush, flame);
                        using (var pen = new Pen(Color.FromArgb(255, 236, 170), 2)) g.DrawPath(pen, flame);
                    }
                    using (var core = new SolidBrush(Color.FromArgb(255, 236, 150))) g.FillEllipse(core, new Rectangle(x + 21, y + 28, 10, 12));
                    break;
                case ChipKind.Undead:
                    using (var skull = new SolidBrush(Color.FromArgb(232, 236, 244))) {
                        g.FillEllipse(skull, new Rectangle(x + 12, y + 9, 28, 25)); g.FillRectangle(skull, new Rectangle(x + 17, y + 30, 18, 11));
                    }
                    using (var hole = new SolidBrush(Color.FromArgb(40, 42, 54))) {
                        g.FillEllipse(hole, new Rectangle(x + 17, y + 18, 7, 8)); g.FillEllipse(hole, new Rectangle(x + 28, y + 18, 7, 8));
                        g.FillPolygon(hole, new[] { new Point(x + 26, y + 27), new Point(x + 23, y + 32), new Point(x + 29, y + 32) });
                    }
                    using (var pen = new Pen(Color.FromArgb(40, 42, 54), 1.5f)) { g.DrawLine(pen, x + 22, y + 34, x + 22, y + 41); g.DrawLine(pen, x + 26, y + 34, x + 26, y + 41); g.DrawLine(pen, x + 30, y + 34, x + 30, y + 41); }
                    break;
                // Every kind without its own case, not just a blood gem, gets this five-point gem
                // with two facet lines from its top vertex.
                default:
                    var gem = new[] { new Point(x + 23, y + 8), new Point(x + 39, y + 25), new Point(x + 29, y + 43), new Point(x + 12, y + 35), new Point(x + 13, y + 17) };
                    using (var brush = new SolidBrush(Color.FromArgb(181, 23, 47))) g.FillPolygon(brush, gem);
                    using (var pen = new Pen(Color.FromArgb(255, 142, 153), 2)) { g.DrawPolygon(pen, gem); g.DrawLine(pen, gem[0], gem[3]); g.DrawLine(pen, gem[0], gem[2]); }
                    break;
            }
        }
    }
}
