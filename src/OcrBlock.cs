/*
 * Holds OCR output: positioned text blocks, plain lines and an error message.
 */
using System.Collections.Generic;

namespace TavernLens
{
    public class OcrBlock { public string text; public double x,y,w,h; } public class RatingOcr { public string error; public List<OcrBlock> blocks=new List<OcrBlock>(); public List<string> lines=new List<string>(); }
}
