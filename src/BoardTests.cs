/*
 * Runs self-checks over match-state parsing, hero choice ranking, fight snapshots and overlay
 * layout. Each check goes through a shared lambda that throws on failure and otherwise counts a
 * pass, so Run either returns the total or stops at the first broken check. Render draws sample
 * rating badges to a PNG. TavernPage is a double-buffered tab whose background is painted by
 * BrandAssets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
namespace TavernLens {
 /// <summary>
 /// Builds a hero entity whose owner, standing and zone come only from tags, so each check can
 /// shift standings by rewriting one tag.
 /// </summary>
 public static class BoardTests { static Entity Hero(int id,int pid,int place,string zone){return new Entity{Id=id,CardId="hero"+pid,Tags=new Dictionary<string,string>{{"CARDTYPE","HERO"},{"PLAYER_ID",pid.ToString()},{"PLAYER_LEADERBOARD_PLACE",place.ToString()},{"ZONE",zone}}};}
 /// <summary>
 /// Portrait takes a zero-based slot, and that slot is the leaderboard place minus one: place 6 is
 /// found at Portrait(5). Once two player ids share place 3, Portrait(2) returns null. Moving hero
 /// 200 to place 4 leaves player 1 alone there again.
 /// </summary>
 public static int Run(){int count=0;Action<bool,string> expect=(ok,msg)=>{if(!ok)throw new Exception("Board/hero test: "+msg);count++;};var s=new MatchState();s.Entities[135]=Hero(135,1,6,"SETASIDE");s.Entities[1371]=Hero(1371,1,0,"REMOVEDFROMGAME");s.Entities[1434]=Hero(1434,1,0,"PLAY");expect(s.Portrait(5).Id==135,"permanent hero wins over newer combat clones");s.Entities[135].Tags["PLAYER_LEADERBOARD_PLACE"]="3";expect(s.Portrait(2).Id==135&&s.Portrait(5)==null,"portrait follows updated standings");s.Entities[200]=Hero(200,2,3,"SETASIDE");expect(s.Portrait(2)==null,"transient duplicate position is not guessed");s.Entities[200].Tags["PLAYER_LEADERBOARD_PLACE"]="4";expect(s.Portrait(2).N("PLAYER_ID")==1,"mapping recovers after standings update");
  // Simultaneous mulligan cards can be announced out of order; what the player sees is their retained card order.
  s.Started=true;s.Entities[2]=new Entity{Id=2,Tags=new Dictionary<string,string>{{"CARDTYPE","PLAYER"},{"PLAYER_ID","1"},{"CONTROLLER","1"}}};s.Feed("GameState.DebugPrintEntityChoices() - ChoiceType=MULLIGAN");s.Feed("GameState.DebugPrintEntityChoices() - Entities[0]=[id=80 zone=HAND zonePos=3 cardId=third player=1]");s.Feed("GameState.DebugPrintEntityChoices() - Entities[1]=[id=81 zone=HAND zonePos=1 cardId=first player=1]");expect(s.Choices.OrderBy(id=>s.ChoicePositions[id]).First()=="first","hero badges follow card positions rather than arrival order");
  // Swapping the live ZONE_POSITION tags of 80 and 81 must change Position's answer, so the live
  // tags count over the positions recorded at offer time.
  s.Entities[80]=new Entity{Id=80,CardId="third",Tags=new Dictionary<string,string>{{"ZONE","HAND"},{"CONTROLLER","1"},{"ZONE_POSITION","1"}}};s.Entities[81]=new Entity{Id=81,CardId="first",Tags=new Dictionary<string,string>{{"ZONE","HAND"},{"CONTROLLER","1"},{"ZONE_POSITION","3"}}};expect(HeroChoices.Position(s,"third")==1&&HeroChoices.Position(s,"first")==3,"updated hand positions override original offer order");
  // Flag bits 1 and 2 are the Win32 LWA_COLORKEY and LWA_ALPHA flags, and both must be set. The
  // corner pixel must equal TransparencyKey, which shows nothing is drawn along the edge.
  // Disposing host releases the window.
  using(var host=new Main()){var p=host.Overlay.Guide.Preview;expect(Native.GetLayeredWindowAttributes(p.Handle,out uint previewKey,out byte previewAlpha,out uint previewFlags)&&(previewFlags&3u)==3u&&previewKey==0x030201,"card preview uses actual window colour-key transparency");using(var sample=new Bitmap(p.Width,p.Height)){p.DrawToBitmap(sample,new Rectangle(Point.Empty,sample.Size));expect(sample.GetPixel(0,0).ToArgb()==p.TransparencyKey.ToArgb(),"no painted border around card preview");}}
  // The old fight is remembered rather than replaced once the first combat snapshot is complete.
  var m=new MatchState{Mode="GT_BATTLEGROUNDS",Key="fixture",Started=true};m.Entities[1]=new Entity{Id=1,Tags=new Dictionary<string,string>{{"TURN","2"}}};m.Entities[2]=new Entity{Id=2,Tags=new Dictionary<string,string>{{"CARDTYPE","PLAYER"},{"PLAYER_ID","1"},{"CONTROLLER","1"}}};m.Entities[3]=new Entity{Id=3,Tags=new Dictionary<string,string>{{"CARDTYPE","PLAYER"},{"PLAYER_ID","9"},{"CONTROLLER","9"},{"BACON_DUMMY_PLAYER","1"},{"HERO_ENTITY","50"},{"BACON_CURRENT_COMBAT_PLAYER_ID","2"}}};m.Entities[50]=Hero(50,2,3,"PLAY");foreach(int id in new[]{71,72})m.Entities[id]=new Entity{Id=id,CardId="BG31_803",Tags=new Dictionary<string,string>{{"CARDTYPE","MINION"},{"CONTROLLER","9"},{"ZONE","PLAY"},{"ZONE_POSITION",id==71?"2":"1"},{"ATK","4"},{"HEALTH","5"}}};
  // Entity 72 sits at position 1 and 71 at position 2, so the snapshot keeps the order [72,71].
  // Edited live tags must not show through, so the snapshot holds its own copies. After the
  // opponent switches to player 3, 72 has moved to position 7, which puts 71 first. The entry for
  // player 2 keeps the same object.
  m.CaptureFight(false);var first=m.LastFights[2];expect(first.Enemy[0].Id==72&&first.Enemy[1].Id==71,"remembered minions preserve left-to-right board order");m.Entities[72].Tags["ATK"]="99";m.Entities[72].Tags["ZONE_POSITION"]="7";expect(first.Enemy[0].N("ATK")==4&&first.Enemy[0].N("ZONE_POSITION")==1,"live changes cannot mutate remembered board");m.Entities[1].Tags["TURN"]="4";m.Entities[3].Tags["BACON_CURRENT_COMBAT_PLAYER_ID"]="3";m.Entities[50].Tags["PLAYER_ID"]="3";m.CaptureFight(false);expect(m.LastFights.Count==2&&m.LastFights[2]==first&&m.LastFights[3].Enemy[0].Id==71,"next opponent keeps a separate ordered board");
  // Averages run from 3.02 to 5.00. The lowest average must grade S and the highest D.
  var ladder=Enumerable.Range(1,100).Select(i=>new HeroRank{id="h"+i,avg=3.0+i*0.02}).ToList();expect(HeroChoices.Grade(ladder[0],ladder)=="S"&&HeroChoices.Grade(ladder[99],ladder)=="D","derived tiers span ranking");expect(HeroChoices.Grade(null,ladder)=="—","no fabricated missing tier");
  // Uses 16:9 clients such as 1920x1080. Each badge is tested against the next one for overlap.
  foreach(int h in new[]{720,1080,1440})foreach(var twoBadges in new[]{true,false}){var n=twoBadges?2:4;var game=new Rectangle(0,0,h*16/9,h);var b=Enumerable.Range(0,n).Select(i=>HeroChoices.BadgeBounds(game,i,n)).ToArray();expect(b.All(v=>game.Contains(v)),"badges remain inside client");expect(b.Zip(b.Skip(1),(a,c)=>!a.IntersectsWith(c)).All(v=>v),"badges do not overlap");}
  return count;}
 /// <summary>
 /// Four badges from S to C, 236 px apart, are each drawn to their own bitmap and then copied
 /// unscaled onto one 960x108 strip. The strip is saved as Hero-Ratings.png.
 /// </summary>
 public static void Render(string output){using(var b=new Bitmap(960,108))using(var g=Graphics.FromImage(b)){g.Clear(Theme.Bg);int i=0;foreach(string grade in new[]{"S","A","B","C"}){using(var badge=new HeroBadge()){badge.Set("Hero rating preview",grade,3.85+i*.22,false);using(var pic=new Bitmap(badge.Width,badge.Height)){badge.DrawToBitmap(pic,new Rectangle(Point.Empty,pic.Size));g.DrawImageUnscaled(pic,18+i*236,20);}i++;}}b.Save(Path.Combine(output,"Hero-Ratings.png"));}}
}
/// <summary>
/// The tab keeps no state of its own, and every background paint goes to BrandAssets.Paint.
/// </summary>
public class TavernPage:System.Windows.Forms.TabPage{public TavernPage(string name):base(name){DoubleBuffered=true;}protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e){BrandAssets.Paint(e.Graphics,ClientRectangle,120);}}
}
