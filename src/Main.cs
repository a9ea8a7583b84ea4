/*
 * Main is the app's dashboard window and its controller. The constructor loads settings, match
 * history and the per-mode session through Store, builds six tab pages, and wires a tray icon,
 * global hotkeys and a 500 ms timer. Each Tick refreshes public data hourly by running a bundled
 * node script. It finds the running Hearthstone process and its power log, reopens a LiveReader
 * when the log changes, takes the reader's latest MatchState, records finished matches and
 * positions the Overlay. Finished matches all pass through Record, which drops duplicates by key
 * and writes history.json and the matching session file. Closing the window only hides it unless
 * `closing` is set first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TavernLens {
    public class Main:Form {
        /// <summary>
        /// Win32 RegisterHotKey modifier flags. MOD_NOREPEAT stops a held key combination from
        /// firing again on auto-repeat. WM_HOTKEY is the message those registrations deliver to
        /// WndProc.
        /// </summary>
        const uint MOD_CONTROL=0x0002, MOD_SHIFT=0x0004, MOD_NOREPEAT=0x4000;
        const int WM_HOTKEY=0x0312;
        /// <summary>
        /// These fields are public because Overlay, RatingReader and the other helpers are given
        /// this form and read them. When `preview` is true the overlay follows the dashboard window
        /// instead of the game; Tick clears it as soon as a game window is found.
        /// </summary>
        public Settings Settings; public Catalog Catalog; public MatchState State; public Overlay Overlay; public CombatRunner Combat; bool preview;
        public SceneState Scenes;
        public bool Previewing { get { return preview; } }
        public RatingReader Rating;
        public SessionData Session;
        /// <summary>
        /// Follows LoadingScreen.log in the same folder as the active power log and feeds its lines
        /// into Scenes. Tick reopens it whenever a new power log is adopted.
        /// </summary>
        readonly Tail sceneTail = new Tail();
        LiveReader reader; readonly TabControl tabs=new TabControl();
        readonly Label connection=new Label();
        readonly Label fresh=new Label(),liveTitle=new Label(),statsTitle=new Label();
        readonly DataGridView board=Theme.Grid(), lobby=Theme.Grid(), heroes=Theme.Grid(), comps=Theme.Grid(), cards=Theme.Grid(), historyGrid=Theme.Grid();
        CorePreview corePreview;
        readonly TextBox heroSearch=new TextBox(), cardSearch=new TextBox(), compSearch=new TextBox();
        readonly Article details=new Article(), sources=new Article();
        readonly ComboBox tribe=new DarkCombo(), kind=new DarkCombo();
        /// <summary>
        /// `history` holds matches for both modes, and FillHistory filters it by mode. Tick uses
        /// `logPath` with `logCreated` to decide whether the log is new. `selectedComp` is the
        /// composition name that "Pin to overlay" hands to the overlay.
        /// </summary>
        readonly List<MatchRecord> history; readonly Tail tail=new Tail(); string logPath="", error="", selectedComp="";
        readonly System.Windows.Forms.Timer timer=new System.Windows.Forms.Timer();
        /// <summary>
        /// With `lastUpdate` at MinValue, the first Tick starts a web refresh. With `lastDiscover`
        /// at MinValue, the next Tick that sees a game window searches for the log at once.
        /// `updating` and `importing` stop overlapping refreshes and imports. `renders` counts
        /// ticks so RenderLive runs on every second one. `liveSignature` is the last state
        /// RenderLive drew.
        /// </summary>
        NotifyIcon tray; DateTime lastDiscover=DateTime.MinValue, lastUpdate=DateTime.MinValue, logCreated=DateTime.MinValue; bool updating,closing,importing; int renders; string liveSignature="", updateStatus="";
        public Main(){Settings=Store.Read("settings.json",new Settings());Catalog=new Catalog();State=new MatchState();Combat=new CombatRunner();Scenes=new SceneState();Session=Store.Read<SessionData>("session.json",new SessionData());
            Icon = BrandAssets.AppIcon;
            Text="TavernLens · Battlegrounds companion"; Size=new Size(1320,860); MinimumSize=new Size(1180,740); StartPosition=FormStartPosition.CenterScreen; BackColor=Theme.Bg; ForeColor=Theme.Ink; Font=Theme.Font(10,false);
            // History is loaded before the State callbacks are attached, so Record's duplicate
            // check sees stored matches from the first callback on.
            history=Store.Read("history.json",new List<MatchRecord>());State.OnComplete=Record;State.OnCombat=OnCombat;
            var header=new BrandHeader();header.Controls.Add(Theme.Label("TavernLens",86,25,280,34,23,Theme.Ink)); header.Controls.Add(Theme.Label("A BETTER VIEW OF THE BATTLEGROUNDS",89,65,335,20,8,Theme.Muted));
            // The mode comes from the saved DataMode. Session is then loaded from that mode's own
            // file, which keeps Solo and Duos session results apart.
            Catalog.Duos=Settings.DataMode=="Duos";Session=Store.Read<SessionData>(Catalog.Duos?"session-duos.json":"session.json",new SessionData());
            connection.SetBounds(490,29,720,24);connection.Font=Theme.Font(10,true);connection.BackColor=Color.Transparent;fresh.BackColor=Color.Transparent;connection.ForeColor=Theme.Green;fresh.SetBounds(490,57,720,48);fresh.Font=Theme.Font(9,false);fresh.ForeColor=Theme.Muted;header.Controls.Add(connection);header.Controls.Add(fresh);
            var actions=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=61,Padding=new Padding(22,13,0,0),BackColor=Theme.Panel};
            // The toggle goes through SaveSettings, so the flag is persisted and the setup text is
            // rebuilt.
            actions.Controls.Add(Theme.Button("Show / hide overlay",delegate{Settings.OverlayEnabled=!Settings.OverlayEnabled;SaveSettings();}));
            // Turning preview on forces the overlay enabled and interactive and attaches it to
            // this window. Turning it off only hides the overlay, and Tick resumes following the
            // game window.
            actions.Controls.Add(Theme.Button("Preview overlay",delegate{preview=!preview;if(preview){Settings.OverlayEnabled=true;Overlay.SetInteractive(true);Overlay.Follow(Handle,true);}else Overlay.Hide();}));
            actions.Controls.Add(Theme.Button("Refresh web data",delegate{RefreshWeb();}));
            // Setting `closing` before Close lets FormClosing carry out the full shutdown instead
            // of hiding to the tray.
            actions.Controls.Add(Theme.Button("Minimize to tray",delegate{Hide();}));actions.Controls.Add(Theme.Button("Exit",delegate{closing=true;Close();}));
            // A fixed item size one pixel tall with flat buttons collapses the native tab strip.
            // Pages are switched through the NavigationRail built over the same TabControl.
            tabs.Dock=DockStyle.Fill;tabs.Appearance=TabAppearance.FlatButtons;tabs.SizeMode=TabSizeMode.Fixed;tabs.ItemSize=new Size(0,1);tabs.Multiline=true;
            // Build order fixes the page indices. CapturePreview relies on index 2 being
            // Compositions and index 3 being Card library.
            BuildLive();BuildHeroes();BuildComps();BuildCards();BuildStats();BuildSources();
            // Each page gets a large heading taken from its tab text and docked at the top.
            foreach (TabPage p in tabs.TabPages) { var eyebrow = new Label { BackColor = Color.Transparent, Text = p.Text, Dock = DockStyle.Top, Height = 48, Font = Theme.Font(23, true), ForeColor = Theme.Ink }; p.Controls.Add(eyebrow); }
            Controls.Add(Design.MountDeck(tabs));Controls.Add(new NavigationRail(tabs));Controls.Add(header);Controls.Add(actions); Design.StyleTree(this);
            // If the session has no games yet, its start rating is moved to the current rating, so
            // a fresh session begins from where the player is now.
            if (Session.Games.Count==0) Session.StartRating=Session.CurrentRating;
            // CreateControl creates the overlay's window handle up front, so Follow and
            // SetInteractive can act on it before it is first shown.
            Rating=new RatingReader(this);Overlay=new Overlay(this);Overlay.CreateControl();RenderLive();
            tray=new NotifyIcon{Icon=BrandAssets.AppIcon,Text="TavernLens — Battlegrounds",Visible=true};var m=new ContextMenuStrip();m.Items.Add("Open dashboard",null,delegate{ShowDashboard();});
            m.Items.Add("Toggle overlay",null,delegate{Settings.OverlayEnabled=!Settings.OverlayEnabled;SaveSettings();});m.Items.Add("Exit",null,delegate{closing=true;Close();});tray.ContextMenuStrip=m;
            tray.DoubleClick+=delegate{ShowDashboard();};
            // Hotkeys are registered in Shown because the window handle exists by then. Using `&`
            // instead of `&&` makes all three registrations run even when an earlier one fails.
            // Ids 1–3 match WndProc and the unregister loop in FormClosing.
            Shown+=delegate{if(!(Native.RegisterHotKey(Handle,1,MOD_NOREPEAT|MOD_CONTROL|MOD_SHIFT,(uint)'O')&Native.RegisterHotKey(Handle,2,MOD_NOREPEAT|MOD_CONTROL|MOD_SHIFT,(uint)' ')&Native.RegisterHotKey(Handle,3,MOD_NOREPEAT|MOD_CONTROL|MOD_SHIFT,(uint)'D')))error="Some hotkeys are used by another app; tray controls remain available.";ShowComp();fresh.Text=Catalog.Freshness;connection.Text="WAITING FOR HEARTHSTONE";AutoUpdater.Check(this);ArtCleanup.PruneInBackground(Catalog.Cards.build);};
            // A user close (title-bar X) is cancelled and turned into a hide. Any other close, or
            // one with `closing` set, tears down. The timer stops first so Tick cannot run against
            // readers being disposed. Populate then fills every grid once at the end of
            // construction.
            FormClosing+=delegate(object s,FormClosingEventArgs e){if(!closing&&e.CloseReason==CloseReason.UserClosing){e.Cancel=true;Hide();return;}timer.Stop();Rating.Dispose();tail.Dispose();if(reader!=null)reader.Dispose();sceneTail.Dispose();Overlay.Close();tray.Dispose();for(int i=1;i<=3;i++)Native.UnregisterHotKey(Handle,i);};Populate();
            // In diagnostic mode the timer never starts, so no web refresh, log polling or overlay
            // tracking takes place.
            timer.Interval=500;timer.Tick+=delegate{Tick();};if(!Program.DiagnosticMode)timer.Start();
        }
        /// <summary>
        /// Each page is appended to `tabs`, so a page's index equals its position in the build
        /// order.
        /// </summary>
        TabPage Page(string name){var p=new TavernPage(name){BackColor=Theme.Bg,ForeColor=Theme.Ink,Padding=new Padding(24)};tabs.TabPages.Add(p);return p;}
        Control Bar(string text){return new Label{Text=text,Dock=DockStyle.Top,Height=65,ForeColor=Theme.Muted,Font=Theme.Font(9.5f,false),Padding=new Padding(0,10,12,10)};}
        void BuildLive() { var p=Page("Live match"); liveTitle.BackColor=Color.Transparent; liveTitle.Dock=DockStyle.Top;liveTitle.Height=76;liveTitle.Font=Theme.Font(15,true);liveTitle.ForeColor=Theme.Green;p.Controls.Add(liveTitle);
            // The split is given a size before SplitterDistance is set. A SplitContainer can
            // reject a distance that does not fit its current width, and 550 may not fit the
            // default size.
            var split=new SplitContainer{Dock=DockStyle.Fill,Orientation=Orientation.Vertical,BackColor=Theme.Bg,SplitterWidth=14};split.Size = new System.Drawing.Size(1000, 480); split.SplitterDistance=550;p.Controls.Add(split);
            // Bringing the fill-docked split to the front of the z-order makes it take the space
            // left after the top-docked title, instead of sliding under it.
            split.BringToFront();
            Theme.Columns(board,"Position","Minion","Attack","Health","Keywords");Theme.Columns(lobby,"Hero","Tier","Health","Place");
            split.Panel1.Controls.Add(board);split.Panel1.Controls.Add(Bar("YOUR OBSERVED BOARD · combat buffs may be temporary"));
            split.Panel2.Controls.Add(lobby);split.Panel2.Controls.Add(Bar("LOBBY · last visible hero state"));}
        void SearchStyle(TextBox box){box.Width=260;box.BackColor=Theme.Panel;box.ForeColor=Theme.Ink;box.BorderStyle=BorderStyle.FixedSingle;box.Font=Theme.Font(11,false);box.Margin=new Padding(0,4,12,0);}
        void BuildHeroes() { var p=Page("Hero rankings"); Theme.Columns(heroes,"Rank","Hero","Avg place","Pick %","Games");p.Controls.Add(heroes);
            var bar=new FlowLayoutPanel { Dock=DockStyle.Top,Height=46 };SearchStyle(heroSearch);bar.Controls.Add(heroSearch);bar.Controls.Add(Theme.Button("Statistics by Firestone",delegate{var h=Selected<HeroRank>(heroes);if(h!=null)Theme.Link("https://www.firestoneapp.com/");}));p.Controls.Add(bar);
            p.Controls.Add(Bar("Search hero names. Lower average placement is better. Selected mode · all ranks · source patch. These are population averages, not lobby-specific odds."));heroSearch.TextChanged+=delegate{FillHeroes();};}
        void BuildComps() { var p=Page("Compositions");
            // The fill weights sum to 335, so the composition name column gets about 190/335 ≈ 57%
            // of the grid width and the tier column about 12%.
            var split=new SplitContainer{Dock=DockStyle.Fill,SplitterWidth=15};split.Size = new System.Drawing.Size(1000, 500); split.SplitterDistance=460; Theme.Columns(comps,"Tier","Composition","Avg","Top 4 %");comps.Columns[0].FillWeight=40;comps.Columns[1].FillWeight=190;comps.Columns[2].FillWeight=45;comps.Columns[3].FillWeight=60;split.Panel1.Controls.Add(comps);
            details.Dock=DockStyle.Fill;details.BackColor=Theme.Panel;details.ForeColor=Theme.Ink;details.Font=Theme.Font(11,false);split.Panel2.Controls.Add(details);corePreview=new CorePreview(Catalog);split.Panel2.Controls.Add(corePreview);
            // The pin stores the selected composition's name on the overlay and forces a repaint
            // so the change appears at once.
            var buttons=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=47,Padding=new Padding(0,6,0,0)};buttons.Controls.Add(Theme.Button("Pin to overlay",delegate{Overlay.Pinned=selectedComp;Overlay.Invalidate();}));buttons.Controls.Add(Theme.Button("Statistics by Firestone",delegate{var c=Selected<Comp>(comps);if(c!=null)Theme.Link("https://www.firestoneapp.com/");}));split.Panel2.Controls.Add(buttons);
            p.Controls.Add(split); var bar=new FlowLayoutPanel{Dock=DockStyle.Top,Height=43};SearchStyle(compSearch);bar.Controls.Add(compSearch);bar.Controls.Add(Theme.Button("Clear pin",delegate{Overlay.Pinned="";}));p.Controls.Add(bar);
            p.Controls.Add(Bar("Source tiers and core setups · select a comp to inspect its pieces. Core overlap is a watchlist, not a recommendation to force a build."));compSearch.TextChanged+=delegate{FillComps();};comps.SelectionChanged+=delegate{ShowComp();};}
        void BuildCards() { var p=Page("Card library");Theme.Columns(cards,"Tier","Card","Tribe","Attack","Health","Text");cards.Columns[1].FillWeight=170;cards.Columns[5].FillWeight=330;p.Controls.Add(cards);
            // The order of the `kind` items (0 pool minions, 1 spells, 2 heroes, 3 all) is the
            // order FillCards tests. Tribe index 0 means no filter; any other entry is matched as
            // a substring of the card's tribe text.
            var bar=new FlowLayoutPanel{Dock=DockStyle.Top,Height=45};SearchStyle(cardSearch);bar.Controls.Add(cardSearch);kind.DropDownStyle=ComboBoxStyle.DropDownList;kind.Items.AddRange(new object[]{"Pool minions","Pool spells","Heroes","All BG cards"});kind.SelectedIndex=0;kind.Width=150;bar.Controls.Add(kind);tribe.DropDownStyle=ComboBoxStyle.DropDownList;tribe.Items.AddRange(new object[]{"All tribes","ABERRATION","BEAST","DEMON","DRAGON","ELEMENTAL","MECHANICAL","MURLOC","PIRATE","QUILBOAR","UNDEAD"});tribe.SelectedIndex=0;tribe.Width=155;bar.Controls.Add(tribe);p.Controls.Add(bar);
            p.Controls.Add(Bar("HearthstoneJSON · pool flags reflect the client database and may lag server hotfixes. Search names or card text; tavern tier appears in the first column."));
            cardSearch.TextChanged+=delegate{FillCards();};kind.SelectedIndexChanged+=delegate{FillCards();};tribe.SelectedIndexChanged+=delegate{FillCards();};}
        void BuildStats() { var p=Page("My stats");Theme.Columns(historyGrid,"Finished","Hero","Place","Turns","Client build");p.Controls.Add(historyGrid);statsTitle.Dock=DockStyle.Top;statsTitle.Height=65;statsTitle.Font=Theme.Font(15,true);statsTitle.ForeColor=Theme.Green;p.Controls.Add(statsTitle);
            var b=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=43};b.Controls.Add(Theme.Button("Import a Power log",delegate{Import();}));b.Controls.Add(Theme.Button("Export CSV",delegate{Export();}));p.Controls.Add(b);p.Controls.Add(Bar("Local results for the selected mode · duplicate matches are ignored. MMR and results missing from the log are not guessed."));}
        void BuildSources() { var p=Page("Setup and sources");sources.Dock=DockStyle.Fill;sources.BackColor=Theme.Bg;sources.ForeColor=Theme.Ink;sources.Font=Theme.Font(11,false);p.Controls.Add(sources);
            var actions=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=82,WrapContents=true};
            // Resetting `lastDiscover` makes the next Tick search for the log at once instead of
            // waiting out its 3-second interval.
            actions.Controls.Add(Theme.Button("Enable tracking",delegate{try{TrackingSetup.Enable(Settings.HearthstonePath);lastDiscover=DateTime.MinValue;UpdateSources();MessageBox.Show("Tracking logs are enabled. Fully close Hearthstone, reopen it and enter a match. Your existing logging configuration was backed up.","Tracking setup");}catch(Exception x){MessageBox.Show("Could not enable logging: "+x.Message,"Tracking setup");}}));
            // A chosen folder is accepted only if it contains Hearthstone.exe. The dialog is
            // disposed in `finally`, including on that early return.
            actions.Controls.Add(Theme.Button("Choose Hearthstone folder",delegate{var d=new FolderBrowserDialog{Description="Choose the folder containing Hearthstone.exe"};try{if(d.ShowDialog()==DialogResult.OK){
                if(!File.Exists(Path.Combine(d.SelectedPath,"Hearthstone.exe"))){MessageBox.Show("That folder does not contain Hearthstone.exe.");return;}
                Settings.HearthstonePath=d.SelectedPath;SaveSettings();lastDiscover=DateTime.MinValue;}}finally{d.Dispose();}}));
            actions.Controls.Add(Theme.Button("Open Blizzard news",delegate{Theme.Link("https://hearthstone.blizzard.com/en-us/news");}));
            actions.Controls.Add(Theme.Button("Firestone statistics", delegate { Theme.Link("https://www.firestoneapp.com/"); }));
            // The overlay width moves in steps of 25 and is clamped to 270–520. For example,
            // "smaller" at 280 gives 270, not 255.
            actions.Controls.Add(Theme.Button("Overlay smaller",delegate{Settings.OverlayWidth=Math.Max(270,Settings.OverlayWidth-25);SaveSettings();}));
            actions.Controls.Add(Theme.Button("Overlay larger",delegate{Settings.OverlayWidth=Math.Min(520,Settings.OverlayWidth+25);SaveSettings();}));
            p.Controls.Add(actions);
        }
        /// <summary>
        /// Returns the first selected row's Tag as T. It returns null when nothing is selected or
        /// the tag holds another type. The Fill methods put each row's record into Tag for this.
        /// </summary>
        static T Selected<T>(DataGridView g) where T:class{return g.SelectedRows.Count>0?g.SelectedRows[0].Tag as T:null;}
        public void ShowDashboard() { Show();WindowState=FormWindowState.Normal;Activate();}
        /// <summary>
        /// Safe to call from a worker thread because it re-posts itself to the UI thread with
        /// BeginInvoke. The stored `updateStatus` is also appended to the freshness text on every
        /// Tick.
        /// </summary>
        public void SetUpdateStatus(string value) { if(IsDisposed)return;if(InvokeRequired){BeginInvoke(new Action<string>(SetUpdateStatus),value);return;}connection.Text=updateStatus=value; }
        /// <summary>
        /// Uses the same UI-thread marshalling as SetUpdateStatus. `closing` makes FormClosing shut
        /// down fully instead of hiding.
        /// </summary>
        public void ExitForUpdate() { if(IsDisposed)return;if(InvokeRequired){BeginInvoke(new Action(ExitForUpdate));return;}closing=true;Close(); }
        /// <summary>
        /// Art for both boards is requested before any early return, so pictures are cached even
        /// when no simulation runs. A simulation starts only once the reader has caught up with the
        /// live log and no other run is in progress.
        /// </summary>
        async void OnCombat(FightSnapshot f) { var keys=new List<string>(); foreach(Entity e in System.Linq.Enumerable.Concat(f.Enemy,f.Friendly)) keys.Add(e.CardId); ArtCache.Request(keys,Catalog.Cards.build); if(reader==null || !reader.CaughtUp || Combat.Busy) return; await Combat.Run(f); }
        public void SavePreferences() { SaveSettings(); }
        /// <summary>
        /// The file name follows the current mode. A write failure is shown in the status text
        /// instead of being thrown.
        /// </summary>
        public void SaveSession() { try { Store.Write(Catalog.Duos?"session-duos.json":"session.json",Session); } catch (Exception e) { error="Session save failed: "+e.Message; } }
        /// <summary>
        /// Returns immediately when the mode is unchanged, so Tick can call it every tick. The
        /// outgoing session is saved before Catalog.Duos flips, because SaveSession picks the file
        /// name from that flag. The other mode's session is then loaded, the rating confirmation
        /// reset, and the overlay lists and grids refreshed.
        /// </summary>
        public void SwitchMode(bool duos) { if(Catalog.Duos==duos)return;SaveSession();Catalog.Duos=duos;Settings.DataMode=duos?"Duos":"Solo";Session=Store.Read<SessionData>(duos?"session-duos.json":"session.json",new SessionData());if(Rating!=null)Rating.ResetConfirmation();if(Overlay!=null){Overlay.Guide.RefreshRows(true);Overlay.Tools.FilterCards();}Populate();SaveSettings(); }
        /// <summary>
        /// Also rebuilds the setup text, which shows the Hearthstone folder and overlay-related
        /// state.
        /// </summary>
        void SaveSettings() { try { Store.Write("settings.json", Settings); } catch (Exception e) { error = "Could not save settings: " + e.Message; } UpdateSources(); }
        void Populate(){FillHeroes();FillComps();FillCards();FillHistory();UpdateSources();}
        /// <summary>
        /// Filtering is a case-insensitive substring test on the hero name. Rows are ordered by
        /// rank, and each row's Tag keeps its HeroRank for Selected.
        /// </summary>
        void FillHeroes(){heroes.Rows.Clear();foreach(var h in Catalog.Meta.heroes.Where(x=>x.name.IndexOf(heroSearch.Text,StringComparison.OrdinalIgnoreCase)>=0).OrderBy(x=>x.rank)){var r=heroes.Rows[heroes.Rows.Add(h.rank,h.name,h.avg.ToString("0.00"),h.pick.ToString("0.0"),h.games)];r.Tag=h;}}
        /// <summary>
        /// Tiers sort by their position in "SABCDF", so S comes first; a tier not in that string
        /// gets -1 and sorts ahead of S. Within a tier, lower average placement comes first.
        /// Unranked comps show dashes. ShowComp runs at the end so the details follow whatever row
        /// is selected after the refill.
        /// </summary>
        void FillComps(){comps.Rows.Clear();foreach(var c in Catalog.BuildMeta.comps.Where(x=>x.name.IndexOf(compSearch.Text,StringComparison.OrdinalIgnoreCase)>=0).OrderBy(x=>"SABCDF".IndexOf(x.tier)).ThenBy(x=>x.avg)){var r=comps.Rows[comps.Rows.Add(c.tier,c.name,c.unranked?"—":c.avg.ToString("0.0"),c.unranked?"—":c.top4.ToString("0.0"))];r.Tag=c;}
            ShowComp(); }
        /// <summary>
        /// A card must pass Catalog.Available, the kind filter, the tribe filter and a search over
        /// its name and text joined together. Tier 0 is shown as a dash and sorts first.
        /// </summary>
        void FillCards() { cards.Rows.Clear(); foreach (Card c in Catalog.Cards.cards.Where(c => Catalog.Available(c) && (kind.SelectedIndex == 0 ? c.pool : kind.SelectedIndex == 1 ? c.spell : kind.SelectedIndex == 2 ? c.hero : true) && (tribe.SelectedIndex <= 0 || c.tribe.Contains(tribe.Text)) && (c.name + " " + c.text).IndexOf(cardSearch.Text, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(c => c.tier).ThenBy(c => c.name)) cards.Rows.Add(c.tier == 0 ? "—" : c.tier.ToString(), c.name, c.tribe, c.attack, c.health, c.text); }
        /// <summary>
        /// With no selection it returns early and leaves the previous details text. The first lines
        /// are name, blank, tier/average, first/top-four, blank; the unranked branch below relies
        /// on that order.
        /// </summary>
        void ShowComp(){Comp c=Selected<Comp>(comps);if(c==null)return;selectedComp=c.name;if(corePreview!=null){corePreview.Comp=c;corePreview.Invalidate();}List<string> lines=new List<string>{c.name.ToUpperInvariant(),"","Tier "+c.tier+"  ·  "+c.avg.ToString("0.0")+" avg placement",c.first+"% first  ·  "+c.top4+"% top four  ·  "+c.games+" games","",Catalog.Freshness,"","CORE PIECES (not a positioning order)",""};
            // Each core card lists its name, tavern tier and text, with markers when card data is
            // missing or the card is not flagged in the pool.
            foreach(var id in c.core){Card card=Catalog.Get(id);lines.Add("• "+Catalog.Name(id)+(card==null?" [missing card data]":"  ·  Tavern "+card.tier+(card.pool?"":" [not flagged in pool]")));if(card!=null)lines.Add("   "+card.text);lines.Add("");}
            lines.Add("OPTIONAL PIECES");foreach(var id in c.addons)lines.Add("• "+Catalog.Name(id));lines.AddRange(new[]{"","SETUP CHECKLIST","Identify the core engine before committing. Keep room to buy and cycle cards. Use each card's current text to decide trigger order, and inspect the opponent before changing positioning.","","Core-piece lists are a starting point for your plan. Population placement does not predict your current board's combat result.","","Public statistics: Firestone public statistics · used with permission","Scope: "+Catalog.BuildMeta.scope});
            // For unranked comps, RemoveRange(2,3) drops the tier/average line, the first/top-four
            // line and the blank after them (indices 2–4). The three-line Duos guide header is
            // inserted at the same place, so no placement figures are shown.
            if(!string.IsNullOrEmpty(c.detailError))lines.Add("Board unavailable: "+c.detailError);if(c.unranked){lines.RemoveRange(2,3);lines.InsertRange(2,new[]{"DUOS MECHANIC GUIDE · UNRANKED",c.notes??"","No verified Duos build-placement statistics are available."});}details.Text=string.Join(Environment.NewLine,lines);}
        /// <summary>
        /// A record counts as Duos when its mode contains "DUO"; a null mode counts as Solo.
        /// Parsable end times are shown in local time as "dd MMM HH:mm", and anything else is shown
        /// raw.
        /// </summary>
        void FillHistory(){historyGrid.Rows.Clear();var rows=history.Where(r=>(r.mode??"").Contains("DUO")==Catalog.Duos).ToList();foreach(MatchRecord r in rows.OrderByDescending(x=>x.endedAt)){DateTime f;string date=DateTime.TryParse(r.endedAt,out f)?f.ToLocalTime().ToString("dd MMM HH:mm"):r.endedAt;historyGrid.Rows.Add(date,Catalog.Name(r.hero),r.placement,r.turns,r.build);}
            // The success threshold is placement ≤ 2 in Duos and ≤ 4 in Solo. For example, Solo
            // placements 1, 3, 5, 4, 8 give "4.20 avg place", 3/5 = "60% top four" and 1 win. The
            // empty check avoids Average on an empty list and a divide by zero.
            statsTitle.Text=rows.Count==0?"No recorded matches yet":rows.Count+" matches    ·    "+rows.Average(x=>x.placement).ToString("0.00")+" avg place    ·    "+(100.0*rows.Count(x=>x.placement<=(Catalog.Duos?2:4))/rows.Count).ToString("0")+(Catalog.Duos?"% top two    ·    ":"% top four    ·    ")+rows.Count(x=>x.placement==1)+" wins";}
        /// <summary>
        /// A match whose key is already in history is ignored, so replayed or re-imported logs add
        /// nothing. The session is updated only for live matches (a reader exists and no import is
        /// running). A match from the other mode goes straight into that mode's session file
        /// without switching the dashboard. History is rewritten and the grid refreshed every time.
        /// </summary>
        void Record(MatchRecord r){if(history.Any(x=>x.key==r.key))return;history.Add(r);if(reader!=null&&!importing){bool duo=(r.mode??"").Contains("DUO");if(duo==Catalog.Duos){Session.Add(r);SaveSession();}else{SessionData s=Store.Read<SessionData>(duo?"session-duos.json":"session.json",new SessionData());s.Add(r);Store.Write(duo?"session-duos.json":"session.json",s);}}try{Store.Write("history.json",history);}catch(Exception e){error="History save failed: "+e.Message;}FillHistory();}
        void UpdateSources(){
            // Rebuilt from current settings, tracking state, log path and catalog status. It runs
            // after settings saves, log changes and Populate so the page never shows stale paths.
            sources.Text=string.Join("\n",new[]{"TAVERNLENS — GET CONNECTED","","Exit the previous TavernLens from its tray menu, then run TavernLens.exe. Use Solo or Duos Battlegrounds in windowed or borderless mode.","","Minions opens the illustrated tribe/tavern-tier browser. Builds opens illustrated core and optional cards. Fights opens the latest recorded board for each opponent. Hover a native leaderboard portrait for a row of remembered minion pictures.","","Hold ALT and drag any overlay panel to move it. Positions are saved. Ctrl+Shift+O shows/hides everything. Ctrl+Shift+Space locks/unlocks interaction. Ctrl+Shift+D opens the dashboard. Closing the dashboard keeps the tray app running.","","Hearthstone folder: "+Settings.HearthstonePath,"Logging configuration: "+(TrackingSetup.Enabled()?"Enabled":"Missing or incomplete — click Enable tracking"),"Log: "+(string.IsNullOrEmpty(logPath)?"Not found — enter a match after restarting Hearthstone":logPath),"","COMBAT ODDS","","Firestone simulator "+CombatRunner.InstalledVersion+" runs locally, up to 1,500 simulations per combat. The panel shows win, draw and loss estimates once minion attacks begin. Previous-fight results are labeled during recruitment.","","EXPERIMENTAL: odds are conditional on visible log state. Unknown opponent hand, some global counters, Dark Gift state and unhandled effects can materially change the result. Sampling error is not the only source of error. Unknown cards, unsupported secret/quest/anomaly state, timeouts and new untested card builds withhold results.","","OPPONENT HISTORY","","Snapshots preserve minion order, card identity, attack, health and keywords at combat opening or before the first attack. Start-of-combat effects may already have happened. Boards are per opponent and reset for a new match. Hero-position mapping must be known from the log; an unmapped portrait does not show a guessed board.","","DATA SOURCES","",Catalog.Freshness,"Card build: "+Catalog.Cards.build+" · checked "+Catalog.Cards.updatedAt,"Rankings: "+Catalog.Meta.source,"Rankings build: "+Catalog.Meta.build,Catalog.Meta.scope,"Retrieved: "+Catalog.Meta.updatedAt,"Official announcement: "+Catalog.Patch.title,Catalog.Patch.url,"","Cards, rankings and patch news refresh on launch and hourly. Images are cached from HearthstoneJSON. Failed sources retain their last usable cache. Simulator program updates require compatibility testing; it will not silently claim support for a new card build.",string.Join("\n",Catalog.Status.errors),"","LOGGING & LIMITS","","If the match log is missing, click Enable tracking here, then fully restart Hearthstone and enter a match. The running game installation is detected automatically when accessible; otherwise use Choose Hearthstone folder. All immediate log folders are checked, including the Logs root. Logging changes preserve other sections and create a backup.","","Combat snapshots remain local. No account names or log uploads are sent. Artwork requests contain card IDs in the image URLs. Public stats are all-ranks population data, and core-piece lists are not positioning instructions.","","Independent personal tool. Hearthstone art and card text belong to Blizzard. Public statistics by Firestone, used with permission. Simulator dependency notices are included in the simulator folder."});}
        async void RefreshWeb(){
            // `lastUpdate` is set when the attempt starts, so a failed refresh also waits an hour
            // before Tick retries.
            if(updating)return;updating=true;lastUpdate=DateTime.UtcNow;connection.Text="Refreshing public data…";
            // Runs the bundled node runtime on the update script on a worker thread. It waits up
            // to 180 000 ms (three minutes), then kills the process and throws; the catch below
            // shows that message. RemoteCompatibility.Sync runs only after the script exits in
            // time.
            try{int status=await Task.Run(delegate{int result;using(var p=Process.Start(new ProcessStartInfo(Path.Combine(Store.Root,"runtime","node.exe"),"\""+Path.Combine(Store.Root,"src","update-data.cjs")+"\""){UseShellExecute=false,CreateNoWindow=true,WorkingDirectory=Store.Root})){if(!p.WaitForExit(180000)){p.Kill();throw new Exception("Refresh timed out; cached data retained.");}result=p.ExitCode;}RemoteCompatibility.Sync();return result;});
                // The new Catalog is built off the UI thread and then adopted into the existing
                // instance, so every object already holding `Catalog` keeps the same reference. A
                // non-zero script exit code becomes a partial-failure message.
                var catalog=await Task.Run(delegate { return new Catalog(); });Catalog.Adopt(catalog);ArtCleanup.PruneInBackground(Catalog.Cards.build);Populate();error=status==0?"":"Some sources could not refresh. See Setup and sources.";
            }catch(Exception e){error=e.Message;}finally{updating=false;}
        }
        /// <summary>
        /// Starts a refresh on the first tick and then whenever an hour has passed since the last
        /// attempt.
        /// </summary>
        void Tick(){if(closing)return;if(lastUpdate==DateTime.MinValue || (DateTime.UtcNow-lastUpdate).TotalHours>=1)RefreshWeb();
            IntPtr win=IntPtr.Zero;bool seenProcess=false;
            // Each process object is disposed by `using`. The install folder is learned from the
            // running executable and saved when it differs. MainModule access can throw, for
            // example when access is denied, and that is ignored. The first process with a main
            // window supplies the window handle.
            foreach(Process p in Process.GetProcessesByName("Hearthstone")) using(p){
                seenProcess=true;
                try{string folder=Path.GetDirectoryName(p.MainModule.FileName);if(File.Exists(Path.Combine(folder,"Hearthstone.exe")) && !string.Equals(Settings.HearthstonePath,folder,StringComparison.OrdinalIgnoreCase)){Settings.HearthstonePath=folder;SaveSettings();lastDiscover=DateTime.MinValue;}}catch{}
                if(p.MainWindowHandle!=IntPtr.Zero){win=p.MainWindowHandle;break;}}
            try{
                // The log search runs at most every 3 seconds and only while the game window
                // exists. A new LiveReader is created when the found path differs or the file's
                // creation time changed (the same path recreated). The old reader is disposed
                // first.
                if(win!=IntPtr.Zero && (DateTime.UtcNow-lastDiscover).TotalSeconds>=3){lastDiscover=DateTime.UtcNow;string found=TrackingSetup.FindLog(Settings.HearthstonePath);if(File.Exists(found) && (found!=logPath || File.GetCreationTimeUtc(found)!=logCreated)){if(reader!=null)reader.Dispose();reader=new LiveReader(found);logPath=found;logCreated=File.GetCreationTimeUtc(found);
                    // Scene tracking and match state restart together with the new log, and Record
                    // and OnCombat are reattached to the fresh State.
                    string scenes=Path.Combine(Path.GetDirectoryName(found),"LoadingScreen.log");sceneTail.Dispose();Scenes=new SceneState();if(File.Exists(scenes))sceneTail.Open(scenes,false,0);State=new MatchState{Stream=found};State.OnComplete=Record;State.OnCombat=OnCombat;UpdateSources();}}
                if(win!=IntPtr.Zero && !string.IsNullOrEmpty(logPath)){if(reader!=null){
                        // State is replaced by the reader's latest snapshot each tick. The mode
                        // switches automatically only during a started, unfinished Battlegrounds
                        // match outside the lobby, so it follows the mode actually being played.
                        State=reader.Latest;if(State.Battlegrounds && State.Started && !State.Complete && !Scenes.InLobby)SwitchMode(State.Duos);
                        // Once a match completes, its fight and team-board data are cleared so old
                        // boards and combat results do not carry into the next match.
                        if(State.Complete) {State.Fights.Clear();State.LastFights.Clear();State.TeamBoards.Clear();State.CurrentFight=null;}
                        // Drain hands over matches the reader has finished; Record discards any it
                        // has already seen.
                        foreach(MatchRecord r in reader.Drain())Record(r);if(reader.Error!="")error="Log reader: "+reader.Error;
                    }sceneTail.Poll(Scenes.Feed,1048576);}
            }catch(Exception e){error="Log reader: "+e.Message;}
            IntPtr foreground=Native.GetForegroundWindow();
            // The first argument is a marker, 1 when any Hearthstone process exists and zero
            // otherwise, not a real window handle. The second is true only in the lobby with the
            // game window in the foreground.
            Rating.Tick(seenProcess?new IntPtr(1):IntPtr.Zero,Scenes.InLobby && foreground==win);
            // A real game window ends preview mode.
            if(win!=IntPtr.Zero)preview=false;
            // Otherwise the overlay tracks the game window. It is visible only when no rating
            // selection is active, no loading screen is up, and the player is in the lobby or in a
            // caught-up Battlegrounds match whose scene is unknown or GAMEPLAY. The game or one of
            // this app's own windows must also have focus, so clicking the overlay does not hide
            // it.
            if(preview)Overlay.Follow(Handle,Visible);
            else Overlay.Follow(win,!Rating.Selecting && !Scenes.Loading && (Scenes.InLobby || (State.Battlegrounds && reader!=null && reader.CaughtUp && (Scenes.Scene=="" || Scenes.Scene=="GAMEPLAY"))) && (foreground==win || Native.IsOurWindow(foreground)));
            // Checks run in order: no window, then no log (with setup hints), then replaying, then
            // not Battlegrounds, then mode and phase. The status is left alone during a refresh so
            // the refresh message stays visible.
            if(!updating)connection.Text=win==IntPtr.Zero?"WAITING FOR HEARTHSTONE":string.IsNullOrEmpty(logPath)?(TrackingSetup.Enabled()?"LOGGING ENABLED · enter a match; restart Hearthstone if just enabled":"SETUP NEEDED · enable tracking in Setup and sources"):reader!=null && !reader.CaughtUp?"RECOVERING CURRENT MATCH…":!State.Battlegrounds?"CONNECTED · ready for your next match":"CONNECTED · "+(Catalog.Duos?"Duos · ":"Solo · ")+State.Phase;
            // A truncated log overrides every other status text.
            fresh.Text=Catalog.Freshness+(string.IsNullOrEmpty(error)?"":"\n"+error)+(updateStatus==""?"":"\n"+updateStatus);if(State.LogTruncated){connection.Text="TRACKING PAUSED · Hearthstone log reached its size limit. Restart Hearthstone after fixing client.config.";}
            // A fallback simulation trigger. It fires when the current fight is past
            // start-of-combat, or in Duos once a partner board is known, the reader has caught up,
            // and the last result's key differs from this fight's. The key check stops the same
            // fight from being simulated on every tick. RenderLive runs on every second tick,
            // about once a second, and only while the dashboard is visible.
            if(!State.LogTruncated && State.CurrentFight!=null && (State.CurrentFight.Stage=="After start-of-combat" || State.Duos && State.CurrentFight.FriendlyPartner!=null) && reader!=null && reader.CaughtUp && Combat.Result.key!=State.CurrentFight.Key && !Combat.Busy) OnCombat(State.CurrentFight);if(++renders%2==0 && Visible)RenderLive();
        }
        void RenderLive() {
            // Health is HEALTH minus DAMAGE, floored at zero, with armor shown separately. For
            // example, HEALTH 30 and DAMAGE 34 shows 0 health.
            MatchState s=State;Entity h=s.Hero;liveTitle.Text=s.Battlegrounds?"Turn "+s.Turn+" · "+s.Phase+" · "+Catalog.Name(h==null?null:h.CardId)+"\n"+(h==null?"":Math.Max(0,h.N("HEALTH")-h.N("DAMAGE"))+" health + "+h.N("ARMOR")+" armor"):"Ready when you enter Battlegrounds";
            // The signature joins the match key, the phase, and each own-board and lobby entity's
            // id, card and tags. Tags are sorted by key so the string does not depend on
            // dictionary order. An unchanged signature means the grids are not rebuilt.
            string sig=s.Key+"|"+s.Phase+"|"+string.Join(";",s.Board(s.Controller).Concat(s.Lobby).Select(x=>x.Id+":"+x.CardId+":"+string.Join(",",x.Tags.OrderBy(t=>t.Key).Select(t=>t.Key+"="+t.Value))));
            // The keyword column lists only those five tags with a value above zero, with
            // underscores turned into spaces; DIVINE_SHIELD becomes "DIVINE SHIELD".
            if(sig==liveSignature)return;liveSignature=sig;board.Rows.Clear();if(s.Battlegrounds)foreach(Entity e in s.Board(s.Controller)){string extra=string.Join(", ",new[]{"TAUNT","DIVINE_SHIELD","REBORN","WINDFURY","VENOMOUS"}.Where(k=>e.N(k)>0).Select(k=>k.Replace('_',' ')));board.Rows.Add(e.N("ZONE_POSITION"),Catalog.Name(e.CardId),e.N("ATK"),Math.Max(0,e.N("HEALTH")-e.N("DAMAGE")),extra);}
            lobby.Rows.Clear();if(s.Battlegrounds)foreach(Entity e in s.Lobby)lobby.Rows.Add(Catalog.Name(e.CardId),e.N("PLAYER_TECH_LEVEL"),Math.Max(0,e.N("HEALTH")-e.N("DAMAGE")),e.N("PLAYER_LEADERBOARD_PLACE"));
        }
        /// <summary>
        /// A second import is refused while one runs. `importing` also keeps Record from writing
        /// imported matches into session files.
        /// </summary>
        async void Import(){if(importing)return;
            var d=new OpenFileDialog{Filter="Hearthstone Power logs|Power*.log|Log files|*.log",InitialDirectory=Path.Combine(Settings.HearthstonePath,"Logs")};
            try{if(d.ShowDialog()!=DialogResult.OK)return;importing=true;connection.Text="Importing match log…";
                // The file is parsed by a separate MatchState whose completions collect into a
                // local list, so the live State and its callbacks are untouched.
                Func<List<MatchRecord>> read=delegate{var made=new List<MatchRecord>();var s=new MatchState{Stream=d.FileName};s.OnComplete=made.Add;foreach(string line in File.ReadLines(d.FileName))s.Feed(line);return made;};
                // Parsing runs on a worker thread, and records are added back on the UI thread.
                // The reported count is the net growth of history after duplicates are dropped; a
                // log with 3 matches, one already stored, reports "2 results imported".
                List<MatchRecord> found=await Task.Run(read);int before=history.Count;foreach(MatchRecord r in found)Record(r);MessageBox.Show((history.Count-before)+" results imported. Incomplete or unrecognized results are skipped.","TavernLens");
            }catch(Exception e){MessageBox.Show(e.Message,"Import failed");}finally{importing=false;d.Dispose();}
        }
        void Export(){
            var d=new SaveFileDialog{Filter="CSV|*.csv",FileName="TavernLens-history.csv"};try{if(d.ShowDialog()!=DialogResult.OK)return;
                // Exports history for both modes, with a mode column to tell them apart. A write
                // failure is reported without closing the app.
                try{File.WriteAllLines(d.FileName,new[]{"finished,hero,placement,turns,build,mode"}.Concat(history.Select(x=>Csv(x.endedAt)+","+Csv(Catalog.Name(x.hero))+","+x.placement+","+x.turns+","+Csv(x.build)+","+Csv(x.mode))));}catch(Exception e){MessageBox.Show(e.Message,"Export failed");}}finally{d.Dispose();}
        }
        /// <summary>
        /// Every field is quoted, with inner quotes doubled. A leading =, +, - or @ gets an
        /// apostrophe prefix so spreadsheet programs read the field as text. For example, =SUM(A1)
        /// becomes "'=SUM(A1)" and say "hi" becomes "say ""hi""".
        /// </summary>
        static string Csv(string value){value=value??"";if(value.Length>0 && "=+-@".Contains(value[0]))value="'"+value;return "\""+value.Replace("\"","\"\"")+"\"";}
        /// <summary>
        /// Hotkey ids match the registrations in Shown: 1 toggles and saves the overlay flag, 2
        /// toggles overlay interaction, 3 opens the dashboard. Every message is still passed to the
        /// base handler.
        /// </summary>
        protected override void WndProc(ref Message m) { if(m.Msg==WM_HOTKEY){int id=m.WParam.ToInt32();if(id==1){Settings.OverlayEnabled=!Settings.OverlayEnabled;SaveSettings();}else if(id==2){Overlay.SetInteractive(!Overlay.Interactive);}else if(id==3){ShowDashboard();}}base.WndProc(ref m);}
        /// <summary>
        /// The timer stops before readers and the overlay are disposed, so no Tick runs against
        /// disposed objects.
        /// </summary>
        protected override void Dispose(bool disposing){if(disposing){timer.Stop();timer.Dispose();tail.Dispose();if(reader!=null)reader.Dispose();if(tray!=null)tray.Dispose();if(Overlay!=null)Overlay.Dispose();}base.Dispose(disposing);}
        /// <summary>
        /// Starts from an empty session, sets `lastUpdate` so no refresh begins, and puts the
        /// overlay into preview on this window before saving screenshots of the dashboard and board
        /// tests.
        /// </summary>
        public void CaptureSidebar(string output){Session=new SessionData();lastUpdate=DateTime.UtcNow;preview=true;Show();Application.DoEvents();Overlay.SetInteractive(true);Overlay.Follow(Handle,true);Directory.CreateDirectory(output);BoardTests.Render(output);SaveShot(this,Path.Combine(output,"App.png"));
            Overlay.Guide.SelectMode(0);Application.DoEvents();SaveShot(Overlay,Path.Combine(output,"Right-Minions.png"));
            Overlay.Guide.Preview.Display("BG31_803",null,Overlay.Guide,0);Application.DoEvents();SaveShot(Overlay.Guide.Preview,Path.Combine(output,"Card-Hover.png"));
            // CopyFromScreen needs an interactive desktop. When it throws Win32Exception, a note
            // file is written in place of the image.
            try{using(Bitmap b=new Bitmap(Overlay.Guide.Preview.Width,Overlay.Guide.Preview.Height)){using(Graphics g=Graphics.FromImage(b))g.CopyFromScreen(Overlay.Guide.Preview.Location,Point.Empty,b.Size);b.Save(Path.Combine(output,"Native-Hover.png"));}}catch(System.ComponentModel.Win32Exception){File.WriteAllText(Path.Combine(output,"Native-capture-note.txt"),"Desktop capture is unavailable in this execution session; compositor alpha attributes are verified by native tests.");}
            Overlay.Guide.Preview.Hide();Overlay.Guide.SelectMode(1);Application.DoEvents();SaveShot(Overlay,Path.Combine(output,"Right-Builds.png"));
            SaveShot(Overlay.SessionBox,Path.Combine(output,"Left-Session.png"));
            if(Catalog.BuildMeta.comps.Count>0){Overlay.Guide.OpenBuild(Catalog.BuildMeta.comps[0].name);Application.DoEvents();SaveShot(Overlay,Path.Combine(output,"Build-Details.png"));}
            // Pins the first composition and collapses the guide, then re-syncs and re-follows so
            // the collapsed layout is measured before the last screenshot. Closing with `closing`
            // set exits the app instead of hiding it.
            if(Catalog.BuildMeta.comps.Count>0)Overlay.Pinned=Catalog.BuildMeta.comps.First().name;Overlay.Guide.Collapsed=true;Overlay.Guide.RefreshRows(false);Overlay.Guide.Sync();Overlay.Follow(Handle,true);Application.DoEvents();SaveShot(Overlay,Path.Combine(output,"Collapsed.png"));
            closing=true;Close();}
        /// <summary>
        /// Pumps messages for about 250 ms in 10 ms steps so pending layout and painting finish
        /// before DrawToBitmap copies the control.
        /// </summary>
        static void SaveShot(Control c,string path){DateTime wait=DateTime.UtcNow.AddMilliseconds(250);while(DateTime.UtcNow<wait){Application.DoEvents();Thread.Sleep(10);}using(Bitmap b=new Bitmap(c.Width,c.Height))
            {c.DrawToBitmap(b,new Rectangle(Point.Empty,b.Size));b.Save(path);}}
        /// <summary>
        /// Saves each tab page as Page-N.png beside `output`, then the Compositions page (index 2)
        /// with its details shown as `output` itself.
        /// </summary>
        public void CapturePreview(string output){lastUpdate=DateTime.UtcNow;Show();Application.DoEvents();
            foreach(TabPage p in tabs.TabPages){tabs.SelectedTab=p;Application.DoEvents();using(Bitmap one=new Bitmap(Width,Height))
                {DrawToBitmap(one,new Rectangle(0,0,Width,Height));one.Save(Path.Combine(Path.GetDirectoryName(output),"Page-"+tabs.SelectedIndex+".png"));}}
            tabs.SelectedIndex=2;ShowComp();Application.DoEvents();using(Bitmap b=new Bitmap(Width,Height))
            {DrawToBitmap(b,new Rectangle(0,0,Width,Height));b.Save(output);}
            // Opens the tools window on its first tab at a fixed rectangle so each of the three
            // tool screenshots has the same size.
            Overlay.Tools.Open(0,new Rectangle(20,20,1100,740));Application.DoEvents();
            using(Bitmap toolInitial=new Bitmap(Overlay.Tools.Width,Overlay.Tools.Height)){Overlay.Tools.DrawToBitmap(toolInitial,new Rectangle(Point.Empty,toolInitial.Size));
                toolInitial.Save(Path.Combine(Path.GetDirectoryName(output),"Minion-browser.png"));}
            Overlay.Tools.Tabs.SelectedIndex=1;Application.DoEvents();using(Bitmap toolBuilds=new Bitmap(Overlay.Tools.Width,Overlay.Tools.Height))
            {Overlay.Tools.DrawToBitmap(toolBuilds,new Rectangle(Point.Empty,toolBuilds.Size));toolBuilds.Save(Path.Combine(Path.GetDirectoryName(output),"Build-guide.png"));}
            Overlay.Tools.Tabs.SelectedIndex=2;Application.DoEvents();using(Bitmap toolFights=new Bitmap(Overlay.Tools.Width,Overlay.Tools.Height))
            {Overlay.Tools.DrawToBitmap(toolFights,new Rectangle(Point.Empty,toolFights.Size));toolFights.Save(Path.Combine(Path.GetDirectoryName(output),"Fight-history.png"));}
            // Shrinks the window to MinimumSize (1180×740) and captures the Card library page
            // (index 3) as the compact layout, then exits.
            Size=MinimumSize;tabs.SelectedIndex=3;Application.DoEvents();using(Bitmap small=new Bitmap(Width,Height))
            {DrawToBitmap(small,new Rectangle(0,0,Width,Height));small.Save(Path.Combine(Path.GetDirectoryName(output),"Compact-layout.png"));}closing=true;Close();}
    }
}
