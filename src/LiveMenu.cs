/*
 * Reads the Battlegrounds menu state from the game client through HearthMirror reflection. It
 * reads the selected mode and rating only when the scene is the Battlegrounds scene, fully loaded
 * and not transitioning. After those reads it reads the scene and mode again, and drops everything
 * if either changed in between.
 */
using HearthMirror.Objects;

namespace TavernLens
{
    public class LiveMenuSample
    {
        public string Mode;
        public int? Rating;
        public int Scene;
        public bool Loaded;
        public bool Transitioning;
    }

    public static class LiveMenu
    {
        const int BattlegroundsScene = 15;

        public static LiveMenuSample Read()
        {
            var reflection = HearthMirror.Reflection.Client;
            var scene = reflection.GetSceneMgrState();
            // With no scene state, the result is a default sample: scene 0, not loaded, and no
            // mode.
            if (scene == null) return new LiveMenuSample();
            var sample = new LiveMenuSample { Scene = scene.Value.Mode, Loaded = scene.Value.SceneLoaded, Transitioning = scene.Value.Transitioning };
            // Outside a settled Battlegrounds scene, only the scene flags are returned.
            if (sample.Scene != BattlegroundsScene || !sample.Loaded || sample.Transitioning) return sample;
            var first = reflection.GetSelectedBattlegroundsGameMode();
            var rating = reflection.GetBattlegroundRatingInfo();
            var confirmed = reflection.GetSceneMgrState();
            // If the second read disagrees with the first, even the scene fields are discarded,
            // because mode and rating may be from a mid-change read.
            if (confirmed == null || confirmed.Value.Mode != BattlegroundsScene || !confirmed.Value.SceneLoaded ||
                confirmed.Value.Transitioning || first != reflection.GetSelectedBattlegroundsGameMode()) return new LiveMenuSample();
            // Modes other than DUOS and NORMAL map to null, which leaves Rating unset.
            sample.Mode = first == SelectedBattlegroundsGameMode.DUOS ? "Duos" : first == SelectedBattlegroundsGameMode.NORMAL ? "Solo" : null;
            if (rating != null && sample.Mode != null)
            {
                var value = sample.Mode == "Duos" ? rating.DuosRating : rating.Rating;
                // Ratings outside 0 to 100000 inclusive are left null.
                if (value >= 0 && value <= 100000) sample.Rating = value;
            }
            return sample;
        }
    }
}
