// Stand-in for the web sources (HearthstoneJSON, Firestone's statistics, Blizzard's news,
// GitHub): a static file server on loopback that serves a folder laid out as <host>/<path>.
// Usage: node stubs/sources-server.cjs [folder] [port]; it prints its address. Point the program
// at it with TAVERNLENS_SOURCES=<address>. A path ending in / serves its index.json.
'use strict';
const http = require('http'), fs = require('fs'), path = require('path');
const root = path.resolve(process.argv[2] || path.join(__dirname, 'sources'));
const port = Number(process.argv[3] || 0);
const types = { '.json': 'application/json', '.png': 'image/png', '.jpg': 'image/jpeg', '.zip': 'application/zip', '.html': 'text/html' };

const server = http.createServer((req, res) => {
  let rel = decodeURIComponent(new URL(req.url, 'http://x').pathname);
  if (rel.endsWith('/')) rel += 'index.json';
  const file = path.join(root, path.normalize(rel));
  if (!file.startsWith(root + path.sep)) { res.writeHead(403); return res.end(); }
  fs.readFile(file, (err, data) => {
    if (err) { res.writeHead(404); return res.end('not found'); }
    res.writeHead(200, { 'Content-Type': types[path.extname(file)] || 'application/octet-stream', 'Content-Length': data.length });
    res.end(data);
  });
});
server.listen(port, '127.0.0.1', () => console.log('http://127.0.0.1:' + server.address().port));
