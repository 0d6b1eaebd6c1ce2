using System.Collections.Generic;

namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// Maps a set of images into a sprite.
	/// </summary>
	public interface IMapper<S>
		where S : class, ISprite, new()
	{
		/// <summary>
		/// Arranges the images into a sprite.
		/// </summary>
		/// <param name="images">The images.</param>
		S Mapping(IEnumerable<IImageInfo> images);
	}
}
