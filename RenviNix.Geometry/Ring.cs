using System.Collections.Generic;

namespace RenviNix.Geometry
{
	/// <summary>
	/// One closed outline, its points in order; the last point joins the first.
	/// </summary>
	public class Ring : List<Point2d>
	{
	}
}
