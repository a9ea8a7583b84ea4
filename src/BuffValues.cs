/*
 * Turns the local player's buff tags into numbers and display chips. Read looks up every tag
 * listed for each ChipKind on the match's player, keeps all the figures in a private table, and
 * copies the common kinds into public fields. ActiveChips later formats only the kinds whose
 * figures are not all zero. A BuffValues is meant to come from Read, since only Read fills the
 * table that ActiveChips walks.
 */
using System.Collections.Generic;
using System.Linq;

namespace TavernLens
{
    /// <summary>
    /// The declaration order here sets the order in which chips are listed.
    /// </summary>
    public enum ChipKind { BloodGem, Spell, Deity, Beetle, Tavern, Elemental, Undead, TavernBeast, TavernDemon, TavernDragon, TavernMech, TavernMurloc, TavernNaga, TavernPirate, TavernQuilboar, TavernUndead, TavernMultiRace, TavernLowTier, Whelp, Volumizer, Haunted, DeepBlue, Beast, ElementalBonus }

    /// <summary>
    /// The match-wide buff counters as the local player's tags hold them: attack and health tag of
    /// each kind (undead attack only).
    /// </summary>
    public class BuffValues
    {
        /// <summary>
        /// Each kind lists its attack tag first and its health tag second, and Read and ActiveChips
        /// rely on that order; Undead has a single attack tag, so its array holds one figure.
        /// </summary>
        static readonly Dictionary<ChipKind, string[]> Tags = new Dictionary<ChipKind, string[]> {
            {ChipKind.BloodGem, new[] {"BACON_BLOODGEMBUFFATKVALUE", "BACON_BLOODGEMBUFFHEALTHVALUE"}},
            {ChipKind.Spell, new[] {"TAVERN_SPELL_ATTACK_INCREASE", "TAVERN_SPELL_HEALTH_INCREASE"}},
            {ChipKind.Deity, new[] {"BACON_DEITY_BUFFATKVALUE", "BACON_DEITY_BUFFHEALTHVALUE"}},
            {ChipKind.Beetle, new[] {"BACON_BEETLE_BUFFATKVALUE", "BACON_BEETLE_BUFFHEALTHVALUE"}},
            {ChipKind.Tavern, new[] {"BACON_TAVERN_BUFFATKVALUE", "BACON_TAVERN_BUFFHEALTHVALUE"}},
            {ChipKind.Elemental, new[] {"BACON_ELEMENTAL_BUFFATKVALUE", "BACON_ELEMENTAL_BUFFHEALTHVALUE"}},
            {ChipKind.Undead, new[] {"BACON_UNDEAD_ATTACK_BONUS"}},
            {ChipKind.TavernBeast, new[] {"BACON_TAVERN_BEAST_BUFFATKVALUE", "BACON_TAVERN_BEAST_BUFFHEALTHVALUE"}},
            {ChipKind.TavernDemon, new[] {"BACON_TAVERN_DEMON_BUFFATKVALUE", "BACON_TAVERN_DEMON_BUFFHEALTHVALUE"}},
            {ChipKind.TavernDragon, new[] {"BACON_TAVERN_DRAGON_BUFFATKVALUE", "BACON_TAVERN_DRAGON_BUFFHEALTHVALUE"}},
            {ChipKind.TavernMech, new[] {"BACON_TAVERN_MECH_BUFFATKVALUE", "BACON_TAVERN_MECH_BUFFHEALTHVALUE"}},
            {ChipKind.TavernMurloc, new[] {"BACON_TAVERN_MURLOC_BUFFATKVALUE", "BACON_TAVERN_MURLOC_BUFFHEALTHVALUE"}},
            {ChipKind.TavernNaga, new[] {"BACON_TAVERN_NAGA_BUFFATKVALUE", "BACON_TAVERN_NAGA_BUFFHEALTHVALUE"}},
            {ChipKind.TavernPirate, new[] {"BACON_TAVERN_PIRATE_BUFFATKVALUE", "BACON_TAVERN_PIRATE_BUFFHEALTHVALUE"}},
            {ChipKind.TavernQuilboar, new[] {"BACON_TAVERN_QUILBOAR_BUFFATKVALUE", "BACON_TAVERN_QUILBOAR_BUFFHEALTHVALUE"}},
            {ChipKind.TavernUndead, new[] {"BACON_TAVERN_UNDEAD_BUFFATKVALUE", "BACON_TAVERN_UNDEAD_BUFFHEALTHVALUE"}},
            {ChipKind.TavernMultiRace, new[] {"BACON_TAVERN_ALL_BUFFATKVALUE", "BACON_TAVERN_ALL_BUFFHEALTHVALUE"}},
            {ChipKind.TavernLowTier, new[] {"BACON_TAVERN_LOW_TIER_BUFFATKVALUE", "BACON_TAVERN_LOW_TIER_BUFFHEALTHVALUE"}},
            {ChipKind.Whelp, new[] {"BACON_WHELP_BUFFATKVALUE", "BACON_WHELP_BUFFHEALTHVALUE"}},
            {ChipKind.Volumizer, new[] {"BACON_VOLUMIZER_BUFFATKVALUE", "BACON_VOLUMIZER_BUFFHEALTHVALUE"}},
            {ChipKind.Haunted, new[] {"BACON_HAUNTED_CARAPACE_BUFFATKVALUE", "BACON_HAUNTED_CARAPACE_BUFFHEALTHVALUE"}},
            {ChipKind.DeepBlue, new[] {"BACON_DEEP_BLUE_BUFFATKVALUE", "BACON_DEEP_BLUE_BUFFHEALTHVALUE"}},
            {ChipKind.Beast, new[] {"BACON_BEAST_BUFFATKVALUE", "BACON_BEAST_BUFFHEALTHVALUE"}},
            {ChipKind.ElementalBonus, new[] {"BACON_ELEMENTAL_BONUS_BUFFATKVALUE", "BACON_ELEMENTAL_BONUS_BUFFHEALTHVALUE"}},
        };

        /// <summary>
        /// True when either blood gem figure is non-zero, even if the other one is zero.
        /// </summary>
        public bool GemActive;
        public int GemAttack, GemHealth, SpellAttack, SpellHealth, DeityAttack, DeityHealth, BeetleAttack, BeetleHealth, TavernAttack, TavernHealth, ElementalAttack, ElementalHealth, UndeadAttack;
        // Attack and health of every kind, as read.
        readonly Dictionary<ChipKind, int[]> values = new Dictionary<ChipKind, int[]>();

        /// <summary>
        /// With no player entity every figure is 0, so a fresh MatchState gives GemActive false and
        /// no chips.
        /// </summary>
        public static BuffValues Read(MatchState state)
        {
            var v = new BuffValues();
            var p = state.Player;
            // Each kind gets one figure per listed tag, in the order of the Tags map, so index 0
            // is attack and index 1 is health.
            foreach (var kind in Tags) v.values[kind.Key] = kind.Value.Select(t => p == null ? 0 : p.N(t)).ToArray();
            var gem = v.values[ChipKind.BloodGem]; var spell = v.values[ChipKind.Spell]; var deity = v.values[ChipKind.Deity];
            var beetle = v.values[ChipKind.Beetle]; var tavern = v.values[ChipKind.Tavern]; var elemental = v.values[ChipKind.Elemental];
            v.GemActive = gem.Any(n => n != 0);
            v.GemAttack = gem[0]; v.GemHealth = gem[1]; v.SpellAttack = spell[0]; v.SpellHealth = spell[1];
            v.DeityAttack = deity[0]; v.DeityHealth = deity[1]; v.BeetleAttack = beetle[0]; v.BeetleHealth = beetle[1];
            v.TavernAttack = tavern[0]; v.TavernHealth = tavern[1]; v.ElementalAttack = elemental[0]; v.ElementalHealth = elemental[1];
            // Undead has only one figure, so only index 0 exists to read.
            v.UndeadAttack = v.values[ChipKind.Undead][0];
            return v;
        }

        // A chip for each counter the match has moved off zero, as "+attack/+health" ("+attack" for
        // undead).
        public List<KeyValuePair<ChipKind, string>> ActiveChips()
        {
            // Chips are sorted by the enum's declared order, not by the order they were read. Each
            // figure gets a plus sign unless it is negative, so {3, 2} gives "+3/+2", {-1, 0}
            // gives "-1/+0" and undead {4} gives "+4".
            return values.Where(k => k.Value.Any(n => n != 0)).OrderBy(k => k.Key)
                .Select(k => new KeyValuePair<ChipKind, string>(k.Key, string.Join("/", k.Value.Select(n => (n < 0 ? "" : "+") + n))))
                .ToList();
        }
    }
}
