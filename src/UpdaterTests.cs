namespace TavernLens
{
    public static class UpdaterTests
    {
        public static int Run() { return 0; }
    }
}
