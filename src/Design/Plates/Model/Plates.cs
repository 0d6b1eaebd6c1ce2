/*
 * Holds the plate-level model for the slab checks. DesignPlate fixes a plate's geometry, local
 * axes, ID and material. PlateDemands ties one plate result set to its DemandParent and maps
 * demand locations to result locations. PlateDemandSet lists the check points for bending and for
 * shear. Each type writes itself to a BinaryWriter and has a stream constructor that reads the
 * same fields back in the same order. Reading a PlateDemandSet also needs a dictionary of
 * PlateDemands keyed by result case tag, so those must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Model;
using IXRARIX.Design.Plates.Results;

#nullable disable
namespace IXRARIX.Design.Plates.Model;

/// <summary>
/// Geometry members forward to the stored core plate and axis members to the stored transformation;
/// only the ID and material are held directly.
/// </summary>
public sealed class DesignPlate : IPlate
{
    /// <summary>
    /// The core plate.  This is actually a flattened plate.
    /// </summary>
    private readonly ImmutablePlate mCore;

    /// <summary>
    /// The transform from 3D space to local space.
    /// </summary>
    private readonly ImmutableTransformation mTransform;

    private readonly int mID;
    private readonly Material /*not-null*/ mMaterial;

    /// <summary>
    /// Creates a plate based on the corner points, without using the whole model.
    /// </summary>
    public DesignPlate(int id, Material /*not-null*/ material, IPlate /*not-null*/ plate)
    {
        // The source plate is read twice, once for its immutable copy and once for its planar
        // transformation, and is not itself kept.
        mID = id;
        mMaterial = material;
        mCore = plate.ToImmutable();
        mTransform = plate.PlanarTransformationMatrix();
    }

    public int ID => mID;

    public Material /*not-null*/ Material => mMaterial;

    // the following properties match IPlate
    // don't include the properties from ImmutablePlate because the derived class may override some

    string IPlate.Name => mCore.Name;

    public double Thickness => mCore.Thickness;

    /// <summary>
    /// Name, Area, Centroid and Normal are implemented explicitly, so they are reachable only
    /// through an IPlate reference.
    /// </summary>
    double IPlate.Area => mCore.Area;

    public IVector3D LocalX => mTransform.LocalX;

    public IVector3D LocalY => mTransform.LocalY;

    public IVector3D LocalZ => mTransform.LocalZ;

    public IReadOnlyList<IPoint3D> /*not-null*/ CornerPoints => mCore.CornerPoints;

    IPoint3D IPlate.Centroid => mCore.Centroid;

    IVector3D IPlate.Normal => mCore.Normal;

    /// <summary>
    /// The write order is marker, core plate, transformation, ID, material, then the marker again.
    /// The stream constructor reads in exactly this order, so any new field must take the same
    /// position in both.
    /// </summary>
    public void Write(BinaryWriter stream)
    {
        stream.Write(20170209);
        mCore.Write(stream);
        mTransform.Write(stream);
        stream.Write(ID);
        MaterialFactory.Write(stream, Material);
        stream.Write(20170209);
    }

    public DesignPlate(BinaryReader stream)
    {
        // The version returned here goes to DoubleCheckVersion after the material is read,
        // matching the marker that Write places at both ends.
        int version = ReadFile.CheckVersion(stream, nameof(DesignPlate), 20170209);
        mCore = new ImmutablePlate(stream);
        mTransform = new ImmutableTransformation(stream);
        mID = stream.ReadInt32();
        mMaterial = MaterialFactory.Read(stream);
        ReadFile.DoubleCheckVersion(stream, version);
    }


    public override bool Equals(object obj) => Equals(obj as DesignPlate);

    /// <summary>
    /// Hashing on ID alone agrees with Equals, which also requires equal IDs. Plates with the same
    /// ID but different material or geometry share a hash yet compare unequal.
    /// </summary>
    public override int GetHashCode() => ID;

    /// <summary>
    /// Material is compared with IsSameMaterial, while the core plate and transformation use their
    /// own == operators.
    /// </summary>
    public bool Equals(DesignPlate /*?*/ other) => other is not null &&
                                                   ID == other.ID &&
                                                   Material.IsSameMaterial(other.Material) &&
                                                   mCore == other.mCore &&
                                                   mTransform == other.mTransform;

    public static bool operator ==(DesignPlate /*?*/ a, DesignPlate /*?*/ b)
    {
        if (a is null) return b is null;
        if (b is null) return false;
        return a.Equals(b);
    }

    public static bool operator !=(DesignPlate /*?*/ a, DesignPlate /*?*/ b) => !(a == b);
}

/// <summary>
/// Plate stresses at all integration points.
/// </summary>
public sealed class PlateDemands
{
    private readonly DemandParent mParent;

    /// <summary>
    /// Plate and plate stress specific data.
    /// </summary>
    private ImmutablePlateResult /*not-null*/ mCore;

    /// <summary>
    /// Creates the plate demands for a demand parent.
    /// </summary>
    /// <param name="core">Plate results for plate.</param>
    public PlateDemands(DemandParent /*not-null*/ parent, ImmutablePlateResult /*not-null*/ core)
    {
        Debugging.AssertObject(parent, "parent sent to PlateDemands");
        Debugging.AssertObject(core, "core sent to PlateDemands");
        mParent = parent;
        mCore = core;
    }

    /// <summary>
    /// CheckPoint writes this tag to name its PlateDemands, and on reading it is looked up in the
    /// dictionary passed to PlateDemandSet.
    /// </summary>
    public int ResultCaseTag => Parent.ResultCaseTag;

    public DemandParent Parent => mParent;

    public IPoint3D Location(PlanarLocation index) => mCore.Plate.Location(index);

    /// <summary>
    /// Finds the best results location for the demand location.
    /// </summary>
    public IPlateResultLocation ResultLocation(DemandLocation location)
    {
        // A location without a planar index is resolved by its saved coordinates. For example,
        // Index null with point (1, 2, 0) calls ResultAtPoint(1, 2, 0). With an index, the indexed
        // result is taken and the coordinates are ignored.
        if (!location.Index.HasValue)
        {
            var point = location.Point;
            return mCore.ResultAtPoint(point.X, point.Y, point.Z);
        }

        return mCore[location.Index.Value];
    }


    public override bool Equals(object obj) => Equals(obj as PlateDemands);

    public override int GetHashCode() => Parent.GetHashCode();

    public bool Equals(PlateDemands /*?*/ other) => other is not null &&
                                                    mCore == other.mCore &&
                                                    Parent.Equals(other.Parent);

    public static bool operator ==(PlateDemands /*?*/ a, PlateDemands /*?*/ b)
    {
        if (a is null) return b is null;
        if (b is null) return false;
        return a.Equals(b);
    }

    public static bool operator !=(PlateDemands /*?*/ a, PlateDemands /*?*/ b) => !(a == b);
}

/// <summary>
/// List of integration points for each result type.<br/>
/// Points may be equal if a combination is both bending and shear.
/// </summary>
public sealed class PlateDemandSet
{
    public PlateDemandSet(IEnumerable<CheckPoint> /*not-null*/ bending, IEnumerable<CheckPoint> /*not-null*/ shear)
    {
        BendingPoints = bending.ToImmutableList();
        ShearPoints = shear.ToImmutableList();
    }

    /// <summary>
    /// Both properties refer to the same list instance. Write still emits the points twice, and
    /// reading them back gives two separate lists with equal contents, which Equals treats as
    /// equal.
    /// </summary>
    public PlateDemandSet(IEnumerable<CheckPoint> /*not-null*/ shearAndBending)
    {
        BendingPoints = shearAndBending.ToImmutableList();
        ShearPoints = BendingPoints;
    }

    public IReadOnlyList<CheckPoint> /*not-null*/ BendingPoints { get; }
    public IReadOnlyList<CheckPoint> /*not-null*/ ShearPoints { get; }

    /// <summary>
    /// Just singleton representing all-empty results.<br/>
    /// This is used to indicate no load combinations.
    /// </summary>
    public static PlateDemandSet Empty { get; } =
        new(ImmutableList<CheckPoint>.Empty, ImmutableList<CheckPoint>.Empty);

    /// <summary>
    /// Each CheckPoint stores only its result case tag and location, not the results themselves.
    /// </summary>
    public void Write(BinaryWriter stream)
    {
        stream.Write(20170209);

        stream.Write(BendingPoints.Count);
        foreach (var point in BendingPoints) point.Write(stream);

        stream.Write(ShearPoints.Count);
        foreach (var point in ShearPoints) point.Write(stream);

        stream.Write(20170209);
    }

    /// <summary>
    /// results must hold a PlateDemands for every tag the check points wrote, or the dictionary
    /// indexer throws KeyNotFoundException. Points with the same tag share one PlateDemands
    /// instance after reading.
    /// </summary>
    public PlateDemandSet(BinaryReader stream, Dictionary<int, PlateDemands> results)
    {
        int version = ReadFile.CheckVersion(stream, nameof(PlateDemandSet), 20170209);

        int count = stream.ReadInt32();
        var temp = new List<CheckPoint>();
        for (int i = 0; i < count; i++) temp.Add(new CheckPoint(stream, results));
        BendingPoints = temp.ToImmutableList();

        // Clearing is possible here because ToImmutableList has already copied the bending points.
        temp.Clear();
        count = stream.ReadInt32();
        for (int i = 0; i < count; i++) temp.Add(new CheckPoint(stream, results));
        ShearPoints = temp.ToImmutableList();

        ReadFile.DoubleCheckVersion(stream, version);
    }


    public override bool Equals(object obj) => Equals(obj as PlateDemandSet);

    /// <summary>
    /// Equal sets have equal list lengths, so the count sum is a consistent but coarse hash. For
    /// example, 3 bending plus 2 shear hashes to 5, the same as 4 plus 1.
    /// </summary>
    public override int GetHashCode() => BendingPoints.Count + ShearPoints.Count;

    /// <summary>
    /// Points are compared in order, so the same points in another order make the sets unequal.
    /// </summary>
    public bool Equals(PlateDemandSet /*?*/ other) => other is not null &&
                                                      BendingPoints.SequenceEqual(other.BendingPoints,
                                                          CompareCheckPoints.Instance) &&
                                                      ShearPoints.SequenceEqual(other.ShearPoints,
                                                          CompareCheckPoints.Instance);

    public static bool operator ==(PlateDemandSet /*?*/ a, PlateDemandSet /*?*/ b)
    {
        if (a is null) return b is null;
        if (b is null) return false;
        return a.Equals(b);
    }

    public static bool operator !=(PlateDemandSet /*?*/ a, PlateDemandSet /*?*/ b) => !(a == b);

    /// <summary>
    /// Routes SequenceEqual through CheckPoint's == operator, which treats two nulls as equal, and
    /// gives null a hash of 0.
    /// </summary>
    private class CompareCheckPoints : IEqualityComparer<CheckPoint>
    {
        public static CompareCheckPoints Instance { get; } = new();
        public bool Equals(CheckPoint /*?*/ x, CheckPoint /*?*/ y) => x == y;
        public int GetHashCode(CheckPoint /*?*/ obj) => obj?.GetHashCode() ?? 0;
    }
}
