/*
 * Attribute that draws key choices from FactorManager's GetPetSkillTypes, with two fixed flags.
 */
namespace TORRILIO
{
    public class PetSkillType : NorneFen.KeySelectionAttribute
    {
        public PetSkillType() : base(typeof(FactorManager), "GetPetSkillTypes", false, true) { }
    }
}
