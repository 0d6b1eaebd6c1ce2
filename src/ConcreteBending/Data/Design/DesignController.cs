/*
 * Validates the design criteria and, when strength combinations are present, runs concrete design
 * in three stages: slabs and walls, then beams, then punching shear. The results are wrapped in a
 * DesignResult, and any rejection becomes an error DesignResult instead. Punching checks consume
 * the plate results, so plate design must finish first. The progress task is updated before each
 * stage. Two static helpers turn a factored combination into a parent combination or into a
 * summary info record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Model;
using IXRARIX.Design.Plates.Concrete.SlabDesign;
using IXRARIX.Design.Plates.Concrete.SlabDesign.Punching;

namespace IXRARIX.ConcreteBending.Data.Design
{
    internal class DesignController
    {
        private readonly EventTaskProgress mProgress;
        private readonly CancellationToken mCheckCancel;
        private readonly DesignInput mInput;

        public DesignController( DesignInput input, EventTaskProgress progress, CancellationToken checkCancel )
        {
            mProgress = progress;
            mCheckCancel = checkCancel;
            mInput = input;
        }

        public DesignResult CheckAll( )
        {
            // Because of the `??`, the concrete criteria are checked only when the general
            // criteria return null (valid); the first non-null message wins.
            string checkError = mInput.Criteria.IsValid() ?? mInput.Criteria.ConcreteCriteria.IsValid();
            if (checkError != null)
                return new DesignResult(
                    $"Invalid Design Parameters: {checkError}" );
            // Design runs only if at least one analysis result belongs to a strength combination;
            // otherwise the error result below is returned.
            bool beamDesign = mInput.AnalysisResults.Any( r => r.Parent.CombinationType == CombinationType.Strength );

            //can we start checks?
            if (beamDesign)
            {
                // An already open progress task is reused rather than restarted.
                if (!mProgress.IsOpen)
                    mProgress.StartNew( "Concrete Design" );

                mProgress.Cycle = true;
                mProgress.ProgressMessage = "Designing Slab/Wall";
                  IReadOnlyList < PlateDesign > meshResults =PlateDesigner.DesignAll( mInput, mCheckCancel );
                mProgress.ProgressMessage = "Designing Beams";
                // Beam design is given the beams, model, criteria and analysis results separately,
                // not the whole input.
                IReadOnlyList < MemberCheck > beamResults = BeamDesigner.DesignMany(
                        mInput.Beams,
                        mInput.Model,
                        mInput.Criteria,
                        mInput.AnalysisResults);
                mProgress.ProgressMessage = "Checking Punching Shear";
                // Takes meshResults from the plate stage, which is why this stage comes last.
                IEnumerable <PunchingCheck> punchingResults = PunchingController.CheckPunching(mInput, meshResults, mCheckCancel);
                mProgress.Cycle = false;
                return new DesignResult(
                    beamResults,
                    meshResults,
                    punchingResults );
            }
            else
                return new DesignResult(
                    "No strength cases for concrete checks.  Add them in Load Case Manager." );
        }

        /// <summary>
        /// Zero-factor cases and empty cases are dropped, so factors {A: 1.2, B: 0} give a parent
        /// with only A at 1.2; resultTag is passed through unchanged.
        /// </summary>
        public static ParentCombination MakeDesignParent(FactoredCombination combo, int resultTag)
        {
            return new ParentCombination(combo.Name, resultTag, combo.IsSeismicOS, deflectionType: combo.DeflectionType,
                combinationType: combo.CombinationType, constructionStage: combo.IsConstruction,
                cases: combo.CasesAndFactors.Where(f => !DoubleUtility.IsZero(f.Value) && !f.Key.IsEmpty)
                    .Select(f => new CombinationCase(f.Key.ID, f.Key.LoadSource, f.Value)));
       }

        /// <summary>
        /// Copies the type, name, effective equation and ID into an info record.
        /// </summary>
        public static FactoredCombinationInfo GetFCInfo(FactoredCombination fc)
            => new FactoredCombinationInfo( fc.CombinationType, fc.Name, fc.EffectiveEquation, fc.ID );
    }
}
