/*
 * Self-test that writes a temporary log holding a completed earlier match followed by a real log
 * up to the first recruit phase at turn 8 or later, feeding the same lines to a MatchState for
 * expected values. It then checks that LiveReader.Locate skips the finished match, that a
 * LiveReader catches up with the same turn, solo flag and enemy boards, replays no old results and
 * follows appended lines. A completion line is then appended and a fresh reader must load nothing.
 * It returns the count of passed checks, throws on the first failure and always deletes the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace TavernLens;

public static class MidgameTests {
  public static int Run(string log) {
    string path = Path.Combine(Path.GetTempPath(), "tavern-midgame-" + Guid.NewGuid() + ".log");
    int checks = 0; Action<bool, string> test = (ok, msg) => { if (!ok) throw new Exception("Midgame test: " + msg); checks++; };
    try {
      var cached = new MatchState { Stream = path };
      using (var output = new StreamWriter(path, false, new UTF8Encoding(false))) {
        output.WriteLine("D 00:00:00 PowerTaskList.DebugPrintPower() - CREATE_GAME");
        output.WriteLine("D 00:00:00 PowerTaskList.DebugPrintPower() - TAG_CHANGE Entity=GameEntity tag=STATE value=COMPLETE");
        // The break comes after writing, so the log ends with the line that reached the stop
        // condition.
        foreach (string line in File.ReadLines(log)) { output.WriteLine(line); cached.Feed(line); if (cached.Turn >= 8 && cached.Phase == "Recruit") break; }
      }
      test(cached.LastFights.Count > 0, "fixture contains previous opponents");
      var found = LiveReader.Locate(path, CancellationToken.None);
      test(found.Start > 0 && !found.Complete, "skips completed earlier match");
      using (var reader = new LiveReader(path)) {
        // Polls for up to about 20 seconds, stopping early if the reader reports an error.
        for (int retry = 0; retry < 2000 && !reader.CaughtUp && reader.Error == ""; retry++) Thread.Sleep(10);
        test(reader.Error == "" && reader.CaughtUp, "background recovery finishes");
        test(reader.Latest.Turn == cached.Turn && reader.Latest.Solo, "joins correct active turn");
        test(reader.Latest.LastFights.Count == cached.LastFights.Count, "restores enemy board history");
        foreach (var pair in cached.LastFights) { var got = reader.Latest.LastFights[pair.Key]; test(string.Join("|", got.Enemy.Select(e => e.CardId + ":" + e.N("ATK") + ":" + e.N("ZONE_POSITION"))) == string.Join("|", pair.Value.Enemy.Select(e => e.CardId + ":" + e.N("ATK") + ":" + e.N("ZONE_POSITION"))), "restores identity stats and layout"); }
        test(reader.Drain().Length == 0, "does not replay old results");
        // The reader is expected to report turn 10 after a game TURN tag of 19.
        File.AppendAllText(path, "D 12:00:00 PowerTaskList.DebugPrintPower() - TAG_CHANGE Entity=GameEntity tag=TURN value=19\n");
        for (int retry = 0; retry < 200 && reader.Latest.Turn != 10; retry++) Thread.Sleep(10);
        test(reader.Latest.Turn == 10, "live events continue after replay");
      }
      File.AppendAllText(path, "D 12:00:00 PowerTaskList.DebugPrintPower() - TAG_CHANGE Entity=GameEntity tag=STATE value=COMPLETE\n");
      using (var reader = new LiveReader(path)) {
        for (int retry = 0; retry < 500 && !reader.CaughtUp && reader.Error == ""; retry++) Thread.Sleep(10);
        // After the completion tag a fresh reader must report no started match, no fight history
        // and no pending results.
        test(reader.CaughtUp && !reader.Latest.Started && reader.Latest.LastFights.Count == 0 && reader.Drain().Length == 0, "finished match stays unloaded at next boot");
      }
    } finally { File.Delete(path); }
    return checks;
  }
}
