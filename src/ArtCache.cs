/*
 * Card art is read from PNG files under the data folder into a process-wide image cache, and art
 * that is not on disk yet is fetched in batches by a node script run as a child process. Cache
 * keys join build and id, so the same id under two builds is stored twice. The gallery builds one
 * tile per id and then requests art for the whole list, while tiles and the zoom window call Get
 * while painting. Get returns null on a miss and starts a background load, and finished loads and
 * batches raise Changed through a coalescing Notify.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TavernLens
{
    public static class ArtCache
    {
        /// <summary>
        /// Holds Bitmap copies keyed "build/id"; only Dispose frees them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Image> cache = new ConcurrentDictionary<string, Image>();
        /// <summary>
        /// Marks keys whose disk load has started, so repeated paints start only one task per key
        /// until a batch clears it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> loading = new ConcurrentDictionary<string, bool>();
        private static readonly HashSet<string> pending = new HashSet<string>();
        /// <summary>
        /// Last time each key was queued, so a still-missing file is queued at most once a minute.
        /// </summary>
        private static readonly Dictionary<string, DateTime> attempted = new Dictionary<string, DateTime>();
        private static bool busy;
        /// <summary>
        /// Either 0 or 1; it is 1 while a delayed Changed is scheduled.
        /// </summary>
        private static int notification;

        public static event Action Changed;

        internal static void Notify()
        {
            // Three calls within 80 ms: the first swaps 0 to 1 and schedules; the other two see 1
            // and return, so Changed fires once. The flag is reset before raising, so a Notify
            // from a handler schedules another.
            if (Interlocked.Exchange(ref notification, 1) != 0) return;
            Task.Run(async () => {
                await Task.Delay(80);
                Interlocked.Exchange(ref notification, 0);
                if (Changed != null) Changed();
            });
        }

        public static Image Get(string id, string build)
        {
            if (string.IsNullOrEmpty(id)) return null;
            var key = build + "/" + id;
            Image image;
            if (cache.TryGetValue(key, out image)) return image;
            // Only the first caller for a key starts a load; every miss still returns null at
            // once.
            if (loading.TryAdd(key, true)) Task.Run(() => {
                // A missing file or a read failure leaves the key marked in loading until the next
                // batch clears it.
                try
                {
                    var file = Path.Combine(Store.Data, "art", "verified-v2", build ?? "", id + ".png");
                    if (File.Exists(file))
                    {
                        // Copying into a new Bitmap lets the file opened by FromFile be released
                        // when raw is disposed.
                        using (var raw = Image.FromFile(file)) cache[key] = new Bitmap(raw);
                        Notify();
                    }
                }
                catch { }
            });
            return null;
        }

        public static void Request(IEnumerable<string> ids, string build)
        {
            // Null or empty ids are skipped, and duplicates are handled once.
            foreach (var id in ids.Where(x => !string.IsNullOrEmpty(x)).Distinct())
            {
                Get(id, build);
                var key = build + "/" + id;
                if (!File.Exists(Path.Combine(Store.Data, "art", "verified-v2", build ?? "", id + ".png")))
                {
                    DateTime when;
                    // A key queued 40 seconds ago is skipped (0.67 minutes); after 65 seconds it
                    // is queued again.
                    if (attempted.TryGetValue(key, out when) && (DateTime.UtcNow - when).TotalMinutes < 1) continue;
                    pending.Add(id);
                    attempted[key] = DateTime.UtcNow;
                }
            }
            Flush();
        }

        private static async void Flush()
        {
            // Only one node process runs at a time; requests made meanwhile wait in pending.
            if (busy || pending.Count == 0) return;
            busy = true;
            // At most 80 ids per run. With 200 pending, the recursive call below gives runs of 80,
            // 80 and 40.
            var ids = pending.Take(80).ToArray();
            foreach (var id in ids) pending.Remove(id);
            try { await Task.Run(() => {
                using (var p = new Process { StartInfo = new ProcessStartInfo(Path.Combine(Store.Root, "runtime", "node.exe"),
                    "\"" + Path.Combine(Store.Root, "src", "cache-art.cjs") + "\"") { UseShellExecute = false, CreateNoWindow = true,
                    RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true } })
                {
                    p.Start();
                    // Both output streams are drained without waiting, so the child is not stalled
                    // on a full pipe. Their text is discarded.
                    p.StandardOutput.ReadToEndAsync();
                    p.StandardError.ReadToEndAsync();
                    // Ids go as a JSON array on standard input, and closing it ends the input.
                    p.StandardInput.Write(Store.Json().Serialize(ids));
                    p.StandardInput.Close();
                    // The child gets 90 seconds before it is killed.
                    if (!p.WaitForExit(90000)) p.Kill();
                }
            }); } catch { }
            busy = false;
            // Clearing loading lets the next Get reread the disk for keys whose files the batch
            // may have written.
            loading.Clear();
            Notify();
            // Drains ids queued while this run was busy.
            Flush();
        }

        public static void Dispose()
        {
            foreach (var image in cache.Values) image.Dispose();
            cache.Clear();
        }
    }

    public class CardTile : Control
    {
        private readonly Catalog catalog;
        private bool hovered;
        public Card Card;
        public Entity Observed;
        public string Role = "";
        private readonly Action<Card, Control> hover;
        private readonly Action leave;

        public CardTile(Catalog c, Card card, Entity observed, Action<Card, Control> onHover, Action onLeave)
        {
            catalog = c; Card = card; Observed = observed; hover = onHover; leave = onLeave;
            Size = new Size(144, 240); Margin = new Padding(7); DoubleBuffered = true; BackColor = Theme.Bg;
            // The tile passes itself as the anchor that the zoom window positions against.
            MouseEnter += (s, e) => { hovered = true; Invalidate(); if (hover != null) hover(Card, this); };
            MouseLeave += (s, e) => { hovered = false; Invalidate(); if (leave != null) leave(); };
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            Design.Surface(g, new Rectangle(1, 1, Width - 3, Height - 3), hovered ? Color.FromArgb(38, 38, 48) : Theme.Panel, hovered ? Theme.Gold : Design.Border, 9);
            // On a miss, the card name is drawn large in the art area until the cache has the
            // image.
            var image = ArtCache.Get(Card.id, catalog.Cards.build);
            if (image != null)
            {
                var r = Fit(image, new Rectangle(5, 4, Width - 10, 184));
                g.DrawImage(image, r);
            }
            else
            {
                using (var bg = new SolidBrush(Theme.Panel)) g.FillRectangle(bg, 3, 4, Width - 6, 156);
                using (var font = Theme.Font(11, true)) TextRenderer.DrawText(g, Card.name, font, new Rectangle(9, 40, Width - 18, 90), Theme.Gold,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak);
            }
            using (var font = Theme.Font(8.5f, true)) TextRenderer.DrawText(g, Card.name, font, new Rectangle(7, 185, Width - 14, 29), Theme.Ink,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
            // With no observed entity, the line shows the role, or "TIER n" when the role is
            // empty. Otherwise it shows attack and health minus damage, floored at zero, so HEALTH
            // 5 with DAMAGE 7 shows 0 HP.
            var stats = Observed == null
                ? (Role == "" ? "TIER " + Card.tier : Role)
                : Observed.N("ATK") + " ATK  /  " + Math.Max(0, Observed.N("HEALTH") - Observed.N("DAMAGE")) + " HP";
            using (var font = Theme.Font(8, true)) TextRenderer.DrawText(g, stats, font,
                new Rectangle(0, 217, Width, 18), Observed == null ? Theme.Muted : Theme.Green, TextFormatFlags.HorizontalCenter);
        }
        /// <summary>
        /// Scales to fit inside box, keeping aspect ratio, and centres the result. A 200x400 image
        /// in a 100x100 box gives scale min(0.5, 0.25) = 0.25, size 50x100, offset 25 across and 0
        /// down.
        /// </summary>
        public static Rectangle Fit(Image image, Rectangle box)
        {
            double scale = Math.Min((double)box.Width / image.Width, (double)box.Height / image.Height);
            var w = (int)(image.Width * scale); var h = (int)(image.Height * scale);
            return new Rectangle(box.X + (box.Width - w) / 2, box.Y + (box.Height - h) / 2, w, h);
        }
    }

    public class CardZoom : Floating
    {
        private Card card;
        private Catalog catalog;
        public CardZoom()
        {
            // Clearing to this colour while it is the TransparencyKey leaves only the drawn art
            // visible.
            Size = new Size(245, 330); BackColor = Color.FromArgb(1, 2, 3); TransparencyKey = BackColor; PassThrough(true);
        }
        public void Display(Card c, Control anchor, Catalog data)
        {
            card = c; catalog = data;
            var p = anchor.PointToScreen(new Point(anchor.Width + 5, 0));
            var screen = Screen.FromControl(anchor).WorkingArea;
            // If the window would pass the screen's right edge, it moves to the left of the
            // anchor.
            if (p.X + Width > screen.Right) p.X = anchor.PointToScreen(Point.Empty).X - Width - 5;
            // Keeps the window vertically inside the working area.
            p.Y = Math.Max(screen.Top, Math.Min(p.Y, screen.Bottom - Height));
            Place(new Rectangle(p, Size)); Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (card == null) return;
            var image = ArtCache.Get(card.id, catalog.Cards.build);
            if (image != null) e.Graphics.DrawImage(image, CardTile.Fit(image, ClientRectangle));
        }
    }

    public class CardGallery : FlowLayoutPanel
    {
        private readonly Catalog catalog;
        private readonly CardZoom zoom;
        public int CardCount;
        public CardGallery(Catalog c, CardZoom z)
        {
            catalog = c; zoom = z; Dock = DockStyle.Fill; AutoScroll = true; BackColor = Theme.Bg; Padding = new Padding(16);
        }
        public void ShowCards(IEnumerable<string> ids, IEnumerable<Entity> observed = null, string role = "")
        {
            SuspendLayout();
            // Controls.Clear alone does not dispose the removed tiles, so each is disposed first.
            foreach (var child in Controls.Cast<Control>().ToArray()) child.Dispose();
            Controls.Clear();
            var list = ids.ToList();
            CardCount = list.Count;
            var seen = observed == null ? new List<Entity>() : observed.ToList();
            int index = 0;
            foreach (var id in list)
            {
                // An id missing from the catalog gets a placeholder card named by its id.
                var card = catalog.Get(id) ?? new Card { id = id, name = id, tribe = "" };
                // Observed entities pair with ids by position; ids past the end of that list get
                // none.
                var obs = index < seen.Count ? seen[index] : null;
                Controls.Add(new CardTile(catalog, card, obs, (c, a) => zoom.Display(c, a, catalog), () => zoom.Hide()) { Role = role });
                index++;
            }
            if (list.Count == 0) Controls.Add(Theme.Label("No cards to show for this selection yet.", 0, 0, 380, 40, 11, Theme.Muted));
            ResumeLayout();
            // Art is requested after the tiles exist, so they show names until images arrive.
            ArtCache.Request(list, catalog.Cards.build);
        }
    }
}
