using System.Collections.Generic;

namespace RenviNix.Geometry
{
	/// <summary>
	/// An outline made of rings.
	/// </summary>
	public class Profile : List<Ring>
	{
	}
}
