/*
 * Replays a saved log through MatchState and writes the highest positive value each buff counter
 * reached in each game to a JSON file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TavernLens {
    public static class BuffReplay {
        public static void Run(string log, string output) {
            var state = new MatchState { Stream = log };
            var games = new List<Dictionary<string, object>>();
            Dictionary<string, int> peaks = null;
            string current = null; int lines = 0;
            // Ignores null and non-positive values and replaces an entry only when it is exceeded,
            // so each entry holds a maximum and counters that were never positive are absent.
            Action<string, int?> add = (name, value) => { if (value.HasValue && value.Value > 0 && (!peaks.ContainsKey(name) || peaks[name] < value.Value)) peaks[name] = value.Value; };
            // ReadWrite and Delete sharing let the log be read while another process still has it
            // open.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    state.Feed(line);
                    // Values are sampled only on every 200th line once a game has started: 1,050
                    // lines give samples at 200 through 1,000, and the last 50 are never sampled.
                    if (++lines % 200 != 0 || !state.Started) continue;
                    // A new game key starts a fresh peaks dictionary, and the mode is taken from
                    // the first sample of that key.
                    if (state.Key != current) { current = state.Key; peaks = new Dictionary<string, int>(); games.Add(new Dictionary<string, object> { {"game", current}, {"mode", state.Mode}, {"peaks", peaks} }); }
                    var v = BuffValues.Read(state);
                    // Blood gem values count only while the gem counter is active.
                    add("bloodGemAttack", v.GemActive ? v.GemAttack : (int?)null);
                    add("bloodGemHealth", v.GemActive ? v.GemHealth : (int?)null);
                    add("tavernSpellAttack", v.SpellAttack); add("tavernSpellHealth", v.SpellHealth);
                    add("deityAttack", v.DeityAttack); add("deityHealth", v.DeityHealth);
                    add("beetleAttack", v.BeetleAttack); add("beetleHealth", v.BeetleHealth);
                    add("tavernAttack", v.TavernAttack); add("tavernHealth", v.TavernHealth);
                    add("elementalAttack", v.ElementalAttack); add("elementalHealth", v.ElementalHealth);
                    add("undeadAttack", v.UndeadAttack);
                }
            }
            // Games whose samples never saw a positive value are left out of the output.
            File.WriteAllText(output, Store.Json().Serialize(new {
                source = log, lines = lines,
                games = games.Where(g => ((Dictionary<string, int>)g["peaks"]).Count > 0)
            }));
        }
    }
}
