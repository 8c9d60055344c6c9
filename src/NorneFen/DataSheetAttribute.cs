/*
 * Empty Unity PropertyAttribute; it carries no data of its own.
 */
using UnityEngine;

namespace NorneFen
{
    public class DataSheetAttribute : PropertyAttribute
    {
    }
}
