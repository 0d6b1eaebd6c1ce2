/*
 * Computes normal stress at every corner point of a member's cross-section drawing at chosen
 * ratios along its length, combining axial stress with bending about two axes. It also derives
 * stress ranges for one member, a result case, or many members.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Shapes;

namespace IXRARIX.VisualAnalysis.Data.Results
{
  /// <summary>
  /// Contains methods to calculate the normal stresses along the length of a member.
  /// </summary>
  public static class MemberNormal
  {
    /// <summary>
    /// Results are yielded lazily, ratio by ratio, one FnResult per polygon corner; X and Y keep
    /// the unrotated corner coordinates.
    /// </summary>
    public static IEnumerable<FnResult> CalcFn( this MemberResult result, IEnumerable<double> ratios )
    {
      // When the base shape has no outlines, every point reports zero stress.
      var hasF = result.ModelObject.Section.BaseShape.Outlines > 0;

      foreach( var ratio in ratios )
      {
        var (iy, iz) = GetI( ratio, result.ModelObject );
        var er1 = result.ValueAtRatio( MemberForce.My, ratio ) / iy;
        var er2 = result.ValueAtRatio( MemberForce.Mz, ratio ) / iz;
        var F = result.ValueAtRatio( MemberStress.Fa, ratio );
        // Rotates corner points into the principal axes; e.g. with a principal angle of 0 the
        // angle is π/2, so corner (2, 3) with h = 0 maps to x1 = -3, y1 = 2, giving F1 = F -
        // 2·My/Iy + 3·Mz/Iz.
        var angle = Math.PI / 2 - result.ModelObject.Section.PrincipalAngle;

        var shape = DrawingGeometry( result.ModelObject, ratio );
        // Only graphic geometry shifts points vertically by -Dy; other shapes use no shift.
        var h = shape is GraphicGeometry geo ? -geo.Dy : 0;

        var f = from poly in shape.AllPolygons()
          from p in poly.CornerPoints
          let x1 = p.X * Math.Cos( angle ) - ( p.Y + h ) * Math.Sin( angle )
          let y1 = ( p.Y + h ) * Math.Cos( angle ) + p.X * Math.Sin( angle )
          let F1 = hasF ? F - er1 * y1 - er2 * x1 : 0
          select new FnResult( F1, ratio, p.X, p.Y );

        foreach( var r in f )
        {
          yield return r;
        }
      }
    }

    private static IShapePolygons DrawingGeometry( Member member, double ratio )
    {
      // Uses the tapered drawing at the ratio's offset when taper data exist and return one,
      // otherwise the section's drawing.
      return 
        member.TaperData?.DrawingGeometryAtOffset( ratio * member.Length ) ?? 
        member.Section.DrawingGeometry;
    }

    static (double X, double Y) GetI( double ratio, Member m )
    {
      // Tapered members take I2 as the y moment of inertia and I1 as z, evaluated at ratio times
      // length.
      if( m.IsTapered )
      {
        var sec = m.TaperData.TaperedShape( ratio * m.Length );
        return (sec.I2, sec.I1);
      }

      return (m.Section.Iy, m.Section.Iz);
    }

    public static ResultRange GetRangeForFn( this MemberResult res )
    {
      // Maximum comes from Fcmax's maximum and minimum from Fcmin's minimum, in stress units.
      return new ResultRange(
        res.GetRange( MemberStress.Fcmax ).Max, res.GetRange( MemberStress.Fcmin ).Min,
        ETUnit.STRESS_UNIT, res.MemberName );
    }

    public static ResultRange GetRangeForFn( this ResultCase rc )
    {
      return GetRangeForFn( rc.MemberResults );
    }

    public static ResultRange GetRangeForFn( IEnumerable<MemberResult> results )
    {
      // Envelopes the per-member ranges into one range.
      return ResultRange.Envelope( results.Select( r => r.GetRangeForFn() ) );
    }
  }
}
