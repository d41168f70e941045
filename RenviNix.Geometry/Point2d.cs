using System;

namespace RenviNix.Geometry
{
	public class Point2d
	{
		public double X { get; set; }
		public double Y { get; set; }

		public Point2d(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double DistanceTo(Point2d other)
		{
			double dx = X - other.X;
			double dy = Y - other.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Exact, with no tolerance: points made from the same coordinates are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			Point2d other = obj as Point2d;
			return other != null && other.X == X && other.Y == Y;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 31);
		}
	}
}
