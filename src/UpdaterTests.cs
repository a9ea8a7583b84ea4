using System;
using System.Collections.Generic;
using System.Text;

namespace TavernLens
{
    public static class UpdaterTests
    {
        public static int Run()
        {
            var n = 0;
            Action<bool, string> ok = (b, s) => { if (!b) throw new Exception("Updater test: " + s); n++; };
            ok(AutoUpdater.Newer("v1.0.17", "1.0.16") && AutoUpdater.Newer("1.0.17", "1.0.16"), "newer tag with or without v");
            // 1.0.100 is compared as numbers, not as text.
            ok(AutoUpdater.Newer("v1.0.100", "1.0.16") && !AutoUpdater.Newer("v1.0.16", "1.0.16") && !AutoUpdater.Newer("1.0.9", "1.0.16"), "same or older tag");
            ok(!AutoUpdater.Newer("nightly", "1.0.16"), "tag that is not a version");
            Func<string, GitHubRelease> release = d => new GitHubRelease { tag_name = "v1.0.17", body = "Notes", assets = new List<GitHubAsset> {
                new GitHubAsset { name = "notes.txt", browser_download_url = "https://x/notes.txt", digest = "sha256:00" },
                new GitHubAsset { name = "TavernLens-1.0.17.zip", browser_download_url = "https://x/t.zip", digest = d } } };
            var m = AutoUpdater.Manifest(release("sha256:AB12"));
            ok(m.version == "1.0.17" && m.url == "https://x/t.zip" && m.sha256 == "AB12" && m.notes == "Notes", "release to manifest");
            var draft = release("sha256:AB12"); draft.draft = true;
            var pre = release("sha256:AB12"); pre.prerelease = true;
            ok(AutoUpdater.Manifest(draft) == null && AutoUpdater.Manifest(pre) == null, "draft and pre-release skipped");
            ok(AutoUpdater.Manifest(release(null)).sha256 == null && AutoUpdater.Manifest(release("md5:AB12")).sha256 == null, "missing digest");
            var zip = Encoding.ASCII.GetBytes("abc");
            const string abc = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";
            ok(AutoUpdater.Verified(zip, abc) && !AutoUpdater.Verified(Encoding.ASCII.GetBytes("abd"), abc) && !AutoUpdater.Verified(zip, null), "digest check");
            return n;
        }
    }
}
