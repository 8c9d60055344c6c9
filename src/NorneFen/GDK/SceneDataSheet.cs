/*
 * Concrete serializable data sheet type for Scene templates, adding no members.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    [System.Serializable]
    public class SceneDataSheet : TemplateDataSheet<Scene>
    {
    }
}
