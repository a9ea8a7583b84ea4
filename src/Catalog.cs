using System;
using System.Collections.Generic;
using System.Linq;

namespace TavernLens
{
    public class CardData { public List<Card> cards = new List<Card>(); public string build = "", updatedAt = ""; }
    public class PatchNote { public string title = "", url = ""; }
    public class RefreshStatus { public List<string> errors = new List<string>(); }

    /// <summary>
    /// Cards, rankings and build guides as cached in Store.Data by src/update-data.cjs.
    /// </summary>
    public class Catalog
    {
        public CardData Cards = new CardData();
        public Meta SoloMeta = new Meta(), DuosMeta = new Meta();
        public PatchNote Patch = new PatchNote();
        public RefreshStatus Status = new RefreshStatus();
        public bool Duos;
        public Meta Meta { get { return Duos ? DuosMeta : SoloMeta; } }
        public Meta BuildMeta { get { return SoloMeta; } }
        public string Freshness { get { return ""; } }
        public bool MetaFresh { get { return false; } }
        public bool MetaRecent { get { return false; } }
        public bool Available(Card card) { return card != null; }
        public Card Get(string id) { return Cards.cards.FirstOrDefault(c => c.id == id); }
        public string Name(string id) { var c = Get(id); return c == null ? id ?? "" : c.name; }
        public string BaseId(string id) { return id; }
        public Card Golden(string id) { return null; }
        public string DescribeMeta(Meta meta) { return ""; }
        public void Adopt(Catalog other) { }
    }
}
