using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
	/// <summary>
	/// The progress that an engineering pipeline shows while it runs its stages.
	/// </summary>
	public interface IPipelineProgress : IEventTaskProgress
	{
	}
}
