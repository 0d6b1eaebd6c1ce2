/*
 * Models a channel (C) cross-section with separate flange and web thicknesses. The outline is an
 * eight-edge polygon shifted so that x = 0 falls at the area centroid, with the depth centred on y
 * = 0. Section properties come from the shape calculator, after which ChannelCalculator supplies
 * J, the shear centre and Cw. DetailedName, NameFormat and BuildFromName convert through
 * ParametricFromName and must list the dimensions in one shared order.
 */
using System;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;

using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
	[ShapeImage("ChannelShape.png", "ChannelShape.png")]
	[DisplayName("Channel")]
	[Category("Simple Parametric")]
	public class ChannelShape : BaseParametricShape, IChannel, ICrossSectionProperties, IAnalysisBlob
	{
		private double mDepth;
		private double mWidth;
		private double mFlangeThickness;
		private double mWebThickness;

		public ChannelShape(double d, double w, double tf, double tw)
			: base("Channel")
		{
			mDepth = d;
			mWidth = w;
			mFlangeThickness = tf;
			mWebThickness = tw;
			SetupShape(true);
		}

		public static Return<ChannelShape> TryConstruct(double d, double w, double tf, double tw)
		{
			return TryConstruct<ChannelShape>(() => { return new ChannelShape(d, w, tf, tw); });
		}

		public ChannelShape(ChannelShape toCopy)
			: base(toCopy)
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;
			mFlangeThickness = toCopy.mFlangeThickness;
			mWebThickness = toCopy.mWebThickness;
			SetupShape(true);
		}

		public ChannelShape()
			: base("Channel")
		{
			mDepth = 12.0;
			mWidth = 3.0;
			mFlangeThickness = 0.25;
			mWebThickness = 0.25;
			SetupShape(true);
		}

		public override BaseParametricShape Clone()
		{
			return new ChannelShape(this);
		}

		public override string DetailedName
		{
			get
			{
				return ParametricFromName.DetailedName(Name, mDepth, mWebThickness, mWidth, mFlangeThickness);
			}
		}

		/// <summary>
		/// Values arrive in name order (depth, web thickness, width, flange thickness) and are
		/// reordered here into TryConstruct's (d, w, tf, tw) order.
		/// </summary>
		public static ChannelShape BuildFromName(string detailedName)
		{
			return ParametricFromName.Parse<ChannelShape>("Channel", detailedName,
				((d, tw, w, tf) => ChannelShape.TryConstruct(d, w, tf, tw)));
		}

		public static string NameFormat
		{
			get { return ParametricFromName.NameFormat(typeof(ChannelShape), "Depth", "WebThickness", "Width", "FlangeThickness"); }
		}

		public override double Depth
		{
			get { return mDepth; }
			set { mDepth = value; SetupShape(false); }
		}

		public override double Width
		{
			get { return mWidth; }
			set { mWidth = value; SetupShape(false); }
		}

		public double FlangeThickness
		{
			get { return mFlangeThickness; }
			set { mFlangeThickness = value; SetupShape(false); }
		}

		public double WebThickness
		{
			get { return mWebThickness; }
			set { mWebThickness = value; SetupShape(false); }
		}

		/// <summary>
		/// No fillet is modelled, so this is the flange thickness alone.
		/// </summary>
		public double Kdes
		{
			get { return mFlangeThickness; }
		}

		public double? Wno
		{
			get { return null; }
		}

		public double? SwMax
		{
			get { return null; }
		}

		/// <summary>
		/// Returns the first rule that fails, or null. The depth rule keeps the clear web height d
		/// - 2tf positive, and the width rule keeps each flange projecting past the web.
		/// </summary>
		public override string ValidateDimensions()
		{
			if (mFlangeThickness <= minDimension)
				return "Flange thickness must be positive";
			if (mWebThickness <= minDimension)
				return "Web thickness must be positive";
			if (mDepth <= 2 * mFlangeThickness + minDimension)
				return "Depth must be greater than 2 * flange thickness";
			if (mWidth <= mWebThickness + minDimension)
				return "width must be greater than the web thickness";
			return null;
		}

		protected override void SetupShapeOutline()
		{
			mOutline2 = null;
			mHole = null;

			double w = Width;
			double tw = WebThickness;
			double d = Depth;
			// The flanges are counted at full width w and the web only over h, so the corner
			// regions are counted once.
			double h = d - (2 * FlangeThickness);

			double area1 = h * tw;
			double area2 = 2 * w * FlangeThickness;

			// The xCentroidN and yCentroidN values are vertex coordinates. xCentroid1 is the
			// centroid's distance from the back of the web, found by first moments. With d = 12, w
			// = 3 and tf = tw = 0.25, this gives 2.609375 / 4.375 ≈ 0.596, so the web back sits at
			// x ≈ -0.596 and the tips at ≈ 2.404.
			double xCentroid1 = ((2 * FlangeThickness * w * w) / 2 + (h * tw * tw) / 2) / (area1 + area2);
			double xCentroid2 = -xCentroid1;
			double yCentroid1 = -d / 2;
			double xCentroid3 = w - xCentroid1;
			double yCentroid2 = yCentroid1;
			double xCentroid4 = xCentroid3;
			double yCentroid3 = yCentroid2 + FlangeThickness;
			double xCentroid5 = -xCentroid1 + tw;
			double yCentroid4 = yCentroid3;
			double xCentroid6 = xCentroid5;
			double yCentroid5 = d / 2 - FlangeThickness;
			double xCentroid7 = xCentroid3;
			double yCentroid6 = yCentroid5;
			double xCentroid8 = xCentroid3;
			double yCentroid7 = d / 2;
			double xCentroid9 = xCentroid2;
			double yCentroid8 = yCentroid7;

			// The boundary is traced from the bottom-left corner along the bottom, in along the
			// lower flange, up the web's inner face, out along the upper flange, and back across
			// the top and down the web back to close.
			AddStraightEdge(xCentroid2, yCentroid1, xCentroid3, yCentroid2, mOutline);
			AddStraightEdge(xCentroid3, yCentroid2, xCentroid4, yCentroid3, mOutline);
			AddStraightEdge(xCentroid4, yCentroid3, xCentroid5, yCentroid4, mOutline);
			AddStraightEdge(xCentroid5, yCentroid4, xCentroid6, yCentroid5, mOutline);
			AddStraightEdge(xCentroid6, yCentroid5, xCentroid7, yCentroid6, mOutline);
			AddStraightEdge(xCentroid7, yCentroid6, xCentroid8, yCentroid7, mOutline);
			AddStraightEdge(xCentroid8, yCentroid7, xCentroid9, yCentroid8, mOutline);
			AddStraightEdge(xCentroid9, yCentroid8, xCentroid2, yCentroid1, mOutline);
		}

		/// <summary>
		/// ShearCenterX reads mCentroidX and Cw reads mIx, so these calls come after the
		/// shape-calculator step. The shear centre's y is 0 because the outline is symmetric about
		/// y = 0.
		/// </summary>
		protected override void CalculateProperties()
		{
			CalculatePropertiesUsingShapeCalculator();
			SetCalculatedJ(ChannelCalculator.J(mDepth, mWidth, mFlangeThickness, mFlangeThickness, mWebThickness, 0));
			mShearCenterY = 0;
			mShearCenterX = ChannelCalculator.ShearCenterX(mDepth, mWidth, mFlangeThickness, mWebThickness, mCentroidX);
			mCw = ChannelCalculator.Cw(mDepth, mWidth, mFlangeThickness, mWebThickness, mIx);
		}

		protected override string JWarning()
		{
			return ChannelCalculator.DimensionWarning(mDepth, mWidth, mFlangeThickness, mWebThickness);
		}

		/// <summary>
		/// The field order must match Read. The trailing marker lets Read detect misalignment.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(mDepth);
			stream.Write(mWidth);
			stream.Write(mFlangeThickness);
			stream.Write(mWebThickness);
			stream.Write(20140923);
		}

		/// <summary>
		/// The fields are assigned directly, so SetupShape is called once all four have been read.
		/// </summary>
		public override void Read(BinaryReader stream)
		{
			int version = ReadFile.CheckVersion(stream, "Channel", 20140923);
			base.Read(stream);
			mDepth = stream.ReadDouble();
			mWidth = stream.ReadDouble();
			mFlangeThickness = stream.ReadDouble();
			mWebThickness = stream.ReadDouble();
			ReadFile.DoubleCheckVersion(stream, version);
			SetupShape(true);
		}

		public override bool IsSameShape(BaseParametricShape shape)
		{
			if (!base.IsSameShape(shape))
				return false;
			ChannelShape channelShape = shape as ChannelShape;
			if (channelShape == null)
				return false;
			if (!DoubleUtility.Equals(mDepth, channelShape.mDepth))
				return false;
			if (!DoubleUtility.Equals(mWidth, channelShape.mWidth))
				return false;
			if (!DoubleUtility.Equals(mFlangeThickness, channelShape.mFlangeThickness))
				return false;
			if (!DoubleUtility.Equals(mWebThickness, channelShape.mWebThickness))
				return false;
			return true;
		}
	}
}
