/*
 * A mutable double-precision point whose Equals, hash code and == compare all three coordinates
 * exactly, so two points built from the same numbers match as dictionary keys and under ==.
 */
namespace RenviNix.Geometry
{
	public class Point3d
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public Point3d(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Point3d(Point3d other)
			: this(other.X, other.Y, other.Z)
		{
		}

		/// <summary>
		/// Exact, with no tolerance, like Point2d.
		/// </summary>
		public override bool Equals(object obj)
		{
			Point3d other = obj as Point3d;
			return other != null && other.X == X && other.Y == Y && other.Z == Z;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 961);
		}

		public static bool operator ==(Point3d lhs, Point3d rhs)
		{
			// Null equals only null; otherwise Equals decides, and it returns false for a null or
			// non-point argument.
			return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
		}

		public static bool operator !=(Point3d lhs, Point3d rhs)
		{
			return !(lhs == rhs);
		}
	}
}
