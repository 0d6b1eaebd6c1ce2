// Stand-in for RSG.CFS14: the outline of a section as the calculator gives it.
using System.Collections.Generic;

namespace RSG.CFS14
{
	public interface ISimplePoint
	{
		double X { get; }
		double Y { get; }
	}

	/// <summary>A side of an outline: a line when SweepAngle is zero, else an arc about CenterPoint.</summary>
	public interface ISimpleArc2D
	{
		ISimplePoint StartPoint { get; }
		ISimplePoint EndPoint { get; }
		ISimplePoint CenterPoint { get; }
		double SweepAngle { get; }
	}

	public interface ICFSOutline
	{
		IEnumerable<ISimpleArc2D> Sides { get; }
	}

	public interface ICFSShape
	{
		IEnumerable<ICFSOutline> Outlines { get; }
	}
}
