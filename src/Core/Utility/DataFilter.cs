/*
 * Base for filters that pair a fixed type name with a shown flag, a show-name flag and a name
 * pattern. Pattern storage and matching are handed to a private NameFilter.
 */
namespace IXRARIX.Core.Utility
{
	public abstract class DataFilter : IDataFilter
	{
		NameFilter mNameFilter;

		protected DataFilter(string typeName)
		{
			mNameFilter = new NameFilter();
			this.FilterType = typeName;
			// Filters start shown, while ShowName starts false.
			this.AreShown = true;
		}

		string m_FilterType;
		public string FilterType
		{
			get { return m_FilterType; }
			private set { m_FilterType = value; }
		}

		bool m_AreShown;
		public bool AreShown
		{
			get { return m_AreShown; }
			set { m_AreShown = value; }
		}
		bool m_ShowName;
		public bool ShowName
		{
			get { return m_ShowName; }
			set { m_ShowName = value; }
		}

		public string NameFilterString
		{
			get { return mNameFilter.FilterString; }
			set { mNameFilter.SetFilter(value); }
		}

		public bool IsNameMatch(string name)
		{
			return mNameFilter.IsMatch(name);
		}
	}
}
