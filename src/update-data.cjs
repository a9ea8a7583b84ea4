// Refreshes the cached feeds in <working directory>/data: cards.json (HearthstoneJSON, latest
// build), meta-solo.json and meta-duos.json (Firestone's public Battlegrounds statistics),
// patch.json (Blizzard's Hearthstone news) and status.json (the errors of this run). A source
// that fails keeps its last cache; the exit code is 1 when any source failed.
'use strict';
const fs = require('fs'), path = require('path'), zlib = require('zlib');
const src = require('./sources.cjs');

const data = path.join(process.cwd(), 'data');
const HSJSON = 'https://api.hearthstonejson.com/v1/';
const STATS = 'https://static.zerotoheroes.com/';
const NEWS = 'https://hearthstone.blizzard.com/en-us/api/blog/articleList/?page=1&pageSize=12';
const errors = [];

function read(file) { try { return JSON.parse(fs.readFileSync(path.join(data, file), 'utf8')); } catch (e) { return null; } }
function write(file, value) { const f = path.join(data, file); fs.writeFileSync(f + '.tmp', JSON.stringify(value)); fs.renameSync(f + '.tmp', f); }
// Firestone's .gz.json files come gzipped unless the server already decoded them.
async function json(url, timeoutMs) { const b = await src.get(url, timeoutMs); return JSON.parse((b[0] === 0x1f && b[1] === 0x8b ? zlib.gunzipSync(b) : b).toString('utf8')); }
async function step(name, work) { try { await work(); } catch (e) { errors.push(name + ': ' + e.message); } }
const plain = t => (t || '').replace(/\[x\]/g, '').replace(/<\/?[a-z]+>/g, '').replace(/[$#](\d)/g, '$1').replace(/([^.:!?])\s*\n\s*/g, '$1. ').replace(/\s*\n\s*/g, ' ').trim();

function card(c) {
  const races = c.races || (c.race ? [c.race] : []);
  return { id: c.id, name: c.name || '', text: plain(c.text), tribe: races.includes('ALL') ? 'ALL' : races.join('/'), type: c.type,
    pool: !!c.isBattlegroundsPoolMinion, spell: !!c.isBattlegroundsPoolSpell, hero: !!c.battlegroundsHero, duosOnly: !!c.isBattlegroundsDuosExclusive,
    tier: c.techLevel || 0, attack: c.attack || 0, health: c.health || 0, dbfId: c.dbfId, premium: c.battlegroundsPremiumDbfId || 0, normal: c.battlegroundsNormalDbfId || 0 };
}

function age(when) {
  const hours = Math.round((Date.now() - Date.parse(when)) / 3600000);
  return hours < 1 ? 'Updated within the hour' : hours < 48 ? 'Updated about ' + hours + ' hours ago' : 'Updated ' + Math.round(hours / 24) + ' days ago';
}

function heroes(stats, names) {
  return stats.heroStats.slice().sort((a, b) => a.averagePosition - b.averagePosition).map((h, i) => ({
    id: h.heroCardId, name: names[h.heroCardId] || h.heroCardId, rank: i + 1, avg: +h.averagePosition.toFixed(2),
    pick: h.totalOffered ? +(100 * h.totalPicked / h.totalOffered).toFixed(1) : 0, games: h.dataPoints }));
}

function meta(stats, build, scope, retrievalUrl, names, comps) {
  if (!stats.heroStats || stats.heroStats.length === 0) throw new Error('no hero statistics');
  return { heroes: heroes(stats, names), comps, source: 'Firestone public statistics', url: 'https://www.firestoneapp.com/', retrievalUrl,
    build, scope, updatedAt: new Date().toISOString(), sourceAge: stats.lastUpdateDate ? age(stats.lastUpdateDate) : '' };
}

async function main() {
  fs.mkdirSync(data, { recursive: true });
  await step('HearthstoneJSON cards', async () => {
    // The API's index lists every build; the highest is the latest.
    const builds = [...(await src.get(HSJSON)).toString('utf8').matchAll(/\/v1\/(\d+)\//g)].map(m => +m[1]);
    if (builds.length === 0) throw new Error('no build listed');
    const build = String(Math.max(...builds));
    const all = await json(HSJSON + build + '/enUS/cards.json', 150000);
    const cards = all.filter(c => c.type === 'MINION' && (c.set === 'BATTLEGROUNDS' || c.isBattlegroundsPoolMinion || c.battlegroundsPremiumDbfId || c.battlegroundsNormalDbfId)
      || c.type === 'HERO' && c.battlegroundsHero || c.type === 'BATTLEGROUND_SPELL').map(card);
    if (!cards.some(c => c.pool)) throw new Error('no Battlegrounds pool minions in build ' + build);
    write('cards.json', { cards, build, updatedAt: new Date().toISOString() });
  });
  const names = {};
  for (const c of (read('cards.json') || { cards: [] }).cards) names[c.id] = c.name;
  let build = null;
  await step('Firestone patches', async () => { build = String((await json(STATS + 'hearthstone/data/patches.json')).currentBattlegroundsMetaPatch); });
  await step('Firestone Solo statistics', async () => {
    if (!build) throw new Error('rankings build unknown');
    const heroUrl = STATS + 'api/bgs/hero-stats/mmr-100/last-patch/overview-from-hourly.gz.json';
    const stats = await json(heroUrl);
    const guides = await json(STATS + 'hearthstone/data/battlegrounds-strategies/bgs-comps-strategies.gz.json');
    const compStats = {};
    for (const s of (await json(STATS + 'api/bgs/comp-stats/mmr-100/last-patch/overview-from-hourly.gz.json')).compStats) compStats[s.compId] = s;
    const comps = guides.map(g => {
      const s = compStats[g.compId];
      return { name: g.name, tier: g.powerLevel, avg: s ? +s.averagePlacement.toFixed(2) : 0, top4: s ? +(100 * s.top4Rate).toFixed(1) : 0, first: s ? +(100 * s.firstRate).toFixed(1) : 0,
        games: s ? s.dataPoints : 0, core: g.cards.filter(c => c.status === 'CORE').map(c => c.cardId), addons: g.cards.filter(c => c.status === 'ADDON').map(c => c.cardId), unranked: !s };
    });
    write('meta-solo.json', meta(stats, build, 'All ranks · last patch · Solo', heroUrl, names, comps));
  });
  await step('Firestone Duos statistics', async () => {
    if (!build) throw new Error('rankings build unknown');
    const heroUrl = STATS + 'api/bgs/duo/hero-stats/mmr-100/last-patch/overview-from-hourly.gz.json';
    write('meta-duos.json', meta(await json(heroUrl), build, 'All ranks · last patch · Duos teams', heroUrl, names, []));
  });
  await step('Blizzard news', async () => {
    const articles = await json(NEWS);
    const a = articles.find(x => /patch/i.test(x.title)) || articles[0];
    if (!a) throw new Error('no articles');
    write('patch.json', { title: a.title, url: a.defaultUrl });
  });
  write('status.json', { errors });
  for (const e of errors) console.error(e);
  process.exitCode = errors.length ? 1 : 0;
}

main();
