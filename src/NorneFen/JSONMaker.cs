/*
 * MakeJSON passes the chosen component and both option flags to Converter.SerializeClass, turns
 * the result into text with MiniJSON's Json.Serialize, and keeps it in jsonString, shown in a
 * multi-line text area.
 */
using UnityEngine;

using MiniJSON;

namespace NorneFen
{
    public class JSONMaker : MonoBehaviour
    {
        [ComponentSelector(typeof(Component))]
        public Component component;

        public bool onlyAttribute;
        public bool referenceOuterObject;

        [EditorButton("MakeJSON")]
        public bool makeJSON;

        [TextArea(1, 30)]
        public string jsonString;

        public void MakeJSON()
        {
            jsonString = Json.Serialize(Converter.SerializeClass(component, onlyAttribute, referenceOuterObject));
        }
    }
}
