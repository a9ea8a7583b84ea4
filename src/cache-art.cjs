// Fetches card pictures from HearthstoneJSON's art host for the ids given as a JSON array on
// stdin and stores them for the current card build (the build in data/cards.json):
//   node cache-art.cjs              card renders  -> data/art/verified-v2/<build>/<id>.png (ArtCache)
//   node cache-art.cjs --portraits  square art    -> data/art/portraits/<build>/<id>.jpg|png (PortraitCache)
// An id that fails or does not come back as an image is skipped; the exit code is 1 only when
// ids were given and none could be stored.
'use strict';
const fs = require('fs'), path = require('path');
const src = require('./sources.cjs');

const data = path.join(__dirname, '..', 'data');
const portraits = process.argv.includes('--portraits');
const art = 'https://art.hearthstonejson.com/v1/';
// Battlegrounds cards have their own render; other cards fall back to the ordinary one.
const urls = id => portraits ? [art + '256x/' + id + '.jpg']
  : [art + 'bgs/latest/enUS/256x/' + id + '.png', art + 'render/latest/enUS/256x/' + id + '.png'];

function kind(buf) {
  if (buf.length > 8 && buf.readUInt32BE(0) === 0x89504e47 && buf.readUInt32BE(4) === 0x0d0a1a0a) return 'png';
  if (buf.length > 3 && buf[0] === 0xff && buf[1] === 0xd8 && buf[2] === 0xff) return 'jpg';
  return null;
}

async function fetchOne(id, folder) {
  for (const url of urls(id)) {
    let buf;
    try { buf = await src.get(url); } catch (e) { console.error(e.message); continue; }
    const ext = kind(buf);
    if (!ext) { console.error(url + ': not an image'); continue; }
    // ArtCache reads <id>.png whatever the format (GDI+ reads the content, not the name).
    const file = path.join(folder, id + '.' + (portraits ? ext : 'png'));
    fs.writeFileSync(file, buf);
    return true;
  }
  return false;
}

async function main() {
  const ids = JSON.parse(fs.readFileSync(0, 'utf8') || '[]');
  const build = String(JSON.parse(fs.readFileSync(path.join(data, 'cards.json'), 'utf8')).build || '');
  if (!build) throw new Error('no card build in data/cards.json');
  const folder = path.join(data, 'art', portraits ? 'portraits' : 'verified-v2', build);
  fs.mkdirSync(folder, { recursive: true });
  let stored = 0, next = 0;
  // Eight downloads at a time.
  await Promise.all(Array.from({ length: 8 }, async () => {
    while (next < ids.length) if (await fetchOne(ids[next++], folder)) stored++;
  }));
  console.log(stored + ' of ' + ids.length + ' stored in ' + folder);
  if (ids.length > 0 && stored === 0) process.exitCode = 1;
}

main().catch(e => { console.error(e.message); process.exitCode = 1; });
