/*
 * Tracks which tribes the current Battlegrounds match offers. Tick is polled with the match state,
 * clears the set when the match key changes, and starts at most one background read at a time.
 * Reads start no sooner than three seconds apart and stop once a non-empty set is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using HearthMirror.Objects;

namespace TavernLens
{
    public sealed class LobbyTribes
    {
        public static readonly string[] Names = { "Aberration", "Beast", "Mech", "Murloc", "Quilboar", "Demon", "Dragon", "Elemental", "Pirate", "Undead" };
        public static readonly int[] Races = { 126, 20, 17, 14, 43, 15, 24, 18, 23, 11 };
        public HashSet<int> Available;
        bool busy; DateTime next; string key = "";
        public void Tick(MatchState state)
        {
            // An empty key means there is no running Battlegrounds match, so no read is made.
            string wanted = state.Started && !state.Complete && state.Battlegrounds ? state.Key : "";
            // Resetting next lets a new match start its read on the very next Tick.
            if (key != wanted) { key = wanted; Available = null; next = DateTime.MinValue; }
            if (Program.DiagnosticMode || wanted == "" || busy || DateTime.UtcNow < next || Available != null) return;
            // busy is set before the read starts, so overlapping Ticks return early.
            busy = true; next = DateTime.UtcNow.AddSeconds(3); Read(wanted);
        }
        async void Read(string match)
        {
            try
            {
                var supplied = await Task.Run(() => HearthMirror.Reflection.Client.GetAvailableBattlegroundsRaces());
                // The key check drops results that arrive after the match has changed.
                if (key == match && supplied != null && supplied.Count > 0)
                {
                    // Unknown ids are filtered out; if none remain, Available stays null and a
                    // later Tick tries again.
                    var races = new HashSet<int>(supplied.Where(r => Races.Contains(r)));
                    if (races.Count > 0) Available = races;
                }
            }
            catch { }
            finally { busy = false; }
        }
    }
}
