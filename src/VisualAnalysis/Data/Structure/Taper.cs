/*
 * Models how a member's cross-section depth changes along its length and derives depth, drawing
 * geometry, FEA sections, sub-tapers and volume from that profile. Every depth query goes through
 * TaperDepthAtOffset, which picks the single or the double (mirrored about midspan) profile, and
 * that profile's ramp is computed by TaperLine. TransitionFractions lists the breakpoints where
 * the slope changes. CalculateVolume integrates section area between those breakpoints, and Split
 * turns each sloped span into its own single taper. Member length and shape arrive through Update,
 * and each setter that changes the profile recomputes the cached volume, which is zero whenever
 * IsValid reports a failure.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Model;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.FEA.Model;
using IXRARIX.Core.Units;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// A taper description for the Taper member.  This class defines the tapered shape of a member over
    /// the entire length of that member.  The taper is applied to a single cross-section and is between
    /// two fractions of the total member length.  A member may have multiple taper definitions applied at
    /// various points along its length.
    /// </summary>
    public class Taper : IReadOnlyTaper, IXRARIX.FEA.Model.IAnalysisTaper, IXRARIX.Design.Members.Model.IDesignTaper
    {
        /// <summary>
        /// What direction the depth changes.
        /// </summary>
        public enum TaperType { SingleCenterline, DoubleCenterline, SingleBottom, DoubleBottom, SingleTop, DoubleTop }
        /// <summary>
        /// Single types ramp once from start to end; double types ramp at both ends, mirrored about
        /// midspan. Bottom, top or centerline sets how the drawn shape is aligned vertically.
        /// </summary>
        private TaperType mTaperType;
        /// <summary>
        /// Fraction of member length where the ramp begins. Single tapers allow 0 to under 1,
        /// double tapers 0 to under 0.5.
        /// </summary>
        private double mStartFraction;
        private double mEndFraction;
        /// <summary>
        /// Depth reached at the end fraction. The starting depth is always the shape's own Depth.
        /// </summary>
        private double mEndDepth;
        private double mMemberLength;   //must come from parents collection dynamically
        private BaseParametricShape mShape;        //must come from parents collection dynamically
        /// <summary>
        /// Filled only by UpdateCachedVolume. Zero means the taper failed validation.
        /// </summary>
        private double mCachedVolume;
        /// <summary>
        /// Stored for any type but honoured only through SwapEnds, which ignores it for double
        /// tapers.
        /// </summary>
        private bool mSwapEnds;

        /// <summary> Construction. </summary>
        public Taper()
        {
            // These defaults give a rectangle shape and a full-length single taper, so the
            // constructor can compute a volume straight away.
            mTaperType = TaperType.SingleBottom;
            mStartFraction = 0.0;
            mEndFraction = 1.0;
            mEndDepth = 18.0;
            mMemberLength = 100.0;
            mShape = new RectangleShape(14, 10);
            mSwapEnds = false;
            UpdateCachedVolume();
        }

        public Taper(double length, ISection section)
        {
            Debugging.AssertCondition(length > 0, "length sent to Taper ctor must be greater than zero");
            mTaperType = TaperType.SingleBottom;
            mStartFraction = 0;
            mEndFraction = 1;
            mEndDepth = 18;
            mSwapEnds = false;
            // Update computes a first volume with the placeholder end depth of 18. When a
            // parametric shape is found, the end depth is replaced and the volume must be
            // recomputed, because the volume depends on it.
            Update(length, section);
            if (mShape != null)
            {
                InitializeEndDepth();
                UpdateCachedVolume();
            }
        }

        private void InitializeEndDepth()
        {
            // For example, a shape of depth 24 first tries an end depth of 12. If that section
            // fails the shape or range checks, it falls back to 24, which means no depth change.
            mEndDepth = 0.5 * mShape.Depth;
            if (IsValid(true, false) != null)
                mEndDepth = mShape.Depth;
        }

        /// <summary>
        /// Easy construction by the properties
        /// </summary>
        public Taper(double length, ISection section, TaperType taper, double fStart, double fEnd, double depth)
        {
            mTaperType = taper;
            mStartFraction = fStart;
            mEndFraction = fEnd;
            mEndDepth = depth;
            Update(length, section);
            mSwapEnds = false;

            // Full validation, including the volume, runs here. An invalid combination throws
            // instead of leaving a zero-volume taper, and Split relies on this for its sub-tapers.
            string error = IsValid(true, true);
            if (error != null)
                throw new IXRARIXException("Taper Contruction Failed: " + error);
        }

        public Taper(Taper taper)
        {
            Debugging.AssertObject(taper, "taper sent to Taper copy ctor");
            mTaperType = taper.mTaperType;
            mStartFraction = taper.mStartFraction;
            mEndFraction = taper.mEndFraction;
            mEndDepth = taper.mEndDepth;
            mMemberLength = taper.mMemberLength;
            mShape = null;
            // The shape goes through Clone instead of being assigned, so the copy does not hold
            // the source's shape object.
            if (taper.mShape != null)
                mShape = taper.mShape.Clone();
            // The volume is copied instead of recalculated; every input to it is copied above, so
            // it still matches.
            mCachedVolume = taper.mCachedVolume;
            mSwapEnds = taper.mSwapEnds;
        }

        public Taper Clone()
        {
            return new Taper(this);
        }

        IDesignTaper IDesignTaper.Clone()
        {
            return Clone();
        }

        public void Write(System.IO.BinaryWriter stream)
        {
            // A version marker is written before and after the fields. The reading constructor
            // checks both, and the field order here must match that constructor exactly.
            stream.Write(20201201);
            stream.Write((short)mTaperType);
            stream.Write(mStartFraction);
            stream.Write(mEndFraction);
            stream.Write(mEndDepth);
            stream.Write(mMemberLength);
            ParametricShapeFactory.Write(stream, mShape);
            stream.Write(mCachedVolume);
            stream.Write(mSwapEnds);
            stream.Write(20201201);
        }

        public Taper(System.IO.BinaryReader stream, IXRARIX.Core.Interfaces.IReadReference project)
        {
            // CheckVersion returns the stored version, and the closing marker is checked by
            // DoubleCheckVersion once every field has been read.
            int version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "Taper", 20201201);
            mTaperType = (TaperType)stream.ReadInt16();
            mStartFraction = stream.ReadDouble();
            mEndFraction = stream.ReadDouble();
            mEndDepth = stream.ReadDouble();
            mMemberLength = stream.ReadDouble();
            mShape = ParametricShapeFactory.Read(stream);
            mCachedVolume = stream.ReadDouble();
            // The swap flag exists only in data from version 20180221 on. Older data leaves it
            // false.
            if (version >= 20180221)
            {
                mSwapEnds = stream.ReadBoolean();

                // A swapped taper read from data older than 20201201 only raises a project
                // warning; its fractions are kept unchanged.
                if (mSwapEnds && version < 20201201)
                    project.SetWarning("The definition of a reversed taper changed in VA20.  Please review your model.");
            }
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// For IASVaData.  The start and end offsets may be out of range there, because the member length
        /// isn't known from the Columns collection until after the factory Make method is called.
        /// </summary>
        public Taper(XElement xTaper, ISection section, double memberLength)
        {
            // Enum.Parse throws if the stored text is not a TaperType member name.
            mTaperType = (TaperType)Enum.Parse(typeof(TaperType), IXRARIX.Core.Utility.XML.ParseString(xTaper, "TaperType", false));
            mStartFraction = IXRARIX.Core.Utility.XML.ParseDouble(xTaper, "StartFraction");
            mEndFraction = IXRARIX.Core.Utility.XML.ParseDouble(xTaper, "EndFraction");
            // Example: start 1.2 with end 0.5 becomes start 0 with end 0.5, and start 0.4 with end
            // 0.3 becomes start 0.4 with end 1.0. No IsValid call follows, so an out-of-range
            // result shows up only as a zero cached volume.
            mStartFraction = mStartFraction >= 1.0 ? 0.0 : mStartFraction; //Sometimes the start offset is >= L
            mEndFraction = mEndFraction <= mStartFraction ? 1.0 : mEndFraction; //Sometimes the end offset is too small
            mEndDepth = IXRARIX.Core.Utility.XML.ParseDouble(xTaper, "EndDepth");
            mSwapEnds = false;
            Update(memberLength, section);
        }

        public TaperType DepthTaper
        {
            get { return mTaperType; }
            set
            {
                if (mTaperType != value)
                {
                    mTaperType = value;
                    // Fractions valid for one family can break the other. An end of 0.8 is fine
                    // for a single taper but exceeds the 0.5 limit of a double. Shape checks are
                    // skipped here, so only the range, depth and length rules can trigger the
                    // reset.
                    if (IsValid(false, false) != null)
                    {
                        // The reset spans the whole allowed range: 0 to 0.5 for double tapers, and
                        // 0 to 1.0 for single tapers.
                        mStartFraction = 0.0;
                        mEndFraction = 0.5;
                        if (IsSingleTaper)
                            mEndFraction = 1.0;
                    }
                    UpdateCachedVolume();
                }
            }
        }

        /// <summary>
        /// For IAnalysisTaper.  Is a fraction of the total member length.  (0.0 is the start of the member)
        /// </summary>
        public double StartFraction
        {
            get { return mStartFraction; }
            set
            {
                // The tolerant comparison skips an unchanged value, so the area integration is not
                // rerun for nothing.
                if (!DoubleUtility.Equals(mStartFraction, value))
                {
                    mStartFraction = value;
                    UpdateCachedVolume();
                }
            }
        }

        /// <summary>
        /// For IAnalysisTaper.  Is a fraction of the total member length.  (1.0 is the end of the member)
        /// </summary>
        public double EndFraction
        {
            get { return mEndFraction; }
            set
            {
                if (!DoubleUtility.Equals(mEndFraction, value))
                {
                    mEndFraction = value;
                    UpdateCachedVolume();
                }
            }
        }

        /// <summary>
        /// For IDesignTaper
        /// </summary>
        public double StartingDepth
        {
            get
            {
                // Without a parametric shape there is no base depth, so zero is reported.
                if (mShape == null)
                    return 0;
                return mShape.Depth;
            }
        }

        /// <summary>
        /// For IDesignTaper
        /// </summary>
        public double TaperDepth
        {
            get { return mEndDepth; }
            set
            {
                if (!DoubleUtility.Equals(mEndDepth, value))
                {
                    mEndDepth = value;
                    UpdateCachedVolume();
                }
            }
        }

        /// <summary>
        /// For IDesignTaper
        /// </summary>
        public double StartLength
        {
            get
            {
                // This converts to an absolute distance from the member start. For example,
                // fraction 0.25 on length 200 gives 50.
                return mStartFraction * mMemberLength;
            }
            set
            {
                // The setter is ignored while the member length is near zero, because no fraction
                // can be derived. Otherwise it goes through StartFraction, so the volume is
                // refreshed; for example, 50 on length 200 sets fraction 0.25.
                if (mMemberLength > DoubleUtility.Tolerance)
                    StartFraction = value / mMemberLength;
            }
        }

        /// <summary>
        /// For IDesignTaper
        /// </summary>
        public double EndLength
        {
            get
            {
                return mEndFraction * mMemberLength;
            }
            set
            {
                // This mirrors StartLength: the setter is ignored for a near-zero length and goes
                // through EndFraction so the volume is refreshed.
                if (mMemberLength > DoubleUtility.Tolerance)
                    EndFraction = value / mMemberLength;
            }
        }

        public double Volume
        {
            get
            {
                // The getter returns the cached value and never recomputes it, so it is zero while
                // the taper is invalid.
                return mCachedVolume;
            }
        }

        /// <summary>
        /// This swaps out (negatively possible multiples of) the start fractions from the other end.
        /// </summary>
        public bool SwapEnds
        {
            get
            {
                // Double tapers always report false even when the flag is set, because
                // DoubleTaperDepth folds distance about midspan and the profile is already
                // symmetric.
                return IsSingleTaper && mSwapEnds;
            }
            set
            {
                mSwapEnds = value;
            }
        }

        public List<double> TransitionFractions
        {
            get
            {
                // The assert checks only range, depth and length rules (shape checks off) before
                // the list is built.
                Debugging.AssertCondition(IsValid(false, false) == null, "Check IsValid() before asking for TransitionFractions.");
                // Example for a single taper from 0.2 to 0.6: the list is 0, 0.2, 0.6, 1.0. A
                // double taper from 0.1 to 0.3 adds the mirrored 0.7 and 0.9, giving 0, 0.1, 0.3,
                // 0.7, 0.9, 1.0.
                var list = new List<double>();
                list.Add(0.0);
                list.Add(mStartFraction);
                list.Add(mEndFraction);

                if (IsDoubleTaper)
                {
                    list.Add(1.0 - mEndFraction);
                    list.Add(1.0 - mStartFraction);
                }
                list.Add(1.00);
                // Distinct drops repeats, such as a start of 0 matching the leading 0, or a double
                // end of 0.5 whose mirror is also 0.5.
                var unique = list.Distinct().ToList();

                // Swapping maps each f to 1 - f and reverses the list to keep ascending order. For
                // example, 0, 0.2, 0.6, 1 becomes 0, 0.4, 0.8, 1.
                if (SwapEnds)
                    return unique.Select(f => 1.0 - f).Reverse().ToList();

                return unique;
            }
        }

        internal void Update(double length, ISection section)
        {
            mMemberLength = length;        // Notice this is a 0 based span
            // The shape is cleared first, so a section that is not IParametricBase leaves no
            // shape. IsValid then fails and the cached volume is zero.
            mShape = null;
            var parameteric = section as IParametricBase;
            if (parameteric != null)
                mShape = parameteric.CloneAsParametric();
            UpdateCachedVolume();
        }

        public string IsValid()
        {
            return IsValid(true, true);
        }

        public override string ToString()
        {
            string toString = "";
            switch (mTaperType)
            {
                case TaperType.DoubleBottom: toString = "Double Bottom"; break;
                case TaperType.DoubleCenterline: toString = "Double Centerline"; break;
                case TaperType.SingleBottom: toString = "Single Bottom"; break;
                case TaperType.SingleCenterline: toString = "Single Centerline"; break;
                case TaperType.SingleTop: toString = "Single Top"; break;
                case TaperType.DoubleTop: toString = "Double Top"; break;
            }
            toString += " depth = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, TaperDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            toString += ", start = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, StartLength, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            // Only double tapers show the end length; for single tapers only the start length is
            // shown.
            if (IsDoubleTaper)
                toString += ", end = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, EndLength, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            return toString;
        }

        /// <summary>
        /// For IDesignTaper. For shape display only!!  This method calculates the depth at offset 'x', creates an offset polygon/polyhedron at that
        /// depth, and offsets the polygon/polyhedron geometry so that it appears correctly on the screen.
        /// </summary>
        public IShapePolygons DrawingGeometryAtOffset(double x)
        {
            // The base depth is resized to the tapered depth at x, and the result is then shifted
            // vertically for display.
            Debugging.AssertObject(mShape, "check IsValid before asking for DrawingGeometryAtOffset");
            var baseDepth = mShape.Depth;
            var depth = TaperDepthAtOffset(x, baseDepth, mEndDepth);
            var shape = mShape.CloneWithNewDepth(depth);
            Debugging.AssertObject(shape, "check IsValid before asking for DrawingGeometryAtOffset");

            // A bottom taper shifts the resized shape so its Top (smallest corner Y) matches the
            // base shape's. A top taper matches Bottom (largest corner Y) instead, and a
            // centerline taper gets no shift.
            var yOffset = IsBottomTaper ? Top(mShape) - Top(shape) : IsTopTaper ? Bottom(mShape) - Bottom(shape) : 0;
            return new GraphicGeometry(shape, 0, yOffset, true);
        }

        private double Top(BaseParametricShape shape)
        {
            return Corners(shape).Min(p => p.Y);
        }

        private double Bottom(BaseParametricShape shape)
        {
            return Corners(shape).Max(p => p.Y);
        }

        private IEnumerable<IPoint3D> Corners(BaseParametricShape shape)
        {
            // return all corners from all outlines
            return Enumerable.Range(0, shape.Outlines)
                             .Select(i => shape.OutlinePolygon(i))
                             .SelectMany(poly => poly.CornerPoints);
        }

        /// <summary>
        /// For IDesignTaper.  True when the depth at offset 'x' is the base section's depth (within 1%).
        /// </summary>
        public bool IsBaseSection(double x)
        {
            Debugging.AssertObject(mShape, "check IsValid before asking IsBaseSection");
            var baseDepth = mShape.Depth;
            var depth = TaperDepthAtOffset(x, baseDepth, mEndDepth);
            // For example, a base depth of 20 gives a tolerance of 0.2, so a depth of 19.9 at x
            // still counts as the base section.
            var tol = 0.01 * baseDepth;
            return DoubleUtility.EqualsWithTolerance(baseDepth, depth, tol);
        }

        /// <summary>
        /// For IProject
        /// </summary>
        public MemberShape Shape(double x)
        {
            // The tapered section at x is converted to an FEA MemberShape through
            // MemberSection.ToFEA.
            return MemberSection.ToFEA(TaperedShape(x), null);
        }

        /// <summary>
        /// For IProject
        /// </summary>
        public ISection TaperedShape(double x)
        {
            Debugging.AssertObject(mShape, "check IsValid before asking for the TaperedShape");
            var baseDepth = mShape.Depth;
            var depth = TaperDepthAtOffset(x, baseDepth, mEndDepth);
            var taperedShape = mShape.CloneWithNewDepth(depth);
            Debugging.AssertObject(taperedShape, "check IsValid before asking for the FEA TaperedShape");
            return taperedShape;
        }

        public List<Taper> Split()
        {
            Debugging.AssertObject(mShape, "check IsValid before splitting the taper");

            var subTapers = new List<Taper>();
            var transitions = TransitionFractions;
            var d0 = mShape.Depth;
            // Split makes one entry per adjacent pair of transitions, in member order, so the list
            // has one fewer item than TransitionFractions. For example, breakpoints 0, 0.1, 0.3,
            // 0.7, 0.9, 1 give five entries, and the flat spans 0–0.1, 0.3–0.7 and 0.9–1 are null.
            for (int i = 0; i < transitions.Count - 1; i++)
            {
                var depthStart = TaperDepthAtOffset(transitions[i] * mMemberLength, d0, mEndDepth);
                var depthEnd = TaperDepthAtOffset(transitions[i + 1] * mMemberLength, d0, mEndDepth);
                // A span counts as flat when its end depths differ by no more than 1% of the base
                // depth.
                if (DoubleUtility.EqualsWithTolerance(depthStart, depthEnd, 0.01 * d0))
                {
                    subTapers.Add(null); //no sub-taper is needed for this portion, depth doesn't change.
                }
                else
                {
                    //defaults to a top taper.  depth is replaced by TaperDepthAtOffset()
                    Taper.TaperType subTaperType = TaperType.SingleTop;
                    // Each sub-taper keeps the alignment family but is always single, because
                    // within one span the profile is a single linear ramp from depthStart to
                    // depthEnd.
                    if (IsCenterlineTaper)
                        subTaperType = TaperType.SingleCenterline;
                    else if (IsBottomTaper)
                        subTaperType = TaperType.SingleBottom;
                    var subLength = mMemberLength * (transitions[i + 1] - transitions[i]);

                    // The sub-taper's base section is the shape at the span's start depth, so its
                    // StartingDepth equals depthStart.
                    var subShape = mShape.CloneWithNewDepth(depthStart);
                    Debugging.AssertObject(subShape, "check IsValid before splitting the taper");

                    // The sub-taper runs over its whole span (fractions 0 to 1), and its
                    // constructor throws if that section combination fails validation.
                    var sub = new Taper(subLength, subShape, subTaperType, 0.0, 1.0, depthEnd);
                    subTapers.Add(sub);
                }
            }
            return subTapers;
        }

        private bool IsSingleTaper
        {
            get { return mTaperType == TaperType.SingleBottom || mTaperType == TaperType.SingleCenterline || mTaperType == TaperType.SingleTop; }
        }
        private bool IsDoubleTaper
        {
            get { return mTaperType == TaperType.DoubleBottom || mTaperType == TaperType.DoubleCenterline || mTaperType == TaperType.DoubleTop; }
        }
        private bool IsCenterlineTaper
        {
            get { return mTaperType == TaperType.DoubleCenterline || mTaperType == TaperType.SingleCenterline; }
        }
        private bool IsBottomTaper
        {
            get { return mTaperType == TaperType.DoubleBottom || mTaperType == TaperType.SingleBottom; }
        }
        private bool IsTopTaper
        {
            get { return mTaperType == TaperType.SingleTop || mTaperType == TaperType.DoubleTop; }
        }

        /// <summary>
        /// Checks run in order and the first failing message is returned; null means valid.
        /// checkShapes builds the end-depth section, and checkVolume reads the cache, so it is
        /// meaningful only after UpdateCachedVolume has run.
        /// </summary>
        private string IsValid(bool checkShapes, bool checkVolume)
        {
            if (checkShapes)
            {
                if ((mShape == null) || !mShape.J.HasValue || (mShape.ValidateDimensions() != null))
                    return "The member's cross-section does not support tapering.";
                if (mShape.JCalculationWarning() != null)
                    return "The shape is too stocky for tapering (couldn't calculate an accurate J).";

                var endShape = mShape.CloneWithNewDepth(mEndDepth);
                if ((endShape == null) || !endShape.J.HasValue || (endShape.ValidateDimensions() != null))
                    return "The member's cross section is invalid at the tapered depth.";
                if (endShape.JCalculationWarning() != null)
                    return "The shape is too stocky, couldn't calculate an accurate J at the tapered depth.";
                // The principal angles of the base and end sections may differ by at most 3
                // degrees, expressed in radians.
                if (!DoubleUtility.EqualsWithTolerance(mShape.PrincipalAngle, endShape.PrincipalAngle, 3.0 * Math.PI / 180.0))
                    return "Tapers may not cause a change in the section's principal axis orientation.";
            }
            // The tolerance also rejects a start and end that are nearly equal, not just reversed
            // ones.
            if (mStartFraction >= mEndFraction - DoubleUtility.Tolerance)
                return "Taper start must be before taper end.";
            if (IsSingleTaper)
            {
                if (mStartFraction < 0.0 || mStartFraction >= 1.0)
                    return "Taper start must be between 0 and L";
                if (mEndFraction <= 0.0 || mEndFraction > 1.0)
                    return "Taper end must be between 0 and L";
            }
            else
            {
                // Double tapers ramp from both ends toward midspan, so their fractions are limited
                // to the first half of the member.
                if (mStartFraction < 0.0 || mStartFraction >= 0.5)
                    return "Taper start must be between 0 and L/2";
                if (mEndFraction <= 0.0 || mEndFraction > 0.5)
                    return "Taper end must be between 0 and L/2";
            }
            if (mEndDepth <= DoubleUtility.Tolerance)
                return "Taper depth must be greater than zero.";
            if (mMemberLength <= DoubleUtility.Tolerance)
                return "Member length must be greater than zero.";
            if (checkVolume && mCachedVolume <= DoubleUtility.Tolerance)
                return "Unable to calculate the volume of the tapered member.";
            return null;
        }

        private void UpdateCachedVolume()
        {
            // The volume check is off here, because the cache being filled would fail it.
            if (IsValid(true, false) != null)
                mCachedVolume = 0;
            else
                mCachedVolume = CalculateVolume();
        }

        private double CalculateVolume()
        {
            Debugging.AssertObject(mShape, "check IsValid before calling CalculateVolume()");
            var d0 = mShape.Depth;

            Func<double, double> depth = x => TaperDepthAtOffset(x, d0, mEndDepth);
            // One clone is reused, and its Depth is changed on each area call. Depths within 1% of
            // the base use mShape's area directly.
            BaseParametricShape shape = mShape.Clone();
            Func<double, double> area = x =>
            {
                var local = depth(x);
                var tol = 0.01 * d0;
                if (DoubleUtility.EqualsWithTolerance(local, d0, tol))
                    return mShape.Area;
                else
                {
                    shape.Depth = local;
                    Debugging.AssertCondition(shape.ValidateDimensions() == null, "check IsValid before calling CalculateVolume()");
                    return shape.Area;
                }
            };

            // The volume is summed span by span between transitions, so each integral covers a
            // smooth part of the profile.
            var subTapers = TransitionFractions;
            var volume = 0.0;
            for (int i = 0; i < subTapers.Count - 1; i++)
            {
                var start = subTapers[i] * mMemberLength;
                var stop = subTapers[i + 1] * mMemberLength;
                var d1 = depth(start);
                var d2 = depth(stop);
                // A span whose end depths differ by no more than 1% is treated as prismatic. For
                // example, span 0–20 on length 100 with area A adds 20A.
                if (DoubleUtility.EqualsWithTolerance(d1, d2, 0.01 * d1))
                    volume += (stop - start) * area(start);
                else
                    volume += DoubleUtility.Integrate(start, stop, area, 5);
            }
            return volume;
        }

        /// <summary>
        /// Take care about numerical precision in returning d0 or dt so there isn't a depth change sub-member
        /// created when it should be just uniform.
        /// </summary>
        private double TaperDepthAtOffset(double x, double d0, double dt)
        {
            // Any unlisted TaperType throws.
            switch (mTaperType)
            {
                case TaperType.SingleCenterline:
                case TaperType.SingleBottom:
                case TaperType.SingleTop:
                    return SingleTaperDepth(x, d0, dt);

                case TaperType.DoubleCenterline:
                case TaperType.DoubleBottom:
                case TaperType.DoubleTop:
                    return DoubleTaperDepth(x, d0, dt);
                default:
                    throw new IXRARIXException("add a new taper type?");
            }
        }

        private double SingleTaperDepth(double x, double d0, double dt)
        {
            var L = mMemberLength;
            // x is passed through CorrectForRange against 0..L before the asserts that require it
            // to lie in that range.
            DoubleUtility.CorrectForRange(ref x, 0, L, -1);
            Debugging.AssertCondition(x >= 0, "x can't be negative in SingleTaperDepth");
            Debugging.AssertCondition(x <= L, "x can't beyond L in SingleTaperDepth");
            Debugging.AssertCondition(mStartFraction < mEndFraction, "check IsValid before SingleTaperDepth");
            // When swapped, distance is measured from the far end. For example, with L 100, start
            // 0.2, end 0.6 and x 90, the distance is 10, which is 20 or less, so the result is d0.
            var distance = SwapEnds ? mMemberLength - x : x;
            var lStart = mStartFraction * L;
            if (distance <= lStart)
                return d0;
            var lEnd = mEndFraction * L;
            if (distance >= lEnd)
                return dt;
            // Between the start and end lengths, the depth follows the straight line from d0 at
            // lStart to dt at lEnd.
            return TaperLine(distance, d0, dt, lStart, lEnd);
        }

        private double DoubleTaperDepth(double x, double d0, double dt)
        {
            var L = mMemberLength;
            DoubleUtility.CorrectForRange(ref x, 0, L, -1);
            Debugging.AssertCondition(x >= 0, "x can't be negative in SingleTaperDepth");
            Debugging.AssertCondition(x <= L, "x can't beyond L in SingleTaperDepth");
            Debugging.AssertCondition(mStartFraction < mEndFraction, "check IsValid before DoubleTaperDepth");

            var distance = SwapEnds ? mMemberLength - x : x;
            // Distance is folded about midspan so both ends share one profile. For example, with L
            // 100, x 80 gives distance 20, the same as x 20.
            if (distance > L / 2)
                distance = L - distance;
            var lStart = mStartFraction * L;
            if (distance <= lStart)
                return d0;
            var lEnd = mEndFraction * L;
            if (distance < lEnd)
                return TaperLine(distance, d0, dt, lStart, lEnd);
            else
                return dt;
        }

        /// <summary>
        /// Linear calc of depth at x
        /// </summary>
        private static double TaperLine(double x, double d0, double dt, double xs, double xe)
        {
            // Example: d0 10, dt 20, xs 20, xe 60 and x 40 give slope 0.25 and intercept 5, so the
            // depth is 15.
            double slope = (dt - d0) / (xe - xs);
            double yint = d0 - slope * xs;
            return slope * x + yint;
        }
    }
}
