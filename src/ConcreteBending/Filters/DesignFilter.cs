/*
 * Holds the design view's display settings as one shared instance reached through Filter. The
 * settings are exposed as attributed properties, and the Visible, EnumConverter,
 * StringDropDownOptions and CategoryStartsExpanded overrides decide how a property grid shows,
 * labels and groups them. Each setter stores its field only when the value changes and then raises
 * OnFilterPropertyChanged. Several getters also check the open project, so a flag reads false when
 * there is nothing of that kind to draw. Plate pattern boundary choices depend on whether slab
 * reinforcement differs between non-hole areas, and OnChange rechecks this when areas change.
 * Write and Read persist the fields in one fixed order framed by a version value, and Read fills
 * defaults for fields that older streams lack.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.Results;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Filters
{
    public class DesignFilter : BaseFilter
    {
        /// <summary>
        /// Write and Read persist these values as their int codes, so X stays 0 and Y stays 1;
        /// reordering the members would change how saved filters load.
        /// </summary>
        public enum ETReinforcingDirection
        {
            X,
            Y
        }

        /// <summary>
        /// Persisted as an int like the direction enum, so Top is 0 and Bottom is 1 in saved
        /// streams.
        /// </summary>
        public enum ETReinforcingLayer
        {
            Top,
            Bottom
        }
        private bool mShowBeams;

        private bool mShowDesignPoints;

        private bool mShowPlateUnityValue;

        private bool mShowBeamUnityValue;

        private bool mShowUnityLegend;

        private bool mShowColumnLines;

        private bool mShowMemberName;

        private bool mShowModeledShape;

        private bool mShowBeamMaterial;

        private bool mShowPlates;

        private DesignViewResult mPlateDesignResultType;

        private ETReinforcingDirection mPlateDirection;

        private ETReinforcingLayer mPlateLayer;

        private ReinforcingPatternBoundary mPlateReinforcingPatternBoundary;

        private bool mShowPlateName;

        private bool mShrinkPlates;

        private bool mUseSlabColorBands;

        /// <summary>
        /// Starts at 3, the low end of the 3 to 10 range that Read clamps loaded values to; the
        /// private constructor leaves it at this value.
        /// </summary>
        private int mSlabResultColorBands = 3;

        private bool mShowPunchingBoundaries;

        private bool mShowModel;

        /// <summary>
        /// The NameFilter object is never replaced, only reset through SetFilter or Read, so each
        /// DesignFilter instance keeps its own object.
        /// </summary>
        private NameFilter mBeamNameFilter = new NameFilter();

        private string mBeamUnity;

        /// <summary>
        /// EnumConverter hands out this table for PlateResultType, mapping the labels shown in the
        /// grid to enum values; 'Shear Unity' stands for ShearFactor.
        /// </summary>
        private static readonly Dictionary<string, Enum> mETPlateDesignResultTypeConverter = new Dictionary<string, Enum>
        {
            {
                "Steel Required",
                DesignViewResult.SteelRequired
            },
            {
                "Steel Suggested",
                DesignViewResult.SteelSuggested
            },
            {
                "Shear Unity",
                DesignViewResult.ShearFactor
            }
        };

        /// <summary>
        /// Labels for PlateReinforcingDirection, returned by EnumConverter; the keys match the enum
        /// member names.
        /// </summary>
        private static readonly Dictionary<string, Enum> mETReinforcingDirectionConverter = new Dictionary<string, Enum>
        {
            {
                "X",
                ETReinforcingDirection.X
            },
            {
                "Y",
                ETReinforcingDirection.Y
            }
        };

        /// <summary>
        /// Labels for PlateReinforcingLayer, returned by EnumConverter.
        /// </summary>
        private static readonly Dictionary<string, Enum> mETReinforcingLayerConverter = new Dictionary<string, Enum>
        {
            {
                "Top",
                ETReinforcingLayer.Top
            },
            {
                "Bottom",
                ETReinforcingLayer.Bottom
            }
        };

        /// <summary>
        /// Full choice table for PlatePatternBoundary, which EnumConverter returns when
        /// ReinforcementVaries reports false.
        /// </summary>
        private static readonly Dictionary<string, Enum> mReinforcingPatternBoundaryMap = new Dictionary<string, Enum>
        {
            {
                "By Slab",
                ReinforcingPatternBoundary.BySlab
            },
            {
                "By Column Lines",
                ReinforcingPatternBoundary.ByColumnLines
            },
            {
                "By Plates",
                ReinforcingPatternBoundary.ByPlates
            }
        };

        /// <summary>
        /// Used instead of the full table when ReinforcementVaries reports true, so 'By Column
        /// Lines' cannot be picked then.
        /// </summary>
        private static readonly Dictionary<string, Enum> mReinforcingPatternBoundaryMap_NoColumnLines = new Dictionary<string, Enum>
        {
            {
                "By Slab",
                ReinforcingPatternBoundary.BySlab
            },
            {
                "By Plates",
                ReinforcingPatternBoundary.ByPlates
            }
        };

        /// <summary>
        /// Backing field of the lazily created singleton. ResetInstance clears it, so the next
        /// Filter access builds a fresh instance with the constructor's defaults.
        /// </summary>
        private static DesignFilter mInstance;

        /// <summary>
        /// Choices for BeamUnityDisplay: 'Controlling' first, then the title of each limit state in
        /// ConcreteBeamCheckProcess.LimitStates order. Index 0 is the default used by the
        /// constructor, and also by Read for streams too old to store a choice.
        /// </summary>
        private static readonly ImmutableArray<string> mBeamUnityNames = MoreLinq.cons("Controlling", ConcreteBeamCheckProcess.LimitStates.Select(ConcreteBeamCheckProcess.LimitStateTitle)).ToImmutableArray();


        [Category("Show or Hide")]
        [DisplayName("Plates")]
        [Description("Show or hide fea model plates in the graphic view.")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowPlates
        {
            // Reads true only when the user flag is set and the project model has a boundary. With
            // no boundary the toggle reads false even though mShowPlates stays true, and Visible
            // then hides the Slab Details and Concrete Results categories.
            get
            {
                if (mShowPlates)
                {
                    return CB.Controller.Project.Model.Boundary.HasABoundary;
                }
                return false;
            }
            set
            {
                // Like every setter here, this one stores and notifies only on a real change.
                // Inside the setter, GetCurrentMethod yields the set_ accessor, whose declaring
                // type is DesignFilter.
                if (mShowPlates != value)
                {
                    mShowPlates = value;
                    OnFilterPropertyChanged("ShowPlates", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [BooleanText("Shown", "Hidden")]
        [Category("Show or Hide")]
        [DisplayName("Beams")]
        [Description("Show or hide beams in the graphic view. Shift+Click to show just beams.")]
        public bool ShowBeams
        {
            get
            {
                // Also requires at least one beam in the project; Visible relies on this getter to
                // hide the whole Beam Details category.
                if (mShowBeams)
                {
                    return CB.Controller.Project.Beams.Count() > 0;
                }
                return false;
            }
            set
            {
                if (mShowBeams != value)
                {
                    mShowBeams = value;
                    OnFilterPropertyChanged("ShowBeams", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [Category("Show or Hide")]
        [DisplayName("Points")]
        [BooleanText("Shown", "Hidden")]
        [Description("Show or hide load points and point supports in the graphic view.")]
        public bool ShowDesignPoints
        {
            get
            {
                // True when the flag is set and the project has any load point or, failing that,
                // any point support. Load points are checked first, so point supports are only
                // enumerated when there are no load points.
                if (mShowDesignPoints)
                {
                    IEnumerable<LoadPoint> loadPoints = CB.Controller.Project.LoadPoints;
                    if (!loadPoints.Any())
                    {
                        IEnumerable<PointSupport> pointSupports = CB.Controller.Project.PointSupports;
                        return pointSupports.Any();
                    }
                    return true;
                }
                return false;
            }
            set
            {
                if (mShowDesignPoints != value)
                {
                    mShowDesignPoints = value;
                    OnFilterPropertyChanged("ShowDesignPoints", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [Category("Show or Hide")]
        [DisplayName("Punching Shear")]
        [Description("Show or hide punching shear boundaries in the graphic view.")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowPunchingBoundaries
        {
            get
            {
                return mShowPunchingBoundaries;
            }
            set
            {
                if (mShowPunchingBoundaries != value)
                {
                    mShowPunchingBoundaries = value;
                    OnFilterPropertyChanged("ShowPunchingBoundaries", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [Category("Show or Hide")]
        [DisplayName("Legend")]
        [Description("Toggles the floating legends in the Design View. The legend helps you interpret Unity Check colors.")]
        [BooleanText("Yes", "No")]
        public bool ShowUnityLegend
        {
            get
            {
                return mShowUnityLegend;
            }
            set
            {
                if (mShowUnityLegend != value)
                {
                    mShowUnityLegend = value;
                    // Passes null rather than the declaring type; the setters for
                    // ShowBeamUnityValue, UseSlabResultColorBands, SlabResultColorBands and
                    // ShowPlateUnityValue do the same.
                    OnFilterPropertyChanged("ShowUnityLegend", null);
                }
            }
        }

        [Category("Show or Hide")]
        [DisplayName("Model")]
        [Description("Show or hide model objects in the design view.")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowModel
        {
            get
            {
                return mShowModel;
            }
            set
            {
                if (mShowModel != value)
                {
                    mShowModel = value;
                    OnFilterPropertyChanged("ShowModel", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [Category("Show or Hide")]
        [DisplayName("Loads")]
        [Description("Show or hide contributing loads in the design view.")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowLoads
        {
            // Has no field of its own: it reads and writes ModelFilter.Filter.ShowLoads, so the
            // setting is shared with that filter and is neither written by Write nor copied by
            // CopyFilter.
            get
            {
                return ModelFilter.Filter.ShowLoads;
            }
            set
            {
                if (value != ModelFilter.Filter.ShowLoads)
                {
                    ModelFilter.Filter.ShowLoads = value;
                }
            }
        }

        [StringComboBox]
        [Category("Beam Details")]
        [Description("Select a particular beam design limit state to display graphically.")]
        [DisplayName("Design Information")]
        public string BeamUnityDisplay
        {
            get
            {
                return mBeamUnity;
            }
            set
            {
                if (mBeamUnity != null)
                {
                    mBeamUnity = value;
                    OnFilterPropertyChanged("BeamUnityDisplay", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [Browsable(false)]
        public CheckType? GBUnityType => ConcreteBeamCheckProcess.TryParse(BeamUnityDisplay);

        [Category("Beam Details")]
        [DisplayName("Beam Name")]
        [Description("Displays beam names. Hint: Good names make it easier to keep track \r\nof results.")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowMemberName
        {
            get
            {
                return mShowMemberName;
            }
            set
            {
                if (mShowMemberName != value)
                {
                    mShowMemberName = value;
                    OnFilterPropertyChanged("ShowMemberName", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [DisplayName("  Name Filter")]
        [Category("Beam Details")]
        [Description("Enter a list of names or prefix values to show only those items \r\nmatching the prefix. Examples:\r\n     A, B = Show if name starts with A or B\r\n     !C, D = Hide if name starts with C or D\r\nFor full 'regular expression syntax' prefix with @")]
        public string BeamNameFilter
        {
            get
            {
                // FilterString is the raw text last passed to SetFilter; the setter compares
                // against it, so setting identical text raises no change.
                return mBeamNameFilter.FilterString;
            }
            set
            {
                if (!(mBeamNameFilter.FilterString == value))
                {
                    mBeamNameFilter.SetFilter(value);
                    OnFilterPropertyChanged("BeamNameFilter", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [BooleanText("Shown", "Hidden")]
        [DisplayName("Beam Shape")]
        [Description("Toggles the name of the beam shape.")]
        [Category("Beam Details")]
        public bool ShowModeledShape
        {
            get
            {
                return mShowModeledShape;
            }
            set
            {
                if (mShowModeledShape != value)
                {
                    mShowModeledShape = value;
                    OnFilterPropertyChanged("ShowModeledShape", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [BooleanText("Shown", "Hidden")]
        [Description("Toggles the material name. Steel, Wood, Concrete, Aluminum, Masonry, or Other.")]
        [DisplayName("Material")]
        [Category("Beam Details")]
        public bool ShowBeamMaterial
        {
            get
            {
                return mShowBeamMaterial;
            }
            set
            {
                if (mShowBeamMaterial != value)
                {
                    mShowBeamMaterial = value;
                    OnFilterPropertyChanged("ShowBeamMaterial", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [Category("Beam Details")]
        [DisplayName("Unity Values")]
        [Description("Shows text for all beam design values.")]
        public bool ShowBeamUnityValue
        {
            get
            {
                return mShowBeamUnityValue;
            }
            set
            {
                if (mShowBeamUnityValue != value)
                {
                    mShowBeamUnityValue = value;
                    OnFilterPropertyChanged("ShowBeamUnityValue", null);
                }
            }
        }

        [DisplayName("Design Information")]
        [Category("Slab Details")]
        [Description("What type of design information is to be displayed.")]
        public DesignViewResult PlateResultType
        {
            get
            {
                return mPlateDesignResultType;
            }
            set
            {
                // Changing the result type also changes what the PlatePatternBoundary getter
                // reports, and which slab and result properties Visible shows.
                if (mPlateDesignResultType != value)
                {
                    mPlateDesignResultType = value;
                    OnFilterPropertyChanged("PlateResultType", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [DisplayName("Pattern Boundary")]
        [Category("Slab Details")]
        [Description("This value allows you to vary how plate reinforcing patterns to be grouped.")]
        public ReinforcingPatternBoundary PlatePatternBoundary
        {
            get
            {
                // The stored choice only takes effect for SteelSuggested. For any other result
                // type the getter reports ByPlates but keeps mPlateReinforcingPatternBoundary
                // intact, so switching back to SteelSuggested restores the earlier choice.
                if (PlateResultType == DesignViewResult.SteelSuggested)
                {
                    return mPlateReinforcingPatternBoundary;
                }
                return ReinforcingPatternBoundary.ByPlates;
            }
            set
            {
                // Compares with the stored field rather than the getter, so assigning ByPlates
                // while another result type is shown still updates the field if it held something
                // else.
                if (mPlateReinforcingPatternBoundary != value)
                {
                    mPlateReinforcingPatternBoundary = value;
                    OnFilterPropertyChanged("PlatePatternBoundary", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [DisplayName("  Direction")]
        [Category("Slab Details")]
        [Description("Reinforcing direction to be displayed.")]
        public ETReinforcingDirection PlateReinforcingDirection
        {
            get
            {
                return mPlateDirection;
            }
            set
            {
                if (mPlateDirection != value)
                {
                    mPlateDirection = value;
                    OnFilterPropertyChanged("PlateReinforcingDirection", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [DisplayName("  Layer")]
        [Category("Slab Details")]
        [Description("Reinforcing layer to be displayed.")]
        public ETReinforcingLayer PlateReinforcingLayer
        {
            get
            {
                return mPlateLayer;
            }
            set
            {
                if (mPlateLayer != value)
                {
                    mPlateLayer = value;
                    OnFilterPropertyChanged("PlateReinforcingLayer", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [DisplayName("Name")]
        [Description("Displays plate names on each and every plate. This can get ugly very quickly if you \r\nhave a lot of plates. Hint: With plates it is very good to use the Model | Rename \r\nfunction to name plates systematically. Select plates and name them in groups, such as \r\nW for wall, B for base, etc. This will help you to filter the display and locate results.")]
        [Category("Slab Details")]
        [BooleanText("Shown", "Hidden")]
        public bool ShowPlateName
        {
            get
            {
                return mShowPlateName;
            }
            set
            {
                if (mShowPlateName != value)
                {
                    mShowPlateName = value;
                    OnFilterPropertyChanged("ShowPlateName", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [BooleanText("Yes", "No")]
        [Category("Show Mesh")]
        [DisplayName("Element Boundaries")]
        [Description("Draws plate elements sightly smaller so that you can see all sides of the plate. \r\nThis may help you see holes in the mesh more easily.")]
        public bool ShrinkPlates
        {
            get
            {
                return mShrinkPlates;
            }
            set
            {
                if (mShrinkPlates != value)
                {
                    mShrinkPlates = value;
                    OnFilterPropertyChanged("ShrinkPlates", MethodInfo.GetCurrentMethod().DeclaringType);
                }
            }
        }

        [Category("Concrete Results")]
        [DisplayName("Color Bands")]
        [Description("Use distinct color bands for color display of concrete results.")]
        public bool UseSlabResultColorBands
        {
            get
            {
                return mUseSlabColorBands;
            }
            set
            {
                if (mUseSlabColorBands != value)
                {
                    mUseSlabColorBands = value;
                    OnFilterPropertyChanged("UseSlabResultColorBands", null);
                }
            }
        }

        [DisplayName("# Color Bands")]
        [Description("The number of color bands to use.")]
        [Category("Concrete Results")]
        [IntValueRange(10, 3)]
        public int SlabResultColorBands
        {
            get
            {
                return mSlabResultColorBands;
            }
            set
            {
                if (mSlabResultColorBands != value)
                {
                    mSlabResultColorBands = value;
                    OnFilterPropertyChanged("SlabResultColorBands", null);
                }
            }
        }

        [DisplayName("Unity Values")]
        [Description("Shows text for all plate values.")]
        [Category("Concrete Results")]
        public bool ShowPlateUnityValue
        {
            get
            {
                return mShowPlateUnityValue;
            }
            set
            {
                if (mShowPlateUnityValue != value)
                {
                    mShowPlateUnityValue = value;
                    OnFilterPropertyChanged("ShowPlateUnityValue", null);
                }
            }
        }

        [Browsable(false)]
        public static DesignFilter Filter
        {
            get
            {
                // Created on first access with the private constructor's defaults, then shared by
                // every caller of Filter until ResetInstance clears it.
                if (mInstance == null)
                {
                    mInstance = new DesignFilter();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Sets the defaults for a new instance: plates, beams, points, legend, column lines and
        /// punching boundaries on; name, shape, material and value texts off; SteelRequired on the
        /// bottom X layer grouped ByPlates; and 'Controlling' as the beam choice.
        /// mUseSlabColorBands and mSlabResultColorBands keep their field initial values.
        /// </summary>
        private DesignFilter()
        {
            mShowPlates = true;
            mShowBeams = true;
            mShowDesignPoints = true;
            mShowPlateUnityValue = false;
            mShowBeamUnityValue = false;
            mShowUnityLegend = true;
            mShowColumnLines = true;
            mShowMemberName = false;
            mShowModeledShape = false;
            mShowBeamMaterial = false;
            mShowPlateName = false;
            mShrinkPlates = false;
            mShowPunchingBoundaries = true;
            mPlateReinforcingPatternBoundary = ReinforcingPatternBoundary.ByPlates;
            mPlateDesignResultType = DesignViewResult.SteelRequired;
            mPlateDirection = ETReinforcingDirection.X;
            mPlateLayer = ETReinforcingLayer.Bottom;
            mShowModel = false;
            mBeamUnity = mBeamUnityNames[0];
        }

        /// <summary>
        /// The base copies its own state first, then CopyFilter fills the fields declared in this
        /// class.
        /// </summary>
        public DesignFilter(DesignFilter f)
            : base(f)
        {
            CopyFilter(f);
        }

        /// <summary>
        /// Assigns fields directly and bypasses the setters, so no change events fire; a caller
        /// that needs a refresh raises one itself, as ReplaceFilter does. The name filter is
        /// rebuilt from its text with SetFilter, so this instance keeps its own NameFilter object.
        /// </summary>
        private void CopyFilter(DesignFilter f)
        {
            mShowBeams = f.mShowBeams;
            mShowDesignPoints = f.mShowDesignPoints;
            mShowPlateUnityValue = f.mShowPlateUnityValue;
            mShowBeamUnityValue = f.mShowBeamUnityValue;
            mShowUnityLegend = f.mShowUnityLegend;
            mShowMemberName = f.mShowMemberName;
            mShowModeledShape = f.mShowModeledShape;
            mShowBeamMaterial = f.mShowBeamMaterial;
            mShowPlates = f.mShowPlates;
            mPlateDesignResultType = f.mPlateDesignResultType;
            mPlateDirection = f.mPlateDirection;
            mPlateLayer = f.mPlateLayer;
            mPlateReinforcingPatternBoundary = f.mPlateReinforcingPatternBoundary;
            mShowPlateName = f.mShowPlateName;
            mShrinkPlates = f.mShrinkPlates;
            mUseSlabColorBands = f.mUseSlabColorBands;
            mSlabResultColorBands = f.mSlabResultColorBands;
            mShowPunchingBoundaries = f.mShowPunchingBoundaries;
            mShowColumnLines = f.mShowColumnLines;
            mShowModel = f.mShowModel;
            mBeamNameFilter.SetFilter(f.mBeamNameFilter.FilterString);
            mBeamUnity = f.mBeamUnity;
        }

        public static void ReplaceFilter(DesignFilter filter)
        {
            // Going through Filter first makes sure mInstance exists before the next line uses it.
            // CopyFilter only touches this class's fields, so the singleton's base-class state is
            // left as it was.
            Filter.CopyFilter(filter);
            // Only one notice, for PlateResultType, is raised after all fields are copied.
            mInstance.OnFilterPropertyChanged("PlateResultType", MethodInfo.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        /// Drops the singleton; a reference already taken from Filter keeps pointing to the old
        /// object.
        /// </summary>
        public static void ResetInstance()
        {
            mInstance = null;
        }

        /// <summary>
        /// Reacts only to data changes that add, modify or remove at least one Area. Other changes,
        /// such as those touching only beams, leave the pattern boundary untouched.
        /// </summary>
        public void OnChange(Change change)
        {
            if (change.Type == ChangeType.Data && change.AddedModifiedOrRemoved.OfType<Area>().Any())
            {
                UpdatePlatePatternBoundary();
            }
        }

        /// <summary>
        /// When reinforcement differs between areas, EnumConverter no longer offers 'By Column
        /// Lines', so the boundary is forced to ByPlates. Going through the setter raises a notice
        /// only if the stored value was different.
        /// </summary>
        private void UpdatePlatePatternBoundary()
        {
            if (ReinforcementVaries())
            {
                PlatePatternBoundary = ReinforcingPatternBoundary.ByPlates;
            }
        }

        /// <summary>
        /// Every property is hidden while no project is open. With a project open, category rules
        /// run first and can hide a whole group; only then do per-property rules apply, and names
        /// not listed fall back to base.Visible.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (CB.Controller.IsProjectOpen)
            {
                // Beam Details needs the beam toggle on and at least one design member in the
                // project.
                if (categoryName == "Beam Details")
                {
                    IEnumerable<DesignMember> designMembers = CB.Controller.Project.Design.DesignMembers;
                    if (!ShowBeams || !designMembers.Any())
                    {
                        return false;
                    }
                }
                if (categoryName == "Slab Details" && !ShowPlates)
                {
                    return false;
                }
                // Concrete Results is hidden for SteelSuggested as well as when plates are off.
                // For example, with SteelRequired and plates shown it stays visible, and its color
                // band count then follows UseSlabResultColorBands.
                if (categoryName == "Concrete Results" && (!ShowPlates || PlateResultType == DesignViewResult.SteelSuggested))
                {
                    return false;
                }
                string text = propertyName;
                // The nested string comparisons act as a switch on propertyName: each listed
                // property returns its own rule, and the innermost branch hands unlisted names to
                // the base.
                if (!(text == "WireFrameOverlay"))
                {
                    if (!(text == "ShowBeams"))
                    {
                        if (!(text == "ShowDesignPoints"))
                        {
                            if (!(text == "ShowPunchingBoundaries"))
                            {
                                if (!(text == "PlatePatternBoundary"))
                                {
                                    if (!(text == "PlateReinforcingDirection"))
                                    {
                                        if (!(text == "UseSlabResultColorBands"))
                                        {
                                            if (!(text == "PlateReinforcingLayer"))
                                            {
                                                if (!(text == "SlabResultColorBands"))
                                                {
                                                    if (!(text == "ShowLoads"))
                                                    {
                                                        return base.Visible(propertyName, categoryName);
                                                    }
                                                    return ShowModel;
                                                }
                                                return UseSlabResultColorBands;
                                            }
                                            // The layer choice shows only for SteelSuggested or
                                            // SteelRequired, and only when the project does not
                                            // use a single layer; with ShearFactor it is always
                                            // hidden.
                                            return (PlateResultType == DesignViewResult.SteelSuggested || PlateResultType == DesignViewResult.SteelRequired) && !CB.Controller.Project.UseOneLayer;
                                        }
                                        // Returns true for SteelSuggested or SteelRequired. When
                                        // called with its own Concrete Results category, the
                                        // category rule above has already returned false for
                                        // SteelSuggested, so the toggle appears only with
                                        // SteelRequired.
                                        if (PlateResultType != DesignViewResult.SteelSuggested)
                                        {
                                            return PlateResultType == DesignViewResult.SteelRequired;
                                        }
                                        return true;
                                    }
                                    // Direction shows for SteelSuggested and SteelRequired and is
                                    // hidden for ShearFactor.
                                    if (PlateResultType != DesignViewResult.SteelSuggested)
                                    {
                                        return PlateResultType == DesignViewResult.SteelRequired;
                                    }
                                    return true;
                                }
                                // Matches the PlatePatternBoundary getter, which only honours the
                                // stored value for SteelSuggested.
                                return PlateResultType == DesignViewResult.SteelSuggested;
                            }
                            // The punching, points and beams toggles each show only when the
                            // design holds objects of that kind.
                            IEnumerable<DesignPunchingGroup> designPunchingGroups = CB.Controller.Project.Design.DesignPunchingGroups;
                            return designPunchingGroups.Any();
                        }
                        IEnumerable<DesignPoint> designPoints = CB.Controller.Project.Design.DesignPoints;
                        return designPoints.Any();
                    }
                    IEnumerable<DesignMember> designMembers2 = CB.Controller.Project.Design.DesignMembers;
                    return designMembers2.Any();
                }
                // WireFrameOverlay shows only when the inherited mPictureView flag is set, and
                // then base.Visible has the final say.
                if (!mPictureView)
                {
                    return false;
                }
                return base.Visible(propertyName, categoryName);
            }
            return false;
        }

        /// <summary>
        /// Supplies the label-to-value table for each enum property. The pattern boundary table is
        /// chosen afresh on each call from the current areas, so adding or editing areas can change
        /// the offered choices.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "PlateResultType")
            {
                return mETPlateDesignResultTypeConverter;
            }
            if (propertyName == "PlateReinforcingDirection")
            {
                return mETReinforcingDirectionConverter;
            }
            if (propertyName == "PlateReinforcingLayer")
            {
                return mETReinforcingLayerConverter;
            }
            if (propertyName == "PlatePatternBoundary")
            {
                // When reinforcement varies, the table without column lines is returned; this
                // matches UpdatePlatePatternBoundary, which forces ByPlates in that case.
                if (!ReinforcementVaries())
                {
                    return mReinforcingPatternBoundaryMap;
                }
                return mReinforcingPatternBoundaryMap_NoColumnLines;
            }
            return base.EnumConverter(propertyName);
        }

        /// <summary>
        /// Offers the fixed list of beam limit state names as the combo box choices for
        /// BeamUnityDisplay; other property names go to the base.
        /// </summary>
        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            if (propertyName == "BeamUnityDisplay")
            {
                return mBeamUnityNames;
            }
            return base.StringDropDownOptions(propertyName);
        }

        /// <summary>
        /// Sets initial expansion per category: Beam Details and Connection Details start
        /// collapsed, the other listed categories start open, and unknown names defer to the base.
        /// </summary>
        public override bool CategoryStartsExpanded(string categoryName)
        {
            if (categoryName == "Show or Hide")
            {
                return true;
            }
            if (categoryName == "Design Display")
            {
                return true;
            }
            if (categoryName == "Beam Details")
            {
                return false;
            }
            if (categoryName == "Slab Details")
            {
                return true;
            }
            if (categoryName == "Window Options")
            {
                return true;
            }
            if (categoryName == "Connection Details")
            {
                return false;
            }
            return base.CategoryStartsExpanded(categoryName);
        }

        /// <summary>
        /// Only design members are tested against the beam name filter; every other object passes,
        /// so plates and points are never hidden by it.
        /// </summary>
        public override bool PassesNameFilter(IBaseData dataObject)
        {
            if (dataObject is DesignMember)
            {
                return mBeamNameFilter.IsMatch(dataObject.Name);
            }
            return true;
        }

        /// <summary>
        /// Collects the SlabReinforcement of every area that is not a hole and passes them to the
        /// Varies extension, whose answer decides the pattern boundary choices. Holes are skipped,
        /// so their reinforcement never affects the result.
        /// </summary>
        private static bool ReinforcementVaries()
        {
            IEnumerable<SlabReinforcement> source = from a in CB.Controller.Project.Areas.Where((Area a) => !a.IsHole)
                select a.SlabReinforcement;
            return source.Varies();
        }

        /// <summary>
        /// Writes the version value, the base state, each field in a fixed order, then the version
        /// value again as a trailer. Read consumes the same order, so a field added, removed or
        /// moved here must change there in step, along with the version value.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20211005);
            base.Write(stream);
            stream.Write(mShowBeams);
            stream.Write(mShowDesignPoints);
            stream.Write(mShowUnityLegend);
            stream.Write(mShowMemberName);
            stream.Write(mShowModeledShape);
            stream.Write(mShowBeamMaterial);
            stream.Write(mShowPlateName);
            stream.Write(mShrinkPlates);
            stream.Write(mShowPlateUnityValue);
            stream.Write(mShowBeamUnityValue);
            // Enums are stored as their int codes, which ties saved streams to the member order of
            // these enums.
            stream.Write((int)mPlateDesignResultType);
            stream.Write((int)mPlateDirection);
            stream.Write((int)mPlateLayer);
            stream.Write((int)mPlateReinforcingPatternBoundary);
            stream.Write(mUseSlabColorBands);
            stream.Write(mSlabResultColorBands);
            stream.Write(mShowPunchingBoundaries);
            stream.Write(mShowColumnLines);
            stream.Write(mShowModel);
            // The name filter writes its own data; Read calls NameFilter.Read at the same point
            // for streams new enough to hold it.
            mBeamNameFilter.Write(stream);
            stream.Write(mBeamUnity);
            stream.Write(20211005);
        }

        public override void Read(BinaryReader stream)
        {
            // CheckVersion reads the leading version value under the given tag and returns the
            // stream's version as num, which the later steps compare against thresholds to skip
            // fields older streams lack.
            int num = ReadFile.CheckVersion(stream, "VADesignFilter", 20211005);
            base.Read(stream);
            mShowBeams = stream.ReadBoolean();
            // The short-circuit matters here. For a stream older than the current version no byte
            // is read and the flag defaults to true, since only current streams store it; reading
            // unconditionally would shift every later field.
            mShowDesignPoints = (num < 20211005 || stream.ReadBoolean());
            mShowUnityLegend = stream.ReadBoolean();
            mShowMemberName = stream.ReadBoolean();
            mShowModeledShape = stream.ReadBoolean();
            mShowBeamMaterial = stream.ReadBoolean();
            mShowPlateName = stream.ReadBoolean();
            mShrinkPlates = stream.ReadBoolean();
            mShowPlateUnityValue = stream.ReadBoolean();
            mShowBeamUnityValue = stream.ReadBoolean();
            mPlateDesignResultType = (DesignViewResult)stream.ReadInt32();
            mPlateDirection = (ETReinforcingDirection)stream.ReadInt32();
            mPlateLayer = (ETReinforcingLayer)stream.ReadInt32();
            mPlateReinforcingPatternBoundary = (ReinforcingPatternBoundary)stream.ReadInt32();
            mUseSlabColorBands = stream.ReadBoolean();
            // Out-of-range counts are clamped into 3 to 10: a stored 12 becomes 10, and a stored 0
            // becomes 3.
            mSlabResultColorBands = stream.ReadInt32();
            if (mSlabResultColorBands > 10)
            {
                mSlabResultColorBands = 10;
            }
            else if (mSlabResultColorBands < 3)
            {
                mSlabResultColorBands = 3;
            }
            mShowPunchingBoundaries = stream.ReadBoolean();
            mShowColumnLines = stream.ReadBoolean();
            // Streams older than 20160808 lack this flag, which then defaults to false, as in the
            // constructor.
            if (num >= 20160808)
            {
                mShowModel = stream.ReadBoolean();
            }
            else
            {
                mShowModel = false;
            }
            // Without a stored name filter, the existing filter is kept as it was rather than
            // cleared.
            if (num >= 20180518)
            {
                mBeamNameFilter.Read(stream);
            }
            // Older streams fall back to 'Controlling', the first entry of mBeamUnityNames.
            if (num >= 20180705)
            {
                mBeamUnity = stream.ReadString();
            }
            else
            {
                mBeamUnity = mBeamUnityNames[0];
            }
            // DoubleCheckVersion receives the version read at the start and is called after the
            // last field, which is where Write placed its trailing copy of the version value.
            ReadFile.DoubleCheckVersion(stream, num);
            // Fields were set directly without per-property notices, so one notice is raised with
            // an empty name, which by the usual property-change convention means every property
            // changed.
            OnPropertyChanged("");
        }
    }
}
