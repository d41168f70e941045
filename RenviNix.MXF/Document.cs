/*
 * Defines the tree the exchange file is written from: a Document owns top-level collections of
 * buildings, reference levels, walls, floor cassettes and frames, and every Item built against it
 * draws its Id from the document's counter. Definitions such as Wall, FloorCassette and Frame are
 * placed by the Building entries, and each of those entries pairs a definition reference with a
 * Position. MXFFactory writes the tree by reflection, so each property name here becomes an
 * attribute or element name in the file.
 */
using RenviNix.Geometry;
using RenviNix.MXF.MXFEnums;

namespace RenviNix.MXF
{
	public class Document
	{
		/// <summary>
		/// The last Id handed out; it starts at 0, so the first item built gets Id 1.
		/// </summary>
		private int m_lastId;

		public string BatchName { get; set; }
		public MXFCollection<Building> Buildings { get; private set; }
		public MXFCollection<ReferenceLevel> ReferenceLevels { get; private set; }
		public MXFCollection<Wall> Walls { get; private set; }
		public MXFCollection<FloorCassette> FloorCassettes { get; private set; }
		public MXFCollection<Frame> Frames { get; private set; }

		/// <summary>
		/// Internal, so documents come from MXFFactory.CreateDocument; each collection keeps this
		/// document so that CreateItem builds its items against it.
		/// </summary>
		internal Document()
		{
			Buildings = new MXFCollection<Building>(this);
			ReferenceLevels = new MXFCollection<ReferenceLevel>(this);
			Walls = new MXFCollection<Wall>(this);
			FloorCassettes = new MXFCollection<FloorCassette>(this);
			Frames = new MXFCollection<Frame>(this);
		}

		/// <summary>
		/// Ids follow construction order and are never reused; an item built but never added to a
		/// collection still uses one, so the written Ids can have gaps.
		/// </summary>
		internal int NextId()
		{
			return ++m_lastId;
		}
	}

	public class Building : Item
	{
		public string JobName { get; set; }
		public string Name { get; set; }
		public string LevelName { get; set; }
		public float Level { get; set; }
		public MXFCollection<BuildingWall> Walls { get; private set; }
		public MXFCollection<BuildingFloorCassette> FloorCassettes { get; private set; }
		public MXFCollection<BuildingFrame> Frames { get; private set; }
		public MXFCollection<Surface> Roofs { get; private set; }

		/// <summary>
		/// The base constructor runs before this body, so the building takes its Id before the
		/// collections are made; collections are not Items and use no Id.
		/// </summary>
		public Building(Document document)
			: base(document)
		{
			Walls = new MXFCollection<BuildingWall>(document);
			FloorCassettes = new MXFCollection<BuildingFloorCassette>(document);
			Frames = new MXFCollection<BuildingFrame>(document);
			Roofs = new MXFCollection<Surface>(document);
		}
	}

	public class ReferenceLevel : Item
	{
		public string LevelName { get; set; }
		public float LevelBase { get; set; }

		public ReferenceLevel(Document document)
			: base(document)
		{
		}
	}

	/// <summary>
	/// Where an item sits: its origin and the points at the tips of its three axes, or the axis
	/// directions themselves, as the writer of the item chose.
	/// </summary>
	public class Position : Item
	{
		public Point3d Origin { get; set; }
		public Point3d XAxis { get; set; }
		public Point3d YAxis { get; set; }
		public Point3d ZAxis { get; set; }

		public Position(Document document)
			: base(document)
		{
		}
	}

	public class Wall : Item
	{
		public string Type { get; set; }
		public float OverallThickness { get; set; }
		public WallBearingClass BearingClass { get; set; }
		public WallUsageType UsageType { get; set; }
		public MXFCollection<Skin> Skins { get; private set; }
		public MXFCollection<DoorInsert> DoorInserts { get; private set; }
		public MXFCollection<WindowInsert> WindowInserts { get; private set; }

		public Wall(Document document)
			: base(document)
		{
			Skins = new MXFCollection<Skin>(document);
			DoorInserts = new MXFCollection<DoorInsert>(document);
			WindowInserts = new MXFCollection<WindowInsert>(document);
		}
	}

	public class BuildingWall : Item
	{
		public Wall WallRef { get; set; }
		public Position Position { get; private set; }

		/// <summary>
		/// The base Id comes first and this Position takes the next one, so a building wall with Id
		/// 7 has a Position with Id 8. The Position is in no collection and its property name has
		/// no Ref suffix, so the writer nests it in full under an element named Position.
		/// </summary>
		public BuildingWall(Document document)
			: base(document)
		{
			Position = new Position(document);
		}
	}

	/// <summary>
	/// One layer of a wall, between its front face at Z and its back face at Z plus Thickness.
	/// </summary>
	public class Skin : Item
	{
		public float Thickness { get; set; }
		public SkinFace FrontFace { get; private set; }
		public SkinFace BackFace { get; private set; }

		/// <summary>
		/// A skin built with Id n gives its front face n+1 and its back face n+2.
		/// </summary>
		public Skin(Document document)
			: base(document)
		{
			FrontFace = new SkinFace(document);
			BackFace = new SkinFace(document);
		}
	}

	/// <summary>
	/// The corner fields are 1-based positions in Polygon.
	/// </summary>
	public class SkinFace : Item
	{
		public float Z { get; set; }
		public int LowerStart { get; set; }
		public int LowerEnd { get; set; }
		public int UpperStart { get; set; }
		public int UpperEnd { get; set; }
		public MXFCollection<Point2d> Polygon { get; private set; }

		public SkinFace(Document document)
			: base(document)
		{
			Polygon = new MXFCollection<Point2d>(document);
		}
	}

	/// <summary>
	/// Door and Window add nothing to it. Profile is a list of rings, each a list of points, so the
	/// writer puts out a Profile element with a Ring child per ring and a Point2d text element per
	/// point.
	/// </summary>
	public class Opening : Item
	{
		public float Width { get; set; }
		public float Height { get; set; }
		public Profile Profile { get; set; }

		public Opening(Document document)
			: base(document)
		{
		}
	}

	public class Door : Opening
	{
		public Door(Document document)
			: base(document)
		{
		}
	}

	public class Window : Opening
	{
		public Window(Document document)
			: base(document)
		{
		}
	}

	public class DoorInsert : Item
	{
		/// <summary>
		/// DoorRef and PositionRef are written as the target's Id only while that target is held by
		/// some collection; an unheld door or position is nested whole under an element named after
		/// the property.
		/// </summary>
		public Door DoorRef { get; set; }
		public Position PositionRef { get; set; }

		public DoorInsert(Document document)
			: base(document)
		{
		}
	}

	public class WindowInsert : Item
	{
		public Window WindowRef { get; set; }
		public Position PositionRef { get; set; }

		public WindowInsert(Document document)
			: base(document)
		{
		}
	}

	public class Style : Item
	{
		public MXFCollection<ComponentStyle> ComponentStyles { get; private set; }

		public Style(Document document)
			: base(document)
		{
			ComponentStyles = new MXFCollection<ComponentStyle>(document);
		}
	}

	public class ComponentStyle : Item
	{
		public string Name { get; set; }
		public ComponentType ComponentType { get; set; }
		public double Thickness { get; set; }

		public ComponentStyle(Document document)
			: base(document)
		{
		}
	}

	public class Component : Item
	{
		public ComponentType ComponentType { get; set; }
		public double PositionInThickness { get; set; }
		public ComponentStyle ComponentStyleRef { get; set; }

		public Component(Document document)
			: base(document)
		{
		}
	}

	public class FloorCassette : Item
	{
		public string Name { get; set; }
		public FloorCassetteType Type { get; set; }
		/// <summary>
		/// None of Document's collections holds a Style, so unless one is added elsewhere the
		/// writer nests the style whole, with its component styles, under StyleRef.
		/// </summary>
		public Style StyleRef { get; set; }
		public MXFCollection<Point2d> Polygon { get; private set; }
		public MXFCollection<Component> Components { get; private set; }

		public FloorCassette(Document document)
			: base(document)
		{
			Polygon = new MXFCollection<Point2d>(document);
			Components = new MXFCollection<Component>(document);
		}
	}

	public class BuildingFloorCassette : Item
	{
		public FloorCassette FloorCassetteRef { get; set; }
		public Position PositionRef { get; set; }

		public BuildingFloorCassette(Document document)
			: base(document)
		{
		}
	}

	/// <summary>
	/// Frame definitions live in Document.Frames; MXFExportHelper.CreateFrameParts adds one member
	/// per solid, and a BuildingFrame places the frame through FrameRef and PositionRef.
	/// </summary>
	public class Frame : Item
	{
		public string Name { get; set; }
		public string JobName { get; set; }
		public string Modified { get; set; }
		public int Quantity { get; set; }
		public bool Cambered { get; set; }
		public FrameStatus Status { get; set; }
		public FrameType Type { get; set; }
		public MXFCollection<FrameMember> Members { get; private set; }

		public Frame(Document document)
			: base(document)
		{
			Members = new MXFCollection<FrameMember>(document);
		}
	}

	/// <summary>
	/// One solid of a frame; Min and Max are its extents in the frame's own axes, measured from the
	/// frame's origin.
	/// </summary>
	public class FrameMember : Item
	{
		public string Name { get; set; }
		public WoodMemberType Type { get; set; }
		public bool LoadBearing { get; set; }
		public Point3d Min { get; set; }
		public Point3d Max { get; set; }

		public FrameMember(Document document)
			: base(document)
		{
		}
	}

	public class BuildingFrame : Item
	{
		public Frame FrameRef { get; set; }
		/// <summary>
		/// MXFExportHelper.CreateFramePosition sets this to a new Position that it adds to no
		/// collection, so the writer nests it in full rather than writing an Id.
		/// </summary>
		public Position PositionRef { get; set; }

		public BuildingFrame(Document document)
			: base(document)
		{
		}
	}

	/// <summary>
	/// A planar roof surface; its polygon is in building coordinates.
	/// </summary>
	public class Surface : Item
	{
		public float VerticalOffset { get; set; }
		/// <summary>
		/// Each corner is written as a Point3d text element holding x,y,z.
		/// </summary>
		public MXFCollection<Point3d> Polygon { get; private set; }

		public Surface(Document document)
			: base(document)
		{
			Polygon = new MXFCollection<Point3d>(document);
		}
	}
}
