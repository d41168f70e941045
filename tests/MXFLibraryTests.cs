/*
 * Builds a small document in memory through MXFFactory and writes it to disk to check the file
 * format. The plain output shows attributes, Id references to held items, inline objects no
 * collection holds, and unique Ids. The encrypted output must decrypt to exactly the plain bytes,
 * an existing file is kept unless overwriting is requested, and a profile string parses into one
 * ring.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RenviNix.Geometry;
using RenviNix.MXF;
using RenviNix.MXF.MXFEnums;
using Xunit;

namespace MXFExport.Tests
{
  public class MXFLibraryTests
  {
    /// <summary>
    /// CreateItem adds to its collection, but the door is built directly and held by no collection.
    /// </summary>
    static Document SmallDocument()
    {
      Document doc = MXFFactory.CreateDocument();
      doc.BatchName = "batch";
      Building building = doc.Buildings.CreateItem();
      building.Name = "Level 1";
      building.Level = 1.5f;
      RenviNix.MXF.Wall wall = doc.Walls.CreateItem();
      wall.BearingClass = WallBearingClass.LoadBearingShear;
      Skin skin = wall.Skins.CreateItem();
      skin.FrontFace.Polygon.AddItem( new Point2d( 0.5, 2 ) );
      BuildingWall buildingWall = building.Walls.CreateItem();
      buildingWall.WallRef = wall;
      buildingWall.Position.Origin = new Point3d( 1, 2.25, -3 );
      DoorInsert insert = wall.DoorInserts.CreateItem();
      insert.DoorRef = new Door( doc ) { Width = 0.9f, Profile = Utilities.StringToProfile( "0.9,2 0,2" ) };
      return doc;
    }

    [Fact]
    public void PlainFileHoldsItemsIdsReferencesAndPoints()
    {
      string name = MXFFile.TempName( "plain" );
      // The two flags are overwrite and encrypt, as the other tests show: false, false writes
      // plain XML to a new file.
      MXFFactory.WriteDocumentToFile( name, SmallDocument(), false, false );

      XElement root = XDocument.Load( name ).Root;
      Assert.Equal( "batch", (string)root.Attribute( "BatchName" ) );
      XElement wall = root.Element( "Walls" ).Element( "Wall" );
      Assert.Equal( "LoadBearingShear", (string)wall.Attribute( "BearingClass" ) );
      Assert.Equal( "0.5,2", wall.Descendants( "FrontFace" ).Single().Descendants( "Point2d" ).Single().Value );
      XElement building = root.Element( "Buildings" ).Element( "Building" );
      Assert.Equal( "1.5", (string)building.Attribute( "Level" ) );
      XElement buildingWall = building.Element( "Walls" ).Element( "BuildingWall" );
      // A held wall is referred to by its Id; the position it owns is written inline.
      Assert.Equal( (string)wall.Attribute( "Id" ), (string)buildingWall.Attribute( "WallRef" ) );
      // Position appears twice: the outer element is the property and the inner one is the
      // position object.
      Assert.Equal( "1,2.25,-3", (string)buildingWall.Element( "Position" ).Element( "Position" ).Attribute( "Origin" ) );
      // A door no collection holds is written inside its reference.
      XElement door = wall.Descendants( "DoorRef" ).Single().Element( "Door" );
      Assert.Equal( "0.9", (string)door.Attribute( "Width" ) );
      Assert.Equal( new[] { "0.9,2", "0,2" }, door.Element( "Profile" ).Element( "Ring" ).Elements( "Point2d" ).Select( p => p.Value ) );
      var ids = root.Descendants().Select( e => (string)e.Attribute( "Id" ) ).Where( id => id != null ).ToList();
      // No Id is repeated anywhere in the file.
      Assert.Equal( ids.Count, ids.Distinct().Count() );
    }

    [Fact]
    public void EncryptedFileDecryptsToThePlainXml()
    {
      Document doc = SmallDocument();
      string plain = MXFFile.TempName( "plain" );
      string encrypted = MXFFile.TempName( "encrypted" );
      MXFFactory.WriteDocumentToFile( plain, doc, false, false );
      MXFFactory.WriteDocumentToFile( encrypted, doc, false, true );

      // Same document and same serialization; only the encryption differs.
      Assert.NotEqual( File.ReadAllBytes( plain ), File.ReadAllBytes( encrypted ) );
      Assert.Equal( File.ReadAllBytes( plain ), MXFFile.Decrypt( File.ReadAllBytes( encrypted ) ) );
    }

    [Fact]
    public void OverwriteFalseRefusesAnExistingFile()
    {
      string name = MXFFile.TempName( "existing" );
      File.WriteAllText( name, "keep" );

      // With overwrite false, the write throws and leaves the old content untouched.
      Assert.Throws<IOException>( () => MXFFactory.WriteDocumentToFile( name, SmallDocument(), false, true ) );
      Assert.Equal( "keep", File.ReadAllText( name ) );
      MXFFactory.WriteDocumentToFile( name, SmallDocument(), true, true );
      Assert.NotEqual( "keep", File.ReadAllText( name ) );
    }

    [Fact]
    public void StringToProfileReadsOneRingOfFourPoints()
    {
      // Points are separated by spaces and coordinates by commas.
      Profile profile = Utilities.StringToProfile( "0.9,2.1 0,2.1 0,0 0.9,0" );

      Ring ring = Assert.Single( profile );
      Assert.Equal( new[] { new Point2d( 0.9, 2.1 ), new Point2d( 0, 2.1 ), new Point2d( 0, 0 ), new Point2d( 0.9, 0 ) }, ring );
    }
  }
}
