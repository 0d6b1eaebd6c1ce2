/*
 * Stores the results of one mode of a mode-shape analysis: its number and frequency, per-axis
 * participation and modal mass, and a raw mode-shape vector with its own raw participation values.
 * These fields are filled through setters after construction, and CaseWhen and FullName format the
 * mode number and frequency into the case label. The case reports no geometric stiffness and no
 * nonlinear elements.
 */
using System;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.FEA.Results.Engine
{
    [Serializable]
    public class ModeShapeResultCase : ResultCase
    {
        private double mFrequency;
        private int mMode;
        /// <summary>
        /// Slots 0, 1 and 2 hold the X, Y and Z values. The constructor sizes both arrays to 3, so
        /// the axis switches below stay in range.
        /// </summary>
        private double[] mModalMass;
        private double[] mParticipation;
        /// <summary>
        /// Stays null until SetRawDisplacements is called with a positive size.
        /// </summary>
        private double[] mDisplacements;
        /// <summary>
        /// These are kept apart from mParticipation. They are set only through SetRawDisplacements
        /// and read only through GetRawParticipation.
        /// </summary>
        private double mPartX;
        private double mPartY;
        private double mPartZ;

        public ModeShapeResultCase(Load.ModeShapeCase owner, Model.StructuralModel model)
            : base(owner, model)
        {
            mModalMass = new double[3];
            mParticipation = new double[3];
        }

        public double Frequency
        {
            get { return mFrequency; }
            set { mFrequency = value; }
        }

        public int ModeShape
        {
            get { return mMode; }
            set { mMode = value; }
        }

        public override string FullName
        {
            get { return CaseWhen.ToString(); }
        }

        /// <summary>
        /// A new label is built on each call. For example, owner ID LC2, mode 3 and frequency
        /// 12.3456789 give "LC2 Mode 3 (12.346 Hz)", since g5 keeps five significant digits.
        /// </summary>
        public override IWhen CaseWhen
        {
            get
            {
                return new StringWhen(string.Format("{0} Mode {1:d} ({2:g5} Hz)",
                    Owner.ProductID, mMode, mFrequency));
            }
        }

        /// <summary>
        /// Directions other than X, Y and Z fall to the default branch and are ignored, and the
        /// matching getter returns 0 for them.
        /// </summary>
        public void Participation(Cartesian d, double p)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(p >= 0, "participation cannot be negative");

            switch (d)
            {
                case Cartesian.X: mParticipation[0] = p; break;
                case Cartesian.Y: mParticipation[1] = p; break;
                case Cartesian.Z: mParticipation[2] = p; break;
                default: break;
            }
        }

        public double Participation(Cartesian d)
        {
            switch (d)
            {
                case Cartesian.X: return mParticipation[0];
                case Cartesian.Y: return mParticipation[1];
                case Cartesian.Z: return mParticipation[2];
                default: return 0;
            }
        }

        public void ModalMass(Cartesian d, double m)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(m >= 0, "modal mass cannot be negative");

            switch (d)
            {
                case Cartesian.X: mModalMass[0] = m; break;
                case Cartesian.Y: mModalMass[1] = m; break;
                case Cartesian.Z: mModalMass[2] = m; break;
                default: break;
            }
        }

        public double ModalMass(Cartesian d)
        {
            switch (d)
            {
                case Cartesian.X: return mModalMass[0];
                case Cartesian.Y: return mModalMass[1];
                case Cartesian.Z: return mModalMass[2];
                default: return 0;
            }
        }

        /// <summary>
        /// Copies the first size entries of disps, so disps needs at least that many. A size of
        /// zero or less keeps any earlier vector but still overwrites the three raw participation
        /// values.
        /// </summary>
        public void SetRawDisplacements(int size, double[] disps, double partX, double partY, double partZ)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(size > 0, "mode shape vector size must be > 0");
            if (size > 0)
            {
                mDisplacements = new double[size];
                for (int i = 0; i < size; ++i)
                    mDisplacements[i] = disps[i];
            }

            mPartX = partX;
            mPartY = partY;
            mPartZ = partZ;
        }

        /// <summary>
        /// Returns the stored array itself, so changes the caller makes alter this case's mode
        /// shape.
        /// </summary>
        public double[] GetRawDisplacements()
        {
            return mDisplacements;
        }

        public double GetRawParticipation(Cartesian d)
        {
            switch (d)
            {
                case Cartesian.X: return mPartX;
                case Cartesian.Y: return mPartY;
                case Cartesian.Z: return mPartZ;
                default: return 0;
            }
        }

        public override bool IncludesGeometricK { get { return false; } }

        public override bool HasNonlinearElements { get { return false; } }

        public override ResultCaseType ResultsType { get { return ResultCaseType.ModeShape; } }
    }
}
