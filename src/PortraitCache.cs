using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TavernLens
{
    /// <summary>
    /// Square card portraits (HearthstoneJSON's 256x tiles) kept in Store.Data/art/portraits/<build>,
    /// fetched by src/cache-art.cjs --portraits when missing. Repaints go out through ArtCache.Changed.
    /// </summary>
    public static class PortraitCache
    {
        private static readonly ConcurrentDictionary<string, Image> cache = new ConcurrentDictionary<string, Image>();
        private static readonly ConcurrentDictionary<string, bool> loading = new ConcurrentDictionary<string, bool>();
        private static readonly HashSet<string> pending = new HashSet<string>();
        private static readonly Dictionary<string, DateTime> attempted = new Dictionary<string, DateTime>();
        private static bool busy;

        public static Image Get(string id, string build)
        {
            if (string.IsNullOrEmpty(id)) return null;
            var key = build + "/" + id;
            Image image;
            if (cache.TryGetValue(key, out image)) return image;
            // One background look per key until a helper run clears the loading set; a missing
            // file is queued for the helper at most once a minute per build and id.
            if (loading.TryAdd(key, true)) Task.Run(() => {
                try
                {
                    var folder = Path.Combine(Store.Data, "art", "portraits", build ?? "");
                    var file = new[] { ".jpg", ".png" }.Select(x => Path.Combine(folder, id + x)).FirstOrDefault(File.Exists);
                    if (file != null)
                    {
                        using (var raw = Image.FromFile(file)) cache[key] = new Bitmap(raw);
                        ArtCache.Notify();
                        return;
                    }
                    lock (pending)
                    {
                        DateTime when;
                        if (attempted.TryGetValue(key, out when) && (DateTime.UtcNow - when).TotalMinutes < 1) return;
                        attempted[key] = DateTime.UtcNow;
                        pending.Add(id);
                    }
                    Flush();
                }
                catch { }
            });
            return null;
        }

        private static void Flush()
        {
            // One helper run at a time with at most 80 ids; ids queued meanwhile go in the next run.
            string[] ids;
            lock (pending)
            {
                if (busy || pending.Count == 0) return;
                busy = true;
                ids = pending.Take(80).ToArray();
                foreach (var id in ids) pending.Remove(id);
            }
            try { Store.Node(Path.Combine("src", "cache-art.cjs"), "--portraits", Store.Json().Serialize(ids), 90000); }
            catch { }
            lock (pending) busy = false;
            // The next Get looks on disk again for what the helper may have written.
            loading.Clear();
            ArtCache.Notify();
            Flush();
        }
    }

    /// <summary>
    /// A minion as it was recorded in a fight: its portrait with the recorded attack and health.
    /// </summary>
    public static class RecordedCard
    {
        public static void Draw(Graphics g, Image art, Rectangle box, Entity entity, bool golden)
        {
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            var picture = CardTile.Fit(art, box);
            g.DrawImage(art, picture);
            if (golden) using (var pen = new Pen(Theme.Gold, 3)) g.DrawRectangle(pen, picture.X + 1, picture.Y + 1, picture.Width - 3, picture.Height - 3);
            // Attack sits in the bottom left corner, health (HEALTH less DAMAGE) in the bottom right.
            int d = Math.Max(16, Math.Min(32, picture.Width / 3));
            Badge(g, new Rectangle(picture.X, picture.Bottom - d, d, d), entity.N("ATK"), Color.FromArgb(196, 142, 34));
            Badge(g, new Rectangle(picture.Right - d, picture.Bottom - d, d, d), entity.N("HEALTH") - entity.N("DAMAGE"), Color.FromArgb(178, 44, 40));
        }

        private static void Badge(Graphics g, Rectangle r, int value, Color fill)
        {
            var mode = g.SmoothingMode; g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var b = new SolidBrush(fill)) g.FillEllipse(b, r);
            using (var pen = new Pen(Color.FromArgb(30, 20, 10), 1.5f)) g.DrawEllipse(pen, r);
            g.SmoothingMode = mode;
            using (var font = Theme.Font(r.Height * 0.36f, true))
                System.Windows.Forms.TextRenderer.DrawText(g, value.ToString(), font, r, Color.White,
                    System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.VerticalCenter | System.Windows.Forms.TextFormatFlags.NoPadding);
        }

        // Golden when the game tagged the entity PREMIUM, or when the catalog knows its id as the
        // golden copy of another card.
        public static bool Golden(Entity entity, Catalog catalog)
        {
            return entity.N("PREMIUM") > 0 || (catalog != null && entity.CardId != null && catalog.BaseId(entity.CardId) != entity.CardId);
        }
    }
}
