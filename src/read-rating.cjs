// Reads the text of a lobby screenshot for RatingReader: node read-rating.cjs IMAGE
// Prints RatingOcr as JSON: {blocks:[{text,x,y,w,h}] (one per word), lines:[text], error}.
// Runs offline: the recognition core and the English data come from node_modules.
const fs = require('fs');
const { createWorker } = require('tesseract.js');
const eng = require('@tesseract.js-data/eng');

(async () => {
  const out = { error: null, blocks: [], lines: [] };
  let worker;
  try {
    // cacheMethod 'none' reads the data from langPath on every run and writes no copy of it.
    worker = await createWorker('eng', 1, { langPath: eng.langPath, gzip: eng.gzip, cacheMethod: 'none' });
    // Sparse text: the lobby's words are scattered labels, not a page of prose.
    await worker.setParameters({ tessedit_pageseg_mode: '11' });
    const { data } = await worker.recognize(fs.readFileSync(process.argv[2]), {}, { blocks: true });
    for (const block of data.blocks || []) for (const paragraph of block.paragraphs) for (const line of paragraph.lines) {
      if (line.text.trim()) out.lines.push(line.text.trim());
      for (const word of line.words) if (word.text.trim())
        out.blocks.push({ text: word.text.trim(), x: word.bbox.x0, y: word.bbox.y0, w: word.bbox.x1 - word.bbox.x0, h: word.bbox.y1 - word.bbox.y0 });
    }
  } catch (e) { out.error = String(e && e.message || e); }
  if (worker) await worker.terminate().catch(() => {});
  process.stdout.write(JSON.stringify(out));
})();
