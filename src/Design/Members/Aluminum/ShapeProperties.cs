/*
 * Extension and static helpers that derive section values and buckling constants from an
 * AluminumShape. The thickness helpers read center and edge flange thickness or top and bottom web
 * thickness when the shape data is a rolled type, and fall back to Tf or Tw otherwise. The area
 * helpers switch on the shape type and throw for unlisted types; Aweb relies on Tfmax. The public
 * BucklingConstantB, C and D choose between a Heat formula set and a Normal one, with C built from
 * B and D. For axial curved compression, C is found by a numeric search in Ct that calls back into
 * B and D.
 */
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members.Aluminum {
  public static class ShapeProperties {
    /// <summary>
    /// Only rolled channels, I-shapes and tees report a separate flange center thickness. Any other
    /// type, or a non-rolled shape of those types, falls back to the uniform Tf.
    /// </summary>
    public static double Tfmax( this AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
          if ( shape.Shape is IRolledChannel rolledChannel )
            return rolledChannel.FlangeCenterThickness;
          break;

        case AluminumShape.ShapeType.IShape:
          if ( shape.Shape is IRolledIShape rolledIShape )
            return rolledIShape.FlangeCenterThickness;
          break;

        case AluminumShape.ShapeType.Tee:
          if ( shape.Shape is IRolledTee rolledTee )
            return rolledTee.FlangeCenterThickness;
          break;
      }
      return shape.Tf;
    }
    /// <summary>
    /// Mirrors Tfmax but returns the flange edge thickness, using the same fallback to Tf.
    /// </summary>
    public static double Tfmin( this AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
          if ( shape.Shape is IRolledChannel rolledChannel )
            return rolledChannel.FlangeEdgeThickness;
          break;

        case AluminumShape.ShapeType.IShape:
          if ( shape.Shape is IRolledIShape rolledIShape )
            return rolledIShape.FlangeEdgeThickness;
          break;

        case AluminumShape.ShapeType.Tee:
          if ( shape.Shape is IRolledTee rolledTree )
            return rolledTree.FlangeEdgeThickness;
          break;
      }
      return shape.Tf;
    }
    /// <summary>
    /// Only a rolled tee has distinct top and bottom web thicknesses; every other shape returns Tw
    /// from both Twmax and Twmin.
    /// </summary>
    public static double Twmax( this AluminumShape shape ) =>
      shape.Shape is IRolledTee
      ? (shape.Shape as IRolledTee).TopWebThickness
      : shape.Tw;
    public static double Twmin( this AluminumShape shape ) =>
      shape.Shape is IRolledTee
      ? (shape.Shape as IRolledTee).BottomWebThickness
      : shape.Tw;
    /// <summary>
    /// Shapes with two flanges (Channel, IShape, Zee, tube) count 2·Width·Tf, so Width 4 and Tf 0.5
    /// give 4.0. Angle and Tee count one flange. Pipe counts 0.75·A, and solid Rectangle and Circle
    /// count their whole area.
    /// </summary>
    public static double Aflange( this AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
        case AluminumShape.ShapeType.IShape:
        case AluminumShape.ShapeType.Zee:
        case AluminumShape.ShapeType.RectangularTube:
          return 2 * shape.Width * shape.Tf;

        case AluminumShape.ShapeType.Angle:
        case AluminumShape.ShapeType.Tee:
          return shape.Width * shape.Tf;

        case AluminumShape.ShapeType.Pipe:
          return 0.75 * shape.A;

        case AluminumShape.ShapeType.Rectangle:
        case AluminumShape.ShapeType.Circle:
          return shape.A;

        default:
          throw new IXRARIXException( "Added a new AluminumShape.ShapeType" );
      }
    }
    /// <summary>
    /// Channel and IShape subtract two flanges at Tfmax, so rolled sections deduct the thicker
    /// center value: Depth 6, Tfmax 0.6 and Tw 0.3 give 4.8·0.3 = 1.44. Tee subtracts one Tfmax,
    /// and Angle and Zee subtract uniform Tf.
    /// </summary>
    public static double Aweb( this AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
        case AluminumShape.ShapeType.IShape:
          return ( shape.Depth - 2 * shape.Tfmax() ) * shape.Tw;

        case AluminumShape.ShapeType.Angle:
          return ( shape.Depth - shape.Tf ) * shape.Tw;

        case AluminumShape.ShapeType.Tee:
          return ( shape.Depth - shape.Tfmax() ) * shape.Tw;

        case AluminumShape.ShapeType.Zee:
          return ( shape.Depth - 2 * shape.Tf ) * shape.Tw;

        // Journal of Structural Engineering
        // 139(3) 451-456
        // September 2013
        // The AA of Structural Design for Aluminum calls for modified Section Property
        // equations in Table 4.1-1 and Appendix B. Table 4.1-1 shows this. 27 Dec 2018
        case AluminumShape.ShapeType.Pipe:
          return 0.75 * shape.A;

        // The tube has two side walls, so the clear-depth web area is doubled.
        case AluminumShape.ShapeType.RectangularTube:
          return 2 * ( shape.Depth - 2 * shape.Tf ) * shape.Tw;

        case AluminumShape.ShapeType.Rectangle:
        case AluminumShape.ShapeType.Circle:
          return shape.A;

        default:
          throw new IXRARIXException( "Added a new AluminumShape.ShapeType" );
      }
    }
    /// <summary>
    /// Unlike Aweb, the full depth times Tw is used with no flange deduction, so Depth 6 and Tw 0.3
    /// give 1.8. The tube counts both walls.
    /// </summary>
    public static double AwShear( this AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
        case AluminumShape.ShapeType.IShape:
        case AluminumShape.ShapeType.Angle:
        case AluminumShape.ShapeType.Tee:
        case AluminumShape.ShapeType.Zee:
          return shape.Depth * shape.Tw;

        // Journal of Structural Engineering
        // 139(3) 451-456
        // September 2013
        // The AA of Structural Design for Aluminum calls for modified Section Property
        // equations in Table 4.1-1 and Appendix B. Table 4.1-1 shows this. 27 Dec 2018  
        case AluminumShape.ShapeType.Pipe:
          return 0.75 * shape.A;

        case AluminumShape.ShapeType.RectangularTube:
          return 2 * shape.Depth * shape.Tw;

        case AluminumShape.ShapeType.Rectangle:
        case AluminumShape.ShapeType.Circle:
          return shape.A;

        default:
          throw new IXRARIXException( "Added a new AluminumShape.ShapeType" );
      }
    }
    /// <summary>
    /// The Heat formula set is used when the shape is heat-affected or its temper is not
    /// artificially aged; otherwise the Normal set is used. ShearFlat uses Fsy, and every other
    /// stress type uses Fcy.
    /// </summary>
    public static double BucklingConstantB( AluminumShape shape, AluminumShape.MemberAndStressType stressType ) =>
        shape.IsHeatAffected || !shape.IsArtificiallyAgedTemper
        ? CalcBucklingBHeat( stressType, shape.Fcy, shape.Fsy )
        : CalcBucklingBNormal( stressType, shape.Fcy, shape.Fsy );
    /// <summary>
    /// Takes the whole shape rather than the stresses, because the axial curved case runs Ct, which
    /// evaluates B and D itself.
    /// </summary>
    public static double BucklingConstantC( AluminumShape shape, AluminumShape.MemberAndStressType stressType ) =>
        shape.IsHeatAffected || !shape.IsArtificiallyAgedTemper
        ? CalcBucklingCHeat( shape, stressType )
        : CalcBucklingCNormal( shape, stressType );
    public static double BucklingConstantD( AluminumShape shape, AluminumShape.MemberAndStressType stressType ) =>
        shape.IsHeatAffected || !shape.IsArtificiallyAgedTemper
        ? CalcBucklingDHeat( stressType, shape.E, shape.Fcy, shape.Fsy )
        : CalcBucklingDNormal( stressType, shape.E, shape.Fcy, shape.Fsy );
    /// <summary>
    /// Flexure always gets 0.5. Otherwise it is 0.5 under the Heat condition used by
    /// BucklingConstantB and 0.35 for an aged, unaffected shape.
    /// </summary>
    public static double PostBucklingK1( AluminumShape shape, bool isFlexure ) =>
        isFlexure
        ? 0.5
        : shape.IsHeatAffected || !shape.IsArtificiallyAgedTemper
        ? 0.5
        : 0.35;
    /// <summary>
    /// Follows the same choice as PostBucklingK1, giving 2.04 or 2.27.
    /// </summary>
    public static double PostBucklingK2( AluminumShape shape, bool isFlexure ) =>
        isFlexure
        ? 2.04
        : shape.IsHeatAffected || !shape.IsArtificiallyAgedTemper
        ? 2.04
        : 2.27;
    /// <summary>
    /// Each case is the yield stress times (1 + (F / divisor)^power), scaled by 1.3 or 1.5 for
    /// bending. For example, Fcy 35 for BeamColumnFlange gives 35·(1 + √(35/2250)) ≈ 39.37.
    /// </summary>
    private static double CalcBucklingBNormal( AluminumShape.MemberAndStressType type, double Fcy, double Fsy ) {
      switch ( type ) {
        case AluminumShape.MemberAndStressType.BeamColumnFlange_Compression: // AA6.4.2.2 Long Sentence
          return Fcy * ( 1 + System.Math.Sqrt( Fcy / 2250.0 ) );

        case AluminumShape.MemberAndStressType.AxialFlat_Compression: // AA6.4.2.2 Formula
          return Fcy * ( 1 + System.Math.Pow( Fcy / 1500.0, 1.0 / 3.0 ) );

        case AluminumShape.MemberAndStressType.AxialCurved_Compression: // AA6.4.4.2.2
          return Fcy * ( 1 + System.Math.Pow( Fcy / 50000.0, 0.2 ) );

        case AluminumShape.MemberAndStressType.BendingFlat_Compression: // AA6.4.5.2.2
          return 1.3 * Fcy * ( 1 + System.Math.Pow( Fcy / 340.0, 1.0 / 3.0 ) );

        case AluminumShape.MemberAndStressType.BendingCurved_Compression: // AA6.4.5.2.4
          return 1.5 * Fcy * ( 1 + System.Math.Pow( Fcy / 50000.0, 0.2 ) );

        case AluminumShape.MemberAndStressType.ShearFlat: // AA6.5.3.2.1
          return Fsy * ( 1 + System.Math.Pow( Fsy / 800.0, 1.0 / 3.0 ) );

        default:
          throw new IXRARIXException( "Add new AluminumShape.MemberAndStressType?" );
      }
    }
    /// <summary>
    /// The forms match the Normal set but mostly with smaller divisors, so for positive stresses B
    /// here is never below the Normal value. BendingFlat is identical in both sets. For example,
    /// Fcy 35 for BeamColumnFlange gives 35·(1 + √0.035) ≈ 41.55.
    /// </summary>
    private static double CalcBucklingBHeat( AluminumShape.MemberAndStressType type, double Fcy, double Fsy ) {
      switch ( type ) {
        case AluminumShape.MemberAndStressType.BeamColumnFlange_Compression:
          return Fcy * ( 1 + System.Math.Sqrt( Fcy / 1000.0 ) );

        case AluminumShape.MemberAndStressType.AxialFlat_Compression:
          return Fcy * ( 1 + System.Math.Pow( Fcy / 440.0, 1.0 / 3.0 ) );

        case AluminumShape.MemberAndStressType.AxialCurved_Compression:
          return Fcy * ( 1 + System.Math.Pow( Fcy / 6500.0, 0.2 ) );

        case AluminumShape.MemberAndStressType.BendingFlat_Compression:
          return 1.3 * Fcy * ( 1 + System.Math.Pow( Fcy / 340.0, 1.0 / 3.0 ) );

        case AluminumShape.MemberAndStressType.BendingCurved_Compression:
          return 1.5 * Fcy * ( 1 + System.Math.Pow( Fcy / 6500.0, 0.2 ) );

        case AluminumShape.MemberAndStressType.ShearFlat:
          return Fsy * ( 1 + System.Math.Pow( Fsy / 240.0, 1.0 / 3.0 ) );

        default:
          throw new IXRARIXException( "Add new AluminumShape.MemberAndStressType?" );
      }
    }
    /// <summary>
    /// Flat axial, flange and shear cases use 0.41·B/D. Continuing B 39.37 with D ≈ 0.247 gives C ≈
    /// 65.4. BendingFlat uses 2B/(3D). BendingCurved squares the ratio of the B gap to the D gap
    /// between the bending-curved and axial-curved constants.
    /// </summary>
    private static double CalcBucklingCNormal( AluminumShape shape, AluminumShape.MemberAndStressType type ) { // AA6.4.2.2
      var Fcy = shape.Fcy;
      var Fsy = shape.Fsy;
      var E = shape.E;
      switch ( type ) {
        case AluminumShape.MemberAndStressType.BeamColumnFlange_Compression:
        case AluminumShape.MemberAndStressType.AxialFlat_Compression:
        case AluminumShape.MemberAndStressType.ShearFlat:
          return 0.41 * CalcBucklingBNormal( type, Fcy, Fsy ) / CalcBucklingDNormal( type, E, Fcy, Fsy );
        case AluminumShape.MemberAndStressType.AxialCurved_Compression: // AA6.4.4.2.2
          return Ct( shape );
        case AluminumShape.MemberAndStressType.BendingFlat_Compression: // AA6.4.5.2.2
          return 2 * CalcBucklingBNormal( type, Fcy, Fsy ) / ( 3 * CalcBucklingDNormal( type, E, Fcy, Fsy ) );
        case AluminumShape.MemberAndStressType.BendingCurved_Compression: // AA6.4.5.2.4
          return System.Math.Pow( ( CalcBucklingBNormal( type, Fcy, Fsy ) - CalcBucklingBNormal( AluminumShape.MemberAndStressType.AxialCurved_Compression, Fcy, Fsy ) )
               / ( CalcBucklingDNormal( type, E, Fcy, Fsy ) - CalcBucklingDNormal( AluminumShape.MemberAndStressType.AxialCurved_Compression, E, Fcy, Fsy ) ), 2 );

        default:
          throw new IXRARIXException( "Add new AluminumShape.MemberAndStressType?" );
      }
    }
    /// <summary>
    /// Unlike the Normal set, all four flat types, including BeamColumnFlange, share 2B/(3D).
    /// </summary>
    private static double CalcBucklingCHeat( AluminumShape shape, AluminumShape.MemberAndStressType type ) {
      var Fcy = shape.Fcy;
      var Fsy = shape.Fsy;
      var E = shape.E;
      switch ( type ) {
        case AluminumShape.MemberAndStressType.BeamColumnFlange_Compression:
        case AluminumShape.MemberAndStressType.AxialFlat_Compression:
        case AluminumShape.MemberAndStressType.BendingFlat_Compression:
        case AluminumShape.MemberAndStressType.ShearFlat:
          return 2 * CalcBucklingBHeat( type, Fcy, Fsy ) / ( 3 * CalcBucklingDHeat( type, E, Fcy, Fsy ) );
        case AluminumShape.MemberAndStressType.AxialCurved_Compression:
          return Ct( shape );
        case AluminumShape.MemberAndStressType.BendingCurved_Compression:
          return System.Math.Pow( ( CalcBucklingBHeat( type, Fcy, Fsy ) - CalcBucklingBHeat( AluminumShape.MemberAndStressType.AxialCurved_Compression, Fcy, Fsy ) )
               / ( CalcBucklingDHeat( type, E, Fcy, Fsy ) - CalcBucklingDHeat( AluminumShape.MemberAndStressType.AxialCurved_Compression, E, Fcy, Fsy ) ), 2 );

        default:
          throw new IXRARIXException( "Add new AluminumShape.MemberAndStressType?" );
      }
    }
    /// <summary>
    /// Steps lambda from 1 to 3000 by 0.1 and stops at the first value where CurvedElastic minus
    /// CurvedInelastic reaches zero or below, or where its magnitude grows from the previous step.
    /// The result is the point where the two curves meet or stop converging, and it is returned as
    /// C.
    /// </summary>
    private static double Ct( AluminumShape shape ) {
      var B = BucklingConstantB( shape, AluminumShape.MemberAndStressType.AxialCurved_Compression );
      var D = BucklingConstantD( shape, AluminumShape.MemberAndStressType.AxialCurved_Compression );
      // Starting at MaxValue means the growth test cannot trigger on the first step.
      double lastE = double.MaxValue;
      // Changes lastE on each call, so the order of evaluation inside FirstOrDefault matters.
      bool grater_than_last_E( double lambda ) {
        var cur_E = srf( lambda );
        if ( cur_E <= 0 || System.Math.Abs( lastE ) < System.Math.Abs( cur_E ) ) return true;
        lastE = cur_E;
        return false;
      }
      double srf( double lambda ) => ADM2020Eqns.CurvedElastic( lambda, shape.E ) - ADM2020Eqns.CurvedInelastic( B, D, lambda );
      var lambdaT = MoreLinq.InclusiveRange_Step( 1, 3000, 0.1 ).FirstOrDefault( grater_than_last_E );
      // If no step qualifies, FirstOrDefault yields 0, which fails the lambdaT < 1 test. A stop
      // point where the two curves still differ by more than 2% of the elastic value also throws.
      if ( lambdaT < 1 || System.Math.Abs( srf( lambdaT ) / ADM2020Eqns.CurvedElastic( lambdaT, shape.E ) ) > 0.02 ) {
        throw new IXRARIXException( "Failed to calculate Ct for " + shape.AluminumName );
      }
      return lambdaT;
    }
    /// <summary>
    /// D = B / k · (B / E)^p, with k = 10, 4.5, 20 (inside a √(6B/E) term) or 2.7 depending on the
    /// case. For example, B 39.37 and E 10000 give 3.937·√0.003937 ≈ 0.247.
    /// </summary>
    private static double CalcBucklingDNormal( AluminumShape.MemberAndStressType type, double E, double Fcy, double Fsy ) {
      switch ( type ) {
        case AluminumShape.MemberAndStressType.BeamColumnFlange_Compression: // AA6.4.2.2 Long Sentence
        case AluminumShape.MemberAndStressType.AxialFlat_Compression: // AA6.4.2.2 Formula
        case AluminumShape.MemberAndStressType.ShearFlat:
          return CalcBucklingBNormal( type, Fcy, Fsy ) / 10.0 * System.Math.Sqrt( CalcBucklingBNormal( type, Fcy, Fsy ) / E );

        case AluminumShape.MemberAndStressType.AxialCurved_Compression: // AA6.4.4.2.2
          return CalcBucklingBNormal( type, Fcy, Fsy ) / 4.5 * System.Math.Pow( CalcBucklingBNormal( type, Fcy, Fsy ) / E, 1.0 / 3.0 );

        case AluminumShape.MemberAndStressType.BendingFlat_Compression: // AA6.4.5.2.2
          return CalcBucklingBNormal( type, Fcy, Fsy ) / 20.0 * System.Math.Sqrt( 6 * CalcBucklingBNormal( type, Fcy, Fsy ) / E );

        case AluminumShape.MemberAndStressType.BendingCurved_Compression: // AA6.4.5.2.4
          return CalcBucklingBNormal( type, Fcy, Fsy ) / 2.7 * System.Math.Pow( CalcBucklingBNormal( type, Fcy, Fsy ) / E, 1.0 / 3.0 );

        default:
          throw new IXRARIXException( "Add new AluminumShape.MemberAndStressType?" );
      }
    }
    /// <summary>
    /// The four flat types share the B/20·√(6B/E) form, and axial curved uses the divisor 3.7
    /// instead of the 4.5 of the Normal set.
    /// </summary>
    private static double CalcBucklingDHeat( AluminumShape.MemberAndStressType type, double E, double Fcy, double Fsy ) {
      switch ( type ) {
        case AluminumShape.MemberAndStressType.BeamColumnFlange_Compression:
        case AluminumShape.MemberAndStressType.AxialFlat_Compression:
        case AluminumShape.MemberAndStressType.BendingFlat_Compression:
        case AluminumShape.MemberAndStressType.ShearFlat:
          return CalcBucklingBHeat( type, Fcy, Fsy ) / 20.0 * System.Math.Sqrt( 6 * CalcBucklingBHeat( type, Fcy, Fsy ) / E );

        case AluminumShape.MemberAndStressType.AxialCurved_Compression:
          return CalcBucklingBHeat( type, Fcy, Fsy ) / 3.7 * System.Math.Pow( CalcBucklingBHeat( type, Fcy, Fsy ) / E, 1.0 / 3.0 );

        case AluminumShape.MemberAndStressType.BendingCurved_Compression:
          return CalcBucklingBHeat( type, Fcy, Fsy ) / 2.7 * System.Math.Pow( CalcBucklingBHeat( type, Fcy, Fsy ) / E, 1.0 / 3.0 );

        default:
          throw new IXRARIXException( "Add new AluminumShape.MemberAndStressType?" );
      }
    }
  }
}
