using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
	/// <summary>
	/// The results of a member that the analysis split into segments, as one member result: the
	/// segments' locations follow each other along the member, each offset by the lengths of the
	/// segments before it.
	/// </summary>
	public sealed class CombinedMemberResult : IMemberResult
	{
		private readonly IReadOnlyList<IMemberResult> mParts;
		private readonly IReadOnlyList<double> mStarts;
		private readonly ILine3D mLocation;
		private readonly string mName;

		/// <param name="parts">the segments' results, in order from the member's start</param>
		public CombinedMemberResult(IEnumerable<IMemberResult> parts, ILine3D location, string name)
		{
			Debugging.AssertObject(parts, "parts sent to CombinedMemberResult");
			mParts = parts.ToList();
			var starts = new List<double>();
			double start = 0;
			foreach (var part in mParts)
			{
				starts.Add(start);
				start += part.Length;
			}
			mStarts = starts;
			mLocation = location;
			mName = name;
		}

		public string MemberName => mName;
		public ILine3D UndisplacedLocation => mLocation;
		public double Length => mParts.Sum(p => p.Length);
		public int Locations => mParts.Sum(p => p.Locations);

		public double Offset(int location)
		{
			int part = Find(location, out int local);
			return mStarts[part] + mParts[part].Offset(local);
		}

		public double this[MemberDisplacement type, int location] => Part(location, out int local)[type, local];
		public double this[MemberForce type, int location] => Part(location, out int local)[type, local];
		public double this[MemberStress type, int location] => Part(location, out int local)[type, local];

		public IWhen When(MemberDisplacement type, int location) => Part(location, out int local).When(type, local);
		public IWhen When(MemberForce type, int location) => Part(location, out int local).When(type, local);
		public IWhen When(MemberStress type, int location) => Part(location, out int local).When(type, local);

		private IMemberResult Part(int location, out int local)
		{
			return mParts[Find(location, out local)];
		}

		// The segment holding the location, and the location's index within it.
		private int Find(int location, out int local)
		{
			local = location;
			for (int i = 0; i < mParts.Count; i++)
			{
				if (local < mParts[i].Locations)
					return i;
				local -= mParts[i].Locations;
			}
			throw new IXRARIXException("Location " + location + " is past the end of the combined member result.");
		}
	}
}
