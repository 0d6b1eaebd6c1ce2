using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.UI.Dialogs;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Filters
{
   
    /// <summary>
    /// This object holds values for filtering the geometric items displayed in 3D Graphic or Plan view.  The values are intended
    /// to be used with a PropertyGrid for direct user control.
    /// </summary>
    public class ModelFilter : BaseFilter
    {
        /// <summary>Constructor that initializes the object with default values.</summary>
        private ModelFilter()
        {
            // Setup some defaults
            mShowBeams = true;
            mShowPointSupports = true;
            mShowLoadPoints = true;
            mShowLineSupports = true;
            mShowColumnLines = true;
            mShowDimensionLines = true;
            mShowAreas = true;
            mShowAreaVertices = true;
            mShowLoads = true;
            mShowLoadPointLoads = true;
            mShowBeamLoads = true;
            mShowLineSupportLoads = true;
            mShowAreaLoads = true;
            mBeamSnaps = Preferences.DefaultSnapPoints.IntValue;
            mLineSupportSnaps = Preferences.DefaultSnapPoints.IntValue;
            mAreaSnaps = Preferences.DefaultSnapPoints.IntValue;
            // -2 means no service case chosen yet. OnChange replaces it with the first listed case
            // once a project is open.
            mVisibleServiceCase = -2;

            mServiceCases = new ObservableCollection<LoadCase>();

            mBeamNameFilter = new NameFilter();
            mPointSupportNameFilter = new NameFilter();
            mLineSupportNameFilter = new NameFilter();
            mLoadPointNameFilter = new NameFilter();
            mAreaNameFilter = new NameFilter();

            // Initialize some stuff
            OnChange(new Change(ChangeType.Project));
        }

        /// <summary>
        /// Default copy constructor.
        /// </summary>
        /// <param name="f">The filter to copy.</param>
        public ModelFilter(ModelFilter f)
            : base(f)
        {
            // Setup some defaults
            mShowBeams = true;
            mShowPointSupports = true;
            mShowLoadPoints = true;
            mShowLineSupports = true;
            mShowColumnLines = true;
            mShowDimensionLines = true;
            mShowAreas = true;
            mShowAreaVertices = true;
            mShowLoads = true;
            mShowLoadPointLoads = true;
            mShowBeamLoads = true;
            mShowLineSupportLoads = true;
            mShowAreaLoads = true;
            mBeamSnaps = Preferences.DefaultSnapPoints.IntValue;
            mLineSupportSnaps = Preferences.DefaultSnapPoints.IntValue;
            mAreaSnaps = Preferences.DefaultSnapPoints.IntValue;
            mVisibleServiceCase = -2;

            mServiceCases = new ObservableCollection<LoadCase>();

            mBeamNameFilter = new NameFilter();
            mPointSupportNameFilter = new NameFilter();
            mLineSupportNameFilter = new NameFilter();
            mLoadPointNameFilter = new NameFilter();
            mAreaNameFilter = new NameFilter();

            // The defaults above are overwritten here. They only matter for fields CopyFilter does
            // not touch, such as the service case list.
            CopyFilter(f);
        }


        /// <summary>
        /// Copies every display field and the visible case ID, but not the service case list; that
        /// list is rebuilt from the project in OnChange. The name filters are copied by value.
        /// </summary>
        private void CopyFilter(ModelFilter f)
        {
            // Copy all the fields
            mShowBeams = f.mShowBeams;
            mShowBeamName = f.mShowBeamName;
            mShowBeamShape = f.mShowBeamShape;
            mShowBeamMaterial = f.mShowBeamMaterial;
            mShowBeamOrientation = f.mShowBeamOrientation;
            mShowBeamLength = f.mShowBeamLength;
            mShowBeamWeight = f.mShowBeamWeight;
            mShowBeamShrink = f.mShowBeamShrink;
            mShowBeamDirection = f.mShowBeamDirection;
            mShowPointSupports = f.mShowPointSupports;
            mShowPointSupportName = f.mShowPointSupportName;
            mShowPointSupportShape = f.mShowPointSupportShape;
            mShowLoadPoints = f.mShowLoadPoints;
            mShowLoadPointName = f.mShowLoadPointName;
            mShowLoadPointShape = f.mShowLoadPointShape;
            mShowLineSupports = f.mShowLineSupports;
            mShowLineSupportName = f.mShowLineSupportName;
            mShowLineSupportThickness = f.mShowLineSupportThickness;
            mShowLineSupportMaterial = f.mShowLineSupportMaterial;
            mShowLineSupportArea = f.mShowLineSupportArea;
            mShowLineSupportWeight = f.mShowLineSupportWeight;
            mShowLineSupportShrink = f.mShowLineSupportShrink;
            mShowColumnLines = f.mShowColumnLines;
            mShowDimensionLines = f.mShowDimensionLines;
            mShowAreas = f.mShowAreas;
            mShowAreaName = f.mShowAreaName;
            mShowAreaThickness = f.mShowAreaThickness;
            mShowAreaMaterial = f.mShowAreaMaterial;
            mShowAreaArea = f.mShowAreaArea;
            mShowAreaWeight = f.mShowAreaWeight;
            mShowAreaShrink = f.mShowAreaShrink;
            mShowAreaVertices = f.mShowAreaVertices;
            mShowAreaVertexNames = f.mShowAreaVertexNames;
            mShowMeshedPlates = f.mShowMeshedPlates;
            mShowLoads = f.mShowLoads;
            mShowLoadPointLoads = f.mShowLoadPointLoads;
            mShowBeamLoads = f.mShowBeamLoads;
            mShowLineSupportLoads = f.mShowLineSupportLoads;
            mShowAreaLoads = f.mShowAreaLoads;
            mShowLoadValues = f.mShowLoadValues;
            mLoadsOnHiddenObjects = f.mLoadsOnHiddenObjects;
            mBeamSnaps = f.mBeamSnaps;
            mLineSupportSnaps = f.mLineSupportSnaps;
            mAreaSnaps = f.mAreaSnaps;
            mVisibleServiceCase = f.mVisibleServiceCase;
            mDrawMode = f.mDrawMode;
            mBeamNameFilter.SetFilter(f.mBeamNameFilter.FilterString);
            mPointSupportNameFilter.SetFilter(f.mPointSupportNameFilter.FilterString);
            mLineSupportNameFilter.SetFilter(f.mLineSupportNameFilter.FilterString);
            mLoadPointNameFilter.SetFilter(f.mLoadPointNameFilter.FilterString);
            mAreaNameFilter.SetFilter(f.mAreaNameFilter.FilterString);

        }

        /// <summary>
        /// Copy another filter to the instance of a <see cref="ModelFilter"/>.
        /// </summary>
        /// <param name="filter"></param>
        public static void ReplaceFilter(ModelFilter filter)
        {
            // This copies into the shared instance without replacing it, so references already
            // held to Filter stay valid. Only the ShowAreas and ShowLoads changes are raised
            // afterwards.
            Filter.CopyFilter(filter);
            mInstance.OnFilterPropertyChanged("ShowAreas", typeof(bool));
            mInstance.OnFilterPropertyChanged("ShowLoads", typeof(bool));
        }

        /// <summary>
        /// Get the instance of a <see cref="ModelFilter"/>.
        /// </summary>
        [Browsable(false)]
        public static ModelFilter Filter
        {
            get
            {
                // Created lazily on first access. It is not synchronised, so it assumes access
                // from a single thread.
                if (mInstance == null)
                    mInstance = new ModelFilter();
                return mInstance;
            }
        }

		/// <summary>
		/// Close any project data.
		/// </summary>
		public static void ResetInstance()
		{
			// The list is cleared before the reference is dropped, so controls still bound to the
			// old collection see it empty. The next access to Filter builds a new instance with
			// defaults.
			if (mInstance!=null)
				mInstance.mServiceCases.Clear();
			mInstance=null;
        }

		/// <summary>
		/// Reset to active load case
		/// </summary>
		public void ResetVisibleCase()
		{
			// Sets only the field and raises no notification. The real case is chosen on the next
			// OnChange, which falls back from -2 to the first listed case.
			mVisibleServiceCase = -2;
		}

        #region Model Lines

        /// <summary>
        /// Gets or sets a value indicating whether [show column lines].
        /// </summary>
        /// <value><c>true</c> if [show column lines]; otherwise, <c>false</c>.</value>
        [BooleanText("Shown", "Hidden")]
        [Description("Show or hide column lines in the graphic view.")]
        [DisplayName("Column Lines")]
        [Category("Show or Hide")]
        public bool ShowColumnLines
        {
			get { return mShowColumnLines; }
			set
			{
				if (mShowColumnLines != value)
				{
					mShowColumnLines = value;
					// The combined ShowColumnLinesOrDimensionLines property depends on this value,
					// so listeners of both are told.
					OnFilterPropertyChanged("ShowColumnLines", typeof(bool));
					OnFilterPropertyChanged("ShowColumnLinesOrDimensionLines", typeof(bool));
				}
			}
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show dimension lines].
        /// </summary>
        /// <value><c>true</c> if [show dimension lines]; otherwise, <c>false</c>.</value>
        [BooleanText("Shown", "Hidden")]
        [Category("Show or Hide")]
        [DisplayName("Dimension Lines")]
        [Description("Show or hide dimension lines in the graphic view.")]
        public bool ShowDimensionLines
        {
            get { return mShowDimensionLines; }
            set
            {
                if (mShowDimensionLines != value)
                {
                    // The combined ShowColumnLinesOrDimensionLines property depends on this value
                    // too, so it is notified alongside this flag.
                    mShowDimensionLines = value;
                    OnFilterPropertyChanged("ShowDimensionLines", typeof(bool));
                    OnFilterPropertyChanged("ShowColumnLinesOrDimensionLines", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets a boolean value that indicates if column or dimension lines are shown in the graphic view.
        /// </summary>
        [Browsable(false)]
        public bool ShowColumnLinesOrDimensionLines => ShowColumnLines || ShowDimensionLines;

        #endregion

        #region Beam Display

        /// <summary>
        /// Gets or sets whether or not to show beams in the graphic view.
        /// </summary>
        [Category("Show or Hide")]
        [Description("Show or hide beams in the graphic view.  Shift+Click to only \r\nshow beams.")]
        [BooleanText("Shown", "Hidden")]
        [DisplayName("Beams")]
        public bool ShowBeams
        {
            get { return mShowBeams; }
            set
            {
                if (mShowBeams != value)
                {
                    // ShowBeamLoads reads mShowBeams in its getter, so it has to be notified along
                    // with this flag.
                    mShowBeams = value;
                    OnFilterPropertyChanged("ShowBeams", typeof(bool));
                    OnFilterPropertyChanged("ShowBeamLoads", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show load points in the graphic view.
        /// </summary>
        [Category("Show or Hide")]
        [Description("Show or hide load points in the graphic view.  Shift+Click to only \r\nshow load points.")]
        [BooleanText("Shown", "Hidden")]
        [DisplayName("Load Points")]
        public bool ShowLoadPoints
        {
            get { return mShowLoadPoints; }
            set
            {
                if (mShowLoadPoints != value)
                {
                    mShowLoadPoints = value;
                    OnFilterPropertyChanged("ShowLoadPoints", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show point supports in the graphic view.
        /// </summary>
        [Category("Show or Hide")]
        [Description("Show or hide point supports in the graphic view.  Shift+Click to only \r\nshow point supports.")]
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
                    OnFilterPropertyChanged("ShowPointSupports", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show line supports in the graphic view.
        /// </summary>
        [Category("Show or Hide")]
        [Description("Show or hide line supports in the graphic view.  Shift+Click to \r\nonly show line supports.")]
        [DisplayName("Line Supports")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLineSupports
        {
            get { return mShowLineSupports; }
            set
            {
                if (mShowLineSupports != value)
                {
                    mShowLineSupports = value;
                    OnFilterPropertyChanged("ShowLineSupports", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show area boundaries in the graphic view.
        /// </summary>
        [Description("Show or hide concrete area boundaries in the graphic view.  Shift+Click to only \r\nshow areas.")]
        [Category("Show or Hide")]
        [BooleanText("Shown", "Hidden")]
        [DisplayName("Concrete Boundaries")]
        public bool ShowAreas
        {
            get { return mShowAreas; }
            set
            {
                if (mShowAreas != value)
                {
                    // ShowAreaLoads reads mShowAreas in its getter, so it has to be notified along
                    // with this flag.
                    mShowAreas = value;
                    OnFilterPropertyChanged("ShowAreas", typeof(bool));
                    OnFilterPropertyChanged("ShowAreaLoads", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show loads in the graphic view.
        /// </summary>
        [Category("Show or Hide")]
        [Description("Show or hide loads in the graphic view and filter options for loads.")]
        [BooleanText("Shown", "Hidden")]
        [DisplayName("Loads")]
        public bool ShowLoads
        {
            get { return mShowLoads; }
            set
            {
                if (mShowLoads != value)
                {
                    mShowLoads = value;
                    // Every name in LoadFilters is notified because their getters combine with
                    // ShowLoads. The list includes "ShowLoads" itself, so the property's own
                    // change is raised there.
                    foreach (string loadFilter in LoadFilters)
                    {
                        OnFilterPropertyChanged(loadFilter, typeof(bool));
                    }
                }
            }
        }

        #endregion

        #region Beam Properties

        /// <summary>
        /// Gets or sets whether or not to show beam names in the graphic view
        /// </summary>
        [Category("Beam Details")]
        [Description("Displays beam names.  Hint: Good names make it easier to keep \r\ntrack of results.")]
        [DisplayName("Name")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowBeamName
        {
            get { return mShowBeamName; }
            set
            {
                if (mShowBeamName != value)
                {
                    mShowBeamName = value;
                    OnFilterPropertyChanged("ShowBeamName", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets the beam name filter string
        /// </summary>
        [Category("Beam Details")]
        [Description("Enter a list of names or prefix values to show only those items \r\nmatching the prefix. Examples:\r\n     A, B = Show if name starts with A or B\r\n     !C, D = Hide if name starts with C or D\r\nFor full 'regular expression syntax' prefix with @")]
        [DisplayName("  Name Filter")]
        public string BeamNameFilter
        {
            get { return mBeamNameFilter.FilterString; }
            set
            {
                // Comparison is against the filter's current string. SetFilter is only called and
                // listeners only notified when the text really changes.
                if (mBeamNameFilter.FilterString != value)
                {
                    mBeamNameFilter.SetFilter(value);
                    OnFilterPropertyChanged("BeamNameFilter", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show the beam shape names in the graphic view
        /// </summary>
        [Category("Beam Details")]
        [Description("Displays the name of the beam shape.  For example, W12x14 or SS2x4.")]
        [DisplayName("Shape")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowBeamShape
        {
            get { return mShowBeamShape; }
            set
            {
                if (mShowBeamShape != value)
                {
                    mShowBeamShape = value;
                    OnFilterPropertyChanged("ShowBeamShape", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show the beam material in the graphic view
        /// </summary>
        [Category("Beam Details")]
        [Description("Displays the material name.  Steel, Wood, Concrete, \r\nAluminum, Masonry, or Other.")]
        [DisplayName("Material")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowBeamMaterial
        {
            get { return mShowBeamMaterial; }
            set
            {
                if (mShowBeamMaterial != value)
                {
                    mShowBeamMaterial = value;
                    OnFilterPropertyChanged("ShowBeamMaterial", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show beam length with text
        /// </summary>
        [Category("Beam Details")]
        [Description("Displays the length of each beam as a numeric label.")]
        [DisplayName("Length")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowBeamLength
        {
            get { return mShowBeamLength; }
            set
            {
                if (mShowBeamLength != value)
                {
                    mShowBeamLength = value;
                    OnFilterPropertyChanged("ShowBeamLength", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to  show weight value
        /// </summary>
        [Category("Beam Details")]
        [Description("Displays a weight value on each beam.")]
        [DisplayName("Weight")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowBeamWeight
        {
            get { return mShowBeamWeight; }
            set
            {
                if (mShowBeamWeight != value)
                {
                    mShowBeamWeight = value;
                    OnFilterPropertyChanged("ShowBeamWeight", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to  show beams shrinked
        /// </summary>
        [Category("Beam Details")]
        [Description("Pulls beam back")]
        [DisplayName("Shrink")]
        [BooleanText("Yes", "No")]
        public bool ShowBeamShrink
        {
            get { return mShowBeamShrink; }
            set
            {
                if (mShowBeamShrink != value)
                {
                    mShowBeamShrink = value;
                    OnFilterPropertyChanged("ShowBeamShrink", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to  show Direction
        /// </summary>
        [Category("Beam Details")]
        [Description("Graphically display the start and end of beams.")]
        [DisplayName("Direction")]
        [BooleanText("Yes", "No")]
        public bool ShowBeamDirection
        {
            get { return mShowBeamDirection; }
            set
            {
                if (mShowBeamDirection != value)
                {
                    mShowBeamDirection = value;
                    OnFilterPropertyChanged("ShowBeamDirection", typeof(bool));
                }
            }
        }


        /// <summary>
        /// Gets set the number of snap points drawn on beams
        /// </summary>
        [Category("Beam Details")]
        [Description("The count of evenly spaced internal points that may be snapped to.")]
        [DisplayName("Snap Points")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0, 10)]
        public double BeamSnapPoints
        {
            get { return mBeamSnaps; }
            set
            {
                // Fractional input is truncated toward zero before comparing, so 3.7 is stored as
                // 3. Setting 3.2 when 3 is already stored raises no change.
                if (mBeamSnaps != (int)value)
                {
                    mBeamSnaps = (int)value;
                    OnFilterPropertyChanged("BeamSnapPoints", typeof(int));
                }
            }
        }

        #endregion


        #region Point Support Properties

        /// <summary>
        /// Gets or sets whether or not to show supports names in the graphic view
        /// </summary>
        [Category("Point Support Details")]
        [Description("Displays point support names.  Hint: Good names make it \r\neasier to keep track of results.")]
        [DisplayName("Name")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowPointSupportName
        {
            get { return mShowPointSupportName; }
            set
            {
                if (mShowPointSupportName != value)
                {
                    mShowPointSupportName = value;
                    OnFilterPropertyChanged("ShowPointSupportName", null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the point support name filter string
        /// </summary>
        [Category("Point Support Details")]
        [Description("Enter a list of names or prefix values to show only those items \r\nmatching the prefix. Examples:\r\n     A, B = Show if name starts with A or B\r\n     !C, D = Hide if name starts with C or D\r\nFor full 'regular expression syntax' prefix with @")]
        [DisplayName("  Name Filter")]
        public string PointSupportNameFilter
        {
            get { return mPointSupportNameFilter.FilterString; }
            set
            {
                if (mPointSupportNameFilter.FilterString != value)
                {
                    mPointSupportNameFilter.SetFilter(value);
                    OnFilterPropertyChanged("PointSupportNameFilter", null);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show the point support shape names in the graphic view
        /// </summary>
        [Category("Point Support Details")]
        [Description("Displays the name of the point support shape.")]
        [DisplayName("Shape")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowPointSupportShape
        {
            get { return mShowPointSupportShape; }
            set
            {
                if (mShowPointSupportShape != value)
                {
                    mShowPointSupportShape = value;
                    OnFilterPropertyChanged("ShowPointSupportShape", null);
                }
            }
        }

        #endregion

        #region Load Point Properties

        /// <summary>
        /// Gets or sets whether or not to show load point names in the graphic view
        /// </summary>
        [Category("Load Point Details")]
        [Description("Displays load point names.  Hint: Good names make it \r\neasier to keep track of results.")]
        [DisplayName("Name")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLoadPointName
        {
            get { return mShowLoadPointName; }
            set
            {
                if (mShowLoadPointName != value)
                {
                    mShowLoadPointName = value;
                    OnFilterPropertyChanged("ShowLoadPointName", null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the load point name filter string
        /// </summary>
        [Category("Load Point Details")]
        [Description("Enter a list of names or prefix values to show only those items \r\nmatching the prefix. Examples:\r\n     A, B = Show if name starts with A or B\r\n     !C, D = Hide if name starts with C or D\r\nFor full 'regular expression syntax' prefix with @")]
        [DisplayName("  Name Filter")]
        public string LoadPointNameFilter
        {
            get { return mLoadPointNameFilter.FilterString; }
            set
            {
                if (mLoadPointNameFilter.FilterString != value)
                {
                    mLoadPointNameFilter.SetFilter(value);
                    OnFilterPropertyChanged("LoadPointNameFilter", null);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show the load point shape names in the graphic view
        /// </summary>
        [Category("Load Point Details")]
        [Description("Displays the name of the load point shape.")]
        [DisplayName("Shape")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLoadPointShape
        {
            get { return mShowLoadPointShape; }
            set
            {
                if (mShowLoadPointShape != value)
                {
                    mShowLoadPointShape = value;
                    OnFilterPropertyChanged("ShowLoadPointShape", null);
                }
            }
        }

        #endregion
        
        #region Line Support Properties

        /// <summary>
        /// Gets or sets whether or not to show line support names in the graphic view
        /// </summary>
        [Category("Line Support Details")]
        [Description("Displays line support names on each and every support.  This can get \r\nugly very quickly if you have a lot of line supports.  Hint: With line supports it is very good to use the Model | Rename \r\nfunction to name line supports systematically.  Select line supports and name them in groups, such as W for wall, B for base, \r\netc.  This will help you filter the display and locate results.")]
        [DisplayName("Name")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLineSupportName
        {
            get { return mShowLineSupportName; }
            set
            {
                if (mShowLineSupportName != value)
                {
                    mShowLineSupportName = value;
                    OnFilterPropertyChanged("ShowLineSupportName", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets the line support name filter string
        /// </summary>
        [Category("Line Support Details")]
        [Description("Enter a list of names or prefix values to show only those items \r\nmatching the prefix. Examples:\r\n     A, B = Show if name starts with A or B\r\n     !C, D = Hide if name starts with C or D\r\nFor full 'regular expression syntax' prefix with @")]
        [DisplayName("  Name Filter")]
        public string LineSupportNameFilter
        {
            get { return mLineSupportNameFilter.FilterString; }
            set
            {
                if (mLineSupportNameFilter.FilterString != value)
                {
                    mLineSupportNameFilter.SetFilter(value);
                    OnFilterPropertyChanged("LineSupportNameFilter", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show line support thicknesses in the graphic view
        /// </summary>
        [Category("Line Support Details")]
        [Description("Displays the likne support thickness value in the Model view.")]
        [DisplayName("Thickness")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLinrSupportThickness
        {
            get { return mShowLineSupportThickness; }
            set
            {
                if (mShowLineSupportThickness != value)
                {
                    mShowLineSupportThickness = value;
                    OnFilterPropertyChanged("ShowLineSupportThickness", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show the line support material names in the graphic view
        /// </summary>
        [Category("Line Support Details")]
        [Description("Displays the material of line supports elements.  Steel, Wood, \r\nConcrete, Aluminum, Masonry, or Other.")]
        [DisplayName("Material")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLineSupportMaterial
        {
            get { return mShowLineSupportMaterial; }
            set
            {
                if (mShowLineSupportMaterial != value)
                {
                    mShowLineSupportMaterial = value;
                    OnFilterPropertyChanged("ShowLineSupportMaterial", typeof(bool));
                }
            }
        }


        /// <summary>
        /// Gets or sets whether or not to show line support surface areas in the graphic view
        /// </summary>
        [Category("Line Support Details")]
        [Description("Displays labels showing the surface area of each line support element.")]
        [DisplayName("Area")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLineSupportArea
        {
            get { return mShowLineSupportArea; }
            set
            {
                if (mShowLineSupportArea != value)
                {
                    mShowLineSupportArea = value;
                    OnFilterPropertyChanged("ShowLineSupportArea", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show line support weight values
        /// </summary>
        [Category("Line Support Details")]
        [Description("Displays the weight of each line support element in the Model View.")]
        [DisplayName("Weight")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLineSupportWeight
        {
            get { return mShowLineSupportWeight; }
            set
            {
                if (mShowLineSupportWeight != value)
                {
                    mShowLineSupportWeight = value;
                    OnFilterPropertyChanged("ShowLineSupportWeight", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show shrinking of line supports
        /// </summary>
        [Category("Line Support Details")]
        [Description("Draws line support elements slightly smaller so that you can see \r\nall sides of the line support.  This may help you to see holes in the mesh more easily.")]
        [DisplayName("Shrink")]
        [BooleanText("Yes", "No")]
        public bool ShowLineSupportShrink
        {
            get { return mShowLineSupportShrink; }
            set
            {
                if (mShowLineSupportShrink != value)
                {
                    mShowLineSupportShrink = value;
                    OnFilterPropertyChanged("ShowLineSupportShrink", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show the line support handler snap points
        /// </summary>
        [Category("Line Support Details")]
        [Description("The count of evenly spaced internal points that may be snapped to.")]
        [DisplayName("Snap Points")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0, 10)]
        public double LineSupportSnapPoints
        {
            get { return mLineSupportSnaps; }
            set
            {
                // Same truncating rule as the beam snap points. The grid range of 0 to 10 is not
                // enforced in the setter itself.
                if (mLineSupportSnaps != (int)value)
                {
                    mLineSupportSnaps = (int)value;
                    OnFilterPropertyChanged("LineSupportSnapPoints", typeof(int));
                }
            }
        }

        #endregion

        #region Area Properties

        /// <summary>
        /// Gets or sets whether or not to show area boundary names in the graphic view
        /// </summary>
        [Category("Boundary Details")]
        [Description("Displays boundary names on each area.")]
        [DisplayName("Name")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowAreaName
        {
            get { return mShowAreaName; }
            set
            {
                if (mShowAreaName != value)
                {
                    mShowAreaName = value;
                    OnFilterPropertyChanged("ShowAreaName", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets the area boundary name filter string
        /// </summary>
        [Category("Boundary Details")]
        [Description("Enter a list of names or prefix values to show only those items \r\nmatching the prefix. Examples:\r\n     A, B = Show if name starts with A or B\r\n     !C, D = Hide if name starts with C or D\r\nFor full 'regular expression syntax' prefix with @")]
        [DisplayName("  Name Filter")]
        public string AreaNameFilter
        {
            get { return mAreaNameFilter.FilterString; }
            set
            {
                if (mAreaNameFilter.FilterString != value)
                {
                    mAreaNameFilter.SetFilter(value);
                    OnFilterPropertyChanged("AreaNameFilter", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show area boundary thicknesses in the graphic view
        /// </summary>
        [Category("Boundary Details")]
        [Description("Displays area thickness values in the Model view.")]
        [DisplayName("Thickness")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowAreaThickness
        {
            get { return mShowAreaThickness; }
            set
            {
                if (mShowAreaThickness != value)
                {
                    mShowAreaThickness = value;
                    OnFilterPropertyChanged("ShowAreaThickness", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show area boundary material names in the graphic view
        /// </summary>
        [Category("Boundary Details")]
        [Description("Displays material information of concrete boundary elements.")]
        [DisplayName("Material")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowAreaMaterial
        {
            get { return mShowAreaMaterial; }
            set
            {
                if (mShowAreaMaterial != value)
                {
                    mShowAreaMaterial = value;
                    OnFilterPropertyChanged("ShowAreaMaterial", typeof(bool));
                }
            }
        }


        /// <summary>
        /// Gets or sets whether or not to show area boundary surface areas in the graphic view
        /// </summary>
        [Category("Boundary Details")]
        [Description("Displays labels showing the surface area of each area.")]
        [DisplayName("Area")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowAreaArea
        {
            get { return mShowAreaArea; }
            set
            {
                if (mShowAreaArea != value)
                {
                    mShowAreaArea = value;
                    OnFilterPropertyChanged("ShowAreaArea", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show area boundary weight values in the graphic view
        /// </summary>
        [Category("Boundary Details")]
        [Description("Displays the weight of each area in the Model view.")]
        [DisplayName("Weight")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowAreaWeight
        {
            get { return mShowAreaWeight; }
            set
            {
                if (mShowAreaWeight != value)
                {
                    mShowAreaWeight = value;
                    OnFilterPropertyChanged("ShowAreaWeight", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show area vertex names text
        /// </summary>
        [Category("Vertex Details")]
        [Description("Shows area vertex names.")]
        [DisplayName("  Names")]
        [BooleanText("Yes", "No")]
        public bool ShowAreaVertexNames
        {
            get { return mShowAreaVertexNames; }
            set
            {
                if (mShowAreaVertexNames != value)
                {
                    mShowAreaVertexNames = value;
                    OnFilterPropertyChanged("ShowAreaVertexNames", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show area baoundaries shrinked
        /// </summary>
        [Category("Boundary Details")]
        [Description("Draws boundaries slightly smaller so that you can see all sides of \r\nthe area.  This may help you to see holes in the mesh more easily, or to work with vertices without selecting areas.")]
        [DisplayName("Shrink")]
        [BooleanText("Yes", "No")]
        public bool ShowAreaShrink
        {
            get { return mShowAreaShrink; }
            set
            {
                if (mShowAreaShrink != value)
                {
                    mShowAreaShrink = value;
                    OnFilterPropertyChanged("ShowAreaShrink", typeof(bool));
                }
            }
        }


        /// <summary>
        /// Gets or sets whether or not to show the area boundary handler snap points
        /// </summary>
        [Category("Boundary Details")]
        [Description("The count of evenly spaced internal points along each side that may be snapped to.")]
        [DisplayName("Snap Points")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0, 10)]
        public double AreaSnapPoints
        {
            get { return mAreaSnaps; }
            set
            {
                // Same truncating rule as the beam snap points. The value is stored as an int but
                // exposed as a double for the unit-aware grid editor.
                if (mAreaSnaps != (int)value)
                {
                    mAreaSnaps = (int)value;
                    OnFilterPropertyChanged("AreaSnapPoints", typeof(int));
                }
            }
        }
        #endregion

        #region Area Display

        /// <summary>
        /// Gets or sets whether or not to show area vertices
        /// </summary>
        [BooleanText("Yes", "No")]
        [Description("Draws area vertices.")]
        [Category("Show or Hide")]
        [DisplayName("Vertices")]
        public bool ShowAreaVertices
        {
            get { return mShowAreaVertices; }
            set
            {
                if (mShowAreaVertices != value)
                {
                    mShowAreaVertices = value;
                    OnFilterPropertyChanged("ShowAreaVertices", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Draws the meshes on plate?
        /// </summary>
        [Description("Displays plate mesh on each area.")]
        [BooleanText("Shown", "Hidden")]
        [DisplayName("Meshed Plates")]
        [Category("Show or Hide")]
        public bool ShowMeshedPlates
        {
            get { return mShowMeshedPlates; }
            set
            {
                if (mShowMeshedPlates != value)
                {
                    mShowMeshedPlates = value;
                    OnFilterPropertyChanged("ShowMeshedPlates", typeof(bool));
                }
            }
        }

        #endregion

        #region Load Display

        /// <summary>
        /// Gets or sets whether or not to show load point loads in the graphic view.
        /// </summary>
        [DisplayName("Load Point Loads")]
        [BooleanText("Shown", "Hidden")]
        [Description("Displays load point forces and moments in the Model view.")]
        [Category("Load Details")]
        public bool ShowLoadPointLoads
        {
            // The stored flag is only one of three conditions. The getter also requires loads to
            // be shown and load points to be visible, unless loads on hidden objects are allowed.
            // The setter compares and stores only the raw flag.
            get { return mShowLoadPointLoads && mShowLoads && (mShowLoadPoints || mLoadsOnHiddenObjects); }
            set
            {
                if (mShowLoadPointLoads != value)
                {
                    mShowLoadPointLoads = value;
                    OnFilterPropertyChanged("ShowLoadPointLoads", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show beam loads in the graphic view.
        /// </summary>
        [BooleanText("Shown", "Hidden")]
        [Description("Displays beam loads in the Model view.")]
        [Category("Load Details")]
        [DisplayName("Beam Loads")]
        public bool ShowBeamLoads
        {
            // The effective value depends on ShowLoads, ShowBeams and LoadsOnHiddenObjects. This
            // is why the ShowBeams setter also raises a change for ShowBeamLoads.
            get { return mShowBeamLoads && mShowLoads && (mShowBeams || mLoadsOnHiddenObjects); }
            set
            {
                if (mShowBeamLoads != value)
                {
                    mShowBeamLoads = value;
                    OnFilterPropertyChanged("ShowBeamLoads", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show area loads in the graphic view.
        /// </summary>
        [Category("Load Details")]
        [Description("Displays area loads in the Model view.")]
        [BooleanText("Shown", "Hidden")]
        [DisplayName("Area Loads")]
        public bool ShowAreaLoads
        {
            // The effective value depends on ShowLoads, ShowAreas and LoadsOnHiddenObjects. This
            // is why the ShowAreas setter also raises a change for ShowAreaLoads.
            get { return mShowAreaLoads && mShowLoads && (mShowAreas||mLoadsOnHiddenObjects); }
            set
            {
                if (mShowAreaLoads != value)
                {
                    mShowAreaLoads = value;
                    OnFilterPropertyChanged("ShowAreaLoads", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to show load magnitudes on objects
        /// </summary>
        [Category("Load Details")]
        [Description("Controls whether or not load magnitudes are shown along with \r\nthe load arrows in the Model view.  By turning this option off, you can unclutter a view with many loads in it, \r\nwhile still being able to select and edit the loads graphically.")]
        [DisplayName("Show Values")]
        [BooleanText("Yes", "No")]
        public bool ShowLoadValues
        {
            get { return mShowLoadValues; }
            set
            {
                if (mShowLoadValues != value)
                {
                    mShowLoadValues = value;
                    OnFilterPropertyChanged("ShowLoadValues", typeof(bool));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show loads on hidden objects
        /// </summary>
        [DisplayName("On Hidden Objects")]
        [BooleanText("Yes", "No")]
        [Description("Select this option if you want to see all the loads in a load \r\ncase, even if the loaded objects (beams, or line supports) are not visible.  The default option is to show only \r\nloads on visible objects.")]
        [Category("Load Details")]
        public bool LoadsOnHiddenObjects
        {
            get { return mLoadsOnHiddenObjects; }
            set
            {
                if (mLoadsOnHiddenObjects != value)
                {
                    // Changing this flag alters the computed getters of the per-object load
                    // properties, so each of them is notified as well as the flag itself.
                    mLoadsOnHiddenObjects = value;
                    OnFilterPropertyChanged("LoadsOnHiddenObjects", typeof(bool));
                    OnFilterPropertyChanged("ShowLoadPointLoads", typeof(bool));
                    OnFilterPropertyChanged("ShowSettlements", typeof(bool));
                    OnFilterPropertyChanged("ShowBeamUniform", typeof(bool));
                    OnFilterPropertyChanged("ShowBeamLoads", typeof(bool));
                    OnFilterPropertyChanged("ShowLineSupportLoads", typeof(bool));
                    OnFilterPropertyChanged("ShowAreaLoads", typeof(bool));
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the model draw mode
        /// </summary>
        [Browsable(false)]
        public DrawMode DrawMode
        {
            get { return mDrawMode; }
            set
            {
                if (mDrawMode != value)
                {
                    mDrawMode = value;
                    OnFilterPropertyChanged("DrawMode", null);
                }
            }
        }

        /// <summary>
        /// Recompute service load cases
        /// </summary>
        /// <param name="change">Project change</param>
        public void OnChange(Change change)
        {
            // Only data or project changes rebuild the list. With no open project the list is
            // emptied, so VisibleServiceCase then returns null.
            if (CB.Controller.IsProjectOpen)
            {
                if ((change.Type == ChangeType.Data) || (change.Type == ChangeType.Project))
                {
                    // The list is rebuilt in place rather than replaced, because the field is
                    // readonly and the same ObservableCollection instance is handed out through
                    // VisibleLoadCaseOptions to anything bound to it.
                    mServiceCases.Clear();
                    // Cases that have loads are listed first and empty cases after them, so both
                    // the drop-down order and the fallback choice below favour cases with loads.
                    foreach (ServiceCase sc in CB.Controller.Project.ServiceCases)
                    {
                        if (!sc.IsEmpty)
                            mServiceCases.Add(sc);
                    }

                    foreach (ServiceCase sc in CB.Controller.Project.ServiceCases)
                    {
                        if (sc.IsEmpty)
                            mServiceCases.Add(sc);
                    }

                    // The previously chosen case is kept if an entry with the same ID is still
                    // listed. Null entries are skipped rather than dereferenced.
                    LoadCase visibleCase = mServiceCases.FirstOrDefault(c => c != null ? c.ID == mVisibleServiceCase : false);
                    if (visibleCase == null)
                    {
                        // Force Update
                        mVisibleServiceCase = -2;
                        // Because non-empty cases were added first, the fallback prefers the first
                        // case that has loads and only picks an empty case when none have loads.
                        visibleCase = mServiceCases.FirstOrDefault();

                        if (visibleCase != null)
                            mVisibleServiceCase = visibleCase.ID;
                    }
                }
            }
            else
                mServiceCases.Clear();
        }

        /// <summary>
        /// Get the observable list of service cases
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<LoadCase> VisibleLoadCaseOptions
        {
            get { return mServiceCases; }
        }

        /// <summary>
        /// Gets or sets the visible fundamental load case for displaying of loads in the model draw mode.
        /// </summary>
        [Browsable(false)]
        public LoadCase VisibleServiceCase
        {
            get
            {
                // Lookup by ID against the current list. It returns null when the ID is -2 or when
                // the case was removed since the last rebuild.
                return mServiceCases.FirstOrDefault(c => (c != null) ? c.ID == mVisibleServiceCase : false);
            }
            set
            {
                // A case that is null or not in the current list is silently ignored. This keeps
                // the stored ID pointing at a listed case or at the -2 sentinel.
                if ((value != null) && mServiceCases.Contains(value))
                {
                    if (mVisibleServiceCase != value.ID)
                    {
                        mVisibleServiceCase = value.ID;
                        OnFilterPropertyChanged("VisibleServiceCase", typeof(int));
                    }
                }
            }
        }

        /// <summary>
        /// Gets a boolean value indicating if the a property is visible.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="categoryName">The name of the category.</param>
        /// <returns>A boolean value indicating if the specified property should be visible.</returns>
        public override bool Visible(string propertyName, string categoryName)
        {
            // With no open project, every property and category is hidden.
            if (CB.Controller.IsProjectOpen)
            {
                // Category checks come first, so a property in one of these categories never
                // reaches the property-name cases further down.
                if (categoryName == "Beam Details")
                {
                    return CB.Controller.Project.Beams.Any() && mShowBeams;
                }
                else if (categoryName == "Point Support Details")
                {
                    return (CB.Controller.Project.PointSupports.Count() > 0) && mShowPointSupports;
                }
                else if (categoryName == "Load Point Details")
                {
                    return (CB.Controller.Project.LoadPoints.Count() > 0) && mShowLoadPoints;
                }
                else if (categoryName == "Line Support Details")
                {
                    return (CB.Controller.Project.LineSupports.Count() > 0) && mShowLineSupports;
                }
                else if (propertyName == "ShowMeshedPlates")
                {
                    return CB.Controller.Project.Areas.Any(a => a.AutoMeshPlates);
                }
                else if (propertyName == "ShowAreaVertices")
                {
                    return (CB.Controller.Project.Model.Vertices.Count() > 0);
                }
                else if (propertyName == "ShowAreaVertexNames")
                {
                    return ShowAreaVertices;
                }
                else if (categoryName == "Boundary Details")
                {
                    // When no area uses automatic plate meshing, the thickness, material and
                    // weight entries are hidden while the rest of the category still follows the
                    // area count.
                    if (!CB.Controller.Project.Areas.Any(a => a.AutoMeshPlates))
                    {
                        if ((propertyName == "ShowAreaThickness") || (propertyName == "ShowAreaMaterial") || (propertyName == "ShowAreaWeight"))
                        {
                            return false;
                        }
                    }
                    return (CB.Controller.Project.Areas.Count() > 0)  && mShowAreas;
                }
                else if (categoryName == "Load Details")
                {
                    // Load details are hidden unless the Model view is active and the visible case
                    // holds loads. When this returns nothing here, the property-name switch below
                    // still decides.
                    if ((VisibleServiceCase == null) || (VisibleServiceCase.LoadCount == 0) || !mShowLoads ||
                        (BaseGraphics.ActiveViewType != GraphicMode.Model))
                    {
                        return false;
                    }
                }
                else if (categoryName == "Drawing")
                {
                    return BaseGraphics.ActiveViewType == GraphicMode.Model;
                }

                // The loads toggle itself only applies in the Model view.
                if ((propertyName == "ShowLoads") && (BaseGraphics.ActiveViewType != GraphicMode.Model))
                {
                    return false;
                }
                // and LoadFliters
                switch (propertyName)
                {
                    case "ShowShearZones":
                        if ((CB.Controller.Project.PointSupports.Count() > 0) ||
                            (CB.Controller.Project.LineSupports.Count() > 0) ||
                            (CB.Controller.Project.Beams.Count() > 0) ||
                            (CB.Controller.Project.LoadPoints.Count() > 0))
                        {
                            return true;
                        }
                        return false;

                    case "ShowBeams":
                        return CB.Controller.Project.Beams.Count() > 0;

                    case "ShowPointSupports":
                        return CB.Controller.Project.PointSupports.Count() > 0;

                    case "ShowLoadPoints":
                        return CB.Controller.Project.LoadPoints.Count() > 0;

                    case "ShowLineSupports":
                        return CB.Controller.Project.LineSupports.Count() > 0;

                    case "ShowAreas":
                        return CB.Controller.Project.Areas.Count() > 0;

                    case "ShowLoads":
                    case "ShowLoadPointLoads":
                    case "ShowSettlements":
                    case "ShowBeamLoads":
                    case "ShowLineSupportLoads":
                    case "ShowAreaLoads":
                    case "ShowGeneratedLoads":
                    case "ShowLoadValues":
                    case "LoadsOnHiddenObjects":
                    {
                        // Every load option is hidden when there is no visible case or it holds no
                        // loads. A negative count is treated as empty.
                        if ((VisibleServiceCase == null) || (VisibleServiceCase.LoadCount <= 0))
                            return false;
                        else if (propertyName == "ShowLoads")
                            return true;
                        else
                        {
                            switch (propertyName)
                            {
                                case "ShowLoadPointLoads":
                                    // Load point loads are offered only while load points are
                                    // shown, whatever LoadsOnHiddenObjects says.
                                    if (mShowLoadPoints)
                                        return VisibleServiceCase.NodeLoads.Any();
                                    return false;
                                case "ShowBeamLoads":
                                    if (mShowBeams)
                                        return VisibleServiceCase.MemberLoads.Any(ml => ml.Element.Source == MemberSource.Beam);
                                    return false;
                                case "ShowLineSupportLoads":
                                    if (mShowLineSupports)
                                        return VisibleServiceCase.MemberLoads.Any(ml => ml.Element.Source == MemberSource.LineSupport);
                                    return false;
                                case "ShowAreaLoads":
                                case "ShowGeneratedLoads":
                                    // Area loads and generated loads are offered whenever the case
                                    // has any area load, whether or not areas are shown.
                                    return VisibleServiceCase.AreaLoads.Count() > 0;
                                case "ShowLoadValues":
                                case "LoadsOnHiddenObjects":
                                    return true;
                            }
                            return false;
                        }
                    }

                }
                // Properties not handled above fall through to the base class rules.
                return base.Visible(propertyName, categoryName);
            }
            return false;

        }

        /// <summary>
        /// Checks the load case of a project data object.
        /// </summary>
        /// <param name="dataObj">The data object.</param>
        /// <returns>Check of the load case of a project data object.</returns>
        private bool isCaseVisible(IXRARIX.Data.BaseData dataObj)
        {
            // Anything that is not a Load counts as not visible.
            Load load = dataObj as Load;
            if (load == null)
                return false;

            // In the Model view only loads of the chosen service case count. In the Results view a
            // load counts when the visible result case depends on its parent case; in any other
            // view nothing counts.
            if (BaseGraphics.ActiveViewType == GraphicMode.Model)
                return load.Parent == this.VisibleServiceCase;
            else if (BaseGraphics.ActiveViewType == GraphicMode.Results)
            {
                ResultCase res = ResultFilter.Filter.VisibleResultCase;
                return (res != null) && res.DependsOn(load.Parent);
            }

            return false;
        }

        /// <summary>
        /// Returns a value indicating if the specified category should start expanded.
        /// </summary>
        /// <param name="categoryName">The category name.</param>
        /// <returns>True if the category should be expanded; otherwise false.</returns>
        public override bool CategoryStartsExpanded(string categoryName)
        {
            // These detail categories start collapsed to keep the grid short. Any other category
            // uses the base rule.
            if (categoryName == "Beam Details")
                return false;
            else if (categoryName == "Point Support Details")
                return false;
            else if (categoryName == "Load Point Details")
                return false;
            else if (categoryName == "Line Support Details")
                return false;
            else if (categoryName == "Boundary Details")
                return false;
            else if (categoryName == "Load Details")
                return false;

            return base.CategoryStartsExpanded(categoryName);
        }

        /// <summary>
        /// Returns a list of string values for a possible drop down property in the property grid.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>A list of string values for a possible drop down property in the property grid.</returns>
        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            // Options list every service case by name, including empty ones, unlike the ordered
            // list used for VisibleLoadCaseOptions.
            if (CB.Controller.IsProjectOpen && propertyName == "VisibleServiceCaseName")
            {
                return CB.Controller.Project.ServiceCases.Select(s => s.Name).ToList();
            }

            return new List<string>();
        }

        /// <summary>
        /// Returns true if the data item passes the rules defined in the name / regex filter options.
        /// </summary>
        /// <param name="data">The data item.</param>
        /// <returns>True if the data item passes the rules defined in the name / regex filter options; otherwise false.</returns>
        public override bool PassesNameFilter(IXRARIX.Data.IBaseData data)
        {
            // Loads always pass, regardless of source
            if (data is Load)
                return true;

            // Each object type is matched against its own name filter. Members are split by
            // source, and a member whose source is neither beam nor line support falls through and
            // passes.
            if (data is PointSupport)
            {
                return mPointSupportNameFilter.IsMatch(data.Name);
            }
            else if (data is Member)
            {
                if (((Member)data).Source == MemberSource.Beam)
                {
                    return mBeamNameFilter.IsMatch(data.Name);
                }
                else if (((Member)data).Source == MemberSource.LineSupport)
                {
                    return mLineSupportNameFilter.IsMatch(data.Name);
                }
            }
            else if (data is Area)
            {
                return mAreaNameFilter.IsMatch(data.Name);
            }
            else if (data is LoadPoint)
            {
                return mLoadPointNameFilter.IsMatch(data.Name);
            }

            // Types with no filter of their own always pass.
            return true;
        }
        
        /// <summary>
        /// Writes the state of the visual aids to a binary stream.
        /// </summary>
        /// <param name="stream">A binary write stream in which to store the state.</param>
        public override void Write(BinaryWriter stream)
        {
            // This leading version number is what Read compares against. When the layout changes,
            // raise it here, in the trailer, and in the expected version passed to CheckVersion,
            // and give each new read a version guard.
            stream.Write(20241104);
            
            base.Write(stream);

            stream.Write(mShowBeams);
            stream.Write(mShowBeamName);
            stream.Write(mShowBeamShape);
            stream.Write(mShowBeamMaterial);
            stream.Write(mShowBeamOrientation);
            stream.Write(mShowBeamLength);
            stream.Write(mShowBeamWeight);
            stream.Write(mShowBeamShrink);
            stream.Write(mShowBeamDirection);

            stream.Write(mShowPointSupports);
            stream.Write(mShowPointSupportName);
            stream.Write(mShowPointSupportShape);
            stream.Write(mShowColumnLines);
            stream.Write(mShowDimensionLines);

            stream.Write(mShowLoadPoints);
            stream.Write(mShowLoadPointName);
            stream.Write(mShowLoadPointShape);

            stream.Write(mShowLineSupports);
            stream.Write(mShowLineSupportName);
            stream.Write(mShowLineSupportThickness);

            stream.Write(mShowLineSupportMaterial);
            stream.Write(mShowLineSupportArea);
            stream.Write(mShowLineSupportWeight);
            stream.Write(mShowLineSupportShrink);

            stream.Write(mShowAreas);
            stream.Write(mShowAreaName);
            stream.Write(mShowAreaThickness);

            stream.Write(mShowAreaMaterial);
            stream.Write(mShowAreaArea);
            stream.Write(mShowAreaWeight);
            stream.Write(mShowAreaShrink);

            stream.Write(mShowAreaVertices);
            stream.Write(mShowAreaVertexNames);
            stream.Write(mShowMeshedPlates);

            stream.Write(mShowLoads);
            stream.Write(mShowLoadPointLoads);
            stream.Write(mShowBeamLoads);
            stream.Write(mShowLineSupportLoads);
            stream.Write(mShowAreaLoads);
            stream.Write(mShowLoadValues);
            stream.Write(mLoadsOnHiddenObjects);

            stream.Write(mBeamSnaps);
            stream.Write(mLineSupportSnaps);
            stream.Write(mAreaSnaps);

            stream.Write(mVisibleServiceCase);
            stream.Write((int)mDrawMode);

            mBeamNameFilter.Write(stream);
            mPointSupportNameFilter.Write(stream);
            mLineSupportNameFilter.Write(stream);
            mLoadPointNameFilter.Write(stream);
            mAreaNameFilter.Write(stream);
            // The version is written again at the end as a trailer. Read verifies it after the
            // last field, so any new field must go before this line and get a matching read
            // guarded by a version check.
            stream.Write(20241104);
        }

        /// <summary>
        /// Reads the state of the visual aids from a binary stream.
        /// </summary>
        /// <param name="stream">A binary read stream containing the state.</param>
        public override void Read(BinaryReader stream)
        {
            // The expected version must match the number Write emits. Streams with a lower version
            // still load through the version branches below.
            int version = Core.Interfaces.ReadFile.CheckVersion(stream, "VAModelFilter", 20241104);

            base.Read(stream);

            mShowBeams = stream.ReadBoolean();
            mShowBeamName = stream.ReadBoolean();
            mShowBeamShape = stream.ReadBoolean();
            mShowBeamMaterial = stream.ReadBoolean();
            mShowBeamOrientation = stream.ReadBoolean();
            mShowBeamLength = stream.ReadBoolean();
            mShowBeamWeight = stream.ReadBoolean();
            mShowBeamShrink = stream.ReadBoolean();
            // Streams older than 20160715 hold an extra boolean at this position. It is read and
            // discarded only to keep the following reads aligned; removing it would shift every
            // later field by one byte.
            if (version < 20160715)
                stream.ReadBoolean();
            // Fields written from version 20241104 on carry the beam direction flag; older streams
            // lack it, and the && short-circuit skips the read so the stream stays aligned. The
            // flag then defaults to false.
            mShowBeamDirection = (version >= 20241104) && stream.ReadBoolean();
            mShowPointSupports = stream.ReadBoolean();
            mShowPointSupportName = stream.ReadBoolean();
            mShowPointSupportShape = stream.ReadBoolean();
            mShowColumnLines = stream.ReadBoolean();
            mShowDimensionLines = stream.ReadBoolean();

            mShowLoadPoints = stream.ReadBoolean();
            mShowLoadPointName = stream.ReadBoolean();
            mShowLoadPointShape = stream.ReadBoolean();

            mShowLineSupports = stream.ReadBoolean();
            mShowLineSupportName = stream.ReadBoolean();
            mShowLineSupportThickness = stream.ReadBoolean();

            mShowLineSupportMaterial = stream.ReadBoolean();
            mShowLineSupportArea = stream.ReadBoolean();
            mShowLineSupportWeight = stream.ReadBoolean();
            mShowLineSupportShrink = stream.ReadBoolean();
            // Streams older than 20160715 hold one more boolean after the line support shrink
            // flag. It is consumed and dropped so the area fields line up.
            if (version < 20160715) // LS SnapPoints
                stream.ReadBoolean();
            // Streams older than 20170907 hold three more booleans here. All three must be skipped
            // before the area flags, or every following value is read from the wrong offset.
            if (version < 20170907)
            {
                stream.ReadBoolean();  // Support Stations
                stream.ReadBoolean();  // Support Stations Bars
                stream.ReadBoolean();  // Support Stations Dimensions
            }

            mShowAreas = stream.ReadBoolean();
            mShowAreaName = stream.ReadBoolean();
            mShowAreaThickness = stream.ReadBoolean();

            mShowAreaMaterial = stream.ReadBoolean();
            mShowAreaArea = stream.ReadBoolean();
            mShowAreaWeight = stream.ReadBoolean();
            mShowAreaShrink = stream.ReadBoolean();

            mShowAreaVertices = stream.ReadBoolean();
            mShowAreaVertexNames = stream.ReadBoolean();
            mShowMeshedPlates = stream.ReadBoolean();

            mShowLoads = stream.ReadBoolean();
            mShowLoadPointLoads = stream.ReadBoolean();
            mShowBeamLoads = stream.ReadBoolean();
            mShowLineSupportLoads = stream.ReadBoolean();
            mShowAreaLoads = stream.ReadBoolean();
            mShowLoadValues = stream.ReadBoolean();
            mLoadsOnHiddenObjects = stream.ReadBoolean();

            // Snap counts are clamped to 0..10 on load, the same range the property grid allows
            // through the Units attribute. For example, a stored 15 becomes 10 and a stored -3
            // becomes 0.
            mBeamSnaps = stream.ReadInt32();
            if (mBeamSnaps < 0)
                mBeamSnaps = 0;
            else if (mBeamSnaps > 10)
                mBeamSnaps = 10;

            mLineSupportSnaps = stream.ReadInt32();
            if (mLineSupportSnaps < 0)
                mLineSupportSnaps = 0;
            else if (mLineSupportSnaps > 10)
                mLineSupportSnaps = 10;

            mAreaSnaps = stream.ReadInt32();
            if (mAreaSnaps < 0)
                mAreaSnaps = 0;
            else if (mAreaSnaps > 10)
                mAreaSnaps = 10;

            // The stored ID may not exist in the open project. OnChange falls back to the first
            // listed case when no case matches it.
            mVisibleServiceCase = stream.ReadInt32();
            mDrawMode = (DrawMode)stream.ReadInt32();
            // Streams older than 20241029 hold a boolean after the draw mode. It is read and
            // ignored; the name filters that follow depend on it being consumed.
            if (version < 20241029)
                stream.ReadBoolean();

            // Name filters were only written from 20180518 on. Older streams keep the empty
            // filters set by the constructor, which leaves those filters as they were before Read.
            if (version >= 20180518)
            {
                mBeamNameFilter.Read(stream);
                mPointSupportNameFilter.Read(stream);
                mLineSupportNameFilter.Read(stream);
                mLoadPointNameFilter.Read(stream);
                mAreaNameFilter.Read(stream);
            }
            // The closing version marker that Write appends is checked here, so a reader that
            // consumed too many or too few bytes is detected at this point rather than in the next
            // object in the stream.
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);

            // An empty property name raises a change notification for every property at once, so
            // bindings and the grid refresh after all fields have been replaced.
            OnPropertyChanged("");

        }


        #region Private Fields

        /// <summary>
        /// Indicates whether or not to show beams in the graphic view.
        /// </summary>
        private bool mShowBeams;

        /// <summary>
        /// Indicates whether or not to show beam names in the graphic view.
        /// </summary>
        private bool mShowBeamName;

        /// <summary>
        /// Indicates whether or not to show beam shapes in the graphic view.
        /// </summary>
        private bool mShowBeamShape;

        /// <summary>
        /// Indicates whether or not to show beam materials in the graphic view.
        /// </summary>
        private bool mShowBeamMaterial;

        /// <summary>
        /// Indicates whether or not to show beam orientation in the graphic view.
        /// </summary>
        private bool mShowBeamOrientation;

        /// <summary>
        /// Indicates whether or not to show beam lengths in the graphic view.
        /// </summary>
        private bool mShowBeamLength;

        /// <summary>
        /// Indicates whether or not to show beam weights in the graphic view.
        /// </summary>
        private bool mShowBeamWeight;

        /// <summary>
        /// Indicates whether or not to show beam shrink in the graphic view.
        /// </summary>
        private bool mShowBeamShrink;

        /// <summary>
        /// Indicates whether or not to show beam direction in the graphic view.
        /// </summary>
        private bool mShowBeamDirection;

        /// <summary>
        /// Indicates whether or not to show point supports in the graphic view.
        /// </summary>
        private bool mShowPointSupports;

        /// <summary>
        /// Indicates whether or not to show point support names in the graphic view.
        /// </summary>
        private bool mShowPointSupportName;

        /// <summary>
        /// Indicates whether or not to show point support shapes in the graphic view.
        /// </summary>
        private bool mShowPointSupportShape;

        /// <summary>
        /// Indicates whether or not to show load points in the graphic view.
        /// </summary>
        private bool mShowLoadPoints;

        /// <summary>
        /// Indicates whether or not to show load point names in the graphic view.
        /// </summary>
        private bool mShowLoadPointName;

        /// <summary>
        /// Indicates whether or not to show load point shapes in the graphic view.
        /// </summary>
        private bool mShowLoadPointShape;

        /// <summary>
        /// Indicates whether or not to show line supports in the graphic view.
        /// </summary>
        private bool mShowLineSupports;

        /// <summary>
        /// Indicates whether or not to show line support names in the graphic view.
        /// </summary>
        private bool mShowLineSupportName;

        /// <summary>
        /// Indicates whether or not to show line support thicknesses in the graphic view.
        /// </summary>
        private bool mShowLineSupportThickness;

        /// <summary>
        /// Indicates whether or not to show line support material names in the graphic view.
        /// </summary>
        private bool mShowLineSupportMaterial;

        /// <summary>
        /// Indicates whether or not to show line support surface areas in the graphic view.
        /// </summary>
        private bool mShowLineSupportArea;

        /// <summary>
        /// Indicates whether or not to show line support weights in the graphic view.
        /// </summary>
        private bool mShowLineSupportWeight;

        /// <summary>
        /// Indicates whether or not to show line support shrink in the graphic view.
        /// </summary>
        private bool mShowLineSupportShrink;

        /// <summary>
        /// Indicates whether or not to show column lines in the graphic view.
        /// </summary>
        private bool mShowColumnLines;

        /// <summary>
        /// Indicates whether or not to show dimension lines in the graphic view.
        /// </summary>
        private bool mShowDimensionLines;

        /// <summary>
        /// Indicates whether or not to concrete area boundaries in the graphic view.
        /// </summary>
        private bool mShowAreas;

        /// <summary>
        /// Indicates whether or not to show area boundary names in the graphic view.
        /// </summary>
        private bool mShowAreaName;

        /// <summary>
        /// Indicates whether or not to show area boundary thicknesses in the graphic view.
        /// </summary>
        private bool mShowAreaThickness;

        /// <summary>
        /// Indicates whether or not to show area boundary material names in the graphic view.
        /// </summary>
        private bool mShowAreaMaterial;

        /// <summary>
        /// Indicates whether or not to show area boundary surface areasin the graphic view.
        /// </summary>
        private bool mShowAreaArea;

        /// <summary>
        /// Indicates whether or not to show area boundary weights in the graphic view.
        /// </summary>
        private bool mShowAreaWeight;

        /// <summary>
        /// Indicates whether or not to show area shrink in the graphic view.
        /// </summary>
        private bool mShowAreaShrink;

        /// <summary>
        /// Indicates whether or not to show area vertices in the graphic view.
        /// </summary>
        private bool mShowAreaVertices;

        /// <summary>
        /// Indicates whether or not to show area vertex names in the graphic view.
        /// </summary>
        private bool mShowAreaVertexNames;

        /// <summary>
        /// Indicates whether or not to show plate mesh in the graphic view.
        /// </summary>
        private bool mShowMeshedPlates;

        /// <summary>
        /// Indicates whether or not to show loads in the graphic view.
        /// </summary>
        private bool mShowLoads;

        /// <summary>
        /// Indicates whether or not to show load point loads in the graphic view.
        /// </summary>
        private bool mShowLoadPointLoads;

        /// <summary>
        /// Indicates whether or not to show beam loads in the graphic view.
        /// </summary>
        private bool mShowBeamLoads;

        /// <summary>
        /// Indicates whether or not to show line support loads in the graphic view.
        /// </summary>
        private bool mShowLineSupportLoads;

        /// <summary>
        /// Indicates whether or not to show area loads in the graphic view.
        /// </summary>
        private bool mShowAreaLoads;

        /// <summary>
        /// Indicates whether or not to show load values in the graphic view.
        /// </summary>
        private bool mShowLoadValues;

        /// <summary>
        /// Indicates whether or not to show loads on hidden objects in the graphic view.
        /// </summary>
        private bool mLoadsOnHiddenObjects;

        /// <summary>
        /// Store the count of snap points drawn on beams
        /// </summary>
        private int mBeamSnaps;

        /// <summary>
        /// Store the count of snap points drawn on line supports
        /// </summary>
        private int mLineSupportSnaps;

        /// <summary>
        /// Store the count of snap points drawn on areas
        /// </summary>
        private int mAreaSnaps;

        /// <summary>
        /// ID of the visible service case
        /// </summary>
        private int mVisibleServiceCase;

        /// <summary>
        /// Store the service cases
        /// </summary>
        private readonly ObservableCollection<LoadCase> mServiceCases;

        /// <summary>
        /// Saved and loaded as an int. An unknown stored number is cast without any check.
        /// </summary>
        private DrawMode mDrawMode;

        // Name filters
        private NameFilter mBeamNameFilter;
        private NameFilter mPointSupportNameFilter;
        private NameFilter mLineSupportNameFilter;
        private NameFilter mLoadPointNameFilter;
        private NameFilter mAreaNameFilter;

		/// <summary>
		/// The shared instance used through Filter. It stays null until first accessed and again
		/// after ResetInstance.
		/// </summary>
		private static ModelFilter mInstance;
        /// <summary>
        /// <see cref="LoadFilters"/> Names of the available load filters
        /// </summary>
        public static string[] LoadFilters =
        {
            "ShowLoadPointLoads",
            "ShowLineSupportLoads",
            "ShowAreaLoads",
            "ShowBeamLoads",
            "ShowLoads"
        };

        #endregion

    }
}
