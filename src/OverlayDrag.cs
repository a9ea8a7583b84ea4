namespace TavernLens
{
    public static class OverlayDrag
    {
        public static bool Alt { get { return false; } }
        public static void Register(Floating surface) { }
    }
}
