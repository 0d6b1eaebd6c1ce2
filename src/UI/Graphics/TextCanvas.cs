/*
 * Overlays 2D text labels on a 3D viewport by projecting each label's 3D anchor into screen space
 * and drawing it in OnRender. UpdateText(List) clones the labels and, only for an orthographic
 * camera, starts an asynchronous pass: Run builds a Worker snapshot on the UI thread, runs it on
 * the thread pool to position, rotate and de-overlap the labels, then publishes the resulting
 * Geometry list, which OnRender draws once and clears. Font settings are static and shared by
 * every canvas, refreshed from a FontPreference whenever preferences change. SetViewport must be
 * called before UpdateText, because the viewport's camera is read without a null check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;
using IXRARIX.UI.Utilities;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Collections.Immutable;
namespace IXRARIX.UI.Graphics
{
    public class TextCanvas : Canvas
    {     
        /// <summary>
        /// Font state shared by all canvases; it keeps these Arial, size 10 defaults until
        /// UpdateStaticObjects runs with a FontPreference set.
        /// </summary>
        public static FontFamily ff = new FontFamily("Arial");
        public static FontStyle fs = FontStyles.Normal;
        public static FontWeight fw = FontWeights.Normal;              
        public static FontStretch fst = FontStretches.Normal;
        public static double FontSize = 10;
        public static Typeface FontTypeFace = new Typeface("Arial");       


        /// <summary>
        /// Held as an immutable array so a Worker can keep reading its snapshot while the UI thread
        /// replaces this field with a new set.
        /// </summary>
        private ImmutableArray<GraphicText> mTextItems = ImmutableArray<GraphicText>.Empty;

        /// <summary>
        /// Output of the latest completed Worker pass, drawn and then emptied by OnRender.
        /// </summary>
        private ImmutableArray<Geometry> mReadyToDraw = ImmutableArray<Geometry>.Empty;
        private Viewport3DVisual m3DGraphicsViewport = null;
        private Task mTask = null;
        private CancellationTokenSource mCancelSource = null;

        /// <summary>
        /// Derived in UpdateStaticObjects from a measured sample string; stays 0 until a
        /// FontPreference has been applied.
        /// </summary>
        public static double SingleCharacterWidth
        {
            get { return mSingleCharacterWidth; }
            private set { mSingleCharacterWidth = value; }
        }

        /// <summary>
        /// Used by the Worker to lift labels whose absolute direction points along the camera's up
        /// vector.
        /// </summary>
        public static double SingleCharacterHeight
        {
            get { return mSingleCharacterHeight; }
            private set { mSingleCharacterHeight = value; }
        }

        /// <summary>
        /// Static, so the last InitializeComponents call on any instance sets the font for all of
        /// them.
        /// </summary>
        private static FontPreference FontPreference;

        private static double mSingleCharacterWidth;

        private static double mSingleCharacterHeight;

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }



        /// <summary>
        /// Subscribes once per type, so every preferences change re-derives the shared font state
        /// whatever instance is alive.
        /// </summary>
        static TextCanvas()
        {
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }

        /// <summary>
        /// Does nothing while FontPreference is null, so the constructor's call before
        /// InitializeComponents leaves the defaults in place.
        /// </summary>
        public static void UpdateStaticObjects()
        {
            if (FontPreference != null)
            {
                System.Drawing.Font fontDrawing = TextUtility.ToDrawingFont(FontPreference.FontValue);
                string fontfamily = fontDrawing.FontFamily.Name;
                bool italic = fontDrawing.Italic;
                bool bold = fontDrawing.Bold;               
                FontSize = fontDrawing.Size;


                ff = new FontFamily(fontfamily);
                // Style, weight and stretch are reset first so that turning italic or bold off in
                // the preference takes effect.
                fs = FontStyles.Normal;
                fw = FontWeights.Normal;                
                fst = FontStretches.Normal;
                if (italic == true)
                    fs = FontStyles.Italic;
                if (bold == true)
                    fw = FontWeights.Bold;
               

                FontTypeFace = new Typeface(ff, fs, fw, fst);


                // Measures a fixed sample string to estimate an average character size for the
                // chosen typeface and size, at 1.0 pixels per DIP.
                FormattedText ft = new FormattedText(
                    "0123456789abcdefgABCDEFG,.-*([", CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    FontTypeFace,                 
                    FontSize,                  
                    Brushes.Transparent, 1.0);
                // Width is the sample width over a fixed divisor; height is seven eighths of the
                // line height, trimming some of the line's spacing.
                SingleCharacterWidth = ft.Width / 35.0;
                SingleCharacterHeight = ft.Height * 7 / 8.0;
            }
        }

        public TextCanvas()
        {
            mTextItems = ImmutableArray<GraphicText>.Empty;
            mReadyToDraw = ImmutableArray<Geometry>.Empty;
            m3DGraphicsViewport = null;
            mTask = null;
            mCancelSource = null;
            UpdateStaticObjects();
        }

        /// <summary>
        /// Because the handler is passed by ref, the += below changes the caller's delegate
        /// variable, not a local copy.
        /// </summary>
        public void InitializeComponents(ref EventHandler preferencesHandler, FontPreference font)
        {
            Debugging.AssertObject(preferencesHandler, "bad preferencesHandler in TextCanvas");
            Debugging.AssertObject(font, "bad font in TextCanvas");
            if (preferencesHandler != null)
            {
                preferencesHandler += OnPreferencesChange;
            }
            FontPreference = font;
            if (font != null)
            {
                UpdateStaticObjects();
            }
        }

        /// <summary>
        /// Cancels any pass in flight so its results are never published, then hides the canvas
        /// until a new pass completes.
        /// </summary>
        public void ClearAllText()
        {
            mCancelSource?.Cancel();            
            this.Children.Clear();
            mTextItems = ImmutableArray<GraphicText>.Empty;
            mReadyToDraw = ImmutableArray<Geometry>.Empty;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clones each item so that the Worker's relocation of member labels changes these copies,
        /// not the objects in the caller's list; for any camera other than orthographic the canvas
        /// stays cleared and hidden.
        /// </summary>
        public void UpdateText(List<GraphicText> alltext)
        {
            ClearAllText();
            mTextItems = alltext.Select((gt) => gt.Clone()).ToImmutableArray();
            if (m3DGraphicsViewport.Camera is OrthographicCamera)
            {
                UpdateText();
            }
        }

        public void SetViewport(Viewport3DVisual view)
        {
            m3DGraphicsViewport = view;
        }

        /// <summary>
        /// Falls back to the origin when no world-to-viewport transform can be built, for example
        /// before the viewport is usable.
        /// </summary>
        public Point Get2DPoint(Point3D p3d)
        {
            bool foundTransform;
            Matrix3D tform = GraphicsMathUtils.TryWorldToViewportTransform(m3DGraphicsViewport, out foundTransform);
            if (foundTransform == false)
            {
                return new Point(0.0, 0.0);
            }
            Point3D p1 = tform.Transform(p3d);
            return new Point(p1.X, p1.Y);
        }

        /// <summary>
        /// Each call replaces the cancellation source before awaiting, so a later call always
        /// supersedes an earlier one; the previous task is cancelled and awaited before the next
        /// one starts, so two Workers never run at the same time.
        /// </summary>
        private async void UpdateText()
        {
            CancellationTokenSource oldCancelSource = mCancelSource;
            mCancelSource = new CancellationTokenSource();
            CancellationToken cancelToken = mCancelSource.Token;

            //if mTask already running from the previous call, cancel it and wait for it to finish the cancellation
            if (oldCancelSource != null)
            {
                oldCancelSource.Cancel();
                await mTask.AwaitCatchCancel();
            }
            //start a new task which will generate new graphic locations and will wait when this task is finished to start drawing
            mTask = Run(cancelToken);
            //wait to be finished or not on the new task so we won't leave unhandeled awaited task warning
            await mTask.AwaitCatchCancel();

        }

        /// <summary>
        /// Runs on the UI thread until the first await, so GetWorker reads the camera and viewport
        /// there and hands the Worker only plain values.
        /// </summary>
        private async Task Run(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                return;
            }
            Worker worker = GetWorker(cancelToken);
            if (worker == null)
            {
                return;
            }
            ImmutableArray<Geometry> results;
            try
            {

                // If the token is cancelled before the task starts, or the Worker throws, the
                // catch below turns the outcome into an empty result.
                results = await Task.Run(() => worker.UpdateText(), cancelToken);
            }
            catch
            {
                results = ImmutableArray<Geometry>.Empty;
            }
            // The continuation resumes on the UI thread; a pass superseded in the meantime drops
            // its results instead of overwriting newer ones.
            if (cancelToken.IsCancellationRequested == false) { 
                mReadyToDraw = results;
                this.InvalidateVisual();
                Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Each geometry's frozen transform places and rotates its text, which is then drawn at the
        /// local origin.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            Point p0 = new Point(0, 0);
            foreach (Geometry geom in mReadyToDraw)
            {
                dc.PushTransform(geom.Transform);
                dc.DrawText(geom.Text, p0);
                dc.Pop();
            }
            // Emptied after drawing, so a later render draws nothing until Run publishes a new
            // set.
            mReadyToDraw = ImmutableArray<Geometry>.Empty;
        }

        /// <summary>
        /// Returns null when the camera is not orthographic, there are no labels, or the projection
        /// cannot be built; Run treats each case as nothing to draw.
        /// </summary>
        private Worker GetWorker(CancellationToken cancel)
        {
            if (!(m3DGraphicsViewport.Camera is OrthographicCamera cam))
            {
                return null;
            }
            if (mTextItems.Any() == false)
            {
                return null;
            }
            bool foundTransform;
            Matrix3D tform = GraphicsMathUtils.TryWorldToViewportTransform(m3DGraphicsViewport, out foundTransform);
            if (foundTransform == false)
            {
                return null;
            }
            return new Worker(mTextItems, CurrentTypeface(), CurrentFontSize(), CurrentCharHeight(), tform, cam.UpDirection, cam.Position, cancel);
        }


        /// <summary>
        /// Rebuilt from the same static fields as FontTypeFace, so measuring and drawing use the
        /// same face.
        /// </summary>
        protected Typeface CurrentTypeface()
        {
            return new Typeface(ff, fs, fw, fst);
        }

        protected double CurrentFontSize()
        {
            return FontSize;
        }

        protected double CurrentCharHeight()
        {
            return SingleCharacterHeight;
        }

        /// <summary>
        /// Uses the same face, size and 1.0 pixels per DIP as the Worker, so sizes match what is
        /// drawn.
        /// </summary>
        public Size MeasureText(string text)
        {
            FormattedText ft = new FormattedText(text, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, FontTypeFace, FontSize, Brushes.Black, 1.0);
            return new Size(ft.Width, ft.Height);
        }

       

        /// <summary>
        /// Immutable snapshot of labels, font, projection and camera, so the layout can run on a
        /// thread-pool thread without touching WPF objects.
        /// </summary>
        private class Worker
        {
            private readonly ImmutableArray<GraphicText> mTextItems;
            private readonly Typeface mTypeFace;
            private readonly double mFontSize;
            private readonly double mAverageCharHeight;
            private readonly Matrix3D mTransformation;
            private readonly Vector3D mUpDirection;
            private readonly Point3D mCameraLocation;
            private readonly CancellationToken mCancel;

            public Worker(ImmutableArray<GraphicText> text, Typeface face, double fontSize,
                double aveCharHeight, Matrix3D transform, Vector3D upDirection,
                Point3D cameraLocation, CancellationToken cancel)
            {                
                mTextItems = text;
                mTypeFace = face;
                mFontSize = fontSize;
                mAverageCharHeight = aveCharHeight;
                mTransformation = transform;
                mUpDirection = upDirection;
                mCameraLocation = cameraLocation;
                mCancel = cancel;
            }

            /// <summary>
            /// Squared camera distance is enough for ordering and skips the square root.
            /// </summary>
            public ImmutableArray<Geometry> UpdateText()
            {
                // Moves crossing member labels first, so the projection below uses their final
                // anchors.
                SetMemberLocations();
                List<Geometry> lb = new List<Geometry>();
                foreach (GraphicText gt in mTextItems)
                {
                    mCancel.ThrowIfCancellationRequested();

                    double xdiff = mCameraLocation.X - gt.Location3D.X;
                    double ydiff = mCameraLocation.Y - gt.Location3D.Y;
                    double zdiff = mCameraLocation.Z - gt.Location3D.Z;

                    double zorder = xdiff * xdiff + ydiff * ydiff + zdiff * zdiff;

                    // The anchor is projected, then shifted by the item's fixed pixel offset.
                    Point p1 = Get2DPoint(gt.Location3D, gt.AbsoluteDirection);

                    p1.X += gt.PixelOffset.X;
                    p1.Y += gt.PixelOffset.Y;

                    double theta = 0;
                    double sperp = 0.0;
                    double lineX = 1;
                    double lineY = 0;
                    if (gt.Vector != null)
                    {
                        Point3D pt = new Point3D(gt.Location3D.X + gt.Vector.X, gt.Location3D.Y + gt.Vector.Y, gt.Location3D.Z + gt.Vector.Z);
                        Point vectorp1 = Get2DPoint(pt, gt.AbsoluteDirection);

                        // The on-screen angle of Vector in degrees is folded into -90..90 so text
                        // never reads upside down; for example 135 becomes -45 and -150 becomes
                        // 30.
                        theta = Math.Atan2(vectorp1.Y - p1.Y, vectorp1.X - p1.X) * 180 / Math.PI;
                        if (theta > 90)
                        {
                            theta -= 180;
                        }
                        else if (theta < -90)
                        {
                            theta += 180;
                        }

                        // sperp is the screen length per world unit of Vector, scaling line
                        // spacing into pixels; a result of 0, or a label without Vector, falls
                        // back to 1.0.
                        double ovLen = gt.Vector.Length;
                        //Multiplies text width (which will function in DrawDrawing like height) by the ratio of 
                        //           2Dvector length to actual Vector Length.
                        sperp = Math.Sqrt((vectorp1.X - p1.X) * (vectorp1.X - p1.X) + (vectorp1.Y - p1.Y) * (vectorp1.Y - p1.Y)) / ovLen;


                        // lineX and lineY are the absolute cosine and sine of the folded angle,
                        // with lineY negated for positive angles; lines are centred along this
                        // direction and stacked across it.
                        lineX = Math.Abs(Math.Cos(theta * Math.PI / 180));
                        lineY = Math.Abs(Math.Sin(theta * Math.PI / 180));
                        if (theta > 0)
                        {
                            lineY *= -1;
                        }
                    }
                    if (sperp <= 0.0)
                    {
                        sperp = 1.0;
                    }

                    // Without line spacing the whole paragraph becomes one text block whose
                    // left-right middle is placed on the anchor.
                    if (gt.LineSpacing <= 0)
                    {
                        FormattedText text = GetText(gt.Paragraph);
                        lb.Add(new Geometry(text, new Rect(p1, new Size(text.Width, text.Height)), zorder, theta, true));
                    }
                    else
                    {
                        int nline = gt.Paragraph.Length;
                        double xt = p1.X;
                        double yt = p1.Y;
                        for (int i = 0; i < nline; i++)
                        {
                            FormattedText text = GetText(gt.Paragraph[i]);
                            lb.Add(new Geometry(text, new Rect(new Point(
                                xt - text.Width / 2.0 * lineX - (text.Height + (gt.LineSpacing / 2.0) * sperp) * lineY,
                                yt + text.Width / 2.0 * lineY - (text.Height + (gt.LineSpacing / 2.0) * sperp) * lineX),
                                new Size(text.Width, text.Height)), zorder, theta, false));
                            yt += ((gt.LineSpacing * sperp) + text.Height) * lineX;
                            xt += ((gt.LineSpacing * sperp) + text.Height) * lineY;
                        }
                    }
                }
                //Back to front composite
                lb.Sort((a, b) => a.Zorder.CompareTo(b.Zorder));

                //Remove overlaps - keeping only those drawn in front
                for (int index = 0; index < lb.Count - 1; index++)
                {
                    mCancel.ThrowIfCancellationRequested();

                    //for each one
                    Geometry cur = lb[index];
                    for (int j = lb.Count - 1; j > index; j--)
                    {
                        //for each other (BACKWARDS) (ie remove only the ones drawn behind)
                        Geometry other = lb[j];
                        if (cur.Intersects(other))
                        {
                            lb.RemoveAt(j);
                        }
                    }
                }
                return lb.ToImmutableArray();                
            }

            /// <summary>
            /// Sorting by minimum X lets the crossing search start from each member; a member
            /// crossed by another between 30% and 70% of its length moves to its SecondaryLocation,
            /// keeping the label clear of the crossing.
            /// </summary>
            private void SetMemberLocations()
            {
                IEnumerable<MemberText> memberGraphicTexts = mTextItems.OfType<MemberText>();
                IReadOnlyList<MemberText> sorted = memberGraphicTexts.SortByMinimum(Cartesian.X);

                for (int i = 0; i < sorted.Count; i++)
                {
                    MemberText item = sorted[i];
                    if (SpacialComparison.IterateFromStart<MemberText, IPoint3D>(i, sorted, Cartesian.X, 0, Intersect)
                        .Any(pt => pt != null && item.RatioFromStart(pt) > 0.3 && item.RatioFromStart(pt) < 0.7))
                    {
                        item.Location3D = item.SecondaryLocation;
                    }
                }
            }

            /// <summary>
            /// A crossing counts only if the bounds overlap, the infinite lines meet, and the
            /// meeting point lies on both segments; otherwise null is returned.
            /// </summary>
            private static IPoint3D Intersect(MemberText a, MemberText b)
            {
                if (!a.Bounds.Intersects(b.Bounds))
                {
                    return null;
                }
                var intersection = a.InfiniteIntersection(b);
                if (intersection == null)
                {
                    return null;
                }

                if (!(a.IsOnSegment(intersection) && b.IsOnSegment(intersection)))
                {
                    return null;
                }
                return intersection;
            }

            /// <summary>
            /// When the label's absolute direction has a positive dot product with the camera's up
            /// vector, the point moves up by that much times the character height; a dot of 1 with
            /// a height of 10 lifts it 10 pixels.
            /// </summary>
            private Point Get2DPoint(Point3D p3d, IVector3D absoluteDirection)
            {
                Point3D p1 = mTransformation.Transform(p3d);
                var result = new Point(p1.X, p1.Y);
                if (absoluteDirection != null)
                {
                    double dotProduct = 
                        absoluteDirection.X * mUpDirection.X 
                        + absoluteDirection.Y * mUpDirection.Y 
                        + absoluteDirection.Z * mUpDirection.Z;
                    if (dotProduct > 0)
                    {
                        result.Y -= dotProduct * mAverageCharHeight;
                    }
                }
                return result;
            }

            /// <summary>
            /// Joins the lines with newlines so the paragraph is formatted as one multi-line text.
            /// </summary>
            private FormattedText GetText(string[] text) 
            {
                var joined = String.Join(Environment.NewLine, text);
                return GetText(joined);
            }
            private FormattedText GetText(string text)
            {
                var result = new FormattedText(text, CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, mTypeFace, mFontSize, Brushes.Black, 1.0);
                return result;
            }
        }

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Local")]
        private class Geometry
        {
            public readonly FormattedText Text;
            public readonly double Zorder;
            public readonly TransformGroup Transform;


            private readonly Rect mRectangle;
            private readonly bool mIsStraight;
            private readonly Polygon3D mPolygon;

            private readonly double mXmin;
            private readonly double mXmax;
            private readonly double mYmin;
            private readonly double mYmax;


            public Geometry(FormattedText text, Rect rectangle, double z, double theta, bool offsetX)
            {
                Text = text;
                Zorder = z;
                Transform = GetTransform(rectangle, theta, offsetX, Text.Height, Text.Width);
                mRectangle = rectangle;
                // theta.IsZeroWithTolerance(1) counts near-horizontal text as straight, so the
                // plain Rect test can stand in for the polygon.
                mIsStraight = theta.IsZeroWithTolerance(1);
                // These start inverted, so a geometry whose polygon could not be built fails every
                // bounds test and never counts as overlapping.
                mXmin = mYmin = double.MaxValue;
                mXmax = mYmax = double.MinValue;
                mPolygon = Polygon3D.TryConstructRectangle(
                    rectangle.Left, rectangle.Right, rectangle.Bottom, rectangle.Top);
                if (mPolygon != null)
                {
                    // Rotates the outline about the rectangle's location by the same angle used
                    // for drawing, in radians.
                    if (!mIsStraight)
                    {
                        mPolygon.RotateAbout(new IXRARIX.Core.Geometry.Point3D(rectangle.Location.X, rectangle.Location.Y),
                            theta.ToRadians(), IXRARIX.Core.Geometry.Vector3D.GlobalZ);
                    }

                    mXmin = mPolygon.Bounds.MinimumPoint.X;
                    mXmax = mPolygon.Bounds.MaximumPoint.X;
                    mYmin = mPolygon.Bounds.MinimumPoint.Y;
                    mYmax = mPolygon.Bounds.MaximumPoint.Y;
                }
            }


            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Intersects(Geometry other)
            {
                if (Bounds(other))
                {
                    if (mIsStraight && other.mIsStraight)
                    {
                        return mRectangle.IntersectsWith(other.mRectangle);
                    }
                    // With any rotated side the polygon clipper decides; a missing polygon counts
                    // as no intersection.
                    return PolygonIntersection(mPolygon, other.mPolygon);
                }
                return false;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private static bool PolygonIntersection(Polygon3D a, Polygon3D b)
            {
                return a != null && b != null && Polygon3DClipper.Default.HaveIntersection(a, b);
            }


            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private bool Bounds(Geometry other)
            {
                if (mXmax < other.mXmin)
                {
                    return false;
                }
                if (mXmin > other.mXmax)
                {
                    return false;
                }
                if (mYmax < other.mYmin)
                {
                    return false;
                }
                if (mYmin > other.mYmax)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Every caller's rectangle is as tall as the text, so x1 is 0; x2 moves the pivot to
            /// the text's horizontal middle when offSetX is set.
            /// </summary>
            private static TransformGroup GetTransform(Rect rect, double theta,
                bool offSetX, double textHeight, double textWidth)
            {
                double x1 = rect.Height / 2.0 - textHeight / 2.0;
                double x2 = offSetX ? textWidth / 2.0 : 0.0;
                var trans = new TransformGroup();

                // The pivot is rotated with the text, so the translation then places that rotated
                // pivot exactly on the rectangle's location.
                if (theta.NotZero())
                {
                    trans.Children.Add(new RotateTransform(theta));
                    Point rot = trans.Transform(new Point(x2, x1));
                    x2 = rot.X;
                    x1 = rot.Y;
                }

                trans.Children.Add(new TranslateTransform(rect.Location.X - x2, rect.Location.Y - x1));
                // Frozen so the transform built on the worker thread can be used by OnRender on
                // the UI thread.
                trans.Freeze();
                return trans;
            }
        }
    }
}
