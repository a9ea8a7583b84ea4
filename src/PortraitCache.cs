using System.Drawing;

namespace TavernLens
{
    public static class PortraitCache
    {
        public static Image Get(string id, string build) { return null; }
    }

    public static class RecordedCard
    {
        public static void Draw(Graphics g, Image art, Rectangle box, Entity entity, bool golden) { g.DrawImage(art, box); }
        public static bool Golden(Entity entity, Catalog catalog) { return false; }
    }
}
