/*
 * An integer rectangle kept as inclusive min and max edges on each axis, with point and rectangle
 * overlap tests, clipping, and shifts between a base-relative (local) and an absolute (world)
 * origin.
 */
using UnityEngine;

namespace NorneFen {
  public struct IntRect {
    public int xMin, xMax, yMin, yMax;

    /// <summary>
    /// The last two arguments are sizes, not edges: max = min + size, so (2, 3, 4, 5) gives x 2..6
    /// and y 3..8.
    /// </summary>
    public IntRect(int xMin, int yMin, int xSize, int ySize) {
      this.xMin = xMin;
      this.xMax = this.xMin + xSize;
      this.yMin = yMin;
      this.yMax = this.yMin + ySize;
    }

    public int xSize {  get { return (this.xMax - this.xMin); } }
    public int ySize { get { return (this.yMax - this.yMin); } }

    public override string ToString() {
      return "{ xMin : " + this.xMin.ToString() + ", xMax : " + this.xMax.ToString() + ", yMin : " + this.yMin.ToString() + ", yMax : " + this.yMax.ToString() + " }";
    }

    /// <summary>
    /// Both edges count as inside, so a point exactly on xMax or yMax still intersects.
    /// </summary>
    public bool IsIntersecting(int x, int y) {
      return !(this.xMin > x || this.xMax < x || this.yMin > y || this.yMax < y);
    }
    public bool IsIntersecting(IntRect arg) {
      return !(this.xMin > arg.xMax || this.xMax < arg.xMin || this.yMin > arg.yMax || this.yMax < arg.yMin);
    }
    /// <summary>
    /// Takes the larger mins and the smaller maxes. For x 0..10 and x 5..20 this gives x 5..10
    /// (size 5); for rectangles with no overlap, the sizes come out negative.
    /// </summary>
    public IntRect Intersect(IntRect arg) {
      int xMin = Mathf.Max(this.xMin, arg.xMin);
      int xMax = Mathf.Min(this.xMax, arg.xMax);
      int yMin = Mathf.Max(this.yMin, arg.yMin);
      int yMax = Mathf.Min(this.yMax, arg.yMax);

      return new IntRect(xMin, yMin, xMax - xMin, yMax - yMin);
    }
    public IntRect ToLocal(int xBase, int yBase) {
      return new IntRect(this.xMin - xBase, this.yMin - yBase, this.xSize, this.ySize);
    }
    public IntRect ToWorld(int xBase, int yBase) {
      return new IntRect(this.xMin + xBase, this.yMin + yBase, this.xSize, this.ySize);
    }
  }
}
