namespace IXRARIX.Data.Preferences
{
	public interface IPreferenceStorage
	{
		/// <summary>
		/// Opens the storage medium
		/// </summary>
		/// <param name="readData">If true, read existing data, or create the storage medium.
		/// If false, always create fresh storage.</param>
		bool Open(bool readData);
		/// <summary>
		/// Each PushCategory must be paired with a PopCategory so that names resolve in the right
		/// scope.
		/// </summary>
		void PushCategory(string categoryName);
		void PopCategory();
		void SavePreference(string name, string value);
		/// <summary>
		/// Reads a value under the category currently pushed.
		/// </summary>
		string LoadPreference(string name);
		void Close();
	}
}
