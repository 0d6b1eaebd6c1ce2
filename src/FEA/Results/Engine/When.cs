using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.FEA.Results.Engine
{
	/// <summary>
	/// One time of a time-history load case.
	/// </summary>
	public class TimeHistoryWhen : IWhen
	{
		private readonly string mCaseName;
		private readonly double mTime;

		public TimeHistoryWhen(string caseName, double time)
		{
			mCaseName = caseName;
			mTime = time;
		}

		public string CaseName => mCaseName;

		public double Time => mTime;

		public override string ToString()
		{
			return string.Format("{0} @ {1:g5} sec", mCaseName, mTime);
		}
	}

	/// <summary>
	/// One step of a truck moving across a moving-load case: the case, the step, and the member
	/// and offset of the truck's lead axle, told by the location format.
	/// </summary>
	public class MovingLoadWhen : IWhen
	{
		private readonly int mCaseID;
		private readonly string mCaseName;
		private readonly int mTimeStep;
		private readonly string mMemberName;
		private readonly double mOffset;
		private readonly string mLocationFormat;

		public MovingLoadWhen(int caseID, string caseName, int timeStep, string memberName, double offset, string locationFormat)
		{
			mCaseID = caseID;
			mCaseName = caseName;
			mTimeStep = timeStep;
			mMemberName = memberName;
			mOffset = offset;
			mLocationFormat = locationFormat;
		}

		public int CaseID => mCaseID;

		public string CaseName => mCaseName;

		public int TimeStep => mTimeStep;

		public string MemberName => mMemberName;

		public double Offset => mOffset;

		public override string ToString()
		{
			return mCaseName + ": " + string.Format(mLocationFormat, mMemberName, mOffset.ToString("g5"));
		}
	}
}
