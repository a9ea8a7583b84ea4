// Fetches an outside URL for the program's helpers. When TAVERNLENS_SOURCES names the sources
// stand-in (see README), https://host/path is fetched from <address>/host/path instead.
'use strict';
const http = require('http'), https = require('https');

function address(url) {
  const stand = process.env.TAVERNLENS_SOURCES;
  return stand ? stand.replace(/\/$/, '') + '/' + url.replace(/^[a-z]+:\/\//, '') : url;
}

// Resolves with the body as a Buffer; rejects on a network error, a status other than 200, or
// after timeoutMs.
function get(url, timeoutMs = 30000, redirects = 5) {
  const target = address(url);
  return new Promise((resolve, reject) => {
    const request = (target.startsWith('https:') ? https : http).get(target, { headers: { 'User-Agent': 'TavernLens/1.0.16' }, timeout: timeoutMs }, res => {
      if ([301, 302, 303, 307, 308].includes(res.statusCode) && res.headers.location && redirects > 0) {
        res.resume();
        return get(new URL(res.headers.location, target).toString(), timeoutMs, redirects - 1).then(resolve, reject);
      }
      if (res.statusCode !== 200) { res.resume(); return reject(new Error(url + ': HTTP ' + res.statusCode)); }
      const chunks = [];
      res.on('data', c => chunks.push(c));
      res.on('end', () => resolve(Buffer.concat(chunks)));
      res.on('error', reject);
    });
    request.on('timeout', () => request.destroy(new Error(url + ': timed out')));
    request.on('error', reject);
  });
}

module.exports = { address, get, json: async (url, timeoutMs) => JSON.parse((await get(url, timeoutMs)).toString('utf8')) };
