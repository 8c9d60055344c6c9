/*
 * Stores serialized asset bundle sizes per platform and answers size lookups for the current
 * platform. GetAssenBundleSize builds a name-indexed dictionary from the matching platform list on
 * first use and returns 0 for unknown names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    public class AssetBundleSummary : MonoBehaviour
    {
        [System.Serializable]
        public class Summary
        {
            public string name;
            public long size;

            public Summary(string name, long size)
            {
                this.name = name;
                this.size = size;
            }
        }

        [System.Serializable]
        public class PlatformSummary
        {
            public string platformName;

            public List<Summary> assetBundles = new List<Summary>();
        }

        [EditorButton("BuildSummary", "", "", false, 0f, true, true)]
        public bool buildSummary;
        public void BuildSummary()
        {
        }

        public List<PlatformSummary> platformSummaries = new List<PlatformSummary>();

        private Dictionary<string, Summary> mSummaryDict = new Dictionary<string, Summary>();
        /// <summary>
        /// Names must be unique within a platform list, since Dictionary.Add throws on a duplicate.
        /// If the current platform has no summary or an empty list, the dictionary stays empty and
        /// is rebuilt on every lookup.
        /// </summary>
        public void BuildDict()
        {
            mSummaryDict.Clear();

            var platformSummary = GetSummary(AssetBundleExtension.GetPlatformName());
            if (platformSummary != null)
            {
                for (int i = 0; i < platformSummary.assetBundles.Count; i++)
                {
                    mSummaryDict.Add(platformSummary.assetBundles[i].name, platformSummary.assetBundles[i]);
                }
            }
        }

        /// <summary>
        /// Platform names are compared ordinally; with add, a missing platform gets a new empty
        /// summary appended.
        /// </summary>
        public PlatformSummary GetSummary(string platformName, bool add = false)
        {
            for (var i = 0; i < platformSummaries.Count; i++)
            {
                if (Util.Generic.EqualsOrdinal(platformSummaries[i].platformName, platformName))
                {
                    return platformSummaries[i];
                }
            }

            if (!add) { return null; }

            var newSummary = new PlatformSummary();
            newSummary.platformName = platformName;

            platformSummaries.Add(newSummary);

            return newSummary;
        }

        public long GetAssenBundleSize(string assetBundleName)
        {
            if (mSummaryDict.Count == 0) { BuildDict(); }

            Summary summary = null;
            if (!mSummaryDict.TryGetValue(assetBundleName, out summary)) { return 0L; }

            return summary.size;
        }
    }
}
