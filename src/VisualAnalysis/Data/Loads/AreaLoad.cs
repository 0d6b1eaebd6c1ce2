using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.ShapeCalculator;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Mesher;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    /// <summary>
    /// An area load applies a pressure to a model area.
    /// </summary>
    public partial class AreaLoad : Load<Area>, IAreaLoad
    {

        /// <summary>
        /// A factory that exists on the meta-data layer to create a graphic with this load.
        /// </summary>
        public static Action<AreaLoad> GraphicsFactory;

        /// <summary>
        /// Flag if this load object will generate plate dominant loads instead of member.
        /// </summary>
        private bool mLoadPlates;

        /// <summary>
        /// The direction description of this load.
        /// </summary>
        private AreaLoadDirection mDirection;

        /// <summary>
        /// The spatial varying distribution of this load.
        /// </summary>
        private Magnitude mMagnitude;

        //The loads are stored so they can be created in the mesh.
        private readonly List<AreaMemberLoad> mMemberLoads;
        private readonly List<AreaPlateLoad> mPlateLoads;

        //******************************************************************
        /// <summary>
        /// Creates an empty load object. 
        /// </summary>
        /// <remarks>
        /// The area must be the only thing set on this object... its
        /// default parameters are validated with it.
        /// </remarks>
        public AreaLoad()
        {
            // A new load starts as a non-plate, perpendicular load with the default uniform
            // magnitude, which passes validation because the field pressure is non-zero.
            mMemberLoads = new List<AreaMemberLoad>();
            mPlateLoads = new List<AreaPlateLoad>();

            mLoadPlates = false;
            mDirection = AreaLoadDirection.PERPENDICULAR_TO_PLANE;
            mMagnitude = AreaLoad.Uniform.Default;
        }

        /// <summary>
        /// Creates an area load on the specified area.
        /// </summary>
        public AreaLoad(Area area)
            : base(area)
        {
            mMemberLoads = new List<AreaMemberLoad>();
            mPlateLoads = new List<AreaPlateLoad>();

            // A load built on an area subscribes to it, so changes to the area reach
            // OnReferenceNotification.
            Subscribe(area);

            mLoadPlates = false;
            mDirection = AreaLoadDirection.PERPENDICULAR_TO_PLANE;
            mMagnitude = AreaLoad.Uniform.Default;
        }

        /// <summary>
        /// Copy constructor: Creates a copy of an area load
        /// </summary>
        /// <param name="toCopy">Area load to create copy of</param>
        public AreaLoad(AreaLoad toCopy)
            : base(toCopy)
        {
            mMemberLoads = new List<AreaMemberLoad>();
            mPlateLoads = new List<AreaPlateLoad>();
            Copy(toCopy);
        }

        /// <summary>
        /// Copy constructor: Creates a copy of an area load
        /// </summary>
        /// <param name="toCopy">Area load to create copy of</param>
        /// <param name="newArea">Property scaffolding for the item</param>
        public AreaLoad(AreaLoad toCopy, Area newArea)
            : base(toCopy, newArea)
        {
            mMemberLoads = new List<AreaMemberLoad>();
            mPlateLoads = new List<AreaPlateLoad>();
            Copy(toCopy);
        }

        /// <summary>
        /// Creates a copy of this load.
        /// </summary>
        public override Load Clone()
        {
            return new AreaLoad(this);
        }

        //******************************************************************

        /// <summary>
        /// Gets all of the generated member loads.  These are cleared at the beginning of mesh generation then created
        /// on a second block of code.
        /// </summary>
        public IEnumerable<AreaMemberLoad> GeneratedMemberLoads
        {
            get { return mMemberLoads; }
        }
        /// <summary>
        /// Gets all of the generated plates loads.  These are cleared at the beginning of mesh generation then created
        /// on a second block of code.
        /// </summary>
        public IEnumerable<AreaPlateLoad> GeneratedPlateLoads
        {
            get { return mPlateLoads; }
        }

        /// <summary>
        /// Adds the given load, SAFE ONLY FROM CALL IN AREALOAD.GENERATEMESHLOADS()
        /// </summary>
        public void PrivateProjectAddLoad(AreaMemberLoad load) { mMemberLoads.Add(load); }
        /// <summary>
        /// Adds the given load, SAFE ONLY FROM CALL IN AREALOAD.GENERATEMESHLOADS()
        /// </summary>
        public void PrivateProjectAddLoad(AreaPlateLoad load) { mPlateLoads.Add(load); }
        /// <summary>
        /// Clears all generated loads, SAFE ONLY FROM CALL IN AREALOAD.GENERATEMESHLOADS()
        /// </summary>
        public void PrivateProjectClearLoads()
        {
            // Generated loads are cleared before regeneration, so a load never holds leftovers
            // from an earlier mesh.
            mMemberLoads.Clear();
            mPlateLoads.Clear();
        }

        //******************************************************************
        // Member Properties

        /// <summary>
        /// The model area this load applies to.
        /// </summary>
        public Area Area
        {
            get { return Element; }

            set
            {
                Element = value;
                CheckDirection();
            }
        }

        //IAreaLoad explicit impl
        string IAreaLoad.AreaName { get { return Area.Name; } }
        string IAreaLoad.LoadCaseName { get { return Parent.Name; } }
        bool IAreaLoad.IsTwoWaySpan { get { return Area.IsTwoWaySpan; } }
        IVector3D IAreaLoad.OneWaySpanDirection { get { return Area?.OneWaySpanDirection; } }
        IPolygon3D IAreaLoad.Boundary { get { return Area.OutsideBoundary; } }
        ETAreaHit IAreaLoad.HitTest(IPoint3D global, double? toleranceOverride) { return HitTest(global, toleranceOverride); }
        //end IAreaLoad explicit impl

        /// <summary>
        /// Determines if this area load is on the polygon.  Returns this load region value => none, load, corridor, hole.
        /// </summary>
        /// <param name="p">Point to test.</param>
        /// <param name="toleranceOverride">An override value to the default 1mm rule, done for the legacy mesher who uses it</param>
        /// <returns>Type of region this point is located in.</returns>
        private ETAreaHit HitTest(IPoint3D p, double? toleranceOverride) { return Area?.LoadHitTest(p, toleranceOverride) ?? ETAreaHit.NO_HIT; }

        /// <summary>
        /// Gets or sets if this area load is a plate load type versus area load type.
        /// </summary>
        /// <remarks>
        /// Plate load types are 'pressure' dominant applied based on elastic behavior to a set of member loads while
        /// an area load on AREA just applies corresponding member loads to touching members for certain
        /// pressure calculations of a defined region.
        /// </remarks>
        public bool LoadPlates { get { return mLoadPlates; }
            // CheckID comes first, so the setter throws before changing anything when the load is
            // not attached. CheckDirection runs after the value is stored, so the new flag is what
            // gets enforced.
            set { CheckID(); mLoadPlates = value; CheckDirection(); } }        
        
        /// <summary>
        /// Gets or sets the detailed description of the load data.
        /// </summary>
        public Magnitude MagnitudeData
        {
            get { return mMagnitude; }

            set
            {
                // The direction is rechecked after assignment, because switching to wind forces
                // the perpendicular direction.
                CheckID(); //Don't even allow this opperation if we're not attached to data
                mMagnitude = value;
                CheckDirection();
            }
        }

        ///<inheritdoc/>
        public double MagnitudeAtPoint(IPoint3D global, ILoadCriteria criteria) { return MagnitudeAtPoint(global, HitTest(global, null), criteria); }
        ///<inheritdoc/>
        public double MagnitudeAtPoint(IPoint3D global, ETAreaHit hitResult, ILoadCriteria criteria) { return mMagnitude.MagnitudeAtPoint(this, global, hitResult, criteria); }
        ///<inheritdoc/>
        public double ExtremePressure(ILoadCriteria criteria) { return mMagnitude.ExtremePressure(this, criteria); }

        public double CalculateResultant(ILoadCriteria criteria)
        {
            // A load without an area has no resultant.
            if (Area == null) return 0.0;
            return mMagnitude.Resultant(this, criteria);
        }

        public IEnumerable<double> CornerPressures(ILoadCriteria criteria)
        {
            return mMagnitude.CornerPressures(this, criteria);
        }

        /// <summary>
        /// Gets or sets the direction this load's pressure is applied.  Note as per convention
        /// this is NOT the resultant direction.  A positive pressure load applied in a 'negative' direction
        /// will induce a positive z reaction resulting from a positive direction pressure.
        /// </summary>
        public AreaLoadDirection Direction { get { return mDirection; }
            set { CheckID(); mDirection = value; } }

        /// <summary>
        /// All the AreaLoadDirections which are valid for this area load
        /// </summary>
        public IEnumerable<AreaLoadDirection> SmartDirections
        {
            // Perpendicular is always offered. Plate and wind loads offer nothing else. A
            // direction orthogonal to the area normal is excluded. A non-projected direction is
            // offered, while a projected one is offered only when it is not parallel to the
            // normal.
            get { foreach (AreaLoadDirection direction in AreaLoadDirectionHelpers.Directions) if (direction == AreaLoadDirection.PERPENDICULAR_TO_PLANE) yield return direction;
                else if (mLoadPlates || mMagnitude is AreaLoad.Wind) continue;
                else if (AreaLoadDirectionHelpers.ConvertToVector(direction, Area.NormalDirection).IsOrthogonal(Area.NormalDirection)) continue;
                else if (!AreaLoadDirectionHelpers.IsProjected(direction)) yield return direction;
                else if (AreaLoadDirectionHelpers.ConvertToVector(direction, Area.NormalDirection).IsParallel(Area.NormalDirection)) continue;
                else yield return direction; }
        }

        private void CheckDirection()
        {
            // Plate loads and wind loads only allow the perpendicular direction. Any other stored
            // direction is reset here whenever one of them takes effect.
            if (mLoadPlates || mMagnitude is AreaLoad.Wind) mDirection = AreaLoadDirection.PERPENDICULAR_TO_PLANE;
        }

        /// <summary>
        /// Returns the cartesian direction in explicit vector notation based on the directional enum.
        /// </summary>
        public IVector3D DirectionVector
        {
            get { return AreaLoadDirectionHelpers.ConvertToVector(mDirection, Area.NormalDirection); }
        }

        /// <summary>
        /// A generic way to scale the magnitude of a load.
        /// </summary>
        public override void Scale(double factor, double increment)
        {
            CheckID();
            // Scaling is skipped for the identity (factor 1, increment 0), so a wind magnitude,
            // whose Scale throws, survives a no-op scale.
            if (!DoubleUtility.Equals(factor, 1.0) || !DoubleUtility.Equals(increment, 0.0))
                mMagnitude = mMagnitude.Scale(factor, increment);
        }

        /// <summary>
        /// Applies ruleset validating this load object.
        /// </summary>
        /// <returns>Null object for sucessful validation.  Error message otherwise.</returns>
        public override string IsValid()
        {
            //Data test for a valid area
            if (Area == null)
                return "Area load must have a defined model area.";

            //Valid magnitude
            if (mMagnitude == null)
                return "Invalid load magnitude";

            string s = mMagnitude.IsValid();
            if (s != null) return s;

            // Linear loads get a second check against the area's bounds once the magnitude's own
            // checks pass.
            if (mMagnitude is AreaLoad.Linear)
            {
                s = ((AreaLoad.Linear)mMagnitude).IsValid(Area);
                if (s != null) return s;
            }

            //You can only use perpendicular if we're going to load plates
            if (mLoadPlates || mMagnitude is AreaLoad.Wind)
                if (mDirection != AreaLoadDirection.PERPENDICULAR_TO_PLANE)
                    return "Invalid area load direction.";

            if (mMagnitude is AreaLoad.Wind)
            {
                // A wind magnitude is valid only inside a service case that has wind parameters
                // and a wind load source. This is the same condition under which Magnitude returns
                // a non-zero value.
                var ssc = Parent as ServiceCase;
                if (ssc?.WindLoadParameters == null || !LoadUtilities.IsWind(ssc.LoadSource))
                    return "Area wind loads are only allowed in wind service cases.";
            }

            return null;
        }

        /// <summary>
        /// Assigns the existing instance's state to emulate the converted user load that is passed
        /// </summary>
        /// <remarks>
        /// This sucessful overriding in this method is mandatory before allowing users to create loads for UI.
        /// </remarks>
        /// <param name="helper">The user load that will be represented by this load</param>
        public override void AssignUserLoad(UserLoadHelper helper)
        {
            base.AssignUserLoad(helper);

            //Set stuff for UserLoad here
            if (IsUserLoad)
            {
                // A user load always becomes a uniform field pressure with zero corridor, carrying
                // the helper's sign. Its direction is perpendicular.
                mMagnitude = new Uniform(helper.PressureMagnitude * helper.Sign, 0);
                mDirection = AreaLoadDirection.PERPENDICULAR_TO_PLANE;
            }
        }

        /// <summary>
        /// Determines if this load object can be expressed as a user load for UI.
        /// </summary>
        public override bool CanBeUserLoad
        {
            get
            {
                if (!base.CanBeUserLoad) return false;
                // Only uniform magnitudes can be shown as user loads, matching what AssignUserLoad
                // creates.
                return MagnitudeData is Uniform;
            }
        }

        /// <summary>
        /// Assignment of contents onto the destination.
        /// </summary>
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            AreaLoad d = idata as AreaLoad;
            base.PrivateProjectAssignment(d);
            Copy(d);
        }
    
        //******************************************************************

        void Copy(AreaLoad toCopy)
        {
            mLoadPlates = toCopy.mLoadPlates;
            mDirection = toCopy.mDirection;
            // Magnitudes are shared rather than copied. This is sound because every magnitude type
            // exposes only readonly fields and returns new instances from its With and Scale
            // methods.
            mMagnitude = toCopy.mMagnitude;
        }

        /// <summary>
        /// Allows this object to construct as graphic representation of its data.  
        /// </summary>
        protected override void CreateVisual()
        {
            if (GraphicsFactory != null)
                GraphicsFactory(this);
        }

        /// <summary>
        /// Hook method to recieve data events of a given type.  This typically entails just firing events off
        /// the this TYPE so users can recieve this packages updates.
        /// </summary>
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            //If one of our references is modified, go recheck load direction
            if (ID > -1 && args.State == DataState.Modified)
                CheckDirection();

            base.OnReferenceNotification(sender, args);
        }

        /// <summary>
        /// Writes this class to a file in binary format.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            // The same version marker is written before and after the fields. The reader checks
            // the leading one and then confirms the trailing one, which detects misaligned
            // streams.
            stream.Write(20141106);
            base.Write(stream);

            stream.Write(mLoadPlates);
            stream.Write((short)mDirection);
            // The magnitude is written with a short type tag (0 uniform, 1 linear, 2 wind) ahead
            // of its own data. ReadMagnitude must keep the same mapping.
            WriteMagnitude(mMagnitude, stream);

            stream.Write(20141106);
        }

        /// <summary>
        /// Re-constructs this instance from the file.
        /// </summary>
        public override void Read(BinaryReader stream, IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "AreaLoad", 20141106);
            base.Read(stream, project);

            mLoadPlates = stream.ReadBoolean();
            mDirection = (AreaLoadDirection)stream.ReadInt16();
            mMagnitude = ReadMagnitude(stream, project, this);

            ReadFile.DoubleCheckVersion(stream, version);

            // The user-load state is refreshed only after every field has been read.
            UpdateUserLoad();
        }

        /// <summary>
        /// Reads this signature of data from an XML file and copies the contents over to this local instance.
        /// </summary>
        public override void Read(XElement xData, IReadReference project)
        {
            base.Read(xData, project);

            int id = XML.ParseInt(xData, "AreaIndex");
            // A load whose area index matches no area that was read is dropped with a warning. Its
            // fields stay at their defaults and it is not subscribed.
            if (!project.ObjectsByType<Area>().Any(a => a.ID == id))
            {
                project.SetWarning("Area loads are applied to and area that could not be read in.  They are being ignored.");
                return;
            }
            Area area = project.FindObjectByID<Area>(id);

            Subscribe(area);

            int type = XML.ParseInt(xData, "LoadType");

            // Both load points are always read. Uniform loads use only the first magnitude, while
            // linear loads use both points along the chosen axis.
            double[] sx = new double[2], sy = new double[2], sz = new double[2], sp = new double[2];
            for (int i = 0; i < 2; i++)
            {
                string name = "LoadPoint" + i.ToString();
                XElement point = xData.Element(name);
                Debugging.AssertCondition(point != null, "Bad Area Load Side");
                sx[i] = XML.ParseDouble(point, "LocX");
                sy[i] = XML.ParseDouble(point, "LocY");
                sz[i] = XML.ParseDouble(point, "LocZ");
                sp[i] = XML.ParseDouble(point, "Magnitude");
            }
            double corridor = XML.ParseDouble(xData, "CorridorMagnitude");

            mLoadPlates = XML.ParseBool(xData, "LoadPlates");

            double dx = XML.ParseDouble(xData, "DirectionX");
            double dy = XML.ParseDouble(xData, "DirectionY");
            double dz = XML.ParseDouble(xData, "DirectionZ");
            bool projected = XML.ParseBool(xData, "IsProjected");
            SetDirection(dx, dy, dz, projected);

            // In the XML data, plate loads and type 2 (wind) loads override the parsed direction
            // with the perpendicular one.
            if (mLoadPlates || type == 2) mDirection = AreaLoadDirection.PERPENDICULAR_TO_PLANE;

            switch (type)
            {
                case 0:
                // Unknown load types fall back to a uniform load.
                default:
                    mMagnitude = new Uniform(sp[0], corridor);
                    break;
                case 1:
                    {
                        Cartesian axel;
                        Debugging.AssertCondition(CartesianHelpers.TryParse(XML.ParseString(xData, "LinearAxis", false), out axel), "couldn't pase area load linear axis");
                        // The axis coordinates of the two load points become Start and End. The
                        // linear load read from XML never limits itself between the ends.
                        double[] axes = (axel == Cartesian.X) ? sx : (axel == Cartesian.Y) ? sy : sz;
                        mMagnitude = new AreaLoad.Linear(axes[0], sp[0], axes[1], sp[1], axel, false);
                        break;
                    }
                case 2:
                    mMagnitude = new AreaLoad.Wind(xData, project);
                    break;
            }
        }

        private void SetDirection(double x, double y, double z, bool isProjected)
        {
            Vector3D direction = new Vector3D(x, y, z);

            // Only vectors along a global axis map to a global direction, with projected or not as
            // given. Sign is ignored, so -X and +X give the same direction. All other vectors
            // become perpendicular.
            if (direction.IsGlobalDirection())
            {
                Cartesian c = direction.CartesianDirection(out bool reverse);//don't actually care about reverse here, if it's anything then we just set 'SameConvention'

                if (c == Cartesian.X)
                    mDirection = isProjected ? AreaLoadDirection.GLOBAL_X_PROJ : AreaLoadDirection.GLOBAL_X;
                else if (c == Cartesian.Y)
                    mDirection = isProjected ? AreaLoadDirection.GLOBAL_Y_PROJ : AreaLoadDirection.GLOBAL_Y;
                else
                    mDirection = isProjected ? AreaLoadDirection.GLOBAL_Z_PROJ : AreaLoadDirection.GLOBAL_Z;
            }
            else
                mDirection = AreaLoadDirection.PERPENDICULAR_TO_PLANE;
        }

        private static void WriteMagnitude(Magnitude magnitude, BinaryWriter stream)
        {
            short type;

            if (magnitude is Uniform) type = 0;
            else if (magnitude is Linear) type = 1;
            else if (magnitude is Wind) type = 2;
            else throw new IXRARIXException("Add a new area load magnitude type?");

            stream.Write(type);
            magnitude.Write(stream);
            
        }
        /// <summary>
        /// Unknown type tags throw rather than skipping, because the length of the remaining data
        /// would be unknown.
        /// </summary>
        private static Magnitude ReadMagnitude(BinaryReader stream, IReadReference project, AreaLoad parent)
        {
            short type = stream.ReadInt16();
            switch (type)
            {
                case 0: return new Uniform(stream);
                case 1: return new Linear(stream);
                case 2: return new Wind(stream, project);
                default: throw new IXRARIXException("Add a new area load magnitude type?");
            }
        }

        //******************************************************************

        //Describes the basic operations of any spatially changing load in an area.
        public abstract class Magnitude
        {
            /// <summary>
            /// Determines the magnitude at the given spatial point.  This is overidden by inheritors to describe how the magnitude can be expressed
            /// in a given spatial context.
            /// </summary>
            public abstract double MagnitudeAtPoint(AreaLoad parent, IPoint3D pt, ETAreaHit hit, ILoadCriteria criteria);
            /// <summary>
            /// Gets the net pressure for this load as integrated over the area times the pressure.
            /// </summary>
            public abstract double Resultant(AreaLoad parent, ILoadCriteria criteria);
            /// <summary>
            /// Retrieves the extreme pressure for this load as per some crierai.
            /// </summary>
            public abstract double ExtremePressure(AreaLoad parent, ILoadCriteria criteria);
            /// <summary>
            /// A generic way to scale the magnitude of a load.
            /// </summary>
            public abstract Magnitude Scale(double factor, double increment);
            /// <summary>
            /// Validation test.
            /// </summary>
            public abstract string IsValid();
            /// <summary>
            /// Gets the pressures on the corners of the area
            /// </summary>
            public virtual IEnumerable<double> CornerPressures(AreaLoad parent, ILoadCriteria criteria)
            {
                // By default a pressure is taken at each outside-boundary corner through the
                // load's own hit test. Corners that land in a corridor therefore return the
                // corridor pressure.
                return parent.Element.OutsideBoundary.CornerPoints.Select(pt => parent.MagnitudeAtPoint(pt, criteria));
            }

            public abstract void Write(BinaryWriter stream);
            protected Magnitude() { }
        }

        //Describes a load which is a simple rectangle
        public class Uniform : Magnitude
        {
            public readonly static Uniform Default = new Uniform();

            //------------------------------------------------

            private readonly double mField;
            private readonly double mCorridor;

            public Uniform() : this(0.0006944444444444445, 0.0006944444444444445) { }
            public Uniform(double field, double corridor)
            {
                mField = field;
                mCorridor = corridor;
            }

            public double Field { get { return mField; } }
            public double Corridor { get { return mCorridor; } }

            public Uniform WithFieldMagnitude(double value) { return new Uniform(value, mCorridor); }
            public Uniform WithCorridorMagnitude(double value) { return new Uniform(mField, value); }

            //------------------------------------------------

            /// <summary>
            /// A generic way to scale the magnitude of a load.
            /// </summary>
            public override Magnitude Scale(double factor, double increment)
            {
                // Field and corridor pressure are scaled the same way: value · factor + increment.
                double field = this.Field * factor + increment;
                double corr = this.Corridor * factor + increment;
                return new AreaLoad.Uniform(field, corr);
            }

            /// <summary>
            /// Retrieves the extreme pressure for this load as per some crierai.
            /// </summary>
            public override double ExtremePressure(AreaLoad a, ILoadCriteria criteria)
            {
                // Without corridors only the field pressure exists. Otherwise the extreme of the
                // two values is returned with its sign kept.
                if (a.Element.CorridorCount <= 0)
                    return mField;

                return DoubleUtility.ExtremeWithSign(Field, Corridor);
            }

            /// <summary>
            /// Validation test.
            /// </summary>
            public override string IsValid()
            {
                // Only the field pressure must be non-zero. A zero corridor pressure is accepted.
                if (DoubleUtility.IsZeroWithTolerance(mField, 1e-10))
                    return "Please enter a non-zero pressure.";

                return null;
            }

            /// <summary>
            /// Determines the magnitude at the given spatial point.  This is overidden by inheritors to describe how the magnitude can be expressed
            /// in a given spatial context.
            /// </summary>
            public override double MagnitudeAtPoint(AreaLoad parent_not_used, IPoint3D pt_not_used, ETAreaHit hit, ILoadCriteria criteria)
            {
                switch (hit)
                {
                    case ETAreaHit.AREA_HIT: return mField;
                    case ETAreaHit.CORRIDOR_HIT: return mCorridor;
                    case ETAreaHit.NO_HIT:
                    case ETAreaHit.HOLE_HIT:
                        return 0.0;

                    default:
                        throw new IXRARIXException("add a new ETAreaHit?");
                }
            }

            /// <summary>
            /// Gets the net pressure for this load as integrated over the area times the pressure.
            /// </summary>
            public override double Resultant(AreaLoad l, ILoadCriteria criteria)
            {
                //So if there are not valid holes this process must calculate quickly.

                //For load resultant, we subtract out any area at a value which does not have loads applied
                //I.e. it has a hole applied to it.
                Area a = l.Element;
                double net = a.NetArea; //Determines all holes with no load applied to them, regardless of around of those areas.
                // Sub-regions that carry load properties are charged at the corridor pressure
                // instead of the field pressure. Their area is moved from the field term to the
                // corridor term.
                double holes_with_loads = a.SubRegions.Sum(r => (r.HasLoadProperties ? r.Area : 0));

                // For example, a net area of 10 with 2 loaded sub-region area, field 5 and
                // corridor 3 gives 8·5 + 2·3 = 46.
                return (net - holes_with_loads) * Field + holes_with_loads * Corridor;
            }



            public override void Write(BinaryWriter stream)
            {
                stream.Write(20141106);
                stream.Write(mField);
                stream.Write(mCorridor);
                stream.Write(20141106);
            }

            public Uniform(BinaryReader stream)
            {
                int version = ReadFile.CheckVersion(stream, "AreaLoad.Uniform", 20141106);
                mField = stream.ReadDouble();
                mCorridor = stream.ReadDouble();
                ReadFile.DoubleCheckVersion(stream, version);
            }
        }

        //Describes a load which uses interpolation along a range in mini segments.
        public partial class Linear : Magnitude
        {
            private readonly double mStart, mEnd; //In local coordinates
            private readonly double mStartPressure, mEndPressure;
            private readonly Cartesian mVaryingDirection; //The axis along which the pressures change
            private readonly bool mBetweenEnds;

            public static Linear Default(IVector3D normalAxis) { return new Linear(normalAxis); }

            // The default linear load: the default uniform pressure at both ends, varying along the
            // global axis that lies most nearly in the plane with the given normal.
            private Linear(IVector3D normalAxis)
                : this(0.0, Uniform.Default.Field, 0.0, Uniform.Default.Field,
                       CartesianHelpers.Cartesians.OrderBy(c => Math.Abs(c == Cartesian.X ? normalAxis.X : c == Cartesian.Y ? normalAxis.Y : normalAxis.Z)).First(), false)
            {
            }

            public Linear(double sCoordinate, double sPressure, double eCoordinate, double ePressure, Cartesian dir, bool betweenEnds)
            {
                mStart = sCoordinate;
                mEnd = eCoordinate;

                mStartPressure = sPressure;
                mEndPressure = ePressure;

                //Which cartesian is the direction of this load
                mVaryingDirection = dir;
                mBetweenEnds = betweenEnds;
            }

            public Cartesian LinearAxis { get { return mVaryingDirection; } }
            public double Start { get { return mStart; } }
            public double StartPressure { get { return mStartPressure; } }
            public double End { get { return mEnd; } }
            public double EndPressure { get { return mEndPressure; } }
            public bool BetweenEnds { get { return mBetweenEnds; } }

            public Linear WithStart(double value) { return new Linear(value, mStartPressure, mEnd, mEndPressure, mVaryingDirection, mBetweenEnds); }
            public Linear WithStartPressure(double value) { return new Linear(mStart, value, mEnd, mEndPressure, mVaryingDirection, mBetweenEnds); }
            public Linear WithEnd(double value) { return new Linear(mStart, mStartPressure, value, mEndPressure, mVaryingDirection, mBetweenEnds); }
            public Linear WithEndPressure(double value) { return new Linear(mStart, mStartPressure, mEnd, value, mVaryingDirection, mBetweenEnds); }
            public Linear WithLinearAxis(Cartesian value) { return new Linear(mStart, mStartPressure, mEnd, mEndPressure, value, mBetweenEnds); }
            public Linear WithLinearAxisAndLimits(Cartesian value, double start, double end) { return new Linear(start, mStartPressure, end, mEndPressure, value, mBetweenEnds); }
            public Linear WithBetweenEnds(bool betweenEnds, double start, double end) { return new Linear(start, mStartPressure, end, mEndPressure, mVaryingDirection, betweenEnds); }

            /// <summary>
            /// A generic way to scale the magnitude of a load.
            /// </summary>
            public override Magnitude Scale(double factor, double increment)
            {
                // Only the pressures are scaled. The start and end coordinates, the axis and the
                // ends flag are kept.
                double magS = StartPressure * factor + increment;
                double magE = EndPressure * factor + increment;
                return new AreaLoad.Linear(mStart, magS, mEnd, magE, mVaryingDirection, mBetweenEnds);
            }

            /// <summary>
            /// Validation test.
            /// </summary>
            public override string IsValid()
            {
                // The equal-ends check comes first, so a zero-length range reports that message
                // rather than the ordering message.
                if (HasInfiniteSlope) return "Load start and stop cannot be equal";
                if (mBetweenEnds && mStart >= mEnd)
                    return "Start coordinate must be less than end coordinate";

                return null;
            }

            /// <summary>
            /// Validation test.
            /// </summary>
            public string IsValid(Area a)
            {
                if (mBetweenEnds)
                {
                    double max = DirectionPoint(mVaryingDirection, a.Bounds.MaximumPoint);
                    double min = DirectionPoint(mVaryingDirection, a.Bounds.MinimumPoint);
                    // A range that only touches the area's bounding box at one end counts as not
                    // lying on the area, because both comparisons are inclusive.
                    if (max <= mStart || min >= mEnd)
                        return "Load does not lie on the area";
                }

                return null;
            }

            /// <summary>
            /// Determines the magnitude at the given spatial point.  This is overidden by inheritors to describe how the magnitude can be expressed
            /// in a given spatial context.
            /// </summary>
            public override double MagnitudeAtPoint(AreaLoad parent_not_used, IPoint3D pt, ETAreaHit hit, ILoadCriteria criteria)
            {
                switch (hit)
                {
                    case ETAreaHit.AREA_HIT:
                    case ETAreaHit.CORRIDOR_HIT:
                        return Magnitude(pt);

                    case ETAreaHit.NO_HIT:
                    case ETAreaHit.HOLE_HIT:
                        return 0.0;

                    default:
                        throw new IXRARIXException("add a new ETAreaHit?");
                }
            }

            /// <summary>
            /// Determines the resultant by constructing a proper sampling region of the area
            /// and then integrating the magnitude function over the domain.
            /// </summary>
            public override double Resultant(AreaLoad parent, ILoadCriteria criteria)
            {
                Plane3D globalPlane;
                Area a = parent.Element;

                //Either clip the local boundary to get a net load shape, or just
                //form a mesh area from the boundary with all the holes.
                //We can do this without clippings if we have a limitless boundary.
                List<MeshArea> shapesForIntegration;
                // With BetweenEnds the outline is clipped between Start and End, and holes are
                // subtracted in the plane. This may yield several pieces, or none.
                if (mBetweenEnds)
                    shapesForIntegration = ClippedLocalBoundary(a, out globalPlane)
                    .Select(result =>
                    {
                        MeshArea myShape = new MeshArea(result.Item1);
                        foreach (var hole in result.Item2) myShape.AddTrustWorthyHole(hole);
                        return myShape;
                    }).ToList();
                else
                {
                    MeshArea myShape = new MeshArea(a.OutsideBoundary);
                    foreach (var hole in a.Holes)
                    {
                        // Holes are passed to the mesh area in clockwise order. Counter-clockwise
                        // holes are copied and reversed, so the area's own polygon is not
                        // modified.
                        if (!hole.HasClockwiseOrdering)
                        {
                            Polygon3D reversedHole = new Polygon3D((IPoly)hole);
                            reversedHole.ReverseCorners();
                            myShape.AddTrustWorthyHole(reversedHole);
                        }
                        else
                            myShape.AddTrustWorthyHole(hole);
                    }
                    globalPlane = myShape.Boundary.Plane;
                    // The plane is captured before MoveToLocal, so integration points in local x,y
                    // can be mapped back to global coordinates for Magnitude.
                    myShape.MoveToLocal();

                    shapesForIntegration = new List<MeshArea> { myShape };
                }

                // Clipping can leave no region, for example when the range misses the area. The
                // resultant is then zero.
                if (!shapesForIntegration.Any()) return 0.0;

                //So now we have a net area.  The locations of the points are
                //3D but we reasonably assume they are already on the plane.  
                //So we now connect them into a mesh area and then integrate
                //forces over the mesh area
                SCalculator calc = new SCalculator(shapesForIntegration, 1.0, 1.0);
                // The integration function is evaluated in global coordinates, because Magnitude
                // reads the global coordinate along the varying axis.
                return calc.CustomFunction((x, y) =>
                {
                    Point3D globalXY = globalPlane.LocalToGlobal(x, y);
                    return Magnitude(globalXY, considerEnds: false);
                }, false);
            }

            /// <summary>
            /// Retrieves the extreme pressure on the uniform load for this load as per some crierai.
            /// </summary>
            public override double ExtremePressure(AreaLoad parent, ILoadCriteria criteria)
            {
                // The extreme value is taken over the corners of the loaded boundary only. Because
                // pressure is linear, it peaks at a corner. No corners give zero.
                return CornerPressures(parent, criteria).ExtremeOrZero();
            }

            /// <summary>
            /// Gets the pressures on the corners of the area
            /// </summary>
            public override IEnumerable<double> CornerPressures(AreaLoad parent, ILoadCriteria criteria)
            {
                // Corner pressures are taken on the clipped load boundary when BetweenEnds is set,
                // so the ends themselves appear as corners.
                return LoadBoundary(parent).SelectMany(poly => poly.CornerPoints).Select(pt => Magnitude(pt, considerEnds: false));
            }

            public override void Write(BinaryWriter stream)
            {
                stream.Write(20180425);
                stream.Write((short)mVaryingDirection);
                stream.Write(mStart);
                stream.Write(mEnd);
                stream.Write(mStartPressure);
                stream.Write(mEndPressure);
                stream.Write(mBetweenEnds);
                stream.Write(20180425);
            }

            public Linear(BinaryReader stream)
            {
                int version = ReadFile.CheckVersion(stream, "AreaLoad.Linear", 20180425);
                mVaryingDirection = (Cartesian)stream.ReadInt16();
                mStart = stream.ReadDouble();
                mEnd = stream.ReadDouble();
                mStartPressure = stream.ReadDouble();
                mEndPressure = stream.ReadDouble();
                // Only streams at or above this version carry the BetweenEnds flag. For anything
                // older the flag is left false.
                if (version >= 20180425)
                    mBetweenEnds = stream.ReadBoolean();
                else
                    mBetweenEnds = false;
                ReadFile.DoubleCheckVersion(stream, version);
            }

            //Expresses the magnitude as a linear function along the load vector
            private double Magnitude(IPoint3D pt, bool considerEnds = true)
            {
                // Start and end coordinates within 1e-5 of each other would give an infinite
                // slope. A fixed large value is returned instead, and IsValid rejects such loads.
                if (HasInfiniteSlope) return 1e10;

                // Ends clip the load only when BetweenEnds is set and considerEnds is true.
                // Resultant and corner pressures pass false because their shapes are already
                // clipped to the ends.
                if (considerEnds && mBetweenEnds)
                {
                    // Clipping uses the coordinate along the varying axis. Points exactly at Start
                    // or End still carry load.
                    double p = DirectionPoint(mVaryingDirection, pt);
                    if (p < Start || p > End) return 0.0;
                }

                double x = pt.XYZ(mVaryingDirection);

                // Slope and intercept describe the line through (Start, StartPressure) and (End,
                // EndPressure). For example, start 0 at 1.0 and end 10 at 3.0 give slope 0.2 and
                // intercept 1.0, so x = 5 yields 2.0.
                double line1slope = (mEndPressure - mStartPressure) / (mEnd - mStart); //could be infinity if start is 1.0 and end is 1.0
                double line1y0 = mEndPressure - line1slope * mEnd; //infinite if slope is infinity
                return line1slope * x + line1y0;
            }

            private bool HasInfiniteSlope { get { return (mEnd - mStart).IsZeroWithTolerance(1.0E-5); } }

            /// <summary>
            /// Returns the normal axes of the given vector
            /// </summary>
            public static IEnumerable<Cartesian> PossibleLinearAxes(IVector3D areaNormal)
            {
                //Can't find a cartesian under the normal to use as the axis of load.  We need a cartesian to attach
                //some sort of plane to which we can clip to the area to find out the bounds of the loading.
                return from c in CartesianHelpers.Cartesians
                       where !Vector3D.GlobalVector(c).IsParallel(areaNormal, 1E-5)
                       select c;
            }

            /// <summary>
            /// Gets the minimum and maximum 'positions along the direction of the area'
            /// </summary>
            public static void GetDirectionBounds(Area a, Cartesian direction, out double min, out double max)
            {
                min = DirectionPoint(direction, a.Bounds.MinimumPoint);
                max = DirectionPoint(direction, a.Bounds.MaximumPoint);
            }

            private static Vector3D DirectionVector(Cartesian direction)
            {
                switch (direction)
                {
                    case Cartesian.X: return new Vector3D(VectorDirection.PlusX);
                    case Cartesian.Y: return new Vector3D(VectorDirection.PlusY);
                    case Cartesian.Z: return new Vector3D(VectorDirection.PlusZ);
                    // Any other Cartesian value is treated as Z.
                    default: return new Vector3D(VectorDirection.PlusZ);
                }
            }

            private static double DirectionPoint(Cartesian direction, IPoint3D pt)
            {
                return DirectionVector(direction).Dot(new Vector3D(pt.X, pt.Y, pt.Z));
            }

            public IReadOnlyList<IPolygon3D> LoadBoundary(AreaLoad parent)
            {
                IPolygon3D polys = parent.Element.OutsideBoundary;

                if (mBetweenEnds)
                {
                    return ClippedLocalBoundary(parent.Element, out Plane3D globalPlane).Select(bounds => bounds.Item1.ToGlobal(globalPlane)).ToList();
                }
                else
                    return new List<IPolygon3D> { polys };
            }

            private List<(Polygon3D, List<Polygon3D>)> ClippedLocalBoundary(Area area, out Plane3D globalPlane)
            {
                //So this isn't correct if we have a bunch of noisy data in the boundary points.  I'm not sure we'll
                //work with that but you never know... this assumes all points lie in a plane with the appropriate 
                //precision for a flat plane to manifest.
                Plane3D plane = area.OutsideBoundary.GetNicePlane();

                List<Polygon3D> globals = area.OutsideBoundary
                    .GlobalClip(LinearAxis, Start, End)
                    .Select(global => global.SquashOnPlane(plane)).ToList();

                List<Polygon3D> holes = area.Holes.Select(hole => hole.SquashOnPlane(plane)).ToList();

                globalPlane = plane;
                // Each result pairs a clipped outline with the holes that remain inside it.
                return Polygon3DClipper.Default.Subtract(globals, holes).Select(t => (t.Item1, t.Item2)).ToList();
            }
        }

        public class Wind : Magnitude
        {
            //Outward area normal instructs us to override the default convention for outward area normal
            //This determines which overload to apply (+x,+y,-x,-y)
            private readonly bool mOutwardAreaNormal;
            private readonly WindLoadParameters.WindAreaType mAreaType;

            static readonly Wind ms_StdWind = new Wind(true, WindLoadParameters.WindAreaType.WindwardWall);
            public static Wind Default { get { return ms_StdWind; } }

            public Wind(bool outNormal, WindLoadParameters.WindAreaType type)
            {
                mOutwardAreaNormal = outNormal;
                mAreaType = type;
            }

            /// <summary>
            /// Validation test.
            /// </summary>
            public override string IsValid()
            {
                //Don't test for outward area normal... god only knows what I would be testing
                //it against
                return null;
            }

            /// <summary>
            /// Wind loads cannot be scaled.
            /// </summary>
            public override Magnitude Scale(double factor, double increment)
            {
                throw new IXRARIXException("Cannot scale wind loads");
            }

            /// <summary>
            /// Determines the magnitude at the given spatial point.  This is overidden by inheritors to describe how the magnitude can be expressed
            /// in a given spatial context.
            /// </summary>
            public override double MagnitudeAtPoint(AreaLoad parent, IPoint3D pt_not_used, ETAreaHit hit, ILoadCriteria criteria)
            {
                switch (hit)
                {
                    case ETAreaHit.AREA_HIT:
                    case ETAreaHit.CORRIDOR_HIT:
                        return Magnitude(parent, criteria);

                    case ETAreaHit.NO_HIT:
                    case ETAreaHit.HOLE_HIT:
                        return 0.0;

                    default:
                        throw new IXRARIXException("add a new ETAreaHit?");
                }
            }

            public override double ExtremePressure(AreaLoad parent, ILoadCriteria criteria)
            {
                return Magnitude(parent, criteria);
            }
            public override double Resultant(AreaLoad parent, ILoadCriteria criteria)
            {
                // The wind pressure is uniform over the area, so the resultant is simply the net
                // area times that pressure.
                return parent.Element.NetArea * Magnitude(parent, criteria);
            }

            public double Magnitude(AreaLoad parent, ILoadCriteria criteria)
            {
                ServiceCase ssc = parent?.Parent as ServiceCase;
                VACriteria gc = criteria as VACriteria;
                // A wind magnitude yields zero unless it sits in a service case that has wind
                // parameters and a wind load source. Resultant, extreme and point pressures are
                // all zero outside such a case.
                if (ssc?.WindLoadParameters == null || !LoadUtilities.IsWind(ssc.LoadSource)) return 0.0;
                // Zero is also returned when the criteria are not VACriteria with wind criteria,
                // or when the load has no area.
                if (gc?.WindCriteria == null || parent.Area == null) return 0.0;

                return DetermineTotalPressure(ssc.WindLoadParameters, gc.WindCriteria, gc.VerticalDirection, LoadUtilities.SourceDirectionVector(ssc.LoadSource), parent.Area);
            }

            public bool OutwardAreaNormal { get { return mOutwardAreaNormal; } }
            public Wind With(bool outwardAreaNormal) { return new Wind(outwardAreaNormal, AreaType); }

            public WindLoadParameters.WindAreaType AreaType { get { return mAreaType; } }
            public Wind With(WindLoadParameters.WindAreaType type) { return new Wind(OutwardAreaNormal, type); }
            /// <summary>
            /// The area type is matched to its map entry by its text. A type with no entry gives
            /// the default key.
            /// </summary>
            public string AreaTypeName { get { return WindLoadParameters.AreaMap.FirstOrDefault(m => m.Value.ToString() == AreaType.ToString()).Key; } }

            public override void Write(BinaryWriter stream)
            {
                stream.Write(20150626);
                stream.Write(mOutwardAreaNormal);
                stream.Write((short)mAreaType);
                stream.Write(20150626);
            }

            public Wind(BinaryReader stream, IReadReference project)
            {
                int version = ReadFile.CheckVersion(stream, "AreaLoad.Wind", 20150626);
                mOutwardAreaNormal = stream.ReadBoolean();
                mAreaType = (WindLoadParameters.WindAreaType)stream.ReadInt16();
                ReadFile.DoubleCheckVersion(stream, version);
            }

            public Wind(System.Xml.Linq.XElement xData, IReadReference project)
            {
                mOutwardAreaNormal = XML.ParseBool(xData, "OutwardNormal");
                mAreaType = (WindLoadParameters.WindAreaType)XML.ParseInt(xData, "SurfaceType");
            }

            //--------------------------

            private double DetermineTotalPressure(
                WindLoadParameters caseCriteria,
                WindCriteria projectCriteria,
                Cartesian vertical,
                IVector3D windDirection,
                Area area)
            {
                double B = caseCriteria.SideLength;
                double L = caseCriteria.ProjectedWidth;

                double net, res;
                double positiveInternalPressure = InternalPressure(caseCriteria, projectCriteria);
                // This starts at zero, so the windward sampling keeps a non-negative maximum. An
                // unrecognised surface type also leaves zero external pressure.
                double positiveExternalPressure = 0;
                // The internal pressure is negated and then multiplied by the case's
                // internalPressureSign. Net pressure below is the external pressure plus this
                // signed internal term.
                positiveInternalPressure = -positiveInternalPressure * caseCriteria.internalPressureSign;

                switch (mAreaType)
                {
                    case WindLoadParameters.WindAreaType.WindwardWall:
                        {
                            // The sentinels start at opposite extremes, so the first non-null
                            // corner sets both bounds. If no corner is non-null, low and high stay
                            // at these sentinels.
                            double low = 1E+20;
                            double high = -1E+20;
                            foreach (IPoint3D global in area.OutsideBoundary.CornerPoints)
                            {
                                if (global != null)
                                {
                                    if (Cartesian.X == vertical) low = Math.Min(low, global.X);
                                    else if (Cartesian.Y == vertical) low = Math.Min(low, global.Y);
                                    else low = Math.Min(low, global.Z);
                                }
                            }
                            foreach (IPoint3D global in area.OutsideBoundary.CornerPoints)
                            {
                                if (global != null)
                                {
                                    if (Cartesian.X == vertical) high = Math.Max(high, global.X);
                                    else if (Cartesian.Y == vertical) high = Math.Max(high, global.Y);
                                    else high = Math.Max(high, global.Z);
                                }
                            }

                            // The windward wall pressure depends on height, so the vertical extent
                            // is sampled at 101 evenly spaced levels, both ends included. The
                            // largest pressure found is kept. For example, with low = 0 and high =
                            // 10, samples fall at 0, 0.1, and so on up to 10.
                            double sample = 0.0;
                            double steps = 100.0;
                            for (int i = 0; i <= steps; i++)
                            {
                                sample = low + (high - low) * (i / steps);
                                positiveExternalPressure = Math.Max(positiveExternalPressure, caseCriteria.windwardWallPressure(sample, projectCriteria.GroundElevation, projectCriteria.WindSpeed, projectCriteria.GustFactor));
                            }
                        }
                        break;
                    case WindLoadParameters.WindAreaType.LeewardWall:
                        positiveExternalPressure = caseCriteria.leewardWallPressure(B, L, projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                        break;
                    case WindLoadParameters.WindAreaType.SideWall:
                        positiveExternalPressure = caseCriteria.sideWallPressure(projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                        break;
                    case WindLoadParameters.WindAreaType.FlatRoof:
                        {
                            const double angle = 0.0;
                            double fArea = area.GrossArea;
                            positiveExternalPressure = caseCriteria.flatRoofPressureA(B, angle, L, fArea, projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                            // With the second roof value selected, the B pressure replaces the A
                            // pressure already computed. The A result is then discarded.
                            if (caseCriteria.RoofValue == WindLoadParameters.WindRoofValue.Second)
                                positiveExternalPressure = caseCriteria.flatRoofPressureB(projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                        }
                        break;
                    case WindLoadParameters.WindAreaType.WindwardRoof:
                        {
                            double fArea = area.GrossArea;
                            IVector3D normalDirection = area.NormalDirection;
                            if (!mOutwardAreaNormal) normalDirection = new Vector3D(-normalDirection.X, -normalDirection.Y, -normalDirection.Z);

                            // Angle between the wind direction and the outward roof normal in the global X.
                            IVector3D globalAxisX;
                            if (Cartesian.X == vertical)
                                globalAxisX = Vector3D.GlobalX;
                            else if (Cartesian.Y == vertical)
                                globalAxisX = Vector3D.GlobalY;
                            else
                                globalAxisX = globalAxisX = Vector3D.GlobalY;

                            // The normal and the reference axis are both flattened to zero Z
                            // before the dot products, so only their in-plane components set the
                            // angle.
                            normalDirection = new Vector3D(normalDirection, constrainZTo0: true);
                            globalAxisX = new Vector3D(globalAxisX, constrainZTo0: true);
                            double XComp = normalDirection.Dot(globalAxisX);
                            double ZComp = normalDirection.Dot(windDirection);
                            double radius = Math.Sqrt(XComp * XComp + ZComp * ZComp);

                            double angle = 0.0;
                            // The angle comes from the absolute cosine, so it lies in 0 to π/2
                            // whatever the sign of XComp. A zero radius leaves the angle at 0.
                            if (radius > 0.0) angle = Math.Acos(Math.Abs(XComp / radius));
                            // Roofs sloped under 10 degrees are treated as flat. The angle is
                            // reset to 0 and the flat roof pressures are used instead of the
                            // windward roof pressures.
                            if (angle < (10.0 / 180.0) * Math.PI)
                            {
                                angle = 0.0;
                                positiveExternalPressure = caseCriteria.flatRoofPressureA(B, angle, L, fArea, projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                                if (caseCriteria.RoofValue == WindLoadParameters.WindRoofValue.Second)
                                    positiveExternalPressure = caseCriteria.flatRoofPressureB(projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                            }
                            else
                            {
                                positiveExternalPressure = caseCriteria.windwardRoofPressureA(angle, B, fArea, projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                                if (caseCriteria.RoofValue == WindLoadParameters.WindRoofValue.Second)
                                    positiveExternalPressure = caseCriteria.windwardRoofPressureB(angle, B, projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                            }
                        }
                        break;
                    case WindLoadParameters.WindAreaType.LeewardRoof:
                        {
                            IVector3D normalDirection = area.NormalDirection;
                            if (!mOutwardAreaNormal) new Vector3D(-normalDirection.X, -normalDirection.Y, -normalDirection.Z);

                            // Angle between the wind direction and the outward roof normal in the global X.
                            IVector3D globalAxisX;
                            if (Cartesian.X == vertical)
                                globalAxisX = Vector3D.GlobalX;
                            else if (Cartesian.Y == vertical)
                                globalAxisX = Vector3D.GlobalY;
                            else
                                globalAxisX = Vector3D.GlobalZ;

                            normalDirection = new Vector3D(normalDirection, constrainZTo0: true);
                            globalAxisX = new Vector3D(globalAxisX, constrainZTo0: true);
                            double XComp = normalDirection.Dot(globalAxisX);
                            double ZComp = normalDirection.Dot(windDirection);
                            double radius = Math.Sqrt(XComp * XComp + ZComp * ZComp);
                            // A zero radius is only asserted here. In that case the angle stays at
                            // 0 for the leeward roof pressure.
                            Debugging.AssertCondition(radius > 0.0, "zero lee plane length");

                            double angle = 0.0;
                            if (radius > 0.0) angle = Math.Acos(Math.Abs(XComp / radius));
                            positiveExternalPressure = caseCriteria.leewardRoofPressure(angle, B, projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                        }
                        break;
                    case WindLoadParameters.WindAreaType.SideRoof:
                        {
                            double angle = 0.0;
                            double fArea = area.GrossArea;
                            positiveExternalPressure = caseCriteria.flatRoofPressureA(B, angle, L, fArea, projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                            if (caseCriteria.RoofValue == WindLoadParameters.WindRoofValue.Second)
                                positiveExternalPressure = caseCriteria.flatRoofPressureB(projectCriteria.MeanRoofHeight, projectCriteria.WindSpeed, projectCriteria.GustFactor);
                        }
                        break;
                    default:
                        Debugging.AssertCondition(false, "Bad Wind Surface");
                        break;
                }
                net = positiveExternalPressure + positiveInternalPressure;

                // Areas flagged with an outward normal get their net pressure negated. The same
                // external and internal result is therefore reported with the opposite sign,
                // depending on which face the normal points out of.
                int sign = 1;
                if (mOutwardAreaNormal)
                    sign = -1;

                double TotalPressure = sign * net;
                positiveExternalPressure *= sign;
                positiveInternalPressure *= sign;

                return TotalPressure;
            }

            private static double InternalPressure(WindLoadParameters wind, WindCriteria criteria)
            {
                double qz = wind.WindVelocityPressure_qz(criteria.MeanRoofHeight, criteria.WindSpeed);
                double Ri = wind.DetermineRi();

                double GCpi = DetermineEnclosurePressure(wind);
                // Internal pressure is the product qz · Kd · GCpi · Ri, all evaluated at the mean
                // roof height.
                return qz * wind.Kd * GCpi * Ri;
            }

            internal static double DetermineEnclosurePressure(WindLoadParameters wind)
            {
                var encl = wind.EnclosureCategory;
                // Only the three listed enclosure categories map to a coefficient. Any other
                // category throws.
                if (encl == WindLoadParameters.WindEnclosure.PartiallyEnclosed)
                    return 0.55;
                else if (encl == WindLoadParameters.WindEnclosure.Enclosed || encl == WindLoadParameters.WindEnclosure.PartiallyOpen) 
                    return 0.18;

                throw new IXRARIXException("Added a new WindEnclosure type.");
            }
        }
    }
}
