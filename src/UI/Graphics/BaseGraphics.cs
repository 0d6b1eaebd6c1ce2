using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Ab3d.DirectX.Client.Settings;
using Ab3d.DirectX.Controls;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Data.Preferences;
using IXRARIX.UI.Utilities;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// Abstract class for our "GraphicView" classes.  These classes handle 
    /// 2 overlayed "Viewports":
    ///   - The 3D drawing window which is rendered using the DX Engine
    ///   - The 2D drawing window to show extra text that needs to be be 
    ///     rendered with WPF text.
    /// </summary>
    public abstract class BaseGraphics : UserControl
    {
        /// <summary>
        /// Abstract point to the 2D drawing surface. This is the 2D WPF based text overlay.
        /// </summary>
        public abstract TextCanvas TextDrawingCanvas { get; }
        
        /// <summary>
        /// Abstract pointer to the DirectX drawing surface. This is the DX Engine 3D drawing surface.
        /// </summary>
        public abstract DXViewportView DXViewportView { get; }

        /// <summary>
        /// Protected variable to hold the 1 pixel width in RTC unit.
        /// </summary>
        protected static double mPixelSize;

        /// <summary>
        /// Static variable to contain our current viewport. 
        /// </summary>
        /// <remarks>
        /// This has to be the base class so that we can set it in the constructor of any of the subclasses.
        /// </remarks>
        public static BaseGraphics GraphicsViewport;

        /// <summary>
        /// Measure the given text.  Only uses the first line in a multiline string.
        /// Returns the bounding box size of the given text.
        /// </summary>
        public abstract Size MeasureGraphicText(string theText);

        /// <summary>
        /// Constructor for the base graphics class.
        /// </summary>
        public BaseGraphics()
        {
            // The last view constructed becomes the shared current viewport, replacing any earlier
            // one for every caller of this static field.
            GraphicsViewport = this;
            Loaded += BaseGraphics_Loaded;
        }

        /// <summary>
        /// Applies the graphics card settings once the view is loaded.
        /// </summary>
        private void BaseGraphics_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree, so the
            // profiles are reassigned from the current settings on every load.
            DXViewportView.GraphicsProfiles = DXEngineSettings.Current.GraphicsProfiles;
            GraphicsCardSettings.GraphicsView_Loaded(sender, e); 
        }

        /// <summary>
        /// Event for preferences changing in our graphics system.
        /// </summary>
        public static event EventHandler PreferencesChangedEvent;

        /// <summary>
        /// Handler for when our preferences change.  Invoke onto the base graphics 
        /// class so we are in scope for the top level events.
        /// </summary>
        protected virtual void OnPreferencesChanged(EventArgs args)
        {
            // The sender is the view raising the change, but every subscriber of the static event
            // hears it, whichever view it belongs to. With no subscribers nothing happens.
            PreferencesChangedEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Initalizes our text canvase.  
        /// </summary>
        protected void InitializeTextCanvas(TextCanvas canvas, FontPreference font)
        {
            // The static event field is passed by reference so the canvas can attach its handler
            // to the single event shared by all views. Handlers added there stay attached until
            // removed.
            canvas.InitializeComponents(ref PreferencesChangedEvent, font);
        }

        /// <summary>
        /// Get the width of a single character in the 3D engine.  It is needed for 
        /// deteriming the 3d coords vs. the screen coordinates.
        /// </summary>
        public static double SingleCharacterWidth { get { return TextCanvas.SingleCharacterWidth; } }
        public static double SingleCharacterHeight { get { return TextCanvas.SingleCharacterHeight; } }

        /// <summary>
        /// Get the mapped 2D point of the supplied 3d point.  
        /// </summary>
        public Point GetTextCanvasPoint(Point3D pt)
        {
            return TextDrawingCanvas.Get2DPoint(pt);
        }

        /// <summary>
        /// Get the pixel size.  Current only "valid" when the selection is dragging.
        /// </summary>
        public static double PixelSize
        {
            get { return mPixelSize; }
        }

        /// <summary>
        /// Virtual method to get the text for this graphics view.
        /// </summary>
        /// <remarks>
        /// The returned value here is a reference to the actual modifieable text.  
        /// Since we have the potential of moving text around, we want to reference to it 
        /// so that any changes the inheritor makes to the text objects is updated.
        /// </remarks>
        public virtual System.Collections.Generic.List<GraphicText> Text { get { return null; } }

        /// <summary>
        /// Static variable for the active view
        /// </summary>
        protected static GraphicMode mActiveGraphicView;

        /// <summary>
        /// Static property for the active view
        /// </summary>
        public static GraphicMode ActiveViewType { get { return mActiveGraphicView; } }

        /// <summary>
        /// Static property for the active view
        /// </summary>
        public static string ActiveViewName
        {
            get
            {
                // Any mode not listed here, including values added to GraphicMode later, is
                // reported as "Result View".
                switch (mActiveGraphicView)
                {
                    case GraphicMode.Design:
                        return "Design View";
                    case GraphicMode.InfluenceDiagram:
                        return "Influence Diagram";
                    case GraphicMode.MemberGraph:
                        return "Member Graph";
                    case GraphicMode.ReportView:
                        return "Report View";
                    case GraphicMode.Model:
                        return "Model View";
                    case GraphicMode.NodeGraph:
                        return "Node Graph";
                    default:
                        return "Result View";
                }
            }
        }

        /// <summary>
        /// Shows the graphics settings dialog and subsequently support MSAA based on user's choice of graphic 
        /// settings. This method is required for all graphic views in IXRARIX.UI. If the method influences any changes 
        /// we have to prompt the user so that he is aware of the restart requirement.
        /// </summary>
        public void ShowGraphicSettingsDialog()
        {
            // Shows the dialog and determines whether there have been any changes or not.
            bool? restart = GraphicsCardSettings.ShowGraphicsSettingsDialog(DXViewportView);
            // The result is nullable, so both false and null skip the restart prompt.
            if (restart == true)
            {
                // We Invalidate the "Visual" here so when the user restarts, the view won't be corrupt.
                DXViewportView.InvalidateVisual();
                // If so, we show a confirmation box indicating the user that we need to restart the system to make these changes into effect.
                MessageBox.Show("Please restart to see graphics changes.",
                    Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }

    /// <summary>
    /// Class contain a text paragraph that will be rendered in out graphic's 2d text canvas.
    /// </summary>
    public class GraphicText
    {
        /// <summary>
        /// Array of text to draw.  When multiple lines are used, the XAML canvas will 
        /// only center the text around the location if left align is not set. 
        /// </summary>
        public string[] Paragraph;

        /// <summary>
        /// 3D Location to draw the text at.
        /// </summary>
        public Point3D Location3D;

        /// <summary>
        /// Used if we need to rotate around a point on a "virtual" line.  If this is not set, we'll draw the text normally.
        /// </summary>
        public IVector3D Vector;

        /// <summary>
        /// The line spacing of the paragraph. In graphic units.
        /// </summary>
        public double LineSpacing;

        /// <summary>
        /// Absolute direction to draw text at.
        /// </summary>
        public IVector3D AbsoluteDirection;

        /// <summary>
        /// Offset from the 3D origin where the text would live.
        /// </summary>
        public Point PixelOffset;

        /// <summary>
        /// This is virtual so a copy keeps the runtime type and a subclass can also copy its own
        /// fields.
        /// </summary>
        public virtual GraphicText Clone()
        {
            return new GraphicText(this);
        }
        
        public GraphicText()
        {
            // The paragraph starts as an empty array, not null, so HasText is false and cloning
            // does not dereference null.
            Paragraph = new string[0];
            PixelOffset = new Point(0, 0);
        }

        protected GraphicText(GraphicText toCopy)
        {
            // The copy requires Paragraph to be non-null. Cloning the array means edits to one
            // paragraph's lines do not show up in the copy.
            Paragraph = (string[])toCopy.Paragraph.Clone();
            Location3D = toCopy.Location3D;
            // Vectors are stored in immutable form so the copy does not share a mutable vector
            // with the source. A null vector stays null.
            Vector = toCopy.Vector?.ToImmutable();
            LineSpacing = toCopy.LineSpacing;
            AbsoluteDirection = toCopy.AbsoluteDirection?.ToImmutable();
            PixelOffset = toCopy.PixelOffset;
        }

        /// <summary>
        /// Helper function to return if there actually has any text for this object.
        /// </summary>
        public bool HasText
        {
            get
            {
                // A null paragraph and an empty paragraph both count as having no text.
                if (Paragraph == null)
                {
                    return false;
                }
                else
                {
                    return Paragraph.Any();
                }
            }
        }
    }

    /// <summary>
    /// Class to hold member texts.
    /// </summary>
    public class MemberText : GraphicText, ILine3D, IBoundsProvider
    {
        readonly ImmutableLine mOffsetLocation;
        readonly IBox3D mBounds;
        readonly Point3D mSecondaryLocation;

        public IBox3D Bounds => mBounds;
        public Point3D SecondaryLocation => mSecondaryLocation;

        public MemberText(ILine3D location, Point3D primary, Point3D secondary)
        {
            // An ImmutableLine is reused as it is, and any other line is copied, so later changes
            // to the caller's line cannot move this text.
            mOffsetLocation = location as ImmutableLine ?? new ImmutableLine(location);
            // The bounds are computed once here, which is valid because the stored line never
            // changes.
            mBounds = mOffsetLocation.GetBounds();
            // Location3D is the inherited anchor for the text. Paragraph keeps the base class's
            // empty default until it is set.
            Location3D = primary;
            mSecondaryLocation = secondary;
        }

        /// <summary>
        /// The text sits at the middle of the line; where another member crosses it there, it
        /// moves to a quarter of the way along.
        /// </summary>
        public MemberText(ILine3D location)
            : this(location, location.MidPoint().ToMediaPoint3D(), location.PointAtRatio(0.25).ToMediaPoint3D())
        {
        }

        private MemberText(MemberText toCopy) : base(toCopy)
        {
            // The immutable line can be shared between copies, while the base constructor has
            // already copied the text fields.
            mOffsetLocation = toCopy.mOffsetLocation;
            mBounds = mOffsetLocation.GetBounds();
            mSecondaryLocation = toCopy.SecondaryLocation;
        }
        
        public override GraphicText Clone()
        {
            return new MemberText(this);
        }

        #region Implementation of ILine3D

        /// <summary>
        /// These ILine3D members forward to the stored line, so a MemberText can be used wherever a
        /// line is expected.
        /// </summary>
        public IPoint3D StartPoint => mOffsetLocation.StartPoint;
        public IPoint3D EndPoint => mOffsetLocation.EndPoint;
        public double X => mOffsetLocation.X;
        public double Y => mOffsetLocation.Y;
        public double Z => mOffsetLocation.Z;
        /// <summary>
        /// W is always 0, whatever line is stored.
        /// </summary>
        public double W => 0;
        public double Length => mOffsetLocation.Length;

        #endregion
    }
}
