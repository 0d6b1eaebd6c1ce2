using System;
using System.Collections.Generic;

namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// A canvas that keeps the top edge of what it holds as a skyline: a row of segments, each
	/// with the height up to which its columns are used. A rectangle goes where its top ends
	/// lowest, the leftmost such place on a tie.
	/// </summary>
	public class Canvas : ICanvas
	{
		private struct Segment
		{
			public int X;
			public int Width;
			public int Top;
		}

		private readonly List<Segment> mSkyline = new List<Segment>();
		private int mCanvasWidth;
		private int mCanvasHeight;
		private int mRectangleAddAttempts;
		private int mNbrCellsGenerated;
		private int mLowestFreeHeightDeficit;

		public int UnlimitedSize
		{
			get { return Int32.MaxValue; }
		}

		public void SetCanvasDimensions(int canvasWidth, int canvasHeight)
		{
			mCanvasWidth = canvasWidth;
			mCanvasHeight = canvasHeight;
			mSkyline.Clear();
			mSkyline.Add(new Segment { X = 0, Width = canvasWidth, Top = 0 });
			mRectangleAddAttempts = 0;
			mNbrCellsGenerated = 1;
			mLowestFreeHeightDeficit = Int32.MaxValue;
		}

		public bool AddRectangle(int rectangleWidth, int rectangleHeight, out int rectangleXOffset, out int rectangleYOffset, out int lowestFreeHeightDeficit)
		{
			mRectangleAddAttempts++;
			rectangleXOffset = 0;
			rectangleYOffset = 0;
			lowestFreeHeightDeficit = 0;

			int bestIndex = -1;
			int bestTop = 0;
			for (int i = 0; i < mSkyline.Count; i++)
			{
				int x = mSkyline[i].X;
				if ((long)x + rectangleWidth > mCanvasWidth)
					break;
				int top = TopUnder(i, rectangleWidth);
				if (bestIndex < 0 || top < bestTop)
				{
					bestIndex = i;
					bestTop = top;
				}
			}

			// Too wide for the canvas at any place: no added height would help.
			if (bestIndex < 0)
				return false;

			long bottom = (long)bestTop + rectangleHeight;
			if (bottom > mCanvasHeight)
			{
				lowestFreeHeightDeficit = (int)Math.Min(bottom - mCanvasHeight, Int32.MaxValue);
				mLowestFreeHeightDeficit = Math.Min(mLowestFreeHeightDeficit, lowestFreeHeightDeficit);
				return false;
			}

			rectangleXOffset = mSkyline[bestIndex].X;
			rectangleYOffset = bestTop;
			Place(bestIndex, rectangleWidth, (int)bottom);
			return true;
		}

		public void GetStatistics(ICanvasStats canvasStats)
		{
			canvasStats.RectangleAddAttempts = mRectangleAddAttempts;
			canvasStats.NbrCellsGenerated = mNbrCellsGenerated;
			canvasStats.LowestFreeHeightDeficit = mLowestFreeHeightDeficit;
		}

		/// <summary>
		/// The highest top of the segments that a rectangle of the width covers from segment i on.
		/// </summary>
		private int TopUnder(int i, int width)
		{
			int top = 0;
			int end = mSkyline[i].X + width;
			for (int j = i; j < mSkyline.Count && mSkyline[j].X < end; j++)
				top = Math.Max(top, mSkyline[j].Top);
			return top;
		}

		/// <summary>
		/// Raises the skyline to the new top over the rectangle's columns, splitting the last
		/// segment it covers in part and joining neighbours of equal height.
		/// </summary>
		private void Place(int i, int width, int newTop)
		{
			int x = mSkyline[i].X;
			int end = x + width;
			int j = i;
			while (j < mSkyline.Count && mSkyline[j].X + mSkyline[j].Width <= end)
				j++;
			if (j < mSkyline.Count && mSkyline[j].X < end)
			{
				var rest = mSkyline[j];
				rest.Width -= end - rest.X;
				rest.X = end;
				mSkyline[j] = rest;
			}
			mSkyline.RemoveRange(i, j - i);
			mSkyline.Insert(i, new Segment { X = x, Width = width, Top = newTop });
			mNbrCellsGenerated++;

			if (i + 1 < mSkyline.Count && mSkyline[i + 1].Top == newTop)
			{
				var joined = mSkyline[i];
				joined.Width += mSkyline[i + 1].Width;
				mSkyline[i] = joined;
				mSkyline.RemoveAt(i + 1);
			}
			if (i > 0 && mSkyline[i - 1].Top == newTop)
			{
				var joined = mSkyline[i - 1];
				joined.Width += mSkyline[i].Width;
				mSkyline[i - 1] = joined;
				mSkyline.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// The statistics that a canvas reports.
	/// </summary>
	public class CanvasStats : ICanvasStats
	{
		public int RectangleAddAttempts { get; set; }
		public int NbrCellsGenerated { get; set; }
		public int LowestFreeHeightDeficit { get; set; }
	}
}
