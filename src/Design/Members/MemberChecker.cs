using System.Threading;
using IXRARIX.Design.Members.CFS;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.Generic;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Members.Steel;
using IXRARIX.Design.Members.Wood;

namespace IXRARIX.Design.Members
{
	/// <summary>
	/// Checks a member with the check process that its design parameters call for.
	/// </summary>
	public static class MemberChecker
	{
		/// <summary>
		/// A process that cannot be built, e.g. for a section or material the parameters cannot
		/// design, gives a member check that carries the reason as its error.
		/// </summary>
		public static MemberCheck Check(DesignMember member, DesignParameters parameters, CancellationToken cancel)
		{
			string error;
			IDesignProcess process;
			switch (parameters)
			{
				case SteelParameters steel:
					process = SteelCheckProcess.TryConstruct(member, steel, cancel, out error);
					break;
				case WoodParameters wood:
					process = WoodCheckProcess.TryConstruct(member, wood, cancel, out error);
					break;
				case CFSParameters cfs:
					process = CFSCheckProcess.TryConstruct(member, cfs, cancel, out error);
					break;
				case GenericParameters generic:
					process = GenericCheckProcess.TryConstruct(member, generic, cancel, out error);
					break;
				case ConcreteBeamParameters beam:
					process = ConcreteBeamCheckProcess.TryConstruct(member, beam, cancel, out error);
					break;
				case ConcreteColumnParameters column:
					process = ConcreteColumnCheckProcess.TryConstruct(member, column, cancel, out error);
					break;
				default:
					return new MemberCheck(member.ID, "No design check for " + parameters.GetType().Name + ".");
			}
			return process?.CalculateUnity() ?? new MemberCheck(member.ID, error);
		}
	}
}
