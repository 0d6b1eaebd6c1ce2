using IXRARIX.Core.Utility.Reflection;
using System.ComponentModel;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// A rolled HSS shape, having only hard fillets at connections (not straight)
    /// </summary>
    public interface IRolledRectangularTube : IRectangularTube
    {
        /// <summary>
        /// Fillet on the inside of the corner
        /// </summary>
        [DisplayName("Inside Fillet, r1")]
        [Category("Dimensions"),
        Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE),
        Description("Radius of the inside corner fillets, length units.")]
        double InsideFillet { get; }

        /// <summary>
        /// Both corner radii allow zero. Each radius is declared separately from the wall thickness
        /// rather than derived from it.
        /// </summary>
        [DisplayName("Outside Fillet, r2")]
        [Category("Dimensions"),
        Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE),
        Description("Radius of the outside corner fillets, length units.")]
        double OutsideFillet { get; }
    }
}
