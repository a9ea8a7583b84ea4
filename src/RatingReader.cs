using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TavernLens
{
    public class RatingReader : IDisposable
    {
        /// <summary>True while the lobby screen is being captured; the overlay hides meanwhile.</summary>
        public bool Selecting;
        readonly Main main;
        bool busy, disposed; DateTime next; string pendingMode; int? pendingValue;
        public RatingReader(Main main) { this.main = main; }

        /// <summary>
        /// Starts a read at most every 3 seconds, one at a time, while the game runs and its
        /// Battlegrounds lobby is in front.
        /// </summary>
        public void Tick(IntPtr game, bool lobbyInFront)
        {
            if (Program.DiagnosticMode || disposed || busy || game == IntPtr.Zero || !lobbyInFront || DateTime.UtcNow < next) return;
            busy = true; next = DateTime.UtcNow.AddSeconds(3); Read();
        }

        /// <summary>
        /// Reads the game's memory first; only when it gives no rating is the lobby captured and
        /// its text recognised. Continuations run on the UI thread, where the rating is applied.
        /// </summary>
        async void Read()
        {
            try
            {
                var sample = await Task.Run(() => LiveMenu.Read());
                string mode = sample.Mode; int? value = sample.Rating;
                if (value == null)
                {
                    var file = Path.Combine(Path.GetTempPath(), "tavernlens-lobby.png");
                    // Main.Tick hides the overlay on its next tick (every 500 ms) once Selecting
                    // is set, so the capture waits past it.
                    Selecting = true;
                    try { await Task.Delay(700); await Task.Run(() => Capture(file)); }
                    finally { Selecting = false; }
                    var ocr = await Task.Run(() => { try { return Recognize(file); } finally { File.Delete(file); } });
                    value = Locate(ocr.blocks) ?? Parse(ocr.lines);
                    // With no mode on screen (or both), the mode memory gave, else the dashboard's mode.
                    mode = DetectMode(ocr.lines) ?? mode ?? (main.Catalog.Duos ? "Duos" : "Solo");
                }
                if (value != null && !disposed && Confirm(mode, value.Value)) Apply(mode, value.Value);
            }
            catch { }
            finally { busy = false; }
        }

        static void Capture(string file)
        {
            var screen = Screen.PrimaryScreen.Bounds;
            using (var b = new Bitmap(screen.Width, screen.Height))
            {
                using (var g = Graphics.FromImage(b)) g.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
                b.Save(file, ImageFormat.Png);
            }
        }

        /// <summary>Runs src/read-rating.cjs on the image; a helper that fails gives an error and no text.</summary>
        static RatingOcr Recognize(string file)
        {
            var output = Store.Node(Path.Combine("src", "read-rating.cjs"), "\"" + file + "\"", null, 60000);
            if (output == null) return new RatingOcr { error = "Text recognition timed out" };
            return Store.Json().Deserialize<RatingOcr>(output) ?? new RatingOcr { error = "No output" };
        }

        /// <summary>A reading counts once the same mode and value are read twice in a row.</summary>
        public bool Confirm(string mode, int value)
        {
            bool twice = pendingMode == mode && pendingValue == value;
            pendingMode = mode; pendingValue = value;
            return twice;
        }

        void Apply(string mode, int value)
        {
            if ((mode == "Duos") != main.Catalog.Duos) main.SwitchMode(mode == "Duos");
            // A repeat of the applied rating with no game since changes nothing and is not saved.
            if (main.Session.CurrentRating == value && main.Session.RatingGameCount == main.Session.Games.Count) return;
            main.Session.ApplyRating(value);
            main.SaveSession();
        }

        public void ResetConfirmation() { pendingMode = null; pendingValue = null; }
        public void Dispose() { disposed = true; }

        /// <summary>
        /// The rating is the number beside or just below a "Rating" label (one misread letter
        /// allowed). Digits with no label give null, and so do labels with different numbers.
        /// </summary>
        public static int? Locate(IEnumerable<OcrBlock> blocks)
        {
            var list = blocks.ToList();
            var values = list.Where(l => Label(l.text)).Select(l => list
                .Where(n => Number(n.text) != null && (Math.Abs(n.y + n.h / 2 - l.y - l.h / 2) < l.h && n.x >= l.x + l.w && n.x - l.x - l.w < 4 * l.h
                    || n.x < l.x + l.w && n.x + n.w > l.x && n.y >= l.y + l.h && n.y - l.y - l.h < 2 * l.h))
                .OrderBy(n => n.x - l.x + n.y - l.y).Select(n => Number(n.text)).FirstOrDefault())
                .Where(v => v != null).Distinct().ToList();
            return values.Count == 1 ? values[0] : null;
        }

        /// <summary>The one number among the lines; two different numbers give null.</summary>
        public static int? Parse(IEnumerable<string> lines)
        {
            var values = lines.SelectMany(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Select(Number).Where(v => v != null).Distinct().ToList();
            return values.Count == 1 ? values[0] : null;
        }

        /// <summary>"Solo" or "Duos" when exactly one of them is on screen, otherwise null.</summary>
        public static string DetectMode(IEnumerable<string> lines)
        {
            var words = lines.SelectMany(l => Regex.Matches(l.ToLowerInvariant(), "[a-z]+").Cast<Match>().Select(m => m.Value)).ToList();
            bool solo = words.Contains("solo"), duos = words.Contains("duos");
            return solo == duos ? null : solo ? "Solo" : "Duos";
        }

        static bool Label(string text)
        {
            var t = Regex.Replace(text.ToLowerInvariant(), "[^a-z]", "");
            return t.Length == 6 && t.Zip("rating", (a, b) => a != b).Count(x => x) <= 1;
        }

        // A rating from 0 to 100000, written plainly or with thousands separators ("4,067").
        static int? Number(string text)
        {
            var t = text.Trim('.', ',', ':', ';', '(', ')');
            if (!Regex.IsMatch(t, @"^(\d{1,6}|\d{1,3}([,.]\d{3})+)$")) return null;
            int v = int.Parse(Regex.Replace(t, "[,.]", ""));
            return v <= 100000 ? v : (int?)null;
        }

        public static string Signed(int value) { return value > 0 ? "+" + value : value.ToString(); }
    }
}
