/*
 * Singleton component holding a UIDamage and an FXSet reference for reflection.
 */
namespace TORRILIO
{
    using NorneFen;
    using NorneFen.FX;

    public class FXPrefabManager : ManagerBase<FXPrefabManager>
    {
        public UIDamage uiDamageReflection;
        public FXSet fxReflection;
    }
}
