// Stand-in for the Revit host API (RevitAPI.dll): points, vectors and transforms, in feet.
using System;

namespace Autodesk.Revit.DB
{
  public class XYZ
  {
    public double X { get; private set; }
    public double Y { get; private set; }
    public double Z { get; private set; }

    public XYZ(double x, double y, double z)
    {
      X = x;
      Y = y;
      Z = z;
    }

    public static XYZ Zero { get { return new XYZ(0, 0, 0); } }

    public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    public static XYZ operator *(XYZ a, double s) { return new XYZ(a.X * s, a.Y * s, a.Z * s); }
    public static XYZ operator /(XYZ a, double s) { return new XYZ(a.X / s, a.Y / s, a.Z / s); }

    public double DotProduct(XYZ other) { return X * other.X + Y * other.Y + Z * other.Z; }

    public XYZ CrossProduct(XYZ other)
    {
      return new XYZ(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);
    }

    public double GetLength() { return Math.Sqrt(DotProduct(this)); }

    public XYZ Normalize() { return this / GetLength(); }

    public bool IsAlmostEqualTo(XYZ other) { return (this - other).GetLength() < 1e-9; }
  }

  /// <summary>
  /// Maps a point p to Origin + BasisX * p.X + BasisY * p.Y + BasisZ * p.Z.
  /// </summary>
  public class Transform
  {
    public XYZ Origin { get; set; }
    public XYZ BasisX { get; set; }
    public XYZ BasisY { get; set; }
    public XYZ BasisZ { get; set; }

    public static Transform Identity
    {
      get { return new Transform { Origin = XYZ.Zero, BasisX = new XYZ(1, 0, 0), BasisY = new XYZ(0, 1, 0), BasisZ = new XYZ(0, 0, 1) }; }
    }

    public static Transform CreateTranslation(XYZ vector)
    {
      Transform transform = Identity;
      transform.Origin = vector;
      return transform;
    }

    public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }

    public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }

    public Transform Inverse
    {
      get
      {
        // The rows of the inverse basis are the cross products of the columns over the determinant.
        double det = BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
        XYZ r0 = BasisY.CrossProduct(BasisZ) / det;
        XYZ r1 = BasisZ.CrossProduct(BasisX) / det;
        XYZ r2 = BasisX.CrossProduct(BasisY) / det;
        Transform inverse = new Transform { BasisX = new XYZ(r0.X, r1.X, r2.X), BasisY = new XYZ(r0.Y, r1.Y, r2.Y), BasisZ = new XYZ(r0.Z, r1.Z, r2.Z) };
        inverse.Origin = inverse.OfVector(Origin) * -1;
        return inverse;
      }
    }
  }
}
