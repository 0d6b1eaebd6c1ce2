/*
 * Builds the program's preference catalogue. The constructor hands the product name and version to
 * the base class, then fills named categories in a fixed sequence. Each Setup method creates one
 * category through AddCategory and registers preference items on it, usually with a descriptive
 * string. Most items are static fields owned by model, report or design classes. The graphics and
 * view items are static readonly fields declared here, with their defaults and limits. Because
 * those fields are static, every instance of this class registers the same preference objects, and
 * the GraphicSizes property reads its value back from one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Annotations;
using IXRARIX.Data.Grids;
using IXRARIX.Data.Load;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Report;
using IXRARIX.Data.UI;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Aluminum;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.KFactors;
using IXRARIX.Design.Members.Steel;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data
{
  /// <summary>
  /// All categories are built from the constructor, so there is no separate setup call for callers
  /// to make once an instance exists.
  /// </summary>
  public class VAPreferences : UserPreferences
  {
    /// <summary>
    /// The third base argument, "Preferences", is the same for every instance; only the product
    /// name and major version vary.
    /// </summary>
    public VAPreferences(string productName, string majorVersion) 
      : base(productName, majorVersion, "Preferences") 
    {
      // The base constructor has finished before this line runs, so AddCategory and the other
      // inherited members are ready to use.
      InitializeCategories();
    }

    /// <summary>
    /// Categories are added in the order of these calls, each under the literal name passed in. A
    /// new category needs its own Setup method and a call here.
    /// </summary>
    private void InitializeCategories()
    {
      SetupProjectPreferences("Project");
      
      SetupDataPreferences("Data");

      SetupFontPreferences("Fonts");

      SetupReportPreferences("Reports");

      SetupGraphicPreferences("Graphics");

      SetupColorPreferences("Default Colors");

      SetupNamedColorPreferences("Named Colors");

      SetupFilterPreferences("Filters");

      SetupDesignPreferences("Design");

      SetupDeflectionPreferences("Deflections");

      SetupSteelPreferences("Steel");

      SetupConcretePreferences("Concrete");

      SetupAluminumPreferences("Aluminum");
    }

    /// <summary>
    /// Project-level defaults gathered from several owners (VACriteria, VAModel, HistoryFiles,
    /// UIObject, GridManager, PrePopulatedGrids), plus two fields declared in this class.
    /// </summary>
    private void SetupProjectPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);

      category.AddPreference(VACriteria.DefaultVerticalAxis,
        "Determines self-weight direction and affects load combination generation. " +
        "VA prefers 'Y', some CAD systems prefer 'Z'.");
      // Unlike its neighbours, DefaultNorthAxis is declared further down in this class; it is
      // added here without descriptive text.
      category.AddPreference(DefaultNorthAxis);
      category.AddPreference(VACriteria.DefaultAnalysisMethod);

      category.AddPreference(VACriteria.DefaultPerformModalAnalysis,
        "Enable or disable automatically calculated mode shape analysis.");
      // The text refers to "the above option", so this item must stay directly after
      // DefaultPerformModalAnalysis.
      category.AddPreference(VACriteria.DefaultModeShapes,
        "Maximum number of automatically calculated mode shapes. Ignored if above option is off.");

      category.AddPreference(VAModel.DefaultGenerateAreaSides);
      category.AddPreference(VACriteria.DefaultEnableConnection,
        "Turn connection design on or off by default for new projects.");

      category.AddPreference(HistoryFiles.HistoryFileCount,
        "How many once-per-day backups should VA keep? Files are in Tools | Custom Data, in the History Files folder.");

      category.AddPreference(UIObject.TreatEnterAsTab,
        "In the Modify tab, 'Enter' can simply accept changes or also advance like a 'Tab' to the next row.");
      category.AddPreference(OpenLastProject,
        "On startup, open the most recently saved project.");
      
      category.AddPreference(GridManager.ShowDefaultGrid,
        "For new projects, show or hide the drawing grid.");
      
      // The three spacing items and the three division items follow the X, Y, Z order for the
      // default grid.
      category.AddPreference(PrePopulatedGrids.DefaultXSpacing,
        "Sets the grid line spacing in the X-direction for the Default Grid.");
      category.AddPreference(PrePopulatedGrids.DefaultYSpacing,
        "Sets the grid line spacing in the Y-direction for the Default Grid.");
      category.AddPreference(PrePopulatedGrids.DefaultZSpacing,
        "Sets the grid line spacing in the Z-direction for the Default Grid.");

      category.AddPreference(PrePopulatedGrids.DefaultXDivisions,
        "Sets the number of grid line divisions in the X-direction for the Default Grid.");
      category.AddPreference(PrePopulatedGrids.DefaultYDivisions,
        "Sets the number of grid line divisions in the Y-direction for the Default Grid.");
      category.AddPreference(PrePopulatedGrids.DefaultZDivisions,
        "Sets the number of grid line divisions in the Z-direction for the Default Grid.");
      
      // The static is read from the BuildingCodeManager closed over ServiceCase; a different type
      // argument would be a different static field.
      category.AddPreference(BuildingCodeManager<ServiceCase>.DefaultBuildingCodes,
        "Enter the Default Building Codes for the Load Combinations (comma-delimited).");
    }

    /// <summary>
    /// Default name prefixes for new model elements, all owned by VAModel.
    /// </summary>
    private void SetupDataPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);

      category.AddPreference(VAModel.DefaultNodeNamePrefix);
      category.AddPreference(VAModel.NameMembersByOrientation);
      // The text depends on NameMembersByOrientation, registered on the line before, which
      // overrides this prefix when checked.
      category.AddPreference(VAModel.DefaultMemberNamePrefix, 
        "Default member name prefix is ignored if 'by orientation' is checked.");
      category.AddPreference(VAModel.DefaultPlateNamePrefix);
      category.AddPreference(VAModel.DefaultSpringNamePrefix);

      category.AddPreference(VAModel.DefaultAreaNamePrefix);
      category.AddPreference(VAModel.DefaultAreaSideNamePrefix);
    }

    /// <summary>
    /// Starts false, so a fresh install opens without a project; it is registered under Project,
    /// not under a category of its own.
    /// </summary>
    public static readonly BoolPreference OpenLastProject =
      new BoolPreference("Open Last Project", false);

    /// <summary>
    /// Graphic fonts declared here come first, then the report fonts owned by BaseTextReport, then
    /// the plot fonts declared here.
    /// </summary>
    private void SetupFontPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);

      category.AddPreference(GraphicTitleFont);
      category.AddPreference(GraphicLabelFont);

      category.AddPreference(BaseTextReport.PageTitleFont);
      category.AddPreference(BaseTextReport.TableTitleFont);
      category.AddPreference(BaseTextReport.TableTextFont);
      category.AddPreference(BaseTextReport.ExtremesFont);

      category.AddPreference(BaseTextReport.HeaderFont);
      category.AddPreference(BaseTextReport.FooterFont);

      category.AddPreference(PlotFont);
      category.AddPreference(PlotDataFont);
    }

    /// <summary>
    /// Tahoma 10 regular for labels; the title font below uses the same face at 12 bold.
    /// </summary>
    public static readonly FontPreference GraphicLabelFont =
      new FontPreference("Graphic Labels", new IXRARIXFont("Tahoma", 10, IXRARIXFontStyle.Regular), false);

    public static readonly FontPreference GraphicTitleFont =
      new FontPreference("Graphic Titles", new IXRARIXFont("Tahoma", 12, IXRARIXFontStyle.Bold), false);

    public static readonly FontPreference PlotFont =
      new FontPreference("Plot Font", new IXRARIXFont("Tahoma", 12, IXRARIXFontStyle.Regular), false);

    /// <summary>
    /// Only this font passes ignoreSize: true, matching its "(Typeface Only)" label; the others
    /// pass false as the third argument.
    /// </summary>
    public static readonly FontPreference PlotDataFont =
      new FontPreference("Plot Data Points (Typeface Only)", new IXRARIXFont("Tahoma", 10, IXRARIXFontStyle.Regular), ignoreSize: true);

    /// <summary>
    /// The value is stored as an int index into the names of Sizes. Enum.GetNames returns them in
    /// declaration order, so the default (int)Sizes.Normal is 1, which selects "Normal".
    /// </summary>
    public static readonly OptionPreference DefaultGraphicSizes =
      new OptionPreference("Graphic Sizes", (int)Sizes.Normal, Enum.GetNames(typeof(Sizes)));

    /// <summary>
    /// Stored in radians. The default is 10 × π/180 ≈ 0.1745, and the limits are 1° ≈ 0.01745 and
    /// 45° ≈ 0.7854, shown through ETUnit.ANGLE_UNIT.
    /// </summary>
    public static readonly PhysicalPreference GraphicRotationAngle =
      new PhysicalPreference("Rotation Nudge Angle", 10.0 * (Math.PI / 180.0), ETUnit.ANGLE_UNIT, 
      1.0 * (Math.PI / 180.0), 45.0 * (Math.PI / 180.0));

    /// <summary>
    /// A unitless fraction: 0.10 pans by a tenth, allowed from 0.01 to 0.5.
    /// </summary>
    public static readonly PhysicalPreference GraphicPanPercentage =
      new PhysicalPreference("Pan Percentage", 0.10, ETUnit.UNITLESS_UNIT, 0.01, 0.5);

    /// <summary>
    /// The lower limit of 1.01 keeps each zoom step above 1. The default of 1.2 scales by 1.2 per
    /// step, so two steps give 1.44.
    /// </summary>
    public static readonly PhysicalPreference GraphicZoomFactor =
      new PhysicalPreference("Zoom Factor", 1.2, ETUnit.UNITLESS_UNIT, 1.01, 2.0);

    /// <summary>
    /// The choices come from projecting UIEnums.NorthAxisDirections through UIEnums.Name and
    /// copying them into a list when this field is initialised. The default is whichever direction
    /// sits at index 4 of that sequence.
    /// </summary>
    public static readonly OptionPreference DefaultNorthAxis =
      new OptionPreference("Top Axis", 4,
      UIEnums.NorthAxisDirections.Select(UIEnums.Name).ToList());

    public static readonly BoolPreference DrawLoadsAway =
      new BoolPreference("Draw Loads Away", false);

    public static readonly BoolPreference DrawReactionsAway =
      new BoolPreference("Draw Reactions Away", false);

    public static readonly BoolPreference ScaleLoadVisuals =
      new BoolPreference("Scale Load Visuals", false);

    public static readonly BoolPreference DrawMemberWireframe =
      new BoolPreference("Draw Member Wireframe", true);

    public static readonly DialogPreference GraphicsCardSettings =
      new DialogPreference("Graphic Card Settings", null);

    /// <summary>
    /// Default 45, limited to 10 through 200.
    /// </summary>
    public static readonly IntPreference SupportPictureSize =
      new IntPreference("Picture View Support Size", 45, 10, 200);

    /// <summary>
    /// The third argument uses the "description|patterns" filter form, so only .jpg and .png files
    /// are offered.
    /// </summary>
    public static readonly StringPreference BackgroundPaper =
      new StringPreference("Background Image", "", "Graphic Images|*.jpg;*.png");

    public static readonly BoolPreference ShowPictureView =
      new BoolPreference("Picture View Mode", false);

    public static readonly BoolPreference ShowTitle =
      new BoolPreference("Window Title", false);

    /// <summary>
    /// Public, so other code can reach the same list that ColorMode uses for its choices; readonly
    /// fixes the reference, not the list's contents.
    /// </summary>
    public static readonly List<string> colorModes =
      new List<string> { "Default", "Name", "Material" };

    /// <summary>
    /// Index 0 selects "Default", the first entry of colorModes.
    /// </summary>
    public static readonly OptionPreference ColorMode =
      new OptionPreference("Color Mode", 0, colorModes);

    public static readonly BoolPreference ShowElementNames = new BoolPreference("Element Names", false);
    /// <summary>
    /// Ranges from 0 to 10; per its Filters text, 0 turns snapping off.
    /// </summary>
    public static readonly IntPreference MemberSnapPoints = new IntPreference("Member Snap Points", 0, 0, 10);
    public static readonly BoolPreference ShowUndisplaced = new BoolPreference("Undisplaced Model", false);
    public static readonly BoolPreference ShowDeformedShape = new BoolPreference("Deformed Shape", true);
    public static readonly BoolPreference ShowMemberDiagrams = new BoolPreference("On-Frame Diagrams", false);
    public static readonly BoolPreference UseColorBands = new BoolPreference("Color Bands", false);
    /// <summary>
    /// Default 5, limited to 3 through 25. Per its text, it only matters when UseColorBands is on.
    /// </summary>
    public static readonly IntPreference ColorBandCount = new IntPreference("Color Band Count", 5, 3, 25);

    public static readonly BoolPreference ShowViewCubeCube = new BoolPreference("Draw View Cube", true);
    public static readonly BoolPreference ShowViewCubeAxes = new BoolPreference("View Cube Axes", true);

    /// <summary>
    /// The order of these members sets the stored index of DefaultGraphicSizes (Small 0, Normal 1,
    /// Large 2, XLarge 3), so reordering them changes what saved values mean.
    /// </summary>
    public enum Sizes
    {
      Small,
      Normal,
      Large,
      XLarge
    }

    /// <summary>
    /// View navigation settings come first, then load and reaction drawing options, then display
    /// extras; GraphicPrintResolution is inherited from UserPreferences.
    /// </summary>
    private void SetupGraphicPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);

      category.AddPreference(DefaultGraphicSizes);
      category.AddPreference(GraphicRotationAngle);
      category.AddPreference(GraphicPanPercentage);
      category.AddPreference(GraphicZoomFactor);

      category.AddPreference(DrawLoadsAway,
        "Select this option if the arrow of the load graphic points away from the loaded object");
      category.AddPreference(DrawReactionsAway,
        "Select this option if the arrow of the reaction graphic points away from the supported node");
      category.AddPreference(ScaleLoadVisuals,
        "Select this option if you would like the length of the load\r\n" +
        "arrows to be proportional to the magnitude of the load.\r\n" +
        "This option can lead to small load arrows which can be difficult\r\n" +
        "to determine direction.");
      category.AddPreference(DrawMemberWireframe,
        "Select this option of you would like a wireframe drawn on members\r\n" +
        "in the picture view.  Many times this will improve the display\r\n" +
        "of boundaries of the member shape.");
      category.AddPreference(GraphicsCardSettings,
        "Select this to change your graphics card settings used in\r\n" +
        "this program.  Use this option carefully.  It is normally\r\n" +
        "not advisable to change these settings unless you are \r\n" +
        "experiencing program performance related to graphics");
      category.AddPreference(SupportPictureSize,
        "Select this option to change the size of fixed and pinned\r\n" +
        "nodal supports in the picture view.");
      category.AddPreference(UserPreferences.GraphicPrintResolution,
        "Set the DPI (dots per inch) precision to be used when displaying\r\n" +
        "graphics views on your printer or when placing graphics information\r\n" +
        "on the clipboard.");
      category.AddPreference(BackgroundPaper,
        "Get an image that will be stretched to fit on the \r\n" +
        "background of the graphic views.");
    }

    /// <summary>
    /// On/off view toggles and counts, almost all declared in this class; ShapeDialogSorting comes
    /// from the base class and is added last.
    /// </summary>
    private void SetupFilterPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);

      category.AddPreference(ShowTitle);
      category.AddPreference(ShowPictureView);
      category.AddPreference(ColorMode);
      category.AddPreference(ShowElementNames);
      category.AddPreference(MemberSnapPoints, 
        "Helps you sketch members to 1/4, or 1/10 points, for example. Set to 0 to disable the feature.");
      category.AddPreference(ShowUndisplaced,
        "Shows model view items in the result view.");
      category.AddPreference(ShowDeformedShape);
      category.AddPreference(ShowMemberDiagrams);
      category.AddPreference(UseColorBands, 
        "Discrete colors vs. gradation for forces and stresses in result views.");
      category.AddPreference(ColorBandCount, 
        "Number of discrete colors to use, if color bands are enabled.");

      category.AddPreference(ShowViewCubeCube, 
        "Show the graphical orientation view cube.");
      category.AddPreference(ShowViewCubeAxes, 
        "Show XYZ axes on the view cube.");

      category.AddPreference(UserPreferences.ShapeDialogSorting);
    }

    /// <summary>
    /// Report layout and content defaults owned by BaseTextReport and ReportTable.
    /// </summary>
    private void SetupReportPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);
      
      category.AddPreference(BaseTextReport.CustomImageFilePath,
        "Location of your company's logo image (.jpg or .png) for reports. " +
        "If blank, 'AppData\\Local\\IXRARIX\\Customer\\ReportLogo.jpg' will be tried.");
      category.AddPreference(BaseTextReport.CustomImageAlignment,
        "Where your company's logo will be placed in the report header if a logo is specified.");

      // The text gives the allowed range of interpolated locations as 3 to 201.
      category.AddPreference(ReportTable.DefaultMemberOffsetsCount,
        "Number of interpolated result locations along a member in some result tables (3-201).");

      category.AddPreference(ReportTable.DefaultConciseness,
        "Level of detail in design group or mesh result reports.");

      category.AddPreference(ReportTable.DefaultEchoParameters,
        "Include input design settings in design group or mesh result reports.");

      category.AddPreference(ReportTable.DefaultMaximumPageCount,
        "The number of pages allowed in a report before a warning and truncation occurs.");

      category.AddPreference(ReportTable.ShowReportSortArrow,
        "Should an arrow be shown in the header indicating the sort column and sort direction?");

      category.AddPreference(BaseTextReport.ColumnJustificationText);
      category.AddPreference(BaseTextReport.ColumnJustificationPhysical);
    }

    /// <summary>
    /// Design-check defaults from DesignParameters, plus the sidesway default from KParameters.
    /// </summary>
    private void SetupDesignPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);
      
      category.AddPreference(DesignParameters.DefaultUnitySuccessLimit,
        "Allow some slight 'overstress' on design checks before flagging as failure.");
      category.AddPreference(DesignParameters.DefaultCheckLevel,
        "Affects performance, and level of reporting of check results.");
      
      category.AddPreference(KParameters.DefaultSideSwayFrames, 
        "Default settings on column design parameters.");
    }

    /// <summary>
    /// Adds each deflection limit from DeflectionLimit in the collection's own order, without
    /// descriptive text; if the collection is empty, the category stays empty.
    /// </summary>
    private void SetupDeflectionPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);
      
      foreach (PhysicalPreference deflectionLimits in DeflectionLimit.PreferedDeflectionLimits)
      {
        category.AddPreference(deflectionLimits);
      }
    }

    /// <summary>
    /// Every composite beam item gets the same descriptive text, since the loop does not tell them
    /// apart.
    /// </summary>
    private void SetupSteelPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);
      
      foreach (IPreferenceItem item in CompositeBeamParameters.CompositeBeamPreferences)
      {
        category.AddPreference(item,
          "For composite steel beam design.");
      }
    }

    /// <summary>
    /// Concrete beam and column defaults (rebar and stirrup yield, cover, size increments,
    /// slenderness, splices) come first, then slab defaults from ConcreteSlabParameterBuilder.
    /// </summary>
    private void SetupConcretePreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);

      category.AddPreference(ConcreteParametersBuilder.DefaultRebarFy);
      category.AddPreference(ConcreteParametersBuilder.DefaultStirrupFy);
      category.AddPreference(ConcreteBeamCover.DefaultCover);
      category.AddPreference(ConcreteBeamCover.DefaultSideCover);
      category.AddPreference(ConcreteParametersBuilder.DefaultWidthIncrement);
      category.AddPreference(ConcreteParametersBuilder.DefaultDepthIncrement);
      category.AddPreference(ConcreteParametersBuilder.DefaultFramingWidth);
      category.AddPreference(ConcreteParametersBuilder.DefaultAllowSlender);
      category.AddPreference(ConcreteParametersBuilder.DefaultMzMagnifier);
      category.AddPreference(ConcreteParametersBuilder.DefaultMyMagnifier);
      category.AddPreference(ConcreteParametersBuilder.DefaultSplice);

      category.AddPreference(ConcreteSlabParameterBuilder.DefaultFy);
      category.AddPreference(ConcreteSlabParameterBuilder.DefaultTopCover);
      category.AddPreference(ConcreteSlabParameterBuilder.DefaultBottomCover);
      category.AddPreference(ConcreteSlabParameterBuilder.DefaultBarLayers);
      category.AddPreference(ConcreteSlabParameterBuilder.DefaultHighSeismic);
    }

    /// <summary>
    /// Only two defaults, both taken from AluminumParameters.Builder.
    /// </summary>
    private void SetupAluminumPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);

      category.AddPreference(AluminumParameters.Builder.DefaultStructureType);
      category.AddPreference(AluminumParameters.Builder.DefaultHeatAffected);

    }

    /// <summary>
    /// Registers the element, load, result and table colour items. Most come from VAColors; the two
    /// grid colours come from GridManager.
    /// </summary>
    private void SetupColorPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);

      category.AddPreference(VAColors.WindowBackgroundPreference);
      category.AddPreference(VAColors.AxisXColorPreference);
      category.AddPreference(VAColors.AxisYColorPreference);
      category.AddPreference(VAColors.AxisZColorPreference);
      category.AddPreference(VAColors.AdornerColorPreference);
      category.AddPreference(VAColors.SelectedMaterialColorPreference);
      category.AddPreference(VAColors.HighlightedColorPreference);
      category.AddPreference(VAColors.GlobalXColorPreference);
      category.AddPreference(VAColors.GlobalYColorPreference);
      category.AddPreference(VAColors.GlobalZColorPreference);
      category.AddPreference(GridManager.GridHighlightColorPreference);
      category.AddPreference(GridManager.GridLineColorPreference);
      category.AddPreference(VAColors.AreaColorPreference);
      category.AddPreference(VAColors.AreaSpanColorPreference);
      category.AddPreference(VAColors.AreaHighlightColorPreference);
      category.AddPreference(VAColors.AreaHighlightBorderColorPreference);
      category.AddPreference(VAColors.AreaHoleColorPreference);
      category.AddPreference(VAColors.AreaCorridorColorPreference);
      category.AddPreference(VAColors.AreaCombinedColorPreference);
      category.AddPreference(VAColors.AreaMeshColorPreference);
      category.AddPreference(VAColors.AreaSideColorPreference);
      category.AddPreference(VAColors.AreaSideAxisColorPreference);
      category.AddPreference(VAColors.CableColorPreference);
      category.AddPreference(VAColors.FoundationColorPreference);
      category.AddPreference(VAColors.MemberColorPreference);
      category.AddPreference(VAColors.MemberEndColorPreference);
      category.AddPreference(VAColors.MemberReleaseColorPreference);
      category.AddPreference(VAColors.MemberConnectCrossingsColorPreference);
      category.AddPreference(VAColors.RigidLinkColorPreference);
      category.AddPreference(VAColors.MeshedPlateColorPreference);
      category.AddPreference(VAColors.MeshedSupportColorPreference);
      category.AddPreference(VAColors.NodeSupportColorPreference);
      category.AddPreference(VAColors.NodeColorPreference);
      category.AddPreference(VAColors.PlateColorPreference);
      category.AddPreference(VAColors.PlateReleaseColorPreference);
      category.AddPreference(VAColors.SpringColorPreference);
      category.AddPreference(VAColors.VertexColorPreference);
      category.AddPreference(VAColors.AreaLoadColorPreference);
      category.AddPreference(VAColors.AreaSideLoadColorPreference);
      category.AddPreference(VAColors.GeneratedLoadColorPreference);
      category.AddPreference(VAColors.MemberLoadColorPreference);
      category.AddPreference(VAColors.LoadSelectionColorPreference);
      category.AddPreference(VAColors.LoadHighlightColorPreference);
      category.AddPreference(VAColors.MovingLoadColorPreference);
      category.AddPreference(VAColors.MovingLoadSelectionColorPreference);
      category.AddPreference(VAColors.MovingLoadHighlightColorPreference);
      category.AddPreference(VAColors.NodalLoadColorPreference);
      category.AddPreference(VAColors.PlateLoadColorPreference);
      category.AddPreference(VAColors.ResultAreaSideColorPreference);
      category.AddPreference(VAColors.ResultMemberFillColorPreference);
      category.AddPreference(VAColors.ResultMemberStripeColorPreference);
      category.AddPreference(VAColors.NodalReactionColorPreference);
      category.AddPreference(VAColors.SpringTensionColorPreference);
      category.AddPreference(VAColors.SpringCompressionColorPreference);
      category.AddPreference(VAColors.BraceColorPreference);
      category.AddPreference(VAColors.ConnectionColorPreference);
      category.AddPreference(VAColors.TableHeaderBackgroundColorPreference);
      category.AddPreference(VAColors.SubTableHeaderBackgroundColorPreference);
      category.AddPreference(VAColors.ExtremeValueColorPreference);
      category.AddPreference(VAColors.ColumnMaximumBackgroundColorPreference);
      category.AddPreference(VAColors.ColumnMinimumBackgroundColorPreference);


      // Sort runs before the theme item is added, so the theme is left out of the sort and keeps
      // its place after the sorted colours.
      category.Sort();
      category.AddPreference(VAColors.ThemePreference, true);
    }
    
    /// <summary>
    /// For each entry in VAColors.NamedColorPairs, adds the name prefix and then its colour, so the
    /// two items of a pair sit next to each other in the category.
    /// </summary>
    private void SetupNamedColorPreferences(string categoryName)
    {
      IPreferenceCategory category = AddCategory(categoryName);
      
      foreach (VAColors.NameColorPair colorPair in VAColors.NamedColorPairs)
      {
        // The local function captures category, so both items of a pair get the same descriptive
        // text without repeating the call.
        void AddNamedPreference(IPreferenceItem item)
        {
          category.AddPreference(
            item,
            "The name prefix and color to use when the Color Mode is set to \"Named Colors\"");
        }
        
        AddNamedPreference(colorPair.Prefix);
        AddNamedPreference(colorPair.Color);
      }
    }

    /// <summary>
    /// Casts the stored option index straight to Sizes, which works only while the option list
    /// stays built from Enum.GetNames(typeof(Sizes)). For example, a stored index of 2 returns
    /// Sizes.Large.
    /// </summary>
    public static VAPreferences.Sizes GraphicSizes
    {
      get
      {
        return (Sizes)DefaultGraphicSizes.CurrentOption;
      }
    }

  }
}
