/*
 * Backs a property-grid editor for choosing between a database and a parametric section search and
 * for editing the chosen one. The constructor prepares both kinds of parameters up front, taking
 * the current ones where they match and factory defaults otherwise, so the user can switch
 * SearchType without losing either set. Visible and StringDropDownOptions drive the grid: they
 * show only the properties of the selected search type and supply the combo-box lists. GetResult
 * then returns the parameters of whichever type is selected at that moment.
 */
namespace IXRARIX.Design.Members
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using Core.Utility;
	using Core.Utility.Reflection;
	using Data;
	using Data.Materials;
	using Data.Shapes;
	using Data.Shapes.Parametric;

	/// <summary>
	/// Represents the customizable parameters of a section design search.
	/// </summary>
	public class UISearchParameters : UIObject
	{
		public UISearchParameters(ISection section, Material material, SizeConstraint constraints, ISectionSearchParameters current)
		{
			SearchTypeList = new List<string>()
			{
				"Parametric",
				"Database"
			};

			// Only the set matching the type of current is taken from it; the other set is built
			// from the factory for this section.
			var db = current as DatabaseSearchParameters ?? SearchParametersFactory.InitialDatabase(section, material, constraints);
			var parametric = current as ParametricSearchParameters ?? SearchParametersFactory.InitialParametric(section);
			
			// A null current yields "Database" here, which the check below may still switch.
			SearchType = current is ParametricSearchParameters ? "Parametric" : "Database";
			databaseSearch = new UIDatabaseSearchParameters(db);
			ParametricSearch = new UIParametricSearchParameters(parametric);
			ReturnAll = false;
			DesiredOptions = 5;

			var initial = SearchParametersFactory.Initial(section, material, constraints);

			// With no current parameters, when the default type disagrees with the factory's preferred
			// kind for this section, the type is switched to match that preference.
			if (current == null && IsDatabase() != initial is DatabaseSearchParameters)
			{
				SearchType = IsDatabase() ? "Parametric" : "Database";
			}
		}

		[Category("Design Search")]
		[Description("Select the type of design search you would like perform.")]
		[DisplayName("Search Type")]
		[StringComboBox]
		public string SearchType { get; set; }

		[Category("Design Search")]
		[Description("If yes, information on every considered section will\r\nbe returned. Turn on to find out why a section failed \r\nor wasn't the most optimal.")]
		[DisplayName("Return all shapes?")]
		[BooleanText("Yes", "No")]
		public bool ReturnAll { get; set; }

		[Description("Enter the number of passing shapes to report.")]
		[IntValueRange(1, false)]
		[Category("Design Search")]
		[DisplayName("Number of shapes")]
		public int DesiredOptions { get; set; }
		
		public UIDatabaseSearchParameters DatabaseSearch
		{
			get { return databaseSearch; }
		}

		[Category("Parametric Info")]
		[Description("Parametric Shape Type")]
		[DisplayName("Type")]
		[StringComboBox]
		public string ParametricType
		{
			get { return ParametricShapeManager.DisplayName(ParametricSearch.ParametricType); }
			set
			{
				// Only a real change rebuilds the parameters: the ranges edited for the old shape
				// are replaced with factory defaults for the new one, followed by
				// InvalidateCategories. The value must be a display name that
				// ParametricShapeManager can map back to a type, such as one from
				// ParametricTypeOptions.
				if (!ParametricType.Equals(value))
				{
					var initial = SearchParametersFactory
						.InitialParametric(ParametricShapeManager.ParametricType(value));

					ParametricSearch = new UIParametricSearchParameters(initial);
					InvalidateCategories();
				}
			}
		}

		public UIParametricSearchParameters ParametricSearch
		{
			get { return parametricSearch; }
			private set { parametricSearch = value; }
		}

		[Category("Parametric Info")]
		[DialogControl]
		[DisplayName("Dimensions")]
		[Description("See the definitions of the shape dimensions.")]
		public string ParametricDefinitions
		{
			// Always the fixed text "Definitions"; the property holds no data of its own.
			get { return "Definitions"; }
		}

		public ISectionSearchParameters GetResult()
		{
			// Only the selected type's parameters are returned; edits made to the other set are
			// dropped.
			if (IsDatabase())
			{
				return DatabaseSearch.Result();
			}

			return ParametricSearch.Result();
		}

		/// <summary>
		/// Indicates if we should use the multi-category database search.
		/// </summary>
		public bool HasMultipleCategories()
		{
			return IsDatabase() && DatabaseSearch.CategoryCount > 1;
		}

		public override bool Visible(string propertyName, string categoryName)
		{
			// Property names are matched as plain strings, so renaming these properties requires
			// updating these comparisons too.
			if (propertyName.Equals("DatabaseSearch"))
			{
				return IsDatabase();
			}
			else if (propertyName.Equals("ParametricType") || propertyName.Equals("ParametricSearch") || propertyName.Equals("ParametricDefinitions"))
			{
				return !IsDatabase();
			}
			else if (propertyName == nameof(DesiredOptions))
			{
				// The count is hidden while ReturnAll is on.
				return !ReturnAll;
			}

			return base.Visible(propertyName, categoryName);
		}

		public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
		{
			if (propertyName.Equals("ParametricType"))
			{
				return ParametricTypeOptions();
			}
			else if (propertyName.Equals("SearchType"))
			{
				return SearchTypeList;
			}

			return base.StringDropDownOptions(propertyName);
		}

		public bool IsDatabase()
		{
			// Any value other than exactly "Database" is treated as a parametric search.
			return SearchType == "Database";
		}

		private List<string> ParametricTypeOptions()
		{
			// The ten shape types are mapped to display names and sorted alphabetically, and the
			// list is rebuilt on each call.
			return MoreLinq.Enumerate(
					typeof(IssoyShape),
					typeof(ZeeShape),
					typeof(TaperedCShape),
					typeof(CoolCShape),
					typeof(BBeamShape),
					typeof(BBoxShape),
					typeof(BeamShape),
					typeof(BoxShape),
					typeof(HSSShape),
					typeof(BiSymmetricTapered)
				).Select(type => ParametricShapeManager.DisplayName(type))
				.OrderBy(n => n)
				.ToList();
		}


		/// <summary>
		/// databaseSearch stays the same object for this instance's lifetime, while
		/// parametricSearch is replaced whenever ParametricType changes.
		/// </summary>
		private readonly UIDatabaseSearchParameters databaseSearch;
		private UIParametricSearchParameters parametricSearch;
		private List<string> SearchTypeList;
	}
}
