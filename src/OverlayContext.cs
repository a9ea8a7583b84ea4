/*
 * Builds the overlay's ribbon rows from the observed match state as a series of sections, each
 * opened by a heading row: match context, shop watch, board directions, hero power and seasonal
 * effects, observed counters and opponent tavern history. Data is read from Main's State, Catalog,
 * Settings and Overlay, and a new row list is built on each call. Watched is the filter for the
 * shop section, matching a card against pinned cards, pinned tribes and the core of the pinned
 * build.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TavernLens
{
    public static class OverlayContext
    {
        public static bool Watched(Main m, string id)
        {
            var c = m.Catalog.Get(id);
            // Because && binds tighter than ||, an unknown card only skips the tribe test; the
            // base-id pin and pinned-build checks still run.
            return m.Settings.PinnedCards.Contains(m.Catalog.BaseId(id)) || c != null && c.tribe.Split('/').Any(t => m.Settings.PinnedTribes.Contains(t.Trim())) ||
                m.Catalog.BuildMeta.comps.Any(x => x.name == m.Overlay.Pinned && x.core.Contains(m.Catalog.BaseId(id)));
        }
        public static List<RibbonRow> Rows(Main m)
        {
            var rows = new List<RibbonRow>(); var s = m.State;
            rows.Add(new RibbonRow { Title = "Match context", Heading = true });
            // Before the match starts or once it is complete, only the heading and the waiting row
            // are returned, and every later section is left out.
            if (!s.Started || s.Complete) { rows.Add(new RibbonRow { Title = "Waiting for your next match", Caption = "No previous rounds are reloaded." }); return rows; }
            var hero = s.Hero;
            var rank = hero == null ? null : m.Catalog.Meta.heroes.FirstOrDefault(h => h.id == hero.CardId);
            if (hero != null) rows.Add(new RibbonRow { Title = m.Catalog.Name(hero.CardId), CardId = hero.CardId, Caption = rank == null ? "Hero statistics unavailable" : "Global avg " + rank.avg.ToString("0.00") + " · " + rank.games + " games" });
            rows.Add(new RibbonRow { Title = "Turn " + s.Turn + " · " + s.Phase, Caption = "Tavern " + (s.Player == null ? "unknown" : s.Player.N("PLAYER_TECH_LEVEL").ToString()) + " · observed state" });
            rows.Add(new RibbonRow { Title = "Shop watch", Heading = true });
            var dummy = s.Dummy;
            // Shop minions are read from the board of the controller that owns the Dummy entity;
            // with no Dummy, or outside the Recruit phase, nothing is listed and the fallback row
            // appears.
            var live = dummy == null ? new List<Entity>() : s.Board(dummy.N("CONTROLLER"));
            var shop = s.Phase == "Recruit" ? live.Where(c => Watched(m, c.CardId)).ToList() : new List<Entity>();
            foreach (var c in shop) rows.Add(new RibbonRow { Title = "★ " + m.Catalog.Name(c.CardId), CardId = c.CardId, Caption = "Observed shop match · pinned card / tribe / build" });
            if (shop.Count == 0) rows.Add(new RibbonRow { Title = "No observed shop matches", Caption = "Right-click a minion to watch its card or tribe." });
            rows.Add(new RibbonRow { Title = "Board directions", Heading = true });
            // The player's board is reduced to a set of base ids, so variants match core ids and
            // duplicate copies count once.
            var board = new HashSet<string>(s.Board(s.Controller).Select(e => m.Catalog.BaseId(e.CardId)));
            IEnumerable<CompOverlap<Comp, int>> scored = m.Catalog.BuildMeta.comps.Select(c => new CompOverlap<Comp, int>(c, c.core.Count(id => board.Contains(id))));
            // Keeps at most three comps owning at least one core piece, highest first; overlaps 2,
            // 0, 4, 1 yield 4, 2, 1, and ties keep catalog order.
            var overlap = scored.Where(c => c.Overlap > 0).OrderByDescending(c => c.Overlap).Take(3);
            foreach (var e in overlap)
            {
                var comp = e.Comp;
                // The closure captures the loop-local comp, so each row opens its own build.
                rows.Add(new RibbonRow {Title = comp.name, Caption = e.Overlap+" / "+comp.core.Count+" core pieces owned · not win odds", Click = () => m.Overlay.Guide.OpenBuild(comp.name)});
            }
            rows.Add(new RibbonRow { Title = "Hero power / seasonal effects", Heading = true });
            // Selects carded entities in PLAY or SECRET owned by the player, or anomalies from any
            // controller, whose type is a hero power, trinket, anomaly or quest type, or that have
            // a positive QUEST tag.
            foreach (var p in s.Entities.Values.Where(e => !string.IsNullOrEmpty(e.CardId) && (e.S("ZONE")=="PLAY"||e.S("ZONE")=="SECRET") && (e.N("CONTROLLER")==s.Controller || e.S("CARDTYPE")=="BATTLEGROUND_ANOMALY") && (new[]{"HERO_POWER","BATTLEGROUND_TRINKET","BATTLEGROUND_ANOMALY","QUEST","QUEST_REWARD"}.Contains(e.S("CARDTYPE")) || e.N("QUEST")>0)))
            {
                var c = m.Catalog.Get(p.CardId);
                rows.Add(new RibbonRow { Title = m.Catalog.Name(p.CardId), CardId = p.CardId, Caption = c==null?"Card details unavailable":c.text });
            }
            rows.Add(new RibbonRow { Title = "Observed counters", Heading = true });
            if (s.Player != null)
            {
                var tags = new Dictionary<string, string> { {"BACON_BLOODGEMBUFFATKVALUE","Blood Gem attack bonus"}, {"BACON_BLOODGEMBUFFHEALTHVALUE","Blood Gem health bonus"}, {"BACON_UNDEAD_ATTACK_BONUS","Undead attack bonus"}, {"BACON_ETERNAL_KNIGHTS_DEAD_THIS_GAME","Eternal Knights died"}, {"NUM_SPELLS_PLAYED_THIS_GAME","Spells cast"}, {"BACON_TAVERN_SPELLS_CAST_THIS_GAME","Tavern spells cast"}, {"BACON_GOLD_SPENT_THIS_GAME","Gold spent"} };
                // A counter row appears only when the player entity carries that tag.
                foreach (var t in tags) if (s.Player.Tags.ContainsKey(t.Key)) rows.Add(new RibbonRow { Title = t.Value, Caption = s.Player.N(t.Key).ToString() + " · observed log value" });
            }
            rows.Add(new RibbonRow { Title = "Opponent tavern history", Heading = true });
            foreach (var p in s.Lobby)
            {
                // History is looked up by the opponent's PLAYER_ID tag; visits at tier 2 on turn 3
                // and tier 3 on turn 5 render as "T2 @ turn 3 · T3 @ turn 5".
                var id = p.N("PLAYER_ID"); var h = s.TierHistory.TryGetValue(id, out var visits) ? visits : null;
                rows.Add(new RibbonRow { Title = m.Catalog.Name(p.CardId), Caption = (h == null ? "Tavern changes not observed" : string.Join(" · ", h.Select(v => "T" + v.Tier + " @ turn " + v.Turn))) + " · " + (p.Tags.ContainsKey("PLAYER_TRIPLES") ? p.N("PLAYER_TRIPLES") + " triples observed" : "triples unknown") });
            }
            return rows;
        }
    }
}
