namespace RenviNix.Geometry
{
	/// <summary>
	/// Used to differentiate different types of Facets.
	/// </summary>
	public enum FacetType : int
	{
		/// <summary>
		/// Members are listed out of numeric order; go by the explicit values, which run 0 to 12
		/// without gaps.
		/// </summary>
		DoNotUse1 = 9,
		DoNotUse2 = 11,
		DoNotUse3 = 12,
		Area = 6,
		ByOthers = 10,
		Back = 3,
		Bottom = 1,
		EndCut = 4,
		Front = 2,
		Osb = 8,
		Plate = 5,
		PosiWeb = 7,
		Top = 0,
	}
}
