/*
 * Declares application-wide preference objects as static fields, then groups them with preferences
 * owned by other classes (reports, model naming, colors, grids, concrete design) into named
 * categories when an instance is built. The constructor hands the product name and major version
 * to the UserPreferences base, and InitializeCategories then creates eight categories in a fixed
 * order, each filled by its own Setup method. The static fields belong to the type rather than to
 * an instance, so other code can read their current values, as GraphicSizes does, without holding
 * a Preferences object. Of the eight categories, only Colors is sorted after it is filled.
 */
using System;

using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Annotations;
using IXRARIX.Data.Grids;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Design.Members;

namespace IXRARIX.ConcreteBending.Data
{
	/// <summary>
	/// User preferences.
	/// </summary>
	///
	public class Preferences : UserPreferences
	{
		#region Enums ---------------------------------------------------------------------------------------------------
		///
		/// <value>Sizes of user interface windows.</value>
		///
		public enum Sizes { Small, Normal, Large }

		#endregion

		#region Properties ----------------------------------------------------------------------------------------------


		#region Fonts ---------------------------------------------------------------------------------------------------

		///
		/// <value>Font for labels in graphical views.</value>
		///
		public static readonly FontPreference GraphicLabelFont =
		new FontPreference("Graphic Labels", new IXRARIXFont("Arial", 10, IXRARIXFontStyle.Regular), false);

		///
		/// <value>Font for titles of graph plots.</value>
		///
		public static readonly FontPreference PlotTitleFont =
		new FontPreference("Plot Titles", new IXRARIXFont("Arial", 16, IXRARIXFontStyle.Regular), false);

		///
		/// <value>Font for titles of graph plots.</value>
		///
		public static readonly FontPreference PlotGraphTitleFont =
		new FontPreference("Plot Graph Titles", new IXRARIXFont("Arial", 12, IXRARIXFontStyle.Bold), false);

		///
		/// <value>Font for data labels of graph plots.</value>
		///
		public static readonly FontPreference PlotDataFont =
		new FontPreference("Plot Data", new IXRARIXFont("Arial", 10, IXRARIXFontStyle.Regular), false);

		///
		/// <value>Font for graphic titles.</value>
		///
		public static readonly FontPreference GraphicTitleFont =
		new FontPreference("Graphic Titles", new IXRARIXFont("Arial", 12, IXRARIXFontStyle.Bold), false);

		/// <summary>
		/// The option list is built from the names of the Sizes enum, so an option index lines up
		/// with an enum value: the default index 1 is Normal. GraphicSizes casts CurrentOption
		/// straight back to Sizes, so reordering or inserting enum members changes which size an
		/// existing index stands for.
		/// </summary>
		public static readonly OptionPreference DefaultGraphicSizes =
		new OptionPreference("Graphic Sizes", 1, Enum.GetNames(typeof(Sizes)));

		///
		/// <value>Sizes used on object drawing.</value>
		///
		public static Sizes GraphicSizes { get { return (Sizes)DefaultGraphicSizes.CurrentOption; } }

		#endregion

		#region Graphic View --------------------------------------------------------------------------------------------

		///
		/// <value>Minimum mouse movements for rotation, pan, and zoom operations.</value>
		///
		public static readonly PhysicalPreference GraphicRotationAngle = new PhysicalPreference("Rotation Nudge Angle",
				0.17453293,
				ETUnit.ANGLE_UNIT, 0.017453293,
				0.78539816, -1);

		///
		/// <value>Screen displacement factor for pan operations.</value>
		///
		public static readonly PhysicalPreference GraphicPanPercentage =
				new PhysicalPreference("Pan Percentage", 0.1, ETUnit.UNITLESS_UNIT,
				0.01, 0.5, -1);

		///
		/// <value>Screen scale factor for zoom operations.</value>
		///
		public static readonly PhysicalPreference GraphicZoomFactor =
				new PhysicalPreference("Zoom Factor", 1.2, ETUnit.UNITLESS_UNIT, 1.01, 2.0, -1);

		#endregion

		#region System / General ----------------------------------------------------------------------------------------

		///
		/// <value>Whether to use a picture view mode when displaying graphic views.</value>
		///
		public static readonly BoolPreference ShowPictureView =
			  new BoolPreference("Picture view mode", true, BoolPreference.Display.YesNo, null);

		///
		/// <value>Whether to show the start-up screen when the program starts.</value>
		///
		public static readonly BoolPreference ShowStartupScreen =
				new BoolPreference("Show Startup Screen", true, BoolPreference.Display.YesNo, null);

		///
		/// <value>Whether to show progress of actions processed in the background.</value>
		///
		public static readonly BoolPreference ShowBackgroundProgress =
				new BoolPreference("Show Background Progress", false, BoolPreference.Display.YesNo, null);

		/// <summary>
		/// Integer preference created with 1, 0 and 10 after its name. The help text attached in
		/// SetupGraphicPreferences says that 0 turns the snap feature off in the filter settings.
		/// </summary>
		public static readonly IntPreference DefaultSnapPoints =
				 new IntPreference("Default Snap Points", 1, 0, 10);

		#endregion
		#endregion

		#region Initialization ------------------------------------------------------------------------------------------

		/// <summary>
		/// The third base argument is always the fixed string "Preferences", while product name and
		/// major version pass straight through. Categories are built before the constructor
		/// returns, so a new instance already holds its full category layout.
		/// </summary>
		public Preferences(String productName, String majorVersion) : base(productName, majorVersion, "Preferences")
		{
			// This runs after the base constructor has finished, so the AddCategory calls inside
			// it are made on a fully constructed base.
			InitializeCategories();
		}

		///
		/// <summary>
		/// Called in the constructor.
		/// Puts all preferences into categories.
		/// </summary>
		///
		private void InitializeCategories()
		{
			// The variable is reused for each category in turn; its initial null is overwritten
			// before it is ever read.
			IXRARIX.Data.Preferences.IPreferenceCategory category = null;

			// Each AddCategory result goes straight to its Setup method, so a category is filled
			// as soon as it is created, in the order Project, Data, Fonts, Reports, Design,
			// Concrete, Graphics, Colors.
			category = AddCategory("Project");
			SetupProjectPreferences(category);

			category = AddCategory("Data");
			SetupDataPreferences(category);

			category = AddCategory("Fonts");
			SetupFontPreferences(category);

			category = AddCategory("Reports");
			SetupReportPreferences(category);

			category = AddCategory("Design");
			SetupDesignPreferences(category);

			category = AddCategory("Concrete");
			SetupConcretePreferences(category);

			category = AddCategory("Graphics");
			SetupGraphicPreferences(category);

			category = AddCategory("Colors");
			SetupColorPreferences(category);
		}

		private void SetupProjectPreferences(IPreferenceCategory p)
		{
			// Mixes preferences owned by HistoryFiles and UIObject with the startup screen and
			// background progress flags declared in this class.
			p.AddPreference(HistoryFiles.HistoryFileCount);
			p.AddPreference(ShowStartupScreen);
			p.AddPreference(UIObject.TreatEnterAsTab);
			p.AddPreference(ShowBackgroundProgress);
		}

		private void SetupDataPreferences(IPreferenceCategory d)
		{
			// Every entry comes from Model; each orientation-based naming flag for beams and line
			// supports is followed by its name prefix. Areas have only a prefix.
			d.AddPreference(Model.NameBeamsByOrientation);
			d.AddPreference(Model.DefaultBeamNamePrefix);
			d.AddPreference(Model.NameLineSupportsByOrientation);
			d.AddPreference(Model.DefaultLineSupportNamePrefix);
			d.AddPreference(Model.DefaultAreaNamePrefix);
		}

		private void SetupFontPreferences(IPreferenceCategory f)
		{
			// Interleaves this class's graphic fonts, the report fonts from BaseTextReport and
			// this class's plot fonts. Unlike Colors, this category is not sorted afterwards.
			f.AddPreference(Preferences.GraphicTitleFont);
			f.AddPreference(Preferences.GraphicLabelFont);
			f.AddPreference(BaseTextReport.PageTitleFont);
			f.AddPreference(BaseTextReport.TableTitleFont);
			f.AddPreference(BaseTextReport.TableTextFont);
			f.AddPreference(BaseTextReport.ExtremesFont);
			f.AddPreference(BaseTextReport.HeaderFont);
			f.AddPreference(BaseTextReport.FooterFont);
			f.AddPreference(Preferences.PlotTitleFont);
			f.AddPreference(Preferences.PlotGraphTitleFont);
			f.AddPreference(Preferences.PlotDataFont);
		}

		private void SetupGraphicPreferences(IPreferenceCategory g)
		{
			// The same static field as DefaultGraphicSizes above; the Preferences qualifier
			// changes nothing.
			g.AddPreference(Preferences.DefaultGraphicSizes);
			g.AddPreference(ShowPictureView);
			g.AddPreference(GraphicRotationAngle);
			g.AddPreference(GraphicPanPercentage);
			g.AddPreference(GraphicZoomFactor);
			// The optional second argument carries help text for the preference; the embedded \r\n
			// splits it into separate lines.
			g.AddPreference(DefaultSnapPoints, "Helps you sketch members to 1/4, or 1/10 points, for example. \r\nSet to 0 to disable the feature in the filter settings.");
			// GraphicPrintResolution is declared on the UserPreferences base but is only placed in
			// a category here.
			g.AddPreference(UserPreferences.GraphicPrintResolution,
					"Set the DPI (dots per inch) precision to be used when displaying\r\n" +
					"graphics views on your printer or when placing graphics information\r\n" +
					"on the clipboard.");
		}

		private void SetupReportPreferences(IPreferenceCategory r)
		{
			// Combines table settings from ReportTable with page layout, custom image and column
			// justification settings from BaseTextReport.
			r.AddPreference(ReportTable.DefaultMemberOffsetsCount);
			r.AddPreference(BaseTextReport.CustomImageFilePath);
			r.AddPreference(BaseTextReport.CustomImageAlignment);
			// The help text says that reports longer than this page count trigger a warning and
			// are truncated.
			r.AddPreference(ReportTable.DefaultMaximumPageCount,
				"The number of pages allowed in a report before a warning and truncation occurs.");
			r.AddPreference(BaseTextReport.HeaderHeight);
			r.AddPreference(BaseTextReport.ColumnJustificationText);
			r.AddPreference(BaseTextReport.ColumnJustificationPhysical);
		}

		private void SetupDesignPreferences(IPreferenceCategory des)
		{
			// The only design entry. Its help text describes a unity limit that lets a check pass
			// with slight overstress before it is flagged as a failure.
			des.AddPreference(DesignParameters.DefaultUnitySuccessLimit,
				"Allow some slight 'overstress' on design checks before flagging as failure.");
		}

		private void SetupConcretePreferences(IPreferenceCategory c)
		{
			// The default Fy comes from ConcreteParameters, while the cover and bar layer defaults
			// come from SlabReinforcement.
			c.AddPreference(ConcreteParameters.DefaultFy);
			c.AddPreference(SlabReinforcement.DefaultTopCover);
			c.AddPreference(SlabReinforcement.DefaultBottomCover);
			c.AddPreference(SlabReinforcement.DefaultBarLayers);
		}

		private void SetupColorPreferences(IPreferenceCategory c)
		{
			// Most entries come from ProgramColors; the grid highlight and grid line colors come
			// from GridManager.
			c.AddPreference(ProgramColors.WindowBackgroundPreference);
			c.AddPreference(ProgramColors.AxisXColorPreference);
			c.AddPreference(ProgramColors.AxisYColorPreference);
			c.AddPreference(ProgramColors.AxisZColorPreference);
			c.AddPreference(ProgramColors.SelectedMaterialColorPreference);
			c.AddPreference(ProgramColors.HighlightedColorPreference);
			c.AddPreference(GridManager.GridHighlightColorPreference);
			c.AddPreference(GridManager.GridLineColorPreference);
			c.AddPreference(ProgramColors.AreaHoleColorPreference);
			c.AddPreference(ProgramColors.PointSupportColorPreference);
			c.AddPreference(ProgramColors.LoadPointColorPreference);
			c.AddPreference(ProgramColors.ColumnLineColorPreference);
			c.AddPreference(ProgramColors.ConcreteBoundaryColorPreference);
			c.AddPreference(ProgramColors.BeamColor);
			c.AddPreference(ProgramColors.BeamWallIntersectionColor);
			c.AddPreference(ProgramColors.MeshedPlateColorPreference);
			c.AddPreference(ProgramColors.MeshedSupportColorPreference);
			c.AddPreference(ProgramColors.LineSupport);
			c.AddPreference(ProgramColors.VertexColorPreference);
			c.AddPreference(ProgramColors.AreaLoadColorPreference);
			c.AddPreference(ProgramColors.GeneratedLoadColorPreference);
			c.AddPreference(ProgramColors.FullBoundaryLoadColorPreference);
			c.AddPreference(ProgramColors.MemberLoadColorPreference);
			c.AddPreference(ProgramColors.MemberLoadSelectionColorPreference);
			c.AddPreference(ProgramColors.LoadPointLoadColorPreference);
			c.AddPreference(ProgramColors.NodalReactionColorPreference);
			c.AddPreference(ProgramColors.TableHeaderBackgroundColorPreference);
			c.AddPreference(ProgramColors.ExtremeValueColorPreference);
			c.AddPreference(ProgramColors.ColumnMaximumBackgroundColorPreference);
			c.AddPreference(ProgramColors.ColumnMinimumBackgroundColorPreference);

			// Sort is called after every color has been added, so the order of the calls above
			// does not set the final order of this category. No other category is sorted.
			c.Sort();
		}

		#endregion
	}
}
