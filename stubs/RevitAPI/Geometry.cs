// Stand-in for the Revit host API (RevitAPI.dll): solids of planar faces, their edges and loops,
// curves, and the extrusion that builds a solid from closed loops.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum ViewDetailLevel { Coarse, Medium, Fine }

  public class Options
  {
    public ViewDetailLevel DetailLevel { get; set; }
    public bool ComputeReferences { get; set; }
  }

  public class BoundingBoxXYZ
  {
    public XYZ Min { get; set; }
    public XYZ Max { get; set; }
  }

  public abstract class GeometryObject
  {
  }

  public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
  {
    private readonly List<GeometryObject> m_objects;

    internal GeometryElement(IEnumerable<GeometryObject> objects) { m_objects = objects.ToList(); }

    public GeometryElement GetTransformed(Transform transform)
    {
      return new GeometryElement(m_objects.Select(o => o is Solid ? ((Solid)o).Transformed(transform) : o));
    }

    public IEnumerator<GeometryObject> GetEnumerator() { return m_objects.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class ObjectArray<T> : IEnumerable<T>
  {
    private readonly List<T> m_items = new List<T>();

    public int Size { get { return m_items.Count; } }
    public T this[int index] { get { return m_items[index]; } }
    public void Append(T item) { m_items.Add(item); }

    public IEnumerator<T> GetEnumerator() { return m_items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class EdgeArray : ObjectArray<Edge> { }
  public class EdgeArrayArray : ObjectArray<EdgeArray> { }
  public class FaceArray : ObjectArray<Face> { }

  public class Edge : GeometryObject
  {
    private readonly XYZ m_start;
    private readonly XYZ m_end;

    internal Edge(XYZ start, XYZ end)
    {
      m_start = start;
      m_end = end;
    }

    /// <summary>
    /// A straight edge tessellates into its two end points, in the direction of its loop.
    /// </summary>
    public IList<XYZ> Tessellate() { return new List<XYZ> { m_start, m_end }; }

    internal Edge Transformed(Transform transform) { return new Edge(transform.OfPoint(m_start), transform.OfPoint(m_end)); }
  }

  public class Face : GeometryObject
  {
    public EdgeArrayArray EdgeLoops { get; } = new EdgeArrayArray();
    public ElementId MaterialElementId { get; set; } = ElementId.InvalidElementId;
  }

  public class PlanarFace : Face
  {
    /// <summary>
    /// The outward normal, from the winding of the first loop (Newell's method).
    /// </summary>
    public XYZ FaceNormal
    {
      get
      {
        XYZ normal = XYZ.Zero;
        foreach (Edge edge in EdgeLoops[0])
        {
          IList<XYZ> p = edge.Tessellate();
          normal += p[0].CrossProduct(p[1]);
        }
        return normal.Normalize();
      }
    }

    internal static PlanarFace FromPoints(IEnumerable<IList<XYZ>> loops)
    {
      PlanarFace face = new PlanarFace();
      foreach (IList<XYZ> points in loops)
      {
        EdgeArray loop = new EdgeArray();
        for (int i = 0; i < points.Count; i++)
        {
          loop.Append(new Edge(points[i], points[(i + 1) % points.Count]));
        }
        face.EdgeLoops.Append(loop);
      }
      return face;
    }

    internal PlanarFace Transformed(Transform transform)
    {
      PlanarFace face = FromPoints(EdgeLoops.Select(l => l.Select(e => transform.OfPoint(e.Tessellate()[0])).ToList()));
      face.MaterialElementId = MaterialElementId;
      return face;
    }
  }

  public class Solid : GeometryObject
  {
    internal Solid(IEnumerable<PlanarFace> faces)
    {
      foreach (PlanarFace face in faces)
      {
        Faces.Append(face);
      }
    }

    public FaceArray Faces { get; } = new FaceArray();

    /// <summary>
    /// Each edge once, though two faces bound it.
    /// </summary>
    public EdgeArray Edges
    {
      get
      {
        EdgeArray edges = new EdgeArray();
        HashSet<string> seen = new HashSet<string>();
        foreach (Edge edge in Faces.SelectMany(f => f.EdgeLoops.SelectMany(l => l)))
        {
          IList<XYZ> p = edge.Tessellate();
          string a = Key(p[0]), b = Key(p[1]);
          if (seen.Add(string.CompareOrdinal(a, b) < 0 ? a + b : b + a))
          {
            edges.Append(edge);
          }
        }
        return edges;
      }
    }

    private static string Key(XYZ p) { return p.X.ToString("R") + ";" + p.Y.ToString("R") + ";" + p.Z.ToString("R") + "|"; }

    internal Solid Transformed(Transform transform) { return new Solid(Faces.Cast<PlanarFace>().Select(f => f.Transformed(transform))); }
  }

  public abstract class Curve
  {
    public abstract XYZ GetEndPoint(int index);
  }

  public class Line : Curve
  {
    private XYZ m_start;
    private XYZ m_end;

    /// <summary>
    /// Any two points are accepted here, even equal ones; Revit throws for a line shorter than its
    /// short-curve tolerance.
    /// </summary>
    public static Line CreateBound(XYZ start, XYZ end) { return new Line { m_start = start, m_end = end }; }

    public override XYZ GetEndPoint(int index) { return index == 0 ? m_start : m_end; }
  }

  public class CurveLoop : IEnumerable<Curve>
  {
    private List<Curve> m_curves;

    /// <summary>
    /// The curves are copied without Revit's check that they join end to end, which makes Revit
    /// throw on a broken loop.
    /// </summary>
    public static CurveLoop Create(IList<Curve> curves) { return new CurveLoop { m_curves = curves.ToList() }; }

    public IEnumerator<Curve> GetEnumerator() { return m_curves.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public static class GeometryCreationUtilities
  {
    /// <summary>
    /// Sweeps planar loops (the first the outline, the rest holes) along a direction. The faces are
    /// the base face first, then the end face, then one side face per curve, all facing outward.
    /// </summary>
    public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
    {
      XYZ offset = extrusionDir.Normalize() * extrusionDist;
      // Only the start point of each curve is kept, so every curve counts as straight; Revit
      // sweeps arcs and splines as true curves.
      List<List<XYZ>> loops = profileLoops.Select(l => l.Select(c => c.GetEndPoint(0)).ToList()).ToList();
      PlanarFace probe = PlanarFace.FromPoints(loops.Take(1));
      if (probe.FaceNormal.DotProduct(offset) > 0)
      {
        // The base face must face away from the sweep.
        loops.ForEach(l => l.Reverse());
      }

      List<PlanarFace> faces = new List<PlanarFace>();
      faces.Add(PlanarFace.FromPoints(loops));
      faces.Add(PlanarFace.FromPoints(loops.Select(l => Enumerable.Reverse(l).Select(p => p + offset).ToList())));
      foreach (List<XYZ> loop in loops)
      {
        for (int i = 0; i < loop.Count; i++)
        {
          XYZ a = loop[i], b = loop[(i + 1) % loop.Count];
          faces.Add(PlanarFace.FromPoints(new[] { new List<XYZ> { b, a, a + offset, b + offset } }));
        }
      }
      return new Solid(faces);
    }
  }

  /// <summary>
  /// Points at one face of an element's geometry.
  /// </summary>
  public class Reference
  {
    internal Reference(ElementId elementId, Face face)
    {
      ElementId = elementId;
      Face = face;
    }

    public ElementId ElementId { get; private set; }
    internal Face Face { get; private set; }
  }

  public static class HostObjectUtils
  {
    /// <summary>
    /// The faces of the host's solids that face straight down.
    /// </summary>
    public static IList<Reference> GetBottomFaces(HostObject hostObject)
    {
      return hostObject.Geometry.OfType<Solid>().SelectMany(s => s.Faces.OfType<PlanarFace>())
        .Where(f => f.FaceNormal.Z < -0.999999).Select(f => new Reference(hostObject.Id, f)).ToList();
    }
  }
}
