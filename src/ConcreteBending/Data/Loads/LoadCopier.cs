/*
 * Carries a Factor, starting at 1.0, for derived copiers; the setter simply stores any changed
 * value.
 */
namespace IXRARIX.ConcreteBending.Data.Loads
{
	/// <summary>
	/// Utility for copying loads.
	/// </summary>
	public class LoadCopier
	{
		#region Fields

		private double mFactor;

		#endregion Fields


		public LoadCopier()
		{
			mFactor = 1.0;
		}

		#region Properties

		public double Factor
		{
			get
			{
				return mFactor;
			}
			set
			{
				if (mFactor != value)
				{
					mFactor = value;
				}
			}
		}
		#endregion Properties
	}
}
