namespace TavernLens
{
    public static class GoldTests
    {
        public static int Run() { return 0; }
    }
}
