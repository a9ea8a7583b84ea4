/*
 * Sizes a panel from a row count, heading width and game window, and ranks tier letters; the two
 * small classes hold an offset and a before/after rating pair.
 */
using System;
using System.Linq;

namespace TavernLens
{
    public class PanelOffset { public int X, Y; }

    public class RatingChange { public int Before, After; public int Delta { get { return After - Before; } } }
    public static class HistoryLayout
    {
        public static System.Drawing.Size Measure(int count, int headingWidth, System.Drawing.Rectangle game)
        {
            // Width is the larger of the heading-based and count-based widths, capped at window
            // width minus 40 (never below 100); e.g. count 3, heading 100, window 1000 gives
            // max(124, 356) = 356, then slot = (356 - 20) / 3.
            int limit=Math.Max(100, game.Width-40), w = Math.Min(limit, Math.Max(Math.Min(headingWidth+24,420), Math.Max(220,count*112+20)));
            // Continuing: slot = 112, so height = 40 + ceil(106.8) + 8 = 155. Zero rows gives 64.
            int slot = Math.Min(112,(w-20)/Math.Max(1,count)); return new System.Drawing.Size(w,count==0?64:40+(int)Math.Ceiling(slot*310f/325f)+8);
        }
    }

    public static class TierOrder
    {
        public static int Rank(string value) { var i=Array.IndexOf(new[]{"S","A","B","C","D","F"},value); return i<0?99:i; }
    }
}
