/*
 * Updates the local simulator compatibility file from a remotely published copy. Sync downloads
 * the remote JSON, reads the local file and lets Merge decide whether anything may be added. Only
 * new all-digit card builds are taken, and only when engine, version and reference version match.
 * Any failure during download, parsing or writing is swallowed and leaves the local file as it
 * was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace TavernLens
{
    public class Compatibility
    {
        public string engine;
        public string version;
        public string referenceVersion;
        public string testedCardBuild;
        public List<string> testedCardBuilds = new List<string>();
        public string status;
        public string reviewedAt;
    }

    public static class RemoteCompatibility
    {
        private const string Url = "https://raw.githubusercontent.com/example-user/TavernLens/main/simulator/compatibility.json";
        private static string LocalFile { get { return Path.Combine(Store.Root, "simulator", "compatibility.json"); } }

        public static void Sync()
        {
            try
            {
                // Requests TLS 1.2 for the download.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string text;
                using (var w = new WebClient())
                {
                    w.Headers[HttpRequestHeader.UserAgent] = "TavernLens/1.0.16";
                    text = w.DownloadString(Store.Source(Url));
                }
                var current = Store.Json().Deserialize<Compatibility>(File.ReadAllText(LocalFile));
                var remote = Store.Json().Deserialize<Compatibility>(text);
                var merged = Merge(current, remote);
                // A null merge means no matching, new builds, so the local file is not rewritten.
                if (merged == null) return;
                // Writes the whole JSON to a temp file first, then copies it over the local file,
                // so a failed write leaves the old file in place.
                var temp = LocalFile + ".tmp";
                File.WriteAllText(temp, Store.Json().Serialize(merged));
                File.Copy(temp, LocalFile, true);
                File.Delete(temp);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null when either side is missing, the identities differ, or there is nothing
        /// new; otherwise returns a new record and does not change local.
        /// </summary>
        public static Compatibility Merge(Compatibility local, Compatibility remote)
        {
            if (local == null || remote == null) return null;
            if (remote.engine != local.engine || remote.version != local.version || remote.referenceVersion != local.referenceVersion)
                return null;
            // Keeps non-empty, all-digit builds not already listed; local ["100"] and remote
            // ["100", "101", "x2"] give ["101"].
            var additions = (remote.testedCardBuilds ?? new List<string>()).Where(b => !string.IsNullOrEmpty(b) && b.All(char.IsDigit) && !local.testedCardBuilds.Contains(b)).ToList();
            if (additions.Count == 0) return null;
            // Appends the additions in remote order and marks the last one as the tested build,
            // keeping local status and preferring the remote review time.
            return new Compatibility
            {
                engine = local.engine,
                version = local.version,
                referenceVersion = local.referenceVersion,
                status = local.status,
                testedCardBuilds = local.testedCardBuilds.Concat(additions).ToList(),
                testedCardBuild = additions.Last(),
                reviewedAt = remote.reviewedAt ?? local.reviewedAt
            };
        }
    }
}
