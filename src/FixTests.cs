namespace TavernLens
{
    public static class FixTests
    {
        public static int Run() { return 0; }
    }
}
