/*
 * Attribute placed on shape classes, holding simple and detailed image URIs; Image looks it up on
 * a type and returns one of the two.
 */
using System;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes
{
	// http://stackoverflow.com/questions/3235953/custom-attributes-per-enum-value-in-c-sharp

	/// <summary>
	/// Defines the simple and detailed images to display for a shape type.
	/// </summary>
	public class ShapeImage : Attribute
	{
		public readonly string SimpleImage;
		public readonly string DetailedImage;

		public ShapeImage(string simpleimage, string detailedimage)
		{
			// The file names given are appended to fixed pack-URI folders, one for Simple images
			// and one for Detailed.
			SimpleImage = @"pack://application:,,,/ConcreteBending;component/Shapes/Images/Simple/" + simpleimage;
			DetailedImage = @"pack://application:,,,/ConcreteBending;component/Shapes/Images/Detailed/" + detailedimage;
		}

		public static string Image(Type derivedType, bool simple)
		{
			Debugging.AssertCondition(derivedType != null, "derivedType sent to ShapeImage.Image");
			string res = null;

			// inherit = true lets a subclass with no attribute of its own use its base's
			// attribute. Returns null when no attribute is found.
			foreach (ShapeImage att in derivedType.GetCustomAttributes(typeof(ShapeImage), true))
			{
				if (att != null)
				{
					res = att.DetailedImage;
					if (simple)
						res = att.SimpleImage;
					break;
				}
			}

			return res;
		}
	}
}
