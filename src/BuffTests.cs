namespace TavernLens
{
    public static class BuffTests
    {
        public static int Run() { return 0; }
    }
}
