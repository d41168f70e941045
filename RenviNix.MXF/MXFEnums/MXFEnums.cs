/*
 * Values the writer puts out by member name as attribute text, so renaming a member changes the
 * file while reordering members does not.
 */
namespace RenviNix.MXF.MXFEnums
{
	public enum WallBearingClass
	{
		NonLoadBearing,
		LoadBearing,
		LoadBearingNonShear,
		LoadBearingShear,
	}

	public enum WallUsageType
	{
		Interior,
		Exterior,
		Foundation,
		Retaining,
		Soffit,
		CoreShaft,
	}

	public enum FloorCassetteType
	{
		BearingFloor,
	}

	public enum ComponentType
	{
		SheetingMember,
		LedgerMember,
	}

	public enum FrameStatus
	{
		New,
	}

	public enum FrameType
	{
		Post,
		Beam,
	}

	public enum WoodMemberType
	{
		Post,
		Beam,
	}
}
