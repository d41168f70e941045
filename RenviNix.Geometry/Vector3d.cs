/*
 * A bare double-precision triple with settable components and no operations.
 */
namespace RenviNix.Geometry
{
	public class Vector3d
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}
}
