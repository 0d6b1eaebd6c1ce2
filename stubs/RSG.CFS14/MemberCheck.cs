// Stand-in for RSG.CFS14: the member check's inputs and results.
using System;

namespace RSG.CFS14
{
	/// <summary>The braced flange; LoadCFS passes the project's own code for it.</summary>
	public enum Flange { }

	/// <summary>The design specification; LoadCFS passes the project's own code for it.</summary>
	public enum Specification { }

	[Flags]
	public enum NoteFlags
	{
		None = 0,
		cylindricalTubeExceedsMax = 1,
		widthThicknessExceedsMax = 2,
		DepthExceedsForStiffners = 4,
		stiffnerAngle = 8,
		KLRExceedsMax = 16,
		sheathedColumnFailReq = 32,
		sheathedColumnFastenerAssumption = 64,
		connectorSpacingNotInRange = 128,
		yieldStressMax = 256
	}

	public class MemberParams
	{
		public float Cbx, Cby, Cmx, Cmy, ex, ey, Kf, Kx, Ky, Kt, Lx, Ly, Lt, Lm, MxMax, MyMax, R;
		public Flange BracedFlange;
		public Specification Spec;
		public bool BucklingTheory;
		public bool Pdelta;
	}

	public class SectionForces
	{
		public float Mx, My, P, Vx, Vy;
	}

	public class MemberUnityCheck
	{
		public double P, Vx, Vy, Mx, My, Dx, Dy, MxVy, MyVx, PMxMy1, PMxMy2;
		public NoteFlags Flags;
		public string Trace;
	}
}
