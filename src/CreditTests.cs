namespace TavernLens
{
    public static class CreditTests
    {
        public static int Run() { return 0; }
    }
}
