namespace IXRARIX.Core.ShapeCalculator
{
    public enum Prop
    {
        /// <summary>
        /// Trailing comments give the symbol shown for each property in output.
        /// </summary>
        Depth,          // d
        Width,          // w
        Perimeter,      // p
        Weight,         // wt
        EBase,          // Ebase
        FyBase,         // Fybase
        Area,           // A
        Ix,             // Ix
        Iy,             // Iy
        Ixy,            // Ixy
        rx,             // rx
        ry,             // ry
        /// <summary>
        /// Plus and minus section moduli differ for unsymmetric shapes, extreme fibre each side.
        /// </summary>
        SxPlus,         // Sx+
        SxMinus,        // Sx-
        SyPlus,         // Sy+
        SyMinus,        // Sy-
        CentroidX,
        CentroidY,
        //Principal Properties
        I1,             // I1
        I2,             // I2
        PrincipalAngle, // PrincipalAngle
        r1,             // r1
        r2,             // r2
        S1Plus,         // S1+
        S1Minus,        // S1-
        S2Plus,         // S2+
        S2Minus,        // S2-
        Ip,             // Ip
        rp,             // rp
    }
}

namespace IXRARIX.Core.ShapeCalculator
{
    public enum PlasticProp
    {
        Zx,
        Zy,
        /// <summary>
        /// Location of the plastic neutral axis, which splits the area into equal halves.
        /// </summary>
        Xpna,
        Ypna,
    }
}
