// Simulates one Battlegrounds fight with the Firestone simulator, offline.
//   node run.cjs <cards.json>  < battle.json  > result.json
// battle.json is the simulator's own battle input (playerBoard, opponentBoard, teammate boards,
// gameState). The cards come from TavernLens's cached card feed, never from the network.
// Prints {won, tied, lost, wonLethal, lostLethal, simulations}, percentages.
const fs = require('fs');
const { AllCardsService } = require('@firestone-hs/reference-data');
const sim = require('@firestone-hs/simulate-bgs-battle');
const { CardsData } = require('@firestone-hs/simulate-bgs-battle/dist/cards/cards-data');

const SIMULATIONS = 1500, LIMIT_MS = 5000;

// The simulator's own logging would mix with the result on stdout.
const out = process.stdout.write.bind(process.stdout);
console.log = console.info = console.debug = console.time = console.timeEnd = (...a) => process.stderr.write(a.join(' ') + '\n');

// Keywords a card has itself lead its text; effect keywords end in a colon.
const LEADING = { 'Taunt': ['TAUNT'], 'Divine Shield': ['DIVINE_SHIELD'], 'Reborn': ['REBORN'], 'Windfury': ['WINDFURY'],
  'Venomous': ['VENOMOUS'], 'Poisonous': ['POISONOUS'], 'Stealth': ['STEALTH'], 'Magnetic': ['MAGNETIC', 'MODULAR'] };
const EFFECTS = [[/<b>Deathrattle:?<\/b>:?/, 'DEATHRATTLE'], [/<b>Battlecry:?<\/b>:?/, 'BATTLECRY'], [/<b>Avenge \(\d+\):?<\/b>/, 'AVENGE'],
  [/<b>Start of Combat:?<\/b>/, 'START_OF_COMBAT'], [/<b>Rally:?<\/b>/, 'BACON_RALLY'], [/[Aa]t the end of your turn/, 'END_OF_TURN']];
function mechanics(text) {
  const t = (text || '').replace(/^\[x\]/, ''), m = [];
  const lead = /^(\s*<b>([^<:]+)<\/b>[\s.,]*)+/.exec(t);
  if (lead) for (const k of lead[0].match(/<b>[^<]+<\/b>/g)) m.push(...(LEADING[k.slice(3, -4)] || []));
  for (const [re, tag] of EFFECTS) if (re.test(t)) m.push(tag);
  return m;
}

// Our feed's Card (id,name,text,tribe,type,pool,spell,hero,tier,attack,health,dbfId,premium,normal)
// as the simulator's ReferenceCard.
function reference(c) {
  return {
    id: c.id, dbfId: c.dbfId, name: c.name, text: c.text, set: 'Battlegrounds',
    type: c.type || (c.hero ? 'HERO' : c.spell ? 'SPELL' : 'MINION'),
    races: (c.tribe || '').split('/').filter(Boolean).map(r => r === 'MECHANICAL' ? 'MECH' : r),
    techLevel: c.tier || undefined, isBaconPool: !!c.pool, attack: c.attack, health: c.health,
    premium: c.normal > 0, battlegroundsPremiumDbfId: c.premium || undefined, battlegroundsNormalDbfId: c.normal || undefined,
    mechanics: mechanics(c.text),
  };
}

const feed = JSON.parse(fs.readFileSync(process.argv[2], 'utf8'));
const cards = new AllCardsService();
cards.initializeCardsDbFromCards(feed.cards.map(reference));
sim.assignCards(cards);

const battle = JSON.parse(fs.readFileSync(0, 'utf8'));
battle.options = { numberOfSimulations: SIMULATIONS, maxAcceptableDuration: LIMIT_MS, intermediateResults: 0,
  includeOutcomeSamples: false, skipInfoLogs: true };
const data = new CardsData(cards, false);
data.inititialize(battle.gameState.validTribes, battle.gameState.anomalies || []);
const run = sim.simulateBattle(battle, cards, data);
let step = run.next();
while (!step.done) step = run.next();
const r = step.value, total = r ? r.won + r.tied + r.lost : 0;
if (!total) { process.stderr.write('no simulation finished\n'); process.exit(2); }
out(JSON.stringify({ won: r.wonPercent, tied: Math.round(r.tiedPercent * 10) / 10, lost: r.lostPercent,
  wonLethal: r.wonLethalPercent, lostLethal: r.lostLethalPercent, simulations: total }) + '\n');
