/*
 * Holds the outcome of one unity check at a CheckPoint, along with report titles for the check,
 * its demand and its capacity. Instances are immutable. The public constructor fills the titles
 * from per-type defaults. The With methods return new copies built through private constructors,
 * which first copy every field and then replace either the unity or the titles. A check type with
 * no entry in a title switch gets generic wording: "Unity Check", "Demand" or "Capacity".
 */
using IXRARIX.Core.Utility;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Results
{
    /// <summary>Unity check result</summary> 
    public class CheckResult : ICheckResult
    {
        /// <summary>
        /// The public constructor does not assert the point, so it may be null. The unity must be
        /// non-null.
        /// </summary>
        private readonly CheckPoint m_Point;
        private readonly CheckUnity m_Unity;
        private readonly CheckType m_Type;
        private readonly string m_CheckTitle;
        private readonly string m_DemandTitle;
        private readonly string m_CapacityTitle;

        /// <summary></summary> 
        public CheckPoint Point => m_Point;

        /// <summary>
        /// This explicit implementation exposes the concrete CheckPoint through the interface's
        /// ICheckPoint type.
        /// </summary>
        ICheckPoint ICheckResult.Point => Point;

        /// <summary></summary> 
        public CheckUnity Unity => m_Unity;

        /// <summary></summary> 
        public CheckType Type => m_Type;

        /// <summary></summary> 
        public string CheckTitle => m_CheckTitle;

        /// <summary></summary> 
        public string DemandTitle => m_DemandTitle;

        /// <summary></summary> 
        public string CapacityTitle => m_CapacityTitle;

        /// <summary></summary> 
        public CheckResult(CheckType type, CheckPoint point, CheckUnity unity)
        {
            Debugging.AssertObject(unity, "unity sent to " + nameof(CheckResult));

            m_Point = point;
            m_Unity = unity;
            m_Type = type;
            // The titles are derived from the type only here. Later title changes go through
            // WithTitles, which keeps the type and leaves any copied titles as they were.
            m_CheckTitle = GetDefaultCheckTitle(type);
            m_DemandTitle = GetDefaultDemandTitle(type);
            m_CapacityTitle = GetDefaultCapacityTitle(type);
        }

        /// <summary>
        /// This chains to the copy constructor first, so the copied titles are overwritten here
        /// with the supplied, asserted strings, while point, unity and type stay as they were in
        /// the source.
        /// </summary>
        private CheckResult(CheckResult toCopy, string title, string demand, string capacity)
            : this(toCopy)
        {
            Debugging.AssertString(title, "title sent to " + nameof(CheckResult));
            Debugging.AssertString(demand, "demand sent to " + nameof(CheckResult));
            Debugging.AssertString(capacity, "capacity sent to " + nameof(CheckResult));

            m_CheckTitle = title;
            m_DemandTitle = demand;
            m_CapacityTitle = capacity;
        }

        /// <summary>
        /// Copies every field and then replaces only the unity, so WithUnity produces an updated
        /// result and leaves the original untouched.
        /// </summary>
        private CheckResult(CheckResult toCopy, CheckUnity unity)
            : this(toCopy)
        {
            Debugging.AssertObject(unity, "unity sent to " + nameof(CheckResult));
            m_Unity = unity;
        }

        /// <summary>
        /// This is the copy constructor shared by both private overloads. Because readonly fields
        /// can still be assigned in a constructor body, the chaining overloads can overwrite what
        /// it copied.
        /// </summary>
        private CheckResult(CheckResult toCopy)
        {
            Debugging.AssertObject(toCopy, "toCopy sent " + nameof(CheckResult));
            m_Point = toCopy.Point;
            m_Unity = toCopy.Unity;
            m_Type = toCopy.Type;
            m_CheckTitle = toCopy.CheckTitle;
            m_DemandTitle = toCopy.DemandTitle;
            m_CapacityTitle = toCopy.CapacityTitle;
        }

        /// <summary></summary>
        public CheckResult WithUnity(CheckUnity unity) => new CheckResult(this, unity);

        /// <summary></summary>
        public CheckResult WithTitles(string check, string demand, string capacity) => new CheckResult(this, check, demand, capacity);

        /// <summary></summary>
        public CheckResult WithTitle(string title) => WithTitles(title, DemandTitle, CapacityTitle);

        /// <summary></summary>
        public CheckResult WithDemandTitle(string title) => WithTitles(CheckTitle, title, CapacityTitle);

        /// <summary></summary>
        public CheckResult WithCapacityTitle(string title) => WithTitles(CheckTitle, DemandTitle, title);

        /// <summary>Get the default report title for a given check type</summary> 
        public static string GetDefaultCheckTitle(CheckType type)
        {
            // Any type not matched by a case, including the default enum value if it is unlisted,
            // gets the generic "Unity Check" title.
            switch (type)
            {
                case CheckType.StrongDeflection:
                    return "Strong Deflection Check";
                case CheckType.WeakDeflection:
                    return "Weak Deflection Check";
                case CheckType.Combined:
                    return "Combined Check";
                case CheckType.Axial:
                    return "Axial Check";
                case CheckType.StrongFlexure:
                    return "Strong Flexure Check";
                case CheckType.WeakFlexure:
                    return "Weak Flexure Check";
                case CheckType.StrongShear:
                    return "Strong Shear Check";
                case CheckType.WeakShear:
                    return "Weak Shear Check";
                case CheckType.CompositeBeam:
                    return "Composite Beam Check";
                case CheckType.Torsion:
                    return "Torsion Check";
                case CheckType.CombinedTorsion:
                    return "Combined Torsion Check";
                case CheckType.SeismicCompact:
                    return "Seismically Compact Check";
                case CheckType.TorsionShear:
                    return "Torsion Shear Check";
                case CheckType.TorsionNormal:
                    return "Torsion Normal Check";
                case CheckType.ShearAngleY:
                    return "Shear Angle Y Check";
                case CheckType.ShearAngleX:
                    return "Shear Angle X Check";
                case CheckType.WoodBearing:
                    return "Wood Bearing Check";
                case CheckType.BiaxialShear:
                    return "Biaxial Shear Check";
                default:
                    return "Unity Check";
            }
        }

        /// <summary>
        /// Unlike the check-title switch, this one has no case for Combined, Torsion,
        /// CombinedTorsion, WoodBearing or BiaxialShear, so those fall through to plain "Demand".
        /// </summary>
        static string GetDefaultDemandTitle(CheckType type)
        {
            switch (type)
            {
                case CheckType.StrongDeflection:
                    return "Demand dy";
                case CheckType.WeakDeflection:
                    return "Demand dz";
                case CheckType.Axial:
                    return "Demand Fx";
                case CheckType.StrongFlexure:
                // CompositeBeam shares the strong-axis flexure label, so composite beam results
                // are reported as Mz.
                case CheckType.CompositeBeam:
                    return "Demand Mz";
                case CheckType.WeakFlexure:
                    return "Demand My";
                case CheckType.StrongShear:
                    return "Demand Vy";
                case CheckType.WeakShear:
                    return "Demand Vz";
                // For this type the demand is a width-to-thickness ratio rather than a force or
                // deflection, and the label says so.
                case CheckType.SeismicCompact:
                    return "Width/Thickness";
                case CheckType.TorsionShear:
                    return "Demand Tau";
                case CheckType.TorsionNormal:
                    return "Demand Sigma";
                case CheckType.ShearAngleY:
                    return "Demand V geo. Y";
                case CheckType.ShearAngleX:
                    return "Demand V geo. X";
            }
            return "Demand";
        }

        /// <summary>
        /// Matches the demand-title switch case for case, so every type gets a paired demand and
        /// capacity label. The same five types fall back to plain "Capacity".
        /// </summary>
        static string GetDefaultCapacityTitle(CheckType type)
        {
            switch (type)
            {
                case CheckType.StrongDeflection:
                    return "Capacity dy";
                case CheckType.WeakDeflection:
                    return "Capacity dz";
                case CheckType.Axial:
                    return "Capacity Fx";
                case CheckType.StrongFlexure:
                case CheckType.CompositeBeam:
                    return "Capacity Mz";
                case CheckType.WeakFlexure:
                    return "Capacity My";
                case CheckType.StrongShear:
                    return "Capacity Vy";
                case CheckType.WeakShear:
                    return "Capacity Vz";
                case CheckType.SeismicCompact:
                    // Paired with the "Width/Thickness" demand label, this names the ratio limit
                    // that the width-to-thickness value is compared with.
                    return "λ_seismic";
                case CheckType.TorsionShear:
                    return "Capacity Tau";
                case CheckType.TorsionNormal:
                    return "Capacity Sigma";
                case CheckType.ShearAngleY:
                    return "Capacity V geo. Y";
                case CheckType.ShearAngleX:
                    return "Capacity V geo. X";
            }
            return "Capacity";
        }
    }
}
