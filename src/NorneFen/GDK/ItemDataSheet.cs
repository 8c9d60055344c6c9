using UnityEngine;

namespace NorneFen.GDK
{
    /// <summary>
    /// Serializable data sheet of item templates.
    /// </summary>
    [System.Serializable]
    public class ItemDataSheet : TemplateDataSheet<Item>
    {
    }
}
