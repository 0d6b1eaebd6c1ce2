/*
 * Abstract base for report tables tied to one structural member. It exposes that member and makes
 * subclasses decide whether another table duplicates them.
 */
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal abstract class BaseSingleMemberPlanCheck : VAReportTable
	{
		private readonly IXRARIX.VisualAnalysis.Data.Structure.Member mMember;

		public IXRARIX.VisualAnalysis.Data.Structure.Member Member
		{
			get
			{
				return mMember;
			}
		}

		public abstract bool AreSame(BaseSingleMemberPlanCheck table);
	}
}
