using IXRARIX.ConcreteBending.Data;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.UI.Filters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace IXRARIX.ConcreteBending.Filters
{
    /// <summary>
    /// Base class for all IFilters in the program.
    /// </summary>
    public abstract class BaseFilter : UIObject, IBaseFilter
    {
        #region Member Variables

        private Action<Data.Change> mBroadCaster;
        /// <summary>
        /// These display flags are static, so every filter instance shares them and changing one
        /// window changes all.
        /// </summary>
        private static bool mShowProjectTitle;
        private static bool mShowAxes;
        private GraphicQuality mDrawingQuality;
        protected bool mPictureView;
        private static bool mFlyByTips;
        private static bool mViewCube;
        private bool mHighlightMode;
        private ColorMode mColorMode;
        private static readonly Dictionary<string, Enum> mDrawingQualityConverter;
        private static readonly Dictionary<string, Enum> mColorModeConverter;

        protected const string NAME_FILTER_DESCRIPTION = "Enter a list of names or prefix values to show only those items \r\nmatching the prefix. Examples:\r\n     A, B = Show if name starts with A or B\r\n     !C, D = Hide if name starts with C or D\r\nFor full 'regular expression syntax' prefix with @";

        #endregion

        /// <summary>
        /// Constructor.  defaults to no broadcast of filter changes.
        /// </summary>
        public BaseFilter()
        {
            // A no-op delegate lets property setters broadcast before SetChangeDelegate is called
            // without a null check.
            mBroadCaster = x => { };
            mHighlightMode = false;
            // Because these fields are static, building any new filter resets the title, axes,
            // fly-by and view cube options for every existing filter.
            mShowProjectTitle = false;
            mShowAxes = true;

            mPictureView = Preferences.ShowPictureView.BoolValue;
            // Drawing quality follows the picture view flag, the same as in the PictureView
            // setter.
            if (mPictureView)
                mDrawingQuality = GraphicQuality.PICTURE_VIEW;
            else
                mDrawingQuality = GraphicQuality.LINE_VIEW;

            mFlyByTips = false;
            mViewCube = true;
        }

        /// <summary>
        /// Copy constructor (for reseting the filter back to its original values)
        /// </summary>
        /// <param name="f"></param>
        public BaseFilter(BaseFilter f)
        {
            // The shared static options are left as they are; only the per-instance settings are
            // copied.
            mBroadCaster = x => { };
            mHighlightMode = f.mHighlightMode;
            mDrawingQuality = f.mDrawingQuality;
            mPictureView = f.mPictureView;
            mHighlightMode = f.mHighlightMode;
            mColorMode = f.mColorMode;
        }

        #region IFilter

        /// <summary>
        /// Accesses the drawing quality mode selected by the user.
        /// </summary>
        [Browsable(false)]
        public GraphicQuality DrawingQuality
        {
            get { return mDrawingQuality; }
        }

        /// <summary>
        /// Accesses the 3D color mode override displayed by user.
        /// </summary>
        [Browsable(false)]
        public ColorMode ColorMode
        {
            get { return mColorMode; }
        }

        /// <summary>
        /// Returns true if in high light mode
        /// </summary>
        [Browsable(false)]
        public bool HighLightViewMode
        {
            get { return mHighlightMode; }
        }

        /// <summary>
        /// the mapping of enum types to descriptive strings. 
        /// To use PropertyGrid with enums, the value must first be converted to a string for binding.
        /// This dictionary is for conversion between enums and such strings.
        /// Currently, the following properties are based on enums:
        /// DrawingQuality
        /// ModelObjectColors
        /// </summary>
        /// <param name="propertyName">Property Name must be pascal case as above</param>
        /// <returns>A dictionary mapping string descriptors to particular enum constants</returns>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // The keys must match the property names exactly; any other name falls through to the
            // base class.
            if (propertyName == "DrawingQuality")
                return mDrawingQualityConverter;
            if (propertyName == "ModelObjectColors")
                return mColorModeConverter;
            return base.EnumConverter(propertyName);
        }

        #endregion

        #region Filter Control Properties

        [Description("Toggles the display of a descriptive title in the window. (This title is always shown when the window is printed.)"), BooleanText("Shown", "Hidden"), DisplayName("Title"), Category("Window Options")]
        public bool ShowProjectTitle
        {
            get { return mShowProjectTitle; }
            set { if (mShowProjectTitle != value) { mShowProjectTitle = value; OnFilterPropertyChanged("ShowProjectTitle"); } }
        }

        [Description("Toggles the display of the global coordinate axes."), DisplayName("Axes"), Category("Window Options"), BooleanText("Shown", "Hidden")]
        public bool ShowAxes
        {
            get { return mShowAxes; }
            set { if (mShowAxes != value) { mShowAxes = value; OnFilterPropertyChanged("ShowAxes"); } }
        }

        [BooleanText("Yes", "No"), DisplayName("Picture View"), Description("Toggles between stick-figure (faster) or fully rendered (shows member shapes and orientations) views of the model."), Category("Window Options")]
        public bool PictureView
        {
            get { return mPictureView; }
            set
            {
                if (mPictureView != value)
                {
                    mPictureView = value;
                    // Two notifications go out because changing PictureView also changes
                    // DrawingQuality.
                    OnFilterPropertyChanged("PictureView");
                    if (value)
                        mDrawingQuality = GraphicQuality.PICTURE_VIEW;
                    else
                        mDrawingQuality = GraphicQuality.LINE_VIEW;
                    OnFilterPropertyChanged("DrawingQuality");
                }
            }
        }

        [DisplayName("Fly-by Information"), Description("Toggle whether or not available information is shown when you hover the mouse\r\nover an object in the model. This information can be very helpful and quick for \r\nviewing model/result information, but it might get in your way sometimes."), Category("Window Options"), BooleanText("On", "Off")]
        public bool FlyByTips
        {
            get { return mFlyByTips; }
            set { if (mFlyByTips != value) { mFlyByTips = value; OnFilterPropertyChanged("FlyByTips"); } }
        }

        [DisplayName("View Cube"), BooleanText("On", "Off"), Category("Window Options"), Description("Toggle whether or not the view cube is shown.  The view cube allows quick\r\n             orientation of the model but it might get in your way sometimes.")]
        public bool ViewCube
        {
            get { return mViewCube; }
            set { if (mViewCube != value) { mViewCube = value; OnFilterPropertyChanged("ViewCube"); } }
        }

        #endregion

        /// <summary>
        /// Sets the delegate that broadcasts filter changes.
        /// </summary>
        /// <param name="broadCastChange"></param>
        public void SetChangeDelegate(Action<Data.Change> broadCastChange)
        {
            // The asserted delegate replaces the no-op default, so every later change is broadcast
            // through it.
            Debugging.AssertObject(broadCastChange, "change delegate sent to WindowFilter");
            mBroadCaster = broadCastChange;
        }

        protected void OnFilterPropertyChanged(string propertyName, Type objectType = null)
        {
            // When no object type is given, the change is attributed to the runtime type of this
            // filter, not to BaseFilter.
            OnPropertyChanged(propertyName);
            if (objectType == null) objectType = GetType();
            mBroadCaster(new FilterChange(propertyName, objectType));
        }

        #region IData Members

        /// <summary>
        /// (Used for name filtering)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public abstract bool PassesNameFilter(IBaseData data);

        /// <summary>
        /// The filter determines whether or not this data is visible.  
        /// </summary>
        /// <param name="dataObj">Structure element to check</param>
        /// <returns>True if this element is visible on the window</returns>
        public virtual bool Visible(IBaseData dataObj)
        {
            if (!PassesNameFilter(dataObj))
                return false;
            return true;
        }

        /// <summary>
        /// to save class data into a stream
        /// </summary>
        /// <param name="stream"></param>
        public virtual void Write(BinaryWriter stream)
        {
            // The same marker is written before and after the fields so Read can check the version
            // at the start and confirm the block ended where expected.
            stream.Write(20170622);
            // Enums are stored as int, so renumbering GraphicQuality or ColorMode would change how
            // saved files load.
            stream.Write((int)mDrawingQuality);
            stream.Write(mShowProjectTitle);
            stream.Write(mShowAxes);
            stream.Write(mPictureView);
            stream.Write(mHighlightMode);
            stream.Write(mFlyByTips);
            stream.Write((int)mColorMode);
            stream.Write(mViewCube);
            stream.Write(20170622);
        }
        /// <summary>
        /// to load class data from a stream
        /// </summary>
        /// <param name="stream"></param>
        public virtual void Read(BinaryReader stream)
        {
            int version = ReadFile.CheckVersion(stream, "VAFilter", 20170622);

            // Fields must be read in the same order and with the same types as Write uses them.
            mDrawingQuality = (GraphicQuality)stream.ReadInt32();
            mShowProjectTitle = stream.ReadBoolean();
            mShowAxes = stream.ReadBoolean();
            mPictureView = stream.ReadBoolean();
            mHighlightMode = stream.ReadBoolean();
            mFlyByTips = stream.ReadBoolean();
            // eat the ( float AntiAliasing;) that use to be here
            if (version < 20160826)
            {
                // Files older than this version hold an extra length-prefixed block at this point,
                // which is skipped by its stored size.
                int size = stream.ReadInt32();
                ReadFile.EatTheStream(stream, size);
            }
            mColorMode = (ColorMode)stream.ReadInt32();
            mViewCube = stream.ReadBoolean();

            // Fails when the closing marker does not match, which catches a block that was read
            // too short or too long.
            ReadFile.DoubleCheckVersion(stream, version);

            // An empty property name tells listeners that all properties may have changed after
            // loading.
            OnFilterPropertyChanged("");
        }

        static BaseFilter()
        {
            mDrawingQualityConverter = new Dictionary<string, Enum>();
            // These display strings are what the property grid shows and binds to; renaming them
            // changes what the user sees.
            mDrawingQualityConverter.Add("Picture View", GraphicQuality.PICTURE_VIEW);
            mDrawingQualityConverter.Add("Line Mode", GraphicQuality.LINE_VIEW);

            mColorModeConverter = new Dictionary<string, Enum>();
            mColorModeConverter.Add("Default Colors", ColorMode.Default_Colors);
            mColorModeConverter.Add("Named Colors", ColorMode.Name_Colors);
            mColorModeConverter.Add("Material Colors", ColorMode.Material_Colors);
        }

        #endregion
    }
}
