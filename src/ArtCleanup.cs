/*
 * Frees disk space by deleting numbered art cache folders left by builds other than the current
 * one, and returns the bytes removed. The background variant runs on a worker thread and discards
 * both the result and any error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TavernLens
{
    public static class ArtCleanup
    {
        public static long Prune(string dataDir, string currentBuild)
        {
            // A missing or non-numeric build returns 0 before anything is touched, because no
            // numbered folder could ever match it and all of them would be deleted.
            if (string.IsNullOrEmpty(currentBuild)
                || !currentBuild.All(char.IsDigit)) return 0;
            long freed = 0;
            string art = Path.Combine(dataDir, "art");
            foreach (string area in new[] { Path.Combine(art, "verified-v2"),
                Path.Combine(art, "portraits"), art })
            {
                if (!Directory.Exists(area)) continue;
                foreach (string folder in Directory.GetDirectories(area))
                {
                    string leaf = Path.GetFileName(folder);
                    // The length check is needed because All is true for an empty string. With
                    // build 12345, folder 12000 is deleted, while 12345 and verified-v2 are kept.
                    if (leaf.Length == 0 || !leaf.All(char.IsDigit)
                        || leaf == currentBuild) continue;
                    try
                    {
                        long size = new DirectoryInfo(folder)
                            .EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                        Directory.Delete(folder, true);
                        freed += size;
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
            }
            return freed;
        }

        public static void PruneInBackground(string currentBuild)
        {
            Task.Run(delegate
            {
                try { Prune(Store.Data, currentBuild); }
                catch (Exception) { }
            });
        }
    }
}
