/*
 * Exercises scene tracking, session bookkeeping and overlay sidebar visibility, and rewrites the
 * attribution on statistics metadata. SidebarTests.Run first feeds loading-screen log lines into a
 * SceneState and checks its Loading and InLobby flags. It then checks that SessionData drops
 * duplicate results, survives a JSON round trip and carries the rating across Reset. Finally it
 * attaches a Main overlay to a real form, so the checks depend on the scene state fed just before
 * each Follow call. StatisticsCredit.Apply replaces a Meta's source and url with fixed credit
 * values when the source names either recognised provider.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TavernLens {
    public static class SidebarTests {
        public static int Run() {
            var count = 0;
            // The first failed check throws, so Run returns a count only when every check has
            // passed.
            Action<bool, string> check = (ok, name) => { if (!ok) throw new Exception("Sidebar test failed: " + name); count++; };

            var scenes = new SceneState();
            scenes.Feed("LoadingScreen.OnSceneLoaded() - prevMode=HUB currMode=BACON");
            check(scenes.InLobby, "lobby recognized");
            scenes.Feed("LoadingScreen.OnScenePreUnload() - prevMode=BACON nextMode=GAMEPLAY");
            check(scenes.Loading && !scenes.InLobby, "hide at preload, before gameplay arrives");
            // A loaded line with no mode token leaves Loading set, so only a line naming currMode
            // ends the loading phase.
            scenes.Feed("LoadingScreen.OnSceneLoaded() - m_assetLoadStartTimestamp=1");
            check(scenes.Loading, "unrelated line cannot complete loading");
            scenes.Feed("LoadingScreen.OnSceneLoaded() - prevMode=BACON currMode=GAMEPLAY");
            check(!scenes.Loading && !scenes.InLobby, "gameplay hides session");
            scenes.Feed("LoadingScreen.OnSceneLoaded() - prevMode=GAMEPLAY currMode=BACON");
            check(scenes.InLobby, "return to lobby restores session");
            scenes.Feed("LoadingScreen.OnSceneLoaded() - prevMode=BACON currMode=HUB");
            check(!scenes.InLobby, "hub is not battlegrounds lobby");

            var session = new SessionData();
            check(!session.CurrentRating.HasValue && !session.StartRating.HasValue, "unknown rating stays unknown");
            session.Add(new MatchRecord { key = "fixture", placement = 3 });
            // Both records share the key "fixture", so the count of one shows that Add drops the
            // second copy.
            session.Add(new MatchRecord { key = "fixture", placement = 3 });
            check(session.Games.Count == 1, "session deduplicates results");
            session.CurrentRating = 4067;
            // The session is serialized and read back with the shared Store.Json serializer, so
            // the check covers the persisted form.
            var decoded = Store.Json().Deserialize<SessionData>(Store.Json().Serialize(session));
            check(decoded.CurrentRating == 4067 && decoded.Games.Count == 1, "session JSON round trip");
            decoded.Reset();
            // Reset empties Games but copies the manual CurrentRating of 4067 into StartRating for
            // the next session.
            check(decoded.Games.Count == 0 && decoded.StartRating == 4067, "session reset carries current manual rating");

            using (var main = new Main()) {
                // A real shown form supplies the window handle that Follow positions the overlay
                // against.
                var form = new Form { Bounds = new Rectangle(40, 40, 1100, 760) };
                try {
                    form.Show();
                    Application.DoEvents();
                    main.Settings.OverlayEnabled = true;
                    main.Scenes.Feed("LoadingScreen.OnSceneLoaded() - currMode=BACON");
                    // The loading check pairs a false second argument with every panel hidden, and
                    // the lobby and gameplay checks pass true.
                    main.Overlay.Follow(form.Handle, true);
                    check(main.Overlay.SessionBox.Visible, "left panel visible in lobby");
                    main.Scenes.Feed("LoadingScreen.OnScenePreUnload() - nextMode=GAMEPLAY");
                    main.Overlay.Follow(form.Handle, false);
                    check(!main.Overlay.SessionBox.Visible && !main.Overlay.Visible, "all panels hide for loading");
                    main.Scenes.Feed("LoadingScreen.OnSceneLoaded() - currMode=GAMEPLAY");
                    main.Overlay.Follow(form.Handle, true);
                    check(!main.Overlay.SessionBox.Visible, "session stays hidden in gameplay");

                    main.Overlay.Guide.SelectMode(1);
                    check(main.Overlay.Guide.Mode == 1, "build navigation");
                    main.Overlay.Guide.Collapsed = true;
                    main.Overlay.Follow(form.Handle, true);
                    // With the guide collapsed the overlay shrinks to a fixed 54-pixel height that
                    // still holds the toolbar.
                    check(main.Overlay.Height == 54, "minimized guide retains toolbar");
                    main.Overlay.Guide.Collapsed = false;
                    main.Overlay.Follow(form.Handle, true);
                    check(main.Overlay.Height > 400, "guide restores vertical list");
                    main.Overlay.SetInteractive(false);
                    // GetWindowLong with index -20 reads the extended window style, and 0x20 is
                    // the transparent bit that lets clicks pass through.
                    check((Native.GetWindowLong(main.Overlay.SessionBox.Handle, -20) & 0x20) != 0, "session also becomes click through");
                    main.Overlay.Follow(form.Handle, false);
                    form.Close();
                } finally { form.Dispose(); }
            }
            return count;
        }
    }
    public static class StatisticsCredit {
        public const string Name = "Firestone public statistics · used with permission";
        public const string Url = "https://www.firestoneapp.com/";
        public static void Apply(Meta meta) {
            // A null meta is left alone and nothing is rewritten.
            if (meta == null) return;
            // A null source counts as empty, and either name matches as a case-insensitive
            // substring.
            var firestoneOrLegacy = (meta.source ?? "").IndexOf("Firestone", StringComparison.OrdinalIgnoreCase) >= 0
                || (meta.source ?? "").IndexOf("Battlegrounds Buddy", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!firestoneOrLegacy) return;
            // The old url must be saved here before it is overwritten below, and it is saved only
            // when it has the given prefix and no retrievalUrl exists yet.
            if ((meta.url ?? "").StartsWith("https://bgbuddy.gg/", StringComparison.OrdinalIgnoreCase)
                && string.IsNullOrEmpty(meta.retrievalUrl)) meta.retrievalUrl = meta.url;
            meta.source = Name;
            meta.url = Url;
        }
    }
}
