using System;
using System.Collections.Generic;

namespace TavernLens
{
    public static class GoldTests
    {
        public static int Run()
        {
            var n = 0;
            Action<bool, string> ok = (b, s) => { if (!b) throw new Exception("Gold test: " + s); n++; };
            var m = new MatchState { Mode = "GT_BATTLEGROUNDS", Started = true };
            m.E(1).Tags["TURN"] = "5";
            m.Entities[2] = new Entity { Id = 2, Tags = new Dictionary<string, string> { {"CARDTYPE","PLAYER"}, {"HERO_ENTITY","20"}, {"RESOURCES","7"}, {"RESOURCES_USED","3"}, {"TEMP_RESOURCES","2"} } };
            ok(GoldCounter.Amount(m) == 6, "resources less used plus temporary");
            m.E(1).Tags["TURN"] = "6";
            ok(GoldCounter.Amount(m) == null, "hidden in combat");
            m.E(1).Tags["TURN"] = "0";
            ok(GoldCounter.Amount(m) == null, "hidden in hero selection");
            // Some logs keep the resources on the hero instead.
            m.E(1).Tags["TURN"] = "5";
            m.Entities[2].Tags.Remove("RESOURCES");
            m.Entities[20] = new Entity { Id = 20, Tags = new Dictionary<string, string> { {"RESOURCES","4"}, {"RESOURCES_USED","1"} } };
            ok(GoldCounter.Amount(m) == 3, "resources on the hero");
            m.Mode = "GT_RANKED";
            ok(GoldCounter.Amount(m) == null, "hidden outside Battlegrounds");
            return n;
        }
    }
}
