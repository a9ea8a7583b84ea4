using System.Threading.Tasks;

namespace TavernLens
{
    public class CombatRunner
    {
        public Odds Result = new Odds();
        public bool Busy;
        public static string InstalledVersion { get { return ""; } }
        public static string Explain(string reason) { return reason; }
        public Task Run(FightSnapshot fight) { return Task.FromResult(0); }
    }
}
