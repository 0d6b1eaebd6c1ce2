/*
 * Runs a complete finite-element analysis of a structural project. It checks the model, numbers
 * the equations, builds and saves the linear stiffness and mass, and reduces the stiffness while
 * extracting modes. It then dispatches to linear static analysis with moving-load influence
 * processing, load-stepped Newton-Raphson nonlinear static analysis, Newmark time history and
 * modal superposition, before finishing the results and logging a history string. Five calculator
 * objects, each built with a back-reference to the engine, hold the shared vectors and matrices,
 * so most steps work by changing their state in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Results.Database;
using IXRARIX.FEA.Results.Engine;

namespace IXRARIX.FEA.Engine
{
    /// <summary>
    /// Owns the per-run calculators and sequences their calls. PerformAnalysis, or
    /// PerformElasticitySolution, is the entry point: it builds the equation system that every
    /// analysis method below then works on. Progress, messages and cancellation all go through the
    /// project, and the stop flag is polled between almost every step.
    /// </summary>
    public class AnalysisEngine
    {
        #region CTORS
        /// <summary>
        /// Stores the project and creates the node, element, structure, load and displacement
        /// calculators. Each receives this engine, so it can reach the project, the model and the
        /// other calculators' data through it.
        /// </summary>
        public AnalysisEngine(StructuralProject theProject)
        {
            mProject = theProject;
            nodeCalculator = new AnalysisNodeCalculations( this );
            elementCalculator = new AnalysisElementCalculations( this );
            structureCalculator = new AnalysisStructureCalculations( this );
            loadCalculator = new AnalysisLoadCalculations( this );
            displacementCalculator = new AnalysisDisplacementCalculations( this );
        }
        #endregion
        #region DERIVED ANALYSIS METHODS
        /// <summary>
        /// Combines mode shapes into results for each response load case. The modes must already
        /// exist; PerformAnalysis ensures this by running ReductionAndEigenvalues before this
        /// stage.
        /// </summary>
        public void ModalSuperpositionAnalysis()
        {

            foreach( ModeShapeCase pModeShapes in this.theProject.ModeShapeCases )
            {
                NullCheck( pModeShapes );
                // Every stored mode result must have a positive frequency. A zero or negative one
                // means the eigenvalue step gave no usable modes, so the superposition is
                // abandoned with EIGENVALUES_FAILED before any response case is processed.
                foreach( ModeShapeResultCase rMode in this.theProject.Results.ResultCases( pModeShapes ) )
                {
                    if( rMode.Frequency <= 0.0 )
                    {
                        throw new FEAStopException( "Mode shapes or frequenies have not been caluated.  Unable to do a modal superposition analysis.", ETTaskError.EIGENVALUES_FAILED, null );
                    }
                }
            }

            // Starts at -1 so that the first case reports 0 % progress.
            int iLC = -1;
            foreach( ResponseLoadCase pRC in theProject.ResponseLoadCases )
            {
                NullCheck( pRC );
                iLC++;
                // Fraction of the cases done before this one. For example, with 4 response cases
                // the progress values reported are 0, 0.25, 0.5 and 0.75.
                double aPc = (double)iLC / theProject.ResponseLoadCases.Count;
                this.PartialProgressEvent( "Performing modal analysis", aPc );
                // Direction factors for global X, Y and Z are taken from the response case. A case
                // with all three at zero has no excitation and is skipped rather than producing an
                // all-zero result.
                double[] dir = new double[ 3 ];
                dir[ 0 ] = pRC.Factor( Cartesian.X );
                dir[ 1 ] = pRC.Factor( Cartesian.Y );
                dir[ 2 ] = pRC.Factor( Cartesian.Z );
                if( dir[ 0 ] == 0.0 && dir[ 1 ] == 0.0 && dir[ 2 ] == 0.0 )
                {
                    continue;
                }
                // The structure calculator does the combination, using the node and element
                // calculators to map modal displacements and recover element results.
                this.structureCalculator.DoModalSuperpositionAnalysis( pRC, dir, nodeCalculator, elementCalculator );
            }
        }

        /// <summary>
        /// Solves every nonlinear static load case by stepping the load from zero to full, solving
        /// each step with NewtonRaphsonIteration. Per case, geometricUpdateReq asks for a pass
        /// without stress-dependent stiffness and bIncludeGeometricStiffness for a pass with it.
        /// Example: WantGeometricStiffness on and no prior linear result gives two passes. The
        /// first runs without geometric stiffness and clears geometricUpdateReq at full load; the
        /// second then runs with it and clears the other flag.
        /// </summary>
        public void NonlinearAnalysis()
        {
            #region SETUP
            // One opening message covers all nonlinear cases; per-case progress follows inside the
            // loop.
            this.PutUpMessage( "Starting nonlinear static analysis." );
            int casesDone = 0;
            foreach( StaticLoadCase nlc in theProject.NonlinearLoadCases )
            {
                ++casesDone;
                NullCheck( nlc );
                // The progress fraction counts the current case as done, so with 2 cases the
                // values are 0.5 then 1.0.
                double o = (double)casesDone / theProject.NonlinearLoadCases.Count();
                PartialProgressEvent( "Beginning second order analysis iterations for " + nlc.ProductID, o );

                bool geometricUpdateReq = true;
                bool bIncludeGeometricStiffness = theProject.Criteria.WantGeometricStiffness;

                //we've already done first order results
                foreach( IXRARIX.FEA.Results.Engine.ResultCase rc in this.theProject.Results.Cases( nlc ) )
                {
                    NullCheck( rc );
                    // A linear static result already stored for this case stands in for the pass
                    // without stress-dependent stiffness, so only the geometric-stiffness pass
                    // remains.
                    if( rc is LinearStaticResultCase )
                    {
                        geometricUpdateReq = false;
                        break;
                    }
                }
                // Models with cables take only the stress-dependent pass, whatever
                // WantGeometricStiffness says.
                if( theModel.Cables.Count > 0 )
                {
                    geometricUpdateReq = false;
                    bIncludeGeometricStiffness = true;
                }

                // The AISC direct analysis method is treated the same way: geometric stiffness on
                // and no separate update pass.
                bool bAISCDirect = ( StaticAnalysisMethod.AISCDirect == theProject.Criteria.AnalysisType );
                if( bAISCDirect )
                {
                    geometricUpdateReq = false;
                    bIncludeGeometricStiffness = true;
                }

                // Runs at most two passes per case. Each final load step that converges clears the
                // flag of the pass that just ran. Dropping geometric stiffness after repeated
                // failures clears the other flag, so the loop ends.
                while( geometricUpdateReq || bIncludeGeometricStiffness )
                {
                    #region initialization of loads and displacements and internal forces
                    // Each pass rebuilds the load vector, the displacement vector and the internal
                    // forces for this case, so the next pass starts from the case's initial
                    // vectors again.
                    loadCalculator.DoSetupLoadVector( nlc, nodeCalculator );

                    //save off these flags because RUN is going to change them
                    bool saveReq = geometricUpdateReq;
                    // Stress-dependent (geometric) stiffness is used only in a pass where no plain
                    // geometric update is pending.
                    bool bNonLinearStressDependentSolution = !geometricUpdateReq && bIncludeGeometricStiffness;

                    // The displacement vector D() is set up for the case first. The internal
                    // forces are then built with no displacement vector and a scale of 0.
                    displacementCalculator.DoSetupDisplacementVector( nlc, nodeCalculator );
                    loadCalculator.DoSetupInternalForceVector( null, nodeCalculator, structureCalculator, nlc, 0 );
                    // The zero-scale result case records the starting state, before any load
                    // increment has been applied.
                    ResultCase rcF = theProject.Results.GetOrCreateNonLinearStaticCase( nlc, bNonLinearStressDependentSolution, bAISCDirect, 0.0 );
                    NullCheck( rcF );

                    //first pass
                    {
                        // Stores the starting vector D() as nodal displacements, element
                        // displacements and reactions of the zero-scale case. The same three calls
                        // are repeated for each converged load step below.
                        this.structureCalculator.SetUpDisplacements( displacementCalculator.D(), this.nodeCalculator, rcF );
                        this.elementCalculator.DoRecoverDisplacements( displacementCalculator.D(), this.nodeCalculator, rcF );
                        this.structureCalculator.SetUpReactions( displacementCalculator.D(), this.nodeCalculator, rcF, null, nlc );
                    }
                    #endregion

                    #region incrementing load scale
                    // Number of failed attempts tolerated within one load step. Each failure
                    // halves the increment, so the 11th failed attempt, made with 1/1024 of the
                    // starting increment, ends the step.
                    const int IterationLimit = 10;	// don't allow more than this number to try to converge via load scaling
                    int iterSteps = IterationLimit;
                    double loadScale = 0.0;
                    // Starting increment. TimeSteps = 4 gives 0.25, so the load rises through
                    // 0.25, 0.5, 0.75 and 1.0 when every attempt converges. The value is not reset
                    // between steps, so after one halving the later steps also advance by the
                    // smaller amount.
                    double scaleFactor = 1.0 / nlc.TimeSteps;
                    for( int step = 1; step <= nlc.TimeSteps; step++ )
                    {
                        int convergedTime = 0;
                        int timeStep = 0;
                        bool timeStepHit = true;
                        // Keeps trying increments within one step until the step's target scale,
                        // step/TimeSteps, is reached or the step is abandoned.
                        while( timeStepHit == true )
                        {
                            // The next trial scale is always measured from the last converged
                            // scale.
                            double newScale = loadScale + scaleFactor;
                            bool createGeometricStiffness = bNonLinearStressDependentSolution;
                            // A non-null return means failure. Null, handled by the default
                            // branch, means the iteration converged at newScale.
                            switch( NewtonRaphsonIteration( nlc, newScale, createGeometricStiffness ) )
                            {
                                case ETTaskError.CONVERGENCE_FAILED:
                                    ++convergedTime;
                                    // Past the limit there is only one fallback: dropping
                                    // geometric stiffness, allowed only if some load has already
                                    // converged in a stress-dependent pass. Otherwise the case
                                    // fails with CONVERGENCE_FAILED, and the exception ends the
                                    // analysis.
                                    if( convergedTime > IterationLimit )
                                    {
                                        if( loadScale > 0.0 && bNonLinearStressDependentSolution )
                                        {
                                            bIncludeGeometricStiffness = false; //nonlinear stress dependent not applicable
                                            // Restores the saved linear stiffness so that the
                                            // geometric terms from the failed attempts are no
                                            // longer in the matrix.
                                            this.structureCalculator.DoReloadLinearStiffness();
                                            timeStepHit = false;
                                            break;
                                        }
                                        else
                                        {
                                            //fail this nonlinear static case
                                            FEAStopException e = new FEAStopException( "Analysis was unable to converge.", ETTaskError.CONVERGENCE_FAILED, null );
                                            e.AddErrorDetail( "Failed Load Case: {0}", nlc.ProductID );
                                            e.AddErrorDetail( "Consider supporting the structure more or reducing the applied loads." );
                                            throw e;
                                        }
                                    }
                                    else
                                    {
                                        // Retries from the same converged loadScale with half the
                                        // increment. For example, from 0.25 with an increment of
                                        // 0.25, the next try is 0.375.
                                        scaleFactor /= 2;
                                    }
                                    break;
                                default:
                                    double scaleAfter = (double)step / nlc.TimeSteps;
                                    // True when this increment landed on the step's target.
                                    // Example: TimeSteps 4, step 2, increment halved to 0.125.
                                    // newScale 0.375 gives a ratio of 0.75 and the loop continues;
                                    // 0.5 gives a ratio of 1 and the step ends.
                                    bool finalTimeStep = DoubleUtility.Equals( newScale / scaleAfter, 1 );

                                    // Each converged scale gets its own result case, keyed by the
                                    // load case, the pass type, the AISC flag and the scale.
                                    ResultCase rc = theProject.Results.GetOrCreateNonLinearStaticCase( nlc, bNonLinearStressDependentSolution, bAISCDirect, newScale );
                                    this.structureCalculator.SetUpDisplacements( displacementCalculator.D(), this.nodeCalculator, rc );
                                    this.elementCalculator.DoRecoverDisplacements( displacementCalculator.D(), this.nodeCalculator, rc );
                                    this.structureCalculator.SetUpReactions( displacementCalculator.D(), this.nodeCalculator, rc, null, nlc );
                                    // recovering displacement also recovers internal forces
                                    // however this is factored only, not yet at this load scale
                                    this.elementCalculator.DoRecoverTotalStresses( displacementCalculator.D(), this.nodeCalculator, rc, nlc, 1.0 );
                                    // Only a converged scale advances loadScale, so failed tries
                                    // restart from the last converged state.
                                    loadScale = newScale;
                                    ++timeStep;
                                    if( finalTimeStep )
                                    {
                                        timeStepHit = false;
                                        // Clearing the flag of the pass that has just reached its
                                        // target lets the outer while loop move on to the next
                                        // pass or end.
                                        if( saveReq )
                                        {
                                            geometricUpdateReq = false;
                                        }
                                        if( bNonLinearStressDependentSolution )
                                        {
                                            bIncludeGeometricStiffness = false;
                                        }
                                        // A step that finishes normally leaves convergedTime at 0,
                                        // so the partial-load message below appears only when the
                                        // step was abandoned.
                                        convergedTime = 0;
                                    }
                                    break;
                            }
                        }
                        // The stop flag is checked once per load step.
                        CheckStopFlag();
                        if( convergedTime > 0 )
                        {
                            // Reports the last converged fraction. For example, a loadScale of
                            // 0.4375 is shown as 43.75 %.
                            string message = String.Format( "A solution for load case {0} could not be found when the full load was applied. ", nlc.ProductID );
                            if( loadScale > 0.0 )
                            {
                                message += String.Format( "A solution could be found by reducing the loads to {0:P2} of full load. ", loadScale );
                                message += "These scaled-down results may be usefull for identifying unstable aspects of the model. ";
                            }
                            message += "A stiffer structure might allow the full load to be used.";
                            this.PutUpMessage( message );
                        }
                        // An abandoned step ends load stepping for this pass; the partial results
                        // already stored stay in place.
                        if( convergedTime > iterSteps )
                        {
                            break;
                        }
                    }
                    #endregion
                }
            }
            #endregion

        }

        /// <summary>
        /// Solves one load level by full Newton-Raphson iteration. Each iteration solves the
        /// tangent system for a displacement increment from the unbalanced load and adds it to the
        /// totals. It then rebuilds the tangent stiffness and internal forces at the new state and
        /// recomputes the unbalance. Returns null when both norm ratios fall below the project
        /// tolerances within IterationLimit iterations, otherwise CONVERGENCE_FAILED, including
        /// after an early break on a non-positive-definite failure.
        /// </summary>
        public ETTaskError? NewtonRaphsonIteration( StaticLoadCase lc, double scale, bool bIncludeGeometricStiffness )
        {
            this.NullCheck( lc );
            string caseName = lc.ProductID;
            int iter = 0;
            // Prefixes each progress message with the load scale, iteration and case name. The
            // closure reads iter when it is called, so it shows the current count.
            Action<string> fnPutUpMessage = delegate ( string msg )
                {
                    PutUpMessage( "Load Scale: {0:P2}; Iteration: {1}; {2}; Case: {3}", scale, iter, msg, caseName );
                };

            // Zero out the total nodal displacement vector (d)
            this.displacementCalculator.SetupTotalDisplacements();
            //make sure unbalanced load vector is current.  We need an unbalance here
            this.loadCalculator.DoSetupUnbalancedLoadVector( scale, this.displacementCalculator.d(), this.nodeCalculator, this.structureCalculator, lc );
            // Internal forces are set up at the starting (zeroed) displacement state at this
            // scale, before the first solve.
            this.loadCalculator.DoSetupInternalForceVector( this.displacementCalculator.d(), this.nodeCalculator, this.structureCalculator, lc, scale );
            //-----------------------------------------------------------------
            #region ITERATIONS
            int iterationLimit = this.theProject.Criteria.IterationLimit;
            bool notConverged = true;
            // Histories of the displacement and force norm ratios, one entry per completed
            // iteration, used to detect stalling.
            List<double> iAndD = new List<double>();
            List<double> iAndV = new List<double>();
            // Divisor used to damp the unbalanced load when the iteration stalls. For example,
            // scale 0.5 gives 4 on the first stall, then 8, 16 and so on.
            double invScaleFactor = 2.0 / scale;

            // Main analysis loop
            while( notConverged && iter < iterationLimit )
            {
                // The tangent stiffness is assembled here only in the first iteration. Later
                // iterations reuse the matrix assembled at the end of the previous iteration.
                if( iter == 0 )
                {
                    //must restore linear stiffness, or geometic will be added twice
                    this.structureCalculator.DoReloadLinearStiffness();
                    try
                    {
                        // Tangent stiffness at the current total displacements and scale, with
                        // geometric terms only when requested.
                        this.structureCalculator.DoAssembleTangentStiffness( this.displacementCalculator.d(), this.nodeCalculator, lc, scale, iter, bIncludeGeometricStiffness );
                    }
                    catch( FEAStopException e )
                    {
                        // Only a non-positive-definite assembly becomes a non-converged result,
                        // ending the loop with notConverged still true. Any other stop exception
                        // is rethrown.
                        if( e.TaskError != ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS )
                        {
                            throw e;
                        }
                        fnPutUpMessage( String.Format( "Assembly Failed: {0}; Case: {1}", e.Message, caseName ) );
                        break;
                    }
                }
                //The ApplyConstraints can change the size of the ktr structure.  We'll need to fix it before given set up overwrites it.
                //Also, DoApplyConstraints and DoReduceStiffness get a little crosseyed when assuming state.
                try
                {
                    // Reduces the current stiffness for this case. It passes false, where
                    // ReductionAndEigenvalues passes true during the initial linear reduction.
                    this.structureCalculator.DoReduceStiffness( this.nodeCalculator, lc.ProductID, false );
                }
                catch( FEAStopException e )
                {
                    if( e.TaskError != ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS )
                    {
                        throw e;
                    }
                    fnPutUpMessage( "Stiffness reduction failed." );
                    // The internal forces are reset before giving up. NonlinearAnalysis then
                    // retries at a smaller scale or fails the case.
                    this.loadCalculator.ResetInternalForces();
                    break;
                }
                CheckStopFlag();
                // Solves in place: the unbalanced load vector is overwritten with the displacement
                // increment, which the following loop copies into di().
                if( false == this.structureCalculator.TryDoBackSubstitute( this.loadCalculator.UnbalancedF() ) )
                {
                    fnPutUpMessage( "Displacement back-substitution failed." );
                    this.loadCalculator.ResetInternalForces();
                    break;
                }
                CheckStopFlag();
                //  results are now in unbalancedF*, so we transfer them into del, and add displacements
                for( int i = 0; i < this.nodeCalculator.DofCount; i++ )
                {
                    // Copies every one of the DofCount equations of the solution into the
                    // increment vector.
                    this.displacementCalculator.di()[i] = this.loadCalculator.UnbalancedF()[i];
                }
                // Adds the increment di() into the total displacements d() used by the assembly
                // and internal-force calls below.
                this.displacementCalculator.UpdateDisplacements();

                //we must restore linear stiffness in case it was nuked by the constraints
                this.structureCalculator.DoReloadLinearStiffness();
                try
                {
                    // Re-assembles the tangent stiffness at the updated displacements; the next
                    // iteration reduces this matrix.
                    this.structureCalculator.DoAssembleTangentStiffness( this.displacementCalculator.d(), this.nodeCalculator, lc, scale, iter, bIncludeGeometricStiffness );
                }
                catch( FEAStopException e )
                {
                    if( e.TaskError != ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS )
                    {
                        throw e;
                    }
                    fnPutUpMessage( String.Format( "Assembly Failed: {0}.", e.Message ) );
                    break;
                }
                CheckStopFlag();
                this.loadCalculator.DoSetupInternalForceVector( this.displacementCalculator.d(), this.nodeCalculator,
                    this.structureCalculator, lc, scale );
                CheckStopFlag();
                // Internal forces must be recomputed at the new displacements before the
                // unbalanced load is formed, because that vector is what the next solve uses.
                this.loadCalculator.DoSetupUnbalancedLoadVector( scale, this.displacementCalculator.d(), this.nodeCalculator, this.structureCalculator, lc );
                double incNorm = this.displacementCalculator.IncrementalNorm( this.nodeCalculator );
                double unbalNorm = this.loadCalculator.UnbalancedLoadNorm( this.nodeCalculator );
                fnPutUpMessage( String.Format( "Norm Ratios: displacement = {0:f4}, force norm = {1:f4}", incNorm, unbalNorm ) );
                // Convergence requires both ratios below their tolerances; either one alone is not
                // enough.
                if( incNorm < this.theProject.Criteria.DisplacementTolerance && unbalNorm < this.theProject.Criteria.ForceTolerance )
                {
                    notConverged = false;
                }

                bool nonConvergence = false;
                // curIndex is the number of norms recorded so far, so index curIndex - 2 holds the
                // value from two iterations ago. The check starts at the third iteration.
                int curIndex = iAndV.Count;
                if( curIndex > 1 && unbalNorm > 0 )
                {
                    double iAndVprev = iAndV[ curIndex - 2 ];
                    // Stalling test: a relative change under 1 % against the value two iterations
                    // back. For example, 0.100 then 0.0995 gives 0.005 and counts as stalled. A
                    // zero current norm skips the test, avoiding a division by zero.
                    if( Math.Abs( unbalNorm - iAndVprev ) / Math.Abs( unbalNorm ) < 0.01 )
                    {
                        nonConvergence = true;
                    }
                }
                if( curIndex > 1 && incNorm > 0 )
                {
                    double iAndDprev = iAndD[ curIndex - 2 ];
                    if( Math.Abs( incNorm - iAndDprev ) / Math.Abs( incNorm ) < 0.01 )
                    {
                        nonConvergence = true;
                    }
                }
                // On a stall, the unbalanced load just computed is divided down so the next solve
                // takes a smaller step. The divisor doubles on every later stall.
                if( nonConvergence )
                {
                    for( int i = 0; i < this.nodeCalculator.DofCount; i++ )
                    {
                        this.loadCalculator.UnbalancedF()[i] /= invScaleFactor;
                    }
                    invScaleFactor *= 2;
                }

                iAndD.Add( incNorm );
                iAndV.Add( unbalNorm );
                iter++;
            }
            #endregion
            // Reaching the iteration limit, or any early break, leaves notConverged true.
            if( notConverged )
            {
                return ETTaskError.CONVERGENCE_FAILED;
            }
            // Only a converged iteration copies its total displacements out; a failed one leaves
            // the stored displacements untouched.
            this.displacementCalculator.CopyTotalDisplacements();
            fnPutUpMessage( String.Format( "Complete after {0} iterations.", iter ) );
            return null;
        }
        #endregion

        #region ANALYSIS METHOD TEMPLATE METHODS


        /// <summary>
        /// Solves the first-order static cases. When the project has moving loads, it also builds
        /// unit-load influence results and uses them to produce influence line cases, moving-truck
        /// envelopes and uniform lane-load effects. Progress is split by the five weights, and
        /// taskStart advances by each finished portion.
        /// </summary>
        private void StaticAnalysis()
        {
            //size the progress bar
            const double StaticForceCalculation = 0.1;
            const double LinearMovingLoadProcessing = 0.1;
            const double InfluenceLoadSetup = 0.1;
            const double MovingLoadEvaluation = 0.6;
            const double UniformLoadCalculations = 0.1;
            double[] weights = new double[] { StaticForceCalculation, LinearMovingLoadProcessing, InfluenceLoadSetup, MovingLoadEvaluation, UniformLoadCalculations };
            double taskSize = this.ProgressTaskPercent;
            double taskStart = this.ProgressTaskStartPercent;
            
            //these required influence factors (linear analysis) for moving loads will need 
            //  to be multiplied by the static result cases
            if( this.theProject.HaveMovingLoads )
            {
                // Without moving loads, the static cases take the whole progress slot; with them,
                // they take the first 10 %.
                taskSize *= weights[ 0 ];
            }
            //get the number of cases to offset a partial progress event
            int staticCasesToDo = this.theProject.StaticLoadCases.Count;
            string msg = "";
            #region CALCULATE STATIC LOAD RESULTS
            int iStatic = 0;
            foreach( StaticLoadCase pLC in theProject.StaticLoadCases )
            {
                ++iStatic;
                this.NullCheck( pLC );
                // Example: 5 cases, start 0.2 and size 0.1. Case 2 reports 0.2 + 2/5 × 0.1 = 0.24.
                double percentComplete = taskStart + (double)iStatic / staticCasesToDo * taskSize;
                msg = String.Format( "Calculating results for case {0} ({1:D} out of {2:D} cases)", pLC.ProductID, iStatic, staticCasesToDo );
                this.ProgressEvent( msg, percentComplete );
                // Only cases with no moving loads and no notional load type are solved here.
                // Moving-load cases are handled by the envelope pass below.
                if( !pLC.HaveMovingLoads )
                {
                    if( ETNotionalLoad.NOT_NOTIONAL == pLC.NotionalLoadType )
                    {
                        //first order loads
                        ResultCase rcLinearResults = this.theProject.Results.GetOrCreateLinearStaticCase( pLC );
                        this.NullCheck( rcLinearResults );
                        this.loadCalculator.DoSetupLoadVector( pLC, this.nodeCalculator );
                        this.CheckStopFlag();
                        // After the solve, loadCalculator.v() is read as the displacement vector,
                        // and the same array is passed to stress recovery next.
                        this.structureCalculator.DoSolveForDisplacements( this.loadCalculator.v(), this.nodeCalculator, this.elementCalculator,
                             rcLinearResults, pLC );
                        this.CheckStopFlag();
                        this.elementCalculator.DoRecoverTotalStresses( this.loadCalculator.v(), this.nodeCalculator, rcLinearResults,
                            pLC, 1.0 );
                        this.CheckStopFlag();
                    }
                }
            }
            #endregion
            #region CALCULATE MOVING LOAD RESULTS FOR MULTIPLE CASES
            if( theProject.HaveMovingLoads )
            {
                // Static progress is complete, so the moving-load stages start where it ended.
                taskStart += taskSize;
                PutUpMessage( "Static analysis done." );
                #region SETUP FEA FOR ACTUAL STATIC LOAD CASES AND NODAL RESULTS CASES
                //these required influence factors (linear analysis) for moving loads will need 
                //  to be multiplied by the static result cases
                theProject.theMovingLoadManager.SetupFEA();
                this.CheckStopFlag();
                // Flat store holding one displacement vector per unit influence case, case by
                // case: case c, equation i is at c × DofCount + i. A product of zero is raised to
                // 1 so the array is never empty.
                int timeHistoryData = this.theProject.theMovingLoadManager.NodalLoadInfluenceCaseCount * this.nodeCalculator.DofCount;
                if( timeHistoryData == 0 )
                {
                    timeHistoryData = 1;
                }
                double[] influenceTimeHistory = new double[ timeHistoryData ];
                this.NullCheck( influenceTimeHistory );
                double percentTaskSize = this.ProgressTaskPercent * weights[ 1 ];
                for( int iCase = 0; iCase < theProject.theMovingLoadManager.NodalLoadInfluenceCaseCount; iCase++ )
                {
                    double weightDone = taskStart + ( (double)iCase / this.theProject.theMovingLoadManager.NodalLoadInfluenceCaseCount ) * percentTaskSize;
                    this.ProgressEvent( "Setting up influence load cases", weightDone );
                    double d = iCase;
                    ResultCase rc1 = theProject.theMovingLoadManager.NodalLoadInfluences[ iCase ].ResultCase;
                    NullCheck( rc1 );
                    // Puts the manager into the state for this unit influence case, so the
                    // following DoSetupLoadVector call builds that case's load vector.
                    this.theProject.theMovingLoadManager.SetupInfluenceCase( d );
                    this.loadCalculator.DoSetupLoadVector( this.theProject.theMovingLoadManager, this.nodeCalculator );
                    this.CheckStopFlag();
                    //we've been assembling load vectors in the linear data matrices
                    //  those now all get factored by the nodal results
                    this.structureCalculator.DoSolveForDisplacements( this.loadCalculator.v(), this.nodeCalculator, this.elementCalculator,
                        rc1, this.theProject.theMovingLoadManager );
                    this.CheckStopFlag();
                    // For example, DofCount 120 and case 3 copy into entries 360 to 479.
                    int start = iCase * this.nodeCalculator.DofCount;
                    for( int i = 0; i < this.nodeCalculator.DofCount; i++ )
                    {
                        influenceTimeHistory[ i + start ] = this.loadCalculator.v()[ i ];
                    }
                    this.elementCalculator.DoRecoverTotalStresses( this.loadCalculator.v(), this.nodeCalculator, rc1,
                        this.theProject.theMovingLoadManager, 1.0 );
                    this.CheckStopFlag();
                }
                #endregion
                //////determine which applied load cases the influence diagrams to be combined with
                //////  two match up the static load results with the influence diagram time instances
                this.ConditionCheck( this.nodeCalculator.DofCount > 0 );
                // times maps each active equation (0-based) to the influence case used for a load
                // on it. -1 means there is none, and such loads then add nothing to displacements.
                int[] times = new int[ this.nodeCalculator.DofCount ];
                #region CALCULATE INFLUENCE LOAD CASES 
                for( int i = 0; i < this.nodeCalculator.DofCount; i++ )
                {
                    times[ i ] = -1;
                }
                // The FEA node count includes the scissor nodes that the node calculator adds
                // beyond the model nodes.
                int iNODE = this.nodeCalculator.FEANodeCount;
                int iExistingNodes = this.theModel.Nodes.Count;
                int iScissors = iNODE - iExistingNodes;
                // Node order must match the rows of the id table: model nodes first, then scissor
                // nodes in list order.
                Node[] nodes = new Node[ iNODE ];
                int qq = 0;
                for( int i = 0; i < iExistingNodes; i++ )
                {
                    Node pTN = this.theModel.Nodes[ i ];
                    nodes[ qq ] = pTN;
                    ++qq;
                }
                for( int s = 0; s < iScissors; s++ )
                {
                    Node pTN = this.nodeCalculator.ScissorNodes[ s ].Node;
                    nodes[ qq ] = pTN;
                    ++qq;
                }
                for( int iN = 0; iN < iNODE; iN++ )
                {
                    for( int iD = 0; iD < 6; iD++ )
                    {
                        // id holds 1-based equation numbers for each node and each of its 6 DOFs;
                        // a value of 0 or less marks a DOF with no equation.
                        int dof = this.nodeCalculator.id[ iN, iD ];
                        if( dof > 0 )
                        {
                            GlobalDOF gDOF = (GlobalDOF)iD;
                            Node theNode = nodes[ iN ];
                            double infT = this.theProject.theMovingLoadManager.InfluenceTime( theNode, gDOF );
                            // The influence time is truncated to an integer case index, so 2.0
                            // gives 2.
                            times[ dof - 1 ] = (int)infT;
                        }
                    }
                }
                #endregion
                PutUpMessage( "Influence cases processed." );
                taskStart += percentTaskSize;
                #region APPLY STATIC RESULTS TO INFLUENCE DIAGRAMS
                double percentTaskSize2 = this.ProgressTaskPercent * weights[ 2 ];
                for( int iCase = 0; iCase < this.theProject.theMovingLoadManager.InfluenceLineValueCount; iCase++ )
                {
                    double percentagDone = taskStart + ( (double)iCase / this.theProject.theMovingLoadManager.NodalLoadInfluenceCaseCount ) * percentTaskSize2;
                    this.ProgressEvent( "Setting up influence line cases", percentagDone );
                    InfluenceLineResultCase pILR = this.theProject.theMovingLoadManager.InfluenceLineValues[ iCase ];
                    // The parent static case supplies the load vector combined with the influence
                    // displacements for this influence line.
                    StaticLoadCase rSC = pILR.Parent;
                    this.loadCalculator.DoSetupLoadVector( rSC, this.nodeCalculator );
                    this.CheckStopFlag();
                    //influenceLine contains factors to multiplied by the load x static results
                    this.CalculateMovingLoadResults( times, influenceTimeHistory, rSC, pILR );
                    this.CheckStopFlag();
                }
                #endregion
                PutUpMessage( "Influence lines processed." );
                #region APPLY CRAWLING TRUCK CASES AND FIND ENVELOPE VALUES
                taskStart += percentTaskSize2;
                double percentTaskSize3 = this.ProgressTaskPercent * weights[ 3 ];
                this.ConditionCheck( percentTaskSize3 > 0 );
                int NonMovingLoadsToDo = this.theProject.StaticLoadCases.Count;
                double percentPerCase3 = percentTaskSize3 / NonMovingLoadsToDo;
                int countSC = 0;
                // Each moving-load static case is enveloped over all truck positions; the other
                // cases were solved above.
                foreach( StaticLoadCase pLC in this.theProject.StaticLoadCases )
                {
                    countSC++;
                    NullCheck( pLC );
                    if( !pLC.HaveMovingLoads )
                    {
                        continue; //already done as first order load cases
                    }
                    ////////////////////////////////////////////
                    // define load cases for results
                    EnvelopeResultCase rElope = this.theProject.Results.GetOrCreateEnvelopeCase( pLC );
                    this.NullCheck( rElope );
                    // One step per truck position. Each step gets an axle load case and a
                    // temporary step result, which ExtractExtremes folds into the envelope without
                    // adding it to the results.
                    int steps = this.theProject.theMovingLoadManager.TruckTimeSteps( pLC );
                    for( int istep = 0; istep < steps; istep++ )
                    {
                        double d = (double)istep / steps;
                        this.ProgressEvent( "Calculating moving truck load results", d );
                        ////////////////////////////////////////////
                        // get (load) case for moving truck axle loading
                        StaticLoadCase pAxleLoadCase = this.theProject.theMovingLoadManager.CreateAxleLoadCase( istep, pLC );
                        NullCheck( pAxleLoadCase );
                        ////////////////////////////////////////////
                        //    TEMP: results for this step (will be compared to the max and min and saved off)
                        MovingLoadStepCase rStep = new MovingLoadStepCase( pLC, istep );
                        this.loadCalculator.DoSetupLoadVector( pAxleLoadCase, this.nodeCalculator );
                        this.CheckStopFlag();
                        this.CalculateMovingLoadResults( times, influenceTimeHistory, pAxleLoadCase, rStep );
                        this.CheckStopFlag();
                        ////////////////////////////////////////////
                        //    calculate maximum and minimum results for rSC (rtype)
                        rElope.ExtractExtremes( rStep );
                        this.CheckStopFlag();
                    }
                }
                influenceTimeHistory = null;
                influenceTimeHistory = null;
                //omit local vars reutrned from called functions
                times = null;
                times = null;
                #endregion
                PutUpMessage( "Moving truck load results processed." );
                taskStart += percentTaskSize3;
                {
                    #region ADD UNIFORM LOAD EFFECTS
                    double percentTaskSize4 = this.ProgressTaskPercent * weights[ 4 ];
                ////  cases which bear uniform loads may be different than the other load cases
                ////  they may have different load influence diagrams (different x stations, for example
                    int nCases = this.theProject.StaticLoadCases.Count;
                    countSC = 0;
                    foreach( StaticLoadCase pSC in this.theProject.StaticLoadCases )
                    {
                        countSC++;
                        NullCheck( pSC );
                        double d = taskStart + countSC / ( (double)nCases ) * percentTaskSize4 * 0.1;
                        this.ProgressEvent( "Solving for moving lane load results", d );
                        if( !pSC.HaveMovingLoads )
                        {
                            continue; //already done as first order load cases
                        }
                        // define load cases for results
                        EnvelopeResultCase rElope = this.theProject.Results.GetOrCreateEnvelopeCase( pSC );
                        this.NullCheck( rElope );
                        // Each moving load with a nonzero uniform part adds its effect into the
                        // same envelope case used for the truck positions.
                        foreach( MovingLoad pML in pSC.MovingLoads )
                        {
                            NullCheck( pML );
                            if( false == pML.HasUniformLoad )
                            {
                                continue;
                            }
                            // apply load independently across spans
                            double load = pML.UniformLoad;
                            if( DoubleUtility.IsZero( load ) )
                            {
                                continue;
                            }
                            this.theProject.theMovingLoadManager.AddUniformLoadEffect( load, pML.Member, rElope );
                        }
                    }
                    // Influence line result cases are held by the moving load manager until here,
                    // where they are added to the project results.
                    foreach( InfluenceLineResultCase rRC2 in this.theProject.theMovingLoadManager.InfluenceLineValues )
                    {
                        this.theProject.Results.AddResultCase( rRC2 );
                    }
                    PutUpMessage( "Moving lane load results processed." );
                    #endregion

                }
            }
            #endregion
        }

        /// <summary>
        /// Builds results for a load vector by superposing unit-load influence displacements
        /// instead of solving the system again. For each equation i with a nonzero load F, the
        /// vector stored for case times[i] is scaled by F and added to d, and -F is added to v for
        /// the reactions. Example: 3 equations, load [0, 10, 0] and times[1] = 2 give offset 6 and
        /// d[j] += influence[6 + j] × 10.
        /// </summary>
        private void CalculateMovingLoadResults( int[] times, double[] influenceResults, StaticLoadCase pSC, ResultCase rc)
        {
            NullCheck( times );
            NullCheck( influenceResults );
            NullCheck( pSC );
            NullCheck( rc );
            int dofCount = this.nodeCalculator.DofCount;
            {
                ConditionCheck( dofCount > 0 );
            }
            double[] d = new double[ dofCount ];
            double[] v = new double[ dofCount ];
            // The arrays are already zero after allocation; this loop only makes the starting
            // state explicit.
            for( int j = 0; j < dofCount; j++ )
            {
                d[ j ] = 0;
                v[ j ] = 0;
            }
            for( int i = 0; i < dofCount; i++ )
            {
                // Loads must already be in loadCalculator.v(), set by DoSetupLoadVector just
                // before each call.
                double fm = this.loadCalculator.v()[ i ];
                if( DoubleUtility.IsZero( fm ) )
                {
                    continue;
                }
                // A load with no influence case still enters v, so the reactions see it even
                // though it adds no displacement.
                v[ i ] -= fm;    //for the reaction analysis
                int time = times[ i ];
                if( time < 0 )
                {
                    continue;
                }
                int offset = time * dofCount;
                for( int j = 0; j < dofCount; j++ )
                {
                    //if we were doing a time history, we would be accumulating a time history for each j
                    d[ j ] += influenceResults[ offset + j ] * fm;
                }
            }
            CheckStopFlag();
            // Same storage sequence as for solved cases: displacements, element displacements,
            // reactions with v as the applied loads, then stresses at factor 1.
            this.structureCalculator.SetUpDisplacements( d, this.nodeCalculator, rc );
            CheckStopFlag();
            this.elementCalculator.DoRecoverDisplacements( d, this.nodeCalculator, rc );
            CheckStopFlag();
            this.structureCalculator.SetUpReactions( d, this.nodeCalculator, rc, v, pSC );
            CheckStopFlag();
            this.elementCalculator.DoRecoverTotalStresses( d, this.nodeCalculator, rc, pSC, 1.0 );
        }

        /// <summary>
        /// Integrates each time-history case with the Newmark method. Per case, it assembles and
        /// saves the mass, forms and reduces the effective stiffness, and sets the initial state
        /// from the case type. It records that state at time 0, then advances TimeSteps times. In
        /// the step loop a holds displacements, d2 velocities and v2 accelerations, as the update
        /// formulas show.
        /// </summary>
        public void NewmarkTimeHistoryAnalysis()
        {
            // Models with cables are rejected before any time-history work starts.
            if( this.theProject.theModel.Cables.Any() )
            {
                throw new FEAStopException("Time history analysis cannot be performed on models with cables.", ETTaskError.BAD_MODEL, null);
            }

            double taskStart = this.ProgressTaskStartPercent;
            double taskSize = this.ProgressTaskPercent;
            ConditionCheck( taskSize > 0 );

            int totalTimeSteps = 0;
            foreach( TimeHistoryLoadCase plc in theProject.TimeHistoryLoadCases )
            {
                this.NullCheck( plc );
                totalTimeSteps += plc.TimeSteps;
            }
            // Kept at 1 or more so that the progress step below never divides by zero.
            if( totalTimeSteps < 1 )
            {
                totalTimeSteps = 1;
            }
            double percentPerCase = 1.0 / taskSize / totalTimeSteps;
            bool firstTime = false;
            //do all loads
            ConditionCheck( this.structureCalculator.DegreesOfFreedom > 0 );
            double loadFactorV, loadFactorA;
            foreach( TimeHistoryLoadCase pLC in theProject.TimeHistoryLoadCases )
            {
                this.NullCheck( pLC );
                taskStart += percentPerCase;
                this.ProgressEvent( "Performing Time-History Analysis", taskStart );
                // Mass is assembled from the case's own mass combination and direction and then
                // saved.
                this.structureCalculator.DoAssembleMass( this.nodeCalculator, pLC.MassCombination, pLC.MassDirection );
                this.structureCalculator.DoSaveMass();
                double h = pLC.DeltaT;
                ConditionCheck( h > 0 );
                ConditionCheck( pLC.Beta > 0 );
                // Newmark constants from Beta, Gamma and the step h. Example: Beta 0.25, Gamma 0.5
                // and h 0.01 give aa 40000, bb 200, cc 400, dd 1, ee 1, ff 0, gg 0.005 and hh
                // 0.005. Beta and h are checked positive just above, so none of these divides by
                // zero.
                double aa = 1.0 / ( pLC.Beta * h * h );
                double bb = pLC.Gamma / ( pLC.Beta * h );
                double cc = 1.0 / ( pLC.Beta * h );
                double dd = 1.0 / ( 2 * pLC.Beta ) - 1;
                double ee = pLC.Gamma / pLC.Beta - 1;
                double ff = h / 2 * ( pLC.Gamma / pLC.Beta - 2 );
                double gg = h * ( 1 - pLC.Gamma );
                double hh = pLC.Gamma * h;
                // Starts from the saved linear stiffness, without tangent or geometric terms,
                // before forming the effective matrix.
                this.structureCalculator.DoReloadLinearStiffness();  //this is the (undamped) dynamic problem here
                double delta = pLC.Delta;
                // Combines stiffness and mass using the bb and aa constants and delta into the
                // effective matrix that every step's back-substitution solves with.
                this.structureCalculator.DoFormNewmarkEffectiveStiffness( bb, aa, delta );
                this.CheckStopFlag();
                // Reduces the effective matrix once per case. For models without nonlinear
                // elements, it is not rebuilt inside the step loop.
                this.structureCalculator.DoReduceStiffness( this.nodeCalculator, pLC.ProductID, false );
                this.CheckStopFlag();
                this.structureCalculator.DoReloadLinearStiffness();
                this.CheckStopFlag();
                int count = this.nodeCalculator.DofCount;
                ConditionCheck( count > 0 );
                double[] a = new double[ count ];
                double[] v1 = new double[ count ];
                double[] d2 = new double[ count ];
                double[] v2 = new double[ count ];
                double[] temp = new double[ count ];

                // Starts from rest: zero displacement, velocity and acceleration unless the case
                // type sets them below.
                for( int k = 0; k < count; k++ )
                {
                    a[ k ] = d2[ k ] = v2[ k ] = 0.0;
                }
                double totalTime = 0.0, cfactor = 0.0;
                // Result case for time 0; each later step requests one for its own elapsed time.
                ResultCase pSR = theProject.Results.GetOrCreateTimeHistoryCase( pLC, totalTime );
                this.NullCheck( pSR );
                // Force-driven cases: the load vector scaled by the factor at time 0 gives the
                // starting acceleration F/m on each equation with positive diagonal mass. For
                // example, F 50 and m 10 give 5.
                if( pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_HARMONIC ||
                    pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_AMPLITUDE_FILE )
                {
                    // loop over each DOF
                    // calc the applied load at each point
                    this.loadCalculator.DoSetupLoadVector( pLC, this.nodeCalculator );
                    cfactor = 0.0;
                    pLC.LoadFactor( totalTime, out cfactor, out loadFactorV, out loadFactorA );
                    this.loadCalculator.DoSetupScaledLoadVector( cfactor, this.displacementCalculator.d(), this.nodeCalculator, this.structureCalculator, pLC );
                    this.CheckStopFlag();
                    for( int i = 0; i < count; i++ )
                    {
                        double stif = this.loadCalculator.scaledV()[ i ];
                        if( DoubleUtility.IsZero( stif ) )
                        {
                            continue;
                        }
                        // DiagonalMass takes a 1-based equation number, hence i + 1.
                        double massD = this.structureCalculator.DiagonalMass( i + 1 );
                        if( massD > 0 )
                        {
                            v2[ i ] = stif / massD;
                        }
                    }
                }
                //EARTHQUAKE CASE FROM FILE
                //    DISPLACEMENT LOADS
                else if( pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_DISPlACEMENT_FILE )
                {
                    // Displacement-record case: the scaled load vector is only sized here.
                    // Restrained DOFs that the model lets displace start at the recorded ground
                    // displacement: X from the first LoadFactor output, Y and Z from the second
                    // and third.
                    this.loadCalculator.CreateScaledLoadVector( count );
                    //process restrained DOFs
                    double ht;
                    pLC.LoadFactor( totalTime, out ht, out loadFactorV, out loadFactorA );
                    int nodeNumber = -1;
                    foreach( Node pTN in this.theModel.Nodes )
                    {
                        this.NullCheck( pTN );
                        ++nodeNumber;
                        if( pTN.IsFixed( GlobalDOF.DX ) && theModel.CanNodesDisplace( GlobalDOF.DX ) )
                        {
                            // Row nodeNumber of id follows the model node order, and column 0 is
                            // DX.
                            int iDOF = this.nodeCalculator.id[ nodeNumber, 0 ];
                            if( iDOF > 0 )
                            {
                                a[ iDOF - 1 ] = ht;
                            }
                        }
                        if( pTN.IsFixed( GlobalDOF.DY ) && theModel.CanNodesDisplace( GlobalDOF.DY ) )
                        {
                            int iDOF = this.nodeCalculator.id[ nodeNumber, 1 ];
                            if( iDOF > 0 )
                            {
                                a[ iDOF - 1 ] = loadFactorV;
                            }
                        }
                        if( pTN.IsFixed( GlobalDOF.DZ ) && theModel.CanNodesDisplace( GlobalDOF.DZ ) )
                        {
                            int iDOF = this.nodeCalculator.id[ nodeNumber, 2 ];
                            if( iDOF > 0 )
                            {
                                a[ iDOF - 1 ] = loadFactorA;
                            }
                        }
                    }
                }
                //ACCELERATION LOADS
                else if( pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_ACCELERATION_FILE )
                {
                    // Acceleration-record case: the recorded ground accelerations become the
                    // starting accelerations of the restrained, displaceable DOFs.
                    this.loadCalculator.CreateScaledLoadVector( count );
                    //process restrained DOFs
                    //insert acceleration load into v2 vector
                    double ht;
                    pLC.LoadFactor( totalTime, out ht, out loadFactorV, out loadFactorA );
                    int x = -1;
                    foreach( Node pTN in this.theModel.Nodes )
                    {
                        this.NullCheck( pTN );
                        ++x;
                        if( pTN.IsFixed( GlobalDOF.DX ) && theModel.CanNodesDisplace( GlobalDOF.DX ) )
                        {
                            int iDOF = this.nodeCalculator.id[ x, 0 ];
                            if( iDOF > 0 )
                            {
                                v2[ iDOF - 1 ] = ht;
                            }
                        }
                        if( pTN.IsFixed( GlobalDOF.DY ) && theModel.CanNodesDisplace( GlobalDOF.DY ) )
                        {
                            int iDOF = this.nodeCalculator.id[ x, 1 ];
                            if( iDOF > 0 )
                            {
                                v2[ iDOF - 1 ] = loadFactorV;
                            }
                        }
                        if( pTN.IsFixed( GlobalDOF.DZ ) && theModel.CanNodesDisplace( GlobalDOF.DZ ) )
                        {
                            int iDOF = this.nodeCalculator.id[ x, 2 ];
                            if( iDOF > 0 )
                            {
                                v2[ iDOF - 1 ] = loadFactorA;
                            }
                        }
                    }
                }
                // The time-0 state is stored in the result case for totalTime 0, with stresses
                // recovered at the load factor for time 0.
                this.structureCalculator.SetUpDisplacements( a, this.nodeCalculator, pSR );
                this.elementCalculator.DoRecoverDisplacements( a, this.nodeCalculator, pSR );
                this.structureCalculator.SetUpReactions( a, this.nodeCalculator, pSR, this.loadCalculator.scaledV(), pLC );
                // Velocities d2 and accelerations v2 are stored alongside the displacements.
                this.structureCalculator.SetUpDynamicNodalResults( d2, v2, this.nodeCalculator, pSR );
                pLC.LoadFactor( totalTime, out cfactor, out loadFactorV, out loadFactorA );
                this.elementCalculator.DoRecoverTotalStresses( a, this.nodeCalculator, pSR, pLC, cfactor );

                // Each step advances time by h, so the last step ends at TimeSteps × h.
                for( int s = 0; s < pLC.TimeSteps; s++ )
                {
                    taskStart += percentPerCase;
                    this.ProgressEvent( "Performing Time-History Analysis", taskStart );
                    // Nonlinear models rebuild the tangent stiffness at the current displacements
                    // and load factor, then re-form and re-reduce the effective matrix on every
                    // step.
                    if( this.theModel.HaveNonlinearElements )
                    {
                        pLC.LoadFactor( totalTime, out cfactor, out loadFactorV, out loadFactorA );
                        this.structureCalculator.DoReloadLinearStiffness();
                        this.structureCalculator.DoAssembleTangentStiffness( a, this.nodeCalculator, pLC, cfactor );
                        this.CheckStopFlag();
                        //  rebuild effective stiffness every step
                        this.structureCalculator.DoFormNewmarkEffectiveStiffness( bb, aa, delta );
                        this.structureCalculator.DoReduceStiffness( this.nodeCalculator, pLC.ProductID, false );
                        this.CheckStopFlag();
                        this.structureCalculator.DoReloadLinearStiffness();
                    }
                    // Time is advanced before the load is evaluated, so each step solves for the
                    // state at the end of that step.
                    totalTime += h;
                    if( pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_HARMONIC )
                    {
                        // Harmonic factor. For example, Ao 2, Omega π and time 0.5 give 2 ×
                        // sin(π/2) = 2.
                        cfactor = pLC.Ao * Math.Sin( pLC.Omega * totalTime );
                        this.loadCalculator.DoSetupScaledLoadVector( cfactor, this.displacementCalculator.d(), this.nodeCalculator, this.structureCalculator, pLC );
                        this.CheckStopFlag();
                    }
                    //EARTHQUAKE FILE
                    else if( pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_AMPLITUDE_FILE )
                    {
                        pLC.LoadFactor( totalTime, out cfactor, out loadFactorV, out loadFactorA );
                        this.loadCalculator.DoSetupScaledLoadVector( cfactor, this.displacementCalculator.d(), this.nodeCalculator, this.structureCalculator, pLC );
                        this.CheckStopFlag();
                    }
                    //DISPLACEMENT FILE
                    else if( pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_DISPlACEMENT_FILE )
                    {
                        double ht;
                        pLC.LoadFactor( totalTime, out ht, out loadFactorV, out loadFactorA );
                        for( int ix = 0; ix < count; ix++ )
                        {
                            // The load vector is rebuilt every step. Each restrained, displaceable
                            // DOF is loaded by its diagonal stiffness times the recorded ground
                            // displacement; for example, stiffness 1000 and 0.002 give 2.
                            this.loadCalculator.scaledV()[ ix ] = 0.0;
                        }
                        int x = -1;
                        foreach( Node pTN in this.theModel.Nodes )
                        {
                            this.NullCheck( pTN );
                            ++x;
                            if( pTN.IsFixed( GlobalDOF.DX ) && theModel.CanNodesDisplace( GlobalDOF.DX ) )
                            {
                                int iDOF = this.nodeCalculator.id[ x, 0 ];
                                if( iDOF > 0 )
                                {
                                    double scale = ht;
                                    // DiagonalStiffness takes the 1-based equation number, while
                                    // scaledV is 0-based.
                                    double stif = this.structureCalculator.DiagonalStiffness( iDOF ) * scale;
                                    this.loadCalculator.scaledV()[ iDOF - 1 ] = stif;
                                }
                            }
                            if( pTN.IsFixed( GlobalDOF.DY ) && theModel.CanNodesDisplace( GlobalDOF.DY ) )
                            {
                                int iDOF = this.nodeCalculator.id[ x, 1 ];
                                if( iDOF > 0 )
                                {
                                    double scale = loadFactorV;
                                    double stif = this.structureCalculator.DiagonalStiffness( iDOF ) * scale;
                                    this.loadCalculator.scaledV()[ iDOF - 1 ] = stif;
                                }
                            }
                            if( pTN.IsFixed( GlobalDOF.DZ ) && theModel.CanNodesDisplace( GlobalDOF.DZ ) )
                            {
                                int iDOF = this.nodeCalculator.id[ x, 2 ];
                                if( iDOF > 0 )
                                {
                                    double scale = loadFactorA;
                                    double stif = this.structureCalculator.DiagonalStiffness( iDOF ) * scale;
                                    this.loadCalculator.scaledV()[ iDOF - 1 ] = stif;
                                }
                            }
                        }
                    }
                    //ACCELERATION FILE
                    else if( pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_ACCELERATION_FILE )
                    {
                        // Acceleration record: the load vector is zeroed and refilled by
                        // SetGroundAccelerationLoad with diagonal mass times ground acceleration
                        // in X, Y and Z.
                        for( int i = 0; i < count; i++ )
                        {
                            this.loadCalculator.scaledV()[ i ] = 0.0;
                        }
                        pLC.LoadFactor( totalTime, out double xa, out loadFactorV, out loadFactorA );
                        // for each node, modify the a vector values of the restrained
                        for( int i = 0; i < this.theModel.Nodes.Count; i++ )
                        {
                            this.SetGroundAccelerationLoad( i, 0, xa );     //  based on the recorded ground acceleration
                            this.SetGroundAccelerationLoad( i, 1, loadFactorV );     //  based on the recorded ground acceleration
                            this.SetGroundAccelerationLoad( i, 2, loadFactorA );     //  based on the recorded ground acceleration
                        }
                    }
                    // Forms the Newmark effective load into temp from the applied loads and the
                    // previous displacement, velocity and acceleration.
                    this.structureCalculator.DoCalculateNewmarkEffectiveLoadVector( this.loadCalculator.scaledV(), aa, cc, dd,
                        bb, ee, ff, a, d2, v2, pLC.Delta, temp );
                    // Solves in place with the reduced effective matrix, after which temp holds
                    // the new displacements.
                    this.structureCalculator.DoBackSubstitute( temp );
                    this.CheckStopFlag();
                    // then use the values in a[*] to determine d, v, and t, as outlined on p. 634
                    for( int i = 0; i < count; i++ )
                    {
                        double a_i = temp[ i ];
                        double limit = 1.0E+10;
                        // Any displacement above 1e10 in magnitude is treated as the integration
                        // blowing up, and the analysis stops.
                        if( Math.Abs( a_i ) > limit )
                        {
                            throw new FEAStopException( "Time history analysis failed. You might try a smaller time step or different integration parameters.", ETTaskError.CONVERGENCE_FAILED, null );
                        }
                        // New acceleration from the displacement change and the old velocity and
                        // acceleration; new velocity from the old one plus h(1 - Gamma) of the old
                        // and Gamma h of the new acceleration. With the example constants, a
                        // change of 0.0001 from rest gives acceleration 4 and velocity 0.02.
                        double v_Di = aa * ( a_i - a[ i ] ) - cc * d2[ i ] - dd * v2[ i ];
                        double ar = d2[ i ] + gg * v2[ i ] + hh * v_Di;
                        // Both new values are computed into locals before any array is
                        // overwritten, since each formula reads the old values.
                        a[ i ] = a_i;
                        d2[ i ] = ar;
                        v2[ i ] = v_Di;
                    }
                    for( int i = 0; i < count; i++ )
                    {
                        // temp becomes displacement plus delta times velocity. Reactions are
                        // recovered from it, and so are stresses for the cases that are not
                        // acceleration records.
                        temp[ i ] = a[ i ] + d2[ i ] * delta;
                    }
                    // Each step gets its own result case, keyed by the elapsed time.
                    pSR = this.theProject.Results.GetOrCreateTimeHistoryCase( pLC, totalTime );
                    NullCheck( pSR );
                    if( pLC.AnalysisType == TimeHistoryAnalysisType.DIRECT_INTEGRATION_ACCELERATION_FILE )
                    {
                        // For ground-acceleration cases, nodal and element displacements are
                        // recorded from v1, which RemoveBaseMotion fills from a, while the
                        // reactions still use temp.
                        this.structureCalculator.RemoveBaseMotion( a, v1, this.nodeCalculator );
                        this.structureCalculator.SetUpDisplacements( v1, this.nodeCalculator, pSR );
                        this.elementCalculator.DoRecoverDisplacements( v1, this.nodeCalculator, pSR );
                        this.structureCalculator.SetUpReactions( temp, this.nodeCalculator, pSR, this.loadCalculator.scaledV(), pLC );
                        this.structureCalculator.SetUpDynamicNodalResults( d2, v2, this.nodeCalculator, pSR );
                        this.CheckStopFlag();
                        //examine this new load case with velocity and acceleration
                        //     from the ground motion and add relative velocity as static deflections
                        if( !DoubleUtility.IsZero( delta ) )
                        {
                            // v1 is shifted by delta × velocity for stress recovery and shifted
                            // back afterwards, so the member displacements recorded next use the
                            // unshifted v1.
                            for( int i = 0; i < count; i++ )
                            {
                                v1[ i ] += d2[ i ] * delta;
                            }
                        }
                        this.elementCalculator.DoRecoverTotalStresses( v1, this.nodeCalculator, pSR, pLC, 1.0 );

                        // we need to save off relative to ground displacements
                        if( !DoubleUtility.IsZero( delta ) )
                        {
                            for( int i = 0; i < count; i++ )
                            {
                                v1[ i ] -= d2[ i ] * delta;
                            }
                            this.elementCalculator.DoRecoverMemberDisplacements( v1, this.nodeCalculator, pSR );
                        }
                    }
                    else
                    {
                        // Other cases record a directly and recover stresses from temp at the
                        // current load factor.
                        this.structureCalculator.SetUpDisplacements( a, this.nodeCalculator, pSR );
                        this.elementCalculator.DoRecoverDisplacements( a, this.nodeCalculator, pSR );
                        this.structureCalculator.SetUpReactions( temp, this.nodeCalculator, pSR, this.loadCalculator.scaledV(), pLC );
                        this.structureCalculator.SetUpDynamicNodalResults( d2, v2, this.nodeCalculator, pSR );
                        this.elementCalculator.DoRecoverTotalStresses( temp, this.nodeCalculator, pSR, pLC, cfactor );
                        this.CheckStopFlag();
                        // Member displacements are recorded separately only when delta is nonzero.
                        if( !DoubleUtility.IsZero( delta ) )
                        {
                            this.elementCalculator.DoRecoverMemberDisplacements( a, this.nodeCalculator, pSR );
                        }
                    }
                }
                if( firstTime )
                {
                    this.structureCalculator.DoReloadMass();
                    firstTime = false;
                }
                a = null;
                v1 = null;
                d2 = null;        //	acceleration
                v2 = null;        //  velocity
                temp = null;      //	old acceleration
            }
        }
        #endregion

        /*
            Analyze the specified input model
        */
        public void PerformAnalysis()
        {
            #region input checks
            // Stages run in a fixed order: input checks, progress sizing, equation setup, element
            // data, then linear assembly and saving of the stiffness. Reduction with eigenvalues
            // follows, then first-order static, nonlinear, time history, modal superposition,
            // result finishing and envelope updates. The start time is kept for the history
            // string.
            DateTime startTime = System.DateTime.Now;
            int[] supportCounts = theModel.nodeSupportCount();
            int supportCount = 0;
            // Supports are counted over the 6 DOF directions from nodeSupportCount, plus each
            // spring; a total below 3 is rejected as unsupported.
            for( int i = 0; i < 6; i++ )
            {
                supportCount += supportCounts[ i ];
            }
            supportCount += theModel.Springs.Count;

            int elementCount = theModel.Members.Count;
            elementCount += theModel.Plates.Count;
            elementCount += theModel.Cables.Count;
            int loadCaseCount = theProject.StaticLoadCases.Count + theProject.ModeShapeCases.Count + theProject.ResponseLoadCases.Count + theProject.TimeHistoryLoadCases.Count;

            // At least 2 nodes and 1 member, plate or cable are required.
            if( theModel.Nodes.Count < 2 || elementCount < 1 )
            {
                throw new FEAStopException( "Please make sure you have nodes and elements defined.\n" + "It appears that there is nothing to analyze.", ETTaskError.BAD_MODEL, null );
            }
            if( supportCount < 3 )
            {
                throw new FEAStopException( "Please make sure you have some supports defined. " + "It appears that the model is unsupported.", ETTaskError.BAD_MODEL, null );
            }
            if( loadCaseCount < 1 )
            {
                throw new FEAStopException( "You may need to enable the analysis of some load cases.\n" +
                    "It appears that there is nothing loaded.  Do you have a building\n" +
                    "code set defined for strength and service design checks?  Use the\n" +
                    "Load Case Manager for this.", ETTaskError.BAD_MODEL, null );
            }
            #endregion
            mModeShapesAreNeeded = this.theProject.ModeShapeCases.Any();
            // Models with nonlinear elements skip the reduction, eigenvalue and first-order static
            // stages below and are handled by NonlinearAnalysis. They also may not have mode shape
            // cases.
            bool bModesAreEvil = theModel.HaveNonlinearElements;
            if( mModeShapesAreNeeded && theModel.HaveNonlinearElements )
            {
                throw new FEAStopException( "Modal analysis cannot be performed on nonlinear models.", ETTaskError.BAD_MODEL, null );
            }

            #region size the stuff we're going to do
            // Progress layout: once divided by the total, weights[k] is the start fraction of
            // stage k and weightRatios[k] is its share. Optional stages add their ratio only when
            // they run. Example with iteration and modes but no moving loads: starts 5, 6, 9, 12,
            // 18, 22, 22, 32, 39, 44, 49 and 58 over a total of 63, so stage 1 starts at about
            // 0.079.
            double[] weights = new double[ 13 ];        //these counts are number to be done (if more are added this variable must be increased) 
            double[] weightRatios = new double[] { 5, 1, 3, 3, 6, 4, 5, 10, 7, 5, 5, 9, 5 };
            if( this.theProject.HaveMovingLoads )
            {
                // Moving loads make the static stage much larger: 35 instead of 4.
                weightRatios[ 5 ] = 35.0;
            }
            double runningTaskCount = 0.0;
            double weightSum = 0.0;
            weights[ 0 ] = 0.0001;                  //initial setup happens right away    (1)                            
            runningTaskCount++;
            weightSum += weightRatios[ 0 ];
            weights[ 1 ] = weightSum;               //compasses total degrees of freedom  (2)
            runningTaskCount++;
            weightSum += weightRatios[ 1 ];
            weights[ 2 ] = weightSum;               //compasses member and plate load/matrix data (3)
            runningTaskCount++;
            weightSum += weightRatios[ 2 ];
            weights[ 3 ] = weightSum;               //assembly of stiffness and mass matrices (4)
            runningTaskCount++;
            weightSum += weightRatios[ 3 ];
            weights[ 4 ] = weightSum;               //stiffness reduction (5)
            runningTaskCount++;
            weightSum += weightRatios[ 4 ];
            weights[ 5 ] = weightSum;               //static analysis (6)
            runningTaskCount++;
            weightSum += weightRatios[ 5 ];
            weights[ 6 ] = weightSum;               //static analysis for moving loads (7)
            // Stages 6 and 7 share one start, because the moving-load work is counted inside stage
            // 5's ratio.
            weights[ 7 ] = weightSum;               // done above, but adjust step count if none
            if( this.RequiresIteration )
            {
                weightSum += weightRatios[ 7 ];     //non-linear analysis (8)
                runningTaskCount++;
            }
            weights[ 8 ] = weightSum;
            weightSum += weightRatios[ 8 ];         //time history analysis (9)
            runningTaskCount++;
            weights[ 9 ] = weightSum;
            if( !bModesAreEvil && this.theProject.ModeShapeCases.Any() )
            {
                weightSum += weightRatios[ 9 ];     //mode combinations (10)
                runningTaskCount++;
            }
            weights[ 10 ] = weightSum;
            weightSum += weightRatios[ 10 ];        //linear stHANDLECRITcompressive critical load (11)
            runningTaskCount++;
            weights[ 11 ] = weightSum;
            weightSum += weightRatios[ 11 ];        //FINALIZEAndObtainResultsFromEngine (12)
            runningTaskCount++;
            weights[ 12 ] = weightSum;
            weightSum += weightRatios[ 12 ];        //analysis complete (13)
            runningTaskCount++;
            Debugging.AssertCondition( weightSum > 0, "taskTotalSum not positive" );
            // Guards the division; the assertion above reports a non-positive total.
            if( weightSum > 0 )
            {
                for( int i = 0; i < 13; i++ )
                {
                    weights[ i ] /= weightSum;
                    weightRatios[ i ] /= weightSum;
                }
            }
            #endregion
            #region set up
            int taskID = 1;
            // Stage 1 reports at its start fraction, with its share as the range.
            ProgressEvent( "Counting d.o.f. and allocating storage", weights[ taskID ], weightRatios[ taskID ] );
            // Equation setup must come first: it numbers the DOFs, builds connectivity and sizes
            // the structure matrices whose counts are logged next.
            this.SetupEquations();
            this.theProject.Results.AnalysisInformation.TotalDegreesOfFreedom = this.nodeCalculator.DofCount;
            this.theProject.Results.AnalysisInformation.NumberOfNodesInFEMModel = this.nodeCalculator.FEANodeCount;
            this.PutUpMessage( "Nodal Setup Complete, Dof's Counted = {0:d}, Slave Dof's = {1:d}", this.nodeCalculator.DofCount, this.nodeCalculator.SlaveCount );
            this.theProject.Results.AnalysisInformation.NumberOfTermsInStiffnessMatrix = this.nodeCalculator.SparseCount;
            this.PutUpMessage( "Stiffness Terms = {0:d} (sparse)", this.nodeCalculator.SparseCount );
            // Memory sizes are reported in KB using integer division by 1024.
            this.PutUpMessage( "Band memory {0:d} KB, Sparse memory {1:d} KB", this.structureCalculator.BandMemory / 1024, this.structureCalculator.SparseMemory / 1024 );
            this.PutUpMessage( "Structure stiffness, mass set, size = {0:d}", this.structureCalculator.StiffnessMatrixSize );
            taskID++;
            ProgressEvent( "Creating element data caches", weights[ taskID ], weightRatios[ taskID ] );
            // Element caches and linear element matrices must exist before the global assembly.
            this.SetupLinearData();
            this.theProject.Results.AnalysisInformation.NumberOfUniqueMembersInFEModel = this.elementCalculator.UniqueMembers;
            this.theProject.Results.AnalysisInformation.NumberOfUniquePlatesInFEModel = this.elementCalculator.UniquePlates;
            this.PutUpMessage( "Unique: {0:d} members, {1:d} plates", this.elementCalculator.UniqueMembers, this.elementCalculator.UniquePlates );
            this.PutUpMessage( "Linear Matrices Established" );
            this.theProject.Results.AnalysisInformation.NumberOfMembersInFEModel = this.theProject.theModel.Members.Count();
            this.theProject.Results.AnalysisInformation.NumberOfPlatesInFEModel = this.theProject.theModel.Plates.Count();
            this.theProject.Results.AnalysisInformation.NumberOfSpringsInFEModel = this.theProject.theModel.Springs.Count();
            taskID++;
            ProgressEvent( "Assembling stiffness and mass matrices", weights[ taskID ], weightRatios[ taskID ] );
            this.AssembleLinearProblem();       //form stiffness and mass matrices (4)
            // Saves the assembled linear stiffness. Later stages restore it with
            // DoReloadLinearStiffness before adding tangent, geometric or Newmark terms.
            this.structureCalculator.DoSaveLinearStiffness();
            this.PutUpMessage( "Linear stiffness and mass assembled." );
            #endregion
            // Receives the unstable-mode result of ReductionAndEigenvalues. True stops the
            // analysis just below, after the modes have been computed so the mechanism can be
            // shown.
            bool noStiffnessIssues = false;
            taskID++;
            if( !bModesAreEvil )
            {
                ProgressEvent( "Reducing stiffness, extracting eigenvalues", weights[ taskID ], weightRatios[ taskID ] );
                // Reduction and eigenvalues run even when no mode shape cases exist, because the
                // same call reports instability.
                noStiffnessIssues = this.ReductionAndEigenvalues();       //stiffness reduction
                if( mModeShapesAreNeeded )
                {
                    this.PutUpMessage( "Mode shapes established." );
                }
                if( noStiffnessIssues )
                {
                    // The four sentences are joined with spaces into one message.
                    throw new FEAStopException( MoreLinq.Enumerate( new[]
{
"Your model is unstable and cannot be analyzed.",
"We have attempted to show the unstable mechanism by doing a modal analysis.",
"You can use the mode shape to establish where you need more structural support.",
"You might want to animate the view to better visualize the instability." } ).Map( lines => string.Join( " ", lines ) ), ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS, null );
                }
                this.PutUpMessage( "Stiffness has been reduced." );
            }
            // First-order static analysis runs only for models without nonlinear elements that
            // passed the stability check.
            if( !bModesAreEvil && !noStiffnessIssues )
            {
                taskID++;
                this.ProgressEvent( "Forming load vectors and calculate results", weights[ taskID ], weightRatios[ taskID ] );
                this.StaticAnalysis();
                this.PutUpMessage( "First order static analysis done!" );
            }
            if( RequiresIteration )
            {
                // Stage numbers are fixed from here on, so each stage reports at its own start
                // fraction whether or not earlier optional stages ran.
                taskID = 7;
                this.ProgressEvent( "Performing nonlinear static analysis", weights[ taskID ], weightRatios[ taskID ] );
                this.NonlinearAnalysis();
                this.PutUpMessage( "Nonlinear static analysis done!" );
                // Unconverged nonlinear result cases are dropped as soon as the nonlinear stage
                // ends.
                this.theProject.Results.RemoveUnconverged();
            }
            if( this.theProject.TimeHistoryLoadCases.Count > 0 )
            {
                taskID = 8;
                this.ProgressEvent( "Performing time-history analysis", weights[ taskID ], weightRatios[ taskID ] );
                this.NewmarkTimeHistoryAnalysis();
                this.PutUpMessage( "Time history analysis done!" );
            }
            if( !bModesAreEvil && mModeShapesAreNeeded && this.theProject.ResponseLoadCases.Count > 0 )
            {
                taskID = 9;
                this.ProgressEvent( "Performing modal superposition analysis", weights[ taskID ], weightRatios[ taskID ] );
                this.ModalSuperpositionAnalysis();
                this.PutUpMessage( "Modal superposition analysis done!" );
            }
            // The sign convention is switched once, after all solving stages and before the
            // results are finished.
            this.theProject.Results.SwitchSignConvention();
            taskID = 11;
            this.ProgressEvent( "Calculating bearing pressures and statics checks.", weights[ taskID ], weightRatios[ taskID ] );
            // Final result work receives the project's current progress slot and the vertical
            // direction from the criteria.
            this.theProject.Results.FinishResultCaseCalculations( this.ProgressTaskPercent, this.ProgressTaskStartPercent, this.theProject.Criteria.VerticalDirection );
            taskID = 12;
            this.ProgressEvent( "Updating Envelope and Superposition Cases", weights[ taskID ], weightRatios[ taskID ] );
            // Envelope and superposition cases are updated from the finished results last, so they
            // combine the final values.
            this.theProject.Results.UpdateEngineSuperpositionAndEnvelopeCases( theProject.EnvelopeCases, theProject.TimeHistoryLoadCases, theProject.SuperpositionCases );
            this.ProgressEvent( "Analysis tasks complete", 1.0 );
            ETTaskError? errorcode = new ETTaskError? ( ETTaskError.ERROR );
            List<string> master = new List<string>();
            if( errorcode.HasValue )
            {
                GeneralErrorMsg( master );
                if( errorcode == ETTaskError.CONVERGENCE_FAILED )
                {
                    ConvergenceErrorMsg( master );
                }
                else if( errorcode == ETTaskError.EIGENVALUES_FAILED )
                {
                    EigenValuesErrorMsg( master );
                }
                else if( errorcode == ETTaskError.MODALSUPERPOSITION_FAILED )
                {
                    ModalSuperpositionErrorMsg( master );
                }
                else if( errorcode == ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS )
                {
                    NonpositiveDefiniteStiffnessErrorMsg( master );
                }
                //NOTE! MESSAGES STORED IN STRING VECTOR ARE IN REVERSED ORDER TO PRINT OUT NICELY
                FinalErrorMsg( master );
            }
            else if( this.theProject.Results.HavePartiallyConverged )
            {
                PartialResultsErrorMsg( master );
            }
            DateTime endTime = System.DateTime.Now;
            // The history string records the elapsed time between the two clock readings and is
            // added to the project.
            string history = this.GenerateAnalysisHistory( startTime, endTime );
            theProject.AddAnalysisHistory( history );
        }

        /// <summary>
        /// Lines are added bottom-up: read in reverse, PROBLEM comes first and the suggested
        /// solution follows.
        /// </summary>
        private static void PartialResultsErrorMsg( List<string> messages )
        {
            //these messages are in reverse sequence so that they appear correctly when printed out in a GUI
            messages.Add( "(any available results may help you determine by how much)." );
            messages.Add( "You probably need to reduce your loads or stiffen the model;" );
            messages.Add( "SOLUTION:" );
            messages.Add( "Analysis failed with full-loads, loads were reduced to allow analysis." );
            messages.Add( "PROBLEM:" );
        }

        /// <summary>
        /// General header for a failure, whose last printed line points to the detailed lines.
        /// </summary>
        private static void GeneralErrorMsg( List<string> messages )
        {
            //these messages are in reverse sequence so that they appear correctly when printed out in a GUI
            messages.Add( "   Read on for further information which might help you solve the problem." );
            messages.Add( "SOLUTION:" );
            messages.Add( "   Analysis not complete " );
            messages.Add( "PROBLEM:" );
        }

        /// <summary>
        /// A single closing line pointing to further help.
        /// </summary>
        private static void FinalErrorMsg( List<string> messages )
        {
            //these messages are in the reverse sequence so that they appear correctly when printed out in a GUI
            messages.Add( "The User's Guide (Help) has more trouble-shooting tips for analysis problems!" );
        }

        /// <summary>
        /// Explanation for a non-positive-definite stiffness, whose last printed line is the advice
        /// about compressive forces.
        /// </summary>
        private static void NonpositiveDefiniteStiffnessErrorMsg( List<string> messages )
        {
            messages.Add( "   This may happen during a p-delta analysis when compressive forces in plates or members are excessive.  You should increase member sizes or reduce compressive loading." );
            messages.Add( "SOLUTION:" );
            messages.Add( "   The model is not stable." );
            messages.Add( "   Analysis not complete - stiffness matrix is not positive definite." );
            messages.Add( "PROBLEM:" );
        }

        /// <summary>
        /// Explanation for a failed modal superposition, covering supports, releases and the
        /// response spectrum.
        /// </summary>
        private static void ModalSuperpositionErrorMsg( List<string> messages )
        {
            messages.Add( "   It is also possible that the response spectrum is not properly defined.  Check the load case definition carefully." );
            messages.Add( "   More nodal supports may be needed or pins changed to fixed supports.  Fewer member releases may also be needed." );
            messages.Add( "SOLUTION:" );
            messages.Add( "   Analysis not complete - modal superposition analysis failed." );
            messages.Add( "PROBLEM:" );
        }

        /// <summary>
        /// Explanation for a failed eigenvalue solution; the plane-frame hint is added only for
        /// space frames.
        /// </summary>
        private void EigenValuesErrorMsg( List<string> messages )
        {
            //these messages are in the reverse sequence so that they appear correctly when printed out in a GUI
            if( StructureType.SpaceFrame == this.theModel.StructureType )
            {
                messages.Add( "   If your model acts like a 'plane frame' you might change the structure type." );
            }
            messages.Add( "   Can you remove all the member end-releases and get it to work?" );
            messages.Add( "   You might fix columns base nodes against rotation about the vertical axis." );
            messages.Add( "   The model may be unstable due to a lack of supports or too many end releases." );
            messages.Add( "SOLUTION:" );
            messages.Add( "   The model is not stable." );
            messages.Add( "   Analysis not complete - eigenvalue solution failed." );
            messages.Add( "PROBLEM:" );
        }

        /// <summary>
        /// Explanation for non-convergence. The advice depends on whether there are nonlinear
        /// elements and whether the AISC direct method is in use.
        /// </summary>
        private void ConvergenceErrorMsg( List<string> messages )
        {
            //these messages are in the reverse sequence so that they appear correctly when printed out in a GUI
            messages.Add( "If you understand the issues, and if possible, you might modify convergence tolerances." );
            if( this.theModel.HaveNonlinearElements )
            {
                messages.Add( "Try excluding overturning load cases or only analyzing load combinations." );
                messages.Add( "With one-way elements, it often results from analyzing 'overturning' load cases independently, without self-weight." );
            }
            if( this.theProject.Criteria.AnalysisType != StaticAnalysisMethod.AISCDirect )
            {
                messages.Add( "For P-Delta analyses you might look for large first order deflections and stiffen your structure as needed." );
            }
            messages.Add( "You might check element stiffness (sizes) to see that they are reasonable for your loads." );
            messages.Add( "SOLUTION:" );
            messages.Add( "Unable to converge to a solution." );
            messages.Add( "PROBLEM:" );
        }

        /// <summary>
        /// Solves a cross-section problem on a TorsionShape model. Two static cases are created on
        /// the first plate, one carrying T and one carrying Vy and Vz. The engine then runs with
        /// one DOF per node, a plain reduction without eigenvalues, and StaticAnalysis. Asserted
        /// preconditions: more than 4 nodes, at least one plate, and no existing static cases.
        /// </summary>
        public void PerformElasticitySolution( double Vy, double Vz, double T )
        {
            Debugging.AssertCondition( this.theModel.StructureType == StructureType.TorsionShape, "PerformElasticitySolution, should be TorsionShape structure type" );
            Debugging.AssertCondition( this.theModel.Nodes.Count > 4, "PerformElasticitySolution, not enough nodes" );
            Debugging.AssertCondition( this.theModel.Plates.Count > 0, "PerformElasticitySolution, no plates" );
            this.mModeShapesAreNeeded = false;
            this.CheckStopFlag();

            Debugging.AssertCondition( this.theProject.StaticLoadCases.Count == 0, "should be zero static load cases" );
            Plate plate2 = this.theModel.Plates[ 0 ];
            // show only the primary torsional warping and St Venant stresses - no Wagner effect
            // so that the shell element does not need to use its geometric stiffness matrix 
            StaticLoadCase pSC = new StaticLoadCase( "Section Props, Warping, St. Venant Shear", this.theModel );
            PlateLoad pPL = new PlateLoad( "Pressure", plate2, PlateLoadType.Linear );
            // T goes in as magnitude 0 of a linear plate load.
            pPL.Magnitude( 0, T );
            pSC.AddPlateLoad( pPL );
            this.theProject.Add( pSC );
            pSC = new StaticLoadCase( "Flexural Shear Stress", this.theModel );
            pPL = new PlateLoad( "Flex", plate2, PlateLoadType.Linear );
            // Vy and Vz are magnitudes 0 and 1 of the second load.
            pPL.Magnitude( 0, Vy );
            pPL.Magnitude( 1, Vz );
            pSC.AddPlateLoad( pPL );
            this.theProject.Add( pSC );
            this.CheckStopFlag();
            // Set globally before SetupEquations runs, because equation numbering happens there.
            EngineObject.DofPerNode = 1;
            string progressString = "Performing FEA (" + this.theModel.Plates.Count.ToString() + " Elements)";
            this.theProject.ProgressEvent( progressString + ": Setting up Equations" );
            this.SetupEquations();
            this.theProject.ProgressEvent( progressString + ": Setting up Linear Data" );
            this.SetupLinearData();
            this.theProject.ProgressEvent( progressString + ": Assembling Linear Problem" );
            this.AssembleLinearProblem();
            this.theProject.ProgressEvent( progressString + ": Reduction" );
            this.ElasticitySolutionReduction();
            this.theProject.ProgressEvent( progressString + ": Analysis" );
            this.StaticAnalysis();
        }

        #region PRIVATE HELPER METHODS
        /// <summary>
        /// Numbers the nodes, builds connectivity, then sets up the structure matrices; the
        /// structure setup takes the node calculator filled by the first two calls.
        /// </summary>
        private void SetupEquations()                                 //CS3 - S2
        {
            this.nodeCalculator.DoNodalSetup();          //CS3 - S2 - AND1
            this.CheckStopFlag();
            this.nodeCalculator.DoConnectivitySetup();   //CS3 - S2 - AND2
            this.CheckStopFlag();
            this.structureCalculator.DoStructureSetup( this.nodeCalculator );       //CS3 - S2 - AND3
            this.CheckStopFlag();
        }
        /// <summary>
        /// Sets up element data first, then the linear element matrices.
        /// </summary>
        private void SetupLinearData()
        {
            this.elementCalculator.doElementSetup();
            this.CheckStopFlag();
            this.elementCalculator.doLinearMatrices();
            this.CheckStopFlag();
        }
        /// <summary>
        /// Assembles the global linear stiffness from the element matrices.
        /// </summary>
        private void AssembleLinearProblem()
        {
            this.structureCalculator.DoAssembleLinearStiffness( this.nodeCalculator );
            this.CheckStopFlag();
        }
        /// <summary>
        /// Reduction for the elasticity solution, with no case name and no eigenvalue pass.
        /// </summary>
        private void ElasticitySolutionReduction()
        {
            this.structureCalculator.DoReduceStiffness( this.nodeCalculator, "", false );
            this.CheckStopFlag();
        }

        /// <summary>
        /// Reduces with the true flag and computes mode shapes whether or not an unstable mode was
        /// found, passing that flag on; the flag is also the return value.
        /// </summary>
        private bool ReductionAndEigenvalues()
        {
            bool hasUnstableMode =this.structureCalculator.DoReduceStiffness( this.nodeCalculator, "", true );
            this.CheckStopFlag();
            this.structureCalculator.DoModeShapes( this.nodeCalculator, this.elementCalculator, this.structureCalculator, hasUnstableMode );
            this.CheckStopFlag();
            return hasUnstableMode;
        }
        #endregion

        public string GenerateAnalysisHistory( DateTime startTime, DateTime endTime )
        {
            TimeSpan elapsedTime = endTime.Subtract( startTime );
            // Elapsed time in seconds, from milliseconds divided by 1000.
            double inSec = elapsedTime.TotalMilliseconds / 1000;
            int numberOfModes = theProject.ModeShapeCases.Count;
            bool wgs = theProject.Criteria.WantGeometricStiffness;
            bool wfo = theProject.FirstOrderResultsRequired;
            double ftol = theProject.Criteria.ForceTolerance;
            double dtol = theProject.Criteria.DisplacementTolerance;
            int movingLoadStepCount = theProject.Criteria.InfluencePointsPerMember;
            bool isNonlinear = this.theModel.HaveNonlinearElements;
            string temp = "";
            // Each enabled kind of result adds a clause ending in "and ".
            if( wfo ) { temp += "First order static analysis results were calculated and "; }
            if( wgs ) { temp += "P-DELTA analysis results were calculated and "; }
            if( numberOfModes > 0 ) { temp += "Mode shape results were calculated and "; }
            if( isNonlinear ) { temp += "Nonlinear results were calculated and "; }
            // Drops the last clause's trailing "and " (4 characters), so "...were calculated and "
            // becomes "...were calculated ".
            temp = temp.Substring( 0, temp.Length - 4 );
            temp += "on ";
            temp += startTime.ToShortDateString();
            temp += " @ ";
            temp += startTime.ToShortTimeString();
            temp += " taking ";
            string buff = String.Format( "{0:f2} secs.", inSec );
            temp += buff;
            // Sections and IDs are separated by "|" characters, and the string ends with " |".
            temp += "|";
            if( numberOfModes > 0 )
            {
                buff = String.Format( "The analysis required {0:D} modes.", numberOfModes );
                temp += buff;
                temp += "|";
            }
            if( theProject.StaticLoadCases.Count > 0 )
            {
                temp += "The following load cases were used in the analysis: ";
                temp += "|";
                foreach( StaticLoadCase lc in theProject.StaticLoadCases )
                {
                    this.NullCheck( lc );
                    temp += lc.ProductID;
                    temp += "|";
                }
            }
            if( theProject.ResponseLoadCases.Count > 0 )
            {
                temp += "The following response cases were used in this analysis: ";
                temp += "|";
                foreach( ResponseLoadCase rlc in this.theProject.ResponseLoadCases )
                {
                    this.NullCheck( rlc );
                    temp += rlc.ProductID;
                    temp += "|";
                }
            }
            if( theProject.TimeHistoryLoadCases.Count > 0 )
            {
                temp += "The following time history cases were used in this analysis: ";
                temp += "|";
                foreach( TimeHistoryLoadCase tlc in this.theProject.TimeHistoryLoadCases )
                {
                    this.NullCheck( tlc );
                    temp += tlc.ProductID;
                    temp += "|";
                }
            }
            if( theProject.HaveMovingLoads )
            {
                temp += "The following moving load cases were used in this analysis: ";
                temp += "|";
                foreach( StaticLoadCase mlc in this.theProject.MovingLoadCases )
                {
                    this.NullCheck( mlc );
                    temp += mlc.ProductID;
                    temp += "|";
                }
                buff = String.Format( "The moving load step count used was {0:d}", movingLoadStepCount );
                temp += buff;
                temp += "|";
            }
            if( theProject.NonlinearLoadCases.Count() > 0 )
            {
                temp += "The following nonlinear load cases were used in this analysis: ";
                temp += "|";
                foreach( StaticLoadCase nlc in this.theProject.NonlinearLoadCases )
                {
                    this.NullCheck( nlc );
                    temp += nlc.ProductID;
                    temp += "|";
                }
                // Tolerances are listed only when nonlinear cases were run, since only those
                // iterate.
                buff = String.Format( "The force and displacement tolerances used were {0:g} {1:g}", ftol, dtol );
                temp += buff;
                temp += "|";
            }
            if( theProject.SuperpositionCases.Count > 0 )
            {
                temp += "The following superposition cases were used in this analysis: ";
                temp += "|";
                foreach( SuperpositionLoadCase spc in this.theProject.SuperpositionCases )
                {
                    this.NullCheck( spc );
                    temp += spc.ProductID;
                    temp += "|";
                }
            }
            temp += " |";
            return temp;
        }
        /// <summary>
        /// Releases the structure calculator's resources; the null-conditional call does nothing
        /// when there is no calculator.
        /// </summary>
        public void CleanUp()
        {
            this.structureCalculator?.CleanUp();
        }

        #region PROPERTIES
        /// <summary>
        /// Iteration is needed for nonlinear elements or when geometric stiffness is wanted.
        /// PerformAnalysis uses this both to size progress and to decide whether NonlinearAnalysis
        /// runs.
        /// </summary>
        public bool RequiresIteration => theModel.HaveNonlinearElements || theProject.Criteria.WantGeometricStiffness;
        public StructuralProject theProject => mProject;

        public StructuralModel theModel => mProject.theModel;

        /// <summary>
        /// Zero-based lookup: an out-of-range index fails the assertion and returns null.
        /// </summary>
        public NodalConstraint NodalConstraint( int index )
        {
            int constraintCount = this.nodeCalculator.NodeConstraints.Count;
            NodalConstraint theConstraint = null;
            Debugging.AssertCondition( constraintCount > 0, "constraintCount not positive" );
            Debugging.AssertCondition( index >= 0 && index < constraintCount, "bad index in NodalConstraint()" );
            if( index >= 0 && index < constraintCount )
            {
                theConstraint = this.nodeCalculator.NodeConstraints[ index ];
            }
            return theConstraint;
        }
        /// <summary>
        /// One-based lookup, unlike NodalConstraint: index 1 returns the first scissor node, and
        /// anything outside 1 to the count returns null.
        /// </summary>
        public ScissorNode ScissorNode( int oneBasedIndex )
        {
            int scissorCount = this.nodeCalculator.ScissorNodes.Count;
            ScissorNode theScissor = null;
            Debugging.AssertCondition( scissorCount > 0, "scissor count not positive" );
            Debugging.AssertCondition( oneBasedIndex >= 1 && oneBasedIndex <= scissorCount, "bad index in ScissorNode()" );
            if( oneBasedIndex >= 1 && oneBasedIndex <= scissorCount )
            {
                theScissor = this.nodeCalculator.ScissorNodes[ oneBasedIndex - 1 ];
            }
            return theScissor;
        }
        public List<IXRARIX.FEA.Engine.NodalConstraint> NodalConstraints => this.nodeCalculator.NodeConstraints;
        public double InfiniteK => structureCalculator.InfiniteK;
        public double SemiInfiniteK => structureCalculator.SemiInfiniteK;
        /// <summary>
        /// The self-weight part of the last load vector, for the self weight of its result case.
        /// </summary>
        public double[] GravityLoadVector => loadCalculator.GravityV();
        #endregion

        #region Validation Methods
        /// <summary>
        /// Validation helpers also poll the stop flag, so each check doubles as a cancellation
        /// point.
        /// </summary>
        private void NullCheck( object o )
        {
            Check.NullCheck( o );
            CheckStopFlag();
        }

        private void ConditionCheck( bool condition )
        {
            Check.ConditionCheck( condition );
            CheckStopFlag();
        }
        #endregion
        #region Stop Flag..
        /// <summary>
        /// Delegates to the project, which decides whether to stop; with no project, nothing
        /// happens.
        /// </summary>
        private void CheckStopFlag()
        {
            if( this.theProject != null )
            {
                this.theProject.CheckStopFlag();
            }
        }
        #endregion
        #region Adaptor Methods
        /// <summary>
        /// Messages and progress events are forwarded unchanged to the project.
        /// </summary>
        public void PutUpMessage( string message )
        {
            this.theProject.PutUpMessage( message );
        }
        public void PutUpMessage( string format, params object[] args )
        {
            this.theProject.PutUpMessage( format, args );
        }
        public void ProgressEvent( string message, double start, double range )
        {
            this.theProject.ProgressEvent( message, start, range );
        }
        public void ProgressEvent( string message, double percent )
        {
            this.theProject.ProgressEvent( message, percent );
        }
        public void PartialProgressEvent( string message, double percentage )
        {
            this.theProject.PartialProgressEvent( message, percentage );
        }
        /// <summary>
        /// Size and start of the current progress slot, read from the project and used to scale
        /// sub-progress.
        /// </summary>
        public double ProgressTaskPercent => this.theProject.ProgressTaskPercent;
        public double ProgressTaskStartPercent => this.theProject.ProgressTaskStartPercent;
        #endregion
        /// <summary>
        /// Loads one equation of a node with diagonal mass times ground acceleration. id gives a
        /// 1-based equation number, used as is by DiagonalMass and minus one for scaledV. A DOF
        /// without an equation is skipped.
        /// </summary>
        private void SetGroundAccelerationLoad( int iNode, int dof, double accel )
        {
            CheckStopFlag();
            int iDOF = this.nodeCalculator.id[ iNode, dof ];
            if( iDOF > 0 ){
                double stf = this.structureCalculator.DiagonalMass( iDOF ) * accel;
                this.loadCalculator.scaledV()[ iDOF - 1 ] = stf;
            }
        }
        #region MEMBERS
        /// <summary>
        /// The project being analyzed; theProject and theModel are read through it.
        /// </summary>
        private StructuralProject mProject;
        /// <summary>
        /// Calculators created in the constructor. They keep the equation numbering, matrices and
        /// vectors that the analysis methods share.
        /// </summary>
        private AnalysisNodeCalculations nodeCalculator;
        private AnalysisElementCalculations elementCalculator;
        private AnalysisStructureCalculations structureCalculator;
        private AnalysisLoadCalculations loadCalculator;
        private AnalysisDisplacementCalculations displacementCalculator;
        /// <summary>
        /// Set by PerformAnalysis when mode shape cases exist and cleared by
        /// PerformElasticitySolution; it gates the modal superposition stage.
        /// </summary>
        private bool mModeShapesAreNeeded = false;
        #endregion
    }
}
