/*
 * Runs non-UI checks of catalog mode filtering, rating-mode detection, Duos board capture and the
 * popup's ordering and hover geometry. It throws on the first failure and returns how many checks
 * passed. The capture part builds a MatchState by hand with a local player and a dummy opponent
 * player, then swaps their heroes between Ready calls to reveal one warband per team and then the
 * partners.
 */
using System;
using System.Drawing;
using System.Linq;

namespace TavernLens {
    // Non-UI regression checks.
    public static class DuosTests {
        public static int Run() {
            int count = 0;
            // A failure throws with the check's name, and count grows only on success.
            Action<bool,string> check = (ok,name)=>{ if(!ok) throw new Exception("Duos test: "+name); count++; };
            var c=new Catalog();
            var duo=c.Cards.cards.First(x=>x.pool && x.duosOnly);
            check(!c.Available(duo), "Solo excludes Duos pool");
            c.Duos=true;
            check(c.Available(duo) && c.Available(c.Golden(duo.id)), "Duos includes correct normal and golden cards");
            check(c.Meta.heroes.Count>6 && c.Meta.heroes.All(h=>h.avg>=1 && h.avg<=4), "Duos team hero placements");
            check(ReferenceEquals(c.BuildMeta,c.SoloMeta) && c.BuildMeta.comps.Count>=5 && c.BuildMeta.comps.All(x=>!x.unranked), "Both modes use standard Solo guides");
            check(RatingReader.DetectMode(new[]{"Rating","Duos"})=="Duos", "automatic Duos label");
            // Labels naming both modes yield null rather than a guess.
            check(RatingReader.DetectMode(new[]{"Solo","Duos"})==null, "ambiguous rating mode withheld");

            // The game entity starts at turn 1, and the TAG_CHANGE fed later moves it to turn 2.
            var s=new MatchState{Mode="GT_BATTLEGROUNDS_DUO",Started=true,Key="duos-test",GameId=1}; s.E(1).Tags["TURN"]="1"; s.Names["GameEntity"]=1;
            // Points the player's HERO_ENTITY and current-combat ID at a new hero, so calling it
            // again switches which teammate is revealed.
            void Hero(int player,int ctrl,int pid,int id){ var h=s.E(id); h.CardId="TB_BaconShop_HERO_PH"; h.Tags["CARDTYPE"]="HERO"; h.Tags["CONTROLLER"]=ctrl.ToString(); h.Tags["PLAYER_ID"]=pid.ToString(); h.Tags["ZONE"]="PLAY"; s.E(player).Tags["HERO_ENTITY"]=id.ToString(); s.E(player).Tags["BACON_CURRENT_COMBAT_PLAYER_ID"]=pid.ToString(); }
            // Local player 1 has teammate 2 and faces player 3 and that player's teammate 4.
            var self=s.E(10); self.Tags["CARDTYPE"]="PLAYER"; self.Tags["PLAYER_ID"]="1"; self.Tags["CONTROLLER"]="1"; self.Tags["BACON_DUO_TEAMMATE_PLAYER_ID"]="2"; self.Tags["NEXT_OPPONENT_PLAYER_ID"]="3"; self.Tags["NEXT_OPPONENT_TEAMMATE_PLAYER_ID"]="4";
            var enemy=s.E(11); enemy.Tags["CARDTYPE"]="PLAYER"; enemy.Tags["PLAYER_ID"]="9"; enemy.Tags["CONTROLLER"]="9"; enemy.Tags["BACON_DUMMY_PLAYER"]="1";
            Hero(10,1,1,20); Hero(11,9,3,21);
            var m=s.E(50); m.CardId="BG20_100"; m.Tags["CARDTYPE"]="MINION"; m.Tags["CONTROLLER"]="1"; m.Tags["ZONE"]="PLAY"; m.Tags["ZONE_POSITION"]="1"; m.Tags["ATK"]="8"; m.Tags["HEALTH"]="8";
            // Same card set aside, which must not appear in the recorded board.
            var reserve=s.E(51); reserve.CardId="BG20_100"; reserve.Tags["CARDTYPE"]="MINION"; reserve.Tags["ZONE"]="SETASIDE"; reserve.Tags["CONTROLLER"]="1";
            s.Feed("D 12:00:00 PowerTaskList.DebugPrintPower() - TAG_CHANGE Entity=GameEntity tag=TURN value=2");
            // With one warband per team revealed, two team boards are stored but no fight is built
            // yet.
            s.DuosCapture.Ready(s); check(s.TeamBoards.Count==2 && s.Fights.Count==0, "no partial Solo odds");
            check(s.LastFights[1].Enemy.Count==1, "reserve copies excluded");
            // The 8/8 is weakened and moved to the graveyard before partners 2 and 4 are revealed.
            // This proves the first snapshot kept ATK 8 and that the partners' empty boards are
            // accepted.
            m.Tags["ATK"]="1"; m.Tags["ZONE"]="GRAVEYARD"; Hero(10,1,2,22); Hero(11,9,4,23); s.DuosCapture.Ready(s);
            check(s.Fights.Count==1 && s.TeamBoards.Count==4, "four revealed warbands make team snapshot");
            check(s.CurrentFight.Friendly[0].N("ATK")==8, "opening stats immutable");
            check(s.CurrentFight.FriendlyPartner.Board.Count==0 && s.CurrentFight.EnemyPartner.Board.Count==0, "revealed empty reserve is valid");
            check(s.CurrentFight.FriendlyFirst && s.CurrentFight.EnemyFirst, "entry order captured");
            // A repeated Ready with nothing new must not add a fight.
            s.DuosCapture.Ready(s); check(s.Fights.Count==1, "no duplicate simulation");
            var game=new Rectangle(0,0,1920,1080);
            var lower=new Entity{Id=90}; lower.Tags["PLAYER_ID"]="8"; var native=new Entity{Id=91}; native.Tags["PLAYER_ID"]="3";
            // Player 3 comes before 8, so the results show order follows the hovered row rather
            // than array or numeric order.
            var unordered=new[]{native,lower};
            check(DuosHistoryPopup.OrderHeroes(unordered,8,0).Select(h=>h.N("PLAYER_ID")).SequenceEqual(new[]{8,3}), "top portrait wins over numeric player order");
            check(DuosHistoryPopup.OrderHeroes(unordered,3,1).Select(h=>h.N("PLAYER_ID")).SequenceEqual(new[]{8,3}), "hovering bottom keeps upper hero first");
            check(DuosHistoryPopup.OrderHeroes(unordered,8,1).Select(h=>h.N("PLAYER_ID")).SequenceEqual(new[]{3,8}), "updated portrait order follows the sidebar");
            check(DuosHistoryPopup.OrderHeroes(unordered,7,0).Length==0, "unrelated hovered hero cannot reorder a team");
            check(DuosHistoryPopup.OrderHeroes(new[]{lower},8,0).Length==0, "incomplete identity pair withheld");
            // For 1920x1080, 162 is 15% of the height and 194.8077 is the team pitch. An offset of
            // +20 lands in the upper portrait, +100 passes r ≈ 80.4 into the lower one, and x =
            // 260 lies inside the hit zone.
            for(int i=0;i<4;i++){
                check(DuosHistoryPopup.TeamAt(new Point(260,(int)(162+i*194.8077+20)),game)==i+1,"Duos team hover geometry");
                double top=162+i*194.8077; check(DuosHistoryPopup.PortraitRowAt(new Point(260,(int)top+20),game)==0,"upper Duos portrait row");
                check(DuosHistoryPopup.PortraitRowAt(new Point(260,(int)top+100),game)==1,"lower Duos portrait row");
            }
            return count;
        }
    }
}
