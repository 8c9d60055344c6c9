/*
 * Choices for pivot placement (bottom, center, top) and for normals computed per vertex or per
 * face.
 */
namespace PrimitivesPro.Primitives
{
    public enum PivotPosition
    {
        Botttom,
        Center,
        Top
    }

    public enum NormalsType
    {
        Vertex,
        Face
    }
}
