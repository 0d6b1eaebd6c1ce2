/*
 * Defines column reinforcement through get-only properties, so the With methods and ToMetric and
 * ToImperial are the only way this interface offers to get changed or converted reinforcement,
 * each returning an IColumnReinforcement. It also covers main bar and confinement data, validation
 * messages and binary writing.
 */
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members.Concrete
{
	public enum ConfinementReinfType { Ties, Spiral, Other }

	public interface IColumnReinforcement : System.IEquatable<IColumnReinforcement>
	{
		RebarSize BarSize { get; }
		int TotalBarCount { get; }
		double MainFy { get; }

		RebarSize ConfinementSize { get; }
		double ConfinementSpacing { get; }
		double ConfinementFy { get; } 
		bool IsConfinementSpiral { get; }

		IColumnReinforcement WithBarSize(RebarSize barSize);
		IColumnReinforcement WithMainFy(double Fy);
		IColumnReinforcement WithConfinementSize(RebarSize barSize);
		IColumnReinforcement WithConfinementSpacing(double spacing);
		IColumnReinforcement WithConfinementFy(double Fy);

		IColumnReinforcement ToMetric();
		IColumnReinforcement ToImperial();

		string Error();

		string ShapePatternError(ISection section);

		void Write(BinaryWriter stream);
	}
}
