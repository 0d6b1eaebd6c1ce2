namespace IXRARIX.FEA.LoadGeneration
{
	/// <summary>
	/// The project criteria handed to area loads when they compute their magnitudes; each load
	/// casts it to the criteria type of its own program.
	/// </summary>
	public interface ILoadCriteria
	{
	}
}
