using System;
using System.Collections.Generic;
using System.Drawing;

namespace TavernLens
{
    public class HeroChoices : IDisposable
    {
        public HeroChoices(Main main) { }
        public void Follow(Rectangle game) { }
        public void Hide() { }
        public void Dispose() { }
        public static string BaseHero(string id) { return id; }
        public static int Position(MatchState state, string id) { return 0; }
        public static List<string> Order(MatchState state, List<string> previous) { return new List<string>(); }
        public static string Grade(HeroRank hero, List<HeroRank> ladder) { return "—"; }
        public static Rectangle BadgeBounds(Rectangle game, int index, int count) { return Rectangle.Empty; }
    }
}
