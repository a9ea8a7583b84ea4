namespace TavernLens
{
    public static class AutoUpdater
    {
        public static void Check(Main main) { }
    }
}
