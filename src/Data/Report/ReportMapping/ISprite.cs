using System.Collections.Generic;

namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// Sprite setter-getter
	/// </summary>
	public interface ISprite
	{
		/// <summary>
		/// Gets the width of the sprite.
		/// </summary>
		/// <value>
		/// The width.
		/// </value>
		int Width { get; }

		/// <summary>
		/// Gets the height of the sprite.
		/// </summary>
		/// <value>
		/// The height.
		/// </value>
		int Height { get; }

		/// <summary>
		/// Gets the area of the interior of the sprite.
		/// </summary>
		/// <value>
		/// The area.
		/// </value>
		int Area { get; }

		/// <summary>
		/// Gets the mapped images.
		/// </summary>
		/// <value>
		/// The mapped images.
		/// </value>
		List<IMappedImageInfo> MappedImages { get; }

		/// <summary>
		/// Adds a mapped image to the sprite.
		/// </summary>
		/// <param name="mappedImage">The mapped image.</param>
		void AddMappedImage(IMappedImageInfo mappedImage);
	}
}
