/*
 * Turns a captured fight into win, draw and loss odds. Run first asks Withhold whether the fight
 * can be simulated. If it can, Battle and Board build the input dictionaries, which are serialized
 * and handed to a Node script off the calling thread, and the parsed reply becomes Result. Result
 * and Busy are shared with callers: Result is replaced with a "running" entry when a run starts,
 * and Busy is cleared in a finally block whatever happens. Any reason to withhold becomes an Odds
 * whose reason Explain turns into a status line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TavernLens
{
    /// <summary>
    /// Combat odds from the Firestone simulator: simulator/run.cjs runs under runtime/node.exe on
    /// one fight, with the cards of the cached card feed, and Result holds the outcome.
    /// </summary>
    public class CombatRunner
    {
        // The runner stops simulating after 5 s; this also covers starting Node and loading cards.
        const int TimeoutMs = 20000;
        // Hero tags for state the battle input does not carry.
        static readonly string[] Unsupported = { "BACON_HERO_QUEST_REWARD_DATABASE_ID", "BACON_HERO_HEROPOWER_QUEST_REWARD_DATABASE_ID", "QUEST", "SECRET" };
        /// <summary>
        /// Both compatibility.json and the installed simulator package are looked up under this
        /// folder in the install root.
        /// </summary>
        static readonly string Folder = Path.Combine(Store.Root, "simulator");

        public Odds Result = new Odds();
        public bool Busy;

        /// <summary>
        /// Prefers the version in the installed simulator package, then the one in
        /// compatibility.json; a missing file or bad JSON gives an empty string.
        /// </summary>
        public static string InstalledVersion
        {
            get
            {
                try
                {
                    var package = Path.Combine(Folder, "node_modules", "@firestone-hs", "simulate-bgs-battle", "package.json");
                    if (File.Exists(package)) return (string)Store.Json().Deserialize<Dictionary<string, object>>(File.ReadAllText(package))["version"];
                    return Store.Json().Deserialize<Compatibility>(File.ReadAllText(Path.Combine(Folder, "compatibility.json"))).version;
                }
                catch { return ""; }
            }
        }

        public static string Explain(string reason)
        {
            switch (reason)
            {
                case "untested-build": return "Odds withheld · card build not yet tested with the simulator";
                case "unknown-card": return "Odds withheld · a minion is missing from the card data";
                case "unsupported-state": return "Odds withheld · quest or secret state the simulator does not take";
                case "timeout": return "Odds withheld · the simulation timed out";
                case "failed": return "Odds withheld · the simulator could not run";
                // Unknown reasons are returned unchanged, so a caller can tell whether a reason
                // was explained by comparing the two strings.
                default: return reason;
            }
        }

        public async Task Run(FightSnapshot fight)
        {
            Busy = true;
            Result = new Odds { key = fight.Key, status = "running" };
            try
            {
                // The card file is re-read on each run, so the build that is checked and the cards
                // that are described come from the same snapshot.
                var cards = Store.Read("cards.json", new CardData());
                var reason = Withhold(fight, cards);
                var input = reason == null ? Store.Json().Serialize(Battle(fight, cards)) : null;
                var odds = reason == null ? await Task.Run(() => Simulate(input)) : new Odds { reason = reason };
                odds.key = fight.Key;
                // A withheld result carries only a reason, so an Odds that still has no status at
                // this point is marked withheld, while a simulated one already reads "estimate".
                if (odds.status == "") odds.status = "withheld";
                Result = odds;
            }
            finally { Busy = false; }
        }

        static string Withhold(FightSnapshot fight, CardData cards)
        {
            Compatibility tested = null;
            try { tested = Store.Json().Deserialize<Compatibility>(File.ReadAllText(Path.Combine(Folder, "compatibility.json"))); } catch { }
            // A missing or unreadable compatibility file, or one that does not list the current
            // card build, withholds odds before any other check runs.
            if (tested == null || tested.testedCardBuilds == null || !tested.testedCardBuilds.Contains(cards.build)) return "untested-build";
            var partners = new[] { fight.FriendlyPartner, fight.EnemyPartner }.Where(p => p != null).ToList();
            var minions = fight.Friendly.Concat(fight.Enemy).Concat(partners.SelectMany(p => p.Board)).ToList();
            // Minion later calls First on this card list, which would throw for a missing id, so
            // this check must stay ahead of it.
            if (minions.Any(m => cards.cards.All(c => c.id != m.CardId))) return "unknown-card";
            var heroes = new[] { fight.FriendlyHero, fight.EnemyHero }.Concat(partners.Select(p => p.Hero)).Where(h => h != null);
            if (heroes.Concat(minions).Any(e => Unsupported.Any(t => e.N(t) != 0))) return "unsupported-state";
            return null;
        }

        /// <summary>
        /// The simulator's battle input. In Duos a side whose partner entered first fights with
        /// the partner's warband first.
        /// </summary>
        static object Battle(FightSnapshot fight, CardData cards)
        {
            var battle = new Dictionary<string, object> { { "gameState", new Dictionary<string, object> { { "currentTurn", fight.Turn } } } };
            var friendly = Board(fight.FriendlyHero, fight.Friendly, cards);
            var enemy = Board(fight.EnemyHero, fight.Enemy, cards);
            var friendlyPartner = fight.FriendlyPartner == null ? null : Board(fight.FriendlyPartner.Hero, fight.FriendlyPartner.Board, cards);
            var enemyPartner = fight.EnemyPartner == null ? null : Board(fight.EnemyPartner.Hero, fight.EnemyPartner.Board, cards);
            // Example: with a friendly partner and FriendlyFirst false, playerBoard is the
            // partner's warband and playerTeammateBoard is the player's own; without a partner, no
            // teammate key is written.
            bool friendlySwap = friendlyPartner != null && !fight.FriendlyFirst, enemySwap = enemyPartner != null && !fight.EnemyFirst;
            battle["playerBoard"] = friendlySwap ? friendlyPartner : friendly;
            battle["opponentBoard"] = enemySwap ? enemyPartner : enemy;
            if (friendlyPartner != null) battle["playerTeammateBoard"] = friendlySwap ? friendly : friendlyPartner;
            if (enemyPartner != null) battle["opponentTeammateBoard"] = enemySwap ? enemy : enemyPartner;
            return battle;
        }

        static Dictionary<string, object> Board(Entity hero, List<Entity> minions, CardData cards)
        {
            // Example: HEALTH 30, DAMAGE 12 and ARMOR 5 give hpLeft 23; with no hero, 30 health
            // and tier 1 are assumed, and a tech level of 0 is raised to 1.
            var player = new Dictionary<string, object> {
                { "cardId", hero == null ? "" : hero.CardId },
                // Armour counts towards the health a lethal hit must take.
                { "hpLeft", hero == null ? 30 : hero.N("HEALTH") - hero.N("DAMAGE") + hero.N("ARMOR") },
                { "tavernTier", hero == null ? 1 : Math.Max(1, hero.N("PLAYER_TECH_LEVEL")) },
                { "heroPowers", new object[0] }, { "questEntities", new object[0] } };
            return new Dictionary<string, object> { { "player", player }, { "board", minions.Select(m => Minion(m, cards)).ToList() } };
        }

        static Dictionary<string, object> Minion(Entity m, CardData cards)
        {
            // A golden minion logged under its normal id takes the golden card's id.
            var card = cards.cards.First(c => c.id == m.CardId);
            // Ids are swapped only when PREMIUM equals 1 and the card has a premium link; if the
            // golden card is not in the feed, the logged id is sent.
            var golden = m.N("PREMIUM") == 1 && card.premium > 0 ? cards.cards.FirstOrDefault(c => c.dbfId == card.premium) : null;
            // Current health subtracts DAMAGE from HEALTH, while maxHealth keeps the full HEALTH;
            // each keyword flag is true for any non-zero tag.
            return new Dictionary<string, object> {
                { "entityId", m.Id }, { "cardId", golden != null ? golden.id : m.CardId },
                { "attack", m.N("ATK") }, { "health", m.N("HEALTH") - m.N("DAMAGE") }, { "maxHealth", m.N("HEALTH") },
                { "taunt", m.N("TAUNT") != 0 }, { "divineShield", m.N("DIVINE_SHIELD") != 0 }, { "reborn", m.N("REBORN") != 0 },
                { "windfury", m.N("WINDFURY") != 0 }, { "venomous", m.N("VENOMOUS") != 0 }, { "poisonous", m.N("POISONOUS") != 0 },
                { "stealth", m.N("STEALTH") != 0 } };
        }

        static Odds Simulate(string input)
        {
            try
            {
                // The quoted cards file path is the script's argument and the battle JSON is its
                // input; a null output is treated as the time limit being reached.
                var output = Store.Node(Path.Combine("simulator", "run.cjs"), "\"" + Path.Combine(Store.Data, "cards.json") + "\"", input, TimeoutMs);
                if (output == null) return new Odds { reason = "timeout" };
                var r = Store.Json().Deserialize<Dictionary<string, object>>(output);
                // Each figure is a value from the reply converted to double; a missing key or a
                // non-numeric value throws and ends as "failed".
                Func<string, double> percent = k => Convert.ToDouble(r[k]);
                return new Odds { status = "estimate", win = percent("won"), draw = percent("tied"), loss = percent("lost"), winLethal = percent("wonLethal"), lossLethal = percent("lostLethal") };
            }
            catch { return new Odds { reason = "failed" }; }
        }
    }
}
