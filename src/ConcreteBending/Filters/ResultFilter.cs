/*
 * Holds the display settings for the results view in one shared instance, reached through Filter.
 * The settings cover which result case is shown, which element kinds appear, and which beam and
 * slab quantity is colored and with how many bands. OnChange rebuilds the list of result cases
 * from the open project's results after analysis, open, project and data changes, and empties it
 * when no project is open. Each setter raises a filter property change only when the value really
 * differs. Visible(string, string) hides property-grid entries and whole categories depending on
 * which results exist and on other settings. Settings move between instances through CopyFilter
 * and to files through Write and Read, which must keep the same field order; neither the case list
 * nor the selected case is stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.UI.Utilities;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Filters
{
    public class ResultFilter : BaseFilter
    {
        /// <summary>
        /// The selected case may refer to a case that is not in mResultCases, for example after
        /// CopyFilter into a fresh instance. VisibleDisplayRC and VisibleResultCase look the case
        /// up through the list, so such a case reads back as null.
        /// </summary>
        private ResultCase mVisibleResultCase;
        /// <summary>
        /// The collection object is created once and never replaced, only emptied and refilled.
        /// Anything bound to VisibleResultCaseOptions therefore keeps seeing the live list.
        /// </summary>
        private readonly ObservableCollection<DisplayRC<ResultCase>> mResultCases;

        private bool mShowUnDisplaced;
        private bool mShowDisplaced;
        private double mDisplacementFactor;
        private bool mShowLoads;
        private bool mShowBeams ;
        private bool mShowLineSupports ;
        private bool mShowSlab ;
        private bool mShowSlabShrink;
        private bool mShowPointSupports ;
        private bool mShowPointSupportLabels;
        private BeamResultType mBeamResult;
        private bool mBeamExtremeLabels;
        private bool mBeamResultLegend;
        private bool mUseBeamColorBands;
        private int mBeamResultColorBands;
        private bool mUseSlabColorBands;
        private int mSlabResultColorBands;
        private bool mUseAreaSideColorBands;
        private int mAreaSideResultColorBands;
        private bool mShowBeamShrink;
        private bool mShowLineSupportFzReaction;
        private bool mShowLineSupportMomentReaction;
        private SlabResultType mSlabResult;
        private bool mSlabResultLegend;

        /// <summary>
        /// Created on first access to Filter and dropped by ResetInstance, so the next access after
        /// a reset starts again from the constructor defaults.
        /// </summary>
        private static ResultFilter mInstance;

        /// <summary>
        /// Write stores this value as an int and Read casts it back, so adding members anywhere but
        /// the end, or reordering them, changes the meaning of saved settings.
        /// </summary>
        public enum BeamResultType
        {
            None,
            Dz,
            Vy,
            Mz,
            Mx
        }

        /// <summary>
        /// Written and read as an int, like BeamResultType, so member order is part of the saved
        /// format.
        /// </summary>
        public enum SlabResultType
        {
            None,
            dz,
            MX,
            MY,
            VX,
            VY,
            MXY
        }

        /// <summary>
        /// Private so that the only way to get the shared instance is through Filter; other
        /// instances come from the copy constructor.
        /// </summary>
        private ResultFilter()
        {
            mResultCases = new ObservableCollection<DisplayRC<ResultCase>>();
            mDisplacementFactor = 0.1;
            mShowLoads = true;
            mShowBeams = true;
            mShowLineSupports = true;
            mShowSlab = true;
            mShowPointSupports = true;
            mShowPointSupportLabels = true;
            mBeamResult = BeamResultType.Mz;
            mBeamExtremeLabels = true;
            mBeamResultLegend = true;
            mBeamResultColorBands = 3; //Defaults to 3
            mSlabResultColorBands = 3; //Defaults to 3
            mAreaSideResultColorBands = 3; //Defaults to 3

            mSlabResult = SlabResultType.MX;
            mSlabResultLegend = true;
        }

        public ResultFilter(ResultFilter f)
            : base(f)
        {
            // Sets the same defaults as the private constructor, then CopyFilter overwrites every
            // copied setting. The case list is not copied and starts empty, while the selected
            // case is copied, so the copy reports a null VisibleResultCase until
            // InitializeResultCases fills its list.
            mResultCases = new ObservableCollection<DisplayRC<ResultCase>>();
            mDisplacementFactor = 0.1;
            mShowLoads = true;
            mShowBeams = true;
            mShowLineSupports = true;
            mShowSlab = true;
            mShowPointSupports = true;
            mShowPointSupportLabels = true;
            mBeamResult = BeamResultType.Mz;
            mBeamExtremeLabels = true;
            mBeamResultLegend = true;
            mBeamResultColorBands = 3; //Defaults to 3
            mSlabResultColorBands = 3; //Defaults to 3
            mAreaSideResultColorBands = 3; //Defaults to 3

            mSlabResult = SlabResultType.MX;
            mSlabResultLegend = true; 

            CopyFilter(f);
        }

        /// <summary>
        /// Copies every setting field but not the case list, and raises no change events.
        /// ReplaceFilter relies on this to raise its single event only after all fields are copied.
        /// </summary>
        private void CopyFilter(ResultFilter f)
        {
            mVisibleResultCase = f.mVisibleResultCase;
            mShowUnDisplaced = f.mShowUnDisplaced;
            mShowDisplaced = f.mShowDisplaced;
            mDisplacementFactor = f.mDisplacementFactor;
            mShowLoads = f.mShowLoads;
            mShowBeams = f.mShowBeams;
            mShowLineSupports = f.mShowLineSupports;
            mShowSlab = f.mShowSlab;
            mShowSlabShrink = f.mShowSlabShrink;
            mShowPointSupports = f.mShowPointSupports;
            mShowPointSupportLabels = f.mShowPointSupportLabels;
            mBeamResult = f.mBeamResult;
            mBeamExtremeLabels = f.mBeamExtremeLabels;
            mBeamResultLegend = f.mBeamResultLegend;
            mUseBeamColorBands = f.mUseBeamColorBands;
            mBeamResultColorBands = f.mBeamResultColorBands;
            mUseSlabColorBands = f.mUseSlabColorBands;
            mSlabResultColorBands = f.mSlabResultColorBands;
            mUseAreaSideColorBands = f.mUseAreaSideColorBands;
            mAreaSideResultColorBands = f.mAreaSideResultColorBands;
            mShowBeamShrink = f.mShowBeamShrink;
            mShowLineSupportFzReaction = f.mShowLineSupportFzReaction;
            mShowLineSupportMomentReaction = f.mShowLineSupportMomentReaction;

            mSlabResult = f.mSlabResult;
            mSlabResultLegend = f.mSlabResultLegend;
        }

        /// <summary>
        /// The shared instance is updated in place rather than replaced, so anything bound to
        /// Filter keeps its reference. A single change event is raised after all fields are copied.
        /// </summary>
        public static void ReplaceFilter(ResultFilter filter)
        {
            // Reading Filter creates the shared instance if it does not exist yet, which ensures
            // that mInstance is not null on the next line.
            Filter.CopyFilter(filter);
            mInstance.OnFilterPropertyChanged("PlateResultType", typeof(ResultFilter));
        }

        public static void ResetInstance()
        {
            // Empties the old instance's case list, including the Case references held by its
            // DisplayRC entries, before dropping it. Views still bound to that list then hold no
            // result cases.
            if (mInstance != null)
                mInstance.ClearResults();
            mInstance = null;
        }

        [Browsable(false)]
        public static ResultFilter Filter
        {
            get
            {
                // Lazy creation: the first reader gets a new instance with the constructor
                // defaults.
                if (mInstance == null)
                    mInstance = new ResultFilter();
                return mInstance;
            }
        }

        public void InitializeResultCases()
        {
            // Always empties first, so when no project is open the list stays empty and the
            // selected case is left untouched.
            ClearResults();
            if (!CB.Controller.IsProjectOpen)
                return;

            // Each project result becomes one entry labelled with its FullName; that label is what
            // the ResultCase string property and the drop-down use.
            mResultCases.AddRange(CB.Controller.Project.Results.Select(r => new DisplayRC<ResultCase>(r, r.FullName)));
            // Keeps the previous selection if that case is still among the project's results.
            // Otherwise it falls back to the first case, or to null when the project has none. The
            // field is set directly, so no VisibleResultCase change event is raised here.
            if (!mResultCases.Any(c => c.Case == mVisibleResultCase))
                mVisibleResultCase = mResultCases.FirstOrDefault()?.Case;
        }

        private void ClearResults()
        {
            // Each entry's Case is nulled before the list is emptied, so any entry still held
            // elsewhere no longer points at a result case.
            foreach (var c in mResultCases)
                c.Case = null;
            mResultCases.Clear();
        }

        public void OnChange(Change change)
        {
            // With no project open, any change empties the case list.
            if (CB.Controller.IsProjectOpen)
            {
                // Changes that can add, remove or replace results rebuild the case list. Window
                // changes count too, except FilterChange, which the next branch handles.
                if (change.Type == ChangeType.AnalysisDone ||
                    change.DeleteAnalysisResults ||
                    change.Type == ChangeType.Open ||
                    change.Type == ChangeType.Project ||
                    change.Type == ChangeType.Data ||
                    (change.Type == ChangeType.Window && !(change is FilterChange)))
                {
                    InitializeResultCases();
                }
                else if (change is FilterChange)
                {
                    // A change to a name filter in another filter re-raises the matching
                    // visibility property here, so the result view redraws with the new name
                    // filtering. For example, a change to "AreaNameFilter" raises "ShowSlab".
                    // Other filter properties are ignored.
                    if (((FilterChange)change).ChangedProperty == "BeamNameFilter")
                        OnFilterPropertyChanged("ShowBeams", typeof(ResultFilter));
                    else if (((FilterChange)change).ChangedProperty == "PointSupportNameFilter")
                        OnFilterPropertyChanged("ShowPointSupports", typeof(ResultFilter));
                    else if (((FilterChange)change).ChangedProperty == "AreaNameFilter")
                        OnFilterPropertyChanged("ShowSlab", typeof(ResultFilter));
                }
            }
            else
                ClearResults();
        }

        [Browsable(false)]
        public ObservableCollection<DisplayRC<ResultCase>> VisibleResultCaseOptions
        {
            get { return mResultCases; }
        }

        [Browsable(false)]
        public DisplayRC<ResultCase> VisibleDisplayRC
        {
            // Matches entries against the stored case with ==. The ?. guards against null entries,
            // and the result is null when the stored case is not in the list.
            get { return mResultCases.FirstOrDefault(c => c?.Case == mVisibleResultCase); }
            // Routes through VisibleResultCase, so the same checks apply: a null entry or one
            // outside the list changes nothing.
            set { VisibleResultCase = value?.Case; }
        }

        [Browsable(false)]
        public ResultCase VisibleResultCase
        {
            get
            {
                // Goes through the list rather than returning the field, so a stored case that is
                // no longer offered reads as null.
                return VisibleDisplayRC?.Case;
            }
            set
            {
                // The setter ignores null, cases not in the current list, and re-selecting the
                // current case; only a real change raises the event. For example, assigning a case
                // from a closed project leaves the selection as it was.
                if (value != null && mResultCases.Select(r => r.Case).Contains(value) && mVisibleResultCase != value)
                {
                    mVisibleResultCase = value;
                    OnFilterPropertyChanged("VisibleResultCase", typeof(ResultFilter));
                }
            }
        }

        [StringComboBox]
        [DisplayName("Result Case")]
        [Category("Results")]
        [Description("The result case shown in the graphic view.")]
        public string ResultCase
        {
            // Exposes the selection by its display label for the string combo box in the property
            // grid.
            get { return VisibleDisplayRC?.FullName; }
            // When several cases share a FullName, the first match wins. An unknown name yields
            // null, which the VisibleResultCase setter ignores, so the selection is unchanged.
            set { VisibleDisplayRC = mResultCases.FirstOrDefault(c => c.FullName == value); }
        }

        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            // Builds a new list of labels on each call, in the same order as the case list.
            if (propertyName == "ResultCase")
                return mResultCases.Select(c => c.FullName).ToList();
            return base.StringDropDownOptions(propertyName);
        }

        [Description("Show or hide undisplaced shape")]
        [DisplayName("Overlay Undisplaced")]
        [Category("Results")]
        public bool ShowUnDisplaced
        {
            get { return mShowUnDisplaced; }
            set
            {
                if (mShowUnDisplaced != value)
                {
                    mShowUnDisplaced = value;
                    OnFilterPropertyChanged("ShowUnDisplaced", typeof(ResultFilter));
                }
            }
        }

        [Description("Show or hide displaced shape")]
        [Category("Results")]
        [DisplayName("Displaced")]
        public bool ShowDisplaced
        {
            get { return mShowDisplaced; }
            set
            {
                if (mShowDisplaced != value)
                {
                    mShowDisplaced = value;
                    OnFilterPropertyChanged("ShowDisplaced", typeof(ResultFilter));
                }
            }
        }

        [DisplayName("Factor")]
        [Description("Displacements will be amplified in the display such that the maximum displacement used will be this factor times the structure width/depth/height.")]
        [Units(Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.ANY_VALUE)]
        [Category("Results")]
        public double DisplacementFactor
        {
            get { return mDisplacementFactor; }
            set
            {
                // Uses an exact comparison, so any numeric difference counts as a change. The
                // setter enforces no range, and the Units attribute allows any value.
                if (mDisplacementFactor != value)
                {
                    mDisplacementFactor = value;
                    OnFilterPropertyChanged("DisplacementFactor", typeof(ResultFilter));
                }
            }
        }

        [DisplayName("Show Loads")]
        [Category("Results")]
        [Description("Show or hide contributing loads.")]
        public bool ShowLoads
        {
            get { return mShowLoads; }
            set
            {
                if (mShowLoads != value)
                {
                    mShowLoads = value;
                    OnFilterPropertyChanged("ShowLoads", typeof(ResultFilter));
                }
            }
        }

        [BooleanText("Shown", "Hidden")]
        [DisplayName("Beams")]
        [Category("Show or Hide Deformed")]
        [Description("Show or hide beams in the graphic view.  Shift+Click to \r\nonly show beams.")]
        public bool ShowBeams
        {
            get { return mShowBeams; }
            set
            {
                if (mShowBeams != value)
                {
                    mShowBeams = value;
                    OnFilterPropertyChanged("ShowBeams", typeof(ResultFilter));
                }
            }
        }
        [Category("Show or Hide Deformed")]
        [Description("Show or hide line supports in the graphic view.  Shift+Click to \r\nonly show line supports.")]
        [BooleanText("Shown", "Hidden")]
        [DisplayName("Line Supports")]
        public bool ShowLineSupports
        {
            get { return mShowLineSupports; }
            set
            {
                if (mShowLineSupports != value)
                {
                    mShowLineSupports = value;
                    OnFilterPropertyChanged("ShowLineSupports", typeof(ResultFilter));
                }
            }
        }
        [BooleanText("Shown", "Hidden")]
        [Category("Show or Hide Deformed")]
        [DisplayName("Slab")]
        [Description("Show or hide slab results in the graphic view.  Shift+Click to \r\nonly show slabs.")]
        public bool ShowSlab
        {
            get { return mShowSlab; }
            set
            {
                if (mShowSlab != value)
                {
                    mShowSlab = value;
                    OnFilterPropertyChanged("ShowSlab", typeof(ResultFilter));
                }
            }
        }
        [Category("Show or Hide Deformed")]
        [Description("Show or hide point supports in the graphic view.  Shift+Click to \r\nonly show point supports.")]
        [BooleanText("Shown", "Hidden")]
        [DisplayName("Point Supports")]
        public bool ShowPointSupports
        {
            get { return mShowPointSupports; }
            set
            {
                if (mShowPointSupports != value)
                {
                    mShowPointSupports = value;
                    OnFilterPropertyChanged("ShowPointSupports", typeof(ResultFilter));
                }
            }
        }

        [BooleanText("Shown", "Hidden")]
        [Category("Point Supports")]
        [Description("Show or hide point support result value labels.")]
        [DisplayName("Show Values")]
        public bool ShowPointSupportLabels
        {
            get { return mShowPointSupportLabels; }
            set
            {
                if (mShowPointSupportLabels != value)
                {
                    mShowPointSupportLabels = value;
                    OnFilterPropertyChanged("ShowPointSupportLabels", typeof(ResultFilter));
                }
            }
        }

        [Category("Concrete Results")]
        [DisplayName("Result Type")]
        public SlabResultType SlabResult
        {
            get { return mSlabResult; }
            set
            {
                if (mSlabResult != value)
                {
                    mSlabResult = value;
                    OnFilterPropertyChanged("SlabResult", null);
                }
            }
        }

        [DisplayName("Legend")]
        [Category("Concrete Results")]
        public bool SlabResultLegend
        {
            get { return mSlabResultLegend; }
            set
            {
                if (mSlabResultLegend != value)
                {
                    mSlabResultLegend = value;
                    OnFilterPropertyChanged("SlabResultLegend", null);
                }
            }
        }

        [Description("Draws slab elements slightly smaller so that you can see \r\nall sides of the element.  This may help you to see holes in the mesh more easily.")]
        [BooleanText("Yes", "No")]
        [Category("Concrete Results")]
        [DisplayName("Element Boundaries")]
        public bool ShowSlabShrink
        {
            get { return mShowSlabShrink; }
            set
            {
                if (mShowSlabShrink != value)
                {
                    mShowSlabShrink = value;
                    OnFilterPropertyChanged("ShowSlabShrink", typeof(ResultFilter));
                }
            }
        }

        [DisplayName("Color Bands")]
        [Description("Use distinct color bands for color display of slab results.")]
        [Category("Concrete Results")]
        public bool UseSlabResultColorBands
        {
            get { return mUseSlabColorBands; }
            set
            {
                if (mUseSlabColorBands != value)
                {
                    mUseSlabColorBands = value;
                    OnFilterPropertyChanged("UseSlabResultColorBands", null);
                }
            }
        }

        [Description("The number of color bands to use.")]
        [IntValueRange(10, 3)]
        [Category("Concrete Results")]
        [DisplayName("# Color Bands")]
        public int SlabResultColorBands
        {
            get { return mSlabResultColorBands; }
            set
            {
                if (mSlabResultColorBands != value)
                {
                    mSlabResultColorBands = value;
                    OnFilterPropertyChanged("SlabResultColorBands", null);
                }
            }
        }

        [Category("Concrete Results")]
        [Description("Drag your mouse with left button down to get a moment/shear diagram for slab results.")]
        [DisplayName("Slab M/V Diagrams")]
        [DialogControl]
        public string MomentShearDiagramButton
        {
            get { return "Instructions"; }
        }

        public IPlateResultLocation VisiblePlateResultAtPoint(IPoint3D pt)
        {
            // Takes the first plate result of the selected case whose model object contains the
            // point. The second argument to IsPointContained is passed as true.
            var result = VisibleResultCase.PlateResults.FirstOrDefault(pr => pr.ModelObject.IsPointContained(pt, true));
            // Returns null when no plate result contains the point; otherwise the value is read at
            // the point's coordinates.
            return result?.ResultAtPoint(pt.X, pt.Y, pt.Z);
        }

        [DisplayName("Result Type")]
        [Category("Beam Results")]
        public BeamResultType BeamResult
        {
            // The getter reports None whenever the "Beam Results" category is hidden, for example
            // when beams are not shown or no beam results exist. Code that reads BeamResult,
            // including the legend check in Visible, then treats beam coloring as off without
            // changing the stored choice.
            get { return Visible("", "Beam Results") ? mBeamResult : BeamResultType.None; }
            set
            {
                if (mBeamResult != value)
                {
                    mBeamResult = value;
                    OnFilterPropertyChanged("BeamResult", null);
                }
            }
        }

        [Description("Use distinct color bands for color display of beam results.")]
        [Category("Beam Results")]
        [DisplayName("Color Bands")]
        public bool UseBeamResultColorBands
        {
            get { return mUseBeamColorBands; }
            set
            {
                if (mUseBeamColorBands != value)
                {
                    mUseBeamColorBands = value;
                    OnFilterPropertyChanged("UseBeamResultColorBands", null);
                }
            }
        }

        [Description("The number of color bands to use.")]
        [Category("Beam Results")]
        [DisplayName("# Color Bands")]
        [IntValueRange(10, 3)]
        public int BeamResultColorBands
        {
            get { return mBeamResultColorBands; }
            set
            {
                if (mBeamResultColorBands != value)
                {
                    mBeamResultColorBands = value;
                    OnFilterPropertyChanged("BeamResultColorBands", null);
                }
            }
        }

        [Category("Beam Results")]
        [DisplayName("Extreme Labels")]
        public bool BeamResultExtremeLabels
        {
            get { return mBeamExtremeLabels; }
            set
            {
                if (mBeamExtremeLabels != value)
                {
                    mBeamExtremeLabels = value;
                    OnFilterPropertyChanged("BeamResultExtremeLabels", null);
                }
            }
        }

        [DisplayName("Legend")]
        [Category("Beam Results")]
        public bool BeamResultLegend
        {
            get { return mBeamResultLegend; }
            set
            {
                if (mBeamResultLegend != value)
                {
                    mBeamResultLegend = value;
                    OnFilterPropertyChanged("BeamResultLegend", null);
                }
            }
        }

        [Browsable(false)]
        [Description("Pulls beams back to show ends")]
        [DisplayName("Shrink")]
        [Category("Beam Results")]
        [BooleanText("Yes", "No")]
        public bool ShowBeamShrink
        {
            get { return mShowBeamShrink; }
            set
            {
                if (mShowBeamShrink != value)
                {
                    mShowBeamShrink = value;
                    OnFilterPropertyChanged("ShowBeamShrink", typeof(ResultFilter));
                }
            }
        }

        [Category("Line Support Results")]
        [DisplayName("Label Forces")]
        public bool ShowLineSupportFZReaction
        {
            get { return mShowLineSupportFzReaction; }
            set
            {
                if (mShowLineSupportFzReaction != value)
                {
                    mShowLineSupportFzReaction = value;
                    OnFilterPropertyChanged("ShowLineSupportFZReaction", null);
                }
            }
        }

        [Category("Line Support Results")]
        [DisplayName("Label Moments")]
        public bool ShowLineSupportMomentReaction
        {
            get { return mShowLineSupportMomentReaction; }
            set
            {
                if (mShowLineSupportMomentReaction != value)
                {
                    mShowLineSupportMomentReaction = value;
                    OnFilterPropertyChanged("ShowLineSupportMomentReaction", null);
                }
            }
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // The category check runs first and can hide a whole group. When a category passes,
            // control falls through to the per-property checks. With no project open, only the
            // base rules apply.
            if (CB.Controller.IsProjectOpen)
            {
                switch (categoryName)
                {
                    // Nodal reactions are never offered in this filter while a project is open.
                    case "Nodal Reactions":
                        return false;
                    case "Concrete Results":
                        // Slab result settings need slabs shown and at least one plate result, in
                        // any case, whose model object is a MeshedPlate.
                        if (!(mShowSlab && CB.Controller.Project.Results.Any(c => c.PlateResults.Any(nr => nr.ModelObject is MeshedPlate))))
                            return false;
                        break;
                    case "Beam Results":
                        // Beam result settings need beams shown and, in any case, a member result
                        // whose data object is a Member with Source equal to MemberSource.Beam.
                        if (!(mShowBeams && CB.Controller.Project.Results.Any(c => c.MemberResults.Any(mr => mr.DataObject is Member && ((Member)mr.DataObject).Source == MemberSource.Beam))))
                            return false;
                        break;
                    case "Line Support Results":
                        // Line support and point support settings each need their element kind
                        // shown and at least one support result of that kind in any case.
                        if (!(mShowLineSupports && CB.Controller.Project.Results.Any(r => r.LineSupportResults.Count() > 0)))
                            return false;
                        break;
                    case "Point Supports":
                        if (!(mShowPointSupports && CB.Controller.Project.Results.Any(r => r.PointSupportResults.Count() > 0)))
                            return false;
                        break;
                }

                // Properties not listed here fall through to the base rules.
                switch (propertyName)
                {
                    case "ResultCase":
                        return true;
                    case "ShowDisplaced":
                        // The displaced-shape options only apply once a case is selected; the
                        // factor also needs the displaced shape to be on.
                        return VisibleResultCase != null;
                    case "DisplacementFactor":
                        return VisibleResultCase != null && mShowDisplaced;
                    case "ShowLoads":
                        // Loads are offered only while the undisplaced overlay is shown.
                        return ShowUnDisplaced;
                    case "ShowSlab":
                        // These four show/hide toggles are offered only when results of their kind
                        // exist in some case, using the same tests as the category checks above.
                        return CB.Controller.Project.Results.Any(r => r.PlateResults.Any(nr => nr.ModelObject is MeshedPlate));
                    case "ShowBeams":
                        return CB.Controller.Project.Results.Any(r => r.MemberResults.Any(mr => mr.DataObject is Member && ((Member)mr.DataObject).Source == MemberSource.Beam));
                    case "ShowLineSupports":
                        return CB.Controller.Project.Results.Any(r => r.LineSupportResults.Count() > 0);
                    case "ShowPointSupports":
                        return CB.Controller.Project.Results.Any(r => r.PointSupportResults.Count() > 0);
                    case "UseSlabResultColorBands":
                        return mSlabResult != SlabResultType.None;
                    case "SlabResultColorBands":
                        // The band count shows only when a slab quantity is chosen and banding is
                        // on. For example, SlabResult MX with UseSlabResultColorBands false hides
                        // it, turning banding on shows it, and SlabResult None hides it either
                        // way.
                        if (mSlabResult == SlabResultType.None)
                            return false;
                        return mUseSlabColorBands;
                    case "ShowBeamShrink":
                        return mShowBeams;
                    case "BeamResultExtremeLabels":
                    case "BeamResultDisplay":
                        if (mBeamResult == BeamResultType.None)
                            return false;
                        return true;
                    case "UseBeamResultColorBands":
                        return mBeamResult != BeamResultType.None;
                    case "BeamResultColorBands":
                        // The same rule as for slab bands, applied to the beam result and its
                        // banding flag.
                        if (mBeamResult == BeamResultType.None)
                            return false;
                        return mUseBeamColorBands;
                    case "ShowLineSupportFZReaction":
                    case "ShowLineSupportMomentReaction":
                        // Both reaction label toggles depend on line supports being shown.
                        return mShowLineSupports;
                    case "SlabResultLegend":
                        // The legends need at least one area or beam in the project and a chosen
                        // result type. BeamResult is read through its getter, so a hidden beam
                        // category also hides the beam legend.
                        if (CB.Controller.Project.Areas.Count() < 1)
                            return false;
                        if (Filter.SlabResult == SlabResultType.None)
                            return false;
                        return true;
                    case "BeamResultLegend":
                        if (CB.Controller.Project.Beams.Count() < 1)
                            return false;
                        if (Filter.BeamResult == BeamResultType.None)
                            return false;
                        return true;

                }

            }
            return base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// Maps the labels offered in the drop-down to enum values; EnumConverter returns it for
        /// the SlabResult property.
        /// </summary>
        public static readonly Dictionary<string, Enum> mSlabResultConverter = new Dictionary<string, Enum>()
        {
            { "None", SlabResultType.None },
            { "dz (local)", SlabResultType.dz },
            { "MX (global)", SlabResultType.MX },
            { "MY (global)", SlabResultType.MY },
            { "MXY (global)", SlabResultType.MXY },
            { "VX (global)", SlabResultType.VX },
            { "VY (global)", SlabResultType.VY },
        };

        /// <summary>
        /// Maps the labels offered in the drop-down to beam result values; EnumConverter returns it
        /// for BeamResult.
        /// </summary>
        public static readonly Dictionary<string, Enum> mBeamResultConverter = new Dictionary<string, Enum>()
        {
            { "None", BeamResultType.None },
            { "Beam Dz, displacement", BeamResultType.Dz },
            { "Beam Vy, shear force", BeamResultType.Vy },
            { "Beam Mz, moment", BeamResultType.Mz },
            { "Beam Torsion, moment", BeamResultType.Mx },
        };

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // Only SlabResult and BeamResult get custom labels; every other property uses the base
            // converter.
            if (propertyName == "SlabResult")
                return mSlabResultConverter;
            if (propertyName == "BeamResult")
                return mBeamResultConverter;
            return base.EnumConverter(propertyName);
        }

        public override bool Visible(IBaseData dataObj)
        {
            // An object is drawn only if it is a Result, a case is selected, that case contains
            // it, and the base filter also accepts it. With no case selected, nothing passes.
            return dataObj is Result && mVisibleResultCase != null && mVisibleResultCase.Contains((Result)dataObj) && base.Visible(dataObj);
        }

        public override void ShowDialog(string propertyName)
        {
            // The button property has only the fixed "Instructions" getter; clicking it shows this
            // message box. The product name falls back to an empty caption when it is null.
            if (propertyName == "MomentShearDiagramButton")
            {
               System.Windows.MessageBox.Show("To draw moment and shear diagrams, drag the mouse across the results view with left button down.  The line may be drawn either vertically or horizontally.", Controller<Project, Change>.ProductName ?? "",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            // The base handler runs for every property, including after the message box above.
            base.ShowDialog(propertyName);
        }

        public override bool PassesNameFilter(IBaseData data)
        {
            // A result is judged by the model filter's name rules applied to its underlying data
            // object. Anything that is not a Result passes.
            var r = data as Result;
            if (r != null)
                return ModelFilter.Filter.PassesNameFilter(r.DataObject);
            return true;
        }

        public override void Write(BinaryWriter stream)
        {
            // The leading version marker is what Read checks first; it must stay in step with the
            // value that Read passes to CheckVersion.
            stream.Write(20170925);
            base.Write(stream);
            stream.Write(mShowDisplaced);
            stream.Write(mDisplacementFactor);
            stream.Write(mShowLineSupports);
            stream.Write(mShowBeams);
            stream.Write(mShowPointSupports);
            stream.Write(mShowUnDisplaced);
            stream.Write(mShowLoads);

            // Enums are stored as ints. The order of every write below must match the order of the
            // reads in Read exactly, or every later field is read misaligned.
            stream.Write((int)mSlabResult);
            stream.Write(mSlabResultLegend);

            stream.Write((int)mBeamResult);
            stream.Write(mBeamExtremeLabels);
            stream.Write(mBeamResultLegend);
            stream.Write(mShowLineSupportFzReaction);
            stream.Write(mShowLineSupportMomentReaction);
            stream.Write(mShowPointSupportLabels);
            stream.Write(mShowSlab);
            stream.Write(mShowBeamShrink);
            stream.Write(mShowSlabShrink);
            stream.Write(mUseBeamColorBands);
            stream.Write(mBeamResultColorBands);
            stream.Write(mUseSlabColorBands);
            stream.Write(mSlabResultColorBands);
            stream.Write(mUseAreaSideColorBands);
            stream.Write(mAreaSideResultColorBands);
            
            // The same marker closes the record, and Read ends by checking against it through
            // DoubleCheckVersion.
            stream.Write(20170925);
        }

        public override void Read(BinaryReader stream)
        {
            // Returns the version found in the stream, which decides below whether fields from the
            // older format must be skipped.
            int version = ReadFile.CheckVersion(stream, "VAResultFilter", 20170925);

            // The base filter's fields come right after the marker, in the same place Write puts
            // them.
            base.Read(stream);
            mShowDisplaced = stream.ReadBoolean();
            mDisplacementFactor = stream.ReadDouble();
            mShowLineSupports = stream.ReadBoolean();
            mShowBeams = stream.ReadBoolean();
            mShowPointSupports = stream.ReadBoolean();
            mShowUnDisplaced = stream.ReadBoolean();
            mShowLoads = stream.ReadBoolean();

            mSlabResult = (SlabResultType)stream.ReadInt32();
            mSlabResultLegend = stream.ReadBoolean();

            mBeamResult = (BeamResultType)stream.ReadInt32();
            mBeamExtremeLabels = stream.ReadBoolean();
            mBeamResultLegend = stream.ReadBoolean();
            mShowLineSupportFzReaction = stream.ReadBoolean();
            mShowLineSupportMomentReaction = stream.ReadBoolean();
            // Files older than the current marker carry extra values at three spots: an int and a
            // bool here, a bool before mShowSlab, and a bool and an int before the area-side
            // bands. They are read and discarded so that the following fields line up. A
            // current-version file has none of them.
            if (version < 20170925)
            {
                stream.ReadInt32();
                stream.ReadBoolean();
            }
            mShowPointSupportLabels = stream.ReadBoolean();

            // A single bool, present only in older files, is skipped before the slab visibility
            // flag.
            if (version < 20170925)
                stream.ReadBoolean();

            mShowSlab = stream.ReadBoolean();
            mShowBeamShrink = stream.ReadBoolean();
            mShowSlabShrink = stream.ReadBoolean();
            mUseBeamColorBands = stream.ReadBoolean();
            mBeamResultColorBands = stream.ReadInt32();
            mUseSlabColorBands = stream.ReadBoolean();
            mSlabResultColorBands = stream.ReadInt32();

            // An older bool and int pair is skipped before the area-side band settings.
            if (version < 20170925)
            {
                stream.ReadBoolean();
                stream.ReadInt32();
            }
            mUseAreaSideColorBands = stream.ReadBoolean();
            mAreaSideResultColorBands = stream.ReadInt32();

            // Must come after the last field; the version from the opening check is passed along
            // with the stream.
            ReadFile.DoubleCheckVersion(stream, version);

            // One change notification is raised after all fields are loaded, instead of one per
            // field.
            OnPropertyChanged("");
        }
    }
}
