// Stand-in for HearthMirror, the library that reads Hearthstone's memory (no registry serves it).
// Only the members TavernLens calls. It answers from a JSON file describing the game's in-memory
// state, named by the environment variable HEARTHMIRROR_STATE; with no file every call answers as
// with no game running (null). Example:
// {"scene":{"mode":15,"loaded":true,"transitioning":false},"mode":"NORMAL","rating":6150,
//  "duosRating":5200,"races":[20,17,14,43,15],"hovered":42}
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using HearthMirror.Objects;

namespace HearthMirror.Objects
{
    public enum SelectedBattlegroundsGameMode { UNKNOWN, NORMAL, DUOS }
    public struct SceneMgrState { public int Mode; public bool SceneLoaded; public bool Transitioning; }
    public class BattlegroundRatingInfo { public int Rating; public int DuosRating; }
}

namespace HearthMirror
{
    public class Reflection
    {
        public static readonly Reflection Client = new Reflection();

        class State
        {
            public Dictionary<string, object> scene;
            public string mode;
            public int? rating, duosRating, hovered;
            public List<int> races;
        }

        static State Read()
        {
            var path = Environment.GetEnvironmentVariable("HEARTHMIRROR_STATE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            try { return new JavaScriptSerializer().Deserialize<State>(File.ReadAllText(path)); } catch { return null; }
        }

        public SceneMgrState? GetSceneMgrState()
        {
            var s = Read();
            if (s == null || s.scene == null) return null;
            object mode, loaded, transitioning;
            s.scene.TryGetValue("mode", out mode); s.scene.TryGetValue("loaded", out loaded); s.scene.TryGetValue("transitioning", out transitioning);
            return new SceneMgrState { Mode = Convert.ToInt32(mode ?? 0), SceneLoaded = Convert.ToBoolean(loaded ?? false), Transitioning = Convert.ToBoolean(transitioning ?? false) };
        }

        public SelectedBattlegroundsGameMode GetSelectedBattlegroundsGameMode()
        {
            var s = Read();
            SelectedBattlegroundsGameMode mode;
            return s != null && Enum.TryParse(s.mode ?? "", out mode) ? mode : SelectedBattlegroundsGameMode.UNKNOWN;
        }

        public BattlegroundRatingInfo GetBattlegroundRatingInfo()
        {
            var s = Read();
            return s == null || s.rating == null && s.duosRating == null ? null : new BattlegroundRatingInfo { Rating = s.rating ?? -1, DuosRating = s.duosRating ?? -1 };
        }

        public List<int> GetAvailableBattlegroundsRaces()
        {
            var s = Read();
            return s == null ? null : s.races;
        }

        public int? GetBattlegroundsLeaderboardHoveredEntityId()
        {
            var s = Read();
            return s == null ? null : s.hovered;
        }
    }
}
