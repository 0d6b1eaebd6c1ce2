using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// Maps the images onto the canvas, tallest first, at the given width and then at ever
	/// narrower widths, and keeps the sprite whose area the images fill best (the widest one on a
	/// tie). It stops when a sprite reaches the cutoff efficiency or after the maximum number of
	/// candidate sprites.
	/// </summary>
	public class MapperOptimalEfficiency<S> : IMapperReturningStats<S>
		where S : class, ISprite, new()
	{
		private readonly ICanvas mCanvas;
		private readonly float mCutoffEfficiency;
		private readonly int mMaxNbrCandidateSprites;

		public MapperOptimalEfficiency(ICanvas canvas, float cutoffEfficiency, int maxNbrCandidateSprites)
		{
			mCanvas = canvas;
			mCutoffEfficiency = cutoffEfficiency;
			mMaxNbrCandidateSprites = maxNbrCandidateSprites;
		}

		public S Mapping(IEnumerable<IImageInfo> images)
		{
			return Mapping(images, new MapperStats(), mCanvas.UnlimitedSize);
		}

		public S Mapping(IEnumerable<IImageInfo> images, IMapperStats mapperStats, int width)
		{
			var sorted = images.OrderByDescending(i => i.Height).ThenByDescending(i => i.Width).ToList();
			long imagesArea = sorted.Sum(i => (long)i.Width * i.Height);
			int widest = sorted.Count == 0 ? 0 : sorted.Max(i => i.Width);
			var canvasStats = new CanvasStats();

			S best = null;
			double bestEfficiency = 0;
			// An image wider than the width still gets a place, on a canvas as wide as it.
			int candidateWidth = Math.Max(width, widest);
			for (int n = 0; n < mMaxNbrCandidateSprites && candidateWidth >= widest; n++)
			{
				S sprite = MapOnCanvas(sorted, candidateWidth);
				mapperStats.CandidateSpritesGenerated++;
				mCanvas.GetStatistics(canvasStats);
				mapperStats.CanvasRectangleAddAttempts += canvasStats.RectangleAddAttempts;
				mapperStats.CanvasNbrCellsGenerated += canvasStats.NbrCellsGenerated;
				if (sprite == null)
				{
					mapperStats.CandidateSpriteFails++;
					break;
				}

				double efficiency = sprite.Area == 0 ? 1 : (double)imagesArea / sprite.Area;
				if (best == null || efficiency > bestEfficiency)
				{
					best = sprite;
					bestEfficiency = efficiency;
				}
				if (bestEfficiency >= mCutoffEfficiency)
					break;
				candidateWidth = sprite.Width - 1;
			}
			return best ?? new S();
		}

		/// <summary>
		/// The sprite of the images on a canvas of the width and unlimited height; null if one
		/// does not fit.
		/// </summary>
		private S MapOnCanvas(IEnumerable<IImageInfo> images, int width)
		{
			mCanvas.SetCanvasDimensions(width, mCanvas.UnlimitedSize);
			var sprite = new S();
			foreach (var image in images)
			{
				if (!mCanvas.AddRectangle(image.Width, image.Height, out int x, out int y, out int deficit))
					return null;
				sprite.AddMappedImage(new MappedImageInfo(x, y, image));
			}
			return sprite;
		}
	}

	/// <summary>
	/// An image with the place that the mapper gave it.
	/// </summary>
	public class MappedImageInfo : IMappedImageInfo
	{
		public MappedImageInfo(int x, int y, IImageInfo imageInfo)
		{
			X = x;
			Y = y;
			ImageInfo = imageInfo;
		}

		public int X { get; }
		public int Y { get; }
		public IImageInfo ImageInfo { get; }
	}
}
