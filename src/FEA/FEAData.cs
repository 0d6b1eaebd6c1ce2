using System.Threading;

namespace IXRARIX.FEA
{
	/// <summary>
	/// Base of every FEA model and load object: a name (ProductID) and an ID that is unique among
	/// all FEA objects of the process, so that callers can key one map by the IDs of nodes,
	/// springs, plates and load cases together.
	/// </summary>
	public abstract class FEAData
	{
		private static int sLastID;
		private readonly int mID;

		protected FEAData(string productID)
		{
			mID = Interlocked.Increment(ref sLastID);
			ProductID = productID;
		}

		public int ID
		{
			get { return mID; }
		}

		public string ProductID { get; set; }

		public override string ToString()
		{
			return ProductID;
		}
	}
}
