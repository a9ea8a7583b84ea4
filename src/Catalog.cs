/*
 * Loads the cached card, ranking, patch and refresh-status files once at construction, falling
 * back to empty defaults, and indexes the cards by id and by database id for lookups. The Duos
 * flag then selects which rankings Meta, Freshness and the freshness checks use, and whether
 * Duos-only cards are offered. Build guides always read the solo rankings. Adopt lets a newly
 * loaded catalog hand its data to one already in use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
        public CardData Cards;
        public Meta SoloMeta, DuosMeta;
        public PatchNote Patch;
        public RefreshStatus Status;
        public bool Duos;
        Dictionary<string, Card> byId = new Dictionary<string, Card>();
        Dictionary<int, Card> byDbf = new Dictionary<int, Card>();

        public Catalog()
        {
            Cards = Store.Read("cards.json", new CardData());
            SoloMeta = Store.Read("meta-solo.json", new Meta());
            DuosMeta = Store.Read("meta-duos.json", new Meta());
            Patch = Store.Read("patch.json", new PatchNote());
            Status = Store.Read("status.json", new RefreshStatus());
            StatisticsCredit.Apply(SoloMeta);
            StatisticsCredit.Apply(DuosMeta);
            // A later card with the same id or dbfId replaces an earlier one in the index.
            foreach (var c in Cards.cards) { byId[c.id] = c; byDbf[c.dbfId] = c; }
        }

        public Meta Meta { get { return Duos ? DuosMeta : SoloMeta; } }
        public Meta BuildMeta { get { return SoloMeta; } }
        public string Freshness
        {
            get
            {
                if (Cards.cards.Count == 0) return "No card data cached yet · refresh web data";
                // Example: rankings of build 100 against cards of build 101 read "previous patch
                // (build 100)", while the same build retrieved more than a day ago reads "out of
                // date".
                return "Card build " + Cards.build + " · " + (Duos ? "Duos" : "Solo") + " rankings " + (Meta.heroes.Count == 0 ? "unavailable"
                    : "retrieved " + Age(Meta.updatedAt) + (MetaFresh ? "" : Meta.build != Cards.build ? " · previous patch (build " + Meta.build + ")" : " · out of date")
                    + (Meta.sourceAge == "" ? "" : " · source: " + Meta.sourceAge));
            }
        }
        /// <summary>Rankings for the current card build, retrieved within the last day.</summary>
        public bool MetaFresh { get { return Meta.build == Cards.build && MetaRecent; } }
        /// <summary>
        /// A timestamp that does not parse counts as not recent, so MetaFresh is false as well.
        /// </summary>
        public bool MetaRecent { get { DateTime t; return Updated(Meta.updatedAt, out t) && DateTime.UtcNow - t < TimeSpan.FromHours(24); } }

        /// <summary>
        /// Cards of a tribe outside the current ten-type roster (Naga) are never offered; Duos-only
        /// cards only in Duos. "ALL" and neutral cards count as in the roster.
        /// </summary>
        public bool Available(Card card)
        {
            if (card == null || card.duosOnly && !Duos) return false;
            // A tribe such as "BEAST/MURLOC" is split, and each part must be empty, ALL, or start
            // with the upper-case form of a LobbyTribes name; a single part outside the roster
            // rejects the card.
            return card.tribe.Split('/').Select(t => t.Trim()).All(t => t == "" || t == "ALL" || LobbyTribes.Names.Any(n => t.StartsWith(n.ToUpperInvariant())));
        }
        public Card Get(string id) { Card c; return id != null && byId.TryGetValue(id, out c) ? c : null; }
        /// <summary>
        /// An unknown id falls back to the id itself, and a null id to an empty string.
        /// </summary>
        public string Name(string id) { var c = Get(id); return c == null ? id ?? "" : c.name; }
        /// <summary>
        /// A golden card names its normal version by dbfId in normal; any other id comes back
        /// unchanged.
        /// </summary>
        public string BaseId(string id) { var c = Get(id); Card n; return c != null && c.normal > 0 && byDbf.TryGetValue(c.normal, out n) ? n.id : id; }
        public Card Golden(string id)
        {
            var c = Get(id); Card g;
            if (c == null) return null;
            // A card with a normal link is already the golden one; otherwise premium points to the
            // golden version, and the result is null when that card is missing.
            if (c.normal > 0) return c;
            return c.premium > 0 && byDbf.TryGetValue(c.premium, out g) ? g : null;
        }
        public string DescribeMeta(Meta meta)
        {
            if (meta.heroes.Count == 0 && meta.comps.Count == 0) return "Statistics not cached yet";
            return meta.source + " · build " + meta.build + " · retrieved " + Age(meta.updatedAt) + (meta.sourceAge == "" ? "" : " · " + meta.sourceAge) + (meta.scope == "" ? "" : " · " + meta.scope);
        }
        /// <summary>Takes over the other catalog's data; the Duos flag stays as it is.</summary>
        public void Adopt(Catalog other)
        {
            Cards = other.Cards; SoloMeta = other.SoloMeta; DuosMeta = other.DuosMeta; Patch = other.Patch; Status = other.Status;
            // The index dictionaries become shared with the other catalog rather than copied.
            byId = other.byId; byDbf = other.byDbf;
        }

        static bool Updated(string when, out DateTime t) { return DateTime.TryParse(when, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t); }
        static string Age(string when)
        {
            DateTime t;
            if (!Updated(when, out t)) return "of unknown age";
            var hours = (DateTime.UtcNow - t).TotalHours;
            // Example: 0.5 h gives "within the hour", 30 h gives "30 h ago" and 50 h gives "2 days
            // ago"; fractions are truncated.
            return hours < 1 ? "within the hour" : hours < 48 ? (int)hours + " h ago" : (int)(hours / 24) + " days ago";
        }
    }
}
