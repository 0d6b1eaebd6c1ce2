namespace IXRARIX.FEA.ShapeAnalysis
{
	/// <summary>
	/// The loads on a cross-section resolved to its principal axes: the bending moments about the
	/// two principal axes and the torque about the shear center.
	/// </summary>
	public class EngineShapeLoad
	{
		public EngineShapeLoad(double momentA, double momentB, double torque)
		{
			MomentA = momentA;
			MomentB = momentB;
			Torque = torque;
		}

		public double MomentA { get; }

		public double MomentB { get; }

		public double Torque { get; }
	}
}
