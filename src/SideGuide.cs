/*
 * A side panel with four modes: card library (0), build guides (1), past fights (2) and match info
 * (3). RefreshRows rebuilds every RibbonList row from the catalog or game state for the current
 * mode and filters, then reapplies visibility. Sync is meant to be called repeatedly. It refreshes
 * the pinned shelf when the pins change, and it rebuilds rows only when a history or catalog key
 * differs from the key it last saw. Collapse state and the pinned build live in settings and on
 * the owning overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TavernLens {
 public class SideGuide: Panel {
  readonly Main main; readonly Overlay owner; readonly RibbonList list; readonly FlowLayoutPanel filters=new FlowLayoutPanel(), nav=new FlowLayoutPanel(), buildFilters=new FlowLayoutPanel();
  public readonly ComboBox BuildTier=new DarkCombo();
  readonly Button cardKind; bool spells; readonly PinnedShelf pinnedBuild; readonly ComboBox mechanic=new DarkCombo(); readonly Button back; readonly Button pin;
  readonly Label title=new Label(), source=new Label(); readonly TextBox search=new TextBox(); readonly ComboBox tribe=new DarkCombo();
  public readonly TwinPreview Preview; public int Mode; public int Tier=1; public bool Collapsed; string historyKey=""; string dataKey=""; Comp selected;
  public SideGuide(Main m,Overlay o){ main=m;owner=o; Dock=DockStyle.Fill; BackColor=Color.FromArgb(32,37,40);
   Preview=new TwinPreview(m); list=new RibbonList(m,Preview); Controls.Add(list);
   buildFilters.Dock=DockStyle.Top; buildFilters.Height=40; buildFilters.Padding=new Padding(8,2,8,2);
   BuildTier.Width=280;BuildTier.DropDownStyle=ComboBoxStyle.DropDownList;BuildTier.Items.AddRange(new object[]{"All tiers · S first","S","A","B","C","D","F","Guide"});BuildTier.SelectedIndex=0;BuildTier.SelectedIndexChanged+=(s,e)=>RefreshRows();buildFilters.Controls.Add(BuildTier);
   // Docked controls are laid out from the last added inward. So nav, added last, sits at the very
   // top, followed by the header, the filters and buildFilters. The Fill list, added first, takes
   // whatever space is left.
   Controls.Add(buildFilters);
   source.Dock=DockStyle.Bottom;source.Height=29;source.Font=Theme.Font(7.5f,false);source.ForeColor=Theme.Muted;source.TextAlign=ContentAlignment.MiddleCenter;source.Text="PUBLIC DATA · "+main.Catalog.Cards.build;Controls.Add(source);
   pinnedBuild=new PinnedShelf(main,owner,Preview);pinnedBuild.Dock=DockStyle.Bottom;pinnedBuild.Height=150;pinnedBuild.Visible=false;Controls.Add(pinnedBuild);
   filters.Dock=DockStyle.Top;filters.Height=126;filters.Padding=new Padding(6,4,0,0);Controls.Add(filters);
   var header=new Panel{Dock=DockStyle.Top,Height=36};title.SetBounds(12,4,200,28);title.Font=new Font("Georgia",12f,FontStyle.Bold);title.ForeColor=Theme.Ink;header.Controls.Add(title);cardKind=Theme.Button("Show spells",()=>{spells=!spells;tribe.SelectedIndex=0;cardKind.Text=spells?"Show minions":"Show spells";RefreshRows();});cardKind.AutoSize=false;cardKind.SetBounds(215,2,112,30);header.Controls.Add(cardKind);Controls.Add(header);
   nav.Dock=DockStyle.Top;nav.Height=54;nav.Padding=new Padding(6,7,0,0);Controls.Add(nav);string[] names={"Minions","Builds","Fights","Info"};
   // index is copied per iteration so each closure keeps its own mode. Clicking a mode while
   // collapsed expands the panel first.
   for(int i=0;i<4;i++){int index=i;var b=Theme.Button(names[i],()=>{if(Collapsed)Toggle();SelectMode(index);});b.AutoSize=false;b.Size=new Size(i==0?78:62,39);b.Margin=new Padding(0,0,4,0);nav.Controls.Add(b);}
   // ApplyCollapsed finds this button as nav.Controls[4], so it must stay fifth in nav, after the
   // four mode buttons.
   var collapseButton=Theme.Button("−",()=>Toggle());collapseButton.AccessibleName="Collapse or expand guide";collapseButton.AutoSize=false;collapseButton.Size=new Size(35,39);nav.Controls.Add(collapseButton);
   for(int t=1;t<=7;t++){int tier=t;var tierButton=new TierButton(t);tierButton.Click+=(s,e)=>{Tier=tier;RefreshRows();};filters.Controls.Add(tierButton);}
   search.Size=new Size(142,25);search.BackColor=Theme.Bg;search.ForeColor=Theme.Ink;search.BorderStyle=BorderStyle.FixedSingle;search.Font=Theme.Font(10f,false);search.AccessibleName="Search minions";search.TextChanged+=(s,e)=>RefreshRows();
   tribe.Width=139;tribe.DropDownStyle=ComboBoxStyle.DropDownList;tribe.Items.AddRange(new object[]{"All tribes","ABERRATION","BEAST","DEMON","DRAGON","ELEMENTAL","MECHANICAL","MURLOC","PIRATE","QUILBOAR","UNDEAD"});tribe.SelectedIndex=0;tribe.SelectedIndexChanged+=(s,e)=>RefreshRows();
   filters.Controls.Add(search);filters.Controls.Add(tribe);mechanic.Width=284;mechanic.DropDownStyle=ComboBoxStyle.DropDownList;mechanic.Items.AddRange(new object[]{"Any mechanic","Taunt","Divine Shield","Deathrattle","Battlecry","Reborn","Venomous","Windfury","Magnetic","Rally"});mechanic.SelectedIndex=0;mechanic.SelectedIndexChanged+=(s,e)=>RefreshRows();filters.Controls.Add(mechanic);
   // Collapsed is loaded before SelectMode, so its RefreshRows call applies the saved state
   // through ApplyCollapsed.
   back=Theme.Button("‹ All builds",()=>{selected=null;RefreshRows();});pin=Theme.Button("Pin build",()=>{if(selected!=null){owner.Pinned=selected.name;RefreshRows();}});Collapsed=main.Settings.GuideCollapsed;
   SelectMode(0); Design.StyleTree(this);
  }
  /// <summary>
  /// The hover preview is hidden because the rows it belongs to may vanish. The owner relays out
  /// since the panel's needed size changes.
  /// </summary>
  public void Toggle(){Collapsed=!Collapsed;main.Settings.GuideCollapsed=Collapsed;main.SavePreferences();Preview.Hide();ApplyCollapsed();owner.RefreshLayout();}
  void ApplyCollapsed(){buildFilters.Visible=!Collapsed&&Mode==1&&selected==null;
   // The pinned shelf follows only whether pins exist, so it stays visible even while collapsed.
   list.Visible=!Collapsed;source.Visible=!Collapsed;pinnedBuild.Visible=owner.HasPins;filters.Visible=!Collapsed&&Mode==0;title.Parent.Visible=!Collapsed;cardKind.Visible=Mode==0&&!Collapsed;((Button)nav.Controls[4]).Text=Collapsed?"+":"−";owner.Invalidate();}
  /// <summary>
  /// Changing mode always drops any open build selection before rebuilding.
  /// </summary>
  public void SelectMode(int mode){Mode=mode;selected=null;for(int i=0;i<4;i++)if(nav.Controls[i] is SoftButton b){b.Active=i==mode;b.Invalidate();}RefreshRows();}
  /// <summary>
  /// SelectMode already refreshes once. The second refresh shows the chosen build, or the build
  /// list if no comp has that name.
  /// </summary>
  public void OpenBuild(string name){SelectMode(1);selected=main.Catalog.BuildMeta.comps.FirstOrDefault(c=>c.name==name);RefreshRows();}
  public void RefreshRows(bool preserveScroll=false){
   if(list==null)return;var rows=new List<RibbonRow>();
   title.Text=Mode==0?(spells?"Tavern Spells":"Minion Library"):Mode==1?(selected==null?"Comp Guides":selected.name):Mode==2?"Previous Fights":"Match Info";
   filters.Visible=Mode==0&&!Collapsed;foreach(var b in filters.Controls.OfType<TierButton>()){b.Active=b.Tier==Tier;b.Invalidate();}
   if(Mode==3)rows.AddRange(OverlayContext.Rows(main));
   else if(Mode==0){var cards=main.Catalog.Cards.cards.Where(c=>main.Catalog.Available(c)&&(spells?c.spell:c.pool)&&c.tier==Tier&&(mechanic.SelectedIndex<=0||c.text.IndexOf(mechanic.Text,StringComparison.OrdinalIgnoreCase)>=0)&&(c.name+" "+c.text).IndexOf(search.Text,StringComparison.OrdinalIgnoreCase)>=0).ToList();
    // A card whose tribe reads "BEAST/DEMON" is listed under both tribes. The empty type gathers
    // cards with no tribe and is shown as Neutral.
    foreach(var type in new[]{"ABERRATION","BEAST","DEMON","DRAGON","ELEMENTAL","MECHANICAL","MURLOC","PIRATE","QUILBOAR","UNDEAD","ALL",""}){
     // With a tribe chosen, only that tribe's group and the ALL group are kept.
     if(tribe.SelectedIndex>0&&type!=tribe.Text&&type!="ALL")continue;var group=cards.Where(c=>c.tribe.Split('/').Any(t=>t.Trim()==type)).OrderBy(c=>c.name).ToList();if(group.Count==0)continue;
     // Headings are title-cased, so "BEAST" becomes "Beast", with "Mech" and "Neutral" as the
     // special cases.
     rows.Add(new RibbonRow{Title=type==""?"Neutral":type=="MECHANICAL"?"Mech":CultureInfo.InvariantCulture.TextInfo.ToTitleCase(type.ToLowerInvariant()),Heading=true});
     foreach(var c in group)rows.Add(new RibbonRow{Title=c.name,CardId=c.id});}}
   else if(Mode==1){
    // Index 0 shows every tier; other entries match the comp's tier text exactly. Comps are sorted
    // by tier rank, then by lower average, then by name.
    if(selected==null){foreach(var c in main.Catalog.BuildMeta.comps.Where(c=>BuildTier.SelectedIndex==0||c.tier==BuildTier.Text).OrderBy(c=>TierOrder.Rank(c.tier)).ThenBy(c=>c.avg).ThenBy(c=>c.name)){
      // Because of the rank sort, a tier heading is added the first time that tier appears, just
      // before its comps.
      if(!rows.Any(x=>x.Heading&&x.Title==c.tier+" TIER"))rows.Add(new RibbonRow{Title=c.tier+" TIER",Heading=true});
      rows.Add(new RibbonRow{Title=c.name,CardId=c.core.FirstOrDefault(),Caption=c.unranked?"Duos mechanic guide · unranked":"Tier "+c.tier+"  ·  "+c.avg.ToString("0.0")+" avg  ·  "+c.games+" games",Click=()=>{selected=c;RefreshRows();}});}}
    else{rows.Add(new RibbonRow{Title="‹ All compositions",Click=()=>{selected=null;RefreshRows();}});rows.Add(new RibbonRow{Title=owner.Pinned==selected.name?"✓ Build pinned":"Pin this build",Click=()=>{owner.Pinned=selected.name;RefreshRows();}});
     if(selected.unranked)rows.Add(new RibbonRow{Title="Duos mechanic guide",Caption=selected.notes,FullText=true});
     rows.Add(new RibbonRow{Title="Core pieces",Heading=true});foreach(var id in selected.core)rows.Add(new RibbonRow{Title=main.Catalog.Name(id),CardId=id});
     rows.Add(new RibbonRow{Title="Optional pieces",Heading=true});foreach(var id in selected.addons)rows.Add(new RibbonRow{Title=main.Catalog.Name(id),CardId=id});
     // The closing rows are an external statistics link and a heading that says whether population
     // stats exist.
     rows.Add(new RibbonRow{Title="Statistics by Firestone",Click=()=>Theme.Link("https://www.firestoneapp.com/")});rows.Add(new RibbonRow{Title=selected.unranked?"Unranked · no population stats":"Solo statistics · shared guides",Heading=true});}
   }
   else foreach(var f in main.State.LastFights.Values.OrderByDescending(f=>f.Turn)){rows.Add(new RibbonRow{Title=(main.State.Duos&&main.State.Player!=null?(f.OpponentId==main.State.Player.N("PLAYER_ID")?"You · ":f.OpponentId==main.State.Player.N("BACON_DUO_TEAMMATE_PLAYER_ID")?"Teammate · ":"Opponent · "):"")+main.Catalog.Name(f.HeroId)+" · Turn "+f.Turn,Heading=true});foreach(var e in f.Enemy)rows.Add(new RibbonRow{Title=main.Catalog.Name(e.CardId),CardId=e.CardId,Observed=e,Caption=e.N("ATK")+" attack / "+Math.Max(0,e.N("HEALTH")-e.N("DAMAGE"))+" health · "+string.Join(" ",new[]{"TAUNT","DIVINE_SHIELD","REBORN","VENOMOUS"}.Where(k=>e.N(k)>0).Select(k=>k.Replace('_',' ')))});}
   if(rows.Count==0)rows.Add(new RibbonRow{Title=Mode==2?"No fights recorded yet":Mode==1?"No builds in this tier":"No matching minions",Caption=Mode==2?"Boards appear after facing an opponent.":"Try another tribe, tier or search."});
   // dataKey records the catalog build and meta timestamp, which lets Sync spot catalog reloads.
   list.SetRows(rows,preserveScroll);ApplyCollapsed();dataKey=main.Catalog.Cards.build+main.Catalog.Meta.updatedAt;source.Text=Mode==1?"SOLO BUILDS · "+main.Catalog.DescribeMeta(main.Catalog.BuildMeta):"CARDS · BUILD "+main.Catalog.Cards.build;}
  /// <summary>
  /// The shelf's Text serves as a signature of the pinned build plus pinned cards. Art is requested
  /// and the shelf repainted only when that signature changes.
  /// </summary>
  public void Sync(){if(pinnedBuild.Text!=owner.Pinned+string.Join(",",main.Settings.PinnedCards)){pinnedBuild.Text=owner.Pinned+string.Join(",",main.Settings.PinnedCards);ArtCache.Request(main.Settings.PinnedCards,main.Catalog.Cards.build);pinnedBuild.Invalidate();
     var shown=main.Catalog.BuildMeta.comps.FirstOrDefault(x=>x.name==owner.Pinned);if(shown!=null)ArtCache.Request(shown.core,main.Catalog.Cards.build);}
   pinnedBuild.Visible=owner.HasPins;
   // In Info mode the key also carries the last log line's ticks, so each new line triggers a
   // refresh.
   var key=main.State.Key+"|"+string.Join(";",main.State.LastFights.Values.Select(f=>f.Key))+(Mode==3?"|"+main.State.LastLine.Ticks:"");
   // && binds tighter than ||, so a catalog change rebuilds in any mode, while a history change
   // rebuilds only in Fights or Info. Scroll position is kept only in Info.
   if((Mode==2||Mode==3)&&historyKey!=key||dataKey!=main.Catalog.Cards.build+main.Catalog.Meta.updatedAt){historyKey=key;RefreshRows(Mode==3);}}
  public void ImagesChanged(){list.Invalidate();Preview.Invalidate();pinnedBuild.Invalidate();}
  /// <summary>
  /// None of these three is added to this panel's Controls here, so they are disposed explicitly.
  /// </summary>
  protected override void Dispose(bool disposing){ if(disposing){Preview.Dispose();back.Dispose();pin.Dispose();} base.Dispose(disposing); }
 }
}
