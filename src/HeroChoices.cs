using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace TavernLens
{
    /// <summary>
    /// One HeroBadge above each offered hero during hero selection, in the game's left-to-right
    /// order, with the hero's grade and average placement from the rankings ladder.
    /// </summary>
    public class HeroChoices : IDisposable
    {
        readonly Main main;
        readonly List<HeroBadge> badges = new List<HeroBadge>();
        List<string> order;

        public HeroChoices(Main m) { main = m; }

        public void Follow(Rectangle game)
        {
            var s = main.State;
            if (!s.Battlegrounds || s.Complete || s.Phase != "Hero selection" || s.Choices.Count == 0) { order = null; Hide(); return; }
            order = Order(s, order);
            // Rankings count when they are for this card build or recent; recent ones of an older
            // build are marked "prev patch".
            bool usable = main.Catalog.MetaFresh || main.Catalog.MetaRecent, previous = !main.Catalog.MetaFresh;
            var ladder = main.Catalog.Meta.heroes;
            while (badges.Count < order.Count) badges.Add(new HeroBadge());
            for (int i = 0; i < badges.Count; i++)
            {
                if (i >= order.Count) { badges[i].Hide(); continue; }
                var rank = usable ? ladder.FirstOrDefault(h => h.id == BaseHero(order[i])) : null;
                badges[i].Set(main.Catalog.Name(order[i]), Grade(rank, ladder), rank == null ? (double?)null : rank.avg, previous);
                badges[i].Place(BadgeBounds(game, i, order.Count));
            }
        }

        public void Hide() { foreach (var b in badges) b.Hide(); }
        public void Dispose() { foreach (var b in badges) b.Dispose(); badges.Clear(); }

        // Skins carry a suffix after the hero's own id: TB_BaconShop_HERO_70_SKIN_I is hero 70.
        public static string BaseHero(string id) { return id == null ? null : Regex.Replace(id, "_SKIN_.*$", ""); }

        // The live ZONE_POSITION of the hero card in the local player's hand, else its offered
        // position.
        public static int Position(MatchState state, string id)
        {
            var card = InHand(state, id);
            int offered;
            return card != null ? card.N("ZONE_POSITION") : state.ChoicePositions.TryGetValue(id, out offered) ? offered : 0;
        }

        static Entity InHand(MatchState state, string id)
        {
            return state.Entities.Values.FirstOrDefault(e => e.CardId == id && e.S("ZONE") == "HAND" && e.N("CONTROLLER") == state.Controller);
        }

        // While every offered hero sits in the hand, the hand positions decide the order. While one
        // is mid-animation or picked, the previous order of the same heroes is kept, so the badges
        // stay above the same cards; a new hero (reroll) sorts again.
        public static List<string> Order(MatchState state, List<string> previous)
        {
            if (previous != null && previous.Count == state.Choices.Count && state.Choices.All(previous.Contains)
                && state.Choices.Any(id => InHand(state, id) == null)) return previous;
            return state.Choices.OrderBy(id => Position(state, id)).ToList();
        }

        // Grades by place in the ladder ordered by average placement: the best 15% S, then A to
        // 40%, B to 65%, C to 85%, D below. A hero not in the ladder gets no grade.
        public static string Grade(HeroRank hero, List<HeroRank> ladder)
        {
            if (hero == null) return "—";
            var sorted = ladder.OrderBy(h => h.avg).ToList();
            int index = sorted.FindIndex(h => h.id == hero.id);
            if (index < 0) return "—";
            double place = index / (double)Math.Max(1, sorted.Count - 1);
            return place <= .15 ? "S" : place <= .4 ? "A" : place <= .65 ? "B" : place <= .85 ? "C" : "D";
        }

        // Heroes are offered across the middle of a 4:3 play area centred in the client, a quarter
        // of its width apart; each badge sits above its portrait, sized with the client height.
        public static Rectangle BadgeBounds(Rectangle game, int index, int count)
        {
            double area = game.Height * 4.0 / 3.0, spacing = Math.Min(area * .24, game.Width / (double)Math.Max(1, count));
            int w = Math.Min((int)(218 * game.Height / 1080.0), (int)spacing - 8), h = w * 54 / 218;
            double centre = game.X + game.Width / 2.0 + (index - (count - 1) / 2.0) * spacing;
            return new Rectangle((int)(centre - w / 2.0), game.Y + (int)(game.Height * .12), w, h);
        }
    }
}
