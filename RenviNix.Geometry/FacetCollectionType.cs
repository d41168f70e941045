/*
 * Lists the kinds of facet collection, each pinned to an explicit integer code so that reordering
 * members keeps the numbers.
 */
namespace RenviNix.Geometry
{
	/// <summary>
	/// Distinguishes different FacetCollections from each other.
	/// </summary>
	public enum FacetCollectionType : int
	{
		DoNotUse1 = 0,
		TimberMember = 1,
		Plate = 2,
		PosiWeb_PS8 = 3,
		PosiWeb_PS9N = 4,
		PosiWeb_PS10N = 5,
		PosiWeb_PS12 = 6,
		PosiWeb_PS16N = 7,
		PosiWeb_PS14N = 8,
		OsbMember = 9,
		DoNotUse2 = 10,
		DoNotUse3 = 11,
		ByOthers = 12,
		DoNotUse4 = 13,
		DoNotUse5 = 14,
		/// <summary>
		/// Takes code 15 rather than sitting beside the other PosiWeb codes, 3 to 8.
		/// </summary>
		PosiWeb_PS12N = 15,
	}
}
