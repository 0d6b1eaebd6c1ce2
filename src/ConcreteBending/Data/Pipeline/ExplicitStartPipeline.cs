/*
 * Wraps a DoublePipeline so that processing starts only when ExplicitStart is called. Every
 * project change event funnels into the wrapped pipeline's OnAllLevelChange. The StartAt methods
 * do nothing, so the caller decides when the model stage begins.
 */
using Ab3d.Visuals;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Data.Pipeline.DoublePipeline;
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Pipeline
{
    class ExplicitStartPipeline : IEngineeringPipeline
    {
        private readonly DoublePipeline.DoublePipeline mPipeline;

        public ExplicitStartPipeline(Project proj)
        {
            mPipeline = new DoublePipeline.DoublePipeline(proj);
        } // constructor

        public IEventTaskProgress Progress => mPipeline.Progress;

        public void AssumeAnalysisDone() => mPipeline.AssumeAnalysisDone();
        public void AssumeDesignDone() => mPipeline.AssumeDesignDone();


        #region Events from Project

        public void OnAllLevelChange()
        {
            mPipeline.OnAllLevelChange();
        }

        /// <summary>
        /// Design, load and model changes are all treated as a change at every level.
        /// </summary>
        public void OnDesignLevelChange()
        {
            OnAllLevelChange();
        }

        public void OnLoadLevelChange()
        {
            OnAllLevelChange();
        }

        public void OnModelChange()
        {
            OnAllLevelChange();
        }

        public void RestartValidationChecks()
        {
            // do nothing
        }

        #endregion


        /// <summary>
        /// Left empty so the project cannot start the pipeline by itself; in this class
        /// ExplicitStart is the only call that starts it.
        /// </summary>
        public void StartAtModel() { /* Not allowed */ }
        public void StartAtLoads() { }
        public void StartAtDesign() { }

        public void ExplicitStart()
        {
            mPipeline.StartAtModel();
        }

    } // class
} // namespace
