/*
 * Defines loads applied to nodes and plates, and turns each into a load object for the FEA solver.
 * NodeLoad adds little to its base node load beyond saving, user-load sizing and building an FEA
 * nodal load with a factored magnitude. PlateLoad keeps a load type plus the settings for each
 * type, and derives a four-slot array of corner pressures from them. Every setter and every read
 * path recalculates that array, so it stays in step with the settings and the plate's geometry.
 * Binary saving writes fields between two matching version markers, and reading must consume them
 * in the same order.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.FEA.Load;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    public class NodeLoad : BaseNodeLoad<Node>
    {
        public NodeLoad() { }
        public NodeLoad(Node n) : base(n) { }
        /// <summary>
        /// Parent is assigned after the base constructor has attached the node.
        /// </summary>
        public NodeLoad(Node n, LoadCase parent) : base(n) { Parent = parent; }
        public NodeLoad(NodeLoad load) : base(load) { }
        public NodeLoad(NodeLoad load, Node n) : base(load, n) { }

		public override Load Clone()
		{
			return new NodeLoad(this);
		}

		/// <summary>
		/// Reads through Node, which is the Element the base class holds, so it needs an attached
		/// node.
		/// </summary>
		public string NodeName { get { return Node.Name; } }
        public Node Node { get { return Element; } }

        public override void PrivateProjectAssignment(IBaseData idata) { base.PrivateProjectAssignment(idata as NodeLoad); }
        /// <summary>
        /// Both conditions must hold: the base overlap test against the other load, and an equal
        /// Type.
        /// </summary>
        public override bool HasInvalidOverlap(Load other) { return base.HasInvalidOverlap(other as NodeLoad) && (other as NodeLoad).Type == this.Type; }

        /// <summary>
        /// When no factory has been assigned, no visual is created for this load.
        /// </summary>
        protected override void CreateVisual() { if (GraphicsFactory != null) { GraphicsFactory.Invoke(this); } }

        public override void AssignUserLoad(UserLoadHelper helper)
        {
            base.AssignUserLoad(helper);
            // Applied only when the base call has left this as a user load. Magnitude is pressure
            // times loaded area times sign; for example pressure 0.5, height 2, width 3 and sign
            // -1 give -3.
            if (IsUserLoad) { Magnitude = helper.PressureMagnitude * helper.Height * helper.Width * helper.Sign; }
        }
        public override bool CanBeUserLoad
        {
            // Only force loads can become user loads, on top of whatever the base class requires.
            get => base.CanBeUserLoad && IsForce;
        }

        #region Save / Open Project
        /// <summary>
        /// The same marker is written before and after the base data, so Read can check both ends
        /// of this record.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20141009);
            base.Write(stream);
            stream.Write(20141009);
        }
        public override void Read(BinaryReader stream, Core.Interfaces.IReadReference project)
        {
            // CheckVersion consumes the leading marker, the base data follows, and
            // DoubleCheckVersion consumes the trailing one. UpdateUserLoad runs only after all
            // stored data is in place.
            var version = ReadFile.CheckVersion(stream, "NodeLoad", 20141009);
            base.Read(stream, project);
            ReadFile.DoubleCheckVersion(stream, version);
            UpdateUserLoad();
        }
        public override void Read(XElement xData, Core.Interfaces.IReadReference project)
        {
            // Resolves the loaded node from its stored NodeIndex ID in the project, then
            // subscribes to it.
            base.Read(xData, project);
            int nodeID = XML.ParseInt(xData, "NodeIndex");
            var node = project.FindObjectByID<Node>(nodeID);
            Subscribe(node);
        }
        #endregion

        #region Analysis
        public IXRARIX.FEA.Load.NodalLoad ToFEA(string feaID, IXRARIX.FEA.Model.Node feaNode, double factor)
        {
            // Only the magnitude is scaled by factor. The last argument is true for settlement or
            // rotation loads.
            return new FEA.Load.NodalLoad(feaID, feaNode, Magnitude * factor, Direction, IsSettlement || IsRotation);
        }
        #endregion

        /// <summary>
        /// Static, so a single callback serves every NodeLoad instance.
        /// </summary>
        public static Action<NodeLoad> GraphicsFactory;
    }

    public class PlateLoad : Load<Plate>
    {
        private IXRARIX.FEA.Load.PlateLoadType mType;
        /// <summary>
        /// One pressure per corner, index 0 to 3. For Uniform only slot 0 is user input and is
        /// copied to the others. For Linear all slots are user input. For the other types all slots
        /// are derived. Slot 3 is zeroed for three-noded plates.
        /// </summary>
        private double[] mNodePressures;
        /// <summary>
        /// Snapshot of the plate's node IDs, used by OnReferenceNotification to find which node a
        /// plate lost.
        /// </summary>
        private int[] mPlateNodeIDs;
        private IXRARIX.Core.Interfaces.Cartesian mHydroAxis;
        private double mHydroDensity, mFluidLevel;
        private double mLinearStartCoordinate, mLinearEndCoordinate, mLinearStartPressure, mLinearEndPressure;
        private double mThermalIncrease, mThermalGradient;

        public PlateLoad() { SetDefaultValues(); }
        /// <summary>
        /// Records the plate's current node IDs so later changes to the plate can be matched
        /// against them.
        /// </summary>
        public PlateLoad(Plate p) : base(p)
        {
            SetDefaultValues();
            mPlateNodeIDs = new int[Plate.NodeCount];
            for (int i = 0; i < Plate.NodeCount; i++) { mPlateNodeIDs[i] = Plate.ReferencedNode(i).ID; }
        }
        public PlateLoad(Plate p, LoadCase parent) : base(p)
        {
            Parent = parent;
            SetDefaultValues();
            mPlateNodeIDs = new int[Plate.NodeCount];
            for (int i = 0; i < Plate.NodeCount; i++) { mPlateNodeIDs[i] = Plate.ReferencedNode(i).ID; }
        }
        /// <summary>
        /// Starts as a Uniform load with the same pressure in all four slots.
        /// </summary>
        private void SetDefaultValues()
        {
            mType = FEA.Load.PlateLoadType.Uniform;
            mNodePressures = Enumerable.Repeat(-1 / 1440.0, 4).ToArray();
            mHydroAxis = Core.Interfaces.Cartesian.Y;
            mHydroDensity = 36e-6;
            mFluidLevel = 12;
            mLinearStartCoordinate = 0; mLinearEndCoordinate = 24;
            mLinearStartPressure = 0; mLinearEndPressure = -0.1;
            mThermalIncrease = mThermalGradient = 10;
        }
        /// <summary>
        /// Both copy constructors take every load setting from the source through Copy, after the
        /// base copy.
        /// </summary>
        public PlateLoad(PlateLoad toCopy) : base(toCopy) { Copy(toCopy); }
        public PlateLoad(PlateLoad load, Plate p) : base(load, p) { Copy(load); }

		public override Load Clone()
		{
			return new PlateLoad(this);
		}

		public Plate Plate { get { return Element; } }
        /// <summary>
        /// Each setter calls CheckID before changing the field, then recalculates the pressures
        /// from the new value.
        /// </summary>
        public IXRARIX.FEA.Load.PlateLoadType LoadType { get { return mType; } set { CheckID(); mType = value; CalculatePressures(); } }
        public IXRARIX.Core.Interfaces.Cartesian HydrostaticAxis { get { return mHydroAxis; } set { CheckID(); mHydroAxis = value; CalculatePressures(); } }
        public double HydrostaticDensity { get { return mHydroDensity; } set { CheckID(); mHydroDensity = value; CalculatePressures(); } }
        public double FluidLevel { get { return mFluidLevel; } set { CheckID(); mFluidLevel = value; CalculatePressures(); } }
        public double LinearStartCoordinate { get { return mLinearStartCoordinate; } set { CheckID(); mLinearStartCoordinate = value; CalculatePressures(); } }
        public double LinearEndCoordinate { get { return mLinearEndCoordinate; } set { CheckID(); mLinearEndCoordinate = value; CalculatePressures(); } }
        public double LinearStartPressure { get { return mLinearStartPressure; } set { CheckID(); mLinearStartPressure = value; CalculatePressures(); } }
        public double LinearEndPressure { get { return mLinearEndPressure; } set { CheckID(); mLinearEndPressure = value; CalculatePressures(); } }
        public double ThermalIncrease { get { return mThermalIncrease; } set { CheckID(); mThermalIncrease = value; CalculatePressures(); } }
        public double ThermalGradient { get { return mThermalGradient; } set { CheckID(); mThermalGradient = value; CalculatePressures(); } }

        /// <summary>
        /// Valid indexes are 0 to 3, the length of the pressure array. The pressures are
        /// recalculated afterwards, so for a Uniform load only index 0 keeps what is written.
        /// </summary>
        public void SetNodePressure(int index, double value) { CheckID(); mNodePressures[index] = value; CalculatePressures(); }
        public double GetNodePressure(int index) { return mNodePressures[index]; }

        /// <summary>
        /// Returns the message for the first rule that fails, or null when all pass. A Uniform load
        /// is checked only on slot 0; a Linear load fails only when every slot is zero.
        /// </summary>
        public override string IsValid()
        {
            if (Plate == null) { return "Loaded plate must be defined"; }
            if (mType == FEA.Load.PlateLoadType.LinearMesh && DoubleUtility.Equals(mLinearStartCoordinate, mLinearEndCoordinate))
            {
                return "Start and end coordinates of linear pressure variation cannot be the same";
            }
            if (mType == FEA.Load.PlateLoadType.Hydrostatic && DoubleUtility.IsZero(mHydroDensity))
            {
                return "Hydrostatic fluid density may not be zero.";
            }
            if (mType == FEA.Load.PlateLoadType.Uniform && DoubleUtility.IsZero(mNodePressures[0])) { return "Uniform pressure is zero."; }
            if (mType == FEA.Load.PlateLoadType.Linear && mNodePressures.All(DoubleUtility.IsZero)) { return "Linear pressure is zero."; }
            return null;
        }

        protected override void CreateVisual()
        {
            base.CreateVisual();
            GraphicsFactory(this);
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            // All load settings are copied from the assigned data, and the pressures are
            // recalculated through Copy.
            var data = idata as PlateLoad;
            base.PrivateProjectAssignment(data);
            Copy(data);
        }

        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            // Acts only for a load that is already in the project and only on Modified
            // notifications; base handling below always runs.
            if (ID > -1 && args.State == DataState.Modified)   //if in project and already changed
            {
                if (sender is Plate && LoadType == IXRARIX.FEA.Load.PlateLoadType.Linear)    //Plate nodes changed, and this is a linear load
                {
                    var plate = (Plate)sender;

                    // For a Linear load whose plate went from four nodes to three, the first
                    // stored ID missing from the new plate marks the dropped corner, and later
                    // pressures shift down over it. Example: stored IDs 10, 11, 12, 13 and new
                    // nodes 10, 12, 13 give i = 1; pressures a, b, c, d become a, c, d, d.
                    // Recalculating then zeroes slot 3.
                    if (plate.IsATriangle && mPlateNodeIDs.Length == 4)    //We've gone from a 4-noded Plate to a 3-noded Plate; we need to update the pressures 
                    {
                        for (int i = 0; i < 4; i++)  //Run through the 4 plate noded IDs
                        {
                            int pos = -1;
                            for (int j = 0; j < 3; j++) //We want to see if this node ID matches any of the new Plate's node ids
                            {
                                if (plate.ReferencedNode(j).ID == mPlateNodeIDs[i]) { pos = j; break; }
                            }
                            if (pos < 0)  //We've found the node that used to be a part of the plate, but now isn't a part of the Plate anymore
                            {
                                //Removing the node from our PlateLoad; several things to do
                                //1. Remove mNodePressure[i], shuffle the array
                                //2. Resize the mPlateNodeIDs array
                                //3. Update mPlateNodeIDs
                                int j = 0;
                                for (int k = 0; k < 4; k++)
                                {
                                    if (k != i)
                                    {
                                        mNodePressures[j] = mNodePressures[k];
                                        j++;
                                    }
                                }

                                // The ID snapshot now matches the three-noded plate, so a later
                                // notification does not repeat the shift.
                                mPlateNodeIDs = new int[3];
                                for (int k = 0; k < 3; k++) { mPlateNodeIDs[k] = plate.ReferencedNode(k).ID; }
                                break;
                            }
                        }
                    }
                }

                // Recalculates for every modification while in the project, not only for Linear
                // loads, because node moves change hydrostatic and linear-mesh values.
                CalculatePressures();
            }
            base.OnReferenceNotification(sender, args);
        }

        public override void AssignUserLoad(UserLoadHelper load)
        {
            base.AssignUserLoad(load);
            // Only slot 0 is set; because CanBeUserLoad requires Uniform, the recalculation copies
            // it to the other corners.
            if (IsUserLoad) { mNodePressures[0] = load.PressureMagnitude * load.Sign; CalculatePressures(); }
        }
        public override bool CanBeUserLoad
        {
            get => base.CanBeUserLoad && LoadType == IXRARIX.FEA.Load.PlateLoadType.Uniform;
        }

        #region Save / Open Project
        /// <summary>
        /// Layout: marker, base data, type as short, four pressures, axis as short, density, fluid
        /// level, linear start and end coordinates, linear start and end pressures, thermal
        /// increase, thermal gradient, marker. Read depends on this exact order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);
            stream.Write((short)mType);
            for (int i = 0; i < 4; ++i) { stream.Write(mNodePressures[i]); }
            stream.Write((short)mHydroAxis); stream.Write(mHydroDensity); stream.Write(mFluidLevel);
            stream.Write(mLinearStartCoordinate); stream.Write(mLinearEndCoordinate);
            stream.Write(mLinearStartPressure); stream.Write(mLinearEndPressure);
            stream.Write(mThermalIncrease); stream.Write(mThermalGradient);
            stream.Write(20140923);
        }
        public override void Read(BinaryReader stream, Core.Interfaces.IReadReference project)
        {
            var version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "PlateLoad", 20140923);
            base.Read(stream, project);

            //Read in our arrays so we can setup the pressures properly...
            mPlateNodeIDs = new int[Plate.NodeCount];
            // Runs after base.Read, which is where Plate becomes available.
            for (int i = 0; i < Plate.NodeCount; i++) { mPlateNodeIDs[i] = Plate.ReferencedNode(i).ID; }

            // The fields below are read in exactly the order Write stores them.
            mType = (IXRARIX.FEA.Load.PlateLoadType)stream.ReadInt16();
            for (int i = 0; i < 4; i++) { mNodePressures[i] = stream.ReadDouble(); }
            mHydroAxis = (Core.Interfaces.Cartesian)stream.ReadInt16(); 
            mHydroDensity = stream.ReadDouble(); mFluidLevel = stream.ReadDouble();
            mLinearStartCoordinate = stream.ReadDouble(); mLinearEndCoordinate = stream.ReadDouble();
            mLinearStartPressure = stream.ReadDouble(); mLinearEndPressure = stream.ReadDouble();
            mThermalIncrease = stream.ReadDouble(); mThermalGradient = stream.ReadDouble();
            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
            // The user-load state is refreshed before pressures are rederived from the stored
            // settings.
            UpdateUserLoad();
            CalculatePressures();
        }
        public override void Read(XElement xData, Core.Interfaces.IReadReference project)
        {
            base.Read(xData, project);
            // Resolves the plate from its stored PlateIndex ID and subscribes to it before reading
            // its nodes.
            int index = XML.ParseInt(xData, "PlateIndex");
            var plate = project.FindObjectByID<Plate>(index);
            Subscribe(plate);

            mPlateNodeIDs = new int[Plate.NodeCount];
            for (int i = 0; i < plate.NodeCount; i++) { mPlateNodeIDs[i] = plate.ReferencedNode(i).ID; }

            mType = (FEA.Load.PlateLoadType)XML.ParseInt(xData, "Type");
            mNodePressures[0] = XML.ParseDouble(xData, "P1"); mNodePressures[1] = XML.ParseDouble(xData, "P2");
            mNodePressures[2] = XML.ParseDouble(xData, "P3"); mNodePressures[3] = XML.ParseDouble(xData, "P4");
            mHydroAxis = (Core.Interfaces.Cartesian)XML.ParseInt(xData, "HydroAxis");
            mHydroDensity = XML.ParseDouble(xData, "HydroDensity");
            // The fluid level is stored under HydroZeroCoordinate, and the linear-mesh settings
            // under the Varying names.
            mFluidLevel = XML.ParseDouble(xData, "HydroZeroCoordinate");
            mThermalIncrease = XML.ParseDouble(xData, "ThermalIncrease");
            mThermalGradient = XML.ParseDouble(xData, "ThermalGradient");
            mLinearStartPressure = XML.ParseDouble(xData, "VaryingStartPressure");
            mLinearEndPressure = XML.ParseDouble(xData, "VaryingEndPressure");
            mLinearStartCoordinate = XML.ParseDouble(xData, "VaryingStartCoordinate");
            mLinearEndCoordinate = XML.ParseDouble(xData, "VaryingEndCoordinate");
            CalculatePressures();
        }
        #endregion

        #region Analysis
        public IXRARIX.FEA.Load.PlateLoad ToFEA(string feaID, IXRARIX.FEA.Model.Plate feaPlate, double factor)
        {
            // Recalculates first so the solver gets values that match the current geometry. All
            // four slots are scaled by factor, including slot 3, which is zero for triangles.
            CalculatePressures();
            return new FEA.Load.PlateLoad(feaID, feaPlate, mType, mNodePressures[0] * factor, mNodePressures[1] * factor, mNodePressures[2] * factor, mNodePressures[3] * factor);
        }

        /// <summary>
        /// Each stored quantity is multiplied, then the increment is added; for example -2 with
        /// factor 1.5 and increment 0.1 gives -2.9. Uniform and Linear scale the corner pressures
        /// directly, touching slot 3 only on four-noded plates. The other types change their
        /// setting through its property, which recalculates the pressures. An unlisted type throws.
        /// </summary>
        public override void Scale(double factor, double increment)
        {
            switch (mType)
            {
                case FEA.Load.PlateLoadType.Uniform:
                case FEA.Load.PlateLoadType.Linear:
                    {
                        mNodePressures[0] *= factor; mNodePressures[0] += increment;
                        mNodePressures[1] *= factor; mNodePressures[1] += increment;
                        mNodePressures[2] *= factor; mNodePressures[2] += increment;
                        if (!Plate.IsATriangle) { mNodePressures[3] *= factor; mNodePressures[3] += increment; }
                    } break;
                case FEA.Load.PlateLoadType.Hydrostatic: { HydrostaticDensity *= factor; HydrostaticDensity += increment; } break;
                case FEA.Load.PlateLoadType.LinearMesh: { LinearStartPressure *= factor; LinearStartPressure += increment; LinearEndPressure *= factor; LinearEndPressure += increment; } break;
                case FEA.Load.PlateLoadType.TemperatureChange: { ThermalIncrease *= factor; ThermalIncrease += increment; } break;
                case FEA.Load.PlateLoadType.ThermalGradient: { ThermalGradient *= factor; ThermalGradient += increment; } break;
                default: throw new IXRARIXException("Added New PlateLoadType?");
            }
        }

        /// <summary>
        /// When IsValid reports an error the array is left as it is. A three-noded plate has slot 3
        /// zeroed before the type-specific step. Linear keeps the user's corner values untouched.
        /// </summary>
        private void CalculatePressures()
        {
            string error = IsValid();
            if (error != null) { return; }
            int count = Plate.NodeCount;
            if (count == 3) { mNodePressures[3] = 0; }
            switch (mType)
            {
                case FEA.Load.PlateLoadType.Uniform:
                    double mag = mNodePressures[0];
                    for (int i = 1; i < count; i++) { mNodePressures[i] = mag; }
                    break;
                case FEA.Load.PlateLoadType.Hydrostatic: { SetHydroPressures(); } break;
                case FEA.Load.PlateLoadType.LinearMesh: { SetLinearPressures(); } break;
                case FEA.Load.PlateLoadType.TemperatureChange: { for (int i = 0; i < count; i++) { mNodePressures[i] = mThermalIncrease; } } break;
                case FEA.Load.PlateLoadType.ThermalGradient: { for (int i = 0; i < count; i++) { mNodePressures[i] = mThermalGradient; } } break;
                case FEA.Load.PlateLoadType.Linear: {} break;
                default: { Debugging.AssertCondition(false, "Added new PlateLoadType?"); } break;
            }
        }

        /// <summary>
        /// For each corner, depth is the fluid level minus the node coordinate on the chosen axis.
        /// Positive depth gives density times depth, anything else gives 0. With level 12 and
        /// density 36e-6, a node at Y 2 gets 10 times 36e-6, which is 3.6e-4, and a node at Y 15
        /// gets 0.
        /// </summary>
        private void SetHydroPressures()
        {
            int count = Plate.CornerCount;
            for (int i = 0; i < count; ++i)
            {
                double distance = 0;
                switch (mHydroAxis)
                {
                    case IXRARIX.Core.Interfaces.Cartesian.X: { distance = mFluidLevel - Plate.ReferencedNode(i).X; } break;
                    case IXRARIX.Core.Interfaces.Cartesian.Y: { distance = mFluidLevel - Plate.ReferencedNode(i).Y; } break;
                    case IXRARIX.Core.Interfaces.Cartesian.Z: { distance = mFluidLevel - Plate.ReferencedNode(i).Z; } break;
                    default: { Debugging.AssertCondition(false, "Added new cartesian?"); } break;
                }
                mNodePressures[i] = distance > 0 ? mHydroDensity * distance : 0;
            }
        }

        /// <summary>
        /// Pressure varies along the line from start to end. The slope is the pressure change
        /// divided by the coordinate change, and stays 0 when the two coordinates are equal. The
        /// coordinate comes from the same axis setting as the hydrostatic load. With the defaults,
        /// start 0 at 0 and end -0.1 at 24, a node at 12 gets -0.05.
        /// </summary>
        private void SetLinearPressures()
        {
            double deltaCoordinate = mLinearEndCoordinate - mLinearStartCoordinate;
            double slopeVariable = 0;
            if (!DoubleUtility.Equals(deltaCoordinate, 0)) { slopeVariable = (mLinearEndPressure - mLinearStartPressure) / deltaCoordinate; }
            int count = Plate.CornerCount;
            for (int i = 0; i < count; ++i)
            {
                double distanceVariable = 0;
                switch (mHydroAxis)
                {
                    case IXRARIX.Core.Interfaces.Cartesian.X: { distanceVariable = Plate.ReferencedNode(i).X - mLinearStartCoordinate; } break;
                    case IXRARIX.Core.Interfaces.Cartesian.Y: { distanceVariable = Plate.ReferencedNode(i).Y - mLinearStartCoordinate; } break;
                    case IXRARIX.Core.Interfaces.Cartesian.Z: { distanceVariable = Plate.ReferencedNode(i).Z - mLinearStartCoordinate; } break;
                    default: { Debugging.AssertCondition(false, "Added new cartesian?"); } break;
                }
                // Nodes outside the start and end range get extrapolated values, since the
                // coordinate is not clamped.
                mNodePressures[i] = mLinearStartPressure + (slopeVariable * distanceVariable);
            }
        }
        #endregion
        /// <summary>
        /// A new pressure array is made, so the copy and the source never share corner values. Node
        /// IDs come from this load's own Plate, not from the source, before pressures are
        /// recalculated.
        /// </summary>
        private void Copy(PlateLoad toCopy)
        {
            mType = toCopy.mType;
            mNodePressures = new double[4];
            toCopy.mNodePressures.CopyTo(mNodePressures, 0);
            mHydroAxis = toCopy.mHydroAxis; mHydroDensity = toCopy.mHydroDensity; mFluidLevel = toCopy.mFluidLevel;
            mLinearStartCoordinate = toCopy.mLinearStartCoordinate; mLinearEndCoordinate = toCopy.mLinearEndCoordinate;
            mLinearStartPressure = toCopy.mLinearStartPressure; mLinearEndPressure = toCopy.mLinearEndPressure;
            mThermalIncrease = toCopy.mThermalIncrease; mThermalGradient = toCopy.mThermalGradient;
            mPlateNodeIDs = new int[Plate.NodeCount];
            for (int i = 0; i < Plate.NodeCount; i++) { mPlateNodeIDs[i] = Plate.ReferencedNode(i).ID; }
            CalculatePressures();
        }

        /// <summary>
        /// Static callback shared by all plate loads. CreateVisual calls it without checking for
        /// null.
        /// </summary>
        public static Action<PlateLoad> GraphicsFactory;
     }
}
