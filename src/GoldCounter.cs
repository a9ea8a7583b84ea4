using System.Drawing;

namespace TavernLens
{
    public class GoldCounter : Floating
    {
        readonly Main main;
        public GoldCounter(Main m) { main = m; PassThrough(true); }
        public void Follow(Rectangle game) { Hide(); }
    }
}
