using System.Collections.Generic;

namespace TavernLens
{
    public enum ChipKind { BloodGem, Spell, Deity, Beetle, Tavern, Elemental, Undead, TavernBeast, TavernDemon, TavernDragon, TavernMech, TavernMurloc, TavernNaga, TavernPirate, TavernQuilboar, TavernUndead, TavernMultiRace, TavernLowTier, Whelp, Volumizer, Haunted, DeepBlue, Beast, ElementalBonus }

    public class BuffValues
    {
        public bool GemActive;
        public int GemAttack, GemHealth, SpellAttack, SpellHealth, DeityAttack, DeityHealth, BeetleAttack, BeetleHealth, TavernAttack, TavernHealth, ElementalAttack, ElementalHealth, UndeadAttack;
        public static BuffValues Read(MatchState state) { return new BuffValues(); }
        public List<KeyValuePair<ChipKind, string>> ActiveChips() { return new List<KeyValuePair<ChipKind, string>>(); }
    }
}
