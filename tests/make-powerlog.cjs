// node tests/make-powerlog.cjs <out.log>: a Solo Battlegrounds Power.log, a short match then 13 fights with a full board.
const fs=require('fs'),path=require('path');
const file=process.argv[2]; if(!file)throw 'usage: make-powerlog.cjs <out.log>';
let data={}; try{data=JSON.parse(fs.readFileSync(path.join(__dirname,'..','data','cards.json'),'utf8'));}catch(e){}
const cards=data.cards||[];
let pool=cards.filter(c=>c.pool&&c.type=='MINION'&&c.tier>0&&!c.duosOnly&&!c.normal&&!/NAGA/.test(c.tribe)).map(c=>[c.id,c.name,c.attack,c.health,c.tier]);
if(pool.length<10)pool=[['BGS_004','Wrath Weaver',1,3,1],['CFM_315','Alleycat',1,1,1],['BGS_061','Scallywag',2,1,1],['EX1_506','Murloc Tidehunter',2,1,1],
  ['BGS_039','Dragonspawn Lieutenant',2,3,1],['BGS_055','Deck Swabbie',2,2,1],['EX1_556','Harvest Golem',2,3,2],['BGS_014','Imprisoner',3,3,2],['CFM_316','Rat Pack',2,2,2],['DS1_070','Houndmaster',4,3,3]];
let heroes=cards.filter(c=>c.hero&&/_HERO_\d+$/.test(c.id)).map(c=>[c.id,c.name]);
if(heroes.length<12)heroes='01 02 08 10 11 12 14 15 16 17 18 20 21 22'.split(' ').map(n=>['TB_BaconShop_HERO_'+n,'TB_BaconShop_HERO_'+n]);
const ME=5,BOB=13,NAME='Tester#1234',LB='PLAYER_LEADERBOARD_PLACE',TL='PLAYER_TECH_LEVEL',out=[];
let seed=7,ticks=648e9,list=0,E,next,pk=[],depth=0,game,me,dummy;
const rnd=n=>(seed=(seed*1103515245+12345)%2147483648)%n,pick=a=>a[rnd(a.length)];
const say=s=>{ticks+=5000+rnd(20000); out.push(`D ${new Date(ticks / 1e4).toISOString().slice(11, 19)}.${String(ticks % 1e7).padStart(7, '0')} ${s}`);};
const ref=e=>e.player||`[entityName=${e.name} id=${e.id} zone=${e.t.ZONE} zonePos=${e.t.ZONE_POSITION || 0} cardId=${e.card} player=${e.t.CONTROLLER}]`;
const put=(gs,task,i='    '.repeat(depth))=>pk.push([i+gs,i+(task||gs)]);
const tag=(e,k,v)=>{put(`TAG_CHANGE Entity=${ref(e)} tag=${k} value=${v} `); e.t[k]=v;};
const tags=(e,t)=>{depth++; for(const k in t)put(`tag=${k} value=${e.t[k] = t[k]}`); depth--;};
function full(card,name,t) {
  const e=E[next]={id:next++,card,name,t}; put(`FULL_ENTITY - Creating ID=${e.id} CardID=${card}`,`FULL_ENTITY - Updating ${ref(e)} CardID=${card}`);
  tags(e,{...t,ENTITY_ID:e.id}); return e;
}
const minion=(c,ctrl,pos)=>full(c[0],c[1],{CONTROLLER:ctrl,CARDTYPE:'MINION',ATK:c[2],HEALTH:c[3],COST:3,ZONE:'PLAY',ZONE_POSITION:pos,
  TECH_LEVEL:c[4],CREATOR:5,IS_BACON_POOL_MINION:1,PREMIUM:0});
const hero=(h,t)=>full(h[0],h[1],{CARDTYPE:'HERO',HEALTH:30,...t});
function block(type,e,body,target) {
  put(`BLOCK_START BlockType=${type} Entity=${ref(e)} EffectCardId=System.Collections.Generic.List\`1[System.String] EffectIndex=0 Target=${target ? ref(target) : 0} SubOption=-1 TriggerKeyword=TAG_NOT_SET`);
  depth++; body(); depth--; put('BLOCK_END');
}
function flush(between){  // GameState prints ahead of PowerTaskList
  say('GameState.DebugPrintPowerList() - Count='+pk.length); for(const p of pk)say('GameState.DebugPrintPower() - '+p[0]);
  if(between)between();
  say(`PowerTaskList.DebugDump() - ID=${++list} ParentID=0 PreviousID=0 TaskCount=${pk.length}`); for(const p of pk)say('PowerTaskList.DebugPrintPower() - '+p[1]); pk=[]; depth=0;
}
const board=c=>Object.values(E).filter(e=>e.t.CONTROLLER==c&&e.t.ZONE=='PLAY'&&e.t.CARDTYPE=='MINION').sort((a,b)=>a.t.ZONE_POSITION-b.t.ZONE_POSITION);
const line=c=>board(c).forEach((e,i)=>e.t.ZONE_POSITION!=i+1&&tag(e,'ZONE_POSITION',i+1));
function match(turns,place,opponents,bg=1) {  // bg=0: a ranked game, no result
  E={}; next=4; ticks+=3e9;
  game=E[1]={player:'GameEntity',t:{}}; me=E[2]={player:NAME,t:{}}; dummy=E[3]={player:bg?'The Innkeeper':'Rival#2871',t:{}};
  put('CREATE_GAME'); depth=1; put('GameEntity EntityID=1'); tags(game,{CARDTYPE:'GAME',ZONE:'PLAY',STATE:'RUNNING',ENTITY_ID:1});
  for (const [e,id,x] of [[me,ME,{PLAYSTATE:'PLAYING'}],[dummy,BOB,bg?{BACON_DUMMY_PLAYER:1}:{PLAYSTATE:'PLAYING'}]]){
    put(`Player EntityID=${e == me ? 2 : 3} PlayerID=${id} GameAccountId=[hi=${e == me ? '144115198130930503 lo=27839210' : '0 lo=0'}]`);
    tags(e,{PLAYER_ID:id,TEAM_ID:id,CONTROLLER:id,CARDTYPE:'PLAYER',...x});}
  flush(()=>['BuildNumber='+(data.build||'229215'),bg?'GameType=GT_BATTLEGROUNDS':'GameType=GT_RANKED',bg?'FormatType=FT_WILD':'FormatType=FT_STANDARD','ScenarioID='+(bg?3459:2),`PlayerID=${ME}, PlayerName=${NAME}`,
    `PlayerID=${BOB}, PlayerName=${dummy.player}`].forEach(s=>say('GameState.DebugPrintGame() - '+s)));
  if(!bg) { for(let t=1; t<=turns; t++)tag(game,'TURN',t); tag(me,'PLAYSTATE','WON'); tag(game,'STATE','COMPLETE'); return flush();}
  tag(me,'HERO_ENTITY',hero(['TB_BaconShop_HERO_PH','Battlegrounds Hero'],{CONTROLLER:ME,ZONE:'PLAY'}).id);
  const bob=hero(['TB_BaconShopBob','Bob'],{CONTROLLER:BOB,ZONE:'PLAY'}); tag(dummy,'HERO_ENTITY',bob.id);
  const offer=[0,1,2,3].map(i=>hero(heroes[(rnd(3)+i*3+turns)%heroes.length],{CONTROLLER:ME,ZONE:'HAND',ZONE_POSITION:i+1}));
  flush();
  const C='GameState.DebugPrintEntityChoices() - ',own=offer[1],lobby={[ME]:own};
  say(C+`id=1 Player=${NAME} TaskList=3 ChoiceType=MULLIGAN CountMin=1 CountMax=1`); say(C+'  Source=GameEntity'); offer.forEach((h,i)=>say(C+`  Entities[${i}]=${ref(h)}`));
  offer.forEach(h=>h!=own&&tag(h,'ZONE','REMOVEDFROMGAME')); tag(own,'ZONE_POSITION',0); tag(own,'ZONE','PLAY'); tag(me,'HERO_ENTITY',own.id);
  tag(own,'PLAYER_ID',ME); tag(own,LB,1); tag(own,TL,1);
  [1,2,3,4,6,7,8].forEach((pid,i)=>lobby[pid]=hero(heroes[(i*2+13+turns)%heroes.length],{CONTROLLER:BOB,ZONE:'SETASIDE',PLAYER_ID:pid,[LB]:i+2,[TL]:1}));
  flush();
  let tier=1,shop=[];
  const offers=()=>{shop.forEach(m=>m.t.CONTROLLER==BOB&&m.t.ZONE=='PLAY'&&put(`HIDE_ENTITY - Entity=${ref(m)} tag=ZONE value=DECK`)+(m.t.ZONE='DECK'));
    shop=[]; for(let i=1; i<=Math.min(tier+2,6); i++)shop.push(minion(pick(pool.filter(c=>c[4]<=tier)),BOB,i));};
  for(let t=1; t<=turns; t++){
    ticks+=3e8; tag(game,'TURN',2*t-1); tag(me,'RESOURCES',Math.min(t+2,10));
    if([2,4,6,9].includes(t)) { tier++; tag(own,TL,tier); tag(me,TL,tier);}
    for(const pid in lobby) { const h=lobby[pid]; if(pid!=ME&&!rnd(3)&&h.t[TL]<6)tag(h,TL,h.t[TL]+1);}
    offers(); flush();
    for(let r=0; r<2+rnd(3); r++) { block('POWER',me,offers); flush();}
    for(let b=0; b<(t<3?1:2); b++){
      const m=shop.find(m=>m.t.ZONE=='PLAY'&&m.t.CONTROLLER==BOB); if(!m||board(ME).length==7)break;
      tag(m,'CONTROLLER',ME); tag(m,'ZONE','HAND'); tag(m,'ZONE_POSITION',1); line(BOB); flush();
      block('PLAY',m,()=>{tag(m,'ZONE','PLAY'); tag(m,'ZONE_POSITION',board(ME).length+1);}); flush();
    }
    for(const m of board(ME))block('TRIGGER',m,()=>{const o=pick(board(ME)); tag(o,'ATK',o.t.ATK+1+rnd(2)); tag(o,'HEALTH',o.t.HEALTH+1+rnd(2));});
    flush();
    // The fight: the opponent's hero and warband are revealed under the dummy player.
    const opp=opponents[t%opponents.length],perm=lobby[opp],enemy=[]; let foe;
    tag(game,'TURN',2*t); shop.forEach(m=>m.t.ZONE=='PLAY'&&m.t.CONTROLLER==BOB&&tag(m,'ZONE','SETASIDE'));
    block('TRIGGER',game,()=>{
      foe=hero([perm.card,perm.name],{CONTROLLER:BOB,DAMAGE:perm.t.DAMAGE||0,ARMOR:5,ZONE:'PLAY',PLAYER_ID:opp,[TL]:perm.t[TL]});
      tag(dummy,'BACON_CURRENT_COMBAT_PLAYER_ID',opp); tag(dummy,'HERO_ENTITY',foe.id);
      for(let i=1; i<=Math.min(7,t+1); i++) { const c=pick(pool.filter(c=>c[4]<=perm.t[TL])); enemy.push(minion([c[0],c[1],c[2]+t,c[3]+t,c[4]],BOB,i));}
    });
    block('TRIGGER',enemy[0],()=>{const o=pick(enemy); tag(o,'ATK',o.t.ATK+2); tag(o,'HEALTH',o.t.HEALTH+2);});
    for(let n=0,side=board(ME).length>=enemy.length?ME:BOB; n<14&&board(BOB).length&&board(ME).length; n++,side=side==ME?BOB:ME){
      const a=pick(board(side)),d=pick(board(side==ME?BOB:ME));
      block('ATTACK',a,()=>{tag(a,'ATTACKING',1); tag(d,'DEFENDING',1);
        for (const [x,y] of [[d,a],[a,d]]) { const was=x.t.DAMAGE||0; put(`META_DATA - Meta=DAMAGE Data=${y.t.ATK} InfoCount=1`);
          tag(x,'DAMAGE',x.t.CONTROLLER==ME?Math.min(x.t.HEALTH-1,was+y.t.ATK):was+y.t.ATK);}  // own minions survive
        tag(a,'ATTACKING',0); tag(d,'DEFENDING',0);},d);
      block('DEATHS',game,()=>{board(BOB).forEach(e=>e.t.DAMAGE>=e.t.HEALTH&&tag(e,'ZONE','GRAVEYARD')); line(BOB);});
      flush();
    }
    const won=!board(BOB).length;
    block('TRIGGER',game,()=>{const h=won?foe:own; tag(h,'DAMAGE',(h.t.DAMAGE||0)+tier+(won?board(ME).length:1));
      if(won)tag(perm,'DAMAGE',foe.t.DAMAGE); board(BOB).forEach(e=>tag(e,'ZONE','REMOVEDFROMGAME')); tag(foe,'ZONE','REMOVEDFROMGAME');
      board(ME).forEach(e=>tag(e,'DAMAGE',0)); tag(dummy,'HERO_ENTITY',bob.id);});
    const a=lobby[pick(opponents)],b=lobby[pick(opponents)],pa=a.t[LB]; tag(a,LB,b.t[LB]); tag(b,LB,pa); flush();
  }
  tag(Object.values(lobby).find(h=>h.t[LB]==place),LB,own.t[LB]); tag(own,LB,place); tag(me,'PLAYSTATE',place==1?'WON':'LOST'); tag(game,'STATE','COMPLETE'); flush();
}
match(9,0,[],0);
match(13,3,[1,2,3,4,6]);
fs.mkdirSync(path.dirname(path.resolve(file)),{recursive:true});
fs.writeFileSync(file,out.join('\n')+'\n');
console.log(file+': '+out.length+' lines');
