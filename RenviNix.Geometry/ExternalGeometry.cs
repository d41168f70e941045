/*
 * Holds one shared IExternalGeometry in a public static field, null until assigned.
 */
namespace RenviNix.Geometry
{
	public static class ExternalGeometry
	{
		public static IExternalGeometry Algorithms;
	}
}
