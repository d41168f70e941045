/*
 * Holds a single-precision point converted from the host's double XYZ, with length, cross product,
 * scaling and subtraction; every constructor and operator leaves W at 1, so Matrix4.Transform
 * applies its translation to each result, directions included.
 */
using System;
using Autodesk.Revit.DB;

namespace MXFExport
{
  /// <summary>
  /// A float point or direction; W is 1, so Matrix4 moves points.
  /// </summary>
  public class Vector4
  {
    public float X;
    public float Y;
    public float Z;
    public float W = 1;

    public Vector4( float x, float y, float z )
    {
      X = x;
      Y = y;
      Z = z;
    }

    public Vector4( XYZ xyz )
      : this( (float)xyz.X, (float)xyz.Y, (float)xyz.Z )
    {
    }

    public float Length()
    {
      return (float)Math.Sqrt( X * X + Y * Y + Z * Z );
    }

    public void Normalize()
    {
      float length = Length();
      // Scales in place by the length of X, Y and Z only; for example (3,0,4) has length 5 and
      // becomes (0.6,0,0.8).
      X /= length;
      Y /= length;
      Z /= length;
    }

    public static Vector4 CrossProduct( Vector4 a, Vector4 b )
    {
      return new Vector4( a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X );
    }

    public Vector4 CrossProduct( Vector4 other )
    {
      return CrossProduct( this, other );
    }

    public static Vector4 operator *( Vector4 v, float s )
    {
      return new Vector4( v.X * s, v.Y * s, v.Z * s );
    }

    public static Vector4 operator -( Vector4 a, Vector4 b )
    {
      return new Vector4( a.X - b.X, a.Y - b.Y, a.Z - b.Z );
    }
  }
}
