using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Meshing;
namespace IXRARIX.VisualAnalysis.Data
{
	public partial class VAProject : IReadOnlyVAProject, IProjectData, IProject<Change>, IProject
	{
	}
}
