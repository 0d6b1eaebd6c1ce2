/*
 * Models one load on one structural member: uniform, linear, single-point, temperature,
 * wind-on-ice or ice-weight. Location is stored as fractions of the member length, so a load keeps
 * its relative position when the member changes length. The explicit IMemberLoad members translate
 * the stored type, direction and full-length state into the FEA enums. Binary Write and Read share
 * one field order, with a version number before and after it; the XML Read converts absolute
 * offsets and bit-coded directions into the stored form. For the two ice types,
 * RecalculateASCE7Wind derives both magnitudes from the owning ServiceCase and the criteria, using
 * the section geometry, design ice thickness and wind pressure.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Load;
using IXRARIX.Data.Shapes;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Load.Combined;
using System;
using System.IO;
using System.Xml.Linq;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Units;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    /// <summary>
    /// Load&lt;Member&gt; makes Element the loaded member, and Member is its typed view. Every
    /// setter in this class calls CheckID before it changes state.
    /// </summary>
    public class MemberLoad : Load<Member>, IMemberLoad
    {
        private MemberLoadType mLoadType;
        private MemberLoadDirection mDirection;
        /// <summary>
        /// Magnitudes are in the unit given by Unit, and their sign sets the sense along Direction.
        /// The defaults of -1.2 point along negative global Y.
        /// </summary>
        private double mStartMagnitude;
        private double mEndMagnitude;
        /// <summary>
        /// Fractions of member length, normally 0 to 1. StartOffset and EndOffset multiply them by
        /// Member.Length. A SinglePoint load is placed by the start fraction, and the XML reader
        /// sets the end fraction equal to it.
        /// </summary>
        private double mStartOffsetFraction;
        private double mEndOffsetFraction;
        private bool mIsProjected;
        /// <summary>
        /// When true, and the load is not SinglePoint, the offset getters report 0 and the full
        /// member length whatever the stored fractions are.
        /// </summary>
        private bool mIsFullLength;
        private double mIceThickness;
        /// <summary>
        /// Used directly as the design pressure whenever mUseASCE7IceWind is false.
        /// </summary>
        private double mWindPressure;
        private bool mUseASCE7IceWind;
        private bool mReverseASCE7Direction;
        /// <summary>
        /// When true, mOverrideCfValue replaces ASCE7CfValue in DesignWindPressure.
        /// </summary>
        private bool mShouldOverrideCf;
        private double mOverrideCfValue;

        /// <summary>
        /// With no member attached, any getter that reads Member (offsets, IsValid, the ice math)
        /// needs Member set first.
        /// </summary>
        public MemberLoad()
        {
            mLoadType = MemberLoadType.Uniform;
            mDirection = MemberLoadDirection.ForceGlobalY;
            mStartMagnitude = -1.2;
            mEndMagnitude = -1.2;
            mStartOffsetFraction = 0.0;
            mEndOffsetFraction = 1.0;
            mIsProjected = false;
            mIsFullLength = true;
            mIceThickness = 0.5;
            mWindPressure = 1.0;
            mUseASCE7IceWind = false;
            mReverseASCE7Direction = false;
            mOverrideCfValue = 1;
            mShouldOverrideCf = false;
        }

        /// <summary>
        /// Uses the same defaults as the parameterless constructor. mShouldOverrideCf keeps the C#
        /// default of false.
        /// </summary>
        public MemberLoad(Member m)
            : base(m)
        {
            mLoadType = MemberLoadType.Uniform;
            mDirection = MemberLoadDirection.ForceGlobalY;
            mStartMagnitude = -1.2;
            mEndMagnitude = -1.2;
            mStartOffsetFraction = 0.0;
            mEndOffsetFraction = 1.0;
            mIsProjected = false;
            mIsFullLength = true;
            mIceThickness = 0.5;
            mWindPressure = 1.0;
            mUseASCE7IceWind = false;
            mReverseASCE7Direction = false;
            mOverrideCfValue = 1;
        }

        /// <summary>
        /// The base constructor copies the base state, and Copy copies all fourteen load fields.
        /// </summary>
        public MemberLoad(MemberLoad toCopy)
            : base(toCopy)
        {
            Copy(toCopy);
        }

        /// <summary>
        /// Fractions are copied unchanged, so a load at fraction 0.25 lands a quarter of the way
        /// along newMember. Resetting the end fraction to 1.0 for full-length, non-point loads
        /// keeps the stored fraction in step with what EndOffset reports.
        /// </summary>
        public MemberLoad(MemberLoad toCopy, Member newMember)
            : base(toCopy, newMember)
        {
            Copy(toCopy);
            if (mIsFullLength && mLoadType != MemberLoadType.SinglePoint)
                mEndOffsetFraction = 1.0;
        }

        public override Load Clone()
        {
            return new MemberLoad(this);
        }

        public string MemberName
        {
            get
            {
                return Element.Name;
            }
        }

        public Member Member
        {
            get
            {
                return this.Element;
            }
            set
            {
                CheckID();
                Element = value;
            }
        }

        /// <summary>
        /// Analysis code reads the load's position from the member's line geometry.
        /// </summary>
        ILine3D IMemberLoad.MemberLocation
        {
            get
            {
                return Member;
            }
        }

        public MemberLoadType LoadType
        {
            get
            {
                return mLoadType;
            }
            // The direction is adjusted before the type is stored. TempGradient keeps a local Y or
            // Z moment and otherwise switches to local Y. TempChange forces axial. Every other
            // type leaves Direction as it is.
            set
            {
                CheckID();
                if (value == MemberLoadType.TempGradient)
                    ValidateGradientDirection();
                else if (value == MemberLoadType.TempChange)
                    mDirection = MemberLoadDirection.AxialForce;
                mLoadType = value;
            }
        }

        IXRARIX.FEA.Load.MemberLoadType IMemberLoad.LoadType
        {
            get
            {
                return LoadType.FEAType();
            }
        }

        public MemberLoadDirection Direction
        {
            get
            {
                return mDirection;
            }
            set
            {
                CheckID();
                mDirection = value;
            }
        }

        /// <summary>
        /// Maps the member load direction to a global degree of freedom, and IsLocal tells the
        /// analysis whether that direction is in member axes.
        /// </summary>
        GlobalDOF IMemberLoad.Direction
        {
            get
            {
                return Direction.DOF();
            }
        }

        bool IMemberLoad.IsLocal
        {
            get
            {
                return Direction.IsLocal();
            }
        }

        public double StartMagnitude
        {
            get
            {
                return mStartMagnitude;
            }
            set
            {
                CheckID();
                mStartMagnitude = value;
            }
        }

        public double EndMagnitude
        {
            get
            {
                return mEndMagnitude;
            }
            set
            {
                CheckID();
                mEndMagnitude = value;
            }
        }

        /// <summary>
        /// Absolute distance from the member start. Example: length 10 and fraction 0.25 gives 2.5,
        /// and setting 2.5 stores 0.25. The setter divides by Member.Length, so the member must be
        /// set and have nonzero length for the fraction to be finite.
        /// </summary>
        public double StartOffset
        {
            get
            {
                if (IsFullLength && LoadType != MemberLoadType.SinglePoint)
                    return 0.0;
                return mStartOffsetFraction * Member.Length;
            }
            set
            {
                CheckID();
                mStartOffsetFraction = value / Member.Length;
            }
        }

        /// <summary>
        /// Stores a fraction directly, with no length conversion. The range is checked only later,
        /// by IsValid.
        /// </summary>
        public void SetStartFraction(double value)
        {
            CheckID();
            mStartOffsetFraction = value;
        }

        /// <summary>
        /// Mirrors StartOffset. A full-length, non-point load always reports the whole member
        /// length.
        /// </summary>
        public double EndOffset
        {
            get
            {
                if (IsFullLength && LoadType != MemberLoadType.SinglePoint)
                    return Member.Length;
                return mEndOffsetFraction * Member.Length;
            }
            set
            {
                CheckID();
                mEndOffsetFraction = value / Member.Length;
            }
        }

        public void SetEndFraction(double value)
        {
            CheckID();
            mEndOffsetFraction = value;
        }

        public bool IsProjected
        {
            get
            {
                return mIsProjected;
            }
            set
            {
                CheckID();
                mIsProjected = value;
            }
        }

        public bool IsFullLength
        {
            get
            {
                return mIsFullLength;
            }
            set
            {
                CheckID();
                mIsFullLength = value;
            }
        }

        /// <summary>
        /// Analysis-facing rule, which differs from the public flag. Point loads are never full
        /// length. Uniform and linear loads also count when both offsets lie within 0.001 of the
        /// member ends. Temperature and ice loads always span the whole member. A type not listed
        /// here throws.
        /// </summary>
        bool IMemberLoad.IsFullLength
        {
            get
            {
                switch (LoadType)
                {
                    case MemberLoadType.SinglePoint:
                        return false;
                    case MemberLoadType.Uniform:
                    case MemberLoadType.Linear:
                        return mIsFullLength || IsApproxStart() && IsApproxEnd();
                    case MemberLoadType.TempChange:
                    case MemberLoadType.TempGradient:
                    case MemberLoadType.WindOnIce:
                    case MemberLoadType.IceWeight:
                        return true;
                }
                throw new IXRARIXException("Add a new MemberLoadType?");
            }
        }

        /// <summary>
        /// A load is a moment when its direction's degree-of-freedom type is a rotation.
        /// </summary>
        public bool IsMoment
        {
            get
            {
                return Direction.GetDOFType() == DOFType.Rotation;
            }
        }

        /// <summary>
        /// The unit depends on both type and direction, so the same magnitude can mean force per
        /// length, force or moment.
        /// </summary>
        public ETUnit Unit
        {
            get
            {
                return LoadType.Unit(Direction);
            }
        }

        /// <summary>
        /// Returns the first failing message, or null when every check passes. The member null
        /// check comes first because every later check dereferences Member.
        /// </summary>
        public override string IsValid()
        {
            if (Member == null)
                return "Loaded member must be defined";

            if (LoadType != MemberLoadType.SinglePoint && DoubleUtility.Equals(mStartOffsetFraction, mEndOffsetFraction))
                return "Start and end offsets cannot be the same";

            if (mStartOffsetFraction < 0.0 || mStartOffsetFraction > 1.0)
                return "Start offset must be between 0 and the member length";

            if (mEndOffsetFraction > 1.0)
                return "End offset cannot be greater than member length";

            if (LoadType != MemberLoadType.SinglePoint && mStartOffsetFraction > mEndOffsetFraction)
                return "Start offset cannot be greater than end offset";

            // Only two zero magnitudes are rejected, so a linear load may start or end at zero.
            // SetMagnitude replaces a computed zero with 0.00001 so that derived ice loads pass
            // this check.
            if (DoubleUtility.IsZero(mStartMagnitude) && DoubleUtility.IsZero(mEndMagnitude))
                return "Member loads must have non-zero magnitude";

            if (Member.Action != OneWayAction.Normal)
                return "Member loads can not be placed on one-way members";

            // These placement checks apply only when Parent is a ServiceCase. Loads under any
            // other parent skip them.
            if (mLoadType == MemberLoadType.WindOnIce &&
                Parent is ServiceCase && !LoadUtilities.IsWind(((ServiceCase)Parent).LoadSource))
                return "Wind on ice loads are only allowed in wind service cases";

            if (mLoadType == MemberLoadType.IceWeight &&
                Parent is ServiceCase && ((ServiceCase)Parent).LoadSource != LoadSource.Ice_Weight_Loads)
                return "Ice weight loads are only allowed in ice weight service cases";

            // Depth and diameter are computed from the section outline, so ice loads need a shape
            // with real geometry. A null BaseShape passes this check.
            if (mLoadType == MemberLoadType.WindOnIce || mLoadType == MemberLoadType.IceWeight)
            {
                if (Member.Section.BaseShape != null && !Member.Section.BaseShape.HasRealGeometry())
                    return "Ice loads are only allowed on shapes with outside dimensions";
            }

            return null;
        }

        /// <summary>
        /// Overlap is tested only against other MemberLoads, and both the base condition and an
        /// overlapping Location are required.
        /// </summary>
        public override bool HasInvalidOverlap(Load load)
        {
            MemberLoad otherLoad = load as MemberLoad;
            return otherLoad != null && base.HasInvalidOverlap(otherLoad) &&
                this.Location().Overlaps(otherLoad.Location());
        }

        /// <summary>
        /// A user load becomes a uniform line load of pressure times width times sign at both ends.
        /// Example: pressure 0.05, width 4 and sign -1 give -0.2.
        /// </summary>
        public override void AssignUserLoad(UserLoadHelper helper)
        {
            base.AssignUserLoad(helper);
            if (IsUserLoad)
            {
                mStartMagnitude = helper.PressureMagnitude * helper.Width * helper.Sign;
                mEndMagnitude = helper.PressureMagnitude * helper.Width * helper.Sign;
            }
        }

        /// <summary>
        /// Only uniform full-length loads along a global force axis or a local shear axis qualify.
        /// Axial loads and moments never do.
        /// </summary>
        public override bool CanBeUserLoad
        {
            get
            {
                if (!base.CanBeUserLoad)
                    return false;

                if (LoadType == MemberLoadType.Uniform && IsFullLength)
                {
                    switch (Direction)
                    {
                        case MemberLoadDirection.ForceGlobalX:
                        case MemberLoadDirection.ForceGlobalY:
                        case MemberLoadDirection.ForceGlobalZ:
                        case MemberLoadDirection.ShearLocalY:
                        case MemberLoadDirection.ShearLocalZ:
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Copies both the base state and all load fields from another MemberLoad onto this one.
        /// </summary>
        public override void PrivateProjectAssignment(IXRARIX.Data.IBaseData idata)
        {
            MemberLoad mLoad = idata as MemberLoad;
            base.PrivateProjectAssignment(mLoad);
            Copy(mLoad);
        }

        /// <summary>
        /// The delegate is invoked without a null check, so it must be assigned before any visual
        /// is created.
        /// </summary>
        protected override void CreateVisual()
        {
            base.CreateVisual();

            GraphicsFactory(this);
        }

        /// <summary>
        /// One static delegate, shared by every instance, builds the graphics for a load and keeps
        /// graphics construction out of this class.
        /// </summary>
        public static Action<MemberLoad> GraphicsFactory;

        /// <summary>
        /// Written both before and after the fields. Read compares it with the file's version to
        /// decide which fields exist and whether to warn.
        /// </summary>
        public const int CurrentMemberLoadVersion = 20230505;

        /// <summary>
        /// Read consumes these fields in exactly this order. Enums are stored as Int16, so changing
        /// this order or these widths breaks existing files.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(CurrentMemberLoadVersion);
            base.Write(stream);
            stream.Write((short)mLoadType);
            stream.Write((short)mDirection);
            stream.Write(mStartMagnitude);
            stream.Write(mEndMagnitude);
            stream.Write(mStartOffsetFraction);
            stream.Write(mEndOffsetFraction);
            stream.Write(mIsProjected);
            stream.Write(mIsFullLength);
            stream.Write(mIceThickness);
            stream.Write(mWindPressure);
            stream.Write(mUseASCE7IceWind);
            stream.Write(mReverseASCE7Direction);
            stream.Write(mOverrideCfValue);
            stream.Write(mShouldOverrideCf);

            stream.Write(CurrentMemberLoadVersion);
        }

        /// <summary>
        /// CheckVersion returns the version found in the file. The trailing DoubleCheckVersion
        /// confirms that the whole record was consumed.
        /// </summary>
        public override void Read(BinaryReader stream, IReadReference project)
        {
            const int versionNumber40IceWindUpdate = 20190916;
            int verify = stream.CheckVersion("MemberLoad", CurrentMemberLoadVersion);
            base.Read(stream, project);

            mLoadType = (MemberLoadType)stream.ReadInt16();
            mDirection = (MemberLoadDirection)stream.ReadInt16();
            mStartMagnitude = stream.ReadDouble();
            mEndMagnitude = stream.ReadDouble();
            mStartOffsetFraction = stream.ReadDouble();
            mEndOffsetFraction = stream.ReadDouble();
            mIsProjected = stream.ReadBoolean();
            mIsFullLength = stream.ReadBoolean();

            // Older files have no ice, wind or Cf fields, so those fields keep whatever values
            // they held before Read.
            if (verify >= versionNumber40IceWindUpdate)
            {
                mIceThickness = stream.ReadDouble();
                mWindPressure = stream.ReadDouble();
                mUseASCE7IceWind = stream.ReadBoolean();
                
                // The warning fires only for files written before the current version that have
                // ASCE 7 ice and wind enabled.
                if (mUseASCE7IceWind && verify < CurrentMemberLoadVersion)
                    project.SetWarning("All Nominal Ice Thicknesses must be updated per ASCE 7-22 (ref Figures 10.4-2 through 10.4-5).");
                
                mReverseASCE7Direction = stream.ReadBoolean();
                mOverrideCfValue = stream.ReadDouble();
                mShouldOverrideCf = stream.ReadBoolean();
            }

            stream.DoubleCheckVersion(verify);
            // Runs after all fields are loaded, because the user-load magnitudes are derived from
            // them.
            UpdateUserLoad(); // Make sure to recalculate the user load if necessary.
        }

        /// <summary>
        /// XML holds absolute offsets and a member index. The member is resolved by ID and
        /// subscribed to before its length is used to convert the offsets into fractions.
        /// </summary>
        public override void Read(XElement xData, IReadReference project)
        {
            base.Read(xData, project);

            int mem = xData.ParseInt("MemberIndex");
            Member m = project.FindObjectByID<Member>(mem);
            Subscribe(m);
            mLoadType = (MemberLoadType)xData.ParseInt("Type");
            mStartMagnitude = xData.ParseDouble("W1");
            mEndMagnitude = xData.ParseDouble("W2");

            // The start is clamped to no less than 0 and corrected within a tolerance of 0.0001.
            // The end is capped at 1.
            if (mLoadType != MemberLoadType.SinglePoint)
            {
                mStartOffsetFraction = xData.ParseDouble("Offset1") / m.Length;
                if (mStartOffsetFraction < 0.0)
                    mStartOffsetFraction = 0.0;
                DoubleUtility.CorrectForRange(ref mStartOffsetFraction, 0.0, 1.0, 0.0001);

                mEndOffsetFraction = xData.ParseDouble("Offset2") / m.Length;
                if (mEndOffsetFraction > 1.0)
                    mEndOffsetFraction = 1.0;

                // Repairs inverted or equal offsets. Start 0.5 and end 0.3 become 0.5 to 1.0.
                // Start 0.99 and end 0.5 become 0.49 to 0.5. Start 0.99 and end 0.01 reset to the
                // whole member.
                if (mStartOffsetFraction >= mEndOffsetFraction)
                {
                    if (mStartOffsetFraction < 0.98)
                        mEndOffsetFraction = 1.0;
                    else if (mEndOffsetFraction > 0.02)
                        mStartOffsetFraction = mEndOffsetFraction - 0.01;
                    else
                    {
                        mStartOffsetFraction = 0;
                        mEndOffsetFraction = 1;
                    }
                }

                DoubleUtility.CorrectForRange(ref mEndOffsetFraction, 0.0, 1.0, 0.0001);
            }
            else
            {
                // A point load has one position, capped at the member end, and the end fraction
                // mirrors it.
                mStartOffsetFraction = Math.Min(xData.ParseDouble("Offset1") / m.Length, 1.0);
                mEndOffsetFraction = mStartOffsetFraction;
            }

            bool isGlobal = xData.ParseBool("IsGlobal");
            mIsProjected = xData.ParseBool("IsProjected");
            mIsFullLength = xData.ParseBool("IsFullLength");
            // The full-length flag overrides whatever offsets were read.
            if (mIsFullLength && mLoadType != MemberLoadType.SinglePoint)
            {
                mStartOffsetFraction = 0.0;
                mEndOffsetFraction = 1.0;
            }
            // The direction is a single bit value (1, 2, 4, 8 or 16), and IsGlobal picks between
            // the global and local variant. Example: 4 with IsGlobal false gives ShearLocalZ. Any
            // other value, including 0 or 32, falls through to a moment about Z.
            int dir = xData.ParseInt("Direction");
            if (dir == 1)
            {
                if (isGlobal)
                    mDirection = MemberLoadDirection.ForceGlobalX;
                else
                    mDirection = MemberLoadDirection.AxialForce;
            }
            else if (dir == 2)
            {
                if (isGlobal)
                    mDirection = MemberLoadDirection.ForceGlobalY;
                else
                    mDirection = MemberLoadDirection.ShearLocalY;
            }
            else if (dir == 4)
            {
                if (isGlobal)
                    mDirection = MemberLoadDirection.ForceGlobalZ;
                else
                    mDirection = MemberLoadDirection.ShearLocalZ;
            }
            else if (dir == 8)
            {
                if (isGlobal)
                    mDirection = MemberLoadDirection.MomentGlobalX;
                else
                    mDirection = MemberLoadDirection.Torsion;
            }
            else if (dir == 16)
            {
                if (isGlobal)
                    mDirection = MemberLoadDirection.MomentGlobalY;
                else
                    mDirection = MemberLoadDirection.MomentLocalY;
            }
            else
            {
                if (isGlobal)
                    mDirection = MemberLoadDirection.MomentGlobalZ;
                else
                    mDirection = MemberLoadDirection.MomentLocalZ;
            }

            mIceThickness = xData.ParseDouble("IceThickness");
            mWindPressure = xData.ParseDouble("WindPressure");
            mUseASCE7IceWind = xData.ParseBool("UseASCE7IceWind");
            mReverseASCE7Direction = xData.ParseBool("ReverseASCE7Direction");
            double parsedOverrideValue = xData.ParseDouble("OverrideCf");

            // A value of zero or below means no override, and Cf then falls back to 1 with the
            // flag off.
            if (parsedOverrideValue <= 0)
            {
                mOverrideCfValue = 1;
                mShouldOverrideCf = false;
            }
            else
            {
                mOverrideCfValue = parsedOverrideValue;
                mShouldOverrideCf = true;
            }
        }

        /// <summary>
        /// Each magnitude becomes value times factor plus increment. Example: -1.2 with factor 2
        /// and increment 0.5 gives -1.9.
        /// </summary>
        public override void Scale(double factor, double increment)
        {
            CheckID();
            mStartMagnitude *= factor;
            mStartMagnitude += increment;

            mEndMagnitude *= factor;
            mEndMagnitude += increment;
        }

        /// <summary>
        /// Copies only this class's fields. Base state is copied by the base constructors or
        /// assignment.
        /// </summary>
        private void Copy(MemberLoad toCopy)
        {
            mLoadType = toCopy.mLoadType;
            mDirection = toCopy.mDirection;
            mStartMagnitude = toCopy.mStartMagnitude;
            mEndMagnitude = toCopy.mEndMagnitude;
            mStartOffsetFraction = toCopy.mStartOffsetFraction;
            mEndOffsetFraction = toCopy.mEndOffsetFraction;
            mIsProjected = toCopy.mIsProjected;
            mIsFullLength = toCopy.mIsFullLength;
            mIceThickness = toCopy.mIceThickness;
            mWindPressure = toCopy.mWindPressure;
            mUseASCE7IceWind = toCopy.mUseASCE7IceWind;
            mReverseASCE7Direction = toCopy.mReverseASCE7Direction;
            mOverrideCfValue = toCopy.mOverrideCfValue;
            mShouldOverrideCf = toCopy.mShouldOverrideCf;
        }

        private void ValidateGradientDirection()
        {
            if (mDirection != MemberLoadDirection.MomentLocalY && mDirection != MemberLoadDirection.MomentLocalZ)
                mDirection = MemberLoadDirection.MomentLocalY;
        }

        public double IceThickness
        {
            get { return mIceThickness; }
            set
            {
                CheckID();
                mIceThickness = value;
            }
        }

        /// <summary>
        /// Returns the stored pressure, which DesignWindPressure uses only while UseASCE7IceWind is
        /// false.
        /// </summary>
        public double WindPressureOverride
        {
            get { return mWindPressure; }
            set
            {
                CheckID();
                mWindPressure = value;
            }
        }

        public bool UseASCE7IceWind
        {
            get { return mUseASCE7IceWind; }
            set
            {
                CheckID();
                mUseASCE7IceWind = value;
            }
        }

        public bool ReverseASCE7WindDirection
        {
            get { return mReverseASCE7Direction; }
            set
            {
                CheckID();
                mReverseASCE7Direction = value;
            }
        }

        public bool OverrideCf
        {
            get { return mShouldOverrideCf; }
            set
            {
                CheckID();
                mShouldOverrideCf = value;
            }
        }

        public double OverrideCfValue
        {
            get { return mOverrideCfValue; }
            set
            {
                CheckID();
                mOverrideCfValue = value;
            }
        }

        /// <summary>
        /// Acts only on ice-type loads whose parent is a ServiceCase; anything else leaves the load
        /// unchanged. Ice weight is also turned to the global vertical axis from the criteria, as a
        /// non-local direction. The change records the modification and the resulting IsValid
        /// message.
        /// </summary>
        public void RecalculateASCE7Wind(VACriteria criteria, Change change)
        {
            CheckID();
            if (mLoadType == MemberLoadType.WindOnIce || mLoadType == MemberLoadType.IceWeight)
            {
                ServiceCase serviceCase = Parent as ServiceCase;
                if (serviceCase != null)
                {
                    SetMagnitudesForWindIceLoads(serviceCase, criteria);
                    if (mLoadType == MemberLoadType.IceWeight)
                        mDirection = DegreesOfFreedom.CartesianToGlobalDOF(criteria.VerticalDirection).ToMemberLoadDirection(false);
                    change.Modify(this);
                    change.ErrorMsg = IsValid();
                }
            }
        }

        /// <summary>
        /// Ice weight is negated so that it acts toward the negative vertical direction set by
        /// RecalculateASCE7Wind. Both magnitudes are set equal, which gives a uniform load.
        /// </summary>
        public void SetMagnitudesForWindIceLoads(ServiceCase sc, VACriteria criteria)
        {
            CheckID();
            if (mLoadType == MemberLoadType.WindOnIce)
                SetMagnitude(WindDistributedMagnitude(sc, criteria));
            else if (mLoadType == MemberLoadType.IceWeight)
                SetMagnitude(-IceWeightDistributedMagnitude(sc, criteria));
        }

        private void SetMagnitude(double mag)
        {
            if (DoubleUtility.IsZero(mag))
                mag = 0.00001;
            
            mStartMagnitude = mEndMagnitude = mag;
        }

        /// <summary>
        /// The ice cross-section area is scaled by a fixed factor to give weight per length.
        /// </summary>
        private double IceWeightDistributedMagnitude(ServiceCase sc, VACriteria criteria)
        {
            double iceArea = IceArea(sc, criteria);
            return iceArea * 3.240740740740741e-05;
        }

        private bool IsApproxStart()
        {
            return IsApproxStart(StartOffset, 0.0);
        }

        /// <summary>
        /// Reuses the start helper to compare the end offset with the member length, using the same
        /// absolute tolerance of 0.001.
        /// </summary>
        private bool IsApproxEnd()
        {
            return IsApproxStart(EndOffset, Member.Length);
        }

        internal static bool IsApproxStart(double offset, double start)
        {
            return DoubleUtility.EqualsWithTolerance(offset, start, 0.001);
        }

        /// <summary>
        /// Area of an ice ring of thickness t around diameter D: pi·t·(D+t), which equals
        /// pi·((D/2+t)² − (D/2)²). Example: D=2 and t=0.5 give about 3.93.
        /// </summary>
        public double IceArea(ServiceCase sc, VACriteria criteria)
        {
            double iceThickness = DesignIceThickness(sc, criteria);
            return Math.PI * iceThickness * (CircumscribingDiameter() + iceThickness);
        }

        /// <summary>
        /// Line load equals design pressure times exposed fraction times projected depth, where the
        /// depth includes ice on both faces.
        /// </summary>
        private double WindDistributedMagnitude(ServiceCase sc, VACriteria criteria)
        {
            double qz = DesignWindPressure(sc, criteria);
            double exposedPart = ExposedFraction();
            return qz * exposedPart * ProjectedDepth(sc, criteria);
        }

        /// <summary>
        /// Without the ASCE 7 flag, the stored pressure is returned as is. Otherwise the result is
        /// qz times Kd times G times Cf. qz is taken at the member's average height and the
        /// criteria wind speed, and it is negated when the direction is reversed. Missing wind
        /// parameters give qz=0 and Kd=0, so the result is 0.
        /// </summary>
        public double DesignWindPressure(ServiceCase sc, VACriteria criteria)
        {
            if (mUseASCE7IceWind == false)
                return mWindPressure;

            double WindVelocityPressure()
            {
                if (sc?.WindLoadParameters == null)
                    return 0d;
                double qz = sc.WindLoadParameters.WindVelocityPressure_qz
                    (AverageHeight(criteria), criteria.WindCriteria.WindSpeed);
                
                if (ReverseASCE7WindDirection)
                    return -qz;

                return qz;
            }

            double qzi = WindVelocityPressure();
            double G = criteria.WindCriteria.GustFactor;
            double Cf = mShouldOverrideCf ? mOverrideCfValue : ASCE7CfValue(sc);
            double Kd = sc?.WindLoadParameters?.Kd ?? 0d;
            
            return qzi * Kd * G * Cf;
        }

        /// <summary>
        /// Zeroes the component of the member vector that lies along a global force direction, then
        /// divides the remaining length by the member length. A member parallel to the load gets 0.
        /// Local directions leave the vector unchanged.
        /// </summary>
        private double ExposedFraction()
        {
            Vector3D temp = new Vector3D(Member);
            switch (mDirection)
            {
                case MemberLoadDirection.ForceGlobalX:
                    temp.X = 0;
                    break;
                case MemberLoadDirection.ForceGlobalY:
                    temp.Y = 0;
                    break;
                case MemberLoadDirection.ForceGlobalZ:
                    temp.Z = 0;
                    break;
            }
            return temp.Length / Member.Length;
        }

        /// <summary>
        /// Twice the design ice thickness is added because ice builds on both sides of the section.
        /// </summary>
        public double ProjectedDepth(ServiceCase sc, VACriteria criteria)
        {
            return ProjectedDepth(mDirection) + 2 * DesignIceThickness(sc, criteria);
        }

        /// <summary>
        /// Local Y shear is resisted by the depth measured about local Z, and local Z shear by the
        /// depth about local Y. For a tapered member, local Z shear uses the larger of that depth
        /// and the taper depth. Global directions reuse these depths when parallel to a local axis;
        /// otherwise they fall back to the circumscribing diameter.
        /// </summary>
        private double ProjectedDepth(MemberLoadDirection direction)
        {
            if (direction == MemberLoadDirection.ShearLocalY)
                return DepthAboutLocalZ();
            else if (direction == MemberLoadDirection.ShearLocalZ)
            {
                if (!Member.IsTapered)
                    return DepthAboutLocalY();
                else
                    return Math.Max(DepthAboutLocalY(), Member.TaperData.TaperDepth);
            }

            MemberLoadLocation location = this.Location();
            if (location.Direction.IsParallel(Member.LocalY))
                return ProjectedDepth(MemberLoadDirection.ShearLocalY);
            if (location.Direction.IsParallel(Member.LocalZ))
                return ProjectedDepth(MemberLoadDirection.ShearLocalZ);

            return CircumscribingDiameter();
        }

        /// <summary>
        /// Falls back to 1 when the service case or its wind parameters are missing.
        /// </summary>
        public double ASCE7CfValue(ServiceCase sc)
        {
            return sc?.WindLoadParameters?.MemberShapeCf(Member, CircumscribingDiameter()) ?? 1d;
        }

        /// <summary>
        /// Under ASCE 7 the nominal thickness is scaled by the height factor Ki and by Kzt raised
        /// to 0.35. The other outputs of DetermineKzt are discarded. Example: t=0.5, Ki=1.2 and
        /// Kzt=1 give 0.6.
        /// </summary>
        public double DesignIceThickness(ServiceCase sc, VACriteria criteria)
        {
            if (mUseASCE7IceWind && sc?.WindLoadParameters != null)
            {
                var windInfo = sc.WindLoadParameters;
                double averageHeight = AverageHeight(criteria);
                double Ki = windInfo.IceHeightFactor(averageHeight);
                double Kzt_Kh = windInfo.DetermineKzt(
                    averageHeight, out double Kh, out double specialWindRegionMultiplier,
                    out double Kzt_Ks
                );

                return mIceThickness * Ki * Math.Pow(Kzt_Kh, 0.350);
            }

            return mIceThickness;
        }

        /// <summary>
        /// Height of the member midpoint along the criteria's vertical axis, measured above ground
        /// elevation and clamped to zero below ground.
        /// </summary>
        public double AverageHeight(VACriteria criteria)
        {
            //Average Member Height (z)
            double memberAvgHeight = Member.MidPoint().XYZ(criteria.VerticalDirection);
            double zg = criteria.WindCriteria.GroundElevation;
            return Math.Max(memberAvgHeight - zg, 0d);
        }

        /// <summary>
        /// For a tapered member, the larger of the diameters at the two ends is used.
        /// </summary>
        private double CircumscribingDiameter()
        {
            if (!Member.IsTapered)
                return ShapeCircumscribingDiameter(Member.Section.BaseShape);

            return Math.Max(
                ShapeCircumscribingDiameter(Member.TaperData.TaperedShape(0)),
                ShapeCircumscribingDiameter(Member.TaperData.TaperedShape(Member.Length))
            );
        }

        /// <summary>
        /// Projects every boundary point onto the axis rotated by the negative principal angle and
        /// returns the spread of the projections. With an angle of 0, sin is 0 and cos is 1, so the
        /// result is the Y extent. Shapes without real geometry return 100.
        /// </summary>
        private double DepthAboutLocalY()
        {
            ISection baseShape = Member.Section.BaseShape;
            if (!baseShape.HasRealGeometry())
                return 100;
            
            double min = double.MaxValue;
            double max = double.MinValue;
            double theta = -baseShape.PrincipalAngle;
            double sin = Math.Sin(theta);
            double cos = Math.Cos(theta);
            
            foreach (IPoint3D pt in baseShape.AllBoundaryPoints())
            {
                double val = pt.X * sin + pt.Y * cos;
                min = Math.Min(min, val);
                max = Math.Max(max, val);
            }

            return max - min;
        }

        /// <summary>
        /// The extra quarter turn measures the perpendicular axis. With a principal angle of 0,
        /// each value is pt.X, so the result is the X extent.
        /// </summary>
        private double DepthAboutLocalZ()
        {
            ISection baseShape = Member.Section.BaseShape;
            if (!baseShape.HasRealGeometry())
                return 100;

            double min = double.MaxValue;
            double max = double.MinValue;
            double theta = -baseShape.PrincipalAngle + (Math.PI / 2);
            double sin = Math.Sin(theta);
            double cos = Math.Cos(theta);

            foreach (IPoint3D pt in baseShape.AllBoundaryPoints())
            {
                double val = pt.X * sin + pt.Y * cos;
                min = Math.Min(min, val);
                max = Math.Max(max, val);
            }

            return max - min;
        }

        /// <summary>
        /// Circles and pipes use their outer diameter. Other shapes use the diagonal of their
        /// bounding box, so depth 3 and width 4 give 5.
        /// </summary>
        internal static double ShapeCircumscribingDiameter(ISection section)
        {
            if (section is ICircle c)
                return c.Diameter;
            if (section is IPipe p)
                return p.OuterDiameter;
            
            (double depth, double width) = ShapeAroundPrincipalAxis(section);
            return Math.Sqrt(depth * depth + width * width);
        }

        /// <summary>
        /// Depth and width come from the Y and X spans between the min and max boundary points.
        /// Shapes without real geometry return 100 by 100.
        /// </summary>
        internal static (double depth, double width) ShapeAroundPrincipalAxis(ISection section)
        {
            if (section is IShapeGeometry geometry && geometry.HasRealGeometry())
            {
                IPoint3D minBoundary = geometry.MinBoundary();
                IPoint3D maxBoundary = geometry.MaxBoundary();
                var depth = maxBoundary.Y - minBoundary.Y;
                var width = maxBoundary.X - minBoundary.X;
                return (depth, width);
            }
            return (100, 100);
        }
    }
}
