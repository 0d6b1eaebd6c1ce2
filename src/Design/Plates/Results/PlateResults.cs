/*
 * Describes where plate demands are checked and what came out. A DemandLocation pairs an optional
 * planar index with a point, and a CheckPoint pairs a location with the PlateDemands it reads
 * from. A CheckResult pairs a check point with its unity, and a PlateCheck gathers the results for
 * one plate or holds an error in their place. A CheckPoint is written as its result case tag plus
 * its location and is reloaded by looking that tag up in a dictionary of PlateDemands.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Model;
using IXRARIX.Design.Plates.Model;
using IXRARIX.Design.Results;

#nullable disable
namespace IXRARIX.Design.Plates.Results;

public sealed class DemandLocation : IPoint3D
{
    private readonly PlanarLocation? mIndex;
    private readonly IPoint3D mPoint;

    public DemandLocation(PlanarLocation? index, IPoint3D location)
    {
        mIndex = index;
        Debugging.AssertObject(location, "location sent to demand location");
        mPoint = location;
    }

    public PlanarLocation? Index => mIndex;

    public IPoint3D Point => mPoint;

    /// <summary>
    /// The index is written as a presence flag, followed by a short only when present, so
    /// PlanarLocation values are stored in 16 bits. The point is always three doubles.
    /// </summary>
    public void Write(BinaryWriter stream)
    {
        stream.Write(20170209);
        stream.Write(Index.HasValue);
        if (Index.HasValue) stream.Write((short) Index.Value);
        stream.Write(Point.X);
        stream.Write(Point.Y);
        stream.Write(Point.Z);
        stream.Write(20170209);
    }

    public DemandLocation(BinaryReader stream)
    {
        int version = ReadFile.CheckVersion(stream, nameof(DemandLocation), 20170209);
        mIndex = null;
        if (stream.ReadBoolean()) mIndex = (PlanarLocation) stream.ReadInt16();
        // The reloaded point is a new Point3D, whatever type the saved point had.
        mPoint = new Point3D(stream.ReadDouble(), stream.ReadDouble(), stream.ReadDouble());
        ReadFile.DoubleCheckVersion(stream, version);
    }

    /// <summary>
    /// Forwarding IPoint3D to Point lets a DemandLocation be passed wherever a point is expected.
    /// </summary>
    double IPoint3D.X => Point.X;

    double IPoint3D.Y => Point.Y;

    double IPoint3D.Z => Point.Z;

    public override bool Equals(object obj) => Equals(obj as DemandLocation);

    /// <summary>
    /// The hash uses Index alone, or 0 when there is no index. Equals also requires equal indexes
    /// and compares points with IsSameLocation.
    /// </summary>
    public override int GetHashCode() => Index?.GetHashCode() ?? 0;

    public bool Equals(DemandLocation /*?*/ other) =>
        other is not null && Index == other.Index && Point.IsSameLocation(other.Point);

    public static bool operator ==(DemandLocation /*?*/ a, DemandLocation /*?*/ b)
    {
        if (a is null) return b is null;
        if (b is null) return false;
        return a.Equals(b);
    }

    public static bool operator !=(DemandLocation /*?*/ a, DemandLocation /*?*/ b) => !(a == b);
}

public sealed class CheckPoint : ICheckPoint
{
    private readonly PlateDemands mPlateResults;
    private readonly DemandLocation mLocation;
    /// <summary>
    /// The results lookup waits until ResultsHere is first called and is then cached for the life
    /// of the check point.
    /// </summary>
    private readonly Lazy<IPlateResultLocation> mHere;

    public CheckPoint(PlateDemands plateResults, DemandLocation location)
    {
        Debugging.AssertObject(plateResults, "plateResults sent to CheckPoint");
        Debugging.AssertObject(location, "location sent to CheckPoint");
        mPlateResults = plateResults;
        mLocation = location;
        mHere = GetLocation();
    }

    public DemandParent Parent => Result.Parent;

    public PlateDemands Result => mPlateResults;

    public DemandLocation Location => mLocation;

    public IPlateResultLocation ResultsHere() => mHere.Value;

    /// <returns>
    /// Returns a lazy lookup of the correct results location for the check.<br/>
    /// If no index is saved, use the saved X, Y, and Z.<br/>
    /// Otherwise use the indexed location.
    /// </returns>
    private Lazy<IPlateResultLocation> GetLocation() => new(
        () => Result.ResultLocation(Location)
    );

    public void Write(BinaryWriter stream)
    {
        stream.Write(20170209);
        stream.Write(Result.ResultCaseTag);
        Location.Write(stream);
        stream.Write(20170209);
    }

    public CheckPoint(BinaryReader stream, Dictionary<int, PlateDemands> results)
    {
        int version = ReadFile.CheckVersion(stream, nameof(CheckPoint), 20170209);
        // The dictionary lookup throws if no PlateDemands exists for the saved tag.
        mPlateResults = results[stream.ReadInt32()];
        mLocation = new DemandLocation(stream);
        ReadFile.DoubleCheckVersion(stream, version);
        mHere = GetLocation();
    }

    public override bool Equals(object obj) => Equals(obj as CheckPoint);

    /// <summary>
    /// Parent comes from Result, and equal Results require equal Parents, so equal check points
    /// share a hash.
    /// </summary>
    public override int GetHashCode() => Parent.GetHashCode();

    public bool Equals(CheckPoint /*?*/ other) =>
        other is not null && Result == other.Result && Location == other.Location;

    public static bool operator ==(CheckPoint /*?*/ a, CheckPoint /*?*/ b)
    {
        if (a is null) return b is null;
        if (b is null) return false;
        return a.Equals(b);
    }

    public static bool operator !=(CheckPoint /*?*/ a, CheckPoint /*?*/ b) => !(a == b);
}

public class CheckResult : ICheckResult
{
    private readonly CheckPoint mPoint;
    private readonly CheckUnity mUnity;

    public CheckResult(CheckPoint point, CheckUnity unity)
    {
        Debugging.AssertObject(unity, "unity sent to CheckResult");
        mPoint = point;
        mUnity = unity;
    }

    public CheckPoint Point => mPoint;

    public CheckUnity Unity => mUnity;

    ICheckPoint ICheckResult.Point => Point;

    /// <summary>
    /// The titles are virtual so derived results can relabel them.
    /// </summary>
    public virtual string CheckTitle => "Unity Check";
    public virtual string DemandTitle => "Demand";
    public virtual string CapacityTitle => "Capacity";
}

public class PlateCheck : IDesignCheck<CheckResult>
{
    private readonly IReadOnlyList<CheckResult> mChecks;
    private readonly string mError;
    private readonly int mPlateID;
    private readonly string mWarning;

    public PlateCheck(int plateID, IEnumerable<CheckResult> /*not-null*/ checks)
    {
        Debugging.AssertObject(checks, "checks sent to PlateCheck");
        mPlateID = plateID;
        mError = null;
        mWarning = null;
        mChecks = checks.ToImmutableArray();
    }

    // don't use this error ctor without an error
    public PlateCheck(int plateID, string /*not-null*/ error)
    {
        Debugging.AssertString(error, "don't use the PlateCheck error ctor without an error");
        mPlateID = plateID;
        mError = error;
        mWarning = null;
        mChecks = ImmutableArray<CheckResult>.Empty;
    }

    /// <summary>
    /// Chains to the public results constructor, then adds the warning.
    /// </summary>
    protected PlateCheck(int plateID, IEnumerable<CheckResult> /*not-null*/ checks, string warning)
        : this(plateID, checks) =>
        mWarning = warning;

    private PlateCheck(int plateID, string error, string warning, ImmutableArray<CheckResult> checks)
    {
        mPlateID = plateID;
        mError = error;
        mWarning = warning;
        mChecks = checks;
    }

    public int PlateID => mPlateID;

    public IReadOnlyList<CheckResult> Checks => mChecks;
    public double WorstUnity => this.WorstUnity();

    public IReadOnlyList<string> Errors => this.ConcatErrors(mError.SequenceOne());

    public IReadOnlyList<string> Warnings => this.ConcatWarnings(mWarning.SequenceOne());

    // don't call this too often because it will re-allocate checks
    public virtual PlateCheck WithWarning(string warning)
    {
        // A null warning returns this instance unchanged. Otherwise a new PlateCheck keeps the
        // plate ID, error and checks, with the given warning in place of any earlier one.
        if (warning == null) return this;
        return new PlateCheck(PlateID, mError, warning, Checks.ToImmutableArray());
    }
}
