/*
 * Exports the active model as an MXF exchange document: after a save dialog names the output,
 * every level becomes a building, the level's straight walls, roofs, floors, posts and beams are
 * written into it, and the document is then written to a ".mxf" file. Door and window instances
 * are grouped by host wall before any level is processed, because wall export reads those groups
 * to trim door edges from profiles and to add opening inserts. Each wall is flattened into a 2D
 * profile in its own plane. ProcessWall stores the chosen face and two matrices in fields, and
 * later steps for the same wall read them back. Lengths are multiplied by m_scaleFactor from feet
 * to metres, and heights are made relative to the level elevation.
 */
using RenviNix.Geometry;
using RenviNix.MXF;
using RenviNix.MXF.MXFEnums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using Wall = Autodesk.Revit.DB.Wall;

namespace MXFExport
{
  /// <summary>
  /// The read-only transaction mode fits the command: nothing here opens a transaction or changes
  /// elements; the model is only read.
  /// </summary>
  [TransactionAttribute(TransactionMode.ReadOnly)]
  [JournalingAttribute( JournalingMode.UsingCommandData )]
  public class MXFExport : IExternalCommand
  {
    /// <summary>
    /// Backing field for MXFDoc. It is also passed by ref to MXFExportHelper.CreateFramePosition
    /// and to the Door and Window constructors, so ProcessLevels must set it before any element
    /// export runs.
    /// </summary>
    private RenviNix.MXF.Document document;
    /// <summary>
    /// Backing field for MXFBuilding, the building of the level being exported; every Export method
    /// adds its items to whichever building this holds at the time.
    /// </summary>
    private RenviNix.MXF.Building building;
    public RenviNix.MXF.Document MXFDoc { get { return document; } private set { document = value; } }
    public RenviNix.MXF.Building MXFBuilding { get { return building; } private set { building = value; } }
    /// <summary>
    /// Passed as the last argument of MXFFactory.WriteDocumentToFile by both ProcessLevels and
    /// TestCreateWalls.
    /// </summary>
    static bool WriteEncrypted = true;
    /// <summary>
    /// Absolute tolerance for AreVeryClose, the corner searches in SetFacePoints and
    /// AdjustWallOrigin, and the zero checks on opening sizes. It is applied both to values already
    /// scaled to metres and, in GetNonCoincidentPts, to raw model lengths.
    /// </summary>
    static float tolDistance = 0.001f;
    /// <summary>
    /// Feet-to-metres factor applied to every exported length and coordinate: a 10 ft elevation
    /// becomes 3.048 m.
    /// </summary>
    static float m_scaleFactor = 0.3048f;
    /// <summary>
    /// Compared in AdjustSkinOffsets with raw, unscaled layer widths; consecutive outer layers
    /// thinner than this are summed into an offset.
    /// </summary>
    static float minSkinThickness = 0.164f;
    /// <summary>
    /// Keyed by the host element's UniqueId, each value is an ArrayList of the door FamilyInstances
    /// hosted there. CleanupProfile and ExportOpenings look up the current wall here, and a wall
    /// with no doors has no entry.
    /// </summary>
    Hashtable doorsTable = new Hashtable();
    /// <summary>
    /// Same layout as doorsTable, for windows; only ExportOpenings reads it.
    /// </summary>
    Hashtable windowsTable = new Hashtable();
    /// <summary>
    /// Trace output created together with the command object and closed at the end of ProcessLevels
    /// and of TestCreateWalls.
    /// </summary>
    LispTrace TraceFile = new LispTrace("c:\\MXFRevit.lsp");
    /// <summary>
    /// FaceCount grows in GetFaces for every solid face read. WallCount and FloorCount grow once
    /// per wall or floor visited without an exception, on every level pass, not only for the ones
    /// exported.
    /// </summary>
    int FaceCount;
    int WallCount;
    int FloorCount;
    /// <summary>
    /// These feed the frame names and are never reset, so numbering runs on across levels: the
    /// third post exported on any level gets suffix 3.
    /// </summary>
    int PostCount = 0;
    int BeamCount = 0;

    /// <summary>
    /// Set in Execute; the element collectors and geometry reads below go through these handles.
    /// </summary>
    protected ExternalCommandData m_commandData;
    protected Autodesk.Revit.Creation.Application m_appCreator;
    protected Autodesk.Revit.ApplicationServices.Application m_app;
    protected Autodesk.Revit.Creation.Document m_docCreator;
    protected Autodesk.Revit.DB.Document m_doc;
    /// <summary>
    /// Edge lists of the face chosen by GetWallFace for the wall being processed. AdjustWallOrigin,
    /// GetFaceBounds and ProcessWall read it, and it is overwritten for each wall.
    /// </summary>
    protected List<List<Edge>> m_face;
    /// <summary>
    /// Wall frame built by WallMatrix for the current wall. GetFaceBounds uses its inverse and
    /// Compute3DTo2DMatrix composes it, so it must be set before ToOriginMatrix runs.
    /// </summary>
    Matrix4 m_to2DMatrix;
    /// <summary>
    /// Built by ToOriginMatrix from the lower-left bound of m_face in the wall frame;
    /// Compute3DTo2DMatrix composes its inverse between the wall frame and the scale.
    /// </summary>
    Matrix4 m_moveToOriginMatrix;
    /// <summary>
    /// This is a uniform scale by m_scaleFactor. Composed last in Compute3DTo2DMatrix, it makes the
    /// wall-plane profile come out in metres.
    /// </summary>
    Matrix4 m_scaleMatrix = new Matrix4(m_scaleFactor);

    /// <summary>
    /// Stores the application and document handles, asks for the output name and maps the outcome
    /// to a command result. A dismissed dialog gives Cancelled, and a failed export gives Failed
    /// without setting message. Only a written file shows the completion box and gives Succeeded.
    /// </summary>
    public Autodesk.Revit.UI.Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements )
    {
      m_commandData = commandData;
      m_appCreator = m_commandData.Application.Application.Create;

      m_docCreator = m_commandData.Application.ActiveUIDocument.Document.Create;
      m_app = commandData.Application.Application;
      m_doc = commandData.Application.ActiveUIDocument.Document;

      string baseName;
      // ProcessLevels must not run before the handles above are stored, since it collects elements
      // from m_doc.
      if ( GetExportFileName( out baseName ) )
      {
        if ( !ProcessLevels( baseName ) )
        {
          return Result.Failed;
        }
        MessageBox.Show( "Export to MXF is complete.", "MXF Export" );
        return Result.Succeeded;
      }

      return Result.Cancelled;
    }

    /// <summary>
    /// Returns true with baseName set to the chosen path minus a ".mxf" ending; any other dialog
    /// result returns false with baseName empty. The dialog starts at the model's folder and file
    /// name when the model has been saved.
    /// </summary>
    private bool GetExportFileName( out string baseName )
    {
      baseName = string.Empty;
      bool retVal = false;

      // For a model that was never saved, PathName is empty, so both the suggested name and the
      // start folder stay empty.
      string filePath = m_commandData.Application.ActiveUIDocument.Document.PathName;

      string initFileName = System.IO.Path.GetFileNameWithoutExtension( filePath );
      string directory = string.Empty;
      if ( filePath != string.Empty )
      {
        directory = System.IO.Path.GetDirectoryName( filePath );
      }

      SaveFileDialog FilePicker = new SaveFileDialog();
      FilePicker.FileName = initFileName;
      if ( directory != string.Empty )
      {
        FilePicker.InitialDirectory = directory;
      }
      FilePicker.Title = "Export all Levels to LormeNix.";
      FilePicker.Filter = "MXF(LormeNix Exchange Format)(*.mxf)|*.mxf";
      FilePicker.RestoreDirectory = true;
      // The overwrite prompt checks the name with its extension, which matches the file
      // ProcessLevels writes once ".mxf" is appended back.
      FilePicker.OverwritePrompt = true;
      DialogResult result = FilePicker.ShowDialog();
      if ( result == DialogResult.OK )
      {
        string tempFileName = FilePicker.FileName;
        // The extension, in any case, is removed because ProcessLevels appends ".mxf" again.
        if ( tempFileName.EndsWith( ".mxf", StringComparison.OrdinalIgnoreCase ) )
        {
          // Example: "job.MXF" becomes "job"; a name without the extension is kept whole.
          tempFileName = tempFileName.Remove( tempFileName.Length - 4 );
        }
        baseName = tempFileName;
        retVal = true;
      }
      else if ( result == DialogResult.Cancel )
      {
        retVal = false;
      }

      return retVal;
    }


    /// <summary>
    /// Each Revit level becomes one exchange building plus one reference level, both named after
    /// the level, with the elevation in metres. Element exports catch their own exceptions per
    /// element, so one bad element shows a message box and the rest of the level still exports.
    /// Returns true only when the file was written.
    /// </summary>
    public bool ProcessLevels( string jobName )
    {
      // Levels come in collector order with no sorting, so buildings appear in the document in
      // that order, not by elevation.
      List<Level> levels = GetAllLevels();
      bool written = false;

      try
      {
        // Both tables must be filled before the level loop because ExportWalls reads them for
        // every wall; they are built once for the whole model.
        CreateDoorHash();
        CreateWindowHash();

        // A fresh document for each run; the per-level buildings and the shared walls, frames and
        // floor cassettes all go into it.
        MXFDoc = MXFFactory.CreateDocument();
        MXFDoc.BatchName = "batch name";

        foreach ( Level level in levels )
        {
          // MXFBuilding now points at this level's building; the Export calls below add to it and
          // read its Level value.
          MXFBuilding = MXFDoc.Buildings.CreateItem();
          MXFBuilding.JobName = jobName;
          MXFBuilding.Name = level.Name;
          MXFBuilding.LevelName = level.Name;
          // Example: an elevation of 10 ft gives Level 3.048. ExportFloors subtracts this value
          // from floor point heights.
          MXFBuilding.Level = (float)level.Elevation * m_scaleFactor;
          ReferenceLevel refLevel = MXFDoc.ReferenceLevels.CreateItem();
          refLevel.LevelBase = (float)level.Elevation * m_scaleFactor;
          refLevel.LevelName = level.Name;

          // Each exporter scans every element of its kind in the model and keeps those on this
          // level, so the work grows with the number of levels times the number of elements.
          ExportWalls( level );
          ExportRoofs( level );
          ExportFloors( level );
          ExportPosts( level );
          ExportBeams( level );
        }

        string fileName = jobName + ".mxf";
        try
        {
          MXFFactory.WriteDocumentToFile( fileName, MXFDoc, true, WriteEncrypted );
          written = true;
        }
        catch ( Exception ex )
        {
          ErrorMsg( ex.Message );
        }
      }
      catch ( Exception ex )
      {
        ErrorMsg( ex.Message );
      }
      // Reached after both the success path and the error paths, so the trace file is closed on
      // every normal return.
      TraceFile.Close();
      return written;
    }

    /// <summary>
    /// Every Level element in the model, in collector order; the as-cast cannot give null because
    /// the collector is filtered to Level.
    /// </summary>
    public List<Level> GetAllLevels()
    {
      List<Level> levels = new List<Level>();

      IList<Element> lstLevels = new FilteredElementCollector( m_doc )
              .OfClass( typeof( Level ) )
              .ToElements();
      foreach ( Element elem in lstLevels )
      {
        levels.Add( elem as Level );
      }
      return levels;
    }


    /// <summary>
    /// Exports every straight wall whose level has this level's name. For each wall it builds the
    /// frame axes, flattens a face into a 2D profile (ProcessWall), trims door edges and mirrors
    /// the profile if the wall is flipped. It then adds one skin per layer, sets the placement and
    /// adds the openings.
    /// </summary>
    private void ExportWalls( Level level )
    {
      foreach ( Wall wall in GetAllWalls() )
      {
        try
        {
          // The match is by level name, not id, so levels that share a name each export the walls
          // of all of them.
          Level wallLevel = (wall.Document.GetElement( wall.LevelId ) as Level);
          if ( wallLevel.Name == level.Name )
          {
            // Only Line location curves pass the next check; for any other curve the cast gives
            // null and the wall is skipped, though WallCount still counts it.
            Line wallCurve = (wall.Location as LocationCurve).Curve as Line;
            if ( wallCurve != null )
            {
              XYZ start = wallCurve.GetEndPoint( 0 ) * m_scaleFactor;
              XYZ end = wallCurve.GetEndPoint( 1 ) * m_scaleFactor;
              float wallThickness = (float)wall.Width * m_scaleFactor;

              // Axes example for a wall running toward +X, not flipped: xAxis is (1,0,0); x cross
              // up is (0,-1,0), which negated gives zAxis (0,1,0); yAxis = x cross z = (0,0,1),
              // pointing up.
              Vector4 xAxis = new Vector4( end - start );
              xAxis.Normalize();
              Vector4 zAxis = Vector4.CrossProduct( xAxis, new Vector4( new XYZ( 0, 0, 1 ) ) );
              zAxis.Normalize();
              zAxis *= -1;
              Vector4 yAxis = Vector4.CrossProduct( xAxis, zAxis );
              yAxis.Normalize();

              float flipFactor = 1;
              // A flipped wall negates all three axes; the example above becomes x (-1,0,0), y
              // (0,0,-1), z (0,-1,0). FlipProfile later mirrors the profile's X values as well.
              if ( wall.Flipped )
              {
                flipFactor = -1;
                xAxis *= flipFactor;
                yAxis *= flipFactor;
                zAxis *= flipFactor;
              }

              List<Point2d> profile = new List<Point2d>();
              Point3d origin = new Point3d( start.X, start.Y, start.Z );
              // ProcessWall must run before CleanupProfile and ExportOpenings. It sets
              // m_to2DMatrix and m_moveToOriginMatrix, which those methods read through
              // Compute3DTo2DMatrix.
              if ( ProcessWall( wall, zAxis, ref profile, ref origin, ref wallThickness ) )
              {
                // The wall origin comes back from ProcessWall in metres; subtracting the scaled
                // level elevation makes Z relative to the building level set in ProcessLevels.
                origin.Z -= level.Elevation * m_scaleFactor;
                XYZ revitOrigin = new XYZ( origin.X, origin.Y, origin.Z );
                XYZ xAxisPoint = revitOrigin + new XYZ( xAxis.X, xAxis.Y, xAxis.Z );
                XYZ yAxisPoint = revitOrigin + new XYZ( yAxis.X, yAxis.Y, yAxis.Z );
                XYZ zAxisPoint = revitOrigin + new XYZ( zAxis.X, zAxis.Y, zAxis.Z );

                CleanupProfile( wall, ref profile );
                // A profile with fewer than three points cannot bound an area, so the wall is
                // skipped before any item is created; continue also jumps past WallCount, so it is
                // not counted.
                if ( profile.Count < 3 )
                {
                  continue;
                }

                RenviNix.MXF.Wall mxfWall = MXFDoc.Walls.CreateItem();
                // The wall definition goes into the document's wall list and a placed reference
                // into the current building; WallRef links them.
                BuildingWall bldgWall = MXFBuilding.Walls.CreateItem();
                bldgWall.WallRef = mxfWall;

                // Mirroring happens after CleanupProfile, so door edges are matched against
                // unmirrored X values.
                if ( wall.Flipped )
                {
                  FlipProfile( ref profile );
                }
                CreateWallSkins( wall, mxfWall, profile );

                // Position axes are stored as points one unit from the origin along each axis, not
                // as bare directions.
                bldgWall.Position.Origin = new Point3d( origin );
                bldgWall.Position.XAxis = new Point3d( xAxisPoint.X, xAxisPoint.Y, xAxisPoint.Z );
                bldgWall.Position.YAxis = new Point3d( yAxisPoint.X, yAxisPoint.Y, yAxisPoint.Z );
                bldgWall.Position.ZAxis = new Point3d( zAxisPoint.X, zAxisPoint.Y, zAxisPoint.Z );

                bldgWall.WallRef.OverallThickness = wallThickness;
                bldgWall.WallRef.Type = wall.Name;
                bldgWall.WallRef.BearingClass = GetWallBearingType( wall );
                bldgWall.WallRef.UsageType = GetWallUsageType( wall );
                // This runs last and reads the wall matrices that ProcessWall set for this wall.
                ExportOpenings( wall, mxfWall );
              }
            }
          }
          WallCount++;
        }
        catch ( Exception ex )
        {
          ErrorMsg( ex.Message );
        }
      }
    }

    /// <summary>
    /// Exports each floor on this level as a floor cassette. The outline comes from the edge loops
    /// of the floor's bottom faces in plan. One component per core layer of the floor type is then
    /// stacked, from the last core layer to the first.
    /// </summary>
    private void ExportFloors( Level level )
    {
      foreach ( Floor floor in GetAllFloors() )
      {
        try
        {
          Level floorLevel = (floor.Document.GetElement( floor.LevelId ) as Level);
          if ( floorLevel.Name == level.Name )
          {
            // One style per floor; each core layer adds a component style to it.
            Style style = new Style( MXFDoc );
            FloorCassette mxfFloor = MXFDoc.FloorCassettes.CreateItem();
            mxfFloor.Name = floor.FloorType.Name;
            mxfFloor.Type = FloorCassetteType.BearingFloor;
            mxfFloor.StyleRef = style;

            IList<XYZ> floorPts = new List<XYZ>();
            // Every bottom face is fetched from its reference, so a floor with several bottom
            // faces adds all their loops to one point list.
            foreach ( Reference faceRef in HostObjectUtils.GetBottomFaces( floor ) )
            {
              Element e = m_commandData.Application.ActiveUIDocument.Document.GetElement( faceRef );
              Face face = e.GetGeometryObjectFromReference( faceRef ) as Face;

              foreach ( EdgeArray loop in face.EdgeLoops )
              {
                // Each loop's edges are walked backwards, and only the first tessellated point of
                // each edge is kept, giving one vertex per edge.
                for ( int i = loop.Size - 1; i >= 0; i-- )
                {
                  IList<XYZ> pts = loop[i].Tessellate();
                  // A vertex almost equal to the last one added is skipped, so a corner repeated
                  // by adjacent edges appears once.
                  if ( floorPts.Count == 0 || !floorPts.Last().IsAlmostEqualTo( pts.First() * m_scaleFactor ) )
                  {
                    floorPts.Add( pts.First() * m_scaleFactor );
                  }
                }
              }
            }

            Position position = new Position( MXFDoc );
            // The first vertex becomes the placement origin; a floor with no bottom-face edges has
            // no first point, and the resulting exception is shown by the catch below.
            XYZ origin = floorPts.First();
            // Only Z is made relative to the level here; the polygon X and Y below stay absolute
            // plan coordinates in metres.
            position.Origin = new Point3d( origin.X, origin.Y, origin.Z - MXFBuilding.Level );
            position.XAxis = new Point3d( 1, 0, 0 );
            position.YAxis = new Point3d( 0, 1, 0 );
            position.ZAxis = new Point3d( 0, 0, 1 );

            BuildingFloorCassette bldgFloor = MXFBuilding.FloorCassettes.CreateItem();
            bldgFloor.FloorCassetteRef = mxfFloor;
            bldgFloor.PositionRef = position;

            foreach ( XYZ floorPt in floorPts )
            {
              // The Z of each vertex is dropped, so the polygon is the plan outline.
              mxfFloor.Polygon.AddItem( new Point2d( floorPt.X, floorPt.Y ) );
            }

            CompoundStructure compStruct = floor.FloorType.GetCompoundStructure();
            int minCore = compStruct.GetFirstCoreLayerIndex();
            int maxCore = compStruct.GetLastCoreLayerIndex();

            double runningThickness = 0;

            // Example: core layers at indices 1 to 3 with widths 0.1, 0.6 and 0.05 ft. Index 3
            // sits at 0, index 2 at 0.01524 and index 1 at 0.19812 m. Each position is the sum of
            // the scaled widths already placed.
            for ( int idx = maxCore; idx >= minCore; idx-- )
            {
              CompoundStructureLayer layer = compStruct.GetLayers().ElementAt<CompoundStructureLayer>( idx );

              double width = layer.Width * m_scaleFactor;
              MaterialFunctionAssignment function = layer.Function;

              Component comp = mxfFloor.Components.CreateItem();
              // Layers with the Structure function become sheeting members; every other function
              // becomes a ledger member.
              ComponentType compType = (function == MaterialFunctionAssignment.Structure ? ComponentType.SheetingMember : ComponentType.LedgerMember);
              comp.ComponentType = compType;
              comp.PositionInThickness = runningThickness;

              ComponentStyle compStyle = style.ComponentStyles.CreateItem();
              compStyle.ComponentType = compType;

              // A layer with no material gets the resource name for an unknown material.
              if ( layer.MaterialId != ElementId.InvalidElementId )
              {
                Autodesk.Revit.DB.Material mat = m_commandData.Application.ActiveUIDocument.Document.GetElement( layer.MaterialId ) as Autodesk.Revit.DB.Material;
                compStyle.Name = mat.Name;
              }
              else
              {
                compStyle.Name = Resources.MXF_UnknownMaterial;
              }

              compStyle.Thickness = width;
              comp.ComponentStyleRef = compStyle;

              runningThickness += width;
            }
          }
          FloorCount++;
        }
        catch ( Exception ex )
        {
          ErrorMsg( ex.Message );
        }
      }
    }

    /// <summary>
    /// Exports structural columns, and any family instance in the Columns category, on this level
    /// as post frames sized from their geometry in the instance's own coordinates.
    /// </summary>
    private void ExportPosts( Level level )
    {
      foreach ( FamilyInstance post in GetAllPosts() )
      {
        try
        {

          Level postLevel = (post.Document.GetElement( post.LevelId ) as Level);
          // When the instance has no level id, the schedule base level parameter supplies one; an
          // element with neither is skipped by the null check below.
          if ( postLevel == null )
          {
            Parameter param = post.get_Parameter( BuiltInParameter.SCHEDULE_BASE_LEVEL_PARAM );
            postLevel = (post.Document.GetElement( param.AsElementId() ) as Level);
          }

          if ( postLevel != null && postLevel.Name == level.Name )
          {
            double levelElevation = postLevel.Elevation * m_scaleFactor;

            Options options = new Options();
            // Inverting the instance transform brings the geometry back into family coordinates,
            // so the extents below are measured along the post's own axes rather than the model's.
            GeometryElement geo = post.get_Geometry( options ).GetTransformed( post.GetTransform().Inverse );
            List<Solid> solids = new List<Solid>();
            XYZ min, max;
            if ( MXFExportHelper.GetGeometryInfo( post.Document, geo, ref solids, out min, out max ) )
            {


              // Depth and width are the Y and X spans in metres; height is not read for posts.
              // Example: min (-0.25,-0.5,0) and max (0.25,0.5,9) ft give depth 0.3048 and width
              // 0.1524 m.
              double depth = Math.Abs( min.Y - max.Y ) * m_scaleFactor;
              double width = Math.Abs( min.X - max.X ) * m_scaleFactor;


              ElementType eType = post.Document.GetElement( post.GetTypeId() ) as ElementType;
              string familyName = "";
              string symbolName = "";
              if ( eType != null )
              {
                familyName = eType.FamilyName;
                symbolName = eType.Name;
              }

              // A zero span gives a flat member, so nothing is created for it; this check runs
              // before any frame is added.
              if ( depth == 0 || width == 0 )
              {
                continue;
              }

              RenviNix.MXF.Frame frame = MXFDoc.Frames.CreateItem();
              BuildingFrame bldgFrame = MXFBuilding.Frames.CreateItem();
              // The helper gets the scaled max corner and the level elevation to place the frame;
              // document is passed by ref through the backing field.
              MXFExportHelper.CreateFramePosition( post, ref bldgFrame, ref document, max * m_scaleFactor, levelElevation );

              bldgFrame.FrameRef = frame;
              frame.Cambered = false;
              frame.JobName = MXFDoc.BatchName;
              frame.Modified = "initial";
              frame.Quantity = 1;
              frame.Status = FrameStatus.New;
              frame.Type = RenviNix.MXF.MXFEnums.FrameType.Post;
              // The counter advances only for posts that get this far, so names stay consecutive
              // when posts are skipped.
              frame.Name = Resources.MXF_PostName + (++PostCount);

              string familyFilter = familyName + ": " + symbolName;
              // Only structural columns are load-bearing; elements matched just by the Columns
              // category count as not load-bearing.
              bool bIsLoadBearing = (post.StructuralType == StructuralType.Column);

              MXFExportHelper.CreateFrameParts( post.Document, ref frame, WoodMemberType.Post, familyFilter, bIsLoadBearing, max * m_scaleFactor, solids );

            }
          }
        }
        catch ( Exception ex )
        {
          ErrorMsg( ex.Message );
        }
      }
    }

    /// <summary>
    /// Same flow as ExportPosts, for instances of structural type Beam, with the beam frame type
    /// and beam name prefix.
    /// </summary>
    private void ExportBeams( Level level )
    {
      foreach ( FamilyInstance beam in GetAllBeams() )
      {
        try
        {

          Level beamLevel = (beam.Document.GetElement( beam.LevelId ) as Level);
          if ( beamLevel == null )
          {
            Parameter param = beam.get_Parameter( BuiltInParameter.SCHEDULE_BASE_LEVEL_PARAM );
            beamLevel = (beam.Document.GetElement( param.AsElementId() ) as Level);
          }

          if ( beamLevel != null && beamLevel.Name == level.Name )
          {
            double levelElevation = beamLevel.Elevation * m_scaleFactor;

            Options options = new Options();
            GeometryElement geo = beam.get_Geometry( options ).GetTransformed( beam.GetTransform().Inverse );
            List<Solid> solids = new List<Solid>();
            XYZ min, max;
            if ( MXFExportHelper.GetGeometryInfo( beam.Document, geo, ref solids, out min, out max ) )
            {
              double depth = Math.Abs( min.Y - max.Y ) * m_scaleFactor;
              double width = Math.Abs( min.X - max.X ) * m_scaleFactor;
              double height = Math.Abs( min.Z - max.Z ) * m_scaleFactor;

              ElementType eType = beam.Document.GetElement( beam.GetTypeId() ) as ElementType;
              string familyName = "";
              string symbolName = "";
              if ( eType != null )
              {
                familyName = eType.FamilyName;
                symbolName = eType.Name;
              }

              // Beams also need a non-zero Z span; any zero span skips the beam.
              if ( depth == 0 || width == 0 || height == 0 )
              {
                continue;
              }

              RenviNix.MXF.Frame mxfFrame = MXFDoc.Frames.CreateItem();
              BuildingFrame mxfBldgFrame = MXFBuilding.Frames.CreateItem();
              MXFExportHelper.CreateFramePosition( beam, ref mxfBldgFrame, ref document, max * m_scaleFactor, levelElevation );

              mxfBldgFrame.FrameRef = mxfFrame;
              mxfFrame.Cambered = false;
              mxfFrame.JobName = MXFDoc.BatchName;
              mxfFrame.Modified = "initial";
              mxfFrame.Quantity = 1;
              mxfFrame.Status = FrameStatus.New;
              mxfFrame.Type = RenviNix.MXF.MXFEnums.FrameType.Beam;
              mxfFrame.Name = Resources.MXF_BeamName + (++BeamCount);

              string familyFilter = familyName + ": " + symbolName;
              // Every instance here comes from GetAllBeams, which already filters on
              // StructuralType.Beam, so this flag is always true.
              bool bIsLoadBearing = (beam.StructuralType == StructuralType.Beam);

              MXFExportHelper.CreateFrameParts( beam.Document, ref mxfFrame, WoodMemberType.Beam, familyFilter, bIsLoadBearing, max * m_scaleFactor, solids );
            }
          }
        }
        catch ( Exception ex )
        {
          ErrorMsg( ex.Message );
        }
      }
    }

    /// <summary>
    /// Groups door instances by the UniqueId of their host; a door without a host or location is
    /// left out and never reaches any wall.
    /// </summary>
    private void CreateDoorHash()
    {
      BuiltInCategory bic = BuiltInCategory.OST_Doors;
      foreach ( FamilyInstance door in GetAllStandardFamilyInstancesForACategory( bic ) )
      {
        if ( door != null && door.Host != null && door.Location != null )
        {
          // Hashtable returns null for a missing key, which starts a new list; later doors on the
          // same host are appended to it.
          ArrayList list = (ArrayList)doorsTable[door.Host.UniqueId];
          if ( list == null )
          {
            list = new ArrayList();
            list.Add( door );
            doorsTable.Add( door.Host.UniqueId, list );
          }
          else
          {
            list.Add( door );
          }
        }
      }
    }

    /// <summary>
    /// Same grouping as CreateDoorHash, for the window category.
    /// </summary>
    private void CreateWindowHash()
    {
      BuiltInCategory bic = BuiltInCategory.OST_Windows;
      foreach ( FamilyInstance window in GetAllStandardFamilyInstancesForACategory( bic ) )
      {
        if ( window != null && window.Host != null && window.Location != null )
        {
          ArrayList list = (ArrayList)windowsTable[window.Host.UniqueId];
          if ( list == null )
          {
            list = new ArrayList();
            list.Add( window );
            windowsTable.Add( window.Host.UniqueId, list );
          }
          else
          {
            list.Add( window );
          }
        }
      }
    }

    /// <summary>
    /// Reverses the point order and negates X, so the mirrored outline keeps its winding. Example:
    /// (0,0),(2,0),(2,3) becomes (-2,3),(-2,0),(0,0).
    /// </summary>
    void FlipProfile( ref List<Point2d> profile )
    {
      var list = new List<Point2d>( profile );

      profile.Clear();

      for ( int i = list.Count - 1; i >= 0; i-- )
      {
        Point2d p = list[i];
        profile.Add( new Point2d( p.X * -1, p.Y ) );
      }
    }

    // Remove the perimeter edges of doors from the profile
    void CleanupProfile( Wall hostWall, ref List<Point2d> profile )
    {
      // The door point is mapped with the same wall-plane transform as the profile, so its X and
      // the profile's X values share one frame in metres.
      Matrix4 trans = Compute3DTo2DMatrix();

      // A wall without doors has no entry and its profile is left unchanged.
      ArrayList list = (ArrayList)doorsTable[hostWall.UniqueId];
      if ( list != null )
      {

        foreach ( FamilyInstance door in list )
        {
          Vector4 location = new Vector4( (door.Location as LocationPoint).Point );
          location = trans.Transform( location );
          Point2d doorPoint = new Point2d( location.X, location.Y );
          float doorX = (float)doorPoint.X;

          Door mxfDoor = new Door( document );
          // Width and height come from the type's family parameters; a missing parameter leaves
          // that property unset for the comparisons below.
          Parameter widthParam = door.Symbol.get_Parameter( BuiltInParameter.ALL_MODEL_FAMILY_WIDTH_PARAM );
          if ( widthParam != null )
          {
            double width = widthParam.AsDouble();
            mxfDoor.Width = (float)width * m_scaleFactor;
          }
          Parameter heightParam = door.Symbol.get_Parameter( BuiltInParameter.ALL_MODEL_FAMILY_HEIGHT_PARAM );
          if ( heightParam != null )
          {
            double height = heightParam.AsDouble();
            mxfDoor.Height = (float)height * m_scaleFactor;
          }

          // A segment counts as a door edge when its length equals the door width and its midpoint
          // X equals the door X, both within tolDistance. Example: (2,2.1) to (2.9,2.1), with a
          // door 0.9 wide at X 2.45, matches, so both points are removed.
          int last = profile.Count;

          int i = 1;
          // The closing segment, from the last point back to the first, is tested first because
          // the loop below covers only consecutive pairs.
          if ( last > 1 )
          {
            Point2d start = profile[last - 1];
            Point2d end = profile[0];
            double lineLen = start.DistanceTo( end );
            if ( AreVeryClose( lineLen, mxfDoor.Width ) )
            {
              Point2d midPoint = new Point2d( (start.X + end.X) / 2, (start.Y + end.Y) / 2 );
              if ( AreVeryClose( midPoint.X, doorX ) )
              {
                profile.RemoveAt( last - 1 );
                profile.RemoveAt( 0 );
                last = profile.Count;
              }
            }
          }

          // i starts at 1, so each pass compares point i-1 with point i.
          for ( ; i < last; i++ )
          {
            Point2d start = profile[i - 1];
            Point2d end = profile[i];
            double lineLen = start.DistanceTo( end );
            if ( AreVeryClose( lineLen, mxfDoor.Width ) )
            {
              Point2d midPoint = new Point2d( (start.X + end.X) / 2, (start.Y + end.Y) / 2 );
              if ( AreVeryClose( midPoint.X, doorX ) )
              {
                profile.RemoveAt( i );
                profile.RemoveAt( i - 1 );
                last = profile.Count;
                // After a removal, i is set to 0 and the loop increment makes it 1, so the scan
                // restarts at the first pair of the shortened list.
                i = 0;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Maps the wall's structural usage onto the exchange bearing class; NonBearing and any
    /// unlisted value become NonLoadBearing.
    /// </summary>
    RenviNix.MXF.MXFEnums.WallBearingClass GetWallBearingType( Wall arWall )
    {
      WallBearingClass bearingType = WallBearingClass.LoadBearing;
      switch ( arWall.StructuralUsage )
      {
        case StructuralWallUsage.Bearing:
          bearingType = WallBearingClass.LoadBearing;
          break;
        case StructuralWallUsage.Combined:
          bearingType = WallBearingClass.LoadBearingNonShear;
          break;
        case StructuralWallUsage.Shear:
          bearingType = WallBearingClass.LoadBearingShear;
          break;
        case StructuralWallUsage.NonBearing:
        default:
          bearingType = WallBearingClass.NonLoadBearing;
          break;
      }
      return bearingType;
    }


    /// <summary>
    /// Reads the wall type's function parameter as an integer and maps it onto the exchange usage
    /// type. Values 0 to 5 map in the order listed, and any other value falls back to Interior.
    /// </summary>
    RenviNix.MXF.MXFEnums.WallUsageType GetWallUsageType( Wall arWall )
    {
      WallUsageType usageType = WallUsageType.Interior;
      ElementId typeId = arWall.GetTypeId();
      Element wallType = m_doc.GetElement( typeId );
      Parameter usageParam = wallType.get_Parameter( BuiltInParameter.FUNCTION_PARAM );
      switch ( usageParam.AsInteger() )
      {
        case 0:
          usageType = WallUsageType.Interior;
          break;
        case 1:
          usageType = WallUsageType.Exterior;
          break;
        case 2:
          usageType = WallUsageType.Foundation;
          break;
        case 3:
          usageType = WallUsageType.Retaining;
          break;
        case 4:
          usageType = WallUsageType.Soffit;
          break;
        case 5:
          usageType = WallUsageType.CoreShaft;
          break;
        default:
          usageType = WallUsageType.Interior;
          break;
      }


      return usageType;

    }

    /// <summary>
    /// Builds a descriptive wall type from two flags. Example: Combined usage with function value 0
    /// is load-bearing and interior, giving "Internal Load Bearing"; Shear usage counts as not
    /// load-bearing here.
    /// </summary>
    string GetWallType( Wall arWall )
    {
      bool isLoadBearing = false;
      if ( arWall.StructuralUsage == StructuralWallUsage.Bearing || arWall.StructuralUsage == StructuralWallUsage.Combined )
      {
        isLoadBearing = true;
      }

      ElementId typeId = arWall.GetTypeId();
      Element wallType = m_doc.GetElement( typeId );
      Parameter usageParam = wallType.get_Parameter( BuiltInParameter.FUNCTION_PARAM );
      int type = usageParam.AsInteger();
      bool isInteriorWall = true;
      // Function values 1, 2 and 4 count as exterior; 0, 3, 5 and any other value count as
      // interior.
      if ( type == 1 || type == 2 || type == 4 )
      {
        isInteriorWall = false;
      }

      // The starting value covers the load-bearing interior case, the one combination not tested
      // below.
      string myType = "Internal Load Bearing";
      if ( isLoadBearing == false && isInteriorWall == false )
      {
        myType = "External Non-Load Bearing";
      }
      else if ( isLoadBearing == false && isInteriorWall == true )
      {
        myType = "Internal Non-Load Bearing";
      }
      else if ( isLoadBearing == true && isInteriorWall == false )
      {
        myType = "External Load Bearing";
      }
      return myType;
    }

    /// <summary>
    /// Adds one skin whose front and back faces both carry the full profile. The skin starts at
    /// depth, and depth then advances by the scaled thickness. Example: thicknesses 0.5 then 1 ft
    /// give faces at 0 to 0.1524 and at 0.1524 to 0.4572 m.
    /// </summary>
    void CreateSkin( RenviNix.MXF.Wall mxfWall, List<Point2d> profile, ref float depth, float thickness )
    {
      Skin wallSkin = mxfWall.Skins.CreateItem();

      foreach ( Point2d pnt in profile )
      {
        wallSkin.FrontFace.Polygon.AddItem( pnt );
        wallSkin.BackFace.Polygon.AddItem( pnt );
      }

      // This must run after both polygons are filled, because it indexes the front polygon and
      // copies its corners to the back face.
      SetFacePoints( ref wallSkin );

      wallSkin.FrontFace.Z = depth;
      // thickness arrives in feet and is scaled here, so callers pass raw layer widths.
      wallSkin.Thickness = thickness * m_scaleFactor;
      depth += wallSkin.Thickness;
      wallSkin.BackFace.Z = depth;
    }

    /// <summary>
    /// Builds one skin per compound layer, stacked from zero depth, or one skin of the whole wall
    /// width when the type has no compound structure; a null wall adds no skins.
    /// </summary>
    void CreateWallSkins( Wall arWall, RenviNix.MXF.Wall mxfWall, List<Point2d> profile )
    {

      if ( arWall != null )
      {
        float coreDepth = 0;

        if ( arWall.WallType.GetCompoundStructure() != null )
        {
          // Layers are taken in reverse list order, so the last layer in the structure gets depth
          // 0.
          foreach ( CompoundStructureLayer layer in (arWall.WallType.GetCompoundStructure().GetLayers()).Reverse() )
          {
            float thickness = (float)layer.Width;
            CreateSkin( mxfWall, profile, ref coreDepth, thickness );
          }

        }
        else
        {
          float thickness = (float)arWall.Width;
          CreateSkin( mxfWall, profile, ref coreDepth, thickness );
        }
      }
    }

    /// <summary>
    /// Flattens the wall into a 2D profile and finds its placement origin. It stores the chosen
    /// face and two matrices in fields. It builds the transform once with a zero origin to find the
    /// lowest-left point, then rebuilds it with that point as origin and maps the first face's
    /// tessellated points. Returns false only when the wall has no solid faces.
    /// </summary>
    bool ProcessWall( Wall arWall, Vector4 zAxis, 
      ref List<Point2d> profile, ref Point3d wallOrigin, ref float wallWidth )
    {
      List<List<Edge>> faces = GetFaces( arWall );
      if ( faces.Count == 0 )
      {
        return false;
      }

      // Keeps the first face whose normal has a Z near zero, or every face when none does; only
      // the first entry feeds the origin search and the profile.
      m_face = GetWallFace( arWall, faces );

      // This first matrix has a zero origin and serves only to find the wall origin.
      m_to2DMatrix = WallMatrix( arWall, new Vector4( 0, 0, 0 ) );
      m_moveToOriginMatrix = ToOriginMatrix();
      Matrix4 trans = Compute3DTo2DMatrix();

      AdjustWallOrigin( trans, ref wallOrigin );

      // Rebuilt with the origin just found; ToOriginMatrix must be recomputed afterwards because
      // GetFaceBounds reads the new m_to2DMatrix.
      m_to2DMatrix = WallMatrix( arWall, new Vector4( (float)wallOrigin.X, (float)wallOrigin.Y, (float)wallOrigin.Z ) );

      m_moveToOriginMatrix = ToOriginMatrix();
      trans = Compute3DTo2DMatrix();

      // Only the first face contributes, because of the break below; every tessellated point of
      // its chosen loop is mapped, and repeated points are skipped, which drops shared edge
      // endpoints.
      foreach ( List<Edge> face in m_face )
      {
        foreach ( Edge edge in face )
        {
          IList<XYZ> pts = edge.Tessellate();

          for ( int k = 0; k < pts.Count; k++ )
          {
            Vector4 vect = new Vector4( pts.ElementAt<XYZ>( k ) );
            vect = trans.Transform( vect );

            Point2d pnt = new Point2d( vect.X, vect.Y );
            if ( !profile.Contains( pnt ) )
            {
              profile.Add( pnt );
            }
          }
        }
        break;
      }

      // For a flipped wall, the origin moves across the wall thickness opposite to zAxis, in plan
      // only. Example: with z (0,-1,0) after flipping and a width of 0.5 ft, the shift is
      // (0,0.1524,0) m.
      if ( arWall.Flipped )
      {
        Vector4 zadjust = zAxis * ((float)arWall.Width * -m_scaleFactor);
        XYZ corner = new XYZ( wallOrigin.X, wallOrigin.Y, wallOrigin.Z );
        corner += new XYZ( zadjust.X, zadjust.Y, 0 );
        wallOrigin = new Point3d( corner.X, corner.Y, corner.Z );
      }

      return true;
    }

    /// <summary>
    /// Searches the first face in m_face for the point with the smallest 2D X, breaking near-ties
    /// by the smallest Y, and sets wallOrigin to that point's 3D position in metres. It also tracks
    /// the lowest 2D Y and its Z; if that lies below the chosen point, only the origin's Z is
    /// lowered to it.
    /// </summary>
    void AdjustWallOrigin( Matrix4 trans, ref Point3d wallOrigin )
    {
      foreach ( List<Edge> face in m_face )
      {
        Point2d lowLeft = new Point2d( Double.MaxValue, Double.MaxValue );
        double lowest = Double.MaxValue;
        double lowestz = Double.MaxValue;

        foreach ( Edge edge in face )
        {
          IList<XYZ> pts = edge.Tessellate();

          for ( int k = pts.Count - 1; k >= 0; k-- )
          {
            XYZ pt = pts.ElementAt<XYZ>( k );

            Vector4 vect = new Vector4( pt );
            vect = trans.Transform( vect );

            Point2d pnt = new Point2d( vect.X, vect.Y );

            // A later point replaces the current one only when it lies more than tolDistance
            // further left, or when its X is within tolerance and its Y is lower.
            if ( (pnt.X < lowLeft.X - tolDistance) ||
                (AreVeryClose( pnt.X, lowLeft.X )) && pnt.Y < lowLeft.Y - tolDistance )
            {
              lowLeft = new Point2d( pnt.X, pnt.Y );
              wallOrigin = new Point3d( pt.X * m_scaleFactor, pt.Y * m_scaleFactor, pt.Z * m_scaleFactor );
            }

            if ( pnt.Y < lowest - tolDistance )
            {
              lowest = pnt.Y;
              lowestz = pt.Z * m_scaleFactor;
            }
          }

          // This check sits inside the edge loop, so Z can be lowered as soon as any lower point
          // has been seen.
          if ( (lowest < lowLeft.Y - tolDistance) )
          {
            wallOrigin.Z = lowestz;
          }
        }
        break;
      }
    }
    
    /// <summary>
    /// Compares the absolute difference with tolDistance: 1.0005 and 1.0 are close, 1.002 and 1.0
    /// are not.
    /// </summary>
    bool AreVeryClose( double x, double y )
    {
      if ( Math.Abs( x - y ) < tolDistance )
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Sums the widths of consecutive layers thinner than minSkinThickness, from the start of the
    /// layer list into exteriorOffset and from the end into interiorOffset, stopping at the first
    /// thicker layer. Example: widths 0.05, 0.1, 0.5 and 0.02 give exterior 0.15 and interior 0.02.
    /// </summary>
    void AdjustSkinOffsets( Wall arWall, out float interiorOffset, out float exteriorOffset )
    {
      interiorOffset = 0;
      exteriorOffset = 0;

      if ( arWall != null )
      {
        IList<CompoundStructureLayer> layers = arWall.WallType.GetCompoundStructure().GetLayers();

        foreach ( CompoundStructureLayer layer in layers )
        {
          double thickness = layer.Width;
          if ( !(thickness < minSkinThickness) ) break;

          exteriorOffset += (float)thickness;
        }

        foreach ( CompoundStructureLayer layer in arWall.WallType.GetCompoundStructure().GetLayers().Reverse() )
        {
          if ( layer != null )
          {
            double thickness = layer.Width;
            if ( !(thickness < minSkinThickness) ) break;

            interiorOffset += (float)thickness;
          }
        }

      }
    }

    /// <summary>
    /// Finds four corner indices in the front polygon, stores them 1-based and copies them to the
    /// back face. Example: profile (0,8),(0,0),(20,0),(20,8) gives LowerStart 2, LowerEnd 3,
    /// UpperEnd 4 and UpperStart 1.
    /// </summary>
    void SetFacePoints( ref Skin wallSkin )
    {
      Point2d lowLeft = new Point2d( Double.MaxValue, Double.MaxValue );
      Point2d lowRight = new Point2d( Double.MinValue, Double.MaxValue );
      Point2d hiRight = new Point2d( Double.MinValue, Double.MinValue );
      Point2d hiLeft = new Point2d( Double.MaxValue, Double.MinValue );
      for ( int i = 0; i < wallSkin.FrontFace.Polygon.Count(); i++ )
      {
        Point2d pnt = wallSkin.FrontFace.Polygon.GetItemAt( i );
        int pos = i + 1;
        // A point wins on X outright only when it is smaller by more than tolDistance; within
        // tolerance, the lower Y wins. The other three tests mirror this for the right side and
        // for the top.
        if ( (pnt.X < lowLeft.X - tolDistance) ||
          (Math.Abs( pnt.X - lowLeft.X ) < tolDistance) && pnt.Y < lowLeft.Y )
        {
          lowLeft = pnt;
          wallSkin.FrontFace.LowerStart = pos;
        }
        if ( (pnt.X > lowRight.X + tolDistance) ||
          (Math.Abs( pnt.X - lowRight.X ) < tolDistance) && pnt.Y < lowRight.Y )
        {
          lowRight = pnt;
          wallSkin.FrontFace.LowerEnd = pos;
        }
        if ( (pnt.X > hiRight.X + tolDistance) ||
          (Math.Abs( pnt.X - hiRight.X ) < tolDistance) && pnt.Y > hiRight.Y )
        {
          hiRight = pnt;
          wallSkin.FrontFace.UpperEnd = pos;
        }
        if ( (pnt.X < hiLeft.X - tolDistance) ||
          (Math.Abs( pnt.X - hiLeft.X ) < tolDistance) && pnt.Y > hiLeft.Y )
        {
          hiLeft = pnt;
          wallSkin.FrontFace.UpperStart = pos;
        }
      }

      wallSkin.BackFace.LowerStart = wallSkin.FrontFace.LowerStart;
      wallSkin.BackFace.LowerEnd = wallSkin.FrontFace.LowerEnd;
      wallSkin.BackFace.UpperStart = wallSkin.FrontFace.UpperStart;
      wallSkin.BackFace.UpperEnd = wallSkin.FrontFace.UpperEnd;

    }

    /// <summary>
    /// Composes the inverse wall frame, the inverse origin move and the scale; each caller needs
    /// ProcessWall to have set both fields for the current wall.
    /// </summary>
    Matrix4 Compute3DTo2DMatrix()
    {
      return Matrix4.Multiply( Matrix4.Multiply( m_to2DMatrix.Inverse(), m_moveToOriginMatrix.Inverse() ), m_scaleMatrix );
    }

    /// <summary>
    /// Takes the lower-left corner of m_face in the wall frame, with Z set to 0.
    /// </summary>
    Matrix4 ToOriginMatrix()
    {
      PointF lowLeft = GetFaceBounds()[0];

      return new Matrix4( new Vector4( lowLeft.X, lowLeft.Y, 0 ) );
    }

    /// <summary>
    /// Returns the minimum and maximum X and Y of every tessellated point in m_face after the
    /// inverse wall frame, in model units; an empty m_face gives two zero points.
    /// </summary>
    PointF[] GetFaceBounds()
    {
      PointF[] points = new PointF[2];

      Matrix4 trans = m_to2DMatrix.Inverse();

      float xMin = 0;
      float xMax = 0;
      float yMin = 0;
      float yMax = 0;

      // The first point seeds all four bounds, so the result does not depend on the zero starting
      // values.
      Boolean first = true;

      foreach ( List<Edge> face in m_face )
      {

        foreach ( Edge edge in face )
        {
          IList<XYZ> pts = edge.Tessellate();

          foreach ( XYZ pt in pts )
          {
            Vector4 vect = new Vector4( pt );
            Vector4 trV = trans.Transform( vect );

            if ( first )
            {
              xMin = xMax = trV.X;
              yMin = yMax = trV.Y;
              first = false;
            }
            else
            {
              if ( trV.X < xMin )
              {
                xMin = trV.X;
              }
              else if ( trV.X > xMax )
              {
                xMax = trV.X;
              }
              if ( trV.Y < yMin )
              {
                yMin = trV.Y;
              }
              else if ( trV.Y > yMax )
              {
                yMax = trV.Y;
              }
            }
          }
        }
      }

      points[0] = new PointF( xMin, yMin );
      points[1] = new PointF( xMax, yMax );

      return points;

    }

    /// <summary>
    /// Builds a frame whose X follows the location curve from start to end, whose Y is world up and
    /// whose Z is X cross Y. Example: a wall toward +X gives Z (0,-1,0). Without a location curve,
    /// the world axes are kept.
    /// </summary>
    Matrix4 WallMatrix( Wall arWall, Vector4 origin )
    {
      LocationCurve locCurve = arWall.Location as LocationCurve;

      Vector4 xAxis = new Vector4( 1, 0, 0 );
      Vector4 yAxis = new Vector4( 0, 1, 0 );
      Vector4 zAxis = new Vector4( 0, 0, 1 );

      if ( locCurve != null )
      {
        Curve curve = locCurve.Curve;
        XYZ start = curve.GetEndPoint( 0 );
        XYZ end = curve.GetEndPoint( 1 );

        xAxis = new Vector4( (float)(end.X - start.X), (float)(end.Y - start.Y), (float)(end.Z - start.Z) );
        xAxis.Normalize();

        yAxis = new Vector4( 0, 0, 1 );
        zAxis = Vector4.CrossProduct( xAxis, yAxis );
        zAxis.Normalize();
      }

      return new Matrix4( xAxis, yAxis, zAxis, origin );
    }

    /// <summary>
    /// For every face of every solid in the element's medium-detail geometry, collects the edges of
    /// one loop chosen by GetFaceLoop, giving one edge list per face.
    /// </summary>
    List<List<Edge>> GetFaces( Element elem )
    {
      List<List<Edge>> faces = new List<List<Edge>>();

      Options geomOptions = m_appCreator.NewGeometryOptions();
      geomOptions.DetailLevel = ViewDetailLevel.Medium;
      geomOptions.ComputeReferences = true;

      foreach ( GeometryObject geomObject in elem.get_Geometry( geomOptions ) )
      {
        Solid solid = geomObject as Solid;
        if ( null != solid )
        {
          foreach ( Face face in solid.Faces )
          {
            FaceCount++;
            EdgeArray loop = GetFaceLoop( face );

            List<Edge> faceEdges = new List<Edge>();
            foreach ( Edge edge in loop )
            {
              faceEdges.Add( edge );
            }

            faces.Add( faceEdges );
          }
        }
      }


      return faces;
    }

    /// <summary>
    /// A single loop is returned directly; with several, the loop with the largest plan
    /// bounding-box diagonal wins. Example: a 10 by 2 loop, about 10.2, beats a 1 by 2 loop, about
    /// 2.24.
    /// </summary>
    EdgeArray GetFaceLoop( Face face )
    {
      EdgeArray retArr = null;
      int loopIdx = 0;
      float largestLoopLen = 0;
      EdgeArrayArray loops = face.EdgeLoops;
      if ( loops.Size == 1 )
      {
        retArr = loops[0];
      }
      else
      {
        int i = 0;
        foreach ( EdgeArray loop in loops )
        {
          float loopLen = LineLength( loop );
          if ( loopLen > largestLoopLen )
          {
            largestLoopLen = loopLen;
            loopIdx = i;
          }
          ++i;
        }
        retArr = loops[loopIdx];
      }
      return retArr;
    }


    /// <summary>
    /// Returns the diagonal of the loop's bounding box in X and Y only; Z is ignored, so a loop in
    /// a vertical plane along X is measured by its X span alone.
    /// </summary>
    float LineLength( EdgeArray loop )
    {
      double xMin = Double.MaxValue;
      double yMin = Double.MaxValue;
      double xMax = Double.MinValue;
      double yMax = Double.MinValue;

      foreach ( Edge edge in loop )
      {
        IList<XYZ> pts = edge.Tessellate();

        foreach ( XYZ pnt in pts )
        {
          if ( pnt.X < xMin )
          {
            xMin = pnt.X;
          }
          if ( pnt.X > xMax )
          {
            xMax = pnt.X;
          }
          if ( pnt.Y < yMin )
          {
            yMin = pnt.Y;
          }
          if ( pnt.Y > yMax )
          {
            yMax = pnt.Y;
          }
        }
      }
      Point2d p0 = new Point2d( xMin, yMin );
      Point2d p1 = new Point2d( xMax, yMax );
      return (float)p0.DistanceTo( p1 );
    }

    /// <summary>
    /// Returns a list that holds the first face whose normal has a Z close to zero, entered twice;
    /// if no face qualifies, the input list is returned as it is.
    /// </summary>
    List<List<Edge>> GetWallFace( Wall arWall, List<List<Edge>> faces )
    {
      List<List<Edge>> retFaces = new List<List<Edge>>();
      foreach ( List<Edge> face in faces )
      {
        Vector4 norm = GetFaceNormal( face );

        if ( CloseToZero( norm.Z ) )
        {
          retFaces.Add( face );
          retFaces.Add( face );
          return retFaces;
        }
      }

      return faces;
    }

    /// <summary>
    /// Returns the first two tessellated points of the first edge, followed by the first two points
    /// of the first later edge whose direction differs. When every later edge is parallel or
    /// shorter than tolDistance, only two points come back.
    /// </summary>
    List<XYZ> GetNonCoincidentPts( List<Edge> face )
    {
      List<XYZ> pts = new List<XYZ>();

      IList<XYZ> edgePts = face[0].Tessellate();
      XYZ pt0 = edgePts[0];
      XYZ pt1 = edgePts[1];

      Vector4 line1 = new Vector4( (float)(pt1.X - pt0.X), (float)(pt1.Y - pt0.Y), (float)(pt1.Z - pt0.Z) );
      line1.Normalize();
      pts.Add( pt0 );
      pts.Add( pt1 );

      for ( int i = 1; i < face.Count; i++ )
      {
        IList<XYZ> current = face[i].Tessellate();
        pt0 = current[0];
        pt1 = current[1];

        Vector4 line = new Vector4( (float)(pt1.X - pt0.X), (float)(pt1.Y - pt0.Y), (float)(pt1.Z - pt0.Z) );
        if ( line.Length() <= tolDistance ) continue;
        line.Normalize();
        // Directions are compared component by component on unit vectors, each difference checked
        // with CloseToZero.
        if ( !CloseToZero( line1.X - line.X ) || !CloseToZero( line1.Y - line.Y ) ||
          !CloseToZero( line1.Z - line.Z ) )
        {
          pts.Add( pt0 );
          pts.Add( pt1 );
          break;
        }
      }

      return pts;
    }

    /// <summary>
    /// Crosses the directions of the two edges from GetNonCoincidentPts to get a unit normal.
    /// </summary>
    Vector4 GetFaceNormal( List<Edge> face )
    {
      List<XYZ> pts = GetNonCoincidentPts( face );
      if ( pts.Count == 4 )
      {
        XYZ p0 = pts[0];
        XYZ p1 = pts[1];

        Vector4 v0 = new Vector4( (float)p0.X, (float)p0.Y, (float)p0.Z );
        Vector4 v1 = new Vector4( (float)p1.X, (float)p1.Y, (float)p1.Z );
        Vector4 line1 = v1 - v0;

        p0 = pts[2];
        p1 = pts[3];
        v0 = new Vector4( (float)p0.X, (float)p0.Y, (float)p0.Z );
        v1 = new Vector4( (float)p1.X, (float)p1.Y, (float)p1.Z );
        Vector4 line2 = v1 - v0;

        Vector4 norm = line1.CrossProduct( line2 );
        norm.Normalize();

        return norm;
      }
      // With only two points no normal can be formed; returning straight up makes GetWallFace
      // treat the face as horizontal.
      return new Vector4( 0, 0, 1 );
    }

    /// <summary>
    /// Adds a door insert and a window insert for each opening hosted by the wall, using the wall's
    /// current transform to place them in profile coordinates.
    /// </summary>
    void ExportOpenings( Wall hostWall, RenviNix.MXF.Wall wall )
    {
      Matrix4 trans = Compute3DTo2DMatrix();

      ArrayList list = (ArrayList)doorsTable[hostWall.UniqueId];
      if ( list != null )
      {

        foreach ( FamilyInstance door in list )
        {
          if ( door != null )
          {

            Vector4 location = new Vector4( (door.Location as LocationPoint).Point );
            location = trans.Transform( location );
            Point2d doorPoint = new Point2d( location.X, location.Y );
            float doorX = (float)doorPoint.X;

            Door mxfDoor = new Door( document );
            // Dimensions come from the helper, which is given a family parameter and an instance
            // parameter for each.
            mxfDoor.Width = MXFExportHelper.GetOpeningDimensionFromParameters( door,
                BuiltInParameter.ALL_MODEL_FAMILY_WIDTH_PARAM, BuiltInParameter.ALL_MODEL_INSTANCE_WIDTH_PARAM );

            mxfDoor.Height = MXFExportHelper.GetOpeningDimensionFromParameters( door, 
                BuiltInParameter.ALL_MODEL_FAMILY_HEIGHT_PARAM, BuiltInParameter.ALL_MODEL_INSTANCE_HEIGHT_PARAM );

            // A rectangle profile of the opening's size, with corners listed from top-right round
            // to bottom-right: a 0.9 by 2.1 door gives "0.9,2.1 0,2.1 0,0 0.9,0".
            string profile = string.Format( "{0},{1} 0,{2} 0,0 {3},0", mxfDoor.Width, mxfDoor.Height, mxfDoor.Height, mxfDoor.Width );
            mxfDoor.Profile = Utilities.StringToProfile( profile );

            float flipMulti = (hostWall.Flipped) ? -1 : 1;
            // The door point is its centre, and half the width moves it to an edge. Not flipped,
            // centre 3 and width 0.9 give X 2.55. Flipped, 3 becomes 3.45 and is then negated to
            // -3.45, matching the mirrored profile.
            doorX = doorX - (0.5f * mxfDoor.Width * flipMulti);

            Position position = new Position( MXFDoc );
            // Z is 0 here; the door's Y from the transform gives its height in the wall plane.
            position.Origin = new Point3d( doorX * flipMulti, doorPoint.Y, 0 );
            position.XAxis = new Point3d( 1 * flipMulti, 0, 0 );
            position.YAxis = new Point3d( 0, 1 * flipMulti, 0 );
            position.ZAxis = new Point3d( 0, 0, 1 );

            DoorInsert doorInsert = wall.DoorInserts.CreateItem();
            doorInsert.DoorRef = mxfDoor;
            doorInsert.PositionRef = position;
          }
        }
      }

      ArrayList list2 = (ArrayList)windowsTable[hostWall.UniqueId];
      if ( list2 != null )
      {

        foreach ( FamilyInstance window in list2 )
        {
          if ( window != null )
          {

            Vector4 location = new Vector4( (window.Location as LocationPoint).Point );
            location = trans.Transform( location );
            Point2d windowPoint = new Point2d( location.X, location.Y );
            float windowX = (float)windowPoint.X;
            float windowY = (float)windowPoint.Y;

            Window mxfWindow = new Window( document );

            float width = MXFExportHelper.GetOpeningDimensionFromParameters( window,
                BuiltInParameter.ALL_MODEL_FAMILY_WIDTH_PARAM, BuiltInParameter.ALL_MODEL_INSTANCE_WIDTH_PARAM );
            float height = MXFExportHelper.GetOpeningDimensionFromParameters( window, 
                BuiltInParameter.ALL_MODEL_FAMILY_HEIGHT_PARAM, BuiltInParameter.ALL_MODEL_INSTANCE_HEIGHT_PARAM );

            // When only one dimension is known, the other copies it: width 1.2 and height 0 give
            // 1.2 by 1.2.
            if ( width > tolDistance && height < tolDistance )
            {
              height = width;
            }
            else if ( height > tolDistance && width < tolDistance )
            {
              width = height;
            }

            // If both stay under tolDistance, the bounding-box spans in the wall plane are used
            // instead.
            mxfWindow.Width = (width > tolDistance) ? width : GetWindowWidth( window, trans );
            mxfWindow.Height = (height > tolDistance) ? height : GetWindowHeight( window, trans );

            string profile = string.Format( "{0},{1} 0,{2} 0,0 {3},0", mxfWindow.Width, mxfWindow.Height, mxfWindow.Height, mxfWindow.Width );
            mxfWindow.Profile = Utilities.StringToProfile( profile );

            float flipMulti = (hostWall.Flipped) ? -1 : 1;
            windowX = windowX - (0.5f * mxfWindow.Width * flipMulti);

            Position position = new Position( MXFDoc );
            position.Origin = new Point3d( windowX * flipMulti, windowY, 0 );
            position.XAxis = new Point3d( 1 * flipMulti, 0, 0 );
            position.YAxis = new Point3d( 0, 1 * flipMulti, 0 );
            position.ZAxis = new Point3d( 0, 0, 1 );

            WindowInsert windowInsert = wall.WindowInserts.CreateItem();
            windowInsert.WindowRef = mxfWindow;
            windowInsert.PositionRef = position;
          }
        }
      }
    }

    /// <summary>
    /// This is the bounding box span along the wall-plane X axis. It uses the active view's box,
    /// else the model box when the window is not visible in that view.
    /// </summary>
    float GetWindowWidth( FamilyInstance window, Matrix4 trans )
    {
      // trans includes the scale, so the returned span is in metres.
      BoundingBoxXYZ box = window.get_BoundingBox( m_commandData.Application.ActiveUIDocument.Document.ActiveView ) ?? window.get_BoundingBox( null );
      Vector4 mins = new Vector4( box.Min );
      mins = trans.Transform( mins );
      Vector4 maxs = new Vector4( box.Max );
      maxs = trans.Transform( maxs );

      return maxs.X - mins.X;
    }

    float GetWindowHeight( FamilyInstance window, Matrix4 trans )
    {
      BoundingBoxXYZ box = window.get_BoundingBox( m_commandData.Application.ActiveUIDocument.Document.ActiveView ) ?? window.get_BoundingBox( null );
      Vector4 mins = new Vector4( box.Min );
      mins = trans.Transform( mins );
      Vector4 maxs = new Vector4( box.Max );
      maxs = trans.Transform( maxs );

      return maxs.Y - mins.Y;
    }

    /// <summary>
    /// Returns the first non-template plan view whose generating level has the same id as the
    /// element's level, or null when none does.
    /// </summary>
    static ViewPlan GetPlanform2DView( Element door )
    {
      var q = from elem in new FilteredElementCollector( door.Document ).OfClass( typeof( ViewPlan ) ).ToElements()
              let viewPlan = elem as ViewPlan
              where viewPlan != null && !viewPlan.IsTemplate && viewPlan.GenLevel.Id.IntegerValue == door.LevelId.IntegerValue
              select viewPlan;

      if ( q.Count() > 0 )
      {
        return q.First();
      }
      return null;
    }


    /// <summary>
    /// For a footprint roof, finds the thickest Structure layer and sums the raw widths of the
    /// layers listed before it into coreOffset. It returns the material of the first layer that has
    /// one. Other roofs give null with an offset of 0. Example: widths 0.1, 0.05, 0.5 (Structure)
    /// and 0.05 give coreOffset 0.15.
    /// </summary>
    Autodesk.Revit.DB.Material GetExteriorMaterial( Element roof, out float coreOffset )
    {
      coreOffset = 0;
      Autodesk.Revit.DB.Material desiredMaterial = null;

      FootPrintRoof footprintRoof = roof as FootPrintRoof;
      if ( footprintRoof != null )
      {
        int idx = 0;
        double largestThickness = 0;
        int i = 0;
        foreach ( CompoundStructureLayer layer in footprintRoof.RoofType.GetCompoundStructure().GetLayers() )
        {
          double thickness = layer.Width;
          if ( thickness > largestThickness && layer.Function == MaterialFunctionAssignment.Structure )
          {
            largestThickness = thickness;
            idx = i;
          }
          ++i;

        }

        // Compute Offset from exterior to core
        i = 0;
        // i advances only while it is below idx, so exactly the layers before the core index are
        // summed.
        foreach ( CompoundStructureLayer layer in footprintRoof.RoofType.GetCompoundStructure().GetLayers() )
        {
          if ( i < idx )
          {
            coreOffset += (float)layer.Width;
            ++i;
          }
        }

        foreach ( CompoundStructureLayer layer in footprintRoof.RoofType.GetCompoundStructure().GetLayers() )
        {
          Autodesk.Revit.DB.Material material = m_doc.GetElement( layer.MaterialId ) as Autodesk.Revit.DB.Material;
          if ( material != null )
          {
            return material;
          }
        }
      }

      return desiredMaterial;

    }


    /// <summary>
    /// Exports each roof or soffit instance on this level as roof surfaces, one surface per
    /// qualifying planar face, with points in metres and Z relative to the level.
    /// </summary>
    void ExportRoofs( Level level )
    {
      foreach ( Element roof in GetRoofsElements() )
      {
        try
        {
          Level roofLevel = (roof.Document.GetElement( roof.LevelId ) as Level);
          if ( roofLevel != null && roofLevel.Name == level.Name )
          {
            float coreOffset;
            // A null material switches the face selection below to the half-of-faces rule; a found
            // material limits export to faces carrying it.
            Autodesk.Revit.DB.Material exteriorMaterial = GetExteriorMaterial( roof, out coreOffset );
            // Option setup for detailed mesh (not filtered to ExteriorShell) to workaround (null faces)
            Options options = new Options();
            options.DetailLevel = ViewDetailLevel.Fine;
            foreach ( GeometryObject geomObj in roof.get_Geometry( options ) )
            {
              Solid solid = geomObj as Solid;
              // Non-solid geometry and empty solids are passed over.
              if ( null == solid || solid.Faces.Size == 0 )
              {
                continue;
              }

              {
                // Filter out down facing faces from this solid. That will be the underside of the roof which we do not want to export.
                FaceArray myFaceArray = new FaceArray();
                if ( null == exteriorMaterial )
                {
                  // If we couldn't find the material for the exterior, just pick the upper half of the longest vertical range to be the skin.
                  FaceArray verticalFaces = new FaceArray();
                  foreach ( Face face in solid.Faces )
                  {
                    if ( face is PlanarFace )
                    {
                      PlanarFace pf = face as PlanarFace;
                      if ( !CloseToZero( pf.FaceNormal.Z ) )
                      {
                        verticalFaces.Append( face );
                      }
                    }
                  }

                  // Example: six non-horizontal planar faces give count 3, so the faces at
                  // positions 3, 4 and 5 are kept; with five, count is 2 and the last three are
                  // kept.
                  int count = verticalFaces.Size / 2;
                  int index = 0;
                  foreach ( Face face in verticalFaces )
                  {
                    if ( index >= count )
                    {
                      // Face could be null, which is fine.
                      myFaceArray.Append( face );
                    }
                    ++index;
                  }
                }
                else
                {
                  // When a material was found, every face of the solid is considered and the
                  // material test below does the filtering.
                  myFaceArray = solid.Faces;
                }

                // Handle only planar faces
                PlanarFace firstFace = null;
                foreach ( Face face in myFaceArray )
                {
                  if ( face is PlanarFace )
                  {
                    // Without a material, every planar face in the chosen set passes; with one,
                    // the face must carry that material's id.
                    if ( null == exteriorMaterial || (null != exteriorMaterial && face.MaterialElementId != null && face.MaterialElementId == exteriorMaterial.Id) )
                    {
                      PlanarFace currFace = face as PlanarFace;

                      if ( null == firstFace )
                      {
                        // The first qualifying face's normal is used for the core offset of every
                        // surface from this solid.
                        firstFace = currFace;
                      }

                      RenviNix.MXF.Surface surface = MXFBuilding.Roofs.CreateItem();
                      surface.VerticalOffset = 0;
                      // Points from all loops of the face go into one list, and a point already
                      // present is not added again.
                      List<Point3d> pts = new List<Point3d>();
                      foreach ( EdgeArray edgeArray in face.EdgeLoops )
                      {
                        // Revit API sometimes generate a face loop with extra points. 
                        // Mxf view takes the 1st & 2nd point. So let's swap them here.
                        // This fixed the incorrect results on mxfview on some non-planar roofs such as a gable roof.
                        int idx = 0;
                        bool edgedone = false;
                        foreach ( Edge edge in edgeArray )
                        {
                          IList<XYZ> pointList = edge.Tessellate();
                          foreach ( XYZ pt in pointList )
                          {
                            Point3d pp = new Point3d( pt.X, pt.Y, pt.Z );
                            // idx counts edges within the loop; when a point of the second edge
                            // equals the first stored point, the first two entries are swapped
                            // once the loop ends.
                            if ( idx == 1 && pts[0] == pp )
                            {
                              edgedone = true;
                            }
                            if ( !pts.Contains( pp ) )
                            {
                              pts.Add( pp );
                            }
                          }
                          ++idx;
                        }
                        if ( edgedone )
                        {
                          Point3d temp = new Point3d( pts[0] );
                          pts[0] = new Point3d( pts[1] );
                          pts[1] = new Point3d( temp );
                        }
                      }

                      foreach ( Point3d pt in pts )
                      {
                        {
                          // Points are lowered by the Z part of coreOffset along the face normal,
                          // so the surface sits at the core rather than the outer skin. The offset
                          // is in feet and is applied before scaling. Z is made relative to the
                          // level, which the building already carries.
                          double offset = (firstFace.FaceNormal.Normalize() * coreOffset).Z;
                          surface.Polygon.AddItem( new Point3d( pt.X * m_scaleFactor, pt.Y * m_scaleFactor, (pt.Z - offset - level.Elevation) * m_scaleFactor ) );
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
        catch ( Exception ex )
        {
          ErrorMsg( ex.Message );
        }
      }

    }

    /// <summary>
    /// True only for values strictly between -0.000001 and 0.000001, a much tighter bound than
    /// tolDistance.
    /// </summary>
    bool CloseToZero( double value )
    {
      double smallestValue = 0.000001;
      bool isClose = false;

      if ( value > -smallestValue && value < smallestValue )
      {
        isClose = true;
      }

      return isClose;
    }

    /// <summary>
    /// All walls in the model, regardless of level; ExportWalls filters them by level.
    /// </summary>
    IList<Element> GetAllWalls()
    {
      return (new FilteredElementCollector( m_doc ).OfClass( typeof( Wall ) ).ToElements());
    }
    IList<Element> GetAllFloors()
    {
      return (new FilteredElementCollector( m_doc ).OfClass( typeof( Floor ) ).ToElements());
    }
    /// <summary>
    /// Family instances whose structural type is Column, or whose category name, compared as a
    /// string, is "Columns".
    /// </summary>
    IList<Element> GetAllPosts()
    {
      return (new FilteredElementCollector( m_doc )
          .OfClass( typeof( FamilyInstance ) ).ToElements()
          .Where( fi => ((FamilyInstance)fi).StructuralType == StructuralType.Column ||
                    fi.Category.Name == "Columns" ).ToList());
    }

    /// <summary>
    /// Family instances whose structural type is Beam, on any level.
    /// </summary>
    IList<Element> GetAllBeams()
    {
      return (new FilteredElementCollector( m_doc )
          .OfClass( typeof( FamilyInstance ) ).ToElements()
          .Where( fi => ((FamilyInstance)fi).StructuralType == StructuralType.Beam ).ToList());
    }

    /// <summary>
    /// Every element of class RoofBase in the active document.
    /// </summary>
    IList<Element> GetAllRoofs()
    {
      FilteredElementCollector filteredElementCollector =
              new FilteredElementCollector( m_commandData.Application.ActiveUIDocument.Document );
      IList<Element> lstRoofs = filteredElementCollector
              .OfClass( typeof( RoofBase ) )
              .ToElements();
      return (lstRoofs);
    }

    /// <summary>
    /// Roof and roof soffit instances; the inverted class filter drops their types, so only placed
    /// elements are returned.
    /// </summary>
    IList<Element> GetRoofsElements()
    {
      // filter elements of the roof or roof soffit categories:
      ElementCategoryFilter filterRoofsCategory = new ElementCategoryFilter( BuiltInCategory.OST_Roofs );
      ElementCategoryFilter filterRoofsSoffitCategory = new ElementCategoryFilter( BuiltInCategory.OST_RoofSoffit );
      LogicalOrFilter roofOrSoffitCategoryFilter = new LogicalOrFilter( filterRoofsCategory, filterRoofsSoffitCategory );

      // exclude element types, keeping only the roof instances:
      ElementClassFilter notElementTypeFilter = new ElementClassFilter( typeof( ElementType ), true );
      LogicalAndFilter roofInstancesFilter = new LogicalAndFilter( roofOrSoffitCategoryFilter, notElementTypeFilter );

      // return Roofs elements:
      IList<Element> roofsElements = new FilteredElementCollector( m_doc ).WherePasses( roofInstancesFilter ).ToElements();
      return (roofsElements);
    }

    /// <summary>
    /// Family instances of the given category, found by joining a class filter and a category
    /// filter with a logical and.
    /// </summary>
    IList<Element> GetAllStandardFamilyInstancesForACategory( BuiltInCategory bic )
    {
      // ElementClassFilter to Filter all FamilyInstances in the document:
      ElementClassFilter famInstanceFilter = new ElementClassFilter( typeof( FamilyInstance ) );

      // filter to get a specific category's family instances:
      ElementCategoryFilter filtercategory = new ElementCategoryFilter( bic );

      // instance filter to filter specified category's standard family instances:
      LogicalAndFilter specificTypeFilter = new LogicalAndFilter( famInstanceFilter, filtercategory );

      IList<Element> familyInstancesForACategory = new FilteredElementCollector( m_doc )
          .WherePasses( specificTypeFilter ).ToElements();
      return (familyInstancesForACategory);
    }

    /// <summary>
    /// Modal boxes: each call blocks until it is dismissed, so ErrorMsg inside the per-element
    /// loops pauses the export once for each failing element.
    /// </summary>
    static void InfoMsg( string msg )
    {
      MessageBox.Show( msg, "MXF Export", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
    }

    static void ErrorMsg( string msg )
    {
      MessageBox.Show( msg, "MXF Export", MessageBoxButtons.OK, MessageBoxIcon.Error );
    }


    /// <summary>
    /// Builds one skin at depth 0 with the full wall width, following the same steps CreateSkin
    /// takes for a single layer.
    /// </summary>
    void TestCreateWallSkin( Wall arWall, RenviNix.MXF.Wall mxfWall, List<Point2d> profile )
    {
      if ( arWall != null )
      {
        float coreDepth = 0;

        float thickness = (float)arWall.Width;

        Skin wallSkin = mxfWall.Skins.CreateItem();

        foreach ( Point2d pnt in profile )
        {
          wallSkin.FrontFace.Polygon.AddItem( pnt );
          wallSkin.BackFace.Polygon.AddItem( pnt );
        }

        SetFacePoints( ref wallSkin );

        wallSkin.FrontFace.Z = coreDepth;
        wallSkin.Thickness = thickness * m_scaleFactor;
        coreDepth += wallSkin.Thickness;
        wallSkin.BackFace.Z = coreDepth;

      }
    }

    /// <summary>
    /// Fills one building with 20000 identical walls from TestExportWalls, each 20 units long along
    /// X and 2 units apart in Y, and writes the file only if walls were created.
    /// </summary>
    public void TestCreateWalls( string jobName )
    {
      try
      {
        MXFDoc = MXFFactory.CreateDocument();
        MXFDoc.BatchName = "batch name";

        MXFBuilding = MXFDoc.Buildings.CreateItem();
        MXFBuilding.JobName = jobName;
        MXFBuilding.Name = "name";

        for ( int i =0; i < 20000; i++ )
        {
          XYZ start = new XYZ( 0, i*2, 0 );
          XYZ end = new XYZ( 20, i*2, 0 );
          TestExportWalls( start, end );

        }

        string fileName = jobName + ".mxf";
        if ( MXFBuilding.Walls.GetItemCount() > 0 )
        {
          MXFFactory.WriteDocumentToFile( fileName, MXFDoc, true, WriteEncrypted );
        }
      }
      catch ( Exception ex )
      {
        ErrorMsg( ex.Message );
      }
      TraceFile.Close();
    }

    /// <summary>
    /// Places a wall between two given points with a fixed 20 by 8 rectangle profile and a single
    /// 0.5 ft skin, without reading any model geometry.
    /// </summary>
    private void TestExportWalls( XYZ startPt, XYZ endPt )
    {
      XYZ start = startPt * m_scaleFactor;
      XYZ end = endPt * m_scaleFactor;
      float wallThickness = 0.5f * m_scaleFactor;

      Vector4 xAxis = new Vector4( end - start );
      xAxis.Normalize();
      Vector4 zAxis = Vector4.CrossProduct( xAxis, new Vector4( new XYZ( 0, 0, 1 ) ) );
      zAxis.Normalize();
      zAxis *= -1;
      Vector4 yAxis = Vector4.CrossProduct( xAxis, zAxis );
      yAxis.Normalize();
      // Unlike in ExportWalls, yAxis is negated once more here; for a wall along +X it ends as
      // (0,0,-1).
      yAxis *= -1;

      Point3d origin = new Point3d( start.X, start.Y, start.Z );
      XYZ revitOrigin = new XYZ( origin.X, origin.Y, origin.Z );
      XYZ xAxisPoint = revitOrigin + new XYZ( xAxis.X, xAxis.Y, xAxis.Z );
      XYZ yAxisPoint = revitOrigin + new XYZ( yAxis.X, yAxis.Y, yAxis.Z );
      XYZ zAxisPoint = revitOrigin + new XYZ( zAxis.X, zAxis.Y, zAxis.Z );

      RenviNix.MXF.Wall mxfWall = MXFDoc.Walls.CreateItem();

      BuildingWall bldgWall = MXFBuilding.Walls.CreateItem();
      bldgWall.WallRef = mxfWall;

      List<Point2d> profile = new List<Point2d>();

      // A fixed profile in the order top-left, bottom-left, bottom-right, top-right; its values
      // are not scaled.
      profile.Add( new Point2d( 0, 8 ) );
      profile.Add( new Point2d( 0, 0 ) );
      profile.Add( new Point2d( 20, 0 ) );
      profile.Add( new Point2d( 20, 8 ) );

      Skin wallSkin = mxfWall.Skins.CreateItem();

      foreach ( Point2d pnt in profile )
      {
        wallSkin.FrontFace.Polygon.AddItem( pnt );
        wallSkin.BackFace.Polygon.AddItem( pnt );
      }

      SetFacePoints( ref wallSkin );

      wallSkin.FrontFace.Z = 0;
      wallSkin.Thickness = wallThickness;
      // The front face is at 0, so the back face sits at exactly the skin thickness.
      wallSkin.BackFace.Z = wallSkin.Thickness;


      bldgWall.Position.Origin = new Point3d( origin );
      bldgWall.Position.XAxis = new Point3d( xAxisPoint.X, xAxisPoint.Y, xAxisPoint.Z );
      bldgWall.Position.YAxis = new Point3d( yAxisPoint.X, yAxisPoint.Y, yAxisPoint.Z );
      bldgWall.Position.ZAxis = new Point3d( zAxisPoint.X, zAxisPoint.Y, zAxisPoint.Z );

      bldgWall.WallRef.OverallThickness = wallThickness;
      bldgWall.WallRef.Type = "Internal Load Bearing";
    }

    /// <summary>
    /// Appends a polyline command to a fixed text file, with one quoted "x,y" line per profile
    /// point and a closing empty string.
    /// </summary>
    void TestWriteProfile( List<Point2d> profile )
    {
      StreamWriter sw = File.AppendText( "c:\\junk.lsp" );
      sw.WriteLine( "(command \"pline\" " );
      foreach ( Point2d pt in profile )
      {
        sw.WriteLine( "\"" + pt.X + "," + pt.Y + "\" " );
      }
      sw.WriteLine( "\"\")" );
      sw.Close();
    }

    /// <summary>
    /// Appends, for each face, a layer command naming a layer after the face index and a 3D
    /// polyline command listing every tessellated edge point in model units.
    /// </summary>
    void TestWriteFaces( List<List<Edge>> faces )
    {
      StreamWriter sw = File.AppendText( "c:\\jpb.lsp" );
      int faceId = 0;
      foreach ( List<Edge> face in faces )
      {
        sw.WriteLine( "(command \"layer\" \"m\" \"test" + faceId + "\" \"\")" );
        sw.WriteLine( "(command \"3dpoly\" " );
        foreach ( Edge edge in face )
        {
          IList<XYZ> pts = edge.Tessellate();

          for ( int k = 0; k < pts.Count; k++ )
          {
            XYZ pt = pts[k];
            sw.WriteLine( "\"" + pt.X + "," + pt.Y + "," + pt.Z + "\" " );
          }
        }
        faceId++;
        sw.WriteLine( "\"\")" );
      }
      sw.Close();
    }
  }
}
