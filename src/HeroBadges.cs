/*
 * Draws a rounded badge with a hero's tier letter and average value, and checks that hero choices
 * keep a stable order. Set stores the shown values and repaints only when one of them changes.
 * OnPaint lays text out on a fixed 218x54 grid that is scaled to the control's real size, and
 * OnResize clips the control to a rounded shape. HeroOrderTests builds a MatchState with hero
 * entities and moves them between zones. It feeds each result of HeroChoices.Order back in as the
 * previous order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace TavernLens {

// Grade badge above battlegrounds hero options
public class HeroBadge : Floating {
  string name = "";
  string grade = "—";
  /// <summary>
  /// Null means no data, which is drawn as a dash with the label "no data".
  /// </summary>
  double? average;
  bool previousPatch;

  public HeroBadge() {
    PassThrough(true);
    // 218x54 is the design size; OnPaint divides by these numbers to get its scale.
    Size = new Size(218, 54);
  }

  /// <summary>
  /// Any other value, such as the starting "—" grade, falls through to the muted colour.
  /// </summary>
  public static Color TierColor(string tier) {
    switch (tier) {
      case "S":
        return Color.FromArgb(244, 199, 112);
      case "A":
        return Color.FromArgb(110, 224, 185);
      case "B":
        return Color.FromArgb(125, 184, 249);
      case "C":
        return Color.FromArgb(186, 157, 234);
      case "D":
        return Color.FromArgb(230, 144, 163);
      default:
        return Theme.Muted;
    }
  }

  public void Set(string hero, string tier, double? avg, bool previous = false) {
    // Returns early when nothing changed, so repeated calls with the same values cause no repaint;
    // two null averages count as equal.
    if (name == hero && grade == tier && average == avg && previousPatch == previous) {
      return;
    }
    name = hero;
    grade = tier;
    average = avg;
    previousPatch = previous;
    Invalidate();
  }

  protected override void OnResize(EventArgs e) {
    base.OnResize(e);
    if (Width > 20 && Height > 20) {
      // The old region is disposed only after the new one is assigned, so the control never holds
      // a disposed region.
      var old = Region;
      using (var path = Design.Round(new Rectangle(0, 0, Width, Height), 10)) {
        Region = new Region(path);
      }
      if (old != null) old.Dispose();
    }
  }

  protected override void OnPaint(PaintEventArgs e) {
    var g = e.Graphics;
    g.Clear(Theme.Panel);
    var accent = TierColor(grade);
    Design.Surface(g, new Rectangle(1, 1, Width - 3, Height - 3), Theme.Panel, Color.FromArgb(90, accent), 10);
    var state = g.Save();
    // At 436x108, for example, both factors are 2, so every font size and coordinate below
    // doubles.
    g.ScaleTransform(Width / 218f, Height / 54f);
    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
    using (var letter = new Font("Segoe UI", 29, FontStyle.Bold, GraphicsUnit.Pixel))
    using (var small = new Font("Segoe UI", 11, FontStyle.Bold, GraphicsUnit.Pixel))
    using (var value = new Font("Segoe UI", 18, FontStyle.Bold, GraphicsUnit.Pixel))
    using (var accentBrush = new SolidBrush(accent))
    using (var ink = new SolidBrush(Theme.Ink))
    using (var muted = new SolidBrush(Theme.Muted)) {
      g.DrawString(grade, letter, accentBrush, 12, 8);
      g.DrawString("TIER", small, accentBrush, 48, 21);
      // For example, 4.567 is shown as "4.57".
      g.DrawString(average == null ? "—" : average.Value.ToString("0.00"), value, ink, 103, 16);
      // With no data the label is "no data" whatever the patch flag says.
      g.DrawString(average == null ? "no data" : previousPatch ? "prev patch" : "avg", small, muted, 155, 21);
    }
    g.Restore(state);
  }
}

// Checks that badges follow the same hero cards as the game
public static class HeroOrderTests {
  public static int Run() {
    int count = 0;
    // Throws on the first failing check and otherwise counts the checks that passed.
    Action<bool, string> claims = delegate(bool ok, string name) {
      if (!ok) throw new Exception("Hero order test: " + name);
      count++;
    };
    var s = new MatchState();
    s.Entities[2] = new Entity { Id = 2, Tags =
      new Dictionary<string, string> { {"CARDTYPE","PLAYER"}, {"PLAYER_ID","1"}, {"CONTROLLER","1"}
    }};
    Action<int, string, string, int> hero = (id, card, zone, pos) => {
      s.Entities[id] = new Entity { Id = id, CardId = card, Tags = new Dictionary<string, string> {
        { "CONTROLLER", "1" }, { "ZONE", zone }, { "ZONE_POSITION", pos.ToString() }
      }};
    };
    foreach (var name in new [] { "A", "B", "C", "D" }) s.Choices.Add(name);
    // the game's layout: hand positions follow the portraits left to right
    s.ChoicePositions["A"] = 1; s.ChoicePositions["B"] = 2;
    s.ChoicePositions["C"] = 3; s.ChoicePositions["D"] = 4;
    hero(101, "A", "HAND", 3); hero(102, "B", "HAND", 1);
    hero(103, "C", "HAND", 2); hero(104, "D", "HAND", 4);
    // Null means there is no earlier order; hand positions 3,1,2,4 for A,B,C,D give B,C,A,D.
    var positions = HeroChoices.Order(s, null);
    claims(string.Join(",", positions) == "B,C,A,D", "live hand positions decide the order while all heroes are in hand");
    // a hero mid-animation is not in a known zone: badges must not reshuffle around it
    hero(103, "C", "SETASIDE", 0);
    // The previous result is passed in, so C's unknown zone must not change the order.
    claims(string.Join(",", HeroChoices.Order(s, positions)) == "B,C,A,D", "order held while a hero is mid-animation");
    // after the pick, the panels slide left: badges follow the same cards, not a list order
    hero(103, "C", "HAND", 2); hero(101, "A", "PLAY", 0); hero(104, "D", "HAND", 3);
    claims(string.Join(",", HeroChoices.Order(s, positions)) == "B,C,A,D", "badges stay above the same heroes after the pick");
    // a reroll brings a new hero, which follows the game's order
    hero(101, "A", "HAND", 3); hero(104, "D", "SETASIDE", 0);
    s.Choices.Remove("D"); s.Choices.Add("E");
    hero(105, "E", "HAND", 4);
    // E takes D's slot, at hand position 4, after the earlier positions.
    claims(string.Join(",", HeroChoices.Order(s, positions)) == "B,C,A,E", "reroll re-sorts with the new hero");
    // Returns 4 when every check passes.
    return count;
  }
}

}
