/*
 * Four gizmo kinds numbered 0 to 3: WireSphere, Sphere, WireCube and Cube.
 */
namespace ExitGames.Client.GUI
{
    public enum GizmoType
    {
        WireSphere,
        Sphere,
        WireCube,
        Cube,
    }
}
