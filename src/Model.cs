using System;
using System.Collections.Generic;
using System.Linq;

namespace TavernLens
{
    /// <summary>
    /// One game entity as the log describes it. Tag values are kept as the log wrote them.
    /// </summary>
    public class Entity
    {
        public int Id;
        public string CardId;
        public Dictionary<string, string> Tags = new Dictionary<string, string>();
        public int N(string tag) { string v; int n; return Tags.TryGetValue(tag, out v) && int.TryParse(v, out n) ? n : 0; }
        public string S(string tag) { string v; return Tags.TryGetValue(tag, out v) ? v ?? "" : ""; }
        public Entity Copy() { return new Entity { Id = Id, CardId = CardId, Tags = new Dictionary<string, string>(Tags) }; }
    }

    /// <summary>
    /// A Duos partner's warband as revealed in the fight.
    /// </summary>
    public class PartnerBoard
    {
        public int PlayerId;
        public Entity Hero;
        public List<Entity> Board = new List<Entity>();
    }

    /// <summary>
    /// Copies of both warbands at the opening of one fight.
    /// </summary>
    public class FightSnapshot
    {
        public string MatchKey, Key, HeroId, Stage;
        public int Turn, OpponentId;
        public List<Entity> Enemy = new List<Entity>(), Friendly = new List<Entity>();
        public Entity FriendlyHero, EnemyHero;
        public PartnerBoard FriendlyPartner, EnemyPartner;
        public bool FriendlyFirst, EnemyFirst;
    }

    /// <summary>
    /// Combat odds for one fight: "running" while the simulator works, "estimate" when finished;
    /// a withheld or failed run leaves the figures null and says why in reason.
    /// </summary>
    public class Odds
    {
        public string key = "", status = "", reason = "";
        public double? win, draw, loss, winLethal, lossLethal;
    }

    public class Card
    {
        public string id, name = "", text = "", tribe = "", type = "";
        public bool pool, spell, hero, duosOnly;
        public int tier, attack, health, dbfId, premium, normal;
    }

    public class HeroRank
    {
        public string id, name = "";
        public int rank, games;
        public double avg, pick;
    }

    public class Comp
    {
        public string name = "", tier = "", notes, detailError;
        public double avg, top4, first;
        public int games;
        public List<string> core = new List<string>(), addons = new List<string>();
        public bool unranked;
    }

    public class Meta
    {
        public List<HeroRank> heroes = new List<HeroRank>();
        public List<Comp> comps = new List<Comp>();
        public string source = "", url = "", retrievalUrl = "", build = "", scope = "", updatedAt = "", sourceAge = "";
    }

    /// <summary>
    /// A composition paired with how much of it the board holds.
    /// </summary>
    public class CompOverlap<TComp, TOverlap>
    {
        public readonly TComp Comp; public readonly TOverlap Overlap;
        public CompOverlap(TComp comp, TOverlap overlap) { Comp = comp; Overlap = overlap; }
    }
}
