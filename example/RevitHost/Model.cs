/*
 * Builds an in-memory model through the host API's types and hands it out as command data. Each
 * element gets its solid through its Geometry list: walls and openings are extruded from outlines
 * placed with OnWall, which turns (along, up) pairs into points on a wall's exterior face using
 * Left, the wall's horizontal normal, while floors, roofs and framing use axis-aligned boxes.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace RevitHost
{
  /// <summary>
  /// The small model the example host opens, in feet. Level 1 (at 0): a 20 ft wall along X with a
  /// door notch and a window hole, a floor and a column. Level 2 (at 10): a wall along Y, a
  /// footprint roof with tiles on its top face, and a beam.
  /// </summary>
  public class Model
  {
    public Document Document;
    public Level Level1, Level2;
    public Wall Wall1, Wall2;
    public FamilyInstance Door, Window, Column, Beam;
    public Floor Floor;
    public FootPrintRoof Roof;

    public Model(string pathName)
    {
      Document doc = Document = new Document(pathName);
      doc.ActiveView = new View(doc);
      Level1 = new Level(doc) { Name = "Level 1", Elevation = 0 };
      Level2 = new Level(doc) { Name = "Level 2", Elevation = 10 };
      Material timber = new Material(doc) { Name = "Timber" };
      Material tiles = new Material(doc) { Name = "Roof Tiles" };

      WallType wallType = new WallType(doc) { Name = "Exterior - Timber Frame" };
      wallType.SetCompoundStructure(Layers(0, 0, 0.1, MaterialFunctionAssignment.Finish1, null, 0.5, MaterialFunctionAssignment.Structure, timber, 0.05, MaterialFunctionAssignment.Finish2, null));
      wallType.SetParameter(BuiltInParameter.FUNCTION_PARAM, 1);
      // The first loop traces the outline along and up the wall, cutting a notch from 3.5 to 6.5
      // ft along and up to 7 ft; the second is the window hole, 12 to 16 along and 3 to 7 up.
      Wall1 = AddWall(wallType, Level1, new XYZ(0, 0, 0), new XYZ(20, 0, 0), new double[] { 0, 0, 3.5, 0, 3.5, 7, 6.5, 7, 6.5, 0, 20, 0, 20, 10, 0, 10 }, new double[] { 12, 3, 16, 3, 16, 7, 12, 7 });
      // This wall runs along +Y, so Left is (-1,0,0) and its solid is swept towards -X.
      Wall2 = AddWall(wallType, Level2, new XYZ(0, 0, 10), new XYZ(0, 15, 10), new double[] { 0, 0, 15, 0, 15, 10, 0, 10 });
      Door = AddOpening(BuiltInCategory.OST_Doors, "Single Door", Wall1, 5, 0, 3, 7);
      Window = AddOpening(BuiltInCategory.OST_Windows, "Fixed Window", Wall1, 14, 3, 4, 4);

      FloorType floorType = new FloorType(doc) { Name = "Timber Floor" };
      floorType.SetCompoundStructure(Layers(1, 2, 0.1, MaterialFunctionAssignment.Finish1, null, 0.75, MaterialFunctionAssignment.Structure, timber, 0.15, MaterialFunctionAssignment.Insulation, null, 0.05, MaterialFunctionAssignment.Finish2, null));
      Floor = new Floor(doc, floorType) { LevelId = Level1.Id };
      // A 20 by 15 ft slab from 1 ft below Level 1 up to its elevation.
      Floor.Geometry.Add(Box(new XYZ(0, 0, -1), new XYZ(20, 15, 0)));

      RoofType roofType = new RoofType(doc) { Name = "Timber Roof" };
      roofType.SetCompoundStructure(Layers(1, 1, 0.1, MaterialFunctionAssignment.Finish1, tiles, 0.8, MaterialFunctionAssignment.Structure, timber));
      Roof = new FootPrintRoof(doc, roofType) { LevelId = Level2.Id };
      Solid roof = Box(new XYZ(0, 0, 20), new XYZ(20, 15, 21));
      roof.Faces[1].MaterialElementId = tiles.Id;
      Roof.Geometry.Add(roof);

      // A column names its level by its base level parameter only.
      Column = AddFrame("Timber Column", "100x100", BuiltInCategory.OST_Columns, StructuralType.Column, new XYZ(10, 7, 0), new XYZ(-0.5, -0.5, 0), new XYZ(0.5, 0.5, 10));
      Column.SetParameter(BuiltInParameter.SCHEDULE_BASE_LEVEL_PARAM, Level1.Id);
      Beam = AddFrame("Timber Beam", "50x100", BuiltInCategory.OST_StructuralFraming, StructuralType.Beam, new XYZ(0, 7, 10), new XYZ(0, -0.25, -1), new XYZ(20, 0.25, 0));
      Beam.LevelId = Level2.Id;
    }

    /// <summary>
    /// What the host hands a command that runs on this model.
    /// </summary>
    public ExternalCommandData CommandData()
    {
      return new ExternalCommandData(new UIApplication(new Application(), new UIDocument(Document)));
    }

    /// <summary>
    /// Takes width, function and material for each layer in turn.
    /// </summary>
    CompoundStructure Layers(int firstCore, int lastCore, params object[] layers)
    {
      List<CompoundStructureLayer> list = new List<CompoundStructureLayer>();
      // layers must hold whole triples with each width boxed as a double: an int such as 1 would
      // fail the unboxing cast.
      for (int i = 0; i < layers.Length; i += 3)
      {
        // A null or non-material entry becomes InvalidElementId, a layer with no material.
        Material material = layers[i + 2] as Material;
        list.Add(new CompoundStructureLayer((double)layers[i], (MaterialFunctionAssignment)layers[i + 1], material == null ? ElementId.InvalidElementId : material.Id));
      }
      return new CompoundStructure(list, firstCore, lastCore);
    }

    /// <summary>
    /// The wall's elevation outline (along, up pairs) and holes, on its exterior face, swept through
    /// its width; so its first face is the exterior one.
    /// </summary>
    Wall AddWall(WallType type, Level level, XYZ start, XYZ end, params double[][] loops)
    {
      Wall wall = new Wall(Document, type) { LevelId = level.Id, Location = new LocationCurve(Line.CreateBound(start, end)), StructuralUsage = StructuralWallUsage.Bearing };
      // Each loop starts on the exterior face, half a width to the right of the location line, and
      // is swept by the full width along Left, ending half a width to the left of it.
      wall.Geometry.Add(Extrude(loops.Select(l => OnWall(wall, l)), Left(wall), wall.Width));
      return wall;
    }

    FamilyInstance AddOpening(BuiltInCategory category, string name, Wall host, double along, double sill, double width, double height)
    {
      FamilySymbol symbol = new FamilySymbol(Document) { FamilyName = name, Name = width + "x" + height };
      symbol.SetParameter(BuiltInParameter.ALL_MODEL_FAMILY_WIDTH_PARAM, width);
      symbol.SetParameter(BuiltInParameter.ALL_MODEL_FAMILY_HEIGHT_PARAM, height);
      // For the door, along 5 and width 3 give 3.5 to 6.5, and sill 0 with height 7 gives a top of
      // 7, matching Wall1's notch; the window gives 12 to 16 and 3 to 7, matching its hole.
      double left = along - width / 2, top = sill + height;
      FamilyInstance opening = new FamilyInstance(Document, symbol) { Host = host, LevelId = host.LevelId, Category = Document.Settings.Categories[category] };
      // The exterior-face point at the sill plus half a width along Left puts the location on the
      // wall's centre line.
      opening.Location = new LocationPoint(OnWall(host, along, sill)[0] + Left(host) * (host.Width / 2));
      opening.Geometry.Add(Extrude(new[] { OnWall(host, left, sill, left + width, sill, left + width, top, left, top) }, Left(host), host.Width));
      return opening;
    }

    public FamilyInstance AddFrame(string family, string type, BuiltInCategory category, StructuralType structuralType, XYZ origin, XYZ min, XYZ max)
    {
      FamilySymbol symbol = new FamilySymbol(Document) { FamilyName = family, Name = type };
      FamilyInstance frame = new FamilyInstance(Document, symbol) { StructuralType = structuralType, Category = Document.Settings.Categories[category] };
      frame.Location = new LocationPoint(origin);
      // A pure translation, so the instance axes stay world-aligned; the box below is built in
      // world coordinates, origin plus min to origin plus max, so the column spans (9.5,6.5,0) to
      // (10.5,7.5,10) and the beam (0,6.75,9) to (20,7.25,10).
      frame.Transform = Transform.CreateTranslation(origin);
      frame.Geometry.Add(Box(origin + min, origin + max));
      return frame;
    }

    static XYZ Left(Wall wall)
    {
      Curve curve = ((LocationCurve)wall.Location).Curve;
      // Up crossed with the unit direction: along +X this gives (0,1,0), along +Y it gives
      // (-1,0,0), the horizontal to the left of travel.
      return new XYZ(0, 0, 1).CrossProduct((curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize());
    }

    /// <summary>
    /// Points given as (along, up) pairs on the wall's exterior face.
    /// </summary>
    static XYZ[] OnWall(Wall wall, params double[] pairs)
    {
      Curve curve = ((LocationCurve)wall.Location).Curve;
      XYZ start = curve.GetEndPoint(0) - Left(wall) * (wall.Width / 2);
      XYZ along = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
      // Pairs are read two at a time and an odd trailing value is dropped. On Wall1, with Left
      // (0,1,0), the pair (12,3) gives (12, -w/2, 3) for width w.
      return Enumerable.Range(0, pairs.Length / 2).Select(i => start + along * pairs[2 * i] + new XYZ(0, 0, pairs[2 * i + 1])).ToArray();
    }

    static Solid Box(XYZ min, XYZ max)
    {
      // min must lie below max in Z so the sweep distance is positive.
      XYZ[] bottom = { min, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) };
      return Extrude(new[] { bottom }, new XYZ(0, 0, 1), max.Z - min.Z);
    }

    static Solid Extrude(IEnumerable<XYZ[]> loops, XYZ direction, double distance)
    {
      // Each point is joined to the next and the last back to the first, so loops are given
      // without repeating their start point.
      List<CurveLoop> curveLoops = loops.Select(l => CurveLoop.Create(l.Select((p, i) => (Curve)Line.CreateBound(p, l[(i + 1) % l.Length])).ToList())).ToList();
      return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, direction, distance);
    }
  }
}
