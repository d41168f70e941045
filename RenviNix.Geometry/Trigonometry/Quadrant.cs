/*
 * Codes Q1 to Q4 as 0 to 3, and A0 to A270 as 4 to 7.
 */
namespace RenviNix.Geometry.Trigonometry
{
	public enum Quadrant : int
	{
    Q1 = 0,
    Q2 = 1,
    Q3 = 2,
    Q4 = 3,
    A0 = 4,
    A90 = 5,
    A180 = 6,
    A270 = 7
  }
}
