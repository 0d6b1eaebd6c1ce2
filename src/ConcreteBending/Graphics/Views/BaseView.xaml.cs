/*
 * Turns mouse and keyboard input over a 3D graphics viewport into hover highlighting, snapped
 * cursor positions, rubber-band drawing previews, zoom-box and box selection, and context-menu
 * items. GetHits runs on every mouse move and release. It ray-traces the view-cube viewport first,
 * then the main viewport at the cursor and, failing that, at eight points around it. It then ranks
 * the results and fills in a snapped point for the top one. The shared list mHitTestResult is then
 * read by the drag code, GetSnapPoint, Tab cycling and WorldFromScreen, while mLastHitTestResult
 * remembers what to un-highlight on the next move. SetView must be called before input arrives,
 * because nearly every handler and property dereferences mView.
 */
using Ab3d.Cameras;
using Ab3d.Visuals;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Graphics.Objects;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Properties;
using ChangeType = IXRARIX.Data.Management.ChangeType;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Data = IXRARIX.ConcreteBending.Data;
using GeometryUtility = IXRARIX.UI.Utilities.PointUtility;

namespace IXRARIX.ConcreteBending.Graphics.Views
{
	public partial class BaseView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Viewport supplied by SetView; null until then, and the viewport properties below and the
		/// input handlers dereference it without checks.
		/// </summary>
		protected GraphicsViewport mView;
		/// <summary>
		/// Start point of a drag in world space; Escape resets it to null.
		/// </summary>
		protected Point3D? mStartDragPoint;

		/// <summary>
		/// Screen position of the last press, used by OnMouseLeftButtonUp as the first corner of a
		/// selection or zoom box.
		/// </summary>
		protected Point mMouseDownPoint;
		/// <summary>
		/// True between a press and its release; OnMouseDown sets it and OnMouseUp clears it.
		/// </summary>
		protected bool mMouseDownPointRecorded = false;

		/// <summary>
		/// Cursor location shown to the user; its Changed event forwards the formatted text to the
		/// MouseLocationChanged command.
		/// </summary>
		protected readonly ChangingPoint mMouseCurrentLocation;

		/// <summary>
		/// Defaults to the Z axis; the constructor assigns the same value again.
		/// </summary>
		protected IXRARIX.Core.Interfaces.Cartesian mDirectionaDrag = IXRARIX.Core.Interfaces.Cartesian.Z;
		/// <summary>
		/// Reused list that GetContextMenu clears and refills on every read.
		/// </summary>
		protected List<FrameworkElement> mContextMenuItems;

		/// <summary>
		/// What the previous mouse move highlighted, so the next move can restore it. OnMouseMove
		/// clears it and adds at most one entry.
		/// </summary>
		protected List<HitResult> mLastHitTestResult;
		/// <summary>
		/// Current hits for the last point passed to GetHits; after ranking, index 0 is the chosen
		/// hit and the only one given a snapped point.
		/// </summary>
		protected List<HitResult> mHitTestResult;

		#region Rubberbanding
		/// <summary>
		/// Set by StartZoomBox so the next mouse press starts a screen box; cleared by Escape or
		/// when the zoom box completes.
		/// </summary>
		bool mZoomBoxActive = false;
		/// <summary>
		/// Static, so one zoom cursor is loaded from resources and shared by every instance.
		/// </summary>
		static Cursor mZoomBoxCursor = null;
		#endregion

		/// <summary>
		/// Shift state captured at left press; on release it decides between box selection and zoom
		/// box.
		/// </summary>
		bool shiftKeyOnMouseDown;

		/// <summary>
		/// DataContext is set to the control before InitializeComponent so XAML bindings, such as
		/// to View, resolve against this instance; Focusable lets key events reach OnKeyUp.
		/// </summary>
		public BaseView() : base()
		{
			mDirectionaDrag = IXRARIX.Core.Interfaces.Cartesian.Z;
			this.mView = null;
			mMouseCurrentLocation = new ChangingPoint(true);
			mMouseCurrentLocation.Changed += delegate { UICommands.MouseLocationChanged.Execute(mMouseCurrentLocation.NiceString, this); };
			mLastHitTestResult = new List<HitResult>();
			mHitTestResult = new List<HitResult>();
			mContextMenuItems = new List<FrameworkElement>();
			this.DataContext = this;
			InitializeComponent();
			this.Focusable = true;
		}

		/// <summary>
		/// Tab cycles through overlapping shapes when more than one shape lies under the cursor.
		/// Non-shape hits are discarded, the first entry moves to the end, and highlight moves from
		/// it to the new first entry. For example [A, B, C] becomes [B, C, A]: A loses its
		/// highlight and B gains it. Escape cancels the current interaction; other keys are left
		/// unhandled.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			e.Handled = false;

			if (e.Key == Key.Tab)
			{
				if (mHitTestResult.Count(hr => hr.Type == HitType.Shape) > 1)
				{
					// After this, the list holds only shapes and at least two of them, so index 0
					// is valid both before and after the rotation.
					mHitTestResult.RemoveAll(hrt => hrt.Type != HitType.Shape);

					// Move the top one (currently highlighted) to the bottom of the queue
					var rh = mHitTestResult[0];
					mHitTestResult.RemoveAt(0);
					mHitTestResult.Add(rh);

					// Selected shapes keep their selection material; only unselected ones are
					// toggled between normal and highlighted.
					CBBaseVisual3D shape = rh.HitObject as CBBaseVisual3D;
					if (shape != null && shape.DataObject.IsSelected == false)
					{
						shape.SetMaterial(false);
					}

					shape = mHitTestResult[0].HitObject as CBBaseVisual3D;
					if (shape != null && shape.DataObject.IsSelected == false)
					{
						shape.SetMaterial(true);
					}

					// Redraw so that the material swap becomes visible.
					mView.UpdateRender();

					e.Handled = true;
					// Focus is put back on this control so that later key presses keep arriving
					// here.
					Keyboard.Focus(this);
				}
			}
			else if (e.Key == Key.Escape)
			{
				Escape();
				e.Handled = true;
			}
		
			base.OnKeyUp(e);
		}
		#region Properties

		/// <summary>
		/// Read from the global model filter on every access, so a draw-mode change elsewhere takes
		/// effect on the next mouse move.
		/// </summary>
		protected DrawMode mDrawMode { get { return IXRARIX.ConcreteBending.Filters.ModelFilter.Filter.DrawMode; } }

		/// <summary>
		/// Gets the main viewport.
		/// </summary>
		/// <value>The main viewport.</value>
		protected System.Windows.Controls.Viewport3D mMainViewport { get { return mView.MainViewport; } }

		/// <summary>
		/// Gets the cube viewport.
		/// </summary>
		/// <value>The cube viewport.</value>
		protected Viewport3D mCubeViewport { get { return mView.mViewCubeViewport; } }

		/// <summary>
		/// Gets the rubber banding.
		/// </summary>
		/// <value>The rubber banding.</value>
		protected RubberBanding mRubberBanding { get { return mView.RubberBanding; } }

		/// <summary>
		/// Gets the rubberbanding screen canvas.
		/// </summary>
		/// <value>The rubberbanding screen canvas.</value>
		protected Canvas mRubberbandingScreenCanvas { get { return mView.RubberbandingScreenCanvas; } }

		#endregion


		/// <summary>
		/// Cancels the current interaction. The draw mode is cleared only when no rubber-band drag
		/// is running, so the first Escape during a drag ends the drag but keeps the tool active.
		/// Cursors are restored, rubber-banding ends, zoom-box mode is turned off and the drag
		/// start is dropped.
		/// </summary>
		public virtual void Escape()
		{
			if (!mRubberBanding.DraggingAnything)
			{
				IXRARIX.ConcreteBending.Filters.ModelFilter.Filter.DrawMode = IXRARIX.ConcreteBending.Filters.DrawMode.DRAW_NOTHING;
			}

			this.Cursor = Cursors.Arrow;
			Mouse.OverrideCursor = null;

			mRubberBanding.EndRubberBanding();
			mZoomBoxActive = false;

			mStartDragPoint = null;
		}
		/// <summary>
		/// Only stores the viewport; the bindable View property is not changed until AdoptView is
		/// called.
		/// </summary>
		public void SetView(GraphicsViewport view)
		{
			mView = view;

		}

		/// <summary>
		/// Subclasses return true to let HitTestResultCall record grid-point hits; this base
		/// returns false, so grid points are ignored here.
		/// </summary>
		protected virtual bool WantGridAdorners
		{
			get { return false; }
		}

		#region PropertyChanged


		/// <summary>
		/// Publishes mView through the bindable View property and raises PropertyChanged.
		/// ReleaseView clears View but leaves mView, which the handlers keep using.
		/// </summary>
		public virtual void AdoptView()
		{
			View = mView;
			OnPropertyChanged("View");
		}

		public virtual void ReleaseView()
		{
			View = null;
			OnPropertyChanged("View");
		}

		/// <summary>
		/// Backing field of View, separate from mView; it is non-null only between AdoptView and
		/// ReleaseView.
		/// </summary>
		GraphicsViewport m_view = null;
		public GraphicsViewport View { get { return m_view; } private set { m_view = value; } }

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The handler is read once into the null check and then invoked; it raises nothing when no
		/// one is subscribed.
		/// </summary>
		void OnPropertyChanged(string info)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(info));
		}

		#endregion

		#region Utilities


		/// <summary>
		/// Euclidean distance; for (0,0,0) and (3,4,0) it gives sqrt(9+16+0) = 5.
		/// </summary>
		public double DistanceBetween(Point3D p1, Point3D p2)
		{
			double dx = p1.X - p2.X;
			double dy = p1.Y - p2.Y;
			double dz = p1.Z - p2.Z;

			return Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}



		#endregion

		#region Rubberbanding
		/// <summary>
		/// The cursor is built once from the resource bytes and cached in the static field for
		/// every instance. After that, the override cursor is applied and the flag set, so the next
		/// press in OnMouseDown starts a screen box.
		/// </summary>
		public void StartZoomBox()
		{
			if (mZoomBoxCursor == null)
			{
				mZoomBoxCursor = new Cursor(
					new System.IO.MemoryStream(IXRARIX.ConcreteBending.Properties.Resources.zoombox)
				);
			}

			if (mZoomBoxCursor != null)
			{
				Mouse.OverrideCursor = mZoomBoxCursor;
			}

			mZoomBoxActive = true;
		}
		#endregion
		
		#region ContextMenu Support

		/// <summary>
		/// Objects without a visual are ignored; the cast expects the visual to be a
		/// CBBaseVisual3D.
		/// </summary>
		public void ZoomToObject(IXRARIX.Data.BaseData obj)
		{
			if (obj != null && obj.Visual != null)
			{
				mView.ZoomToVisual((CBBaseVisual3D)obj.Visual);
			}
		}

		/// <summary>
		/// Every read clears and rebuilds the same list instance, so a caller that keeps the
		/// returned list sees it change on the next read.
		/// </summary>
		public List<FrameworkElement> GetContextMenu
		{
			get
			{
				mContextMenuItems.Clear();
				CreateContextMenu();

				return mContextMenuItems;
			}
		}

		/// <summary>
		/// Inserts with a rising index starting at 0, so these base items always form a block at
		/// the front of the list, ahead of anything added before. The block is a separator, Zoom to
		/// Fit if it can run, Zoom Area, a Sticky Notes submenu and another separator.
		/// </summary>
		protected virtual void CreateContextMenu()
		{
			int index = 0;
			mContextMenuItems.Insert(index++, new Separator());
			if (UICommands.ZoomToFit.CanExecute(null, this))
			{
				var menuItem = new MenuItem() { Command = UICommands.ZoomToFit };
				mContextMenuItems.Insert(index++, menuItem);
			}
			var a = new MenuItem() { Command = UICommands.ZoomArea };
			mContextMenuItems.Insert(index++, a);

			var n = new MenuItem() { Header = "Sticky Notes" };

			var n1 = new MenuItem()
			{
				Header = "Screen Sticky Note",
				ToolTip = "Add a note that is independent of the model zoom or rotation."
			};
			n1.Click += mView.PopupNewAbsolute2DStickey;
			n.Items.Add(n1);

			// The connected note needs exactly one selected model object, and that object must
			// have an annotation point to attach the note to.
			if (CB.Controller.Project.SelectedModelObjects.Count() == 1 &&
			   CB.Controller.Project.SelectedModelObjects.ElementAt(0).AnnotationPoint != null)
			{

				var n2 = new MenuItem()
				{
					Header = "Connected Sticky Note",
					ToolTip = "Add a note that is attached to the selected model item."
				};
				n2.Click += mView.PopupNewConnected3DStickey;
				n.Items.Add(n2);
			}
			mContextMenuItems.Insert(index++, n);
			mContextMenuItems.Insert(index++, new Separator());
		}

		/// <summary>
		/// Appends at the end, after the base block that CreateContextMenu inserts at the front.
		/// </summary>
		protected void AddToMenuIfAvailable(RoutedUICommand command)
		{
			if (command.CanExecute(null, this))
			{
				var menuItem = new MenuItem() { Command = command };
				mContextMenuItems.Add(menuItem);
			}
		}
		#endregion
		#region EVENT Handlers

		/// <summary>
		/// Ignored while the viewport's title is being dragged. Otherwise the press point is
		/// recorded for any button, and in zoom-box mode a screen box is started at that point.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			if (mView.DraggingTitle)
			{
				return;
			}
			Point screenPointHit = e.GetPosition(this);
			mMouseDownPointRecorded = true;
			mMouseDownPoint = screenPointHit;

			if (mZoomBoxActive)
			{
				mRubberBanding.StartDraggingScreenBox(screenPointHit);
			}
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			mMouseDownPointRecorded = false;
		}

		/// <summary>
		/// A middle-button drag skips all processing. Otherwise the view cube sees the move first,
		/// and an active screen box only resizes. Without one, hit testing yields a point: a
		/// snapped point also updates the shown location, while a raw first hit is used only for
		/// drawing. That point then drives the rubber-band preview or, when nothing is being drawn,
		/// hover highlighting.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (e.MiddleButton == MouseButtonState.Pressed)
			{
				return;
			}

			mView.ViewCube.CheckMouseMove(e, mView.mCamera.CurrentCamera);

			Point screenPointMove = e.GetPosition(this);

			if (mRubberBanding.DraggingScreenBox)
			{
				mRubberBanding.DragScreenBoxTo(screenPointMove);
				UpdateLayout();
				return;
			}

			GetHits(screenPointMove);

			Point3D? snappedPoint = GetSnapPoint();

			if (snappedPoint.HasValue)
			{
				mMouseCurrentLocation.SetLocation(snappedPoint.Value);
			}
			else if (mHitTestResult.Count > 0)
			{
				snappedPoint = mHitTestResult[0].PointHit;
			}
			else
			{
				if (mView.mGrids.HasVisibleGrids && mHitTestResult.Count > 0)
				{
					Point3D p = mHitTestResult[0].PointHit;

					Point3D gridPoint = mView.mGrids.NearestGridPoint(p.X, p.Y, p.Z);
					mMouseCurrentLocation.SetLocation(gridPoint);
				}
				else
				{
					// The displayed location is cleared when nothing under the cursor gives a
					// point.
					mMouseCurrentLocation.Blank();
				}

			}


			// With no point at all, the rubber line stays where it was.
			if (mRubberBanding.DraggingLine)
			{
				if (snappedPoint.HasValue)
				{
					mRubberBanding.DragLineTo(snappedPoint.Value);
				}
			}
			else if (mRubberBanding.DraggingPolygon && snappedPoint.HasValue)
			{
				// The draw mode selects the preview shape: rectangles and circles for both
				// boundaries and loads, an equal-sided polygon, a ring, a tube, and any other mode
				// a free polygon.
				if (mDrawMode == DrawMode.DRAW_RECTANGLE_BOUNDARY || mDrawMode == DrawMode.DRAW_RECTANGLE_LOAD)
				{
						mRubberBanding.DragRectangleTo(snappedPoint.Value);
				}
				else if ((mDrawMode == DrawMode.DRAW_CIRCLE_BOUNDARY) || (mDrawMode == DrawMode.DRAW_CIRCLE_LOAD))
				{
						mRubberBanding.DragCircleTo(snappedPoint.Value);
				}
				else if (mDrawMode == DrawMode.DRAW_POLYGON_BOUNDARY)
				{
						mRubberBanding.DragEqualPolygonTo(snappedPoint.Value);
				}
				else if (mDrawMode == DrawMode.DRAW_RING_LOAD)
				{
						mRubberBanding.DragRingTo(snappedPoint.Value);
				}
				else if (mDrawMode == DrawMode.DRAW_TUBE_LOAD)
				{
						mRubberBanding.DragTubeTo(snappedPoint.Value);
				}
				else
				{
					mRubberBanding.DragPolygonTo(snappedPoint.Value);
				}
			}
			else
			{
				// These flags collect whether a render or a note refresh is needed, so each
				// happens at most once at the end of the move.
				bool changingItem = false;
				bool changingNote = false;

				// Deselect any previously highlighted items
				foreach(var lastHit in mLastHitTestResult)
				{
					// Selected shapes keep their selection material and are not reset here.
					if (lastHit.Type == HitType.Shape && lastHit.HitObject is CBBaseVisual3D)
					{
						if (((CBBaseVisual3D)lastHit.HitObject).DataObject.IsSelected == false)
						{
							((CBBaseVisual3D)lastHit.HitObject).SetMaterial(false);
							changingItem = true;
						}
					}
					else if (lastHit.Type == HitType.Note && lastHit.HitObject is Data.StickeyNote)
					{
						((Data.StickeyNote)lastHit.HitObject).IsHighlighted = false;
						changingNote = true;
					}
				}
				// Refilled below with at most the new top hit, ready for the next move.
				mLastHitTestResult.Clear();
				// hit testing priority order: Graphic items, Grid stuff
				if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.Shape)
				{
					// A Shape hit whose object is not a CBBaseVisual3D hides the balloon tip
					// instead of highlighting anything.
					CBBaseVisual3D s = mHitTestResult[0].HitObject as CBBaseVisual3D;
					if (s != null)
					{
						if (s.DataObject.IsSelected == false)
						{
							s.SetMaterial(true);
							changingItem = true;
						}
						// The fly-by tip shows only when the shape's filter enables tips and the
						// shape supplies text; it is placed at the cursor.
						if (s.Filter.FlyByTips)
						{
							if (s.FlyOverText != null)
							{
								GraphicsViewport.BalloonText.Text = s.FlyOverText;
								Point screenPoint = e.GetPosition(this);
								GraphicsViewport.BalloonTip.MoveToMouse(screenPoint);
								GraphicsViewport.BalloonTip.Visibility = Visibility.Visible;
							}
						}
						mLastHitTestResult.Add(mHitTestResult[0]);
					}
					else
					{
						if (GraphicsViewport.BalloonTip.Visibility == Visibility.Visible)
						{
							GraphicsViewport.BalloonTip.Visibility = Visibility.Hidden;
						}
					}
				}
				else if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.Note)
				{

					(mHitTestResult[0].HitObject as IXRARIX.ConcreteBending.Data.StickeyNote).IsHighlighted = true;
					// Notes are redrawn at once so the new highlight is visible.
					mView.UpdateNotes();
					mLastHitTestResult.Add(mHitTestResult[0]);
				}
				else
				{
					// With no shape or note on top, any visible balloon tip is hidden.
					if (GraphicsViewport.BalloonTip.Visibility == Visibility.Visible)
					{
						GraphicsViewport.BalloonTip.Visibility = Visibility.Hidden;
					}
				}
				if (changingItem)
				{
					mView.UpdateRender();
				}
				if (changingNote)
				{
					mView.UpdateNotes();
				}
			}
		}

		/// <summary>
		/// Records the press point and lets the view cube claim the click; when it does, the event
		/// is marked handled. Shift held at this moment starts a selection box and is remembered
		/// for the release.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);


			Point screenPointDown = e.GetPosition(this);

			mMouseDownPoint = screenPointDown;

			e.Handled = mView.ViewCube.CheckMouseDown(e, mView.mCamera);

			shiftKeyOnMouseDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
			if (shiftKeyOnMouseDown)
			{
				mRubberBanding.StartDraggingScreenBox(screenPointDown);
			}
		}

		/// <summary>
		/// When the top hit is the view cube, the release is ignored. That check reads the hits
		/// left by the previous GetHits, typically the last mouse move, before they are refreshed
		/// at the release point. A screen box then either selects what it contains (Shift at press)
		/// or zooms to the box, clears the selection and leaves zoom-box mode; both paths end
		/// rubber-banding and restore the cursor.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.ViewCube)
			{
				return;
			}
			Point screenPointUp = e.GetPosition(this);

			GetHits(screenPointUp);

			if (mRubberBanding.DraggingScreenBox)
			{
				if (shiftKeyOnMouseDown)
				{
					mView.SelectWhatsInsideBox(mMouseDownPoint, screenPointUp);
				}
				else // zoombox
				{
					mView.ZoomToBox(mMouseDownPoint, screenPointUp, mRubberbandingScreenCanvas.ActualWidth, mRubberbandingScreenCanvas.ActualHeight);
					CB.Controller.UnselectAll();
					mZoomBoxActive = false;
				}
				mRubberBanding.EndRubberBanding();

				this.Cursor = Cursors.Arrow;
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Only refreshes the press point and the hit list for the clicked position.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			Point screenPointHit = e.GetPosition(this);

			mMouseDownPoint = screenPointHit;

			GetHits(screenPointHit);
		}

		/// <summary>
		/// Any press takes keyboard focus so Tab and Escape reach OnKeyUp; a middle-button double
		/// click zooms to the visible extents.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			if (Keyboard.FocusedElement != this)
				Keyboard.Focus(this);

			if (e.MiddleButton == MouseButtonState.Pressed)
			{
				if (e.ClickCount == 2)
				{
					mView.ZoomToVisibleExtents();
				}
			}

			base.OnPreviewMouseDown(e);
		}
		/// <summary>
		/// Zooms about the cursor: negative delta uses factor 1.1 and positive uses 1/1.1 (about
		/// 0.909), so one notch each way cancels out; a zero delta does nothing.
		/// </summary>
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);

			Point screenPointHit = e.GetPosition(this);
			if (e.Delta < 0)
			{
				mView.ZoomByAt(1.1, screenPointHit);
			}
			else if (e.Delta > 0)
			{
				mView.ZoomByAt(1.0 / 1.1, screenPointHit);
			}
		}
		#endregion
		#region MOUSE UTILITIES
		/// <summary>
		/// Return the world coordinates associated with viewport coordinates.
		/// </summary>
		public Point3D? WorldFromScreen(Point pt, bool forceGetHits = false)
		{
			// Cached hits are reused, so without forceGetHits the answer belongs to the last
			// tested point, which may differ from pt. The single | evaluates both operands, which
			// here makes no difference.
			if (mHitTestResult.Count < 1 | forceGetHits)
			{
				GetHits(pt);
			}


			if (mHitTestResult.Count > 0)
			{
				// For a top hit that GetHits gives no snap, such as a view-cube hit, this is the
				// field's default (0,0,0).
				return mHitTestResult[0].SnappedPointHit;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Rebuilds mHitTestResult for a point in main-viewport coordinates. The view cube is
		/// tested first and ends the search on any hit. The main viewport is then tested at pt and,
		/// if empty, on a ring around it. Duplicates are dropped, and the list is sorted by camera
		/// distance and then by hit type. Vertices and point supports are promoted, and the top hit
		/// gets a snapped point chosen by its kind. With no hits at all, a sticky note or the grid
		/// plane is tried instead.
		/// </summary>
		protected void GetHits(Point pt)
		{
			// Set inside the comparer when C, B, W, P or L narrows the choice between shapes, and
			// then the promotion of vertices and point supports is skipped; V does not set it.
			bool keyDown = false;
			// The view cube has its own viewport, so the point is taken in that viewport's coordinates.
			Point cubePt = mMainViewport.TranslatePoint(pt, mCubeViewport);

			mHitTestResult.Clear();

			// check the viewcube first with a ray-trace limited to the cube view port
			VisualTreeHelper.HitTest(
				mCubeViewport,
				null,
				new HitTestResultCallback(HitTestResultCall),
				new PointHitTestParameters(cubePt)
			);
			// Any view-cube hit ends the search, and no snapped point is computed for it.
			if (mHitTestResult.Count > 0)
			{
				return;  // no point in ray-tracing the main viewport
			}

			// if no picture objects, ray-trace the Viewport3D for the camera    
			List<Point> testPoints = new List<Point>();
			testPoints.Add(pt);
			
			// For pt = (100,100) the ring tests the corners (96,96), (104,96), (104,104) and
			// (96,104), then the edge midpoints (100,96), (104,100), (100,104) and (96,100). Hits
			// from all eight points accumulate in one list.
			const double radius = 4.0;
			if (! DoHitTestAt(testPoints))
			{
				// if no hits keep trying surrounding points until we hit stuff, like a lasso style search, starting 
				// with a rectangluar loop next to the mouse pointer

				testPoints.Clear();
				testPoints.Add(new Point(pt.X - radius, pt.Y - radius));
				testPoints.Add(new Point(pt.X + radius, pt.Y - radius));
				testPoints.Add(new Point(pt.X + radius, pt.Y + radius));
				testPoints.Add(new Point(pt.X - radius, pt.Y + radius));
				testPoints.Add(new Point(pt.X	 , pt.Y - radius));
				testPoints.Add(new Point(pt.X + radius, pt.Y));
				testPoints.Add(new Point(pt.X , pt.Y + radius));
				testPoints.Add(new Point(pt.X - radius, pt.Y));
				DoHitTestAt(testPoints);
			}
			// HitResult does not override Equals, so Distinct removes only repeated references to
			// the same instance.
			mHitTestResult = mHitTestResult.Distinct().ToList();

			if (mHitTestResult.Count > 0 && mHitTestResult[0].HitObject != null)
			{
				if (mHitTestResult.Count > 1)
				{
					// if something is under the cursor, order the items by their distance from the camera.
					var camPt = GeometryUtility.ToIXRARIXPoint3D(mView.mCamera.GetCameraPosition());
					// Nearest to the camera first; squared distances give the same order without a
					// square root.
					mHitTestResult.Sort((a, b) =>
					{
						var aPt = GeometryUtility.ToIXRARIXPoint3D(a.PointHit);
						var bPt = GeometryUtility.ToIXRARIXPoint3D(b.PointHit);
						double da = IXRARIX.Core.Interfaces.IPoint3DExtensions.DistanceSquaredTo(aPt, camPt);
						double db = IXRARIX.Core.Interfaces.IPoint3DExtensions.DistanceSquaredTo(bPt, camPt);
						if (da > db) return 1;
						if (da == db) return 0;
						return -1;
					});

					// If there are auxilliaries under the cursor thenorder things with databearing 
					// items as higher priority
					mHitTestResult.Sort((a, b) =>
					{
						// A lower enum value sorts after a higher one, so the order runs
						// ShapeAdorner (10), Shape (5), Note (4), Grid (3), ViewCube (1),
						// InfinitePlane (0). For example, [Grid, Shape] becomes [Shape, Grid].
						if (a.Type < b.Type) return 1; //shapeadorner > shape > note > grid > viewcube > infinite plane
						if (a.Type == b.Type && a.Type == HitType.Shape)
						{
							var aShape = a.Shape;
							var bShape = b.Shape;
							if (aShape.GetType() != bShape.GetType())
							{
								// Only when two shapes of different visual classes compare does a
								// held key break the tie. C favours load points, B beams, W line
								// supports, P point supports, V vertices and L loads.
								if (Keyboard.IsKeyDown(Key.C)) // cLosed curve
								{
									keyDown = true;
									if (aShape.DataObject is Data.Structure.LoadPoint) return -1;
									if (bShape.DataObject is Data.Structure.LoadPoint) return 1;
								}
								else if (Keyboard.IsKeyDown(Key.B)) // bEams
								{
									keyDown = true;
									if (aShape.DataObject is Data.Structure.Beam) return -1;
									if (bShape.DataObject is Data.Structure.Beam) return 1;
								}
								else if (Keyboard.IsKeyDown(Key.W))
								{
									keyDown = true;
									if (aShape.DataObject is Data.Structure.LineSupport) return -1;
									if (bShape.DataObject is Data.Structure.LineSupport) return 1;
								}
								else if (Keyboard.IsKeyDown(Key.P))
								{
									keyDown = true;
									if (aShape.DataObject is Data.Structure.PointSupport) return -1;
									if (bShape.DataObject is Data.Structure.PointSupport) return 1;
								}
								else if (Keyboard.IsKeyDown(Key.V))
								{
									if (aShape.DataObject is Data.Structure.Vertex) return -1;
									if (bShape.DataObject is Data.Structure.Vertex) return 1;
								}
								else if (Keyboard.IsKeyDown(Key.L))
								{
									keyDown = true;
									if (aShape.DataObject is Data.Loads.Load) return -1;
									if (bShape.DataObject is Data.Loads.Load) return 1;
								}
							}
							return 0;
						}
						return -1;
					});
				}

				// Each vertex or point-support hit found while scanning forward is moved to the
				// front. Earlier items shift right, so the scan continues correctly at i+1. For
				// example, [Beam, V1, Plate, V2] becomes [V1, Beam, Plate, V2] and then [V2, V1,
				// Beam, Plate].
				if (mHitTestResult.Count > 1 && !keyDown)
				{
					for (int i = 1; i < mHitTestResult.Count; i++)
					{
						if (mHitTestResult[i].Type == HitType.Shape)
						{
							if (mHitTestResult[i].Shape is VertexVisual || mHitTestResult[i].Shape is PointSupportVisual)
							{
								var hit = mHitTestResult[i];
								mHitTestResult.RemoveAt(i);
								mHitTestResult.Insert(0, hit);
							}
						}
					}
				}

				if (mHitTestResult[0].Type == HitType.Shape)
				{
					CBBaseVisual3D s = mHitTestResult[0].HitObject as CBBaseVisual3D;
					// A vertex snaps to its own coordinates.
					if (s is VertexVisual)
					{
						mHitTestResult[0].SnappedPointHit = GeometryUtility.ToMediaPoint3D(((VertexVisual)s).Vertex);
					}
					else if (s is BeamVisual)
					{
						// A beam snaps to whichever of Node1, Node2 or its snap points lies
						// closest to the hit. For example, a hit 2 from Node1, 8 from Node2 and
						// 1.5 from a snap point picks the snap point.
						BeamVisual mv = ((BeamVisual)mHitTestResult[0].Shape);
						var obj = (Data.Structure.Member)mv.DataObject;

						var mp = new IXRARIX.Core.Geometry.Point3D(mHitTestResult[0].PointHit.X, mHitTestResult[0].PointHit.Y, mHitTestResult[0].PointHit.Z);

						// OK... we hit the beam...is there is a vertex already there?
						mHitTestResult[0].SnappedPointHit = GeometryUtility.ToMediaPoint3D(obj.Node1);
						double d = IXRARIX.Core.Interfaces.IPoint3DExtensions.DistanceTo(obj.Node1, mp);
						if (IXRARIX.Core.Interfaces.IPoint3DExtensions.DistanceTo(obj.Node2, mp) < d)
						{
							d = IXRARIX.Core.Interfaces.IPoint3DExtensions.DistanceTo(obj.Node2, mp);
							mHitTestResult[0].SnappedPointHit = GeometryUtility.ToMediaPoint3D(obj.Node2);
						}
						foreach (var p in mv.SnapPoints)
						{
							if (IXRARIX.Core.Interfaces.IPoint3DExtensions.DistanceTo(new IXRARIX.Core.Geometry.Point3D(p.X, p.Y, p.Z), mp) < d)
							{
								d = IXRARIX.Core.Interfaces.IPoint3DExtensions.DistanceTo(new IXRARIX.Core.Geometry.Point3D(p.X, p.Y, p.Z), mp);
								mHitTestResult[0].SnappedPointHit = p;
							}

						}

					}
					else if (s is PlateResultVisual)
					{
						// A plate result snaps to the nearest point on the model plate it belongs
						// to.
						var p = ((Data.Results.PlateResult)s.DataObject).ModelObject;
						SnapToPlateNode(p);
					}
					else if (s is PlateVisual)
					{
						var p = (((Data.Structure.Plate)s.DataObject));
						SnapToPlateNode(p);
					}
					else // let's snap it to the grids
					{
						// Any other shape snaps to the nearest grid point when grids or column
						// lines are shown, and otherwise keeps the raw hit.
						if (mView.mGrids.HasVisibleGrids || IXRARIX.ConcreteBending.Filters.ModelFilter.Filter.ShowColumnLines)
						{
							mHitTestResult[0].SnappedPointHit = mView.mGrids.NearestGridPoint(mHitTestResult[0].PointHit.X, mHitTestResult[0].PointHit.Y, mHitTestResult[0].PointHit.Z);
						}
						else
						{
							mHitTestResult[0].SnappedPointHit = mHitTestResult[0].PointHit;
						}
					}
				}
				else if (mHitTestResult[0].Type == HitType.ShapeAdorner)
				{
					var sp = mHitTestResult[0].HitObject as IXRARIX.UI.Graphics.BaseVisual3D.SnapPoint;
					if (sp != null)
					{
						mHitTestResult[0].SnappedPointHit = sp.Point;
					}
				}
				else if (mHitTestResult[0].Type == HitType.Grid)
				{
					// Only grid points and grid-point adorners give a snap; for any other grid
					// object the field keeps its default.
					if (mHitTestResult[0].HitObject is IXRARIX.UI.Graphics.Grids.GraphicGrids.GridPoint)
					{
						mHitTestResult[0].SnappedPointHit = ((IXRARIX.UI.Graphics.Grids.GraphicGrids.GridPoint)mHitTestResult[0].HitObject).Point;
					}
					if (mHitTestResult[0].HitObject is IXRARIX.UI.Graphics.Grids.GraphicGrids.GridPointAdorner)
					{
						mHitTestResult[0].SnappedPointHit = ((IXRARIX.UI.Graphics.Grids.GraphicGrids.GridPointAdorner)mHitTestResult[0].HitObject).Point;
					}
				}
				else if (mHitTestResult[0].Type == HitType.InfinitePlane)
				{
					// The infinite plane snaps to the grid only when grids are visible.
					if (mView.mGrids.HasVisibleGrids)
					{
						mHitTestResult[0].SnappedPointHit = mView.mGrids.NearestGridPoint(mHitTestResult[0].PointHit.X, mHitTestResult[0].PointHit.Y, mHitTestResult[0].PointHit.Z);
					}
					else
					{
						mHitTestResult[0].SnappedPointHit = mHitTestResult[0].PointHit;
					}
				}
				else if (mHitTestResult[0].Type == HitType.Note)
				{
					if (mHitTestResult[0].HitObject is Data.StickeyNote)
					{
						mHitTestResult[0].SnappedPointHit = GeometryUtility.ToMediaPoint3D(((Data.StickeyNote)mHitTestResult[0].HitObject).Location);
					}
				}
			}
			else
			{
				// With no 3D hit, a sticky note under the 2D point is tried first. It becomes a
				// ray-less Note hit placed at the note's location.
				var note = mView.NoteHit(pt);
				if (note != null)
				{
					HitResult hr = new HitResult();
					hr.HitObject = note;
					hr.Type = HitType.Note;
					mHitTestResult.Add(hr);
					mHitTestResult[0].SnappedPointHit = GeometryUtility.ToMediaPoint3D(note.Location);
				}
				else 
				{

					// here we have a p[articular issue.  It is hard to hit grids, and the plane is in front
					// of it.  We want to do a hit test that reads off the gridpoints right off the bat.

					VisualTreeHelper.HitTest(
						mMainViewport,
						null,
						new HitTestResultCallback(GridHitTestResultCall),
						new PointHitTestParameters(pt)
					);
					// The plane hit keeps its raw point here; GetSnapPoint may still move it to
					// the grid during a mouse move.
					if (mHitTestResult.Count > 0)
					{
						mHitTestResult[0].SnappedPointHit = mHitTestResult[0].PointHit;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the top hit's snapped point with the nearest point on the plate to the raw hit
		/// point.
		/// </summary>
		private void SnapToPlateNode(Data.Structure.Plate p)
		{
			var mp = new IXRARIX.Core.Geometry.Point3D(mHitTestResult[0].PointHit.X, mHitTestResult[0].PointHit.Y, mHitTestResult[0].PointHit.Z);
			var v = new IXRARIX.Core.Geometry.Point3D(IXRARIX.Core.Engineering.Plate.IPlateExtensions.NearestPoint(p, mp));
			mHitTestResult[0].SnappedPointHit = new Point3D(v.X, v.Y, v.Z);
		}
		/// <summary>
		/// Each point gets its own hit test, and results accumulate in mHitTestResult. The return
		/// value reports whether the list is non-empty afterwards, including hits from earlier
		/// points.
		/// </summary>
		private bool DoHitTestAt(List<Point> pts)
		{
			foreach (Point pt in pts)
			{
				VisualTreeHelper.HitTest(
					mMainViewport,
					null,
					new HitTestResultCallback(HitTestResultCall),
					new PointHitTestParameters(pt)
				);
			}
			return mHitTestResult.Count > 0;
		}

		private HitTestFilterBehavior HitTestFilterCall(DependencyObject o)
		{
			return HitTestFilterBehavior.Continue;
		}

		#endregion

		#region RAY TRACING SUPPORT

		/// <summary>
		/// Classifies each ray hit and returns Continue so every visual along the ray is reported.
		/// Grid points (only when WantGridAdorners), the view cube and snap-point adorners are each
		/// kept at most once. Shapes are kept once per visual, and other visuals are ignored.
		/// </summary>
		private HitTestResultBehavior HitTestResultCall(HitTestResult result)
		{
			// Did we hit 3D?
			RayMeshGeometry3DHitTestResult rayResult = result as RayMeshGeometry3DHitTestResult;

			if (rayResult != null)
			{
				if (rayResult.VisualHit != null)
				{
					var hr = new HitResult();
					hr.HitObject = rayResult.VisualHit;
					hr.Ray = rayResult;

					if (((rayResult.VisualHit is IXRARIX.UI.Graphics.Grids.GraphicGrids.GridPoint) || (rayResult.VisualHit is IXRARIX.UI.Graphics.Grids.GraphicGrids.GridPointAdorner)) &&
						! mHitTestResult.Exists(h => h.Type == HitType.Grid) && WantGridAdorners)
					{
						hr.Type = HitType.Grid;
						mHitTestResult.Add(hr);
					}
					else if (rayResult.VisualHit is IXRARIX.UI.Graphics.Objects.ViewCube && !mHitTestResult.Exists(h => h.Type == HitType.ViewCube))
					{
						hr.Type = HitType.ViewCube;
						mHitTestResult.Add(hr);
					}
					else if (rayResult.VisualHit is CBBaseVisual3D)
					{
						var s = (CBBaseVisual3D)rayResult.VisualHit;
						// Transparent shapes and those that cannot have fly-by are skipped, so the
						// pick passes through to what lies behind them.
						if (!s.IsTransparent && s.CanHaveFlyBy)
						{

							if (!mHitTestResult.Any(htr => htr.HitObject == hr.HitObject))
							{
								hr.Type = HitType.Shape;
								mHitTestResult.Add(hr);
							}
						}
					}
					else if (rayResult.VisualHit is IXRARIX.UI.Graphics.BaseVisual3D.SnapPoint)
					{
						if (!mHitTestResult.Exists(h => h.Type == HitType.ShapeAdorner))
						{
							hr.Type = HitType.ShapeAdorner;
							mHitTestResult.Add(hr);
						}
					}
				}
			}

			return HitTestResultBehavior.Continue;
		}

		/// <summary>
		/// Fallback pass that records only plane and circle visuals, both as InfinitePlane hits so
		/// the grid-plane branch can use them; no duplicate check is made.
		/// </summary>
		private HitTestResultBehavior GridHitTestResultCall(HitTestResult result)
		{
			// Did we hit 3D?
			RayMeshGeometry3DHitTestResult rayResult = result as RayMeshGeometry3DHitTestResult;

			if (rayResult != null && rayResult.VisualHit != null)
			{
				if (rayResult.VisualHit != null && (rayResult.VisualHit is Ab3d.Visuals.PlaneVisual3D))
				{
					HitResult hr = new HitResult();
					hr.HitObject = rayResult.VisualHit;
					hr.Ray = rayResult;
					hr.Type = HitType.InfinitePlane;
					mHitTestResult.Add(hr);
				}
				// there are no hit results for the ring grids, so we need to manually add this rudimentary hittest result for the count = 0
				// condition to check for grid 
				else if (rayResult.VisualHit != null && (rayResult.VisualHit is CircleVisual3D))
				{
					HitResult hr = new HitResult();
					hr.HitObject = rayResult.VisualHit;
					hr.Ray = rayResult;
					hr.Type = HitType.InfinitePlane;
					mHitTestResult.Add(hr);
				}
			}

			return HitTestResultBehavior.Continue;
		}

		#endregion

		#region Utilities
		/// <summary>
		/// Scans hits in ranked order until one yields a point. A vertex gives its coordinates, and
		/// a grid-point adorner or snap point gives its point. A column line snaps to the nearest
		/// grid point when within 6 units, otherwise to the line itself. If nothing qualifies, the
		/// list is non-empty and grids are visible, the nearest grid point to the first hit is
		/// used.
		/// </summary>
		protected Point3D? GetSnapPoint()
		{
			Point3D? pt =null;
			int i = 0;
			for( ; i < mHitTestResult.Count && (! pt.HasValue); i++)
			{
				if( mHitTestResult[i].Type == HitType.Shape && mHitTestResult[i].Shape is VertexVisual)
				{
					pt = GeometryUtility.ToMediaPoint3D(((VertexVisual)mHitTestResult[i].HitObject).Vertex);
				}
				else if (mHitTestResult[i].Type == HitType.Shape && mHitTestResult[0].Shape is ColumnLineVisual)
				{
					var v = GeometryUtility.ToIXRARIXPoint3D(mHitTestResult[0].PointHit);
					Point3D p = mView.mGrids.NearestGridPoint(v.X, v.Y, v.Z);
					// For example, a hit at (10,3) with nearest grid point (12,0) is sqrt(4+9) ≈
					// 3.6 away, under 6, so it snaps to (12,0,0).
					if(IXRARIX.Core.Interfaces.IPoint3DExtensions.DistanceTo(v, GeometryUtility.ToIXRARIXPoint3D(p)) < 6) // snap to the grids if we are close
					{
						pt = new Point3D(p.X, p.Y, 0);
					}
					else
					{
						var cl = ((ColumnLineVisual)ConcreteBending.Management.CB.Controller.Project.ColumnLines.Visual).HitTest(mHitTestResult[i].PointHit);
						if (cl != null)
						{
							// An X-direction line keeps the hit's X and takes the line's Y; for
							// example, a hit at (7.3,4.9) on a line at Y=5 gives (7.3,5,0). Z is
							// flattened to 0 in both cases.
							if (cl.Direction == IXRARIX.Data.UI.ColumnLineXY.ETGridLineXYDir.X)
							{
								pt = new Point3D(mHitTestResult[i].PointHit.X, cl.Y, 0);
							}
							else
							{
								pt = new Point3D(cl.X, mHitTestResult[i].PointHit.Y, 0);
							}
						}
					}
				}
				else if (mHitTestResult[i].Type == HitType.Grid && mHitTestResult[i].HitObject is IXRARIX.UI.Graphics.Grids.GraphicGrids.GridPointAdorner)
				{
					pt = ((IXRARIX.UI.Graphics.Grids.GraphicGrids.GridPointAdorner)mHitTestResult[i].HitObject).Point;
				}
				else if (mHitTestResult[i].Type == HitType.ShapeAdorner && mHitTestResult[i].HitObject is IXRARIX.UI.Graphics.BaseVisual3D.SnapPoint)
				{
					pt = ((IXRARIX.UI.Graphics.BaseVisual3D.SnapPoint)mHitTestResult[i].HitObject).Point;
				}
			}

			// i > 0 here means the loop ran at least once, that is, the hit list was non-empty.
			if (!pt.HasValue && i > 0 && mView.mGrids.HasVisibleGrids)
			{
				pt = mView.mGrids.NearestGridPoint(mHitTestResult[0].PointHit.X, mHitTestResult[0].PointHit.Y, mHitTestResult[0].PointHit.Z);
			}
			return pt;
		}

		#endregion
		#region Model Change Handling

		/// <summary>
		/// Data changes drop removed or modified visuals from the last-hit list, so the next mouse
		/// move does not reset materials on them. Reset and criteria changes refresh the coordinate
		/// system used for the shown location, but only while a project is open.
		/// </summary>
		public virtual void OnChange(Data.Change change)
		{
			switch (change.Type)
			{
				case ChangeType.Data:
					foreach (var element in change.Removed)
					{
						if (element.HasVisual)
						{
							mLastHitTestResult.RemoveAll(h => h.HitObject == element.Visual);
						}
					}
					foreach (var element in change.Modified)
					{
						if (element.HasVisual)
						{
							mLastHitTestResult.RemoveAll(h => h.HitObject == element.Visual);
						}
					}
					break;
				case ChangeType.Reset:
				case ChangeType.Criteria:

					if (CB.Controller.IsProjectOpen)
					{
						mMouseCurrentLocation.CoordinateSystem = CB.Controller.Project.Criteria.CoordinateSystem;
					}
					break;
			}
		}
		#endregion
		#region Support

		/// <summary>
		/// Gets the image of the control
		/// </summary>
		public RenderTargetBitmap GetImage() 
		{
			// The control is made visible before rendering and is left visible afterwards.
			Visibility = Visibility.Visible;

			// Sized from the viewport's actual size at 96 DPI, so one pixel equals one
			// device-independent unit; the content rendered is this control.
			RenderTargetBitmap bmp = new RenderTargetBitmap(
				(int)mView.ActualWidth,
				(int)mView.ActualHeight,
				96,
				96,
				PixelFormats.Pbgra32);

			bmp.Render(this);

			return bmp;
		}
		#endregion

		#region Hit Results

		/// <summary>
		/// One hit-test entry. Shape and PointHit are derived from the ray; an entry built without
		/// a ray, as for notes, reports a null Shape and a PointHit of (0,0,0).
		/// </summary>
		protected class HitResult
		{
			public HitType Type;
			public object HitObject;
			private RayMeshGeometry3DHitTestResult mRay;
			/// <summary>
			/// GetHits fills this only for the entry at index 0.
			/// </summary>
			public Point3D SnappedPointHit;

			public CBBaseVisual3D Shape
			{
				get
				{
					if (mRay != null)
					{
						return mRay.VisualHit as CBBaseVisual3D;
					}
					return null;
				}
			}

			public RayMeshGeometry3DHitTestResult Ray
			{
				set
				{
					// The ray is write-only and is asserted non-null before it is stored.
					IXRARIX.Core.Utility.Debugging.AssertObject(value, "Null ray");
					mRay = value;
				}
			}

			public Point3D PointHit
			{
				get
				{
					if (mRay != null)
					{
						return mRay.PointHit;
					}
					return default(Point3D);
				}
			}
		}

		/// <summary>
		/// The numeric values set the ranking in GetHits, with higher values first; changing them
		/// reorders which hit wins.
		/// </summary>
		protected enum HitType
		{
			Shape = 5,
			ShapeAdorner = 10,
			Grid = 3,
			ViewCube = 1,
			InfinitePlane = 0,
			Note = 4,
		}

		#endregion
	}
}
