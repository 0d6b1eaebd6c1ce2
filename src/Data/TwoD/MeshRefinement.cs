/*
 * Holds three lengths for refining a mesh: an offset distance and the element lengths at its start
 * and end. It can validate them, print them in small length units, compare them within a tolerance
 * and write or read them as versioned binary. The nested Builder is the editable form: Assign
 * copies a refinement in, using Default when given null, and ToImmutable gives null when Refine is
 * off, so a null refinement means no refinement. Write and the stream constructor must read and
 * write the same fields in the same order.
 */
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.TwoD;

public sealed class MeshRefinement
{
    /// <summary>
    /// Fallback values that Builder.Assign loads into the editor when it is handed a null
    /// refinement.
    /// </summary>
    private static readonly MeshRefinement defaultRefinement = new(8, 0.25, 3);
    public static MeshRefinement Default => defaultRefinement;

    readonly double offset;
    readonly double elementLength1;
    readonly double elementLength2;
    public double Offset => offset;
    public double ElementLength1 => elementLength1;
    public double ElementLength2 => elementLength2;

    public MeshRefinement(double offset, double elementLength1, double elementLength2)
    {
        this.offset = offset;
        this.elementLength1 = elementLength1;
        this.elementLength2 = elementLength2;
    }

    /// <summary>
    /// Returns null when the values are valid, otherwise the first failing message. A zero offset
    /// passes, but element lengths must be strictly positive because Refine steps outward by them.
    /// </summary>
    public string IsValid()
    {
        if (Offset     < 0) return "Offset cannot be negative.";
        if (ElementLength1 <= 0 || ElementLength2 <= 0) return "Element lengths must be positive.";
        return null;
    }

    public string Report()
        => Format("Offset"              , Offset       ) + 
           ", " +
           Format("Element Length at Start", ElementLength1) +
           ", " +
           Format("Element Length at End"  , ElementLength2);

    string Format(string name, double  value) => name + " = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, value, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

    /// <summary>
    /// All three fields go through DoubleUtility.Equals instead of exact ==, so values that differ
    /// only by rounding still count as equal.
    /// </summary>
    static bool Tol(double a, double b) => DoubleUtility.Equals(a, b);
    public bool Equals(MeshRefinement other)
        => other is {}
        && Tol(Offset        , other.Offset        )
        && Tol(ElementLength1, other.ElementLength1)
        && Tol(ElementLength2, other.ElementLength2)
        ;
    public override bool Equals(object obj) => Equals(obj as MeshRefinement);
    /// <summary>
    /// Every instance hashes to 0, so values that are equal within the tolerance but have different
    /// bits still fall into the same hash bucket and stay consistent with Equals.
    /// </summary>
    public override int GetHashCode() => 0;

    /// <summary>
    /// Two nulls are equal, and a null is never equal to a non-null; otherwise the tolerant Equals
    /// decides.
    /// </summary>
    public static bool operator ==(MeshRefinement x, MeshRefinement y) => (ReferenceEquals(x, y) || ((x is {}) && y is {} && x.Equals(y)));
    public static bool operator !=(MeshRefinement x, MeshRefinement y) => !(x == y);

    /// <summary>
    /// The layout is the version, the three doubles, then the version again. The stream constructor
    /// reads it back in exactly this order.
    /// </summary>
    public void Write(BinaryWriter stream)
    {
        stream.Write(Version);
        stream.Write(Offset);
        stream.Write(ElementLength1);
        stream.Write(ElementLength2);
        stream.Write(Version);
    }

    public MeshRefinement(BinaryReader stream)
    {
        // The value from CheckVersion is handed to DoubleCheckVersion after the three doubles are
        // read, matching the trailing version that Write emits.
        var a = ReadFile.CheckVersion(stream, "MeshRefinement", Version);
        offset = stream.ReadDouble();
        elementLength1 = stream.ReadDouble();
        elementLength2 = stream.ReadDouble();
        ReadFile.DoubleCheckVersion(stream, a);
    }

    private const int Version = 20210812;

    public class Builder : UIObject
    {
        public Builder(MeshRefinement mr) => Assign(mr);
        /// <summary>
        /// Returns null when Refine is unchecked, whatever the other fields hold.
        /// </summary>
        public MeshRefinement ToImmutable() => !Refine ? null : new MeshRefinement(Offset, ElementLength1, ElementLength2);

        public void Assign(MeshRefinement mr)
        {
            // Refine records whether a real refinement was given. Default then fills the fields so
            // the editor shows usable numbers if the user turns refinement on.
            Refine = mr is not null;
            mr ??= Default;
            Offset  = mr.Offset;
            ElementLength1  = mr.ElementLength1;
            ElementLength2 = mr.ElementLength2;
        }

        bool refine;
        [Category   ("Mesh Refinement")]
        [DisplayName("Refine?")]
        [Description("Do you want to refine the mesh at the model object?")]
        public bool Refine { get => refine; set => refine = value; }

        double offset;
        [Category("Mesh Refinement")]
        [Description("Distance to refine the mesh from the face of the model object.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT)]
        [DisplayName("Offset")]
        public double Offset { get => offset; set => offset = value; }

        double elementLength1;
        [Category("Mesh Refinement")]
        [DisplayName("Element Length at Start")]
        [Units(ETUnit.LENGTH_SMALL_UNIT)]
        [Description("Element size at the circle that circumscribes the model object.")]
        public double ElementLength1 { get => elementLength1; set => elementLength1 = value; }

        double elementLength2;
        [Category("Mesh Refinement")]
        [DisplayName("Element Length at End")]
        [Description("Element size at the offset distance from the circle that circumscribes the model object.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT)]
        public double ElementLength2 { get => elementLength2; set => elementLength2 = value; }

        /// <summary>
        /// Refine itself follows the base visibility rule; every other property is shown only while
        /// Refine is checked.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
            => propertyName == nameof (Refine) ? base.Visible(propertyName, categoryName) : Refine;
    }
}
