namespace IXRARIX.Core.Utility
{
	/// <summary>
	/// Debugging checks in the form value.AssertObject("...").
	/// </summary>
	public static class DebuggingExtensions
	{
		public static void AssertObject(this object o, string failMsg)
		{
			Debugging.AssertObject(o, failMsg);
		}

		public static void AssertCondition(this bool condition, string failMsg)
		{
			Debugging.AssertCondition(condition, failMsg);
		}
	}
}
