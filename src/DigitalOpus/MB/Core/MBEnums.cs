/*
 * Enumerations and one progress delegate for mesh and texture baking options. No member has an
 * explicit value, so each enum counts up from 0 in declaration order.
 */
namespace DigitalOpus.MB.Core
{
    public enum MB2_LightmapOptions
    {
        preserve_current_lightmapping,
        ignore_UV2,
        copy_UV2_unchanged,
        generate_new_UV2_layout,
    }

    /// <summary>
    /// Levels run from none at 0 to trace at 5, so comparisons such as level &gt;= info follow the
    /// declared order.
    /// </summary>
    public enum MB2_LogLevel
    {
        none,
        error,
        warn,
        info,
        debug,
        trace,
    }

    public enum MB2_OutputOptions
    {
        bakeIntoSceneObject,
        bakeMeshAssetsInPlace,
        bakeIntoPrefab,
    }

    public enum MB2_PackingAlgorithmEnum
    {
        UnitysPackTextures,
        MeshBakerTexturePacker,
        MeshBakerTexturePacker_Fast,
    }

    public enum MB2_ValidationLevel
    {
        none,
        quick,
        robust,
    }

    public enum MB_ObjsToCombineTypes
    {
        prefabOnly,
        sceneObjOnly,
        dontCare,
    }

    /// <summary>
    /// Unlike MB2_OutputOptions, bakeIntoPrefab is 0 here and bakeIntoSceneObject is 3, so casting
    /// a number from one enum to the other changes its meaning.
    /// </summary>
    public enum MB_OutputOptions
    {
        bakeIntoPrefab,
        bakeMeshsInPlace,
        bakeTextureAtlasesOnly,
        bakeIntoSceneObject,
    }

    public enum MB_RenderType
    {
        meshRenderer,
        skinnedMeshRenderer,
    }

    public delegate void ProgressUpdateDelegate(string msg, float progress);
}
