/*
 * Declares scene settings handled through Import, Export, Apply and Dispose, with no call order
 * fixed by the interface.
 */
namespace NorneFen
{
    //============================================================
    public interface ISceneSettingBase
    {
        void Import();
        void Export();
        void Apply();
        void Dispose();
    }
}
