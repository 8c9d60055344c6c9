/*
 * Attribute that points key selection at AssetBundleExtension's GetAssetBundleNames as the source
 * of choices.
 */
using UnityEngine;

namespace NorneFen
{
    public class AssetBundleNameAttribute : KeySelectionAttribute
    {
        public AssetBundleNameAttribute() : base(typeof(AssetBundleExtension), "GetAssetBundleNames", false, true)
        {
        }
    }
}
