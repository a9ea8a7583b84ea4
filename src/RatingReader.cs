using System;
using System.Collections.Generic;

namespace TavernLens
{
    public class RatingReader : IDisposable
    {
        public bool Selecting;
        public RatingReader(Main main) { }
        public void Tick(IntPtr game, bool lobbyInFront) { }
        public void ResetConfirmation() { }
        public void Dispose() { }
        public static int? Locate(IEnumerable<OcrBlock> blocks) { return null; }
        public static int? Parse(IEnumerable<string> lines) { return null; }
        public static string DetectMode(IEnumerable<string> lines) { return null; }
        public static string Signed(int value) { return value > 0 ? "+" + value : value.ToString(); }
    }
}
