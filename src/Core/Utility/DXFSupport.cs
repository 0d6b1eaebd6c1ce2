namespace IXRARIX.Core.Utility
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using IXRARIX.Core.Geometry;
  using IXRARIX.Core.Interfaces;

  /// <summary>
  /// Depending on platform and DXF library to be used, this abstract is the base for the concrete used by the application and
  /// tests to include reading DXF files according to the definition how they are meant to be read into or out of various structures.
  /// </summary>
  public abstract class DXFSupport
  {
    /// <summary>
    /// Only one backend is held for the whole process; calling SetInstance again replaces it.
    /// </summary>
    private static DXFSupport mInstance;

    /// <summary>
    /// Initializes a new instance of the <see cref="DXFSupport" /> class.
    /// </summary>
    protected DXFSupport()
    {
    }

    public class CadFileInformation
    {
      public string LayerName;
      public int pointCount;
      public int lineCount;
      public int polyLineCount;
      public int circleCount;
      public int ellipseCount;
      public int arcCount;
      public int solidCount;
      public int closedPolyLineCount;
     
      public CadFileInformation (string layerName)
      {
        LayerName = layerName;
        pointCount = 0;
        lineCount = 0;
        polyLineCount = 0;
        circleCount = 0;
        ellipseCount = 0;
        arcCount = 0;
        solidCount = 0;
        closedPolyLineCount = 0;        
      }

      /// <summary>
      /// A layer is empty only when every entity count is zero.
      /// </summary>
      public bool IsEmpty => pointCount + lineCount + polyLineCount + circleCount + ellipseCount + arcCount + solidCount + closedPolyLineCount == 0;        
    }

    /// <summary>
    /// retrieves a polygon list from cad file contains circles, arcs, and closed poly lines
    /// </summary>
    /// <param name="fileName">fileName</param>
    /// <param name="scale">what size to scale it by</param>
    /// <returns>list of 3d polygons</returns>
    public abstract List<Polygon3D> ReadCADFilePolygons(string fileName, double scale, int segmentCount);
    
    /// <summary>
    /// retrieves a polygon list from cad file contains closed poly lines with window layer
    /// </summary>
    /// <param name="fileName">fileName</param>
    /// <param name="scale">what size to scale it by</param>
    /// <returns>list of 3d polygons</returns>
    public abstract List<Polygon3D> ReadCADClosedPolylines(string filename, double scale);

    /// <summary>
    /// retrieves a lines list from cad file contains lines and polylines.
    /// </summary>
    /// <param name="fileName">fileName</param>
    /// <param name="onlyIsolated">plines are to be filtered from the lines list</param>
    /// <param name="scale">what size to scale it by</param>
    /// <returns>list of 3d lines</returns>
    public abstract List<Line3D> ReadCADFileLines(string fileName, bool onlyIsolated, double scale);

    /// <summary>
    /// retrieves a points list from cad file
    /// </summary>
    /// <param name="fileName">fileName</param>
    /// <param name="scale">size to scale by</param>
    /// <returns>list of 3d points</returns>
    public abstract List<Point3D> ReadCADFilePoints(string fileName, double scale);

    public abstract void GetCadFileCounts(string fileName, out List<CadFileInformation> layers, out Point3D minCoordinate, out Point3D maxCoordinate);

    public abstract void GetCadObjects(string fileName, bool importPoints, out List<Tuple<Point3D, string>> points, bool importLines, out List<Tuple<Line3D, string>> lines, bool importPolyLines, out List<Tuple<Line3D, string>> polylines, bool importCircles, out List<Tuple<Polygon3D, string>> circles, bool importEllipses, out List<Tuple<Polygon3D, string>> ellipses, bool importArcs, out List<Tuple<Line3D, string>> arcs, bool importSolids, out List<Tuple<Polygon3D, string>> solids, bool importClosedPolygons, out List<Tuple<Polygon3D, string>> closedPolylines, List<string> layers, int segmentCount);

    public abstract void GetCadObjects(string fileName, bool importColumnPoints, out List<Tuple<Point3D, string>> columns, bool importPilePoints, out List<Tuple<Point3D, string>> piles, bool importVertices, out List<Tuple<Point3D, string>> vertices, bool importWallLines, out List<Tuple<Line3D, string>> wallLines, bool importGradeBeamLines, out List<Tuple<Line3D, string>> gradeBeamLines, bool importWallArcs, out List<Tuple<Line3D, string>> arcWalls, bool importGradeBeamArcs, out List<Tuple<Line3D, string>> arcGradeBeams, bool importSlabCircles, out List<Tuple<Polygon3D, string>> circleSlabs, bool importSlabEllipse, out List<Tuple<Polygon3D, string>> ellipseSlabs, bool importSlabPolylines, out List<Tuple<Polygon3D, string>> closedPolySlabs, bool importSlabSolids, out List<Tuple<Polygon3D, string>> solidSlabs, List<string> layers, int segmentCount);

    /// <summary>
    /// Caches the singleton instance of the selected backend to be held
    /// underneath this class.
    /// </summary>
    /// <param name="instance">Instance of the selected singleton</param>
    public static void SetInstance(DXFSupport instance)
    {
      Debugging.AssertObject(instance, "instance sent to DXFSupport");
      // The instance has to be set before Instance is read, usually at start-up.
      mInstance = instance;
    }

    /// <summary>
    /// Gets the singleton instance, once set.
    /// </summary>
    public static DXFSupport Instance
    {
      get
      {
        if (mInstance == null)
        {
          // Reading before SetInstance fails the check, and null is returned if execution
          // continues.
          Debugging.CheckCondition(false);
        }

        return mInstance;
      }
    }

    /// <summary>
    /// write a cad file
    /// </summary>
    /// <param name="fileName">name of file</param>
    /// <param name="polygons">polygons</param>
    /// <param name="polygonLayerName">layer name</param>
    /// <param name="lines">lines</param>
    /// <param name="lineLayerName">line layer name</param>
    /// <param name="points">points</param>
    /// <param name="pointLayerName">point layer name</param>
    public abstract void WriteCADFile(string fileName, List<IPolygon3D> polygons, string polygonLayerName, List<ILine3D> lines, string lineLayerName, List<IPoint3D> points, string pointLayerName);

    /// <summary>
    /// write a cad file
    /// </summary>
    /// <param name="fileName">name of file</param>
    /// <param name="points">points</param>
    /// <param name="pointLayerName">point layer name</param>
    /// <param name="points1">points</param>
    /// <param name="point1LayerName">point1 layer name</param>
    /// <param name="points2">points</param>
    /// <param name="point2LayerName">point2 layer name</param>
    /// <param name="lines">lines</param>
    /// <param name="lineLayerName">line layer name</param>
    /// <param name="lines1">lines1</param>
    /// <param name="lineLayerName1">line layer name 1</param>
    /// <param name="polygons">polygons</param>
    /// <param name="polygonLayerName">polygon layer name</param>
    /// <param name="circles">circles</param>
    public abstract void WriteCADFile(string fileName, List<IPoint3D> points, string pointLayerName, List<IPoint3D> points1, string point1LayerName, List<IPoint3D> points2, string point2LayerName, List<ILine3D> lines, string lineLayerName, List<ILine3D> lines1, string lineLayerName1, List<IPolygon3D> polygons, string polygonLayerName, List<Tuple<double, IPoint3D>> circles = null);

    /// <summary>
    /// Sort closed polygons loops into outer perimeters and inner voids taking care with the windows entered beyond the normal closed polyline loop.
    /// </summary>
    /// <param name="polys">polygon list, is destructively modified in sorting results</param>
    /// <param name="holes">polygons identified as holes, fully contained within some polygon in the list of boundaries</param>
    /// <param name="boundaries">polygons that identify boundary limits, known as the perimeters, some may contain holes</param>
    public static void FindHoles(List<Polygon3D> polys, out List<Polygon3D> holes, out List<Polygon3D> boundaries)
    {
      // The out lists always start empty, so an empty input returns two empty lists.
      boundaries = new List<Polygon3D>();
      holes = new List<Polygon3D>();

      // Determine if the polygon is entirely contained within another polygon
      if (polys.Count < 1)
      {
        return;
      }

      // compute an overall meta-envelope to determine what poly lines are boundaries
      double maxx = double.MinValue;
      // The envelope spans all polygons in x and y only; z is ignored.
      double maxy = double.MinValue;
      double minx = double.MaxValue;
      double miny = double.MaxValue;
      foreach (Polygon3D p in polys)
      {
        if (p.ExtremeMaximum.X > maxx)
        {
          maxx = p.ExtremeMaximum.X;
        }

        if (p.ExtremeMaximum.Y > maxy)
        {
          maxy = p.ExtremeMaximum.Y;
        }

        if (p.ExtremeMinimum.X < minx)
        {
          minx = p.ExtremeMinimum.X;
        }

        if (p.ExtremeMinimum.Y < miny)
        {
          miny = p.ExtremeMinimum.Y;
        }
      }

      // Take a first pass through polygons to see which ones are boundaries
      // where at least one coordinate extends to overall 2d envelope
      for (int i = polys.Count - 1; i >= 0; i--)
      {
        // Walking backwards lets RemoveAt run without skipping the next element.
        Polygon3D curPoly = polys[i];

        // Search for meta envelope equality with direct extreme of the current polygon
        if (DoubleUtility.Equals(curPoly.ExtremeMaximum.X, maxx) || DoubleUtility.Equals(curPoly.ExtremeMaximum.Y, maxy) || DoubleUtility.Equals(curPoly.ExtremeMinimum.X, minx) || DoubleUtility.Equals(curPoly.ExtremeMinimum.Y, miny))
        {
          boundaries.Add(curPoly);
          // polys shrinks here, so the caller's list holds only non-envelope polygons afterwards.
          polys.RemoveAt(i);
        }
      }

      // Now sort the remaining polylines: a polyline contained in a boundary is a hole, otherwise it is a boundary itself
      for (int i = polys.Count - 1; i >= 0; i--)
      {
        // These polygons stay in polys; only the out lists receive them.
        Polygon3D curPoly = polys[i];
        if (curPoly != null)
        {
          foreach (Polygon3D p in boundaries)
          {
            // Later loose polygons are tested against the boundaries added in earlier steps of
            // this loop too, so the result can depend on list order.
            if (p.IsPolygonContained(curPoly, false))
            {
              holes.Add(curPoly);
              // Clearing curPoly marks it as already placed, so it is not also added as a
              // boundary.
              curPoly = null;
              break;
            }
          }

          if (curPoly != null)
          {
            boundaries.Add(curPoly);
          }
        }
      }
    }
  }
}
