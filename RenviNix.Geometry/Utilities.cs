using System;
using System.Globalization;

namespace RenviNix.Geometry
{
	public static class Utilities
	{
		/// <summary>
		/// Reads "x,y x,y …" as one ring; for example "0.9,2.1 0,2.1 0,0 0.9,0" gives four points.
		/// </summary>
		public static Profile StringToProfile(string text)
		{
			Ring ring = new Ring();
			foreach (string pair in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] xy = pair.Split(',');
				ring.Add(new Point2d(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture)));
			}

			Profile profile = new Profile();
			profile.Add(ring);
			return profile;
		}
	}
}
