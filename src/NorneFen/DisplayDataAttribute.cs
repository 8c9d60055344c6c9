/*
 * Empty Unity property attribute with no fields or arguments.
 */
namespace NorneFen
{
    public class DisplayDataAttribute : UnityEngine.PropertyAttribute
    {
    }
}
