using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace IXRARIX.UI.Controls
{
	public delegate void LinearGradientBrushChangedEventHandler(object sender, LinearGradientBrushChangedEventArgs e);

	public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);

	public delegate void VerticalRangeSelectionChangedEventHandler(object sender, VerticalRangeSelectionChangedEventArgs e);

	public class RangeSelectionChangedEventArgs : EventArgs
	{
		public RangeSelectionChangedEventArgs(double newRangeStart, double newRangeStop)
		{
			NewRangeStart = newRangeStart;
			NewRangeStop = newRangeStop;
		}

		public double NewRangeStart { get; }
		public double NewRangeStop { get; }
	}

	/// <summary>
	/// A separate type lets vertical handlers have their own delegate; it carries the same data.
	/// </summary>
	public class VerticalRangeSelectionChangedEventArgs : RangeSelectionChangedEventArgs
	{
		public VerticalRangeSelectionChangedEventArgs(double newRangeStart, double newRangeStop) : base(newRangeStart, newRangeStop)
		{
		}
	}

	/// <summary>
	/// Selects a part [RangeStartSelected, RangeStopSelected] of a range [RangeStart, RangeStop]
	/// with two thumbs; the bar shows the colours of the selected part. The selection keeps at
	/// least MinRange.
	/// </summary>
	public abstract class BaseRangeSlider : Control
	{
		private double mRangeStart;
		/// <summary>
		/// By default the range is 0 to 1 and the whole of it is selected.
		/// </summary>
		private double mRangeStop = 1.0;
		private double mSelectedStart;
		private double mSelectedStop = 1.0;

		public double RangeStart
		{
			get => mRangeStart;
			// These setters neither clamp the selection nor keep MinRange; only the Move methods
			// do. Changing the range raises no selection event.
			set { mRangeStart = value; OnRangeChanged(false); }
		}

		public double RangeStop
		{
			get => mRangeStop;
			set { mRangeStop = value; OnRangeChanged(false); }
		}

		public double RangeStartSelected
		{
			get => mSelectedStart;
			set { mSelectedStart = value; OnRangeChanged(true); }
		}

		public double RangeStopSelected
		{
			get => mSelectedStop;
			set { mSelectedStop = value; OnRangeChanged(true); }
		}

		public double MinRange { get; set; }

		protected double Span => mRangeStop - mRangeStart;

		protected abstract void RaiseSelectionChanged();

		private void OnRangeChanged(bool selection)
		{
			InvalidateArrange();
			InvalidateVisual();
			if (selection)
				RaiseSelectionChanged();
		}

		/// <summary>
		/// Moves the start of the selection by a share of the range, keeping MinRange.
		/// </summary>
		protected void MoveStart(double delta)
		{
			// Clamps between the range start and MinRange below the stop. With range 0 to 10,
			// selection 2 to 6, MinRange 1 and delta 4, the start goes to 5, not 6.
			double value = Math.Max(mRangeStart, Math.Min(mSelectedStart + delta, mSelectedStop - MinRange));
			// When the clamped value is unchanged, no event is raised.
			if (value != mSelectedStart)
				RangeStartSelected = value;
		}

		protected void MoveStop(double delta)
		{
			// The mirror of MoveStart: the stop stays at most RangeStop and at least MinRange past
			// the start.
			double value = Math.Min(mRangeStop, Math.Max(mSelectedStop + delta, mSelectedStart + MinRange));
			if (value != mSelectedStop)
				RangeStopSelected = value;
		}

		protected void MoveBoth(double delta)
		{
			// Clamps delta so neither end leaves the range, keeping the width. With range 0 to 10,
			// selection 7 to 9 and delta 3, delta becomes 1 and the selection becomes 8 to 10.
			delta = Math.Max(mRangeStart - mSelectedStart, Math.Min(delta, mRangeStop - mSelectedStop));
			if (delta == 0)
				return;
			// Both fields are set directly, then OnRangeChanged runs once. That gives one event
			// and no event for a half-moved state.
			mSelectedStart += delta;
			mSelectedStop += delta;
			OnRangeChanged(true);
		}

		/// <summary>
		/// The share (0 to 1) of the range at which a value lies.
		/// </summary>
		protected double Fraction(double value) => Span > 0 ? Math.Max(0, Math.Min(1, (value - mRangeStart) / Span)) : 0;

		protected static ControlTemplate MakeTemplate(Type type, string content)
		{
			string xaml =
				"<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
				"xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">" + content + "</ControlTemplate>";
			// The xmlns declarations above are needed for XamlReader.Parse to resolve the
			// elements.
			var template = (ControlTemplate)XamlReader.Parse(xaml);
			template.TargetType = type;
			return template;
		}
	}

	/// <summary>
	/// The horizontal range slider of the contour bars; its template holds the parts
	/// PART_LeftEdge, PART_LeftThumb, PART_MiddleThumb, PART_RightThumb and PART_RightEdge in a row.
	/// </summary>
	public class RangeSlider : BaseRangeSlider
	{
		/// <summary>
		/// The template thumbs are sized to this width in OnApplyTemplate, so Movable and
		/// ArrangeOverride can subtract it.
		/// </summary>
		private const double ThumbWidth = 6;

		private FrameworkElement mLeftEdge;
		private Thumb mLeftThumb;
		private Thumb mMiddleThumb;
		private Thumb mRightThumb;
		private FrameworkElement mRightEdge;

		private int mBandSteps;
		private Color mLastColor = Colors.Red;
		private GradientStopCollection mColorStops;

		static RangeSlider()
		{
			TemplateProperty.OverrideMetadata(typeof(RangeSlider), new FrameworkPropertyMetadata(MakeTemplate(typeof(RangeSlider),
				"<StackPanel Orientation=\"Horizontal\" Name=\"PART_RangeSliderContainer\">" +
				"<RepeatButton Name=\"PART_LeftEdge\" /><Thumb Name=\"PART_LeftThumb\" Cursor=\"SizeWE\" />" +
				"<Thumb Name=\"PART_MiddleThumb\" MinWidth=\"10\" /><Thumb Name=\"PART_RightThumb\" Cursor=\"SizeWE\" />" +
				"<RepeatButton Name=\"PART_RightEdge\" /></StackPanel>")));
			HeightProperty.OverrideMetadata(typeof(RangeSlider), new FrameworkPropertyMetadata(18.0));
		}

		public event RangeSelectionChangedEventHandler RangeSelectionChanged;

		/// <summary>
		/// The x position of the centre of the left thumb, NaN before the slider is laid out.
		/// </summary>
		public double leftThumbCenter => mLeftThumb == null || ActualWidth <= 0 ? double.NaN : mLeftThumb.TranslatePoint(new Point(mLeftThumb.ActualWidth / 2, 0), this).X;

		public double rightThumbCenter => mRightThumb == null || ActualWidth <= 0 ? double.NaN : mRightThumb.TranslatePoint(new Point(mRightThumb.ActualWidth / 2, 0), this).X;

		public void SetColorBandSteps(int steps)
		{
			mBandSteps = steps;
			InvalidateVisual();
		}

		public void SetLastColor(Color color)
		{
			mLastColor = color;
			InvalidateVisual();
		}

		/// <summary>
		/// The colours of the selected part, from its start (offset 0) to its end (offset 1).
		/// </summary>
		public void SetColorStops(GradientStopCollection stops)
		{
			mColorStops = stops;
			InvalidateVisual();
		}

		public void SetColorGradient(GradientStopCollection stops) => SetColorStops(stops);

		protected override void RaiseSelectionChanged()
		{
			RangeSelectionChanged?.Invoke(this, new RangeSelectionChangedEventArgs(RangeStartSelected, RangeStopSelected));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			mLeftEdge = GetTemplateChild("PART_LeftEdge") as FrameworkElement;
			mLeftThumb = GetTemplateChild("PART_LeftThumb") as Thumb;
			mMiddleThumb = GetTemplateChild("PART_MiddleThumb") as Thumb;
			mRightThumb = GetTemplateChild("PART_RightThumb") as Thumb;
			mRightEdge = GetTemplateChild("PART_RightEdge") as FrameworkElement;

			// The bar is drawn by OnRender beneath the parts; the edges and the middle only take
			// the mouse.
			foreach (var part in new FrameworkElement[] { mLeftEdge, mMiddleThumb, mRightEdge })
				if (part != null)
					part.Opacity = 0;
			foreach (var thumb in new[] { mLeftThumb, mRightThumb })
				if (thumb != null)
					thumb.Width = ThumbWidth;

			if (mLeftThumb != null)
				mLeftThumb.DragDelta += (s, e) => MoveStart(e.HorizontalChange * PerPixel);
			if (mRightThumb != null)
				mRightThumb.DragDelta += (s, e) => MoveStop(e.HorizontalChange * PerPixel);
			if (mMiddleThumb != null)
				mMiddleThumb.DragDelta += (s, e) => MoveBoth(e.HorizontalChange * PerPixel);
		}

		/// <summary>
		/// The pixels a thumb can travel: the width less both thumbs and the middle minimum. With
		/// width 200 this is 200 - 12 - 10 = 178, so a span of 10 gives 10/178 per pixel.
		/// </summary>
		private double Movable => Math.Max(0, ActualWidth - 2 * ThumbWidth - (mMiddleThumb?.MinWidth ?? 0));

		private double PerPixel => Movable > 0 ? Span / Movable : 0;

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// Uses arrangeBounds because ActualWidth is not yet updated while arranging.
			double movable = Math.Max(0, arrangeBounds.Width - 2 * ThumbWidth - (mMiddleThumb?.MinWidth ?? 0));
			double left = Fraction(RangeStartSelected) * movable;
			double right = (1 - Fraction(RangeStopSelected)) * movable;
			if (mLeftEdge != null) mLeftEdge.Width = left;
			if (mRightEdge != null) mRightEdge.Width = right;
			// The middle takes the remainder plus its MinWidth, so the five parts add up to the
			// full width. With width 200 and a selection at shares 0.25 to 0.75, the edges are
			// 44.5 each and the middle is 99.
			if (mMiddleThumb != null) mMiddleThumb.Width = Math.Max(mMiddleThumb.MinWidth, movable - left - right + mMiddleThumb.MinWidth);
			foreach (var part in new FrameworkElement[] { mLeftEdge, mLeftThumb, mMiddleThumb, mRightThumb, mRightEdge })
				if (part != null)
					part.Height = arrangeBounds.Height;
			return base.ArrangeOverride(arrangeBounds);
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			if (ActualWidth <= 0 || ActualHeight <= 0)
				return;

			GradientStopCollection stops;
			if (mColorStops != null)
			{
				stops = new GradientStopCollection();
				// The given stops span only the selected part, and gray fills the rest. With start
				// 0.2, stop 0.6 and a stop at offset 0.5, the colour lands at 0.4.
				double start = Fraction(RangeStartSelected), stop = Fraction(RangeStopSelected);
				if (start > 0)
				{
					stops.Add(new GradientStop(Colors.Gray, 0));
					// The two gray stops at start give a hard edge where the colours begin.
					stops.Add(new GradientStop(Colors.Gray, start));
				}
				foreach (var s in mColorStops)
					stops.Add(new GradientStop(s.Color, start + s.Offset * (stop - start)));
				if (stop < 1)
				{
					stops.Add(new GradientStop(Colors.Gray, stop));
					stops.Add(new GradientStop(Colors.Gray, 1));
				}
			}
			else
			{
				stops = ColorContourBar.MakeStops(RangeStartSelected, RangeStart, RangeStopSelected, RangeStop, mBandSteps, null, mLastColor);
			}

			// Relative brush coordinates run the gradient from the left edge (0) to the right edge
			// (1).
			var brush = new LinearGradientBrush(stops, new Point(0, 0), new Point(1, 0));
			dc.DrawRectangle(brush, new Pen(Brushes.Black, 0.5), new Rect(0, 0, ActualWidth, ActualHeight));
		}
	}

	/// <summary>
	/// The vertical range slider of the vertical contour bar: the start of the range at the top,
	/// PART_TopThumb and PART_BottomThumb in its template.
	/// </summary>
	public class VerticalRangeSlider : BaseRangeSlider
	{
		/// <summary>
		/// Matches the Height of 8 on both thumbs in the template.
		/// </summary>
		private const double ThumbHeight = 8;

		private Thumb mTopThumb;
		private Thumb mBottomThumb;
		private bool mDragEnabled = true;
		private int mEvenSteps;
		private List<Tuple<string, double>> mDiscreteSteps;
		private Color mStartColor = Colors.Blue;
		private Color mOneThirdColor = Colors.Green;
		private Color mTwoThirdsColor = Colors.Yellow;
		private Color mLastColor = Colors.Red;

		static VerticalRangeSlider()
		{
			TemplateProperty.OverrideMetadata(typeof(VerticalRangeSlider), new FrameworkPropertyMetadata(MakeTemplate(typeof(VerticalRangeSlider),
				"<Grid><Thumb Name=\"PART_TopThumb\" VerticalAlignment=\"Top\" Height=\"8\" />" +
				"<Thumb Name=\"PART_BottomThumb\" VerticalAlignment=\"Bottom\" Height=\"8\" /></Grid>")));
		}

		public event VerticalRangeSelectionChangedEventHandler VerticalRangeSelectionChanged;

		/// <summary>
		/// The y position of the top of the top thumb, NaN before the slider is laid out.
		/// </summary>
		public double topThumbLocation => mTopThumb == null || ActualHeight <= 0 ? double.NaN : mTopThumb.TranslatePoint(new Point(0, 0), this).Y;

		public double bottomThumbLocation => mBottomThumb == null || ActualHeight <= 0 ? double.NaN : mBottomThumb.TranslatePoint(new Point(0, 0), this).Y;

		/// <summary>
		/// Thumbs are dragged for even steps; with discrete bands they stay where they are.
		/// </summary>
		public void UpdateDragBehavior(bool updateEvenStep)
		{
			// When false, drags are still delivered but ignored, so the thumbs stay put.
			mDragEnabled = updateEvenStep;
		}

		public void SetEvenColorBandSteps(int steps)
		{
			mEvenSteps = steps;
			// Even and discrete bands exclude each other: setting one clears the other.
			mDiscreteSteps = null;
			InvalidateVisual();
		}

		public void SetDiscreteColorBandSteps(List<Tuple<string, double>> steps)
		{
			mDiscreteSteps = steps;
			mEvenSteps = 0;
			InvalidateVisual();
		}

		public void SetLastColor(Color color)
		{
			mLastColor = color;
			InvalidateVisual();
		}

		public void SetColors(Color start, Color oneThird, Color twoThirds, Color last)
		{
			mStartColor = start;
			mOneThirdColor = oneThird;
			mTwoThirdsColor = twoThirds;
			mLastColor = last;
			InvalidateVisual();
		}

		protected override void RaiseSelectionChanged()
		{
			VerticalRangeSelectionChanged?.Invoke(this, new VerticalRangeSelectionChangedEventArgs(RangeStartSelected, RangeStopSelected));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			mTopThumb = GetTemplateChild("PART_TopThumb") as Thumb;
			mBottomThumb = GetTemplateChild("PART_BottomThumb") as Thumb;
			if (mTopThumb != null)
				mTopThumb.DragDelta += (s, e) => { if (mDragEnabled) MoveStart(e.VerticalChange * PerPixel); };
			if (mBottomThumb != null)
				mBottomThumb.DragDelta += (s, e) => { if (mDragEnabled) MoveStop(e.VerticalChange * PerPixel); };
		}

		private double Movable => Math.Max(0, ActualHeight - 2 * ThumbHeight);

		private double PerPixel => Movable > 0 ? Span / Movable : 0;

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			double movable = Math.Max(0, arrangeBounds.Height - 2 * ThumbHeight);
			if (mTopThumb != null)
				mTopThumb.Margin = new Thickness(0, Fraction(RangeStartSelected) * movable, 0, 0);
			if (mBottomThumb != null)
				mBottomThumb.Margin = new Thickness(0, 0, 0, (1 - Fraction(RangeStopSelected)) * movable);
			return base.ArrangeOverride(arrangeBounds);
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			if (ActualWidth <= 0 || ActualHeight <= 0)
				return;
			var stops = ColorContourBar.MakeStops(RangeStartSelected, RangeStart, RangeStopSelected, RangeStop, mEvenSteps, mDiscreteSteps,
				mStartColor, mOneThirdColor, mTwoThirdsColor, mLastColor);
			// Vertical gradient, with the start of the range at the top.
			var brush = new LinearGradientBrush(stops, new Point(0, 0), new Point(0, 1));
			dc.DrawRectangle(brush, new Pen(Brushes.Black, 0.5), new Rect(0, 0, ActualWidth, ActualHeight));
		}
	}
}
