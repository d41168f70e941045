using RenviNix.Geometry;
using RenviNix.MXF;
using RenviNix.MXF.MXFEnums;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace MXFExport
{
  /// <summary>
  /// Frame and opening helpers of the export. Model lengths are in feet; what reaches the exchange
  /// document is in metres.
  /// </summary>
  public static class MXFExportHelper
  {
    const float m_scaleFactor = 0.3048f;

    /// <summary>
    /// Collects the solids of the geometry and the extents of their edge points, in the geometry's
    /// own units. Returns false when the geometry holds no solid.
    /// </summary>
    public static bool GetGeometryInfo( Autodesk.Revit.DB.Document doc, GeometryElement geometry, ref List<Solid> solids, out XYZ min, out XYZ max )
    {
      foreach ( GeometryObject geomObject in geometry )
      {
        Solid solid = geomObject as Solid;
        if ( solid != null && solid.Faces.Size > 0 )
        {
          solids.Add( solid );
        }
      }
      GetExtents( solids, out min, out max );
      return min != null;
    }

    static void GetExtents( IEnumerable<Solid> solids, out XYZ min, out XYZ max )
    {
      min = max = null;
      foreach ( Solid solid in solids )
      {
        foreach ( Edge edge in solid.Edges )
        {
          foreach ( XYZ pt in edge.Tessellate() )
          {
            min = (min == null) ? pt : new XYZ( System.Math.Min( min.X, pt.X ), System.Math.Min( min.Y, pt.Y ), System.Math.Min( min.Z, pt.Z ) );
            max = (max == null) ? pt : new XYZ( System.Math.Max( max.X, pt.X ), System.Math.Max( max.Y, pt.Y ), System.Math.Max( max.Z, pt.Z ) );
          }
        }
      }
    }

    /// <summary>
    /// Places the frame at the world point of the instance's local max corner (given in metres),
    /// relative to the level elevation (metres), with the instance's own axes.
    /// </summary>
    public static void CreateFramePosition( FamilyInstance instance, ref BuildingFrame buildingFrame, ref RenviNix.MXF.Document mxfDocument, XYZ max, double levelElevation )
    {
      Transform transform = instance.GetTransform();
      XYZ origin = transform.Origin * m_scaleFactor + transform.OfVector( max );

      Position position = new Position( mxfDocument );
      position.Origin = new Point3d( origin.X, origin.Y, origin.Z - levelElevation );
      position.XAxis = ToPoint( transform.BasisX );
      position.YAxis = ToPoint( transform.BasisY );
      position.ZAxis = ToPoint( transform.BasisZ );
      buildingFrame.PositionRef = position;
    }

    /// <summary>
    /// Adds one member per solid, its local extents in metres measured from the frame's max corner.
    /// </summary>
    public static void CreateFrameParts( Autodesk.Revit.DB.Document doc, ref RenviNix.MXF.Frame frame, WoodMemberType memberType, string familyFilter, bool isLoadBearing, XYZ max, List<Solid> solids )
    {
      foreach ( Solid solid in solids )
      {
        XYZ solidMin, solidMax;
        GetExtents( new[] { solid }, out solidMin, out solidMax );

        FrameMember member = frame.Members.CreateItem();
        member.Type = memberType;
        member.Name = familyFilter;
        member.LoadBearing = isLoadBearing;
        member.Min = ToPoint( solidMin * m_scaleFactor - max );
        member.Max = ToPoint( solidMax * m_scaleFactor - max );
      }
    }

    /// <summary>
    /// The type's parameter, else the instance's own, in metres; 0 when neither is there.
    /// </summary>
    public static float GetOpeningDimensionFromParameters( FamilyInstance instance, BuiltInParameter typeParam, BuiltInParameter instanceParam )
    {
      Parameter param = instance.Symbol.get_Parameter( typeParam ) ?? instance.get_Parameter( instanceParam );
      return (param == null) ? 0 : (float)(param.AsDouble() * m_scaleFactor);
    }

    static Point3d ToPoint( XYZ xyz )
    {
      return new Point3d( xyz.X, xyz.Y, xyz.Z );
    }
  }
}
