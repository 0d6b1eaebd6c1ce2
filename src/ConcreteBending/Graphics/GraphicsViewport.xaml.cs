/*
 * Hosts the 3D viewport that draws the structural model, analysis results and design checks, and
 * swaps which layer groups sit under mLayers to match the active graphic mode. Project changes
 * arrive through OnChange, which sends each change type to targeted visual updates, full reloads,
 * text and grid redraws, and finishes with UpdateRender pushing the frame to the DirectX view.
 * Camera events drive a second path: CameraChanged rescales pixel-sized objects when the width
 * changes enough, re-aims the two lights and refreshes labels. The zoom, pan, rotate, Write and
 * Read methods move or persist that camera. The active mode is static state read through the base
 * class, so filters, title text and new sticky notes all follow whichever mode was set last.
 */
namespace IXRARIX.ConcreteBending.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Ab3d.Visuals;
    using IXRARIX.Core.Interfaces;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    
    using System.Windows.Controls.Primitives;
    using IXRARIX.ConcreteBending.Filters;
    using IXRARIX.ConcreteBending.Data;
    using IXRARIX.ConcreteBending.Data.Structure;
    using IXRARIX.ConcreteBending.Data.Loads;
    using IXRARIX.ConcreteBending.Management;
    using static IXRARIX.ConcreteBending.Management.CB;
    using IXRARIX.UI.Graphics;
    using IXRARIX.ConcreteBending.Graphics.Layers.Results;
    using IXRARIX.ConcreteBending.Data.Results;
    using IXRARIX.UI.Graphics.Objects;
    using IXRARIX.UI.Utilities;
    using ChangeType = IXRARIX.Data.Management.ChangeType;

    public partial class GraphicsViewport : BaseGraphics, System.Windows.Markup.IComponentConnector
    {  
        /// <summary>
        /// True from construction until the first CameraLoaded run; while it is true OnChange does
        /// not raise the full-update flag, because the first camera load already reloads everything
        /// that NeedLoadAllVisuals asks for.
        /// </summary>
        bool mFirstLoad;

        /// <summary>
        /// Orthographic camera width at the last rescale of pixel-sized objects; CameraChanged
        /// compares against it, and Read resets it to zero so the next camera change counts as a
        /// 100% change and forces a rescale.
        /// </summary>
        private double mLastCameraWidth;

        /// <summary>
        /// Multiplier applied to the fitted extent in the zoom-to-fit methods: an extent of 20
        /// units gives a camera width of 23, leaving margin around the objects.
        /// </summary>
        private double mMarginFactor;

        RubberBanding mRubberBanding;

        /// <summary>
        /// Set when a data, criteria or project change arrives while the view cannot refresh
        /// immediately; UpdateLayers consumes it on the next mode switch with one LoadAllVisuals
        /// and then clears it.
        /// </summary>
        bool mNeedFullGraphicsUpdateOnNextTabChange;
        
        IXRARIX.ConcreteBending.Graphics.Layers.Model.ModelLayers mModelLayers;

        IXRARIX.ConcreteBending.Graphics.Layers.Results.ResultLayers mResultLayers;

        IXRARIX.ConcreteBending.Graphics.Layers.Design.DesignLayers mDesignLayers;

        /// <summary>
        /// Screen-horizontal direction, recomputed in CameraChanged as the cross product of the
        /// camera's up and look directions.
        /// </summary>
        System.Windows.Media.Media3D.Vector3D mWidthDirection;

        /// <summary>
        /// Static, so the balloon exposed by BalloonTip is the one from the most recently
        /// constructed viewport.
        /// </summary>
        static BalloonDecorator mBalloonDecorator;

        static TextBlock mBalloonTextBox;

        IXRARIX.UI.Controls.LinearGradientBrushChangedEventHandler mContourBarEventHandler;

        IXRARIX.UI.Graphics.Objects.CoordinateAxisSystem mCoordinateAxes;

        /// <summary>
        /// Set whenever OnChange arrives before the control is loaded; CameraLoaded checks it on
        /// first load and rebuilds all visuals if it is set.
        /// </summary>
        public bool NeedLoadAllVisuals;

        /// <summary>
        /// Remembers that a zoom-to-extents was asked for before an orthographic camera existed, so
        /// CameraLoaded can repeat it once the camera is ready.
        /// </summary>
        bool mHasCachedZoomAll;

        /// <summary>
        /// Lookup from drawing mode to the note view stamped on new sticky notes; only the model,
        /// results and design modes have entries.
        /// </summary>
        public static Dictionary<GraphicMode, IXRARIX.ConcreteBending.Data.StickeyNote.NoteView> stickyDictionary;

        #region constructor and destructor

        /// <summary>
        /// Fills the mode-to-note-view table once per process; PopupStickey indexes it with the
        /// active view, so a note can only be created while one of these three modes is active,
        /// otherwise the dictionary indexer throws.
        /// </summary>
        static GraphicsViewport()
        {
            stickyDictionary = new Dictionary<GraphicMode, IXRARIX.ConcreteBending.Data.StickeyNote.NoteView> {
                {GraphicMode.Model, IXRARIX.ConcreteBending.Data.StickeyNote.NoteView.ModelViewNote},
                {GraphicMode.Results, IXRARIX.ConcreteBending.Data.StickeyNote.NoteView.ResultViewNote},
                {GraphicMode.Design, IXRARIX.ConcreteBending.Data.StickeyNote.NoteView.DesignViewNote},
            };
        }

        /// <summary>
        /// Builds the visual tree, the three layer groups, the view cube and the six contour bars,
        /// and starts in model mode with only the model layers attached.
        /// </summary>
        public GraphicsViewport()
        {
            mFirstLoad = true;

            mLastCameraWidth = 0;
            mPixelSize = 0;
            // 1.15 means a fit leaves 15% more camera width than the fitted objects need.
            mMarginFactor = 1.15;

            InitializeComponent();

            // Touch manipulation is enabled on both the border and the control so gesture events
            // can reach either element.
            ViewportBorder.IsManipulationEnabled = true;
            IsManipulationEnabled = true;

            // The rubber band is given the screen canvas and the grid background and then added as
            // a child of the 3D viewport, so box selection draws over the scene.
            mRubberBanding = new RubberBanding(RubberbandingScreenCanvas, mWindowGrid.Background);
            this.MainViewport.Children.Add(this.mRubberBanding);

            mModelLayers = new IXRARIX.ConcreteBending.Graphics.Layers.Model.ModelLayers();

            // The result layers receive four of the contour bars and the design layers the other
            // two; each group drives its own bars' ranges.
            mResultLayers = new ResultLayers(mHorizontalContourBar, mVerticalContourBar, mSideContourBar, mPointSupportContourBar);

            mDesignLayers = new IXRARIX.ConcreteBending.Graphics.Layers.Design.DesignLayers(mDesignContourBar, mDesignVerticalContourBar);

            // Only the model layers are attached at start; UpdateLayers swaps groups in and out
            // later.
            mLayers.Children.Add(mModelLayers);

            // Both text canvases project labels through the Viewport3DVisual that owns the first
            // viewport child, so that child must exist here, right after InitializeComponent.
            mTextDrawingCanvas.SetViewport(System.Windows.Media.VisualTreeHelper.GetParent(MainViewport.Children[0]) as System.Windows.Media.Media3D.Viewport3DVisual);
            mNotesDrawingCanvas.Viewport = System.Windows.Media.VisualTreeHelper.GetParent(MainViewport.Children[0]) as System.Windows.Media.Media3D.Viewport3DVisual;
            // Looks for the merged dictionary whose source mentions the default skin and takes its
            // primary gray brush, falling back to white when either the dictionary or the key is
            // missing.
            System.Windows.ResourceDictionary skinDict = Application.Current.Resources.MergedDictionaries.FirstOrDefault(d => d.Source.OriginalString.Contains("DefaultSkin"));
            System.Windows.Media.SolidColorBrush primaryBrush = skinDict?.Contains("ixrarixPrimaryGray") == true ? (System.Windows.Media.SolidColorBrush)skinDict["ixrarixPrimaryGray"] : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            // Resource lookup walks the application resources; when nothing is found the cube uses
            // a tan brush.
            System.Windows.Media.SolidColorBrush darkBrush = Application.Current.TryFindResource("ixrarixPrimaryDark") as System.Windows.Media.SolidColorBrush
                                                        ?? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Tan);
            // The cube faces are labelled from the project's vertical direction with +Y treated as
            // north; OnChange repeats the face setup with the same arguments when criteria change
            // without a mesh change.
            mViewCube.CreateModel(CubeViewport, Controller.Project.Criteria.VerticalDirection,
                IXRARIX.Data.UI.NorthAxis.PlusY, primaryBrush, darkBrush,
                ColorUtility.ToMediaColor(ProgramColors.AxisXColorPreference.ColorValue),
                ColorUtility.ToMediaColor(ProgramColors.AxisYColorPreference.ColorValue),
                ColorUtility.ToMediaColor(ProgramColors.AxisZColorPreference.ColorValue),
                false,
                "Top", "Bottom", true, true);

            // Static mode state, so every Is... property and ActiveGraphicFilter now report model
            // mode.
            mActiveGraphicView = GraphicMode.Model;

            // One handler instance serves every contour bar; a range-slider change on any bar only
            // needs a re-render, which RangeSliderChanged does.
            mContourBarEventHandler = new IXRARIX.UI.Controls.LinearGradientBrushChangedEventHandler(this.RangeSliderChanged);
            mHorizontalContourBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            mHorizontalContourBar.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            mHorizontalContourBar.Width = 400;
            mHorizontalContourBar.Visibility = System.Windows.Visibility.Hidden;
            mHorizontalContourBar.LinearGradientBrushChanged += mContourBarEventHandler;

            mVerticalContourBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            mVerticalContourBar.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            mVerticalContourBar.Height = 400;
            mVerticalContourBar.Visibility = System.Windows.Visibility.Hidden;
            mVerticalContourBar.VerticalLinearGradientBrushChanged += mContourBarEventHandler;

            mDesignVerticalContourBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            mDesignVerticalContourBar.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            mDesignVerticalContourBar.Height = 400;
            mDesignVerticalContourBar.Visibility = System.Windows.Visibility.Hidden;
            mDesignVerticalContourBar.VerticalLinearGradientBrushChanged += mContourBarEventHandler;

            mSideContourBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            mSideContourBar.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            mSideContourBar.Height = 400;
            mHorizontalContourBar.Visibility = System.Windows.Visibility.Hidden;
            mVerticalContourBar.Visibility = System.Windows.Visibility.Hidden;
            mSideContourBar.Visibility = System.Windows.Visibility.Hidden;

            mDesignContourBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            mDesignContourBar.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            mDesignContourBar.Width = 400;
            mDesignContourBar.Visibility = System.Windows.Visibility.Hidden;
            mDesignContourBar.LinearGradientBrushChanged += mContourBarEventHandler;

            mPointSupportContourBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            mPointSupportContourBar.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            mPointSupportContourBar.Width = 400;
            mPointSupportContourBar.Visibility = System.Windows.Visibility.Hidden;
            mPointSupportContourBar.LinearGradientBrushChanged += mContourBarEventHandler;

            // The first controller is set up with the flag true and the second with false;
            // OnViewLoaded later gives them different mouse conditions.
            MouseCameraController.SetParent(this, true);
            this.MouseCameraController1.SetParent(this, false);

            // Runs while the mode is Model, so the title uses the model filter's ShowProjectTitle
            // setting.
            UpdateTitleBlock();
            mBalloonDecorator = mBalloonTip;
            mBalloonTextBox = mBalloonText;
            mNeedFullGraphicsUpdateOnNextTabChange = false;

            // Ties the DirectX default gradient texture size to BeamResultVisual.nDivisions: with
            // 20 divisions it is 21.
            Ab3d.DirectX.Materials.WpfMaterial.DefaultGradientBrushTextureSize = BeamResultVisual.nDivisions + 1;

            // The background brush comes from the color preference at construction; later
            // preference changes do not repaint it here.
            var bgColor = ColorUtility.ToMediaColor(ProgramColors.WindowBackgroundPreference.ColorValue);
            mWindowGrid.Background = new SolidColorBrush(bgColor);
        }
        #endregion

        public override Ab3d.DirectX.Controls.DXViewportView DXViewportView{ get { return mDXViewportView; } }

        /// <summary>
        /// Disposes the DirectX view; the axes are deleted only if OnViewLoaded created them.
        /// </summary>
        public void Close()
        {
            mDXViewportView.Dispose();
            if (mCoordinateAxes != null)
                mCoordinateAxes.Delete();
        }

        public RubberBanding RubberBanding
        {
            get { return mRubberBanding; }
        }

        /// <summary>
        /// Only records the mode; UpdateLayers is what actually swaps the layer groups and contour
        /// bars.
        /// </summary>
        public void UpdateGraphicViewType(GraphicMode newType)
        {
            mActiveGraphicView = newType;
        }
        #region Properties
        /// <summary>
        /// True for the three 3D modes and false for the report view or any other mode.
        /// </summary>
        public static bool IsActiveGraphicWindow
        {
            get
            {
                switch (mActiveGraphicView)
                {
                    case GraphicMode.Model:
                    case GraphicMode.Results:
                    case GraphicMode.Design:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public static bool IsActiveReport
        {
            get
            {
                switch (mActiveGraphicView)
                {
                    case GraphicMode.ReportView:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public static bool IsActiveModelView
        {
            get
            {
                return mActiveGraphicView == GraphicMode.Model;
            }
        }

        public static bool IsActiveResultlView
        {
            get
            {
                return GraphicMode.Results == mActiveGraphicView;
            }
        }

        public static bool IsActiveDesignView
        {
            get
            {
                return GraphicMode.Design == mActiveGraphicView;
            }
        }

        public static BalloonDecorator BalloonTip
        {
            get { return mBalloonDecorator; }
        }

        public static TextBlock BalloonText
        {
            get { return mBalloonTextBox; }
        }

        /// <summary>
        /// Picks the filter singleton of the active mode; callers such as UpdateTitleBlock and
        /// CameraChanged check for null, which is returned for every mode but the three 3D ones.
        /// </summary>
        public static BaseFilter ActiveGraphicFilter
        {
            get
            {
                switch (mActiveGraphicView)
                {
                    case GraphicMode.Model:
                        return ModelFilter.Filter;
                    case GraphicMode.Results:
                        return ResultFilter.Filter;
                    case GraphicMode.Design:
                        return DesignFilter.Filter;
                    default:
                        return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Central dispatcher for project change notifications: it shows the availability banner,
        /// clears stale mesh, result and design visuals, applies the change by type, redraws text
        /// and grids as needed, and ends with a render unless a selection change touched nothing.
        /// </summary>
        internal void OnChange(ConcreteBending.Data.Change change)
        {
            // While unloaded nothing is drawn; the change is only recorded so CameraLoaded or the
            // next UpdateLayers rebuilds all visuals.
            if (!this.IsLoaded)
            {
                NeedLoadAllVisuals = true;
                // After the first load a structural change cannot be applied piecemeal later, so a
                // full rebuild is queued for the next mode switch.
                if (!mFirstLoad && (change.Type == ChangeType.Modified || change.Type == ChangeType.Project))
                {
                    mNeedFullGraphicsUpdateOnNextTabChange = true;
                }
                return;
            }
            // The banner button is the message shown over the viewport when the active mode has
            // nothing to draw.
            if (mActiveGraphicView == GraphicMode.Design)
            {
                if (Controller.Project.IsDesignDone)
                {
                    this.mButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.mButton.Visibility = Visibility.Visible;
                    this.mButton.Content = "Design is not available, check Project Status for progress or errors.";
                }
            }
            else if (mActiveGraphicView == GraphicMode.Results)
            {
                // A missing results collection and an empty one both show the banner.
                if (Controller.Project.Results != null && Controller.Project.Results.Count() > 0)
                {
                    this.mButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.mButton.Visibility = Visibility.Visible;
                    this.mButton.Content = "Results are not available, check Project Status for progress or errors.";
                }
            }
            else 
	        {
                this.mButton.Visibility = Visibility.Hidden;
	        }
            
            // Stale mesh, result and unity-check visuals must be dropped before the per-type
            // updates below redraw anything.
            CheckResultVisuals(change);
            this.UpdateTitleBlock();

            // A successful analysis in results mode re-attaches the result layers and picks a
            // result case immediately rather than waiting for a mode switch.
            if (change.Type == ChangeType.AnalysisDone && !change.HasError && mActiveGraphicView == GraphicMode.Results)
            {
                this.UpdateLayers(GraphicMode.Results);
            }

            // The model layers serve as the undisplaced shape in results mode, so the
            // ShowUnDisplaced filter decides whether they stay attached.
            if (change is FilterChange && BaseGraphics.ActiveViewType == GraphicMode.Results)
            {
                if (!ResultFilter.Filter.ShowUnDisplaced)
                {
                    if (this.mLayers.Children.Contains(this.mModelLayers))
                    {
                        mLayers.Children.Remove(this.mModelLayers);
                    }
                }
                else
                {
                    if (!this.mLayers.Children.Contains(this.mModelLayers))
                    {
                        mLayers.Children.Add(this.mModelLayers);
                    }
                }
                // Only a change to the visible result case or to load display re-selects which
                // service-case loads the model layers show.
                FilterChange fChange = change as FilterChange;
                if(fChange.ChangedProperty == "VisibleResultCase" || fChange.ChangedProperty== "ShowLoads")
                    this.mModelLayers.SetServiceCasesForResultsView(ResultFilter.Filter.VisibleResultCase);
            }

            // In design mode the ShowModel filter attaches or detaches the model layers the same
            // way.
            if (change is FilterChange && BaseGraphics.ActiveViewType == GraphicMode.Design)
            {
                if (!DesignFilter.Filter.ShowModel)
                {
                    if (this.mLayers.Children.Contains(this.mModelLayers))
                    {
                        mLayers.Children.Remove(this.mModelLayers);
                       
                    }
                }
                else
                {
                    if (!this.mLayers.Children.Contains(this.mModelLayers))
                    {
                        mLayers.Children.Add(this.mModelLayers);
                    }
                }
                if ((change as FilterChange).ChangedProperty == "ShowLoads")
                {
                    this.mModelLayers.SetServiceCasesForDesignView();
                }
            }

            // Data changes are applied object by object: visuals of removed objects are removed,
            // added ones built, modified ones refreshed.
            if (change.Type == ChangeType.Data)
            {
                //Remove objects that are gone
                foreach (var ob in change.Removed)
                {
                    // Objects with a visual remove only that visual; load cases have no visual and
                    // instead drop their layer, after which the layer of the filter's visible
                    // service case is selected again.
                    if (ob.HasVisual)
                    {
                        var graphic = ob.Visual as CBBaseVisual3D;
                        if (graphic != null)
                            graphic.RemoveVisual();
                    }
                    else if (ob is IXRARIX.ConcreteBending.Data.Loads.LoadCase)
                    {
                        this.mModelLayers.RemoveLoadCase(ob as IXRARIX.ConcreteBending.Data.Loads.LoadCase);
                        this.mModelLayers.SetServiceCaseLayer(ConcreteBending.Filters.ModelFilter.Filter.VisibleServiceCase);
                    }
                }

                //Update added objects
                foreach (var ob in change.Added)
                {
                    // Loads whose service case has no layer are skipped, so loads of hidden
                    // service cases get no visual.
                    if (ob is Load)
                    {
                        ConcreteBending.Data.Loads.Load load = ob as ConcreteBending.Data.Loads.Load;
                        if (this.mModelLayers.GetServiceCaseLayer(load) == null)
                            continue;
                    }
                    // Objects listed as both added and modified were already updated here, which
                    // is why the next loop excludes the added ones.
                    var graphic = ob.Visual as CBBaseVisual3D;
                    if (graphic != null)
                        graphic.Update();
                }

                //Update modified objects.
                foreach (var ob in change.Modified.Except(change.Added))
                {
                    (ob.Visual as CBBaseVisual3D)?.Update();
                    // A design point has no drawing of its own that reflects it, so the visual of
                    // the item it belongs to is refreshed as well.
                    if (ob is IXRARIX.ConcreteBending.Data.Design.DesignPoint)
                        (((ob as IXRARIX.ConcreteBending.Data.Design.DesignPoint).Item as IXRARIX.Data.BaseData).Visual as CBBaseVisual3D)?.Update();
                }

                // When the data change also discards analysis results and touches a vertex or
                // area, every visual is rebuilt in model view, since geometry shared between
                // objects may have moved.
                if (BaseGraphics.ActiveViewType == GraphicMode.Model)
                {
                    if (change.DeleteAnalysisResults)
                    {
                        if(change.AddedModifiedOrRemoved.Any(o => o is IXRARIX.ConcreteBending.Data.Structure.Vertex || o is IXRARIX.ConcreteBending.Data.Structure.Area))                            
                            this.LoadAllVisuals();
                    }
                }


                // Column lines are recomputed from the project and redrawn after every data change
                // in model view.
                if (BaseGraphics.ActiveViewType == GraphicMode.Model)
                {
                    this.UpdateColumnLines();
                }
            }
            else if (change.Type == ChangeType.Selection) //Selection Change, only needs to redo colors and reresh selection stuff. 
            {
                // Selection changes only recolor; bChanged records whether any visual or note was
                // touched.
                bool bChanged = false;
                foreach (var ob in change.Modified)
                {
                    if (ob.HasVisual)
                    {
                        var graphic = ob.Visual as CBBaseVisual3D;
                        if (graphic != null)
                        {
                            graphic.UpdateSelection();
                            bChanged = true;
                        }
                    }
                }                
                // Notes are refreshed whenever the project has any, since connected notes may
                // follow selected objects.
                if (Controller.Project.Notes.Count() > 0)
                {
                    this.UpdateNotes();
                    bChanged = true;
                }
                // With nothing touched the method returns here, skipping the text redraw, grid
                // redraw and render at the end.
                if(!bChanged)
                    return;

                // Debug check that a selection change carries only modified objects.
                IXRARIX.Core.Utility.Debugging.AssertCondition(change.Added.Count() + change.Removed.Count() == 0, "should only be modify for selection changes");
            }
            else if (change.Type == ChangeType.Modified || change.Type == ChangeType.Criteria || change.Type == ChangeType.Project)
            {
                // The test is true for any change that is not a CriteriaChange (the
                // null-conditional gives null) and for a criteria change whose mesh changed; only
                // a criteria change with MeshChanged false just relabels the view cube.
                if((change as CriteriaChange)?.MeshChanged != false)
                {
                    if (this.IsLoaded)
                        LoadAllVisuals();
                    else
                        mNeedFullGraphicsUpdateOnNextTabChange = true;
                }
                else
                {
                    // The view cube labels are set up again as at creation: the criteria's
                    // vertical direction and +Y as north.
                    mViewCube.SetupFaceText(Controller.Project.Criteria.VerticalDirection,
                        IXRARIX.Data.UI.NorthAxis.PlusY,"Top", "Bottom", true, true);
                }
            }
            else if (change.Type == ChangeType.Window)
            {
                // Window changes come from filters; the changed property name picks the work.
                if (change is FilterChange)
                {
                    FilterChange fChange = (FilterChange)change;
                    // Quality, color mode, snap point and area shrink settings change the shared
                    // geometry templates, so these are rebuilt for the object family that the
                    // filter's object type belongs to.
                    if (fChange.ChangedProperty == "DrawingQuality" || fChange.ChangedProperty == "ColorMode" || fChange.ChangedProperty == "PlateSnapPoints" ||
                        fChange.ChangedProperty == "MemberSnapPoints" || fChange.ChangedProperty == "AreaSnapPoints" || fChange.ChangedProperty == "ShowAreaShrink")
                    {
                        // Model objects and the model filter rebuild model geometry, result cases
                        // and the result filter rebuild result geometry, and design points reset
                        // the design layers.
                        if(fChange.ObjectType == typeof(IXRARIX.ConcreteBending.Data.Structure.Area) || fChange.ObjectType == typeof(IXRARIX.ConcreteBending.Data.Structure.Member) || fChange.ObjectType == typeof(ModelFilter))
                            BaseVisual3D.CreateVisualGeometry(BaseVisual3D.VisualObjectType.MODEL_OBJECT);
                        else if (fChange.ObjectType == typeof(ResultCase) || fChange.ObjectType == typeof(ResultFilter))
                            BaseVisual3D.CreateVisualGeometry(BaseVisual3D.VisualObjectType.RESULT_OBJECT);
                        else if(fChange.ObjectType == typeof(IXRARIX.ConcreteBending.Data.Design.DesignPoint))
                            this.mDesignLayers.Reset();
                    }
                    else if (fChange.ChangedProperty == "ShowProjectTitle")
                    {
                        // The title block visibility follows the model filter here, whatever the
                        // active mode.
                        if (ModelFilter.Filter.ShowProjectTitle)
                        {
                            mTitleBlock.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            mTitleBlock.Visibility = Visibility.Hidden;
                        }
                    }
                    else if (fChange.ChangedProperty == "ShowAxes")
                    {
                        // Adding or removing the axes is guarded by Contains so repeated toggles
                        // never add the axes twice.
                        if (ModelFilter.Filter.ShowAxes)
                        {
                            if (!this.MainViewport.Children.Contains(this.mCoordinateAxes))
                                this.MainViewport.Children.Add(this.mCoordinateAxes);
                        }
                        else
                        {
                            if (this.MainViewport.Children.Contains(this.mCoordinateAxes))
                                this.MainViewport.Children.Remove(this.mCoordinateAxes);
                        }
                    }
                    else if (fChange.ChangedProperty == "ViewCube")
                    {
                        mViewCube.Visibility = ModelFilter.Filter.ViewCube ? Visibility.Visible : Visibility.Hidden;
                    }
                }
            }
            else if (change.Type == ChangeType.Units)
            {
                // A units change only redraws legends and diagrams when the matching mode has
                // something to show; the model mode needs only the text update below.
                if (BaseGraphics.ActiveViewType == GraphicMode.Results && Controller.Project.Results.Count() > 0)
                {
                    this.mResultLayers.UpdateAllLegendsAndDiagrams();
                }
                else if (BaseGraphics.ActiveViewType == GraphicMode.Design && Controller.Project.Design.HavePlateChecks)
                {
                    this.mDesignLayers.Reset();
                }
            }
            else if (change.Type == ChangeType.MeshingDone)
            {
                // Mesh and member-direction drawings are produced when the background meshing
                // steps report completion.
                mModelLayers.DrawMeshedPlates();
            }
            else if (change.Type == ChangeType.MemberMeshingDone)
            {
                mModelLayers.DrawMemberDirection();
            }
            else if (change.Type == ChangeType.DesignDone && BaseGraphics.ActiveViewType == GraphicMode.Design)
            {
                this.mDesignLayers.Reset();
            }
            // Labels are rebuilt only when a layer group is attached and the change type can alter
            // text; completion events rebuild text only for the mode that displays their output.
            if ((this.mLayers.Children.Contains(this.mModelLayers) || this.mLayers.Children.Contains(this.mResultLayers) || this.mLayers.Children.Contains(this.mDesignLayers)) &&
                (change.Type == ChangeType.Data|| change.Type == ChangeType.Window || change.Type == ChangeType.Units ))
            {
                UpdateAllText();
            }
            else if (change.Type == ChangeType.DesignDone && BaseGraphics.ActiveViewType == GraphicMode.Design)
            {
                UpdateAllText();
            }
            else if (change.Type == ChangeType.AnalysisDone && BaseGraphics.ActiveViewType == GraphicMode.Results)
            {
                UpdateAllText();
            }
            else if(change.Type == ChangeType.AreaLoadsDone && BaseGraphics.ActiveViewType == GraphicMode.Model && ModelFilter.Filter.ShowLoadValues)
            {
                UpdateAllText();
            }

            // Grids are cleared before DrawGrid so they are not drawn twice; model-mode window
            // changes and structural changes both redraw them.
            if (change.Type == ChangeType.Window && BaseGraphics.ActiveViewType == GraphicMode.Model)
            {
                this.mTransparentGrids.Children.Clear();
                this.mGrids.DrawGrid(ref this.mTransparentGrids);
            }
            else if (change.Type == ChangeType.Modified || change.Type == ChangeType.Project)
            {
                this.mTransparentGrids.Children.Clear();
                this.mGrids.DrawGrid(ref this.mTransparentGrids);
            }

            // Always the last step so every change above reaches the screen.
            this.UpdateRender();            
        }

        /// <summary>
        /// Shows a license watermark at the top right of the viewport, or clears it when the
        /// license needs none.
        /// </summary>
        private void UpdateWatermark()
        {
            mWatermarkCanvas.Text = "";
            if (IXRARIX.Core.Licensing.LicenseeInformation.License == Core.Licensing.LicenseType.FreeTrial)
                mWatermarkCanvas.Text = "Free Trial";
            else if (IXRARIX.Core.Licensing.LicenseeInformation.License == Core.Licensing.LicenseType.Educational)
                mWatermarkCanvas.Text = "Educational";
            // The canvas is measured with unlimited size to learn its natural width before
            // positioning.
            if (mWatermarkCanvas.Text.Length > 0)
            {
                mWatermarkCanvas.RenderTransform = Transform.Identity;
                mWatermarkCanvas.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                var size = mWatermarkCanvas.DesiredSize;
                TransformGroup tg = new TransformGroup();
                // The text is shifted left by its own width and down by a quarter of its height,
                // then right to 98% of the viewport width: 120 pixels of text in a 1000-pixel
                // viewport starts at x = 860, so its right edge sits at 980.
                tg.Children.Add(new TranslateTransform(-size.Width, size.Height / 4.0));
                tg.Children.Add(new TranslateTransform(0.98 * this.MainViewport.ActualWidth, 0));
                mWatermarkCanvas.RenderTransform = tg;
            }
        }

        /// <summary>
        /// Pushes a DirectX frame, re-places the watermark and refreshes the screen-space lines;
        /// almost every state change in this class ends by calling this.
        /// </summary>
        public void UpdateRender()
        {
            this.mDXViewportView.Update();
            UpdateWatermark();
            Ab3d.Utilities.LinesUpdater.Instance.Refresh(true);          
        }

        /// <summary>
        /// Unlike the OnChange grid redraw, this does not clear mTransparentGrids first.
        /// </summary>
        public void RedrawGrids()
        {
            this.mGrids.DrawGrid(ref this.mTransparentGrids);            
        }

        /// <summary>
        /// Order matters: mesh, then analysis results, then unity checks, each cleared only when
        /// the change flags it.
        /// </summary>
        private void CheckResultVisuals(Change change)
        {
            CheckMesh(change);
            CheckAnalysisResults(change);
            CheckDesignResults(change);
        }

        /// <summary>
        /// Removes drawn mesh when the change marks the mesh as discarded.
        /// </summary>
        private void CheckMesh(Change change)
        {
            if (change.DeleteMesh)
            {
                if (this.mModelLayers != null)
                    this.mModelLayers.DeleteMesh();
            }            
        }

        /// <summary>
        /// Result layers are cleared both when results are deleted and when a new analysis
        /// finishes, so old result visuals never outlive a rerun.
        /// </summary>
        private void CheckAnalysisResults(Change change)
        {
            if (mResultLayers != null)
            {
                if (change.DeleteAnalysisResults || change.Type == ChangeType.AnalysisDone)
                {
                    mResultLayers.ClearLayers();
                }
            }
        }

        /// <summary>
        /// Unity-check visuals go only when the change deletes them.
        /// </summary>
        private void CheckDesignResults(Change change)
        {
            if (change.DeleteUnityChecks)
            {
                if (this.mDesignLayers != null)
                    this.mDesignLayers.DeleteUnityChecks();
            }          
        }

        /// <summary>
        /// Load all the visuals from scratch.
        /// </summary>
        public void LoadAllVisuals(bool createNewVisuals = false)
        {
            // Preferences are reapplied before clearing, so the visuals rebuilt below pick up
            // current colors and sizes.
            this.OnPreferencesChanged(null);
            BaseVisual3D.ClearAllVisuals();

            if (createNewVisuals)
                mResultLayers.ClearVisuals();
            
            BaseVisual3D.ClearAllVisuals();
            mResultLayers.ClearVisuals();
            // Every selectable object drops its visual and rebuilds it; loads are drawn only for
            // the service case shown in the model filter, keeping other cases' loads off screen.
            foreach (var ob in Controller.Project.AllSelectableObjects)
            {
                ob.ResetVisual();
                if (!(ob is Load) || (ob as Load).Parent == ConcreteBending.Filters.ModelFilter.Filter.VisibleServiceCase)
                {
                    if (ob.Visual != null)
                    {
                        (ob.Visual as CBBaseVisual3D)?.Update();
                    }
                }
            }

            // Column lines and all text are redone after the visuals exist, since text is gathered
            // from those visuals.
            UpdateColumnLines();
            UpdateAllText(true);
            // In results mode legends, diagrams and grids depend on the rebuilt visuals and are
            // redrawn here.
            if (BaseGraphics.ActiveViewType == GraphicMode.Results)
            {
                this.mResultLayers.UpdateAllLegendsAndDiagrams();
                this.mGrids.DrawGrid(ref this.mTransparentGrids);
            }

            mModelLayers.DrawMeshedPlates();
            mModelLayers.DrawMemberDirection();
            // The pixel size is measured last, against the rebuilt layer geometry.
            mPixelSize = this.CalculatePixelSize();
        }

        /// <summary>
        /// Recomputes the column lines in the project data first, then draws them.
        /// </summary>
        public void UpdateColumnLines()
        {
            ConcreteBending.Management.CB.Controller.Project.UpdateColumnLines();
            this.mModelLayers.DrawColumnLines();
        }

        /// <summary>
        /// Update all of the text on screen.
        /// </summary>
        /// <param name="includeColumnLines">Whether the column lines are redrawn as well.</param>
        private void UpdateAllText(bool includeColumnLines = true)
        {
            // All labels are cleared and rebuilt from scratch; nothing is patched in place.
            this.mTextDrawingCanvas.ClearAllText();

            List<GraphicText> texts = new List<GraphicText>();
            if (mLayers.Children.Contains(this.mModelLayers))
            {
                // InsertRange at index zero prepends, so the final list holds design texts first,
                // then result texts, then model texts.
                texts.InsertRange(0, GetText(this.mModelLayers, ModelFilter.Filter));
               
            }
            if (mLayers.Children.Contains(this.mResultLayers))
            {
                texts.InsertRange(0, GetText(this.mResultLayers, ResultFilter.Filter));
                
            }            
            if (mLayers.Children.Contains(this.mDesignLayers))
            {
                texts.InsertRange(0, GetText(this.mDesignLayers, DesignFilter.Filter));
            }
            if (texts.Count > 0)
            {
                this.mTextDrawingCanvas.UpdateText(texts);
            }

            //always update notes, since its possible that one of the Absolute ones we moved by mistake.
            //Or one of the connected points may have changed.
            this.mNotesDrawingCanvas.UpdateText(BaseGraphics.ActiveViewType);

            // CameraChanged passes false because column lines only need redrawing on rescale,
            // which UpdateStaticSizedObjects handles.
            if (includeColumnLines)
                this.mModelLayers.DrawColumnLines();

            this.UpdateTitleBlock();

            this.UpdateRender();
        }

        /// <summary>
        /// Gathers labels from a layer's visible objects: an object must pass its filter, and in
        /// highlight mode must also be selected; null text lists and null entries are dropped
        /// before flattening.
        /// </summary>
        static private IEnumerable<GraphicText> GetText(IXRARIX.UI.Graphics.GraphicObjectLayer layer, BaseFilter filter)
        {
            return layer.VisibleVisualObjects().Where(vis => vis.FilterVisible && (!filter.HighLightViewMode || vis.DataObject.IsSelected)). //filter the objects
                         Select(vis => vis.Text).Where(list => list != null). //Get the text objects
                         SelectMany(list => list).Where(text => text != null); //get the text from the text objects
        }

        /// <summary>
        /// Rebuilds the title block text and font from the project criteria and the active mode,
        /// unless the block is currently set up for printing.
        /// </summary>
        private void UpdateTitleBlock()
        {
            if (mTitleBlock != null)
            {
                // When the active filter hides the title, the method returns at once and the old
                // text stays in place but hidden.
                if (ActiveGraphicFilter != null)
                {
                    if (ActiveGraphicFilter.ShowProjectTitle)
                    {
                        mTitleBlock.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        mTitleBlock.Visibility = Visibility.Hidden;
                        return;
                    }
                }
                // While MoveTitleBlockForPrinting is in effect the printed title must not be
                // replaced by the usual project lines.
                if (!titleBlockModifiedForPrinting)
                {
                    string s = "";
                    if (Controller.IsProjectOpen)
                    {
                        if (Controller.Project.Criteria.ProjectTitle.Length > 0)
                            s += Controller.Project.Criteria.ProjectTitle + "\n";
                        s += Controller.FullFileName + "\n";
                        if (Controller.Project.Criteria.BillingInformation.Length > 0)
                            s += Controller.Project.Criteria.BillingInformation + "\n";
                        if (Controller.Project.Criteria.ProjectNotes.Length > 0)
                        {
                            // Carriage returns are removed so both CRLF and LF notes split into
                            // lines; a single line is shown whole, while several lines show only
                            // the first, cut to 40 characters and ending in an ellipsis: "Line
                            // A\r\nLine B" becomes "Line A...".
                            string[] notes = Controller.Project.Criteria.ProjectNotes.Replace("\r", "").Split('\n');
                            if (notes.Length == 1)
                                s += Controller.Project.Criteria.ProjectNotes + "\n";
                            else
                            {
                                if (notes[0].Length < 40)
                                    s += notes[0] + "...\n";
                                else
                                    s += notes[0].Substring(0, 40) + "...\n";
                            }
                        }
                        // Only one of these lines is added, chosen by the active mode and whether
                        // that mode's filter has a visible case.
                        if (BaseGraphics.ActiveViewType == GraphicMode.Model && ModelFilter.Filter.VisibleServiceCase != null)
                        {
                            s += "Service Case: " + ModelFilter.Filter.VisibleServiceCase.NameWithStatus + "\n";
                        }
                        else if (BaseGraphics.ActiveViewType == GraphicMode.Results && ResultFilter.Filter.VisibleResultCase != null)
                        {
                            s += "Result Case: " + ResultFilter.Filter.VisibleResultCase.FullName + "\n";
                        }
                        else if (BaseGraphics.ActiveViewType == GraphicMode.Design)
                        {
                            s += "Design View, Unity Checks\n";
                        }
                        s += "IXRARIX " + IXRARIX.Core.Licensing.Product.Information.ProductBuild + "\n";
                        s += DateTime.Now.ToLongDateString() + "\n";
                    }
                    mTitleBlock.Text = s;

                    // With no active filter, as in report view, the block is hidden.
                    mTitleBlock.Visibility = ActiveGraphicFilter != null && ActiveGraphicFilter.ShowProjectTitle ? Visibility.Visible : Visibility.Hidden;

                    if (mTitleBlock.Visibility == Visibility.Visible)
                    {
                        // The preference font is a drawing font and is converted field by field to
                        // the WPF properties; stretch is always normal, and only italic and bold
                        // carry over.
                        System.Drawing.Font font = TextUtility.ToDrawingFont(Preferences.GraphicTitleFont.FontValue);
                        FontFamily fontFamily = new FontFamily(font.FontFamily.Name);
                        FontStyle fontStyle = FontStyles.Normal;
                        FontWeight fontWeight = FontWeights.Normal;
                        FontStretch fontStretch = FontStretches.Normal;

                        if (font.Italic)
                            fontStyle = FontStyles.Italic;
                        if (font.Bold)
                            fontWeight = FontWeights.Bold;
                        mTitleBlock.FontFamily = fontFamily;
                        mTitleBlock.FontSize = font.Size;
                        mTitleBlock.FontStretch = fontStretch;
                        mTitleBlock.FontStyle = fontStyle;
                        mTitleBlock.FontWeight = fontWeight;
                    }
                }
            }
        }
        #region protected methods
        /// <summary>
        /// Runs its body once: the coordinate axes double as the marker that setup is done, since
        /// they are created here.
        /// </summary>
        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            if (this.mCoordinateAxes != null)
                return;

            MouseCameraController.IsRotateCursorShownOnMouseOver = false;
            MouseCameraController.IsMouseWheelZoomEnabled = false;
            // Main controller: middle button pans, middle button with Alt rotates; wheel zoom is
            // disabled on both controllers.
            MouseCameraController.MoveCameraConditions = Ab3d.Controls.MouseCameraController.MouseAndKeyboardConditions.MiddleMouseButtonPressed;
            MouseCameraController.RotateCameraConditions = Ab3d.Controls.MouseCameraController.MouseAndKeyboardConditions.MiddleMouseButtonPressed | Ab3d.Controls.MouseCameraController.MouseAndKeyboardConditions.AltKey;

            MouseCameraController1.IsRotateCursorShownOnMouseOver = false;
            MouseCameraController1.IsMouseWheelZoomEnabled = false;
            // Second controller never pans and rotates with middle button plus Shift.
            MouseCameraController1.MoveCameraConditions = Ab3d.Controls.MouseCameraController.MouseAndKeyboardConditions.Disabled;
            MouseCameraController1.RotateCameraConditions = Ab3d.Controls.MouseCameraController.MouseAndKeyboardConditions.MiddleMouseButtonPressed | Ab3d.Controls.MouseCameraController.MouseAndKeyboardConditions.ShiftKey;

            // The axes draw into mTransparentGrids, take their lengths from GraphicSizes, and use
            // the preference colors so they match the view cube.
            mCoordinateAxes = new IXRARIX.UI.Graphics.Objects.CoordinateAxisSystem(mTransparentGrids, null, null, null, double.NaN,
                ColorUtility.ToMediaColor(ProgramColors.AxisXColorPreference.ColorValue),
                ColorUtility.ToMediaColor(ProgramColors.AxisYColorPreference.ColorValue),
                ColorUtility.ToMediaColor(ProgramColors.AxisZColorPreference.ColorValue),
                IXRARIX.ConcreteBending.Management.GraphicSizes.GlobalAxisLength, IXRARIX.ConcreteBending.Management.GraphicSizes.GlobalAxisThickness * 2);

            MainViewport.Children.Add(mCoordinateAxes);
        } 

        /// <summary>
        /// First load finishes camera setup, then every load repeats any pending zoom-to-extents
        /// and redraws all text.
        /// </summary>
        private void CameraLoaded(object sender, RoutedEventArgs e)
        {
            if (mFirstLoad)
            {
                if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                {
                    // The camera event is not wired in the designer, where there is no project.
                    this.MainViewport.Camera.Changed += new EventHandler(this.CameraChanged);
                }
                // Near and far planes are placed symmetrically around the camera, so geometry on
                // both sides of its position is kept.
                mCamera.NearPlaneDistance = -10000;
                mCamera.FarPlaneDistance = 10000;

                // Needs mCoordinateAxes, which OnViewLoaded creates.
                UpdateStaticSizedObjects();
                mViewCube.SetCubeCamera(mCamera.CurrentCamera.LookDirection, mCamera.CurrentCamera.UpDirection);

                mFirstLoad = false;
                mCamera.ShowCameraLight = Ab3d.Common.Cameras.ShowCameraLightType.Never;
                mViewCube.Visibility = ModelFilter.Filter.ViewCube ? Visibility.Visible : Visibility.Hidden;
                // Changes that arrived before loading are applied all at once here.
                if(NeedLoadAllVisuals)
                    LoadAllVisuals();
        
                if (ModelFilter.Filter.ShowAxes)
                {
                    if (!this.MainViewport.Children.Contains(this.mCoordinateAxes))
                        this.MainViewport.Children.Add(this.mCoordinateAxes);
                }
                else
                {
                    if (this.MainViewport.Children.Contains(this.mCoordinateAxes))
                        this.MainViewport.Children.Remove(this.mCoordinateAxes);
                }

                this.InitializeTextCanvas(this.mTextDrawingCanvas, Preferences.GraphicLabelFont);               
            }
            // A zoom asked for before the orthographic camera existed is carried out now.
            if (mHasCachedZoomAll)
            {
                this.ZoomToVisibleExtents();
            }
            this.UpdateAllText(true);
        }

        public static void OnProjectClosed()
        {
            BaseVisual3D.ClearAllVisuals();
        }

        /// <summary>
        /// Keeps everything tied to the camera consistent: size-dependent objects, the view cube,
        /// light directions, notes, axis labels and text.
        /// </summary>
        private void CameraChanged(object sender, EventArgs e)
        {
            if (this.MainViewport == null)
            {
                return;
            }
            OrthographicCamera oCamera = this.MainViewport.Camera as OrthographicCamera;
            if (oCamera != null)
            {
                // Pixel-sized objects are rescaled only when the width changes by more than 5% of
                // the new width: 100 to 104 is about 3.8% and is skipped, 100 to 110 is about 9.1%
                // and rescales; a stored width of zero always rescales.
                if (mLastCameraWidth != oCamera.Width)
                {
                    double cameraWidth = oCamera.Width;
                    if (Math.Abs(cameraWidth - mLastCameraWidth) / cameraWidth * 100 > 5)
                    {
                        this.UpdateStaticSizedObjects();
                        mLastCameraWidth = cameraWidth;
                        this.mCoordinateAxes.UpdateStaticObjects(mPixelSize);
                    }
                }
            }

            this.mViewCube.SetCubeCamera(this.mCamera.CurrentCamera.LookDirection, this.mCamera.CurrentCamera.UpDirection);
            Vector3D look = mCamera.CurrentCamera.LookDirection;
            Vector3D up = mCamera.CurrentCamera.UpDirection;
            // Horizontal screen direction kept for other code; v3 is the same axis reversed.
            mWidthDirection = Vector3D.CrossProduct(up, look);
            Vector3D v3 = System.Windows.Media.Media3D.Vector3D.CrossProduct(this.mCamera.CurrentCamera.LookDirection, this.mCamera.CurrentCamera.UpDirection);
            // A look direction parallel to up gives no rotation axis; the method returns before
            // the lights, notes and text are touched.
            if (v3.Length == 0)
            {
                return;
            }

            // WPF's Quaternion takes an axis and an angle in degrees; a unit quaternion's
            // conjugate is its inverse, so q * p * conjugate rotates the vector p.
            Quaternion quaternion = new Quaternion(v3, 45.0);
            quaternion.Normalize();
            Quaternion q = quaternion;
            q.Conjugate();
            q.Normalize();
            // The look direction as a pure quaternion (zero scalar part) so it can be rotated with
            // the sandwich product.
            Quaternion quaternion3 = new Quaternion(this.mCamera.CurrentCamera.LookDirection.X, this.mCamera.CurrentCamera.LookDirection.Y, this.mCamera.CurrentCamera.LookDirection.Z, 0.0);
            // Light 1 points along the look direction turned 45 degrees about the look × up axis,
            // and light 2 below turned the other way, so both lights follow the camera from either
            // side of the view direction.
            Quaternion quaternion4 = (quaternion * quaternion3) * q;
            this.mLight1.Direction = new System.Windows.Media.Media3D.Vector3D(quaternion4.X, quaternion4.Y, quaternion4.Z);

            quaternion = new Quaternion(v3, -45);
            quaternion.Normalize();
            q = quaternion;
            q.Conjugate();
            q.Normalize();
            quaternion4 = (quaternion * quaternion3) * q;
            this.mLight2.Direction = new System.Windows.Media.Media3D.Vector3D(quaternion4.X, quaternion4.Y, quaternion4.Z);

            // Note positions are screen-relative, so any camera move needs them placed again.
            if (Controller.Project.Notes.Count() > 0)
            {
                this.UpdateNotes();
            }
            // Axis labels are refreshed when no filter is active or the filter shows axes.
            if (ActiveGraphicFilter == null || ActiveGraphicFilter.ShowAxes)
            {
                this.mCoordinateAxes.UpdateText(this.mCamera);
            }
            UpdateAllText(false);
            // The DirectX camera is updated only when the DirectX scene and camera already exist.
            if (this.mDXViewportView != null && this.mDXViewportView.DXScene != null && this.mDXViewportView.DXScene.Camera != null)
            {
                this.mDXViewportView.DXScene.Camera.Update(false);
            }
            Ab3d.Utilities.LinesUpdater.Instance.Refresh(true);
        }

        /// <summary>
        /// Measures world units per screen pixel against the first attached layer, or the axes when
        /// none is attached; when neither exists or the camera is neither kind, the previous value
        /// is kept.
        /// </summary>
        double CalculatePixelSize()
        {
            System.Windows.Media.Media3D.Visual3D v;
            if (this.mLayers.Children == null || this.mLayers.Children.Count == 0)
                v = mCoordinateAxes;
            else
                v = (this.mLayers.Children[0]);
            //if we are using a  perspective camera, we can aways measure the geometry with v, as it will stay on constant scale.
            if (v != null && this.MainViewport.Camera != null && this.MainViewport.Camera is PerspectiveCamera)
            {
                // Both camera kinds use the same measurement with the camera's up direction.
                return GraphicsMathUtils.GetCurrentZoomFactor(v, (this.MainViewport.Camera as PerspectiveCamera).UpDirection);
            }
            else if (v != null && this.MainViewport.Camera != null && this.MainViewport.Camera is OrthographicCamera)
            {
                return GraphicsMathUtils.GetCurrentZoomFactor(v, (this.MainViewport.Camera as OrthographicCamera).UpDirection);
            }
            else
                return mPixelSize;
        }
        /// <summary>
        /// Toogle between the model, design, and results graphic views.
        /// </summary>
        /// <param name="viewType"></param>
        public void UpdateLayers(GraphicMode viewType)
        {
            // Each mode first clears mLayers and attaches its own group, then adds the model
            // layers as background when its filter asks, and sets contour bar visibility.
            switch (viewType)
            {
                case GraphicMode.Model:
                    // Model mode hides every contour bar and shows the loads of the filter's
                    // visible service case.
                    this.mLayers.Children.Clear();
                    this.mLayers.Children.Add(this.mModelLayers);
                    if(ModelFilter.Filter.VisibleServiceCase !=null)
                        this.mModelLayers.SetServiceCaseLayer(ModelFilter.Filter.VisibleServiceCase);
                    BaseVisual3D.UpdateVisualMaterial(BaseVisual3D.VisualObjectType.MODEL_OBJECT);

                    this.mHorizontalContourBar.Visibility = System.Windows.Visibility.Hidden;
                    this.mVerticalContourBar.Visibility = System.Windows.Visibility.Hidden;
                    this.mSideContourBar.Visibility = System.Windows.Visibility.Hidden;
                    this.mDesignContourBar.Visibility = System.Windows.Visibility.Hidden;
                    this.mDesignVerticalContourBar.Visibility = System.Windows.Visibility.Hidden;
                    this.mPointSupportContourBar.Visibility = System.Windows.Visibility.Hidden;
                    // A full rebuild postponed by OnChange is done here, and the flag is cleared
                    // whether or not it was set.
                    if (this.mNeedFullGraphicsUpdateOnNextTabChange)
                    {
                        this.LoadAllVisuals();
                    }
                    this.mNeedFullGraphicsUpdateOnNextTabChange = false;
                    break;
                case GraphicMode.Results:
                    this.mLayers.Children.Clear();
                    this.mLayers.Children.Add(this.mResultLayers);
                    BaseVisual3D.UpdateVisualMaterial(BaseVisual3D.VisualObjectType.MODEL_OBJECT);

                    // In results mode the model layers are attached after the result layers when
                    // undisplaced shape is on.
                    if (IXRARIX.ConcreteBending.Filters.ResultFilter.Filter.ShowUnDisplaced)
                    {
                        if(!this.mLayers.Children.Contains(this.mModelLayers))
                            this.mLayers.Children.Add(this.mModelLayers);
                    }

                    if (Controller.Project.Results.Count() > 0)
                    {
                        // The filter's result case is kept only while the project still holds it;
                        // otherwise the first result becomes the visible case, and its layer is
                        // shown.
                        if (IXRARIX.ConcreteBending.Filters.ResultFilter.Filter.VisibleResultCase != null && Controller.Project.Results.Contains(IXRARIX.ConcreteBending.Filters.ResultFilter.Filter.VisibleResultCase))
                        {
                            this.mResultLayers.SetResultCaseLayer(IXRARIX.ConcreteBending.Filters.ResultFilter.Filter.VisibleResultCase);
                        }
                        else
                        {
                            IXRARIX.ConcreteBending.Filters.ResultFilter.Filter.VisibleResultCase = Controller.Project.Results.FirstOrDefault();
                            this.mResultLayers.SetResultCaseLayer(IXRARIX.ConcreteBending.Filters.ResultFilter.Filter.VisibleResultCase);
                        }
                        mResultLayers.UpdateAllLegendsAndDiagrams();
                    }
                    else
                    {
                        this.mHorizontalContourBar.Visibility = System.Windows.Visibility.Hidden;
                        this.mVerticalContourBar.Visibility = System.Windows.Visibility.Hidden;
                        this.mSideContourBar.Visibility = System.Windows.Visibility.Hidden;
                        this.mPointSupportContourBar.Visibility = System.Windows.Visibility.Hidden;
                    }
                    // Called even when there are no results, in which case the visible result case
                    // may be null.
                    this.mModelLayers.SetServiceCasesForResultsView(ConcreteBending.Filters.ResultFilter.Filter.VisibleResultCase);
                    this.mDesignContourBar.Visibility = System.Windows.Visibility.Hidden;
                    this.mDesignVerticalContourBar.Visibility = System.Windows.Visibility.Hidden;
                    if (this.mNeedFullGraphicsUpdateOnNextTabChange)
                    {
                        this.LoadAllVisuals();
                    }
                    this.mNeedFullGraphicsUpdateOnNextTabChange = false;
                    break;
                case GraphicMode.Design:
                    // Design layers are reset and their visibility applied before they are
                    // attached.
                    this.mDesignLayers.Reset();
                    mDesignLayers.UpdateLayerVisibilty();
                    this.mLayers.Children.Clear();
                    this.mLayers.Children.Add(this.mDesignLayers);

                    this.mHorizontalContourBar.Visibility = Visibility.Hidden;
                    this.mVerticalContourBar.Visibility = Visibility.Hidden;
                    this.mSideContourBar.Visibility = Visibility.Hidden;
                    this.mPointSupportContourBar.Visibility = Visibility.Hidden;
                    this.mModelLayers.SetServiceCasesForDesignView();
                    BaseVisual3D.UpdateVisualMaterial(BaseVisual3D.VisualObjectType.MODEL_OBJECT);
                    // Design mode adds the model layers only when the design filter shows the
                    // model.
                    if (IXRARIX.ConcreteBending.Filters.DesignFilter.Filter.ShowModel)
                    {
                        if (!this.mLayers.Children.Contains(this.mModelLayers))
                            this.mLayers.Children.Add(this.mModelLayers);
                    }
                    if (this.mNeedFullGraphicsUpdateOnNextTabChange)
                    {
                        this.LoadAllVisuals();
                    }
                    this.mNeedFullGraphicsUpdateOnNextTabChange = false;
                    break;
                default:
                    break;
            }            
            // The render is queued at idle priority, so it runs after layout and other pending
            // dispatcher work from the switch.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(UpdateRender));
        }

        /// <summary>
        /// Toggles the grid lines visibility;
        /// </summary>
        public void ShowGridLines(bool bShow)
        {
            // Grids are redrawn only when hidden or empty, so repeated show calls do no work.
            if (bShow)
            {
                if (this.mGrids.Visibility == System.Windows.Visibility.Hidden || this.mTransparentGrids.Children.Count() == 0)
                {
                    this.mGrids.Visibility = System.Windows.Visibility.Visible;
                    this.mTransparentGrids.Children.Clear();
                    this.mGrids.DrawGrid(ref this.mTransparentGrids);                    
                }
            }
            else if (!bShow)
            {
                // Hiding also drops the grid geometry, so the next show rebuilds it from scratch.
                this.mGrids.Visibility = System.Windows.Visibility.Hidden;
                this.mGrids.Children.Clear();
                this.mGrids.Content = null;
            }   
        }

        /// <summary>
        /// Recalculates the statically sized objects, and updates the scale on various visuals.
        /// </summary>
        void UpdateStaticSizedObjects()
        {
            // Pixel size feeds the shared transform first, because the mesh, member-direction,
            // axis and column-line drawings that follow depend on it.
            mPixelSize = CalculatePixelSize();
            BaseVisual3D.UpdatePixelSizeTransform(mPixelSize);

            mModelLayers.DrawMeshedPlates();
            mModelLayers.DrawMemberDirection();

            this.mCoordinateAxes.UpdateStaticObjects(mPixelSize);
            this.mModelLayers.DrawColumnLines();
            this.UpdateRender();
        }

        /// <summary>
        /// Zooms to extents of the visible objects.
        /// </summary>
        public void ZoomToVisibleExtents()
        {     
            // The flag is set before the camera check so that, without an orthographic camera,
            // CameraLoaded retries the zoom later.
            mHasCachedZoomAll = true;
            OrthographicCamera camera = this.MainViewport.Camera as OrthographicCamera;
            if (camera == null)
                return;

            // Cleared once the camera exists, even if the extents lookup below finds nothing.
            mHasCachedZoomAll = false;        

            Vector3D back = -camera.LookDirection;
            Vector3D up = camera.UpDirection;
            Vector3D right = Vector3D.CrossProduct(up, back);

            // The matrix rows map a point to its components along right, up and back, so X is
            // horizontal on screen, Y vertical and Z toward the viewer.
            MatrixTransform3D camTransform = new MatrixTransform3D(
                    new System.Windows.Media.Media3D.Matrix3D
                    {
                        M11 = right.X,
                        M21 = right.Y,
                        M31 = right.Z,

                        M12 = up.X,
                        M22 = up.Y,
                        M32 = up.Z,

                        M13 = back.X,
                        M23 = back.Y,
                        M33 = back.Z,
                    });            
            Point3D min; Point3D max;
            // Model extents in camera space are always taken; without any visible model object the
            // camera is left unchanged.
            if (!this.mModelLayers.GetVisibleExtents(camTransform, ModelFilter.Filter.Visible, out min, out max))
            {
                return;
            }

            // In results mode the result extents are merged in, and the zoom is abandoned when
            // they are missing.
            if (BaseGraphics.mActiveGraphicView == GraphicMode.Results)
            {
                Point3D min1; Point3D max1;
                if (!this.mResultLayers.GetVisibleExtents(camTransform, ResultFilter.Filter.Visible, out min1, out max1))
                    return;
                min.X = Math.Min(min.X, min1.X);
                min.Y = Math.Min(min.Y, min1.Y);
                min.Z = Math.Min(min.Z, min1.Z);

                max.X = Math.Max(max.X, max1.X);
                max.Y = Math.Max(max.Y, max1.Y);
                max.Z = Math.Max(max.Z, max1.Z);
            }            

            // Height here is depth along the view; zero spans become 1 so a flat or single-point
            // model still gets a finite frame.
            double height = max.Z - min.Z;
            if (height <= 0)
                height = 1;

            double width = max.X - min.X;
            if (width <= 0)
                width = 1;

            double depth = max.Y - min.Y;
            if (depth <= 0)
                depth = 1;

            // The box center is mapped back to world space and then moved toward the viewer by
            // half the view-depth span, placing the target at the front face of the box.
            Point3D center = new Point3D((max.X + min.X) / 2, (max.Y + min.Y) / 2, (max.Z + min.Z) / 2);
            center = camTransform.Inverse.Transform(center);
            center = center + back * height * .5;
            this.mCamera.TargetPosition = center;

            // A width of 10 and on-screen height of 8 in an 800×400 viewport give aspect 0.5, so 8
            // needs width 16; the larger value 16 times 1.15 gives camera width 18.4.
            double aspectRatio = this.MainViewport.RenderSize.Height / this.MainViewport.RenderSize.Width;
            double MinY = depth / aspectRatio;
            double Max = Math.Max(width, MinY);
            mCamera.CameraWidth = Max * mMarginFactor;
            mCamera.Offset = new Vector3D(0, 0, 0);
            this.UpdateRender();
        }

        /// <summary>
        /// Zooms the camera to the zoom - fits the given visual or its tree in the view.
        /// </summary>
        public void ZoomToVisual(CBBaseVisual3D input)
        {
            // Same fit as ZoomToVisibleExtents for one visual's bounds, without the pending-zoom
            // flag.
            OrthographicCamera camera = this.MainViewport.Camera as OrthographicCamera;
            if (camera == null)
                return;

            Vector3D back = -camera.LookDirection;
            Vector3D up = camera.UpDirection;
            Vector3D right = Vector3D.CrossProduct(up, back);

            MatrixTransform3D camTransform = new MatrixTransform3D(
                    new System.Windows.Media.Media3D.Matrix3D
                    {
                        M11 = right.X,
                        M21 = right.Y,
                        M31 = right.Z,

                        M12 = up.X,
                        M22 = up.Y,
                        M32 = up.Z,

                        M13 = back.X,
                        M23 = back.Y,
                        M33 = back.Z,
                    });
            // Bounds are first turned into camera axes, so min and max describe the box as seen on
            // screen.
            Rect3D bounds = camTransform.TransformBounds(input.Bounds);
            Point3D min = bounds.Location;
            Point3D max = bounds.Location;
            max.X += bounds.SizeX;
            max.Y += bounds.SizeY;
            max.Z += bounds.SizeZ;

            double height = max.Z - min.Z;
            // Each span is raised to at least 30 units so a tiny or point-like visual does not
            // fill the whole view.
            if (height < 30)
                height = 30;

            double width = max.X - min.X;
            if (width < 30)
                width = 30;

            double depth = max.Y - min.Y;
            if (depth < 30)
                depth = 30;

            Point3D center = new Point3D((max.X + min.X) / 2, (max.Y + min.Y) / 2, (max.Z + min.Z) / 2);
            center = camTransform.Inverse.Transform(center);
            center = center + back * height * .5;
            this.mCamera.TargetPosition = center;

            double aspectRatio = this.MainViewport.RenderSize.Height / this.MainViewport.RenderSize.Width;
            double MinY = depth / aspectRatio;
            double Max = Math.Max(width, MinY);
            mCamera.CameraWidth = Max * mMarginFactor;
            mCamera.Offset = new Vector3D(0, 0, 0);
            this.UpdateRender();
        }

        /// <summary>
        /// Zooms in on the box that is defined on screen between startPoint and endPoint, using the appropriate zoom factor.
        /// </summary>
        public void ZoomToBox(Point p1_2D, Point p2_2D, double width, double height)
        {
            // Box corners may come in any order; the center and absolute size make the result
            // independent of drag direction.
            Point center2D = new Point((p1_2D.X + p2_2D.X) / 2, (p1_2D.Y + p2_2D.Y) / 2);
            Point upper2D = new Point(Math.Abs(p1_2D.X - p2_2D.X), Math.Abs(p1_2D.Y - p2_2D.Y));

            // A box under 0.01 pixels or a near-zero viewport leaves the camera unchanged and
            // skips the render.
            if ((upper2D.X < .01) || (width < .01))
                return;

            if ((upper2D.Y < .01) || (height < .01))
                return;

            if (MainViewport.Children[0] != null)
            {
                OrthographicCamera oCamera = this.MainViewport.Camera as OrthographicCamera;
                if (oCamera == null)
                    return;

                // Offsets of the box center from the viewport center, in pixels.
                double deltaRight = (center2D.X) - width / 2;
                double deltaUp = (center2D.Y) - height / 2;

                double viewWidth = mCamera.CameraWidth;
                // World units per pixel, so the pixel offsets become camera moves that center the
                // box.
                double scaleFactor = viewWidth / width;

                mCamera.MoveRight(deltaRight * scaleFactor);
                mCamera.MoveDown(deltaUp * scaleFactor);

                // The smaller of the two fit ratios is used so the whole box stays visible: an
                // 800×600 view with a 200×100 box gives 4 and 6, and the camera width is divided
                // by 4.
                double x = width / upper2D.X;
                double y = height / upper2D.Y;
                double aspectRatio = width / height;
                double useCase = y;
                if (x < y)
                    useCase = x;
                mCamera.CameraWidth = mCamera.CameraWidth / useCase;
            }

            UpdateRender();
        }

        /// <summary>
        /// scales the view matrix by the given factor, >1 is zoom in, <1 is zoom out.
        /// </summary>
        /// <param name="factor"></param>
        public void ZoomBy(double factor)
        {
            // Factors of zero or less are ignored; this only changes width and does not render.
            if (factor > 0)
                mCamera.CameraWidth = mCamera.CameraWidth * factor;
        }

        /// <summary>
        /// Zooms while keeping the world point under pt fixed on screen.
        /// </summary>
        public void ZoomByAt(double factor, Point pt)
        {
            if (factor > 0)
            {
                Matrix3D WtoV = new Matrix3D();
                // The screen point on the near plane is mapped to world before the width changes,
                // so its position can be compared afterwards.
                if (mCamera.GetWorldToViewportMatrix(ref WtoV, true) && WtoV.HasInverse)
                {
                    Point3D screenNear = new Point3D(pt.X, pt.Y, 0);
                    WtoV.Invert();
                    Point3D nearInWorld = WtoV.Transform(screenNear);
                    // After the width changes the same screen point maps to a different world
                    // point; moving the target by that difference puts the original point back
                    // under the cursor.
                    mCamera.CameraWidth = mCamera.CameraWidth * factor;
                    if (mCamera.GetWorldToViewportMatrix(ref WtoV, true) && WtoV.HasInverse)
                    {
                        WtoV.Invert();
                        Vector3D Offset = WtoV.Transform(screenNear) - nearInWorld;
                        mCamera.TargetPosition -= Offset;
                    }
                }
            }
        }
        /// <summary>
        /// Pans the display by the given amounts (both between -1 and 1)
        /// </summary>
        /// <param name="horizontalPercentage"></param>
        /// <param name="verticalPercentage"></param>
        public void Pan(double horizontalPercentage, double verticalPercentage)
        {
            // Both directions are scaled by camera width, so 0.1 moves by a tenth of the width;
            // positive values move left and up, negative ones right and down.
            if (horizontalPercentage > 0)
                mCamera.MoveLeft(mCamera.CameraWidth * horizontalPercentage);
            else if (horizontalPercentage < 0)
                mCamera.MoveRight(-mCamera.CameraWidth * horizontalPercentage);

            if (verticalPercentage > 0)
                mCamera.MoveUp(mCamera.CameraWidth * verticalPercentage);
            else if (verticalPercentage < 0)
                mCamera.MoveDown(-mCamera.CameraWidth * verticalPercentage);
        }

        /// <summary>
        /// Rotates the camera in the up/left directions
        /// </summary>
        /// <param name="leftRightPercentage">-1 to move the camera 360 degrees clockwise by the vertical axes (positive number percentage of 360).</param>
        /// <param name="topBottomPercentage">-1 to move the camera up by 360 degrees or by the horizontal axes down (positive number is a percentage of 360 towards the plane).</param>
        public void Rotate(double leftRightPercentage, double topBottomPercentage)
        {
            // Percentages are fractions of a full turn: 0.25 adds 90 degrees to attitude or
            // heading.
            if (topBottomPercentage != 0)
                mCamera.Attitude = mCamera.Attitude + 360 * topBottomPercentage;
            if (leftRightPercentage != 0)
                mCamera.Heading = mCamera.Heading + 360 * leftRightPercentage; 
        }

        /// <summary>
        /// Writes the camera as the version, width, target X/Y/Z, attitude, bank, heading, offset
        /// X/Y/Z and the version again; Read must consume the fields in exactly this order.
        /// </summary>
        public void Write(System.IO.BinaryWriter stream)
        {
            // Read accepts this value and treats lower ones as older layouts with extra fields.
            const int version = 20170928;
            stream.Write(version);
            stream.Write(mCamera.CameraWidth);
            stream.Write(mCamera.TargetPosition.X);
            stream.Write(mCamera.TargetPosition.Y);
            stream.Write(mCamera.TargetPosition.Z);
            stream.Write(mCamera.Attitude);
            stream.Write(mCamera.Bank);
            stream.Write(mCamera.Heading);
            stream.Write(mCamera.Offset.X);
            stream.Write(mCamera.Offset.Y);
            stream.Write(mCamera.Offset.Z);
            // The trailing version copy lets the reader confirm the block was read to its end.
            stream.Write(version);
        }

        public void Read(System.IO.BinaryReader stream)
        {
            // Restores the camera from Write's layout, replacing out-of-range values with ones
            // derived from the model bounding box.
            int version = ReadFile.CheckVersion(stream, "UIGraphics", 20170928);
            double width = stream.ReadDouble();
            var boundingBox = ConcreteBending.Management.CB.Controller.Project.Model.BoundingBox(false);
            // A model with a zero-length diagonal is given a fixed 37-unit cube, so the sanity
            // limits below are never zero.
            if (Core.Utility.DoubleUtility.IsZero(boundingBox.Diagonal()))
                boundingBox = new Core.Geometry.Box3D(Core.Geometry.Point3D.Origin, 37, 37, 37);
            double size = Math.Max(boundingBox.Width(), Math.Max(boundingBox.Height(), boundingBox.Depth()));
            // A width over 1000 times the largest box dimension is replaced by twice that
            // dimension: with a 20×10×5 box a stored width of 50000 exceeds 20000 and becomes 40.
            if (width > (size * 1000))
            {
                mCamera.CameraWidth = size * 2;
            }
            else {
                mCamera.CameraWidth = width;
            }
            double x = stream.ReadDouble();
            double y = stream.ReadDouble();
            double z = stream.ReadDouble();
            var maxPt = boundingBox.MaximumPoint;
            var minPt = boundingBox.MinimumPoint;
            // The target is compared per axis, X and Y against the box bounds scaled by 1000 and Z
            // against ±1000; any failure puts the target at the box center.
            if (x > maxPt.X * 1000 || y > maxPt.Y * 1000 || z > 1000 ||
                x < minPt.X * 1000 || y < minPt.Y * 1000 || z < -1000)
            {
                mCamera.TargetPosition = new Point3D((maxPt.X + minPt.X) / 2, (maxPt.Y + minPt.Y) / 2, (maxPt.Z + minPt.Z) / 2);
            }
            else
            {
                mCamera.TargetPosition = new Point3D(x, y, z);
            }
            mCamera.Attitude = stream.ReadDouble();
            mCamera.Bank = stream.ReadDouble();
            mCamera.Heading = stream.ReadDouble();
            x = stream.ReadDouble();
            y = stream.ReadDouble();
            z = stream.ReadDouble();
            // An offset with any component over 1000 times the box size is replaced by zero.
            if (Math.Abs(x) > size * 1000 || Math.Abs(y) > size * 1000 || Math.Abs(z) > size * 1000)
                mCamera.Offset = new Vector3D(0, 0, 0);
            else
            {
                mCamera.Offset = new Vector3D(x, y, z);
            }
            // Older layouts stored extra doubles at these positions; they are read and thrown away
            // to keep the stream aligned.
            if (version < 20170922)
            {
                stream.ReadDouble();
                stream.ReadDouble();
            }

            if (version < 20170928)
            {
                stream.ReadDouble();
            }
            // Write ends with a second copy of the version, which sits at this point of the
            // stream.
            if (version >= 20151112)
                ReadFile.DoubleCheckVersion(stream, version);
            // Zeroing the stored width forces the next camera change to rescale pixel-sized
            // objects.
            mLastCameraWidth = 0;       
            this.mGrids.DrawGrid(ref this.mTransparentGrids);
        }
        #endregion

        /// <summary>
        /// Handles mouse move events, refreshes the notes while no mouse button or control key is down.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Notes are repositioned only while no mouse button or Ctrl key is down, so dragging
            // and Ctrl-clicking are not slowed by note updates.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Released && e.RightButton == System.Windows.Input.MouseButtonState.Released && e.MiddleButton == System.Windows.Input.MouseButtonState.Released &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
            {
                this.mNotesDrawingCanvas.UpdateText(BaseGraphics.ActiveViewType);
            }
        }

        public void SelectWhatsInsideBox(Point startPoint, Point endPoint)
        {
            // Dragging from right to left sets isLeft, which the layer uses to choose its
            // inside-box rule.
            bool isLeft = startPoint.X > endPoint.X;
            bool isValid;
            // The world-to-screen transform comes from the viewport's owning visual; when it
            // cannot be built, selection is left unchanged.
            System.Windows.Media.Media3D.Viewport3DVisual viewport = System.Windows.Media.VisualTreeHelper.GetParent(MainViewport.Children[0]) as System.Windows.Media.Media3D.Viewport3DVisual;
            var WorldToScreenTransform = GraphicsMathUtils.TryWorldToViewportTransform(viewport, out isValid);
            if (isValid)
            {   
                List<IXRARIX.Data.BaseData> results;
                Rect rect = new Rect(Math.Min(startPoint.X, endPoint.X), Math.Min(startPoint.Y, endPoint.Y), Math.Abs(startPoint.X - endPoint.X), Math.Abs(startPoint.Y - endPoint.Y));
                if (BaseGraphics.ActiveViewType == GraphicMode.Model)
                    this.mModelLayers.GetInsideObjects(WorldToScreenTransform, isLeft, rect, out results);
                else if (BaseGraphics.ActiveViewType == GraphicMode.Results)
                    this.mResultLayers.GetInsideObjects(WorldToScreenTransform, isLeft, rect, out results);
                else 
                    this.mDesignLayers.GetInsideObjects(WorldToScreenTransform, isLeft, rect, out results);
                // A zero-width or zero-height box leaves the current selection as it was.
                if(rect.Width <= 0 || rect.Height <= 0)
                    return;

                // Selection goes through the controller, which raises a change that OnChange then
                // recolors.
                Controller.ChangeSelection(results);
            } 
        }

        /// <summary>
        /// Resizing moves screen positions, so notes and all labels are laid out again.
        /// </summary>
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {         
             this.mNotesDrawingCanvas.UpdateText(BaseGraphics.ActiveViewType);
             this.UpdateAllText();
        }

        public IXRARIX.UI.Graphics.Objects.ViewCube ViewCube
        {
            get { return mViewCube; }
        }

        public System.Windows.Controls.Viewport3D CubeViewport{get{ return mViewCubeViewport;}}

        public void EnableResultLayers()
        {
            // Re-attaches model and result layers only in results mode and only when none are
            // attached, so repeated calls add nothing twice.
            if (BaseGraphics.mActiveGraphicView == GraphicMode.Results && this.mLayers.Children.Count() == 0)
            {
                this.mLayers.Children.Add(this.mModelLayers);
                this.mLayers.Children.Add(this.mResultLayers);
                if (IXRARIX.ConcreteBending.Filters.ResultFilter.Filter.VisibleResultCase != null)
                {
                    this.mResultLayers.SetResultCaseLayer(IXRARIX.ConcreteBending.Filters.ResultFilter.Filter.VisibleResultCase);
                }
            }
            mTextDrawingCanvas.Visibility = Visibility.Visible;
            mNotesDrawingCanvas.Visibility = Visibility.Visible;
        }

        public void DisableResultLayers()
        {
            // Layers are detached only in results mode; the text canvas is hidden while the notes
            // canvas stays as it was.
            if (BaseGraphics.mActiveGraphicView == GraphicMode.Results)
            {
                this.mLayers.Children.Clear();
            }
            mTextDrawingCanvas.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Title block state saved by MoveTitleBlockForPrinting and put back by RestoreTitleBlock.
        /// </summary>
        private double titleBlockFontSize;
        private string titleBlockSavedText;
        private Visibility titleBlockSavedVisibility;
        private Thickness titleBlockSavedMargin;
        /// <summary>
        /// While true, UpdateTitleBlock leaves the title text alone.
        /// </summary>
        private bool titleBlockModifiedForPrinting;

        /// <summary>
        /// Turns the title block into a centered print heading with the given font size, or blanks
        /// it when title is null.
        /// </summary>
        public void MoveTitleBlockForPrinting(string title, double fontSize)
        {
            // State is saved only on the first call, so several print calls in a row still restore
            // the normal title.
            if (!titleBlockModifiedForPrinting)
            {
                titleBlockSavedMargin = mTitleBlock.Margin;
                titleBlockFontSize = mTitleBlock.FontSize;
                this.titleBlockSavedText = mTitleBlock.Text;
                this.titleBlockSavedVisibility = mTitleBlock.Visibility;
            }

            mTitleBlock.HorizontalAlignment = HorizontalAlignment.Center;
            mTitleBlock.FontSize = fontSize;
            mTitleBlock.Width = double.NaN;
            mTitleBlock.Height = double.NaN;
            if (title != null)
            {
                mTitleBlock.Text = "\n" + title;
                mTitleBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                // Left and right margins are derived from half the control width and half the
                // measured title width to center the text.
                mTitleBlock.Margin = new Thickness(this.ActualWidth / 2 - mTitleBlock.ActualWidth / 2, 0, this.ActualWidth / 2 + mTitleBlock.ActualWidth / 2, mTitleBlock.ActualHeight);
            }
            else
            {
                mTitleBlock.Text = "";
            }
            mTitleBlock.Visibility = Visibility.Visible;
            // Set after the changes so the next UpdateTitleBlock keeps the print title.
            this.titleBlockModifiedForPrinting = true;
            mTitleBlock.InvalidateVisual();
        }

        /// <summary>
        /// Horizontal alignment goes back to left rather than to a saved value; the flag is cleared
        /// so UpdateTitleBlock can rebuild text again.
        /// </summary>
        public void RestoreTitleBlock()
        {
            mTitleBlock.Margin = this.titleBlockSavedMargin;
            mTitleBlock.FontSize = this.titleBlockFontSize;
            mTitleBlock.Text = this.titleBlockSavedText            ;
            mTitleBlock.HorizontalAlignment = HorizontalAlignment.Left;
            mTitleBlock.Visibility = titleBlockSavedVisibility;
            this.titleBlockModifiedForPrinting = false;
        }

        /// <summary>
        /// Drag state for the title block: whether the mouse is down, where the drag began and the
        /// margin at that moment.
        /// </summary>
        bool titleBlockMouseIsDown;
        Point titleBlockMouseStart;
        Thickness titleBlockStartThickness;
        private ConcreteBending.Filters.DrawMode savedDrawMode;

        public bool DraggingTitle { get { return titleBlockMouseIsDown; } }
        /// <summary>
        /// Mouse capture keeps move and up events arriving at the title block even when the pointer
        /// leaves it.
        /// </summary>
        private void OnTitleBlockMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            titleBlockMouseIsDown = true;
            this.titleBlockMouseStart = e.GetPosition(this);
            this.titleBlockStartThickness = mTitleBlock.Margin;
            this.mTitleBlock.CaptureMouse();

            // The model draw mode is saved and set to draw nothing for the whole drag; mouse up
            // puts it back.
            this.savedDrawMode = ModelFilter.Filter.DrawMode;
            ModelFilter.Filter.DrawMode = DrawMode.DRAW_NOTHING;            
        }

        private void OnTitleBLockMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            titleBlockMouseIsDown = false;
            mTitleBlock.ReleaseMouseCapture();

            // Restores the mode saved on mouse down.
            ModelFilter.Filter.DrawMode = this.savedDrawMode;

        }

        private void OnTitleBlockMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (titleBlockMouseIsDown)
            {
                Point p = e.GetPosition(this);
                double dx = p.X - this.titleBlockMouseStart.X;
                double dy = p.Y - this.titleBlockMouseStart.Y;
                // All four margins move by the same offset from the start position, so the block
                // moves without resizing.
                mTitleBlock.Margin = new Thickness(titleBlockStartThickness.Left + dx, titleBlockStartThickness.Top + dy,
                    titleBlockStartThickness.Right + dx, titleBlockStartThickness.Bottom + dy);
            }
        }

        /// <summary>
        /// The four menu handlers differ only in the note type passed on.
        /// </summary>
        public void PopupNewAbsolute3DStickey(object sender, RoutedEventArgs e)
        {
            this.PopupStickey(sender, e, IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Absolute3D);
        }

        public void PopupNewAbsolute2DStickey(object sender, RoutedEventArgs e)
        {
            this.PopupStickey(sender, e, IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Absolute2D);
        }

        public void PopupNewConnected3DStickey(object sender, RoutedEventArgs e)
        {
            this.PopupStickey(sender, e, IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Relative3D);
        }

        public void PopupNewConnected2DStickey(object sender, RoutedEventArgs e)
        {
            this.PopupStickey(sender, e, IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Relative2D);
        }

        
        /// <summary>
        /// Opens an editable popup at the context menu location; when it closes with text, a sticky
        /// note of the given type is created for the active view and added to the project.
        /// </summary>
        public void PopupStickey(object sender, RoutedEventArgs e, IXRARIX.ConcreteBending.Data.StickeyNote.NoteType type)
        {
            TextBox tb = new TextBox();
            System.Windows.Controls.Primitives.Popup msgPopup = new System.Windows.Controls.Primitives.Popup();
            msgPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            msgPopup.PlacementTarget = mNotesDrawingCanvas;
            // The popup captures the mouse on press and releases it on release, giving the text
            // box focus back after each click.
            msgPopup.PreviewMouseLeftButtonDown += (send, args) => { msgPopup.CaptureMouse(); args.Handled = true; };
            msgPopup.PreviewMouseLeftButtonUp += (send, args) => { msgPopup.ReleaseMouseCapture(); args.Handled = true; tb.Focus(); };
            // While the left button is held the popup moves to the context menu location.
            msgPopup.MouseMove += (send, args) =>
                {
                    if (args.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                    {
                        System.Windows.Point pt1 = Controls.TabbedWindowFrame.ContextMenuLocation;
                        msgPopup.HorizontalOffset = pt1.X ;
                        msgPopup.VerticalOffset = pt1.Y ;
                        args.Handled = true;
                        tb.Focus();
                    }
                };

            // Escape empties the text before closing, so the Closed handler adds no note.
            msgPopup.KeyUp += (send, args) => 
            {
                if (args.Key == System.Windows.Input.Key.Escape)
                {
                    tb.Text = "";
                    msgPopup.IsOpen = false;
                    args.Handled = true;
                }
             };
            // Runs however the popup closes, including clicks outside because StaysOpen is false.
            msgPopup.Closed += (send, args) =>
            {
                if (tb.Text.Count() > 0)
                {
                    var pt = new Point(msgPopup.HorizontalOffset, msgPopup.VerticalOffset);

                    IXRARIX.ConcreteBending.Data.Structure.StructureObject attachedObject = null;
                    // A relative note attaches to the first selected model object that has an
                    // annotation point; with none selected it becomes the matching absolute type.
                    if (type == IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Relative2D || type == IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Relative3D)
                    {
                        attachedObject = Controller.Project.SelectedModelObjects.FirstOrDefault(o => o.AnnotationPoint != null);
                        if (attachedObject == null)
                        {
                            if (type == IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Relative2D)
                                type = IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Absolute2D;
                            else if (type == IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Relative3D)
                                type = IXRARIX.ConcreteBending.Data.StickeyNote.NoteType.Absolute3D;                         
                        }
                    }

                    // Names start at SN plus one more than the note count and increase until
                    // unused: with SN1 and SN3 present the count is 2, SN3 is taken, so the note
                    // becomes SN4.
                    int i = Controller.Project.Notes.Count() + 1;
                    string name = "SN" + i;
                    while(Controller.Project.Notes.Any(snt=>snt.Name == name))
                    {
                        i++;
                        name = "SN" + i;
                    }
                    // The view comes from stickyDictionary for the active mode, so a note is shown
                    // only in the view it was made in.
                    ConcreteBending.Data.StickeyNote note = new ConcreteBending.Data.StickeyNote(name, tb.Text, new Core.Geometry.Point3D(),
                        attachedObject, type, stickyDictionary[BaseGraphics.ActiveViewType]);                        
                    // The note is added only when its position can be set from the popup offset.
                    if (NotesCanvas.SetNoteLocation(note, pt))
                        Controller.AddNote(note);                    
                }
            };

            tb.AcceptsReturn = true;
            tb.BorderBrush = System.Windows.Media.Brushes.Black;
            tb.BorderThickness = new System.Windows.Thickness(2);
            // The prompt text is fully selected so the first keystroke replaces it.
            tb.Text = "Enter text here...\n";
            tb.SelectAll();

            msgPopup.Child = tb;
            msgPopup.IsEnabled = true;
            // With StaysOpen false a click elsewhere closes the popup, which triggers the Closed
            // handler.
            msgPopup.StaysOpen = false;

            msgPopup.IsOpen = true;
            Point menuLocation = Controls.TabbedWindowFrame.ContextMenuLocation;            
            // The popup is centered on the context menu location using the text box's actual size.
            msgPopup.HorizontalOffset = menuLocation.X - tb.ActualWidth / 2;
            msgPopup.VerticalOffset = menuLocation.Y - tb.ActualHeight/2;
            tb.Focus();
        }

        /// <summary>
        /// Returns whatever note the notes canvas finds at the screen point.
        /// </summary>
        public IXRARIX.ConcreteBending.Data.StickeyNote NoteHit(Point pt)
        {
            return mNotesDrawingCanvas.HitTest(pt);
        }

        public void UpdateNotes()
        {
            mNotesDrawingCanvas.UpdateText(BaseGraphics.ActiveViewType);
        }

        /// <summary>
        /// Contour bar range changes need only a new frame, since the gradients are read while
        /// rendering.
        /// </summary>
        void RangeSliderChanged(object sender, IXRARIX.UI.Controls.LinearGradientBrushChangedEventArgs e)
        {
            UpdateRender();
        }

        public IEnumerable<double> DesignBarSteps
        {
            get { return mDesignLayers.DesignBarSteps; }
        }

        public override Size MeasureGraphicText(string theText)
        {
            var trueSize = mTextDrawingCanvas.MeasureText(theText);
            // Screen size becomes world size through the pixel size: text of 50×12 pixels at 0.02
            // units per pixel measures 1.0×0.24 units.
            return new Size(trueSize.Width *  BaseGraphics.mPixelSize, trueSize.Height * BaseGraphics.mPixelSize);
        }

        public override TextCanvas TextDrawingCanvas
        {
            get { return this.mTextDrawingCanvas; }
        }
    }
}
