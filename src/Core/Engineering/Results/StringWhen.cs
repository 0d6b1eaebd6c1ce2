namespace IXRARIX.Core.Engineering.Results
{
	/// <summary>
	/// A result's "when" that is only a label, such as the name of a load case.
	/// </summary>
	public class StringWhen : IWhen
	{
		public static readonly StringWhen Unknown = new StringWhen("Unknown");

		private readonly string mText;

		public StringWhen(string text)
		{
			mText = text ?? string.Empty;
		}

		public override string ToString()
		{
			return mText;
		}
	}
}
