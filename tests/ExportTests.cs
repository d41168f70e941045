/*
 * Runs the exporter's ProcessLevels on a sample Revit model and reads back the exchange file it
 * writes, decrypted through MXFFile, to check walls, skins, openings, floors, roofs, posts, beams
 * and levels. A Command subclass fills the fields the exporter reads, Export writes to a fresh
 * temporary name and loads name plus ".mxf", and the helpers walk the resulting XML, following Id
 * references from each building's entries to the shared definitions. Coordinates are compared
 * after rounding each to four decimals, so tiny floating errors from unit conversion do not fail a
 * test. The last test checks Matrix4 alone.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RevitHost;
using Xunit;

namespace MXFExport.Tests
{
  public class ExportTests
  {
    /// <summary>
    /// The command set up the way Execute sets it up, short of its file dialog and message box.
    /// </summary>
    class Command : MXFExport
    {
      /// <summary>
      /// Fills the three fields in dependency order: the application creator and the document are
      /// both read from the command data, so it must be set first.
      /// </summary>
      public Command( Model model )
      {
        m_commandData = model.CommandData();
        m_appCreator = m_commandData.Application.Application.Create;
        m_doc = m_commandData.Application.ActiveUIDocument.Document;
      }
    }

    /// <summary>
    /// Each call uses a new temporary name, so tests never read one another's output even when run
    /// in parallel.
    /// </summary>
    static XElement Export( Model model )
    {
      string name = MXFFile.TempName( "export" );
      new Command( model ).ProcessLevels( name );
      return MXFFile.Load( name + ".mxf" ).Root;
    }

    /// <summary>
    /// A point or number written in the file, rounded to 0.1 mm.
    /// </summary>
    static string Round( string value )
    {
      // Splits on commas so a whole point rounds component by component, parsing and printing with
      // the invariant culture so the comma is never taken as a decimal separator; "0.19812,1"
      // gives "0.1981,1" and 3.0480 prints as "3.048". A null value, as from an absent attribute,
      // throws at Split rather than returning null.
      return string.Join( ",", value.Split( ',' ).Select( v => Math.Round( double.Parse( v, CultureInfo.InvariantCulture ), 4 ).ToString( CultureInfo.InvariantCulture ) ) );
    }

    static string[] Points( XElement polygon )
    {
      // Takes every child's text whatever the child's name, so it suits polygons whose children
      // are all points.
      return polygon.Elements().Select( p => Round( p.Value ) ).ToArray();
    }

    static string Attr( XElement element, string name )
    {
      return Round( (string)element.Attribute( name ) );
    }

    static XElement PositionIn( XElement container )
    {
      // Skips Position elements without an Id and takes the first that has one, in document order;
      // First throws when there is none.
      return container.Descendants( "Position" ).First( p => p.Attribute( "Id" ) != null );
    }

    static XElement Building( XElement root, int index )
    {
      // Index counts Building elements in document order; an index past the end throws.
      return root.Element( "Buildings" ).Elements( "Building" ).ElementAt( index );
    }

    static XElement Referenced( XElement root, XElement from, string reference )
    {
      // Single also proves the referenced Id is unique; if the reference attribute is missing,
      // both sides are null and every element without an Id matches, so Single throws.
      return root.Descendants().Single( e => (string)e.Attribute( "Id" ) == (string)from.Attribute( reference ) );
    }

    static XElement WallOf( XElement root, int building )
    {
      // Requires the building to hold exactly one BuildingWall.
      return Referenced( root, Building( root, building ).Descendants( "BuildingWall" ).Single(), "WallRef" );
    }

    [Fact]
    public void ExportWritesEveryElementKindOfTheModelInMetres()
    {
      XElement root = Export( new Model( "model.rvt" ) );

      XElement level1 = Building( root, 0 );
      Assert.Equal( "Level 1", (string)level1.Attribute( "Name" ) );
      // The -0.0991 offset is half the 0.1981 overall thickness checked below, negated.
      Assert.Equal( "0,-0.0991,0", Attr( PositionIn( level1 ), "Origin" ) );
      XElement wall = WallOf( root, 0 );
      Assert.Equal( "Exterior - Timber Frame", (string)wall.Attribute( "Type" ) );
      Assert.Equal( "0.1981", Attr( wall, "OverallThickness" ) );
      // The door notch's perimeter edges are gone: the outline is the whole wall.
      string[] outline = { "0,0", "6.096,0", "6.096,3.048", "0,3.048" };
      var skins = wall.Element( "Skins" ).Elements( "Skin" ).ToList();
      // The three skin thicknesses add up to the overall 0.1981.
      Assert.Equal( new[] { "0.0152", "0.1524", "0.0305" }, skins.Select( s => Attr( s, "Thickness" ) ) );
      // Each skin's front face sits at the running total of the skins before it: 0, then 0.0152,
      // then 0.0152 + 0.1524 = 0.1676.
      Assert.Equal( new[] { "0", "0.0152", "0.1676" }, skins.Select( s => Attr( s.Element( "FrontFace" ).Element( "SkinFace" ), "Z" ) ) );
      Assert.All( skins.SelectMany( s => s.Descendants( "Polygon" ) ), p => Assert.Equal( outline, Points( p ) ) );

      XElement door = wall.Descendants( "Door" ).Single();
      Assert.Equal( new[] { "0.9144", "2.1336" }, new[] { Attr( door, "Width" ), Attr( door, "Height" ) } );
      // The door starts 1.0668 along the wall at the wall's base.
      Assert.Equal( "1.0668,0,0", Attr( wall.Descendants( "DoorInsert" ).Single().Descendants( "Position" ).Single(), "Origin" ) );
      XElement window = wall.Descendants( "Window" ).Single();
      Assert.Equal( new[] { "1.2192", "1.2192" }, new[] { Attr( window, "Width" ), Attr( window, "Height" ) } );
      // Unlike the door, the window sits 0.9144 above the wall's base.
      Assert.Equal( "3.6576,0.9144,0", Attr( wall.Descendants( "WindowInsert" ).Single().Descendants( "Position" ).Single(), "Origin" ) );

      XElement floor = Referenced( root, level1.Descendants( "BuildingFloorCassette" ).Single(), "FloorCassetteRef" );
      Assert.Equal( new[] { "0,0", "6.096,0", "6.096,4.572", "0,4.572" }, Points( floor.Element( "Polygon" ) ) );
      var components = floor.Element( "Components" ).Elements().ToList();
      Assert.Equal( new[] { "LedgerMember", "SheetingMember" }, components.Select( c => (string)c.Attribute( "ComponentType" ) ) );
      // Components come in ledger-then-sheeting order, and each one's offset within the floor
      // thickness is checked in that same order.
      Assert.Equal( new[] { "0", "0.0457" }, components.Select( c => Attr( c, "PositionInThickness" ) ) );
      Assert.Equal( new[] { "Unknown Material", "Timber" }, components.Select( c => (string)Referenced( root, c, "ComponentStyleRef" ).Attribute( "Name" ) ) );

      // The roof is found under the second building, not the first.
      XElement roof = Building( root, 1 ).Element( "Roofs" ).Elements( "Surface" ).Single();
      // On level 2 (3.048 m): Z is measured from the level, like the other elements'.
      Assert.Equal( new[] { "0,0,3.3223", "6.096,0,3.3223", "6.096,4.572,3.3223", "0,4.572,3.3223" }, Points( roof.Element( "Polygon" ) ) );

      XElement postFrame = level1.Descendants( "BuildingFrame" ).Single();
      XElement post = Referenced( root, postFrame, "FrameRef" );
      Assert.Equal( new[] { "Post1", "Post" }, new[] { (string)post.Attribute( "Name" ), (string)post.Attribute( "Type" ) } );
      // The post is placed at the level height, 3.048.
      Assert.Equal( "3.2004,2.286,3.048", Attr( postFrame.Descendants( "Position" ).Single(), "Origin" ) );
      XElement postMember = post.Descendants( "FrameMember" ).Single();
      Assert.Equal( "Timber Column: 100x100", (string)postMember.Attribute( "Name" ) );
      // The member box runs downward from the origin: 3.048 + (-3.048) = 0, so the post spans from
      // the level base up to its placed point.
      Assert.Equal( new[] { "-0.3048,-0.3048,-3.048", "0,0,0" }, new[] { Attr( postMember, "Min" ), Attr( postMember, "Max" ) } );
      XElement beam = Referenced( root, Building( root, 1 ).Descendants( "BuildingFrame" ).Single(), "FrameRef" );
      Assert.Equal( new[] { "Beam1", "Beam", "Timber Beam: 50x100" }, new[] { (string)beam.Attribute( "Name" ), (string)beam.Attribute( "Type" ), (string)beam.Descendants( "FrameMember" ).Single().Attribute( "Name" ) } );
    }

    /// <summary>
    /// The zero-sized frames are added before the sized ones, so a skip that ended the loop would
    /// lose the sized frames; the model already holds Post1 and Beam1, so the added sized frames
    /// become Post2 and Beam2, with no number spent on the skipped ones.
    /// </summary>
    [Fact]
    public void ZeroSizedPostOrBeamIsSkippedAndTheFramesAfterItStillExport()
    {
      Model model = new Model( "model.rvt" );
      XYZ post = new XYZ( 10, 3, 0 ), beam = new XYZ( 0, 3, 10 );
      // This column's box is 0 thick in y, and the flat beam's box below is 0 deep in z.
      model.AddFrame( "Flat Column", "0x100", BuiltInCategory.OST_Columns, StructuralType.Column, post, new XYZ( -0.5, 0, 0 ), new XYZ( 0.5, 0, 10 ) ).LevelId = model.Level1.Id;
      model.AddFrame( "Timber Column", "100x100", BuiltInCategory.OST_Columns, StructuralType.Column, post, new XYZ( -0.5, -0.5, 0 ), new XYZ( 0.5, 0.5, 10 ) ).LevelId = model.Level1.Id;
      model.AddFrame( "Flat Beam", "50x0", BuiltInCategory.OST_StructuralFraming, StructuralType.Beam, beam, new XYZ( 0, -0.25, 0 ), new XYZ( 20, 0.25, 0 ) ).LevelId = model.Level2.Id;
      model.AddFrame( "Timber Beam", "50x100", BuiltInCategory.OST_StructuralFraming, StructuralType.Beam, beam, new XYZ( 0, -0.25, -1 ), new XYZ( 20, 0.25, 0 ) ).LevelId = model.Level2.Id;

      XElement root = Export( model );

      // For each of the two buildings, joins its frame names in document order.
      var names = Enumerable.Range( 0, 2 ).Select( b => string.Join( " ", Building( root, b ).Descendants( "BuildingFrame" ).Select( f => (string)Referenced( root, f, "FrameRef" ).Attribute( "Name" ) ) ) );
      Assert.Equal( new[] { "Post1 Post2", "Beam1 Beam2" }, names );
    }

    [Fact]
    public void TestCreateWallsWrites20000Walls()
    {
      string name = MXFFile.TempName( "walls" );
      // Uses a bare MXFExport with no command data, so this path needs no model.
      new MXFExport().TestCreateWalls( name );

      XElement root = MXFFile.Load( name + ".mxf" ).Root;
      Assert.Equal( 20000, root.Element( "Walls" ).Elements( "Wall" ).Count() );
      Assert.Equal( 20000, Building( root, 0 ).Descendants( "BuildingWall" ).Count() );
    }

    [Fact]
    public void FlippedWallIsMirroredWithReversedAxesFromItsOtherFace()
    {
      Model model = new Model( "model.rvt" );
      model.Wall1.Flipped = true;

      XElement root = Export( model );

      XElement position = PositionIn( Building( root, 0 ) );
      Assert.Equal( "0,0.0991,0", Attr( position, "Origin" ) );
      // Axes are written as points one unit from the origin: (-1,0.0991,0) minus the origin
      // (0,0.0991,0) is the direction (-1,0,0), so X is reversed and Y and Z are swapped, with Z
      // pointing down the old Y.
      Assert.Equal( new[] { "-1,0.0991,0", "0,0.0991,-1", "0,-0.9009,0" }, new[] { "XAxis", "YAxis", "ZAxis" }.Select( a => Attr( position, a ) ) );
      // The outline is mirrored into negative x and starts from the top corner.
      Assert.Equal( new[] { "0,3.048", "-6.096,3.048", "-6.096,0", "0,0" }, Points( WallOf( root, 0 ).Descendants( "Polygon" ).First() ) );
      // The door's far edge, 1.0668 + 0.9144 = 1.9812, becomes the inserted start when measured
      // from the other face.
      Assert.Equal( "-1.9812,0,0", Attr( WallOf( root, 0 ).Descendants( "DoorInsert" ).Single().Descendants( "Position" ).Single(), "Origin" ) );
    }

    [Fact]
    public void WallBearingClassAndUsageTypeFollowTheHostValues()
    {
      // Each usage is exported from a fresh model, so one run cannot leak into the next.
      var bearing = new[] { StructuralWallUsage.Bearing, StructuralWallUsage.Combined, StructuralWallUsage.Shear, StructuralWallUsage.NonBearing };
      var classes = bearing.Select( usage =>
      {
        Model model = new Model( "model.rvt" );
        model.Wall1.StructuralUsage = usage;
        return (string)WallOf( Export( model ), 0 ).Attribute( "BearingClass" );
      } );
      Assert.Equal( new[] { "LoadBearing", "LoadBearingNonShear", "LoadBearingShear", "NonLoadBearing" }, classes );

      // Wall function values 0 to 6; both 0 and 6 give Interior.
      var usages = Enumerable.Range( 0, 7 ).Select( function =>
      {
        Model model = new Model( "model.rvt" );
        model.Wall1.WallType.SetParameter( BuiltInParameter.FUNCTION_PARAM, function );
        return (string)WallOf( Export( model ), 0 ).Attribute( "UsageType" );
      } );
      Assert.Equal( new[] { "Interior", "Exterior", "Foundation", "Retaining", "Soffit", "CoreShaft", "Interior" }, usages );
    }

    [Fact]
    public void WindowWithoutSizeParametersIsSizedFromItsBoundingBox()
    {
      Model model = new Model( "model.rvt" );
      // The replacement symbol has only a name, so size parameters cannot be read from it.
      model.Window.Symbol = new FamilySymbol( model.Document ) { Name = "Unsized" };

      XElement window = WallOf( Export( model ), 0 ).Descendants( "Window" ).Single();

      // The bounding box gives the same size as the parameters did in the first test.
      Assert.Equal( new[] { "1.2192", "1.2192" }, new[] { Attr( window, "Width" ), Attr( window, "Height" ) } );
    }

    [Fact]
    public void SecondLevelGetsOnlyItsOwnElements()
    {
      XElement root = Export( new Model( "model.rvt" ) );

      XElement level2 = Building( root, 1 );
      Assert.Equal( "3.048", Attr( level2, "Level" ) );
      // The level 2 wall's second outline point is at 4.572, not the 6.096 of the level 1 wall.
      Assert.Equal( "4.572,0", Points( WallOf( root, 1 ).Descendants( "Polygon" ).First() )[1] );
      Assert.Empty( level2.Descendants( "BuildingFloorCassette" ) );
      // The roof belongs to level 2 only, so the first building's Roofs element is present but
      // empty.
      Assert.Empty( Building( root, 0 ).Element( "Roofs" ).Elements() );
      Assert.Equal( "6.096,2.2098,0", Attr( level2.Descendants( "BuildingFrame" ).Single().Descendants( "Position" ).Single(), "Origin" ) );
      Assert.Equal( new[] { "Level 1", "Level 2" }, root.Element( "ReferenceLevels" ).Elements().Select( l => (string)l.Attribute( "LevelName" ) ) );
    }

    [Fact]
    public void Matrix4InverseUndoesItAndMultiplyAppliesTheFirstOperandFirst()
    {
      // Built from an x axis, a y axis, a z axis and an origin: (1,2,3) maps to 1·(0,1,0) +
      // 2·(-1,0,0) + 3·(0,0,1) + (5,6,7) = (3,7,10).
      Matrix4 frame = new Matrix4( new Vector4( 0, 1, 0 ), new Vector4( -1, 0, 0 ), new Vector4( 0, 0, 1 ), new Vector4( 5, 6, 7 ) );
      Vector4 world = frame.Transform( new Vector4( 1, 2, 3 ) );
      Vector4 local = frame.Inverse().Transform( world );
      Assert.Equal( new[] { 3f, 7f, 10f }, new[] { world.X, world.Y, world.Z } );
      Assert.Equal( new[] { 1f, 2f, 3f }, new[] { local.X, local.Y, local.Z } );

      // Scaling by 2 and then moving by (1,0,0) takes (1,1,1) to (3,2,2); the other order would
      // give (4,2,2).
      Vector4 scaledThenMoved = Matrix4.Multiply( new Matrix4( 2 ), new Matrix4( new Vector4( 1, 0, 0 ) ) ).Transform( new Vector4( 1, 1, 1 ) );
      Assert.Equal( new[] { 3f, 2f, 2f }, new[] { scaledThenMoved.X, scaledThenMoved.Y, scaledThenMoved.Z } );
    }
  }
}
