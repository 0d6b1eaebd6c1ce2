/*
 * Stores a load on a point-like structure object as three force and three moment components, and
 * carries them through editing, binary storage and analysis. Every setter and Scale call CheckID
 * before they change a component. Write and Read put the six doubles after the base data, between
 * two version markers, so both methods must keep the same order. ToFEA turns each nonzero
 * component into one FEA nodal load. Superimpose sums the components of many loads per degree of
 * freedom. The IResultant members report one component per DOF and use the loaded object as the
 * location.
 */
using System.Collections.Generic;
using System.IO;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Data.Loads
{
    /// <summary>
    /// A load applied at a point-like object, with three forces and three moments.
    /// </summary>
    public abstract class BaseNodeLoad<ModelObject> : Load<ModelObject>, INodeLoad, IXRARIX.Data.Load.IResultant
        where ModelObject : StructureObject, IPoint3D
    {
        #region Fields

        /// <summary>
        /// Forces along X, Y and Z, then moments about X, Y and Z; ToFEA, MakeFea and Resultant map
        /// them to DX, DY, DZ, RX, RY and RZ in that order.
        /// </summary>
        private double mFx;
        private double mFy;
        private double mFz;
        private double mMx;
        private double mMy;
        private double mMz;

        #endregion Fields


        #region Constructors

        /// <summary>
        /// Leaves Element unset, so IsValid reports this load until an object is assigned, for
        /// example by Read or PrivateProjectAssignment.
        /// </summary>
        protected BaseNodeLoad()
        {
            mFx = 0.0;
            mFy = 0.0;
            mFz = 0.0;
            mMx = 0.0;
            mMy = 0.0;
            mMz = 0.0;
        }

        protected BaseNodeLoad(ModelObject obj)
            : base(obj)
        {
            Debugging.AssertObject(obj, "obj sent to BaseNodeLoad");
            // Subscribes to the loaded object before the components are zeroed.
            Subscribe(obj);
            mFx = 0.0;
            mFy = 0.0;
            mFz = 0.0;
            mMx = 0.0;
            mMy = 0.0;
            mMz = 0.0;
        }

        /// <summary>
        /// The new load takes all six components of the source through Copy.
        /// </summary>
        protected BaseNodeLoad(BaseNodeLoad<ModelObject> load)
            : base(load)
        {
            Debugging.AssertObject(load, "load sent to BaseNodeLoad");
            Copy(load);
        }

        /// <summary>
        /// Same as the copy constructor, but base(load, newObj) attaches the copy to newObj while
        /// the six components come from load.
        /// </summary>
        protected BaseNodeLoad(BaseNodeLoad<ModelObject> load, ModelObject newObj)
            : base(load, newObj)
        {
            Copy(load);
        }

        /// <summary>
        /// Reads the private fields of another instance directly, which C# allows within the same
        /// generic class.
        /// </summary>
        private void Copy(BaseNodeLoad<ModelObject> toCopy)
        {
            mFx = toCopy.mFx;
            mFy = toCopy.mFy;
            mFz = toCopy.mFz;
            mMx = toCopy.mMx;
            mMy = toCopy.mMy;
            mMz = toCopy.mMz;
        }

        #endregion Constructors


        #region Modifiers

        /// <summary>
        /// Multiplies each component and then adds the increment, even to zero components. For
        /// example, Fx = 10 with factor 2 and increment 1 gives 21, and Fz = 0 becomes 1. A nonzero
        /// increment therefore makes every component nonzero, and ToFEA then emits all six.
        /// </summary>
        public override void Scale(double factor, double increment)
        {
            CheckID();
            mFx *= factor;
            mFx += increment;
            mFy *= factor;
            mFy += increment;
            mFz *= factor;
            mFz += increment;
            mMx *= factor;
            mMx += increment;
            mMy *= factor;
            mMy += increment;
            mMz *= factor;
            mMz += increment;
        }

        /// <summary>
        /// A null return means valid; otherwise the string is the error message.
        /// </summary>
        public override string IsValid()
        {
            if (Element == null)
            {
                return "Loaded object must be defined";
            }
            return null;
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            // The cast result goes to base and to Copy, so idata must be a BaseNodeLoad of the
            // same ModelObject type.
            BaseNodeLoad<ModelObject> a = idata as BaseNodeLoad<ModelObject>;
            base.PrivateProjectAssignment(a);
            Copy(a);
        }

        #endregion Modifiers


        #region Properties

        public double Fx
        {
            get { return mFx; }
            set { CheckID(); mFx = value; }
        }

        public double Fy
        {
            get { return mFy; }
            set { CheckID(); mFy = value; }
        }

        public double Fz
        {
            get { return mFz; }
            set { CheckID(); mFz = value; }
        }

        public double Mx
        {
            get { return mMx; }
            set { CheckID(); mMx = value; }
        }

        public double My
        {
            get { return mMy; }
            set { CheckID(); mMy = value; }
        }

        public double Mz
        {
            get { return mMz; }
            set { CheckID(); mMz = value; }
        }

        #endregion Properties


        #region Reading and Writing

        public override void Write(BinaryWriter stream)
        {
            // The same marker ends the record, and Read checks it through
            // ReadFile.DoubleCheckVersion.
            stream.Write(20170622); //Version Number
            base.Write(stream);
            stream.Write(mFx);
            stream.Write(mFy);
            stream.Write(mFz);
            stream.Write(mMx);
            stream.Write(mMy);
            stream.Write(mMz);
            stream.Write(20170622); //Version Number
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            // Reads must follow the exact order of Write: version, base data, then Fx, Fy, Fz, Mx,
            // My, Mz.
            int version = ReadFile.CheckVersion(stream, "BaseNodeLoad", 20170622);
            base.Read(stream, project);
            mFx = stream.ReadDouble();
            mFy = stream.ReadDouble();
            mFz = stream.ReadDouble();
            mMx = stream.ReadDouble();
            mMy = stream.ReadDouble();
            mMz = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, version);
        }

        #endregion Reading and Writing


        #region Analysis

        /// <summary>
        /// Skips every component that DoubleUtility.NotZero rejects. For example, Fx = 5 and Mz =
        /// -2 with factor 1.5 give two nodal loads: 7.5 on DX and -3 on RZ. A load whose components
        /// are all zero returns an empty list.
        /// </summary>
        public IEnumerable<IXRARIX.FEA.Load.NodalLoad> ToFEA(string feaID, IXRARIX.FEA.Model.Node feaNode, double factor)
        {
            List<IXRARIX.FEA.Load.NodalLoad> loads = new List<IXRARIX.FEA.Load.NodalLoad>();
            if (DoubleUtility.NotZero(mFx))
                MakeFea(feaID, factor, GlobalDOF.DX, feaNode, ref loads);
            if (DoubleUtility.NotZero(mFy))
                MakeFea(feaID, factor, GlobalDOF.DY, feaNode, ref loads);
            if (DoubleUtility.NotZero(mFz))
                MakeFea(feaID, factor, GlobalDOF.DZ, feaNode, ref loads);
            if (DoubleUtility.NotZero(mMx))
                MakeFea(feaID, factor, GlobalDOF.RX, feaNode, ref loads);
            if (DoubleUtility.NotZero(mMy))
                MakeFea(feaID, factor, GlobalDOF.RY, feaNode, ref loads);
            if (DoubleUtility.NotZero(mMz))
                MakeFea(feaID, factor, GlobalDOF.RZ, feaNode, ref loads);
            return loads;
        }

        /// <summary>
        /// Looks up the component for dof and adds one NodalLoad scaled by factor; a dof outside
        /// the six cases would add a zero-valued load.
        /// </summary>
        private void MakeFea(string feaID, double factor, GlobalDOF dof, IXRARIX.FEA.Model.Node feaNode, ref List<IXRARIX.FEA.Load.NodalLoad> loads)
        {
            double value = 0.0;
            switch (dof)
            {
                case GlobalDOF.DX:
                    value = mFx;
                    break;
                case GlobalDOF.DY:
                    value = mFy;
                    break;
                case GlobalDOF.DZ:
                    value = mFz;
                    break;
                case GlobalDOF.RX:
                    value = mMx;
                    break;
                case GlobalDOF.RY:
                    value = mMy;
                    break;
                case GlobalDOF.RZ:
                    value = mMz;
                    break;
            }
            loads.Add(new IXRARIX.FEA.Load.NodalLoad(feaID, feaNode, value * factor, dof, false));
        }

        /// <summary>
        /// Adds the forces and moments of the given loads to the totals in result.
        /// </summary>
        public static void Superimpose(IEnumerable<INodeLoad> loads, Dictionary<GlobalDOF, double> result)
        {
            Debugging.AssertObject(result, "result sent to BaseNodeLoad.Superimpose");
            foreach (INodeLoad load in loads)
            {
                // Null entries are skipped. Every other load adds all six components, including
                // zeros, so after one non-null load result holds all six keys.
                if (load == null)
                    continue;

                AddTo(result, GlobalDOF.DX, load.Fx);
                AddTo(result, GlobalDOF.DY, load.Fy);
                AddTo(result, GlobalDOF.DZ, load.Fz);
                AddTo(result, GlobalDOF.RX, load.Mx);
                AddTo(result, GlobalDOF.RY, load.My);
                AddTo(result, GlobalDOF.RZ, load.Mz);
            }
        }

        /// <summary>
        /// Creates the key on first use and accumulates afterwards. For example, DX adding 3 and
        /// then -1 leaves result[DX] = 2.
        /// </summary>
        private static void AddTo(Dictionary<GlobalDOF, double> result, GlobalDOF dof, double value)
        {
            if (result.ContainsKey(dof))
                result[dof] += value;
            else
                result.Add(dof, value);
        }

        #endregion Analysis


        #region IResultant

        /// <summary>
        /// Reads through the public properties; any other GlobalDOF value gives 0.0.
        /// </summary>
        public double Resultant(GlobalDOF dof)
        {
            switch (dof)
            {
                case GlobalDOF.DX:
                    return Fx;
                case GlobalDOF.DY:
                    return Fy;
                case GlobalDOF.DZ:
                    return Fz;
                case GlobalDOF.RX:
                    return Mx;
                case GlobalDOF.RY:
                    return My;
                case GlobalDOF.RZ:
                    return Mz;
                default:
                    return 0.0;
            }
        }

        public IPoint3D LoadLocation()
        {
            // The loaded object itself serves as the location, which the IPoint3D constraint on
            // ModelObject makes possible.
            return Element;
        }

        /// <summary>
        /// Only the vertical force Fz counts, and only when the load location lies inside boundary;
        /// moments and horizontal forces are ignored.
        /// </summary>
        public double ResultantOverBoundary(IPolygon3D boundary)
        {
            if (!boundary.IsPointContained(LoadLocation(), true, null))
                return 0.0;
            return Resultant(GlobalDOF.DZ);
        }

        #endregion IResultant
    }
}
