/*
 * Wraps a FromScratchPipeline for a project so that it starts only on request. Progress, the
 * Assume...Done calls and the On...Change notifications pass straight to the inner pipeline.
 * RestartValidationChecks and the StartAt methods have empty bodies. ExplicitStart is the only
 * member here that begins a run, starting from the beginning of the inner pipeline.
 */
using System;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
    internal class ExplicitStartPipeline : IEngineeringPipeline
    {
        public ExplicitStartPipeline(VAProject proj)
        {
            mPipeline = new FromScratchPipeline(proj);
        }
        readonly FromScratchPipeline mPipeline;

        public IPipelineProgress Progress
        {
            get { return mPipeline.Progress; }
        }

        public void AssumeAnalysisDone()
        {
            mPipeline.AssumeAnalysisDone();
        }

        public void AssumeChecksDone()
        {
            mPipeline.AssumeChecksDone();
        }

        public void AssumeDesignDone()
        {
            mPipeline.AssumeDesignDone();
        }

        public void OnAllLevelChange()
        {
            mPipeline.OnAllLevelChange();
        }

        public void OnDesignLevelChange()
        {
            mPipeline.OnDesignLevelChange();
        }

        public void OnLoadLevelChange()
        {
            mPipeline.OnLoadLevelChange();
        }

        public void OnModelChange()
        {
            mPipeline.OnModelChange();
        }

        public void RestartValidationChecks()
        {
        }

        public void StartAtBegining()
        {
        }

        public void StartAtDesign()
        {
        }

        public void StartAtLoads()
        {
        }

        public void StartAtMesh()
        {
        }

        /// <summary>
        /// Calls the inner pipeline's StartAtBegining, which this class's own StartAtBegining does
        /// not do.
        /// </summary>
        public void ExplicitStart()
        {
            mPipeline.StartAtBegining();
        }
    }
}
