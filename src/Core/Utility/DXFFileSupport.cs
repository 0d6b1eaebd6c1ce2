/*
 * Reads ASCII DXF files into points, lines and polygons tagged with their layer, and writes
 * points, lines, closed polylines and circles back as DXF. Every read starts in ReadPairs, which
 * splits the file into group code and value pairs. ReadEntities walks those pairs by section,
 * taking layer names from TABLES and turning each known ENTITIES record into an Entity through
 * ReadEntity, Group and Polyline. The public readers filter those entities by kind and layer,
 * sample curves with Outline and scale coordinates. Writing emits a LAYER table and then each
 * entity, all through Pair.
 */
namespace IXRARIX.Core.Utility
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using IXRARIX.Core.Geometry;
  using IXRARIX.Core.Interfaces;

  /// <summary>
  /// The DXF backend of DXFSupport: writes and reads ASCII DXF files. It writes POINT, LINE, closed
  /// 3D POLYLINE and CIRCLE entities, each on its layer, and reads POINT, LINE, LWPOLYLINE,
  /// POLYLINE/VERTEX, CIRCLE, ARC, ELLIPSE, SOLID and 3DFACE entities of the ENTITIES section.
  /// Circles, arcs and ellipses are read as polygons or lines of segmentCount segments per full turn.
  /// </summary>
  public class DXFFileSupport : DXFSupport
  {
    /// <summary>
    /// Solid covers both SOLID and 3DFACE records; Polyline decides between open and closed
    /// polylines.
    /// </summary>
    private enum Kind { Point, Line, OpenPolyline, ClosedPolyline, Circle, Arc, Ellipse, Solid }

    /// <summary>
    /// One entity as read: its layer, its kind and its defining values.
    /// </summary>
    private class Entity
    {
      public Kind Kind;
      /// <summary>
      /// Layer 0 is kept when the record has no code 8.
      /// </summary>
      public string Layer = "0";
      /// <summary>
      /// For circles, arcs and ellipses this holds only the center; for other kinds it holds the
      /// corners or vertices in file order.
      /// </summary>
      public List<Point3D> Points = new List<Point3D>();
      public double Radius;
      public double StartAngle;
      public double EndAngle;
      /// <summary>
      /// The major axis is added to the center by Outline; Ratio scales the minor axis against it.
      /// </summary>
      public Point3D MajorAxis;
      public double Ratio;
    }

    #region Reading

    public override List<Polygon3D> ReadCADFilePolygons(string fileName, double scale, int segmentCount)
    {
      // Circles and arcs are sampled by Outline, and closed polylines keep their stored corners;
      // ellipses and solids are left out. Scaling multiplies Z as well as X and Y.
      return ReadEntities(fileName)
        .Where(e => e.Kind == Kind.Circle || e.Kind == Kind.Arc || e.Kind == Kind.ClosedPolyline)
        .Select(e => e.Kind == Kind.ClosedPolyline ? new Polygon3D(e.Points) : new Polygon3D(Outline(e, segmentCount)))
        .Select(p => Scaled(p, scale))
        .ToList();
    }

    public override List<Polygon3D> ReadCADClosedPolylines(string filename, double scale)
    {
      return ReadEntities(filename).Where(e => e.Kind == Kind.ClosedPolyline).Select(e => Scaled(new Polygon3D(e.Points), scale)).ToList();
    }

    public override List<Line3D> ReadCADFileLines(string fileName, bool onlyIsolated, double scale)
    {
      // With onlyIsolated, only LINE records count; otherwise each open polyline also adds one
      // segment per pair of consecutive vertices. Closed polylines, arcs and circles never
      // contribute.
      return ReadEntities(fileName)
        .Where(e => e.Kind == Kind.Line || (!onlyIsolated && e.Kind == Kind.OpenPolyline))
        .SelectMany(e => Segments(e.Points))
        .Select(l => new Line3D(Scaled(l.StartPoint, scale), Scaled(l.EndPoint, scale)))
        .ToList();
    }

    public override List<Point3D> ReadCADFilePoints(string fileName, double scale)
    {
      return ReadEntities(fileName).Where(e => e.Kind == Kind.Point).Select(e => Scaled(e.Points[0], scale)).ToList();
    }

    public override void GetCadFileCounts(string fileName, out List<CadFileInformation> layers, out Point3D minCoordinate, out Point3D maxCoordinate)
    {
      List<string> layerNames;
      var entities = ReadEntities(fileName, out layerNames);
      // Names from the LAYER table come first, then layers named only by entities. Union drops
      // repeats, so the dictionary keys are unique and every entity's layer has an entry.
      layers = layerNames.Union(entities.Select(e => e.Layer)).Select(n => new CadFileInformation(n)).ToList();
      var byName = layers.ToDictionary(l => l.LayerName);

      var all = new List<Point3D>();
      foreach (var e in entities)
      {
        var info = byName[e.Layer];
        switch (e.Kind)
        {
          case Kind.Point: info.pointCount++; break;
          case Kind.Line: info.lineCount++; break;
          case Kind.OpenPolyline: info.polyLineCount++; break;
          case Kind.ClosedPolyline: info.closedPolyLineCount++; break;
          case Kind.Circle: info.circleCount++; break;
          case Kind.Arc: info.arcCount++; break;
          case Kind.Ellipse: info.ellipseCount++; break;
          case Kind.Solid: info.solidCount++; break;
        }
        // Bounds come from all entity points, with curves sampled at 36 segments per turn. A
        // circle's extremes at 0, 90, 180 and 270 degrees are hit exactly, while those of a
        // rotated ellipse may fall between samples.
        all.AddRange(e.Kind == Kind.Circle || e.Kind == Kind.Arc || e.Kind == Kind.Ellipse ? Outline(e, 36) : e.Points);
      }

      // A file without entities reports both corners at the origin.
      if (all.Count == 0)
      {
        minCoordinate = new Point3D(0, 0, 0);
        maxCoordinate = new Point3D(0, 0, 0);
        return;
      }
      minCoordinate = new Point3D(all.Min(p => p.X), all.Min(p => p.Y), all.Min(p => p.Z));
      maxCoordinate = new Point3D(all.Max(p => p.X), all.Max(p => p.Y), all.Max(p => p.Z));
    }

    public override void GetCadObjects(string fileName, bool importPoints, out List<Tuple<Point3D, string>> points, bool importLines, out List<Tuple<Line3D, string>> lines, bool importPolyLines, out List<Tuple<Line3D, string>> polylines, bool importCircles, out List<Tuple<Polygon3D, string>> circles, bool importEllipses, out List<Tuple<Polygon3D, string>> ellipses, bool importArcs, out List<Tuple<Line3D, string>> arcs, bool importSolids, out List<Tuple<Polygon3D, string>> solids, bool importClosedPolygons, out List<Tuple<Polygon3D, string>> closedPolylines, List<string> layers, int segmentCount)
    {
      // Each list is filled only when its flag is set and is otherwise returned empty, never null.
      // segmentCount matters only for arcs, circles and ellipses.
      var entities = OnLayers(ReadEntities(fileName), layers);
      points = importPoints ? PointsOf(entities, Kind.Point) : new List<Tuple<Point3D, string>>();
      lines = importLines ? LinesOf(entities, Kind.Line, segmentCount) : new List<Tuple<Line3D, string>>();
      polylines = importPolyLines ? LinesOf(entities, Kind.OpenPolyline, segmentCount) : new List<Tuple<Line3D, string>>();
      circles = importCircles ? PolygonsOf(entities, Kind.Circle, segmentCount) : new List<Tuple<Polygon3D, string>>();
      ellipses = importEllipses ? PolygonsOf(entities, Kind.Ellipse, segmentCount) : new List<Tuple<Polygon3D, string>>();
      arcs = importArcs ? LinesOf(entities, Kind.Arc, segmentCount) : new List<Tuple<Line3D, string>>();
      solids = importSolids ? PolygonsOf(entities, Kind.Solid, segmentCount) : new List<Tuple<Polygon3D, string>>();
      closedPolylines = importClosedPolygons ? PolygonsOf(entities, Kind.ClosedPolyline, segmentCount) : new List<Tuple<Polygon3D, string>>();
    }

    /// <summary>
    /// Columns, piles and vertices are read from the points; walls and grade beams from the lines
    /// and open polylines; arc walls and arc grade beams from the arcs; the slabs from circles,
    /// ellipses, closed polylines and solids.
    /// </summary>
    public override void GetCadObjects(string fileName, bool importColumnPoints, out List<Tuple<Point3D, string>> columns, bool importPilePoints, out List<Tuple<Point3D, string>> piles, bool importVertices, out List<Tuple<Point3D, string>> vertices, bool importWallLines, out List<Tuple<Line3D, string>> wallLines, bool importGradeBeamLines, out List<Tuple<Line3D, string>> gradeBeamLines, bool importWallArcs, out List<Tuple<Line3D, string>> arcWalls, bool importGradeBeamArcs, out List<Tuple<Line3D, string>> arcGradeBeams, bool importSlabCircles, out List<Tuple<Polygon3D, string>> circleSlabs, bool importSlabEllipse, out List<Tuple<Polygon3D, string>> ellipseSlabs, bool importSlabPolylines, out List<Tuple<Polygon3D, string>> closedPolySlabs, bool importSlabSolids, out List<Tuple<Polygon3D, string>> solidSlabs, List<string> layers, int segmentCount)
    {
      // Columns, piles and vertices all take the same POINT entities, and wall and grade beam
      // lines take the same segments, so setting two such flags gives the same items in both
      // lists.
      var entities = OnLayers(ReadEntities(fileName), layers);
      columns = importColumnPoints ? PointsOf(entities, Kind.Point) : new List<Tuple<Point3D, string>>();
      piles = importPilePoints ? PointsOf(entities, Kind.Point) : new List<Tuple<Point3D, string>>();
      vertices = importVertices ? PointsOf(entities, Kind.Point) : new List<Tuple<Point3D, string>>();
      wallLines = importWallLines ? LinesOf(entities, Kind.Line, segmentCount).Concat(LinesOf(entities, Kind.OpenPolyline, segmentCount)).ToList() : new List<Tuple<Line3D, string>>();
      gradeBeamLines = importGradeBeamLines ? LinesOf(entities, Kind.Line, segmentCount).Concat(LinesOf(entities, Kind.OpenPolyline, segmentCount)).ToList() : new List<Tuple<Line3D, string>>();
      arcWalls = importWallArcs ? LinesOf(entities, Kind.Arc, segmentCount) : new List<Tuple<Line3D, string>>();
      arcGradeBeams = importGradeBeamArcs ? LinesOf(entities, Kind.Arc, segmentCount) : new List<Tuple<Line3D, string>>();
      circleSlabs = importSlabCircles ? PolygonsOf(entities, Kind.Circle, segmentCount) : new List<Tuple<Polygon3D, string>>();
      ellipseSlabs = importSlabEllipse ? PolygonsOf(entities, Kind.Ellipse, segmentCount) : new List<Tuple<Polygon3D, string>>();
      closedPolySlabs = importSlabPolylines ? PolygonsOf(entities, Kind.ClosedPolyline, segmentCount) : new List<Tuple<Polygon3D, string>>();
      solidSlabs = importSlabSolids ? PolygonsOf(entities, Kind.Solid, segmentCount) : new List<Tuple<Polygon3D, string>>();
    }

    /// <summary>
    /// An empty or missing layer list takes every layer.
    /// </summary>
    private static List<Entity> OnLayers(List<Entity> entities, List<string> layers)
    {
      // With no filter the same list instance is returned; otherwise layer names must match
      // exactly, case included.
      if (layers == null || layers.Count == 0)
        return entities;
      return entities.Where(e => layers.Contains(e.Layer)).ToList();
    }

    private static List<Tuple<Point3D, string>> PointsOf(List<Entity> entities, Kind kind)
    {
      // Points[0] exists for every POINT entity, since ReadEntity always adds one.
      return entities.Where(e => e.Kind == kind).Select(e => Tuple.Create(e.Points[0], e.Layer)).ToList();
    }

    private static List<Tuple<Line3D, string>> LinesOf(List<Entity> entities, Kind kind, int segmentCount)
    {
      // An arc is sampled first and then cut into chords. A LINE gives one segment, and an open
      // polyline gives one per pair of consecutive vertices.
      return entities.Where(e => e.Kind == kind)
        .SelectMany(e => Segments(kind == Kind.Arc ? Outline(e, segmentCount) : e.Points).Select(l => Tuple.Create(l, e.Layer)))
        .ToList();
    }

    private static List<Tuple<Polygon3D, string>> PolygonsOf(List<Entity> entities, Kind kind, int segmentCount)
    {
      // Closed polylines and solids keep their stored points as polygon corners.
      return entities.Where(e => e.Kind == kind)
        .Select(e => Tuple.Create(new Polygon3D(kind == Kind.Circle || kind == Kind.Ellipse ? Outline(e, segmentCount) : e.Points), e.Layer))
        .ToList();
    }

    private static IEnumerable<Line3D> Segments(List<Point3D> points)
    {
      // N points give N - 1 segments with no closing segment; fewer than two points give none.
      for (int i = 1; i < points.Count; i++)
        yield return new Line3D(points[i - 1], points[i]);
    }

    /// <summary>
    /// The corner points of a circle or an ellipse (not repeating the first), or the points along
    /// an arc from its start to its end, counterclockwise; segmentCount segments make a full turn.
    /// </summary>
    private static List<Point3D> Outline(Entity e, int segmentCount)
    {
      // Fewer than three segments per turn is raised to three, so circles and ellipses still form
      // at least a triangle.
      int fullTurn = Math.Max(segmentCount, 3);
      var c = e.Points[0];
      var result = new List<Point3D>();
      switch (e.Kind)
      {
        case Kind.Circle:
          for (int i = 0; i < fullTurn; i++)
          {
            // With fullTurn 4, the corners lie at 0, 90, 180 and 270 degrees.
            double a = 2 * Math.PI * i / fullTurn;
            result.Add(new Point3D(c.X + e.Radius * Math.Cos(a), c.Y + e.Radius * Math.Sin(a), c.Z));
          }
          break;
        case Kind.Arc:
          {
            double start = e.StartAngle * Math.PI / 180;
            double sweep = (e.EndAngle - e.StartAngle) * Math.PI / 180;
            // A sweep of zero or less wraps by full turns, so the arc always runs
            // counterclockwise. Start 350 and end 10 degrees give -340, then 20 degrees; equal
            // angles give a full circle.
            while (sweep <= 0)
              sweep += 2 * Math.PI;
            // The number of steps scales with the sweep and is rounded up: with fullTurn 36, a 90
            // degree arc gets 9 segments, or 10 points including both ends.
            int n = Math.Max(1, (int)Math.Ceiling(fullTurn * sweep / (2 * Math.PI)));
            for (int i = 0; i <= n; i++)
            {
              double a = start + sweep * i / n;
              result.Add(new Point3D(c.X + e.Radius * Math.Cos(a), c.Y + e.Radius * Math.Sin(a), c.Z));
            }
          }
          break;
        case Kind.Ellipse:
          {
            var major = e.MajorAxis;
            // The minor axis is the major axis turned 90 degrees counterclockwise in the XY plane
            // and scaled by Ratio; only the major axis contributes to Z.
            double minorX = -major.Y * e.Ratio;
            double minorY = major.X * e.Ratio;
            for (int i = 0; i < fullTurn; i++)
            {
              double t = 2 * Math.PI * i / fullTurn;
              result.Add(new Point3D(c.X + major.X * Math.Cos(t) + minorX * Math.Sin(t), c.Y + major.Y * Math.Cos(t) + minorY * Math.Sin(t), c.Z + major.Z * Math.Cos(t)));
            }
          }
          break;
        default:
          // Other kinds are returned as their stored points.
          result.AddRange(e.Points);
          break;
      }
      return result;
    }

    private static Point3D Scaled(IPoint3D p, double scale)
    {
      return new Point3D(p.X * scale, p.Y * scale, p.Z * scale);
    }

    private static Polygon3D Scaled(Polygon3D polygon, double scale)
    {
      return new Polygon3D(polygon.CornerPoints.Select(p => (IPoint3D)Scaled(p, scale)));
    }

    private static List<Entity> ReadEntities(string fileName)
    {
      List<string> layerNames;
      return ReadEntities(fileName, out layerNames);
    }

    /// <summary>
    /// The entities of the ENTITIES section and the names of the LAYER table.
    /// </summary>
    private static List<Entity> ReadEntities(string fileName, out List<string> layerNames)
    {
      var pairs = ReadPairs(fileName);
      var entities = new List<Entity>();
      layerNames = new List<string>();

      string section = null;
      for (int i = 0; i < pairs.Count; i++)
      {
        var pair = pairs[i];
        // Only code 0 pairs start records; the values belonging to a record are read later through
        // Group.
        if (pair.Item1 != 0)
          continue;

        // A SECTION's name is the code 2 value right after it, and it stays current until ENDSEC.
        if (pair.Item2 == "SECTION" && i + 1 < pairs.Count && pairs[i + 1].Item1 == 2)
        {
          section = pairs[i + 1].Item2;
          continue;
        }
        if (pair.Item2 == "ENDSEC")
        {
          section = null;
          continue;
        }

        // In TABLES, each LAYER record gives its first code 2 value as a name. The record that
        // opens the table has the value TABLE and is passed by. Empty and repeated names are
        // skipped.
        if (section == "TABLES" && pair.Item2 == "LAYER")
        {
          var values = Group(pairs, i);
          string name;
          if (values.TryGetValue(2, out var names) && !string.IsNullOrEmpty(name = names[0]) && !layerNames.Contains(name))
            layerNames.Add(name);
        }
        else if (section == "ENTITIES")
        {
          // ReadEntity may move i past a POLYLINE's vertices; unknown entity types give null and
          // are skipped.
          var entity = ReadEntity(pairs, ref i);
          if (entity != null)
            entities.Add(entity);
        }
      }
      return entities;
    }

    /// <summary>
    /// Reads the entity that starts at pairs[i]; for a POLYLINE, i moves on to its SEQEND.
    /// </summary>
    private static Entity ReadEntity(List<Tuple<int, string>> pairs, ref int i)
    {
      string type = pairs[i].Item2;
      // Missing codes fall back to the defaults given to Number and PointOf, so an absent
      // coordinate reads as 0.
      var v = Group(pairs, i);
      var e = new Entity();
      if (v.TryGetValue(8, out var layer))
        e.Layer = layer[0];

      switch (type)
      {
        case "POINT":
          e.Kind = Kind.Point;
          e.Points.Add(PointOf(v, 10));
          return e;
        case "LINE":
          e.Kind = Kind.Line;
          e.Points.Add(PointOf(v, 10));
          e.Points.Add(PointOf(v, 11));
          return e;
        case "CIRCLE":
        case "ARC":
          e.Kind = type == "CIRCLE" ? Kind.Circle : Kind.Arc;
          e.Points.Add(PointOf(v, 10));
          // A CIRCLE without codes 50 and 51 gets 0 and 360, which Outline ignores for circles
          // anyway.
          e.Radius = Number(v, 40, 0);
          e.StartAngle = Number(v, 50, 0);
          e.EndAngle = Number(v, 51, 360);
          return e;
        case "ELLIPSE":
          e.Kind = Kind.Ellipse;
          e.Points.Add(PointOf(v, 10));
          e.MajorAxis = PointOf(v, 11);
          e.Ratio = Number(v, 40, 1);
          return e;
        case "SOLID":
        case "3DFACE":
          {
            e.Kind = Kind.Solid;
            // Corners equal to an earlier one are dropped, so a triangle stored as A B C C reads
            // as A B C.
            var corners = new[] { PointOf(v, 10), PointOf(v, 11), PointOf(v, 12), PointOf(v, 13) };
            // A SOLID lists its fourth corner before its third.
            var order = type == "SOLID" ? new[] { 0, 1, 3, 2 } : new[] { 0, 1, 2, 3 };
            foreach (int k in order)
            {
              var p = corners[k];
              if (!e.Points.Any(q => q.X == p.X && q.Y == p.Y && q.Z == p.Z))
                e.Points.Add(p);
            }
            return e;
          }
        case "LWPOLYLINE":
          {
            // Bit 1 of code 70 marks a closed polyline, and code 38 gives the Z of every vertex.
            bool closed = ((int)Number(v, 70, 0) & 1) == 1;
            double elevation = Number(v, 38, 0);
            var xs = v.TryGetValue(10, out var x) ? x : new List<string>();
            var ys = v.TryGetValue(20, out var y) ? y : new List<string>();
            // X and Y values pair up by position, and any unmatched surplus of either is dropped.
            for (int k = 0; k < Math.Min(xs.Count, ys.Count); k++)
              e.Points.Add(new Point3D(Parse(xs[k]), Parse(ys[k]), elevation));
            return Polyline(e, closed);
          }
        case "POLYLINE":
          {
            bool closed = ((int)Number(v, 70, 0) & 1) == 1;
            // The POLYLINE record's own code 10 point is not read; only the VERTEX records that
            // follow it give points.
            int j = i + 1;
            for (; j < pairs.Count; j++)
            {
              if (pairs[j].Item1 != 0)
                continue;
              if (pairs[j].Item2 == "VERTEX")
                e.Points.Add(PointOf(Group(pairs, j), 10));
              else if (pairs[j].Item2 == "SEQEND")
                break;
              else
              {
                // Any other record ends the polyline without a SEQEND. Stepping back one lets the
                // caller's i++ land on that record instead of skipping it.
                j--;
                break;
              }
            }
            // At SEQEND, i points to it, and the caller's increment then moves past it.
            i = j;
            return Polyline(e, closed);
          }
        default:
          return null;
      }
    }

    /// <summary>
    /// A polyline is closed when its flag says so or when its last point repeats its first; the
    /// repeated point is dropped from a closed one.
    /// </summary>
    private static Entity Polyline(Entity e, bool closed)
    {
      // Fewer than two points make no polyline, and the entity is dropped.
      if (e.Points.Count < 2)
        return null;
      var first = e.Points[0];
      var last = e.Points[e.Points.Count - 1];
      // For example, A B C A loses its last A and becomes the closed A B C, while a two-point A A
      // is left alone.
      if (first.X == last.X && first.Y == last.Y && first.Z == last.Z && e.Points.Count > 2)
      {
        e.Points.RemoveAt(e.Points.Count - 1);
        closed = true;
      }
      // Closing needs three points. A flagged two-point A B stays open and gets its first point
      // appended, giving A B A.
      e.Kind = closed && e.Points.Count > 2 ? Kind.ClosedPolyline : Kind.OpenPolyline;
      if (e.Kind == Kind.OpenPolyline && closed)
        e.Points.Add(first);
      return e;
    }

    /// <summary>
    /// The values of the group codes after pairs[start], up to the next code 0, by code in order.
    /// </summary>
    private static Dictionary<int, List<string>> Group(List<Tuple<int, string>> pairs, int start)
    {
      var values = new Dictionary<int, List<string>>();
      // Repeated codes, such as the vertex coordinates of an LWPOLYLINE, collect into one list in
      // file order.
      for (int j = start + 1; j < pairs.Count && pairs[j].Item1 != 0; j++)
      {
        if (!values.TryGetValue(pairs[j].Item1, out var list))
          values[pairs[j].Item1] = list = new List<string>();
        list.Add(pairs[j].Item2);
      }
      return values;
    }

    private static Point3D PointOf(Dictionary<int, List<string>> v, int xCode)
    {
      // Y and Z sit 10 and 20 codes above X, so code 11 reads codes 11, 21 and 31.
      return new Point3D(Number(v, xCode, 0), Number(v, xCode + 10, 0), Number(v, xCode + 20, 0));
    }

    private static double Number(Dictionary<int, List<string>> v, int code, double missing)
    {
      // Only the first value of a repeated code is used.
      return v.TryGetValue(code, out var list) ? Parse(list[0]) : missing;
    }

    private static double Parse(string text)
    {
      // The invariant culture reads a decimal point the same way on every system; text that is not
      // a number throws FormatException.
      return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The group code and value lines of the file, in pairs.
    /// </summary>
    private static List<Tuple<int, string>> ReadPairs(string fileName)
    {
      var lines = File.ReadAllLines(fileName);
      var pairs = new List<Tuple<int, string>>(lines.Length / 2);
      // Lines are taken two at a time, code then value, both trimmed; an odd last line is ignored.
      for (int i = 0; i + 1 < lines.Length; i += 2)
      {
        int code;
        // A code line that is not an integer, as in a binary DXF, stops the read; the message
        // counts lines from one.
        if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
          throw new InvalidDataException($"{fileName} is no ASCII DXF file: line {i + 1} holds no group code.");
        pairs.Add(Tuple.Create(code, lines[i + 1].Trim()));
      }
      return pairs;
    }

    #endregion

    #region Writing

    public override void WriteCADFile(string fileName, List<IPolygon3D> polygons, string polygonLayerName, List<ILine3D> lines, string lineLayerName, List<IPoint3D> points, string pointLayerName)
    {
      // Passes no extra point lists, no second line list and no circles.
      WriteCADFile(fileName, points, pointLayerName, null, null, null, null, lines, lineLayerName, null, null, polygons, polygonLayerName);
    }

    /// <summary>
    /// The circles (radius, center) go on the polygon layer.
    /// </summary>
    public override void WriteCADFile(string fileName, List<IPoint3D> points, string pointLayerName, List<IPoint3D> points1, string point1LayerName, List<IPoint3D> points2, string point2LayerName, List<ILine3D> lines, string lineLayerName, List<ILine3D> lines1, string lineLayerName1, List<IPolygon3D> polygons, string polygonLayerName, List<Tuple<double, IPoint3D>> circles = null)
    {
      // Layer 0 is always present. Null or empty names map to it through LayerName, and every
      // other name is listed once.
      var layers = new List<string> { "0" };
      foreach (var name in new[] { pointLayerName, point1LayerName, point2LayerName, lineLayerName, lineLayerName1, polygonLayerName })
      {
        if (!string.IsNullOrEmpty(name) && !layers.Contains(name))
          layers.Add(name);
      }

      // Writes only a TABLES section holding the LAYER table and an ENTITIES section; an existing
      // file is overwritten.
      using (var w = new StreamWriter(fileName))
      {
        Pair(w, 0, "SECTION");
        Pair(w, 2, "TABLES");
        Pair(w, 0, "TABLE");
        Pair(w, 2, "LAYER");
        // Code 70 of the table holds its entry count.
        Pair(w, 70, layers.Count.ToString(CultureInfo.InvariantCulture));
        foreach (var name in layers)
        {
          Pair(w, 0, "LAYER");
          Pair(w, 2, name);
          // Each layer gets flags 0, color 7 and the CONTINUOUS line type.
          Pair(w, 70, "0");
          Pair(w, 62, "7");
          Pair(w, 6, "CONTINUOUS");
        }
        Pair(w, 0, "ENDTAB");
        Pair(w, 0, "ENDSEC");

        Pair(w, 0, "SECTION");
        Pair(w, 2, "ENTITIES");
        WritePoints(w, points, pointLayerName);
        WritePoints(w, points1, point1LayerName);
        WritePoints(w, points2, point2LayerName);
        WriteLines(w, lines, lineLayerName);
        WriteLines(w, lines1, lineLayerName1);
        if (polygons != null)
        {
          foreach (var polygon in polygons)
          {
            Pair(w, 0, "POLYLINE");
            Pair(w, 8, LayerName(polygonLayerName));
            // Code 66 value 1 says VERTEX records follow. The polyline's own point is written at
            // the origin, and ReadEntity does not read it back.
            Pair(w, 66, "1");
            Coordinates(w, 10, new Point3D(0, 0, 0));
            Pair(w, 70, "9"); // closed 3D polyline
            foreach (var p in polygon.CornerPoints)
            {
              Pair(w, 0, "VERTEX");
              Pair(w, 8, LayerName(polygonLayerName));
              Coordinates(w, 10, p);
              // Flag 32 marks a 3D polyline vertex.
              Pair(w, 70, "32");
            }
            Pair(w, 0, "SEQEND");
            Pair(w, 8, LayerName(polygonLayerName));
          }
        }
        if (circles != null)
        {
          foreach (var circle in circles)
          {
            Pair(w, 0, "CIRCLE");
            Pair(w, 8, LayerName(polygonLayerName));
            Coordinates(w, 10, circle.Item2);
            // Code 40 holds the radius and code 10 the center.
            Pair(w, 40, Format(circle.Item1));
          }
        }
        Pair(w, 0, "ENDSEC");
        Pair(w, 0, "EOF");
      }
    }

    private static void WritePoints(StreamWriter w, List<IPoint3D> points, string layer)
    {
      if (points == null)
        return;
      foreach (var p in points)
      {
        Pair(w, 0, "POINT");
        Pair(w, 8, LayerName(layer));
        Coordinates(w, 10, p);
      }
    }

    private static void WriteLines(StreamWriter w, List<ILine3D> lines, string layer)
    {
      if (lines == null)
        return;
      foreach (var l in lines)
      {
        Pair(w, 0, "LINE");
        Pair(w, 8, LayerName(layer));
        Coordinates(w, 10, l.StartPoint);
        Coordinates(w, 11, l.EndPoint);
      }
    }

    private static string LayerName(string layer)
    {
      return string.IsNullOrEmpty(layer) ? "0" : layer;
    }

    private static void Coordinates(StreamWriter w, int xCode, IPoint3D p)
    {
      Pair(w, xCode, Format(p.X));
      Pair(w, xCode + 10, Format(p.Y));
      Pair(w, xCode + 20, Format(p.Z));
    }

    private static string Format(double value)
    {
      // The round-trip format writes enough digits for Parse to restore the same double.
      return value.ToString("R", CultureInfo.InvariantCulture);
    }

    private static void Pair(StreamWriter w, int code, string value)
    {
      // Codes are right-aligned in three characters, so 8 becomes two spaces and 8; ReadPairs
      // trims them off again.
      w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
      w.WriteLine(value);
    }

    #endregion
  }
}
