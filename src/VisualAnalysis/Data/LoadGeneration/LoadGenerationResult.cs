/*
 * Holds the outcome of one area load generation run. It is either a failure, which carries a
 * PipelineError and empty load lists, or a success, which carries the generated member and plate
 * loads with their warnings and largest missing value. Status, warnings and log live in
 * LoadGenerationTaskInfo, and the readonly load lists are never replaced after construction.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Loads;

namespace IXRARIX.VisualAnalysis.Data.LoadGeneration
{
	internal class LoadGenerationResult : IPipelineResult
	{
		private readonly IReadOnlyList<AreaMemberLoad> mMemberLoads;
		private readonly IReadOnlyList<AreaPlateLoad> mPlateLoads;
		private readonly LoadGenerationTaskInfo mTaskInfo;

		public LoadGenerationResult(PipelineError error)
		{
			Debugging.AssertObject(error, "error sent to LoadGenerationResult");
			mTaskInfo = new LoadGenerationTaskInfo(error);
			mMemberLoads = ImmutableArray<AreaMemberLoad>.Empty;
			mPlateLoads = ImmutableArray<AreaPlateLoad>.Empty;
		}

		public LoadGenerationResult(ImmutableArray<AreaMemberLoad> memberLoads, ImmutableArray<AreaPlateLoad> plateLoads, 
									  IEnumerable<string> warnings, double maxMissing)
		{
			Debugging.AssertObject(memberLoads, "memberLoads sent to LoadGenerationResult");
			Debugging.AssertObject(plateLoads, "plateLoads sent to LoadGenerationResult");
			mTaskInfo = new LoadGenerationTaskInfo(warnings, maxMissing);
			mMemberLoads = memberLoads;
			mPlateLoads = plateLoads;
		}

		/// <summary>
		/// Backs WithLog by keeping the same load lists and swapping in task info that carries the
		/// log, so the original result stays unchanged.
		/// </summary>
		private LoadGenerationResult(LoadGenerationResult toCopy, PipelineLog log)
		{
			mTaskInfo = (LoadGenerationTaskInfo)toCopy.TaskInfo.WithLog(log);
			mMemberLoads = toCopy.MemberLoads;
			mPlateLoads = toCopy.PlateLoads;
		}

		public IReadOnlyList<AreaMemberLoad> MemberLoads
		{
			get { return mMemberLoads; }
		}

		public IReadOnlyList<AreaPlateLoad> PlateLoads
		{
			get { return mPlateLoads; }
		}

		public LoadGenerationTaskInfo TaskInfo
		{
			get { return mTaskInfo; }
		}

		/// <summary>
		/// The explicit implementation lets pipeline code see the base TaskInfo, while callers of
		/// this class get the LoadGenerationTaskInfo type.
		/// </summary>
		TaskInfo IPipelineResult.TaskInfo
		{
			get { return TaskInfo; }
		}

		IPipelineResult IPipelineResult.WithLog(PipelineLog log)
		{
			return new LoadGenerationResult(this, log);
		}
	}
}
