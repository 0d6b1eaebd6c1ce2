/*
 * Overlays sticky-note text on the 3D graphics view, but only when the view has a non-perspective
 * camera. UpdateText clears the canvas and, for each note that belongs to the current view mode,
 * draws a text block at its screen position. Each block can get a leader line to the object it
 * annotates and gets handlers for dragging, selecting and double-click editing. The note boxes are
 * stored in drawing order so that HitTest can find the note under a point. Notes are converted
 * between screen and world positions through a static viewport shared by every canvas. Edits are
 * made on a copy of the note and passed to the controller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Windows.Media.Media3D;

using IXRARIX.Core.Geometry;
using IXRARIX.Data;

using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Graphics.Views;
using IXRARIX.ConcreteBending.Management;

using System.Runtime.InteropServices;

using Point3D = System.Windows.Media.Media3D.Point3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    public class NotesCanvas : Canvas
    {
        /// <summary>
        /// The setter writes a static field, so setting this on any canvas changes the viewport
        /// used by all canvases and by the static conversion methods.
        /// </summary>
        public Viewport3DVisual Viewport
        {
            get
            {
                return m3DGraphicsViewport;
            }
            set
            {
                m3DGraphicsViewport = value;
            }
        }

        public NotesCanvas()
        {
            // Each canvas gets its own brushes, built from the shared static colours.
            highlightBrush = new SolidColorBrush(highlightColor);
            selectedBrush = new SolidColorBrush(selectedColor);
            normalBrush = new SolidColorBrush(normalColor);
            resultBrush = new SolidColorBrush(resultColor);

            Loaded += NotesCanvas_Loaded;
        }

        /// <summary>
        /// Replays an update that was requested before the canvas was loaded, then clears the
        /// request.
        /// </summary>
        private void NotesCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            if (needsDelayedUpdate)
            {
                UpdateText(delayViewType);
            }
            needsDelayedUpdate = false;
        }

        /// <summary>
        /// Checks the boxes in drawing order, edges included, and returns the first match. It
        /// returns null when no text has been drawn yet.
        /// </summary>
        public StickeyNote HitTest(Point p)
        {
            if (mTextBlocks != null && mTextBlocks.Count > 0)
            {
                foreach (var tb in mTextBlocks)
                {
                    var box = tb.Item1;
                    if (p.X >= box.Left && p.X <= box.Right && p.Y >= box.Top && p.Y <= box.Bottom)
                    {
                        return tb.Item2;
                    }
                }
            }
            return null;
        }

        public void UpdateText(GraphicMode viewType)
        {
            // UpdateNotePositions sets this flag, so an update that arrives while note positions
            // are being written returns at once.
            if (updatingNotes)
            {
                return;
            }
            // An unloaded or hidden canvas records the mode for the Loaded handler, and the method
            // still continues.
            if (!IsLoaded || !IsVisible)
            {
                SetDelayedUpdate(viewType);
            }
            // The method returns before clearing, so with no camera or a perspective camera the
            // canvas keeps whatever it last drew.
            if (m3DGraphicsViewport.Camera == null || (m3DGraphicsViewport.Camera is PerspectiveCamera))
            {
                //only render 2d stickies in 2d plan views
                return;
            }

            Children.Clear();

            // The boxes are rebuilt from scratch, so HitTest only sees the notes drawn by this
            // pass.
            mTextBlocks = new List<(Rect, StickeyNote)>();

            List<StickeyNote> notes = CB.Controller.Project.Notes.ToList();

            UpdateNotePositions(viewType);

            // A note tied to the design, model or results view is skipped in the other modes. A
            // note whose view type is none of these three is drawn in every mode.
            foreach (StickeyNote sn in notes)
            {
                if (sn.ViewType == StickeyNote.NoteView.DesignViewNote && viewType != GraphicMode.Design)
                    continue;
                if (sn.ViewType == StickeyNote.NoteView.ModelViewNote && viewType != GraphicMode.Model)
                    continue;
                if (sn.ViewType == StickeyNote.NoteView.ResultViewNote && viewType != GraphicMode.Results)
                    continue;

                Point pt = GetNoteScreenLocation(sn);

                var tb = new TextBlock();
                tb.CacheMode = new BitmapCache();
                tb.Text = sn.Text;
                tb.FontFamily = TextCanvas.ff;
                tb.FontSize = TextCanvas.FontSize;
                tb.FontStyle = TextCanvas.fs;
                tb.FontStretch = TextCanvas.fst;
                tb.FontWeight = TextCanvas.fw;
                // Selected takes precedence over highlighted, and highlighted over the red result
                // colour.
                if (sn.IsSelected)
                {
                    tb.Foreground = selectedBrush;
                }
                else if (sn.IsHighlighted)
                {
                    tb.Foreground = highlightBrush;
                }
                else if (sn.ViewType == StickeyNote.NoteView.ResultViewNote)
                {
                    tb.Foreground = resultBrush;
                }
                else
                {
                    tb.Foreground = normalBrush;
                }
                tb.Background = Brushes.Transparent;
                tb.HorizontalAlignment = HorizontalAlignment.Left;
                tb.VerticalAlignment = VerticalAlignment.Top;
                tb.TextAlignment = TextAlignment.Left;
                tb.RenderTransform = new TranslateTransform(pt.X, pt.Y);

                // The block is measured before it is added, so the box takes its desired size.
                // Hit testing and the leader line then work on that box.
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // The box starts at the note's screen point, so that point is the block's top-left
                // corner.
                Rect r = new Rect(pt.X, pt.Y, tb.DesiredSize.Width, tb.DesiredSize.Height);

                // Only relative notes attached to an object with an annotation point get a leader
                // line.
                if (sn.Type == StickeyNote.NoteType.Relative2D ||
                    sn.Type == StickeyNote.NoteType.Relative3D)
                {
                    if (sn.ConnectedTo != null)
                    {
                        if (sn.ConnectedTo.AnnotationPoint != null)
                        {
                            Point pt1 = Get2DPoint(sn.ConnectedTo.AnnotationPoint.ToMediaPoint3D());
                            Line l = new Line();
                            // The line runs from the box centre toward the annotation point.
                            Point pt0 = new Point(r.Left + (r.Width / 2), r.Top + (r.Height / 2));
                            l.X1 = pt0.X;
                            l.Y1 = pt0.Y;
                            l.X2 = pt1.X;
                            l.Y2 = pt1.Y;
                            double distx = pt1.X - pt0.X;
                            double disty = pt1.Y - pt0.Y;
                            double dist = System.Math.Sqrt((distx * distx) + (disty * disty));
                            // Half the box's diagonal is used as the distance at which the line
                            // should start. For a 40 by 30 box this is 25, so the line starts 25
                            // px from the centre along the direction and is drawn only when the
                            // target is more than 30 px away.
                            double len = System.Math.Sqrt((r.Width * r.Width) + (r.Height * r.Height)) / 2;
                            if (dist > 5 + len)
                            {
                                l.X1 = l.X1 + ((len * distx) / dist);
                                l.Y1 = l.Y1 + ((len * disty) / dist);
                                l.Stroke = tb.Foreground;
                                l.StrokeThickness = 2;
                                l.HorizontalAlignment = HorizontalAlignment.Center;
                                l.VerticalAlignment = VerticalAlignment.Center;
                                Children.Add(l);
                            }
                        }
                    }
                }

                // Each note gets its own captured copies of the note, the press point and the drag
                // offsets, so the handlers of different blocks do not share state.
                StickeyNote _sn = sn;
                Point startMouseLocation = Mouse.GetPosition(this);
                double moveX = 0, moveY = 0;
                bool pressedOnNote = false;
                tb.MouseMove += (s, e) =>
                {
                    // Dragging is counted only after a left press on this block.
                    if (e.LeftButton == MouseButtonState.Pressed && pressedOnNote)
                    {
                        Point currentPosition = e.GetPosition(this);
                        moveX = currentPosition.X - startMouseLocation.X;
                        moveY = currentPosition.Y - startMouseLocation.Y;
                        // The block only starts to move once the combined X and Y offset exceeds 4
                        // px. It is then drawn in the normal colour at its original position plus
                        // the offset.
                        if (Math.Abs(moveX) + Math.Abs(moveY) > 4)
                        {
                            tb.CaptureMouse();
                            tb.RenderTransform = new TranslateTransform(pt.X + moveX, pt.Y + moveY);
                            tb.Foreground = normalBrush;
                            tb.UpdateLayout();
                        }
                    }
                    e.Handled = true;
                };
                tb.MouseLeftButtonUp += (s, e) =>
                {
                    tb.ReleaseMouseCapture();
                    // On release, a combined offset above 8 px commits a move. Anything smaller,
                    // even a visible move of 5 px, is treated as a click that selects the note.
                    if ((Math.Abs(moveX) + Math.Abs(moveY)) > 8)
                    {
                        // The stored note is never changed directly. A copy gets the new location,
                        // and the controller swaps it in only when the location can be converted.
                        StickeyNote modifiedNote = new StickeyNote(_sn);
                        Point center = new Point(pt.X + moveX, pt.Y + moveY);
                        if (SetNoteLocation(modifiedNote, center))
                        {
                            CB.Controller.ModifyNote(_sn, modifiedNote);
                            _sn.PrivateProjectSelect(BaseData.SelectAction.Unset);
                        }
                    }
                    else
                    {
                        CB.Controller.ChangeSelection(_sn);
                    }
                    // The state is reset so that the next press starts a fresh drag.
                    moveX = 0;
                    moveY = 0;
                    pressedOnNote = false;

                };
                tb.MouseLeftButtonDown += (s, e) =>
                {
                    startMouseLocation = e.GetPosition(this);
                    moveX = 0;
                    moveY = 0;
                    pressedOnNote = true;
                    // A double click opens an editable text box in a popup at the note's position
                    // and moves the screen cursor there.
                    if (e.ClickCount == 2)
                    {
                        TextBox tb1 = new TextBox();
                        Popup msgPopup = new Popup();
                        msgPopup.Placement = PlacementMode.Relative;
                        msgPopup.PlacementTarget = this;
                        Point p = this.PointToScreen(pt);

                        SetCursorPos((int)p.X, (int)p.Y);
                        tb1.AcceptsReturn = true;
                        tb1.BorderBrush = Brushes.Black;
                        tb1.BorderThickness = new Thickness(2);
                        tb1.Text = sn.Text;
                        msgPopup.Child = tb1;
                        msgPopup.IsEnabled = true;
                        // With StaysOpen off, clicking elsewhere closes the popup, and closing is
                        // what saves the edit.
                        msgPopup.StaysOpen = false;
                        msgPopup.IsOpen = true;
                        msgPopup.HorizontalOffset = pt.X;
                        msgPopup.VerticalOffset = pt.Y;
                        tb1.Focus();

                        msgPopup.Closed += (send, args) =>
                        {
                            // Empty text discards the edit. Otherwise the text is saved with a
                            // location taken from the popup offsets, which were set to the note's
                            // position.
                            if (tb1.Text.Count() > 0)
                            {
                                Point center = new Point(msgPopup.HorizontalOffset, msgPopup.VerticalOffset);
                                StickeyNote modifiedNote = new StickeyNote(_sn);
                                if (SetNoteLocation(modifiedNote, center))
                                {
                                    modifiedNote.Text = tb1.Text;
                                    CB.Controller.ModifyNote(_sn, modifiedNote);
                                    _sn.PrivateProjectSelect(BaseData.SelectAction.Unset);
                                }
                            }
                        };
                    }
                    e.Handled = true;
                };

                Children.Add(tb);

                // The box is recorded whether or not a leader line was drawn.
                mTextBlocks.Add((r, sn));
            }
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Notes of the current mode whose location was never initialised have their stored X and Y
        /// taken as a screen point. That point is converted by note type and written back through
        /// the controller.
        /// </summary>
        private void UpdateNotePositions(GraphicMode viewType)
        {
            updatingNotes = true;
            foreach (StickeyNote sn in CB.Controller.Project.Notes.ToList())
            {
                if (sn.ViewType == StickeyNote.NoteView.DesignViewNote && viewType != GraphicMode.Design)
                    continue;
                if (sn.ViewType == StickeyNote.NoteView.ModelViewNote && viewType != GraphicMode.Model)
                    continue;
                if (sn.ViewType == StickeyNote.NoteView.ResultViewNote && viewType != GraphicMode.Results)
                    continue;

                // Already initialised notes are left untouched.
                if (!sn.LocationHasBeenInitialized)
                {
                    BaseView vw = ((MainWindow)Application.Current.MainWindow).TabbedWindowFrame.ActiveGraphicView;
                    StickeyNote modifiedNote = new StickeyNote(sn);
                    Point center = new Point(sn.Location.X, sn.Location.Y);
                    if (SetNoteLocation(modifiedNote, center))
                    {
                        CB.Controller.ModifyNote(sn, modifiedNote);
                        sn.PrivateProjectSelect(BaseData.SelectAction.Unset);
                    }
                }
            }
            // The flag is cleared only after every modification, so UpdateText calls made by the
            // controller during the loop return at once.
            updatingNotes = false;
        }

        private void SetDelayedUpdate(GraphicMode viewType)
        {
            needsDelayedUpdate = true;
            delayViewType = viewType;
        }

        /// <summary>
        /// Projects a world point to canvas pixels through the shared viewport's world-to-viewport
        /// matrix and drops depth. When the matrix cannot be computed exactly, it returns (0,0), so
        /// a leader line or 3D note would be drawn at the top-left corner.
        /// </summary>
        public static Point Get2DPoint(Point3D p3d)
        {
            bool exact;
            Matrix3D m = GraphicsMathUtils.TryWorldToViewportTransform(m3DGraphicsViewport, out exact);
            if (!exact)
            {
                return new Point(0, 0);// something is amiss.  perhaps a render thread contention.  Viewport should not be empty when this happens.
            }
            Point3D p = m.Transform(p3d);
            return new Point(p.X, p.Y);
        }

        /// <summary>
        /// Converts a screen point to the note's stored location and reports whether that worked.
        /// The note passed in is modified in place.
        /// </summary>
        public static bool SetNoteLocation(StickeyNote sn, Point center)
        {
            BaseView vw = ((MainWindow)Application.Current.MainWindow).TabbedWindowFrame.ActiveGraphicView;

            // The point is first kept at least 5 px from the left and top edges. When there is an
            // active view, it is also kept at least 10 px inside the right and bottom edges, so on
            // an 800 px wide view an X of 795 becomes 790.
            if (center.X < 5)
                center.X = 5;
            if (center.Y < 5)
                center.Y = 5;
            if (vw != null)
            {
                if (center.X > vw.ActualWidth - 10)
                    center.X = vw.ActualWidth - 10;
                if (center.Y > vw.ActualHeight - 10)
                    center.Y = vw.ActualHeight - 10;
            }

            Point3D? p3d = null;

            // 3D notes need an active view to convert the point to a world position. Without one
            // they get no location, and the method returns false.
            if (vw != null && (sn.Type == StickeyNote.NoteType.Absolute3D ||
                sn.Type == StickeyNote.NoteType.Relative3D))
            {
                p3d = vw.WorldFromScreen(center, true);
            }
            else if (sn.Type == StickeyNote.NoteType.Absolute2D ||
                     sn.Type == StickeyNote.NoteType.Relative2D)
            {
                // 2D notes store the screen point itself with Z set to 0.
                p3d = new Point3D(center.X, center.Y, 0);
            }

            if (p3d.HasValue)
            {
                sn.Location = new IXRARIX.Core.Geometry.Point3D(p3d.Value.X, p3d.Value.Y, p3d.Value.Z);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reverses SetNoteLocation. 2D notes use their stored X and Y directly, 3D notes are
        /// projected through the viewport, and any other type yields (0,0).
        /// </summary>
        public static Point GetNoteScreenLocation(StickeyNote sn)
        {
            Point pt = new Point();
            switch (sn.Type)
            {
                case StickeyNote.NoteType.Absolute2D:
                case StickeyNote.NoteType.Relative2D:
                    pt.X = sn.Location.X;
                    pt.Y = sn.Location.Y;
                    break;
                case StickeyNote.NoteType.Absolute3D:
                case StickeyNote.NoteType.Relative3D:
                    pt = Get2DPoint(sn.Location.ToMediaPoint3D());
                    break;
            }

            return pt;
        }

        /// <summary>
        /// Win32 call that moves the mouse cursor to a position in screen coordinates.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// Screen boxes of the drawn notes, in drawing order, paired with their notes.
        /// </summary>
        private List<(Rect, StickeyNote)> mTextBlocks;
        private static Viewport3DVisual m3DGraphicsViewport;
        private bool updatingNotes = false;
        private bool needsDelayedUpdate = false;
        private GraphicMode delayViewType;


        private SolidColorBrush highlightBrush;
        private SolidColorBrush selectedBrush;
        private SolidColorBrush normalBrush;
        private SolidColorBrush resultBrush;
        /// <summary>
        /// Shared defaults for the per-instance brushes, used for highlighted, selected, normal and
        /// result notes.
        /// </summary>
        private static Color highlightColor = Colors.Aqua;
        private static Color selectedColor = Colors.YellowGreen;
        private static Color normalColor = Colors.Black;
        private static Color resultColor = Colors.Red;
    }
}
