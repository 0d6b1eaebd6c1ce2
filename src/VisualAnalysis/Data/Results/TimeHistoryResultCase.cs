/*
 * Holds the results at one time of a time-history case, storing that time and whether the model
 * had nonlinear elements; the statics check and self-weight passed to the base are null. A deep
 * clone re-resolves the parent by ID in the reference and copies the time and the flag.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public class TimeHistoryResultCase : ResultCase
    {
        /// <summary>
        /// Typed as IResultParent, but the constructors and SetParent only ever store a
        /// TimeHistoryCase or null.
        /// </summary>
        private IResultParent mParent;
        readonly double time;
        readonly bool hasNonlinearElements;

        public TimeHistoryResultCase(ResultSet results, TimeHistoryCase parent, double time, bool hasNonlinearElements)
            : base(results, null, null, null)
        {
            mParent = parent;
            this.time = time;
            this.hasNonlinearElements = hasNonlinearElements;
        }

        TimeHistoryResultCase(TimeHistoryResultCase toClone, IReadReference reference)
            : base(toClone, reference)
        {
            mParent = reference.FindObjectByID<TimeHistoryCase>(toClone.Parent.ID);
            time = toClone.Time;
            hasNonlinearElements = toClone.HasNonlinearElements;
        }

        public override ResultCase DeepClone(IReadReference reference)
        {
            return new TimeHistoryResultCase(this, reference);
        }

        public double Time => time;

        public override bool HasNonlinearElements => hasNonlinearElements;

        public override bool IncludesGeometricK => false;

        public override ResultCaseType ResultCaseType => ResultCaseType.TimeStep;

        public override IResultParent Parent => mParent;

        /// <summary>
        /// Time uses the current culture's default number format, so parent "Quake" at 0.25 gives
        /// "Quake t = 0.25".
        /// </summary>
        public override string FullName => Parent.Name + " t = " + Time.ToString();

        public override void SetParent(IResultParent parent)
        {
            var theirParent = parent as TimeHistoryCase;
            Debugging.AssertObject(theirParent, "parent sent to TimeHistoryResultCase");
            mParent = theirParent;
        }
    }
}
