// Stand-in for the Revit host API (RevitAPI.dll): the document's element store and its elements.
// Elements register themselves with their document when created; their settable properties stand
// for the host's own editing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// The members here take the values 0 to 8 in declaration order, and the category ids made below
  /// come from them; in Revit each BuiltInCategory has its own fixed negative value, which is also
  /// its category's id.
  /// </summary>
  public enum BuiltInCategory { OST_Walls, OST_Floors, OST_Roofs, OST_RoofSoffit, OST_Doors, OST_Windows, OST_Columns, OST_StructuralColumns, OST_StructuralFraming }

  /// <summary>
  /// These small positive values belong to this stub only; Revit's BuiltInParameter members have
  /// fixed negative values.
  /// </summary>
  public enum BuiltInParameter
  {
    SCHEDULE_BASE_LEVEL_PARAM = 1,
    FUNCTION_PARAM = 2,
    ALL_MODEL_FAMILY_WIDTH_PARAM = 3,
    ALL_MODEL_FAMILY_HEIGHT_PARAM = 4,
    ALL_MODEL_INSTANCE_WIDTH_PARAM = 5,
    ALL_MODEL_INSTANCE_HEIGHT_PARAM = 6,
  }

  public enum MaterialFunctionAssignment { Structure, Substrate, Insulation, Finish1, Finish2, Membrane }

  public class ElementId
  {
    public int IntegerValue { get; private set; }

    public ElementId(int id) { IntegerValue = id; }

    public static ElementId InvalidElementId { get { return new ElementId(-1); } }

    public override bool Equals(object obj) { return obj is ElementId && ((ElementId)obj).IntegerValue == IntegerValue; }
    public override int GetHashCode() { return IntegerValue; }
    public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
    public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
  }

  public class Document
  {
    private readonly List<Element> m_elements = new List<Element>();

    public Document(string pathName)
    {
      PathName = pathName;
      Settings = new Settings();
      Create = new Autodesk.Revit.Creation.Document();
    }

    public string PathName { get; private set; }
    public Settings Settings { get; private set; }
    public Autodesk.Revit.Creation.Document Create { get; private set; }
    public View ActiveView { get; set; }

    internal IList<Element> Elements { get { return m_elements; } }

    internal ElementId Add(Element element)
    {
      m_elements.Add(element);
      return new ElementId(m_elements.Count);
    }

    /// <summary>
    /// An element's id is its place in the store, counted from 1.
    /// </summary>
    public Element GetElement(ElementId id)
    {
      return id != null && id.IntegerValue >= 1 && id.IntegerValue <= m_elements.Count ? m_elements[id.IntegerValue - 1] : null;
    }

    public Element GetElement(Reference reference) { return GetElement(reference.ElementId); }
  }

  public class Settings
  {
    public Categories Categories { get; } = new Categories();
  }

  public class Categories
  {
    private readonly Dictionary<BuiltInCategory, Category> m_categories = new Dictionary<BuiltInCategory, Category>();

    public Category this[BuiltInCategory category]
    {
      get
      {
        Category found;
        if (!m_categories.TryGetValue(category, out found))
        {
          // OST_StructuralColumns is named "Structural Columns".
          string name = Regex.Replace(category.ToString().Substring(4), "(?<=[a-z])(?=[A-Z])", " ");
          found = m_categories[category] = new Category { Id = new ElementId((int)category), Name = name };
        }
        return found;
      }
    }
  }

  public class Category
  {
    public ElementId Id { get; internal set; }
    public string Name { get; internal set; }
  }

  public class Parameter
  {
    private readonly object m_value;

    internal Parameter(object value) { m_value = value; }

    public double AsDouble() { return Convert.ToDouble(m_value); }
    public int AsInteger() { return Convert.ToInt32(m_value); }
    public ElementId AsElementId() { return (ElementId)m_value; }
  }

  public class Element
  {
    private readonly Dictionary<BuiltInParameter, Parameter> m_parameters = new Dictionary<BuiltInParameter, Parameter>();
    private string m_name;

    /// <summary>
    /// Any code can construct an element here, and it joins the document's store at once; in Revit,
    /// elements come only from the document's or a class's creation methods, inside an open
    /// transaction.
    /// </summary>
    public Element(Document document)
    {
      Document = document;
      UniqueId = Guid.NewGuid().ToString();
      LevelId = ElementId.InvalidElementId;
      TypeId = ElementId.InvalidElementId;
      Id = document.Add(this);
    }

    public Document Document { get; private set; }
    public ElementId Id { get; private set; }
    public string UniqueId { get; private set; }
    /// <summary>
    /// LevelId, Location and Category can be set directly in this stub, while in Revit all three
    /// are read-only.
    /// </summary>
    public ElementId LevelId { get; set; }
    public Location Location { get; set; }
    public Category Category { get; set; }
    public virtual string Name { get { return m_name; } set { m_name = value; } }

    /// <summary>
    /// The element's solids in model coordinates.
    /// </summary>
    public List<GeometryObject> Geometry { get; } = new List<GeometryObject>();

    protected ElementId TypeId { get; set; }

    protected ElementType Type
    {
      get { return Document.GetElement(TypeId) as ElementType; }
      set { TypeId = value.Id; }
    }

    public ElementId GetTypeId() { return TypeId; }

    /// <summary>
    /// The options are ignored here, so detail level and ComputeReferences change nothing, unlike
    /// Revit.
    /// </summary>
    public GeometryElement get_Geometry(Options options) { return new GeometryElement(Geometry); }

    public Parameter get_Parameter(BuiltInParameter parameterId)
    {
      Parameter parameter;
      return m_parameters.TryGetValue(parameterId, out parameter) ? parameter : null;
    }

    public void SetParameter(BuiltInParameter parameterId, object value)
    {
      m_parameters[parameterId] = new Parameter(value);
    }

    public GeometryObject GetGeometryObjectFromReference(Reference reference) { return reference.Face; }

    /// <summary>
    /// The box around the element's geometry; every view shows all of it.
    /// </summary>
    public BoundingBoxXYZ get_BoundingBox(View view)
    {
      List<XYZ> points = Geometry.OfType<Solid>().SelectMany(s => s.Edges.SelectMany(e => e.Tessellate())).ToList();
      if (points.Count == 0)
      {
        return null;
      }
      return new BoundingBoxXYZ
      {
        Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
        Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
      };
    }
  }

  public class Level : Element
  {
    public Level(Document document) : base(document) { }

    public double Elevation { get; set; }
  }

  public class Material : Element
  {
    public Material(Document document) : base(document) { }
  }

  public class View : Element
  {
    public View(Document document) : base(document) { }
  }

  public class ViewPlan : View
  {
    public ViewPlan(Document document) : base(document) { }

    public bool IsTemplate { get; set; }
    public Level GenLevel { get; set; }
  }

  public class ElementType : Element
  {
    public ElementType(Document document) : base(document) { }

    public string FamilyName { get; set; }
  }

  public class FamilySymbol : ElementType
  {
    public FamilySymbol(Document document) : base(document) { }
  }

  public class HostObjAttributes : ElementType
  {
    private CompoundStructure m_structure;

    public HostObjAttributes(Document document) : base(document) { }

    /// <summary>
    /// This hands back the stored object itself, so changing it edits the type at once; Revit
    /// returns a copy that takes effect only through SetCompoundStructure.
    /// </summary>
    public CompoundStructure GetCompoundStructure() { return m_structure; }
    public void SetCompoundStructure(CompoundStructure structure) { m_structure = structure; }
  }

  public class WallType : HostObjAttributes
  {
    public WallType(Document document) : base(document) { }
  }

  public class FloorType : HostObjAttributes
  {
    public FloorType(Document document) : base(document) { }
  }

  public class RoofType : HostObjAttributes
  {
    public RoofType(Document document) : base(document) { }
  }

  public class HostObject : Element
  {
    public HostObject(Document document, BuiltInCategory category) : base(document)
    {
      Category = document.Settings.Categories[category];
    }

    public override string Name { get { return Type.Name; } }
  }

  public class Wall : HostObject
  {
    public Wall(Document document, WallType type) : base(document, BuiltInCategory.OST_Walls) { Type = type; }

    public WallType WallType { get { return (WallType)Type; } }
    public bool Flipped { get; set; }
    public StructuralWallUsage StructuralUsage { get; set; }

    /// <summary>
    /// The sum of the type's layers.
    /// </summary>
    public double Width { get { return WallType.GetCompoundStructure().GetLayers().Sum(l => l.Width); } }
  }

  public class Floor : HostObject
  {
    public Floor(Document document, FloorType type) : base(document, BuiltInCategory.OST_Floors) { Type = type; }

    public FloorType FloorType { get { return (FloorType)Type; } }
  }

  public class RoofBase : HostObject
  {
    public RoofBase(Document document, RoofType type) : base(document, BuiltInCategory.OST_Roofs) { Type = type; }

    public RoofType RoofType { get { return (RoofType)Type; } }
  }

  public class FootPrintRoof : RoofBase
  {
    public FootPrintRoof(Document document, RoofType type) : base(document, type) { }
  }

  public class FamilyInstance : Element
  {
    private Transform m_transform = Transform.Identity;

    public FamilyInstance(Document document, FamilySymbol symbol) : base(document) { Type = symbol; }

    public FamilySymbol Symbol { get { return (FamilySymbol)Type; } set { Type = value; } }
    public Element Host { get; set; }
    public StructuralType StructuralType { get; set; }
    public override string Name { get { return Symbol.Name; } }

    /// <summary>
    /// Set by the host when it places the instance; the geometry is already placed.
    /// </summary>
    public Transform Transform { set { m_transform = value; } }

    public Transform GetTransform() { return m_transform; }
  }

  public class CompoundStructureLayer
  {
    public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
    {
      Width = width;
      Function = function;
      MaterialId = materialId;
    }

    public double Width { get; set; }
    public MaterialFunctionAssignment Function { get; set; }
    public ElementId MaterialId { get; set; }
  }

  /// <summary>
  /// Layers from the exterior to the interior; the core is the run from the first to the last core index.
  /// </summary>
  public class CompoundStructure
  {
    private readonly List<CompoundStructureLayer> m_layers;
    private readonly int m_firstCore;
    private readonly int m_lastCore;

    public CompoundStructure(IList<CompoundStructureLayer> layers, int firstCoreLayerIndex, int lastCoreLayerIndex)
    {
      m_layers = layers.ToList();
      m_firstCore = firstCoreLayerIndex;
      m_lastCore = lastCoreLayerIndex;
    }

    public IList<CompoundStructureLayer> GetLayers() { return m_layers.ToList(); }
    public int GetFirstCoreLayerIndex() { return m_firstCore; }
    public int GetLastCoreLayerIndex() { return m_lastCore; }
  }

  public class Location
  {
  }

  public class LocationCurve : Location
  {
    public LocationCurve(Curve curve) { Curve = curve; }

    public Curve Curve { get; private set; }
  }

  public class LocationPoint : Location
  {
    public LocationPoint(XYZ point) { Point = point; }

    public XYZ Point { get; private set; }
  }

  /// <summary>
  /// Empty in this stub; Revit's ElementSet holds elements and has members such as Insert and Size.
  /// </summary>
  public class ElementSet
  {
  }
}

namespace Autodesk.Revit.DB.Structure
{
  public enum StructuralType { NonStructural, Beam, Column }

  public enum StructuralWallUsage { NonBearing, Bearing, Shear, Combined }
}
