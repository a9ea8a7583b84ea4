/*
 * Builds the overlay's floating windows for a card game: a tabbed reference workbench (minion
 * browser, build guides, fight history), a popup with an opponent's last recorded board, a combat
 * odds bar, and the Overlay that creates and positions them all. Overlay constructs every other
 * window, places or hides them against the game's client rectangle each time Follow is called, and
 * polls the cursor every 80 ms to choose which history popup to show. All data is read from main:
 * Catalog for cards and builds, State for turns, phase and recorded fights, Combat for the
 * simulated result. Workbench rebuilds its opponent list only when a signature of the recorded
 * fight keys changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Media;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace TavernLens
{
    public class Workbench : Floating
    {
        private readonly Main main;

        public readonly TabControl Tabs = new TabControl();
        public readonly TextBox Search = new TextBox();
        public ComboBox Tribe = new DarkCombo();
        public ComboBox Tier = new DarkCombo();
        public ComboBox Builds = new DarkCombo();
        public ComboBox Opponents = new DarkCombo();
        public CardGallery Browser;
        public CardGallery Guide;
        public CardGallery History;
        private readonly CardZoom zoom;
        private readonly Label guideInfo = new Label();
        private readonly Label historyInfo = new Label();
        /// <summary>
        /// Holds the last signature built by RefreshHistory, the match key plus every fight key, so
        /// an unforced refresh can skip rebuilding the opponent list when nothing has changed.
        /// </summary>
        private string historySignature = "";

        public Workbench(Main m, CardZoom z)
        {
            main = m; zoom = z; Text = "TavernLens illustrated overlays"; Size = new Size(1020, 650);

            var header = new Panel { Dock = DockStyle.Top, Height = 77, BackColor = Theme.Panel };
            header.Controls.Add(Theme.Label("The field guide", 24, 12, 430, 32, 22, Theme.Ink));
            header.Controls.Add(Theme.Label("TAVERNLENS  /  YOUR IN-GAME REFERENCE", 26, 48, 470, 20, 8f, Theme.Gold));
            var close = Theme.Button("Close  ×", () => { Hide(); zoom.Hide(); });
            close.Anchor = AnchorStyles.Top | AnchorStyles.Right; close.SetBounds(890, 20, 94, 35);
            header.Size = new Size(1020, 77); header.Controls.Add(close);
            Controls.Add(header);
            Tabs.Dock = DockStyle.Fill; Design.Tabs(Tabs);
            var deck = Design.MountDeck(Tabs);

            Controls.Add(deck);
            deck.BringToFront();
            var nav = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 54, Padding = new Padding(18, 7, 0, 0), BackColor = Theme.Panel };
            deck.Parent.Controls.Add(nav);
            nav.BringToFront();
            var labels = new[] { "Minion browser", "Build guides", "Fight history" };
            for (int i = 0; i < labels.Length; i++)
            {
                // Copies the loop variable so each button's lambda selects its own tab and not the
                // final value of i.
                int index = i;
                var button = new SoftButton { Text = labels[i], Size = new Size(164, 38), Margin = new Padding(0, 0, 9, 0), Active = i == 0 };
                button.Click += (s, e) => Tabs.SelectedIndex = index;
                nav.Controls.Add(button);
            }
            // WinForms docks controls from the highest child index down, so the header (index 2)
            // takes the top edge first, the nav bar docks under it, and the deck fills what
            // remains.
            Controls.SetChildIndex(deck, 0);
            Controls.SetChildIndex(nav, 1);
            Controls.SetChildIndex(header, 2);
            // Keeps the highlighted nav button in step with the tab control, including when the
            // tab is changed by Open and not by a click.
            Tabs.SelectedIndexChanged += (s, e) =>
            {
                for (int i = 0; i < nav.Controls.Count; i++)
                {
                    var b = (SoftButton)nav.Controls[i];
                    b.Active = i == Tabs.SelectedIndex;
                    b.Invalidate();
                }
            };

            var cards = Page("Minion browser");
            var cardBar = Bar();
            SetupCombo(Tribe, 175);
            // The last entry, "ALL", turns off the tribe filter in FilterCards. Index 0 starts the
            // browser on the first tribe.
            Tribe.Items.AddRange(new object[] { "ABERRATION", "BEAST", "DEMON", "DRAGON", "ELEMENTAL", "MECHANICAL", "MURLOC", "PIRATE", "QUILBOAR", "UNDEAD", "ALL" });
            Tribe.SelectedIndex = 0;
            SetupCombo(Tier, 130);
            // Each item's index equals its tier number, so FilterCards compares c.tier directly
            // with SelectedIndex, and index 0 means no tier filter.
            Tier.Items.AddRange(new object[] { "All tiers", "Tier 1", "Tier 2", "Tier 3", "Tier 4", "Tier 5", "Tier 6", "Tier 7" });
            Tier.SelectedIndex = 1;
            cardBar.Controls.Add(Tribe); cardBar.Controls.Add(Tier);
            Search.Width = 260; Search.BackColor = Theme.Bg; Search.ForeColor = Theme.Ink;
            Search.BorderStyle = BorderStyle.FixedSingle; Search.Font = Theme.Font(11); Search.Margin = new Padding(6, 5, 8, 0);
            Search.AccessibleName = "Search minion name or card text";
            cardBar.Controls.Add(Search);
            cardBar.Controls.Add(Theme.Label("Search name or card text", 0, 0, 220, 30, 9, Theme.Muted));
            Search.TextChanged += (s, e) => FilterCards();
            Browser = new CardGallery(main.Catalog, zoom);
            // The bar is added after the gallery because the last-added control is docked first,
            // which gives the bar the top edge.
            cards.Controls.Add(Browser); cards.Controls.Add(cardBar);
            // These handlers are attached only after Browser exists, because FilterCards
            // dereferences it. The SelectedIndex assignments made earlier therefore run no filter.
            Tribe.SelectedIndexChanged += (s, e) => FilterCards(); Tier.SelectedIndexChanged += (s, e) => FilterCards();

            var guides = Page("Build guides");
            var guideBar = Bar();
            SetupCombo(Builds, 310);
            // ShowGuide finds the build by name, so when two builds share a name the first one is
            // always shown.
            foreach (var c in main.Catalog.BuildMeta.comps) Builds.Items.Add(c.name);
            guideBar.Controls.Add(Builds);
            guideBar.Controls.Add(Theme.Button("Pin this build", () =>
            {
                // A non-empty Pinned value makes Overlay.HasPins true, which adds 150 px to the
                // collapsed overlay's height.
                main.Overlay.Pinned = Builds.Text;
                main.Overlay.Invalidate();
            }));
            guideBar.Controls.Add(Theme.Button("Statistics by Firestone", () =>
            {
                var comp = main.Catalog.BuildMeta.comps.FirstOrDefault(x => x.name == Builds.Text);
                // The site opens only when the selected name matches a known build. The comp
                // itself is not passed on.
                if (comp != null) Theme.Link("https://www.firestoneapp.com/");
            }));
            Guide = new CardGallery(main.Catalog, zoom);
            guides.Controls.Add(Guide);
            guideInfo.Dock = DockStyle.Top; guideInfo.Height = 75; guideInfo.ForeColor = Theme.Muted; guideInfo.Padding = new Padding(24, 10, 24, 0);
            // guideBar is added last so it docks above guideInfo, and guideInfo docks above the
            // gallery.
            guides.Controls.Add(guideInfo);
            guides.Controls.Add(guideBar);
            Builds.SelectedIndexChanged += (s, e) => ShowGuide();
            // Setting the index after the handler is attached makes ShowGuide fill the guide tab
            // straight away.
            if (Builds.Items.Count > 0) Builds.SelectedIndex = 0;

            var history = Page("Fight history");
            var historyBar = Bar();
            SetupCombo(Opponents, 370);
            historyBar.Controls.Add(Opponents);
            historyBar.Controls.Add(Theme.Button("Refresh", () => RefreshHistory(true)));
            History = new CardGallery(main.Catalog, zoom);
            history.Controls.Add(History);
            historyInfo.Dock = DockStyle.Top; historyInfo.Height = 54; historyInfo.Padding = new Padding(10, 5, 0, 0); historyInfo.ForeColor = Theme.Muted;
            history.Controls.Add(historyInfo);
            history.Controls.Add(historyBar);
            Opponents.SelectedIndexChanged += (s, e) => ShowHistory();
            // Fills the browser and forces the first history build. Design.StyleTree runs last,
            // after every control has been created.
            FilterCards(); RefreshHistory(true); Design.StyleTree(this);
        }

        private TabPage Page(string name)
        {
            var page = new TabPage(name) { BackColor = Theme.Bg, ForeColor = Theme.Ink };
            Tabs.TabPages.Add(page);
            return page;
        }
        private static FlowLayoutPanel Bar()
        {
            return new FlowLayoutPanel { Dock = DockStyle.Top, Height = 57, Padding = new Padding(20, 10, 0, 0), BackColor = Theme.Panel };
        }
        private static void SetupCombo(ComboBox c, int width)
        {
            c.DropDownStyle = ComboBoxStyle.DropDownList;
            c.Width = width;
            c.Font = Theme.Font(11);
            c.Margin = new Padding(0, 3, 10, 0);
        }

        /// <summary>
        /// A card is kept only when it is available, in the pool, and its name plus text contains
        /// the search string, ignoring case. An empty search matches every card, because IndexOf
        /// returns 0 for an empty string. Tribe is split on '/' and each part is trimmed:
        /// "BEAST/DRAGON" is listed under both BEAST and DRAGON. A card whose tribe is "ALL"
        /// appears under every tribe. Results are ordered by tier, then name, and only ids are
        /// passed on.
        /// </summary>
        public void FilterCards()
        {
            string mode = Tribe.Text;
            Browser.ShowCards(main.Catalog.Cards.cards
                .Where(c => main.Catalog.Available(c) && c.pool && (c.name + " " + c.text).IndexOf(Search.Text, StringComparison.OrdinalIgnoreCase) >= 0
                    && (Tier.SelectedIndex == 0 || c.tier == Tier.SelectedIndex)
                    && (mode == "ALL" || c.tribe.Split('/').Any(t => t.Trim() == mode) || c.tribe == "ALL"))
                .OrderBy(c => c.tier).ThenBy(c => c.name).Select(c => c.id), null);
        }
        /// <summary>
        /// Reloads the build list after the catalog's build metadata changes. When no builds
        /// remain, the guide gallery is cleared directly, because ShowGuide would not run.
        /// </summary>
        public void ReloadMode()
        {
            Builds.Items.Clear();
            foreach (var c in main.Catalog.BuildMeta.comps) Builds.Items.Add(c.name);
            if (Builds.Items.Count > 0) Builds.SelectedIndex = 0;
            else Guide.ShowCards(new string[0], null);
            FilterCards();
        }
        /// <summary>
        /// Unranked builds show only their notes. Ranked builds show tier, average place to one
        /// decimal (3.46 becomes "3.5"), top-four rate, game count and the catalog's description of
        /// the metadata.
        /// </summary>
        public void ShowGuide()
        {
            var c = main.Catalog.BuildMeta.comps.FirstOrDefault(x => x.name == Builds.Text);
            if (c == null) return;
            guideInfo.Text = c.unranked
                ? "DUOS MECHANIC GUIDE · UNRANKED\n" + c.notes
                : "Solo statistics · Tier " + c.tier + " · " + c.avg.ToString("0.0") + " avg place · " + c.top4 + "% top four · " + c.games + " games\n"
                + "Core pieces first, followed by optional pieces. This is not a positioning order. " + main.Catalog.DescribeMeta(main.Catalog.BuildMeta);
            // Core ids go first and addons follow, so tile position alone tells which group a card
            // belongs to.
            Guide.ShowCards(c.core.Concat(c.addons), null);
            // The index counts every child control, including any that are not tiles. With 3 core
            // and 2 addon cards, tiles 0–2 are labelled CORE and tiles 3–4 OPTIONAL.
            for (int i = 0; i < Guide.Controls.Count; i++)
            {
                var tile = Guide.Controls[i] as CardTile;
                if (tile != null) tile.Role = i < c.core.Count ? "CORE · TIER " + tile.Card.tier : "OPTIONAL · TIER " + tile.Card.tier;
            }
        }
        /// <summary>
        /// The signature takes the form "matchKey|fightKey1;fightKey2". When it is unchanged and
        /// force is false, the list and its selection are left alone.
        /// </summary>
        public void RefreshHistory(bool force = false)
        {
            var signature = main.State.Key + "|" + string.Join(";", main.State.LastFights.Values.Select(f => f.Key));
            if (!force && signature == historySignature) return;
            historySignature = signature;
            Opponents.Items.Clear();
            // Newest fights come first, so selecting index 0 shows the most recent opponent
            // through ShowHistory.
            foreach (var f in main.State.LastFights.Values.OrderByDescending(x => x.Turn))
                Opponents.Items.Add(new FightChoice { Fight = f, Text = main.Catalog.Name(f.HeroId) + " · turn " + f.Turn });
            if (Opponents.Items.Count > 0) Opponents.SelectedIndex = 0;
            else { historyInfo.Text = "Boards are remembered after you face an opponent. Nothing is inferred for unseen opponents."; History.ShowCards(new string[0], null); }
        }
        private void ShowHistory()
        {
            var choice = Opponents.SelectedItem as FightChoice;
            if (choice == null) return;
            var f = choice.Fight;
            // The gap is clamped at zero: state turn 9 and fight turn 6 gives "3 turns ago", and a
            // fight recorded after the current turn gives 0.
            historyInfo.Text = "Last seen: turn " + f.Turn + " · " + Math.Max(0, main.State.Turn - f.Turn) + " turns ago · " + f.Stage
                + "\nAttack and health below each image are the recorded values.";
            // Passing the recorded entities along with the ids lets the gallery show the stored
            // attack and health.
            History.ShowCards(f.Enemy.Select(x => x.CardId), f.Enemy);
        }
        /// <summary>
        /// The window is at most 1020×650 and shrinks to fit the game with margins. For a 1280×720
        /// game at the origin: w=1020, h=640, x=130, y=max(40, 40)=40.
        /// </summary>
        public void Open(int tab, Rectangle game)
        {
            Tabs.SelectedIndex = tab; RefreshHistory(false);
            int w = Math.Min(1020, game.Width - 60), h = Math.Min(650, game.Height - 80);
            Place(new Rectangle(game.X + (game.Width - w) / 2, game.Y + Math.Max(40, (game.Height - h) / 2), w, h));
        }
        /// <summary>
        /// ToString supplies the text the combo box shows for each fight.
        /// </summary>
        private class FightChoice { public FightSnapshot Fight; public string Text; public override string ToString() { return Text; } }
    }

    /// <summary>
    /// A pass-through popup that shows the hovered opponent's heading and recorded board, or a
    /// message when no fight was recorded against them.
    /// </summary>
    public class HistoryPopup : Floating
    {
        private readonly Main main;
        private FightSnapshot fight; private string message;
        public HistoryPopup(Main m) { main = m; PassThrough(true); }
        /// <summary>
        /// When no fight is set, the heading is the message passed to Display.
        /// </summary>
        private string Heading { get { return fight == null ? message : main.Catalog.Name(fight.HeroId) + " · Turn " + fight.Turn + " · " + Math.Max(0, main.State.Turn - fight.Turn) + " turns ago"; } }
        public void Display(FightSnapshot f, string empty, Rectangle game)
        {
            fight = f; message = empty;
            Size size;
            // The heading is measured with the same font OnPaint uses, so HistoryLayout.Measure
            // sizes the popup for both the minion count and the heading width.
            using (var heading = Theme.Font(9.5f, true))
                size = HistoryLayout.Measure(f == null ? 0 : f.Enemy.Count,
                    TextRenderer.MeasureText(Heading, heading).Width, game);
            // Centres the popup horizontally over the game, 18 px below its top edge.
            Place(new Rectangle(game.X + (game.Width - size.Width) / 2, game.Y + 18,
                size.Width, size.Height));
            Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var heading = Theme.Font(9.5f, true))
                TextRenderer.DrawText(e.Graphics, Heading, heading,
                    new Rectangle(12, 8, Width - 24, 30), Theme.Gold, TextFormatFlags.EndEllipsis);
            if (fight == null) return;
            int count = fight.Enemy.Count;
            // A recorded fight with an empty board gets a note instead of card slots.
            if (count == 0)
            {
                using (var font = Theme.Font(10f))
                    TextRenderer.DrawText(e.Graphics, "No minions on the recorded board",
                        font, new Point(12, 38), Theme.Muted);
                return;
            }
            // Slots share the width left after 10 px margins on each side, capped at 112 px. For
            // width 500 and 7 minions: 480/7 = 68 per slot, and left = (500−476)/2 = 12 centres
            // the row.
            int slot = Math.Min(112, (Width - 20) / Math.Max(1, count));
            int left = (Width - slot * count) / 2;
            for (int i = 0; i < count; i++)
            {
                var entity = fight.Enemy[i];
                // Art is looked up by the card's base id. When no portrait is cached, the card
                // name is written in the slot instead.
                var art = PortraitCache.Get(main.Catalog.BaseId(entity.CardId),
                    main.Catalog.Cards.build);
                // Each card is 4 px narrower than its slot, leaving a gap, and runs from y=40 to 9
                // px above the bottom edge.
                var target = new Rectangle(left + i * slot, 40, slot - 4, Height - 49);
                if (art != null) RecordedCard.Draw(e.Graphics, art, target,
                    entity, RecordedCard.Golden(entity, main.Catalog));
                else using (var font = Theme.Font(9f))
                        TextRenderer.DrawText(e.Graphics, main.Catalog.Name(entity.CardId),
                            font, target, Theme.Ink, TextFormatFlags.WordBreak);
            }
        }
    }

    /// <summary>
    /// Paints the combat odds strip through MatchHud, with a status line describing how current the
    /// result is.
    /// </summary>
    public class OddsBar : Floating
    {
        private readonly Main main;
        public OddsBar(Main m) { main = m; PassThrough(true); }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var result = main.Combat.Result;
            var fight = main.State.CurrentFight;
            // The result counts as this match's only when its key equals the current fight's and
            // that fight belongs to the current match key. Only then is its failure reason shown.
            bool belongs = fight != null
                && result.key == fight.Key && fight.MatchKey == main.State.Key;
            bool certain = main.State.Phase == "Combat";
            bool valid = MatchHud.Valid(main.State, result);
            // Precedence: a valid result reads Current Combat during the Combat phase and Previous
            // Combat otherwise. Failing that, a truncated log wins, then this fight's explained
            // reason, then the waiting text.
            string status = valid ? certain ? "Current Combat" : "Previous Combat"
                : main.State.LogTruncated ? "Game log stopped · restart tracking"
                : belongs && !string.IsNullOrEmpty(result.reason)
                ? CombatRunner.Explain(result.reason) : "Waiting for combat boards";
            MatchHud.Combat(e.Graphics, Width, Height, result, valid, status);
        }
    }

    public class Overlay : Floating
    {
        private readonly Main main;
        public bool Interactive;
        /// <summary>
        /// Either a pinned build name or any pinned card counts. Follow and RefreshLayout add 150
        /// px to the collapsed height when this is true.
        /// </summary>
        public bool HasPins { get { return !string.IsNullOrEmpty(Pinned) || main.Settings.PinnedCards.Count > 0; } }
        public string Pinned = "";
        public readonly Workbench Tools;
        public readonly HistoryPopup History;
        public readonly OddsBar Odds;
        public readonly BuffCounters Buffs;
        public readonly GoldCounter Gold;
        public readonly DuosHistoryPopup DuosHistory;
        public readonly CardZoom Zoom;
        private readonly Timer hoverTimer = new Timer();
        private Rectangle game;
        private bool active;
        public readonly HeroChoices HeroPanel;
        public readonly SideGuide Guide;
        public readonly SessionPanel SessionBox;

        /// <summary>
        /// Every child window is created before SetInteractive, which touches SessionBox, Tools,
        /// Zoom and Guide. The image-change subscription is removed again in Dispose.
        /// </summary>
        public Overlay(Main m)
        {
            main = m; Text = "TavernLens Overlay"; Opacity = m.Settings.Opacity; Size = new Size(330, 265);
            Zoom = new CardZoom(); Tools = new Workbench(m, Zoom); History = new HistoryPopup(m); DuosHistory = new DuosHistoryPopup(m); Odds = new OddsBar(m); Buffs = new BuffCounters(m); Gold = new GoldCounter(m); HeroPanel = new HeroChoices(m);
            Guide = new SideGuide(m, this); Controls.Add(Guide);
            SessionBox = new SessionPanel(m);
            SetInteractive(true);
            hoverTimer.Interval = 80;
            hoverTimer.Tick += (s, e) => Hover();
            hoverTimer.Start();
            ArtCache.Changed += ImagesChanged;
        }

        /// <summary>
        /// ArtCache.Changed may be raised off the UI thread. The call is re-posted with BeginInvoke
        /// when a handle exists and dropped otherwise, and a disposed overlay ignores it.
        /// </summary>
        private void ImagesChanged()
        {
            if (IsDisposed) return;
            if (InvokeRequired) { if (IsHandleCreated) BeginInvoke((Action)ImagesChanged); return; }
            Invalidate(); Tools.Invalidate(true);
            History.Invalidate(); DuosHistory.Invalidate(); Zoom.Invalidate(); Guide.ImagesChanged();
        }
        /// <summary>
        /// While not interactive, the overlay and session box let clicks pass through, and the
        /// windows that need input are hidden.
        /// </summary>
        public void SetInteractive(bool value)
        {
            Interactive = value;
            PassThrough(!value);
            SessionBox.PassThrough(!value);
            if (!value) { Tools.Hide(); Zoom.Hide(); Guide.Preview.Hide(); }
            Invalidate();
        }

        public bool Follow(IntPtr target, bool eligible)
        {
            // && binds tighter than ||, so a truncated log hides everything only outside the
            // lobby. Every hide path sets active to false, which stops Hover and RefreshLayout.
            if (target == IntPtr.Zero || Native.IsIconic(target) || !eligible
                || !main.Settings.OverlayEnabled
                || main.State.LogTruncated && !main.Scenes.InLobby)
            { active = false; Hide(); HeroPanel.Hide(); Tools.Hide(); History.Hide(); DuosHistory.Hide(); Odds.Hide(); Buffs.Hide(); Gold.Hide(); Zoom.Hide(); Guide.Preview.Hide(); SessionBox.Hide(); return false; }
            game = Native.ClientBounds(target);
            // Client areas smaller than 400×300 get the same full hide.
            if (game.Width < 400 || game.Height < 300) { active = false; Hide(); HeroPanel.Hide(); SessionBox.Hide(); Guide.Preview.Hide(); Tools.Hide(); Odds.Hide(); Buffs.Hide(); Gold.Hide(); History.Hide(); DuosHistory.Hide(); Zoom.Hide(); return false; }
            active = true;
            // The panel is no wider than half the game, sits 12 px in from the right edge and 20
            // px from the top. Collapsed it is 54 px tall, or 204 px with pins; expanded it is
            // min(900, game height − 40).
            int width = Math.Min(main.Settings.OverlayWidth, game.Width / 2);
            Place(new Rectangle(game.Right - width - 12, game.Top + 20, width, Guide.Collapsed ? 54 + (HasPins ? 150 : 0) : Math.Min(900, game.Height - 40)));
            if (main.Scenes.InLobby || main.Previewing
                || main.State.Battlegrounds && !main.State.Complete)
                SessionBox.Follow(game);
            else SessionBox.Hide();
            Guide.Sync(); HeroPanel.Follow(game);
            // The odds bar is 500×90, centred 12 px below the game's top, and shows only during an
            // unfinished Battlegrounds game outside the "BACON" scene.
            if (main.State.Battlegrounds && !main.State.Complete && main.Scenes.Scene != "BACON")
            {
                Odds.Place(new Rectangle(game.X + game.Width / 2 - 250, game.Top + 12, 500, 90));
                Odds.Invalidate();
            }
            else Odds.Hide();
            Buffs.Follow(game); Gold.Follow(game);
            // An unforced refresh is cheap, because the signature check skips rebuilding when no
            // fight changed.
            Tools.RefreshHistory(false);
            Invalidate();
            return true;
        }
        /// <summary>
        /// Re-applies the panel geometry from the last game rectangle without querying the window
        /// again. It does nothing until Follow has succeeded.
        /// </summary>
        public void RefreshLayout()
        {
            if (!active) return;
            int width = Math.Min(main.Settings.OverlayWidth, game.Width / 2);
            Place(new Rectangle(game.Right - width - 12, game.Top + 20, width, Guide.Collapsed ? 54 + (HasPins ? 150 : 0) : Math.Min(900, game.Height - 40)));
        }

        /// <summary>
        /// Maps a cursor position to row 0–7 of a vertical column, or −1. The column is centred in
        /// a band b.Height×4/3 wide, starts at 15% of the height, and each row is 0.69×height/8
        /// tall. For b=(0,0,1600,900): band left 200, row height 77.625, top 135. Cursor (240,300)
        /// gives row floor(165/77.625)=2 and rowLeft 200+1.2×5=206, and since 240 lies within
        /// 206–283.6, it returns 2.
        /// </summary>
        public static int HoverSlot(Point cursor, Rectangle b)
        {
            double height = b.Height * 4.0 / 3.0, left = b.Left + (b.Width - height) / 2.0;
            double slot = b.Height * 0.69 / 8.0, top = b.Top + b.Height * 0.15;
            int row = (int)Math.Floor((cursor.Y - top) / slot);
            if (row < 0 || row > 7) return -1;
            // Each row's hit area shifts right by 0.1% of the band width for every row above the
            // last.
            double rowLeft = left + height * 0.001 * (7 - row);
            return cursor.X >= rowLeft && cursor.X <= rowLeft + slot && cursor.Y >= top ? row : -1;
        }

        private void Hover()
        {
            // While the overlay is being dragged with Alt, the popups keep their current state.
            if (OverlayDrag.Alt) return;
            if (!active || !main.State.Battlegrounds
                || main.State.Complete || main.Scenes.InLobby
                || main.Scenes.Loading || Tools.Visible)
            { History.Hide(); DuosHistory.Hide(); return; }
            // Duos games use team-level hover areas, and the single-opponent popup is hidden.
            if (main.State.Duos)
            {
                int hoveredTeam = DuosHistoryPopup.TeamAt(Cursor.Position, game);
                History.Hide();
                if (hoveredTeam < 0) { DuosHistory.Hide(); return; }
                DuosHistory.Display(hoveredTeam, game);
                return;
            }
            DuosHistory.Hide();
            int slot = HoverSlot(Cursor.Position, game);
            if (slot < 0) { History.Hide(); DuosHistory.Hide(); return; }
            var opponent = main.State.Portrait(slot);
            if (opponent == null) { History.Hide(); DuosHistory.Hide(); return; }
            // TryGetValue leaves fight null for an opponent never faced, so Display shows the "not
            // faced yet" message.
            FightSnapshot fight; main.State.LastFights.TryGetValue(opponent.N("PLAYER_ID"), out fight);
            History.Display(fight, main.Catalog.Name(opponent.CardId) + " · not faced yet", game);
        }

        /// <summary>
        /// The static image event is detached before disposal so later image changes cannot reach a
        /// disposed form. The timer is stopped and every window created in the constructor is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ArtCache.Changed -= ImagesChanged;
                hoverTimer.Stop(); hoverTimer.Dispose();
                Tools.Dispose(); History.Dispose(); DuosHistory.Dispose(); Odds.Dispose(); Buffs.Dispose(); Gold.Dispose(); Zoom.Dispose(); Guide.Dispose(); SessionBox.Dispose(); HeroPanel.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
