using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace TavernLens
{
    public static class AutoUpdater
    {
        private const string Url = "https://api.github.com/repos/example-user/TavernLens/releases/latest";

        /// <summary>
        /// Runs off the UI thread. No newer release leaves everything as it was; a failure only
        /// sets the connection line. A verified download is staged in data/update/ and applied
        /// after this process has exited. Diagnostic runs never update.
        /// </summary>
        public static void Check(Main main)
        {
            if (Program.DiagnosticMode) return;
            Task.Run(() =>
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    using (var w = new WebClient())
                    {
                        w.Headers[HttpRequestHeader.UserAgent] = "TavernLens/1.0.16";
                        var m = Manifest(Store.Json().Deserialize<GitHubRelease>(w.DownloadString(Store.Source(Url))));
                        if (m == null || !Newer(m.version, Assembly.GetExecutingAssembly().GetName().Version.ToString(3))) return;
                        main.SetUpdateStatus("UPDATE " + m.version + " FOUND · downloading and verifying…");
                        if (m.sha256 == null) { main.SetUpdateStatus("UPDATE " + m.version + " REFUSED · no SHA-256 digest published"); return; }
                        var zip = w.DownloadData(Store.Source(m.url));
                        if (!Verified(zip, m.sha256)) { main.SetUpdateStatus("UPDATE " + m.version + " REFUSED · download does not match its digest"); return; }
                        var folder = Path.Combine(Store.Data, "update");
                        Directory.CreateDirectory(folder);
                        var file = Path.Combine(folder, "TavernLens-" + m.version + ".zip");
                        File.WriteAllBytes(file, zip);
                        // The script waits for this process to end, unpacks over the install and
                        // starts the program again.
                        Func<string, string> quote = s => "'" + s.Replace("'", "''") + "'";
                        var script = Path.Combine(folder, "apply.cmd");
                        File.WriteAllText(script, "@powershell -NoProfile -Command \"Wait-Process -Id " + Process.GetCurrentProcess().Id + " -ErrorAction SilentlyContinue; Expand-Archive -Force -LiteralPath " + quote(file) + " -DestinationPath " + quote(Store.Root) + "; Start-Process " + quote(Assembly.GetEntryAssembly().Location) + "\"\r\n");
                        main.SetUpdateStatus("UPDATE " + m.version + " VERIFIED · restarting to install");
                        // Off Windows the .cmd cannot run, so the staged zip is left for a manual install.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                            Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + script + "\"") { UseShellExecute = false, CreateNoWindow = true });
                        main.ExitForUpdate();
                    }
                }
                catch (Exception e) { main.SetUpdateStatus("UPDATE CHECK FAILED · " + e.Message); }
            });
        }

        /// <summary>
        /// Tags may carry a leading v, so "v1.0.17" is newer than "1.0.16". A tag that is not a
        /// version is never newer.
        /// </summary>
        public static bool Newer(string tag, string version)
        {
            Version t;
            return Version.TryParse((tag ?? "").TrimStart('v', 'V'), out t) && t > Version.Parse(version);
        }

        /// <summary>
        /// Null for a draft, a pre-release or a release without a zip asset. The sha256 is the hex
        /// of the asset's "sha256:" digest, or null when none is published.
        /// </summary>
        public static UpdateManifest Manifest(GitHubRelease release)
        {
            var zip = release == null || release.draft || release.prerelease ? null : release.assets.FirstOrDefault(a => (a.name ?? "").EndsWith(".zip", StringComparison.OrdinalIgnoreCase));
            if (zip == null) return null;
            var d = zip.digest ?? "";
            return new UpdateManifest { version = release.tag_name.TrimStart('v', 'V'), url = zip.browser_download_url, sha256 = d.StartsWith("sha256:") ? d.Substring(7) : null, notes = release.body };
        }

        public static bool Verified(byte[] data, string sha256)
        {
            using (var h = SHA256.Create())
                return sha256 != null && string.Concat(h.ComputeHash(data).Select(b => b.ToString("x2"))) == sha256.ToLowerInvariant();
        }
    }
}
