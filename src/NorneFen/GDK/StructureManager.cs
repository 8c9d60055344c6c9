/*
 * Manager for Structure templates and instances. It exposes the structure data sheet, the template
 * type name and a typed singleton, plus a helper that clears selection on loaded structures.
 */
using UnityEngine;
using NorneFen.UI;
using NorneFen.GDK;

namespace NorneFen.GDK
{
    public class StructureManager : TemplateAndInstanceManager<Structure>
    {
        [DataSheet]
        public StructureDataSheet _dataSheet = new StructureDataSheet();

        /// <summary>
        /// Casts the base singleton, giving null if the registered manager is not a
        /// StructureManager.
        /// </summary>
        public static StructureManager instance { get { return TemplateAndInstanceManager<Structure>.instance as StructureManager; } }
        
        public override string templateType { get { return "Structure"; } }
        public override bool editorDrawLocalized { get { return false; } }
        
        public override TemplateDataSheet<Structure> dataSheet
        {
            get { return _dataSheet; }
        }

        /// <summary>
        /// Deselects the input object of every loaded structure, so none stays selected.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var item in allInstances)
            {
                var structure = item as Structure;
                // Skips destroyed or missing structures, missing actors and unloaded ones. The
                // actor check runs before isLoaded, which reads actor directly.
                if (!structure || !structure.actor || !structure.isLoaded)
                    continue;

                var inputObject = structure.actor.actorRes.GetComponentInChildren<InputObjectBase>();
                // A loaded model with no InputObjectBase is left alone.
                if (inputObject)
                    inputObject.isSelected = false;
            }
        }
    }
}
