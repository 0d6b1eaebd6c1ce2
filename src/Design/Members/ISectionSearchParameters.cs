/*
 * Describes a search over candidate sections. Options yields them while reporting progress and
 * honouring cancellation, and With returns parameters carrying a size-constraint override.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace IXRARIX.Design.Members
{
	public interface ISectionSearchParameters
	{
		IEnumerable<ISection> Options(TaskProgress progress, CancellationToken cancel);
		string IsValid();
		void Write(BinaryWriter stream);

		SizeConstraint SizeConstraintOverride { get; }
		ISectionSearchParameters With(SizeConstraint constraint);
	}
}
