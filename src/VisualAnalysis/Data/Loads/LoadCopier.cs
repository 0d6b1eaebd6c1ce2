namespace IXRARIX.VisualAnalysis.Data.Loads
{
	/// <summary>
	/// This class will allow copying of load data to slave load cases provided a scale factor.
	/// </summary>
	public class LoadCopier
	{
		double mFactor;

		public LoadCopier()
		{
			// A factor of 1 copies loads at their original size.
			mFactor = 1;
		}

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
	}
}
