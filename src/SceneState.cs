/*
 * Tracks the current game scene from log lines and reports whether the settled scene is the lobby.
 */
using System.Text.RegularExpressions;

namespace TavernLens
{
    public class SceneState
    {
        public string Scene = "";          // committed scene; lags during a transition
        public bool Loading;               // pre-unload seen, settled scene not yet

        public void Feed(string line)
        {
            if (line.Contains("OnScenePreUnload()") && Regex.Match(line, @"nextMode=(\w+)").Success) Loading = true;
            if (line.Contains("OnSceneLoaded()"))
            {
                var m = Regex.Match(line, @"currMode=(\w+)");
                if (m.Success) { Scene = m.Groups[1].Value; Loading = false; }
            }
        }
        /// <summary>
        /// True only after a load has finished and the committed scene is BACON.
        /// </summary>
        public bool InLobby { get { return !Loading && Scene == "BACON"; } }
    }
}
