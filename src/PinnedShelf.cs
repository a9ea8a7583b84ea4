using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens
{
    /// <summary>
    /// The foot of the side guide: the pinned build's core pieces, then the individually watched
    /// cards, as small pictures; hovering one shows the twin preview. Its Text is SideGuide's
    /// change key and is not drawn.
    /// </summary>
    public class PinnedShelf : Control
    {
        readonly Main main; readonly Overlay owner; readonly TwinPreview preview;
        readonly List<KeyValuePair<string, Rectangle>> slots = new List<KeyValuePair<string, Rectangle>>();
        string hovered;

        public PinnedShelf(Main m, Overlay o, TwinPreview p) { main = m; owner = o; preview = p; DoubleBuffered = true; BackColor = Theme.Bg; }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            var comp = main.Catalog.BuildMeta.comps.FirstOrDefault(c => c.name == owner.Pinned);
            var ids = (comp == null ? new List<string>() : comp.core).Concat(main.Settings.PinnedCards).ToList();
            using (var font = Theme.Font(8f, true))
                TextRenderer.DrawText(g, comp == null ? "WATCHED CARDS" : "PINNED · " + comp.name.ToUpperInvariant(), font,
                    new Rectangle(8, 4, Width - 16, 18), Theme.Gold, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            slots.Clear();
            if (ids.Count == 0) return;
            // Pictures share the width, at most 86 px each, below the 24 px heading.
            int slot = Math.Min(86, (Width - 12) / ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                var r = new Rectangle(6 + i * slot, 26, slot - 4, Height - 30);
                slots.Add(new KeyValuePair<string, Rectangle>(ids[i], r));
                Picture(g, main.Catalog, ids[i], r);
            }
        }

        // Card art fitted into the box, or the card's name while the art is missing or loading.
        internal static void Picture(Graphics g, Catalog catalog, string id, Rectangle box)
        {
            var art = ArtCache.Get(id, catalog.Cards.build);
            if (art != null) { g.DrawImage(art, CardTile.Fit(art, box)); return; }
            Design.Surface(g, box, Theme.Panel, Design.Border, 6);
            using (var font = Theme.Font(8f, true))
                TextRenderer.DrawText(g, catalog.Name(id), font, Rectangle.Inflate(box, -3, -3), Theme.Ink,
                    TextFormatFlags.WordBreak | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (OverlayDrag.Alt) return;
            base.OnMouseMove(e);
            var hit = slots.FirstOrDefault(s => s.Value.Contains(e.Location));
            if (hit.Key == hovered) return;
            hovered = hit.Key;
            if (hovered == null) preview.Hide(); else preview.Display(hovered, null, this, hit.Value.Y);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (OverlayDrag.Alt) return;
            hovered = null; preview.Hide();
        }
    }

    /// <summary>
    /// The Compositions page's strip of the selected comp's core pieces as pictures.
    /// </summary>
    public class CorePreview : Control
    {
        public Comp Comp;
        readonly Catalog catalog;

        public CorePreview(Catalog c) { catalog = c; Dock = DockStyle.Bottom; Height = 170; DoubleBuffered = true; BackColor = Theme.Panel; ArtCache.Changed += ImagesChanged; }

        // ArtCache.Changed fires on a pool thread.
        void ImagesChanged() { if (IsHandleCreated && !IsDisposed) BeginInvoke((Action)Invalidate); }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (Comp == null || Comp.core.Count == 0) return;
            int slot = Math.Min(110, (Width - 12) / Comp.core.Count);
            for (int i = 0; i < Comp.core.Count; i++)
                PinnedShelf.Picture(e.Graphics, catalog, Comp.core[i], new Rectangle(6 + i * slot, 6, slot - 6, Height - 12));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) ArtCache.Changed -= ImagesChanged;
            base.Dispose(disposing);
        }
    }
}
