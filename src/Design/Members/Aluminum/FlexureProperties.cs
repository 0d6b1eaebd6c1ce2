/*
 * Builds four flexural section values for an aluminum shape (a flange inertia If, a web inertia
 * Iw, and lengths Ccf and Ccw) from the shape type, the bending axis and the moment sign. Calc
 * sends tees to Tee and every other shape to Other. Other rejects unsupported types and then picks
 * either the z-axis helpers or the y-axis helpers. Each helper switches on the shape type and
 * returns 0 for types it does not handle. Several helpers call the Aflange and Aweb extension
 * methods in ShapeProperties, and instances cannot be changed once built.
 */
using System;

namespace IXRARIX.Design.Members.Aluminum {
  public class FlexureProperties {

    private readonly double iFlange;
    private readonly double iWeb;
    private readonly double ccFlange;
    private readonly double ccWeb;

    /// <summary>
    /// Tees skip CheckShapeType and take their own route, because their result depends on how the
    /// tee is oriented in its source shape data.
    /// </summary>
    public static FlexureProperties Calc( AluminumShape shape, bool isWeakBending, bool isPositiveM ) {
      if ( shape.IsTee ) {
        return Tee( shape, isWeakBending, isPositiveM );
      } else {
        return Other( shape, isWeakBending, isPositiveM );
      }
    }

    /// <summary>
    /// Read-only accessors; the four values are fixed by the private constructor and only the
    /// factory paths below create instances.
    /// </summary>
    public double If => iFlange;
    public double Iw => iWeb;
    public double Ccf => ccFlange;
    public double Ccw => ccWeb;

    private FlexureProperties( double iflange, double iweb, double ccf, double ccw ) {
      iFlange = iflange;
      iWeb = iweb;
      ccFlange = ccf;
      ccWeb = ccw;
    }

    /// <summary>
    /// When isWeakBending is true the y-axis helpers run, otherwise the z-axis helpers. For an
    /// IShape in weak bending, Ify returns 0 and Iwy returns the full Iy, so the whole section is
    /// counted as web.
    /// </summary>
    private static FlexureProperties Other( AluminumShape shape, bool isWeakBending, bool isPositiveM ) {
      CheckShapeType( shape.Type );
      return isWeakBending
        ? new FlexureProperties(
            Ify( shape ),
            Iwy( shape ),
            Ccfy( shape, isPositiveM ),
            Ccwy( shape, isPositiveM )
          )
        : new FlexureProperties(
            Ifz( shape ),
            Iwz( shape ),
            Ccfz( shape, isPositiveM ),
            Ccwz( shape, isPositiveM )
          );
    }

    /// <summary>
    /// Only Channel, IShape, Zee, Pipe and RectangularTube pass. Circle and any other type throw,
    /// so Other never builds values for them.
    /// </summary>
    private static void CheckShapeType( AluminumShape.ShapeType shapeType ) {
      switch ( shapeType ) {
        case AluminumShape.ShapeType.Channel:
        case AluminumShape.ShapeType.IShape:
        case AluminumShape.ShapeType.Zee:
        case AluminumShape.ShapeType.Pipe:
        case AluminumShape.ShapeType.RectangularTube:
          return;
        case AluminumShape.ShapeType.Circle:
        default:
          throw new Core.Utility.IXRARIXException( "Invalid AluminumShape.ShapeType in FlexureProperties." );
      }
    }

    /// <summary>
    /// For Channel and IShape the flange part is whatever Iz is left after the web part, so If + Iw
    /// equals Iz. For Zee and tube it is a full rectangle minus the hollow between the flanges:
    /// Width 4, Depth 6, Tf 0.5 gives 4·(216 − 125)/12 ≈ 30.33. Pipe gets 0 because its full Iz
    /// goes to the web.
    /// </summary>
    private static double Ifz( AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
        case AluminumShape.ShapeType.IShape:
          return shape.Iz - Iwz( shape );
        case AluminumShape.ShapeType.Zee:
        case AluminumShape.ShapeType.RectangularTube:
          return shape.Width * ( Math.Pow( shape.Depth, 3 ) - Math.Pow( shape.Depth - 2 * shape.Tf, 3 ) ) / 12;
        default: return 0.0;
      }
    }

    /// <summary>
    /// Clear web between the flanges taken as a rectangle: Tw 0.25, Depth 6, Tf 0.5 gives
    /// 0.25·125/12 ≈ 2.60. The tube doubles this for its two webs, and Pipe takes the whole Iz.
    /// </summary>
    private static double Iwz( AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
        case AluminumShape.ShapeType.IShape:
        case AluminumShape.ShapeType.Zee:
          return shape.Tw * Math.Pow( shape.Depth - 2 * shape.Tf, 3 ) / 12;
        case AluminumShape.ShapeType.RectangularTube:
          return 2 * shape.Tw * Math.Pow( shape.Depth - 2 * shape.Tf, 3 ) / 12;
        case AluminumShape.ShapeType.Pipe:
          return shape.Iz;
        default: return 0.0;
      }
    }

    /// <summary>
    /// (Depth − Tf)/2 runs from mid-depth to the middle of a flange's thickness, e.g. Depth 6, Tf
    /// 0.5 gives 2.75. The moment sign does not change it, and Pipe gets 0.
    /// </summary>
    private static double Ccfz( AluminumShape shape, bool isPositiveM ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
        case AluminumShape.ShapeType.IShape:
        case AluminumShape.ShapeType.Zee:
        case AluminumShape.ShapeType.RectangularTube:
          return ( shape.Depth - shape.Tf ) / 2;
        default: return 0.0;
      }
    }

    /// <summary>
    /// (Depth − 2·Tf)/2 runs from mid-depth to the inner face of a flange; Pipe uses its outer
    /// half-depth instead.
    /// </summary>
    private static double Ccwz( AluminumShape shape, bool isPositiveM ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
        case AluminumShape.ShapeType.IShape:
        case AluminumShape.ShapeType.Zee:
        case AluminumShape.ShapeType.RectangularTube:
          return ( shape.Depth - 2 * shape.Tf ) / 2;
        case AluminumShape.ShapeType.Pipe:
          return shape.Depth / 2;
        default: return 0.0;
      }
    }

    /// <summary>
    /// For Channel, the web plate about its own axis plus a parallel-axis term, using the distance
    /// from shape.x to the web's mid-thickness Tw/2. For the tube, an outer rectangle minus the
    /// inner one. Other types give 0.
    /// </summary>
    private static double Ify( AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
          return shape.Depth * Math.Pow( shape.Tw, 3 ) / 12 + shape.Aweb() * Math.Pow( shape.x - shape.Tw / 2, 2 );
        case AluminumShape.ShapeType.RectangularTube:
          return shape.Depth * ( Math.Pow( shape.Width, 3 ) - Math.Pow( shape.Width - 2 * shape.Tw, 3 ) ) / 12;
        default: return 0.0;
      }
    }

    /// <summary>
    /// For Channel, two flange outstands of width Width − Tw, each carrying Aflange/2 and centered
    /// (Width − Tw)/2 + Tw from the web back, moved to shape.x by the parallel-axis term. IShape,
    /// Zee and Pipe put the whole Iy here.
    /// </summary>
    private static double Iwy( AluminumShape shape ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel:
          return 2 * ( shape.Tf * Math.Pow( shape.Width - shape.Tw, 3 ) / 12 + shape.Aflange() / 2 * Math.Pow( ( shape.Width - shape.Tw ) / 2 + shape.Tw - shape.x, 2 ) );
        case AluminumShape.ShapeType.IShape:
        case AluminumShape.ShapeType.Zee:
        case AluminumShape.ShapeType.Pipe:
          return shape.Iy;
        case AluminumShape.ShapeType.RectangularTube:
          return 2 * shape.Tf * Math.Pow( shape.Width - 2 * shape.Tw, 3 ) / 12;
        default: return 0.0;
      }
    }

    /// <summary>
    /// For Channel under positive moment the value is 0. Otherwise it is shape.x − Tw/2, the
    /// distance from shape.x to the web's mid-thickness.
    /// </summary>
    private static double Ccfy( AluminumShape shape, bool isPositiveM ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel: return isPositiveM ? 0 : shape.x - 0.5 * shape.Tw;
        case AluminumShape.ShapeType.RectangularTube: return ( shape.Width - shape.Tw ) / 2;
        default: return 0.0;
      }
    }

    /// <summary>
    /// For Channel with Width 3, x 0.8 and Tw 0.2, a positive moment gives Width − x = 2.2 and a
    /// negative moment gives x − Tw = 0.6.
    /// </summary>
    private static double Ccwy( AluminumShape shape, bool isPositiveM ) {
      switch ( shape.Type ) {
        case AluminumShape.ShapeType.Channel: return isPositiveM ? shape.Width - shape.x : shape.x - shape.Tw;
        case AluminumShape.ShapeType.IShape: return shape.Width / 2;
        case AluminumShape.ShapeType.Zee: return shape.Width - shape.Tw / 2;
        case AluminumShape.ShapeType.RectangularTube: return ( shape.Width - 2 * shape.Tw ) / 2;
        case AluminumShape.ShapeType.Pipe: return shape.Depth / 2;
        default: return 0.0;
      }
    }

    /// <summary>
    /// isMajorBending compares Ix and Iy of the underlying shape data. When it differs from
    /// isWeakBending, the symmetric case applies. When both flags match, the unsymmetric case
    /// applies, with the moment sign flipped if isMajorBending is true.
    /// </summary>
    private static FlexureProperties Tee( AluminumShape shape, bool isWeakBending, bool isPositiveM ) {
      bool isMajorBending = shape.Shape.Ix < shape.Shape.Iy;
      return isWeakBending != isMajorBending
        ? TeeSymmetry( shape )
        : TeeNotSymmetry( shape, isMajorBending ? !isPositiveM : isPositiveM );
    }

    /// <summary>
    /// The flange plate, bent about its own centerline, is counted as web. Width 4 and Tf 0.5 give
    /// Iw = 0.5·64/12 ≈ 2.67 and Ccw = 2, while If and Ccf are 0.
    /// </summary>
    private static FlexureProperties TeeSymmetry( AluminumShape shape ) {
      return new FlexureProperties(
        0.0,
        shape.Tf * Math.Pow( shape.Width, 3 ) / 12,
        0.0,
        shape.Width / 2
      );
    }

    /// <summary>
    /// y2 = Depth − shape.y, and the flange's parallel-axis arm is y2 − Tf/2. The web term is
    /// offset by yKg, the gap between Shape.CentroidY and the web mid-height. The last two
    /// arguments depend on the sign: with Depth 4, y 3 and Tf 0.5, a negative moment gives Ccf 0.75
    /// and Ccw 0.5, while a positive one gives 0 and 3.
    /// </summary>
    private static FlexureProperties TeeNotSymmetry( AluminumShape shape, bool isPositveMoment ) {
      double y2 = shape.Depth - shape.y;
      double iflange = shape.Width * Math.Pow( shape.Tf, 3 ) / 12 + shape.Aflange() * Math.Pow( y2 - shape.Tf / 2, 2 );
      double iwebMajorBending = shape.Tw * Math.Pow( shape.Depth - shape.Tf, 3 ) / 12;
      double yKg = shape.Shape.CentroidY - (shape.Depth - shape.Tf) / 2;
      double iweb = iwebMajorBending + shape.Aweb() * Math.Pow( yKg, 2 );
      return new FlexureProperties(
        iflange,
        iweb,
        isPositveMoment ? 0 : shape.Depth - shape.y - shape.Tf / 2,
        isPositveMoment ? shape.y : shape.Depth - shape.y - shape.Tf
        );
    }
  }
}
