using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// Extends the functionality from the mapping to always return statistics (profile) data.
	/// </summary>
	public interface IMapperReturningStats<S> : IMapper <S>
		where S : class, ISprite, new()
	{
		/// <summary>
		/// Arranges the images into a sprite.
		/// </summary>
		/// <param name="images">The images.</param>
		/// <param name="mapperStats">A structure containing statistics about the map algorithm.</param>
		/// <param name="width">The width of the sprite.</param>
		S Mapping(IEnumerable<IImageInfo> images, IMapperStats mapperStats, int width);
	}
}
