/*
 * Draws a WinForms heads-up display with GDI+: a session panel of lobby tribes, start and current
 * rating and recent games, and a combat strip of five outcome percentages. Valid decides whether a
 * set of odds belongs to the current fight of the current match, and Combat greys or blanks its
 * numbers from a valid flag passed in. Every text call goes through Text, which creates and
 * disposes a font each time. Tribe icons are loaded lazily into a static cache keyed by tribe
 * name, which persists across draws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens;
public static class MatchHud {
  /// <summary>
  /// Odds apply only while the log is whole, the match is running and an estimate is keyed to the
  /// current fight of this match. In the Combat phase the fight must be on the current turn; in
  /// other phases an earlier fight still counts, so a turn 5 fight is still shown during turn 6
  /// recruiting.
  /// </summary>
  public static bool Valid(MatchState state, Odds odds) {
    var fight = state.CurrentFight;
    return !state.LogTruncated &&
      !state.Complete &&
      fight != null &&
      odds != null &&
      odds.status == "estimate" &&
      fight.MatchKey == state.Key &&
      odds.key == fight.Key &&
      (state.Phase == "Combat" ? fight.Turn == state.Turn : fight.Turn <= state.Turn);
  }
  public static readonly Color Bg = Color.FromArgb(30, 35, 36), Row = Color.FromArgb(43, 49, 50),
    Line = Color.FromArgb(65, 70, 70), Green = Color.FromArgb(139, 197, 103), Red = Color.FromArgb(215, 91, 94);
  /// <summary>
  /// Null text is drawn as a dash, bold text switches to Georgia, and overlong text is cut with an
  /// ellipsis.
  /// </summary>
  public static void Text(Graphics g, string text, Rectangle box, float size = 10, Color? color = null, bool bold = false, bool left = false) {
    using var font = new Font(bold ? "Georgia" : "Segoe UI", size, bold ? FontStyle.Bold : FontStyle.Regular);
    TextRenderer.DrawText(g, text ?? "—", font, box, color ?? Color.White,
      TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | (left ? TextFormatFlags.Left : TextFormatFlags.HorizontalCenter));
  }
  /// <summary>
  /// Fills a 30 pixel band with divider lines at its top and bottom rows, y and y + 29.
  /// </summary>
  static void Header(Graphics g, string title, int y, int w) {
    using (var bg = new SolidBrush(Bg)) g.FillRectangle(bg, 0, y, w, 30);
    using (var pen = new Pen(Line)) { g.DrawLine(pen, 0, y, w, y); g.DrawLine(pen, 0, y + 29, w, y + 29); }
    Text(g, title, new Rectangle(0, y, w, 30), bold: true);
  }
  /// <summary>
  /// Unreadable files are stored as null so they are not reloaded, while missing files are not
  /// stored and are checked again on each call.
  /// </summary>
  static readonly Dictionary<string, Image> icons = new();
  static Image Icon(string name) {
    if (icons.TryGetValue(name, out var image)) return image;
    // Aberration maps to Haunted.jpg, Beast to Beast.jpg, and any other name to Tavern plus the
    // name, so Mech becomes TavernMech.jpg.
    var path = System.IO.Path.Combine(Store.Root, "assets", "buffs", name == "Aberration" ? "Haunted.jpg" : name == "Beast" ? "Beast.jpg" : "Tavern" + name + ".jpg");
    if (!System.IO.File.Exists(path)) return null;
    // The loaded bitmap is copied and the source disposed so the file on disk is not held open;
    // a file that is not an image is kept as no icon.
    try { using var source = Image.FromFile(path); return icons[name] = new Bitmap(source); }
    catch (OutOfMemoryException) { return icons[name] = null; }
  }
  /// <summary>
  /// Zero or negative places show a dash; 1, 2 and 3 get st, nd and rd, and 4 and above get th.
  /// </summary>
  public static string Ordinal(int place) => place <= 0 ? "—" : place + (place == 1 ? "st" : place == 2 ? "nd" : place == 3 ? "rd" : "th");
  /// <summary>
  /// Tribe grid rows start at y 38 and are 66 pixels apart, then MMR at 173, Latest Games at 260
  /// and game rows from 316; collapsed draws only the first header.
  /// </summary>
  public static void Session(Graphics g, int w, int h, Main main, HashSet<int> available, bool collapsed) {
    g.Clear(Bg);
    Header(g, "Minion Types", 0, w);
    if (collapsed) return;
    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
    // Available tribes sort first; OrderBy is stable, so each group keeps its table order, and a
    // null set leaves the order unchanged.
    var races = Enumerable.Range(0, LobbyTribes.Names.Length).OrderBy(i => available == null || available.Contains(LobbyTribes.Races[i]) ? 0 : 1).ToArray();
    for (int i = 0; i < races.Length; i++) {
      // Five columns per row: with w = 300 and i = 7, x = 2 * 300 / 5 = 120 and y = 38 + 66 = 104.
      int race = races[i], x = (i % 5) * w / 5, y = 38 + i / 5 * 66;
      string name = LobbyTribes.Names[race];
      bool known = available != null, active = known && available.Contains(LobbyTribes.Races[race]);
      var icon = new Rectangle(x + (w / 5 - 35) / 2, y, 35, 35);
      // Clipping to the ellipse makes the icon round; the saved state is restored so the ring and
      // label are not clipped.
      var image = Icon(name); var saved = g.Save();
      using (var clip = new System.Drawing.Drawing2D.GraphicsPath()) { clip.AddEllipse(icon); g.SetClip(clip); if (image != null) g.DrawImage(image, icon); }
      g.Restore(saved);
      using (var ring = new Pen(!known ? Color.Gray : active ? Color.FromArgb(65, 198, 75) : Red, 2)) g.DrawEllipse(ring, icon);
      // Tribes known to be excluded get a red cross over the icon's lower right corner.
      if (known && !active) using (var cross = new Pen(Color.FromArgb(240, 70, 53), 3)) { g.DrawLine(cross, icon.Right - 12, icon.Bottom - 13, icon.Right + 1, icon.Bottom + 1); g.DrawLine(cross, icon.Right + 1, icon.Bottom - 13, icon.Right - 12, icon.Bottom + 1); }
      if (!known) Text(g, "?", icon, 15, Color.White, true);
      using var label = new Font("Segoe UI", 6.3f, FontStyle.Bold);
      TextRenderer.DrawText(g, name, label, new Rectangle(x, y + 37, w / 5, 19), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }
    Header(g, "MMR", 173, w);
    using (var bg = new SolidBrush(Row)) g.FillRectangle(bg, 0, 203, w, 56);
    using (var pen = new Pen(Line)) g.DrawLine(pen, w / 2, 203, w / 2, 259);
    Text(g, "Start", new Rectangle(0, 204, w / 2, 20), 8, Color.DarkGray);
    Text(g, "Current", new Rectangle(w / 2, 204, w / 2, 20), 8, Color.DarkGray);
    Text(g, main.Session.StartRating.HasValue ? main.Session.StartRating.Value.ToString("N0") : "—", new Rectangle(0, 224, w / 2, 32), 15, null, true);
    Text(g, main.Session.CurrentRating.HasValue ? main.Session.CurrentRating.Value.ToString("N0") : "—", new Rectangle(w / 2, 224, w / 2, 32), 15, null, true);
    Header(g, "Latest Games", 260, w);
    using (var bg = new SolidBrush(Row)) g.FillRectangle(bg, 0, 290, w, 26);
    Text(g, "Hero", new Rectangle(0, 290, w / 2, 26), 8, Color.DarkGray);
    Text(g, "Place", new Rectangle(w / 2, 290, w / 4, 26), 8, Color.DarkGray);
    Text(g, "MMR", new Rectangle(w * 3 / 4, 290, w / 4, 26), 8, Color.DarkGray);
    // Takes the last eight entries of the game list, last first.
    var recent = main.Session.Games.AsEnumerable().Reverse().Take(8).ToList();
    // Rows stop before overflowing h: with h = 500 rows start at 316, 350, 384, 418 and 452, and a
    // sixth would end at 520, so five are drawn.
    for (int i = 0; i < recent.Count && 316 + i * 34 + 34 <= h; i++) {
      var game = recent[i]; int y = 316 + i * 34;
      using (var bg = new SolidBrush(i % 2 == 0 ? Color.FromArgb(25, 29, 30) : Bg)) g.FillRectangle(bg, 0, y, w, 34);
      var portrait = PortraitCache.Get(game.hero, main.Catalog.Cards.build);
      if (portrait != null) {
        var saved = g.Save(); g.SetClip(new Rectangle(0, y, w / 2, 34));
        // The portrait is a w / 2 square shifted up 38 pixels and clipped to the left half of the
        // row.
        g.DrawImage(portrait, new Rectangle(0, y - 38, w / 2, w / 2));
        using (var fade = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, y, w / 2, 34), Color.FromArgb(60, 0, 0, 0), Bg, 0f)) g.FillRectangle(fade, 0, y, w / 2, 34);
        g.Restore(saved);
      }
      Text(g, main.Catalog.Name(game.hero), new Rectangle(6, y, w / 2 - 6, 34), 9, null, true, true);
      // Duo modes count places 1 to 2 as green, other modes 1 to 4; a null mode is treated as
      // non-duo.
      Text(g, Ordinal(game.placement), new Rectangle(w / 2, y, w / 4, 34), 11, game.placement <= ((game.mode ?? "").Contains("DUO") ? 2 : 4) ? Green : Red, true);
      bool rated = main.Session.Ratings.TryGetValue(game.key, out var change);
      Text(g, rated ? RatingReader.Signed(change.Delta) : "—", new Rectangle(w * 3 / 4, y, w / 4, 34), 9, rated ? (change.Delta >= 0 ? Green : Red) : Color.DarkGray);
      using (var pen = new Pen(Line)) g.DrawLine(pen, 0, y + 33, w, y + 33);
    }
    if (recent.Count == 0) Text(g, "Completed games appear here", new Rectangle(0, 332, w, 40), 9, Color.DarkGray);
  }
  /// <summary>
  /// Columns are win by lethal, win, tie, loss and loss by lethal; the two outer columns use the
  /// darker background.
  /// </summary>
  public static void Combat(Graphics g, int w, int h, Odds odds, bool valid, string status) {
    g.Clear(Color.FromArgb(20, 24, 25));
    var labels = new[] { "LETHAL", "WIN", "TIE", "LOSS", "LETHAL" }; var values = new double?[] { odds.winLethal, odds.win, odds.draw, odds.loss, odds.lossLethal }; var colors = new[] { Green, Green, Color.White, Red, Red };
    for (int i = 0; i < 5; i++) {
      // Width is the gap to the next column's x, so integer division still fills w: with w = 302
      // the widths are 60, 60, 61, 60 and 61.
      int x = i * w / 5, width = (i + 1) * w / 5 - x; Color back = i is 0 or 4 ? Color.FromArgb(20, 24, 25) : Bg;
      using (var bg = new SolidBrush(back)) g.FillRectangle(bg, x, 0, width, 56);
      // When valid, a lethal column showing exactly zero is dimmed.
      Color color = valid && values[i] == 0 && i is 0 or 4 ? Color.FromArgb(80, 86, 80) : colors[i];
      Text(g, labels[i], new Rectangle(x, 4, width, 23), 9, color, true);
      Text(g, valid && values[i].HasValue ? values[i].Value.ToString("0.#") + "%" : "—", new Rectangle(x, 25, width, 28), 15, color, true);
      using var pen = new Pen(Line); g.DrawLine(pen, x, 0, x, 56);
    }
    using (var pen = new Pen(Line)) g.DrawLine(pen, 0, 56, w, 56);
    Text(g, status, new Rectangle(5, 58, w - 10, h - 59), 9);
  }
}
