/*
 * Checks BuffValues against a hand-built match and returns how many checks passed; the first
 * failed check throws an exception carrying its label, so a caller sees either a count or the
 * failing case.
 */
using System;
using System.Collections.Generic;

namespace TavernLens
{
    public static class BuffTests
    {
        public static int Run()
        {
            var n = 0;
            Action<bool, string> ok = (b, s) => { if (!b) throw new Exception("Buff test: " + s); n++; };
            var m = new MatchState();
            // The elemental attack tag is set to 0, so it must not produce a chip; with only gem
            // and undead moved, exactly two chips are expected.
            m.Entities[2] = new Entity { Id = 2, Tags = new Dictionary<string, string> { {"CARDTYPE","PLAYER"},
                {"BACON_BLOODGEMBUFFATKVALUE","3"}, {"BACON_BLOODGEMBUFFHEALTHVALUE","2"}, {"BACON_ELEMENTAL_BUFFATKVALUE","0"}, {"BACON_UNDEAD_ATTACK_BONUS","4"} } };
            var v = BuffValues.Read(m);
            ok(v.GemActive && v.GemAttack == 3 && v.GemHealth == 2 && v.UndeadAttack == 4, "counters read from the player's tags");
            var chips = v.ActiveChips();
            ok(chips.Count == 2 && chips[0].Key == ChipKind.BloodGem && chips[0].Value == "+3/+2" && chips[1].Value == "+4", "chips only for moved counters");
            ok(!BuffValues.Read(new MatchState()).GemActive && BuffValues.Read(new MatchState()).ActiveChips().Count == 0, "no player, no chips");
            return n;
        }
    }
}
