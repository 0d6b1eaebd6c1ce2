/*
 * Captures one vibration mode of a mode-shape case: its number, frequency and, in X, Y and Z, the
 * modal mass and participation factor read from the engine's result at construction. The base gets
 * a null statics check and self-weight, since none apply to a mode. Values are copied into
 * three-slot arrays indexed X=0, Y=1, Z=2, and the engine result is not kept afterwards. A deep
 * clone copies the arrays and re-resolves the parent case by ID in the reference.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public class ModeShapeResultCase : ResultCase
    {
        ModeShapeCase mParent;
        readonly int mMode;
        readonly double mFrequency;
        readonly double[] mModalMass;
        readonly double[] mParticipations;

        public ModeShapeResultCase(ResultSet results, ModeShapeCase parent, int mode, FEA.Results.Engine.ModeShapeResultCase msrc)
            : base(results, null, null, null)
        {
            mParent = parent;
            mMode = mode;
            mFrequency = msrc.Frequency;
            mModalMass = new double[3];
            mModalMass[0] = msrc.ModalMass(Cartesian.X);
            mModalMass[1] = msrc.ModalMass(Cartesian.Y);
            mModalMass[2] = msrc.ModalMass(Cartesian.Z);
            mParticipations = new double[3];
            mParticipations[0] = msrc.Participation(Cartesian.X);
            mParticipations[1] = msrc.Participation(Cartesian.Y);
            mParticipations[2] = msrc.Participation(Cartesian.Z);
        }

        ModeShapeResultCase(ModeShapeResultCase toClone, IReadReference reference)
            : base(toClone, reference)
        {
            mParent = reference.FindObjectByID<ModeShapeCase>(toClone.mParent.ID);
            mMode = toClone.mMode;
            mFrequency = toClone.mFrequency;
            // Array clones give the copy its own arrays, so the two instances never share storage.
            mModalMass = (double[])toClone.mModalMass.Clone();
            mParticipations = (double[])toClone.mParticipations.Clone();
        }

        public override ResultCase DeepClone(IReadReference reference)
        {
            return new ModeShapeResultCase(this, reference);
        }

        public override ResultCaseType ResultCaseType => ResultCaseType.ModeShape;

        public override IResultParent Parent => mParent;

        public override void SetParent(IResultParent parent)
        {
            var theirParent = parent as ModeShapeCase;
            Debugging.AssertObject(theirParent, "parent sent to ModeShapeResultCase");
            mParent = theirParent;
        }

        public override bool HasNonlinearElements => false;

        public override bool IncludesGeometricK => false;

        public double Frequency => mFrequency;

        /// <summary>
        /// A zero or negative frequency yields 0 instead of dividing; for example 2 Hz gives 0.5
        /// and 0 Hz gives 0.
        /// </summary>
        public double Period => mFrequency > 0 ? 1.0 / mFrequency : 0.0;

        public int Mode => mMode;

        /// <summary>
        /// g5 keeps five significant digits, so parent "Modal" at mode 3 and 1.234567 Hz gives
        /// "Modal Mode 3 (1.2346 Hz)"; CaseName is the same text without the frequency.
        /// </summary>
        public override string FullName => mParent.Name + $" Mode {mMode:d} ({mFrequency:g5} Hz)";

        public string CaseName => mParent.Name + $" Mode {mMode:d}";

        /// <summary>
        /// Any Cartesian value other than X, Y or Z falls through the switch and yields 0, as it
        /// does in ParticipationFactor below.
        /// </summary>
        public double ModalMass(Cartesian d)
        {
            switch (d)
            {
                case Cartesian.X: return mModalMass[0];
                case Cartesian.Y: return mModalMass[1];
                case Cartesian.Z: return mModalMass[2];
            }
            return 0;
        }

        /// <summary>
        /// return the participation factor in the given direction
        /// </summary>
        public double ParticipationFactor(Cartesian d)
        {
            switch (d)
            {
                case Cartesian.X: return mParticipations[0];
                case Cartesian.Y: return mParticipations[1];
                case Cartesian.Z: return mParticipations[2];
            }
            return 0;
        }
    }
}
