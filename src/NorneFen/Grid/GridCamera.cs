/*
 * Subclasses DraggableCamera unchanged and lists it under this component menu path.
 */
using UnityEngine;

namespace NorneFen.Grid
{
    [UnityEngine.AddComponentMenu("NorneFen/NorneFen.Grid.GridCamera")]
    public class GridCamera : DraggableCamera
    {

    }
}
