using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Results;


namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
  /// <summary>
  /// A record of the results of a shear check, describing the demands, unity value, and parameters used
  /// </summary>
  public class PlateShearCheck
  {
    private readonly IPoint3D point;
    private readonly PlanarLocation? planarLocation;
    private readonly string combination;
    private readonly int resultCaseTag;
    private readonly bool isXDirection;
    private readonly double vu;
    private readonly double phiVn;
    private readonly double unity;
    private readonly double depth;
    private readonly IReadOnlyList<Detail> details;

    /// <summary>
    /// Every value is stored as given; unity is not recomputed from vu and phiVn, so the caller
    /// keeps the three consistent.
    /// </summary>
    public PlateShearCheck(IPoint3D point, PlanarLocation? planarLocation, string combination, int resultCaseTag,
                           bool isXDirection, double vu, double phiVn, double unity, double depth, IEnumerable<Detail> details)
    {
      this.point = point;
      this.planarLocation = planarLocation;
      this.combination = combination;
      this.resultCaseTag = resultCaseTag;
      this.isXDirection = isXDirection;
      this.vu = vu;
      this.phiVn = phiVn;
      this.unity = unity;
      this.depth = depth;
      // Duplicate details are dropped here, keeping first-seen order; a null details sequence is
      // not accepted, since Distinct is called on it directly.
      this.details = details.Distinct().ToImmutableArrayOrEmpty();
    }

    /// <summary>
    /// The point at which this shear was checked, in absolute model space
    /// </summary>
    public IPoint3D Point => point;

    /// <summary>
    /// Nullable: a check need not carry a planar location, so callers must handle the missing case.
    /// </summary>
    public PlanarLocation? PlanarLocation => planarLocation;

    /// <summary>
    /// The name of the Combination that generated the demands
    /// </summary>
    public string Combination => combination;

    /// <summary>
    /// The tag of the ResultCase that generated the demands
    /// </summary>
    public int ResultCaseTag => resultCaseTag;

    /// <summary>
    /// True if this check checked nodal shear in the x direction
    /// </summary>
    public bool IsXDirection => isXDirection;

    /// <summary>
    /// The demand on the node we checked for shear
    /// </summary>
    public double Vu => vu;

    /// <summary>
    /// The capacity of the node for shear
    /// </summary>
    public double PhiVn => phiVn;

    /// <summary>
    /// The unity we got
    /// </summary>
    public double Unity => unity;

    /// <summary>
    /// The effective depth used in the check
    /// </summary>
    public double Depth => depth;

    /// <summary>
    /// Additional fields describes as a list of details
    /// </summary>
    public IReadOnlyList<Detail> Details => details;
  }
}
