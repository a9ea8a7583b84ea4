/*
 * Plain data holders for an update manifest and for a release record with its downloadable assets,
 * each value kept as a public field.
 */
using System.Collections.Generic;

namespace TavernLens
{
    public class UpdateManifest
    {
        public string version;
        public string url;
        public string sha256;
        public string notes;
    }

    public class GitHubRelease
    {
        public string tag_name, body;
        public bool draft, prerelease;
        public List<GitHubAsset> assets = new List<GitHubAsset>();
    }

    public class GitHubAsset
    {
        public string name;
        public string browser_download_url;
        public string digest;
    }
}
