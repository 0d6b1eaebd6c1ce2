/*
 * Draws one beam member's analysis result as a deformed 3D shape split into nDivisions segments,
 * and can color it along its length. SetupGeometry samples the member at nDivisions+1 evenly
 * spaced ratios and moves each point by the amplified global displacement. RefreshGeometry then
 * builds either thin line segments for the line view or section meshes for the picture view from
 * those points. SetTexture maps one value per station onto the texture coordinates of the meshes
 * RefreshGeometry built, so it only works after a refresh with the current division count. Text
 * and FlyOverText read the same station points and the result ranges to produce labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Filters;
using static IXRARIX.ConcreteBending.Filters.ResultFilter;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.Core.Engineering.Results;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace IXRARIX.ConcreteBending.Graphics
{
/// <summary>
/// 2D Results Views
/// </summary>
	public class BeamResultVisual : CBBaseVisual3D
	{
		#region Constructors

		/// <summary>
		/// Runs for every preferences change and re-reads the division count that all instances
		/// share.
		/// </summary>
		private static void OnPreferencesChange(object sender, EventArgs args) => UpdateStaticObjects();

		/// <summary>
		/// The static constructor runs once for the type, so the subscription is made once and is
		/// shared by every instance.
		/// </summary>
		static BeamResultVisual ()
		{
			// Subscribe to changes on drawing preferences
			BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
		}

		/// <summary>
		/// sectionOffsets and tipExtension are sized from nDivisions in SetupGeometry, and
		/// SetTexture checks value counts against it, so a new count is used from the next refresh
		/// on.
		/// </summary>
		public static void UpdateStaticObjects ()
		{
			// This are used to divide member into segments
			nDivisions = GraphicSizes.ResultMemberDivisions;
		}

		/// <summary>
		/// Keeps the result and the member it belongs to, then sets up the two view transforms with
		/// the same flag sets that the per-segment transforms use later.
		/// </summary>
		public BeamResultVisual (MemberResult mr, GraphicObjectLayer layer)
			: base (mr, VisualObjectType.RESULT_OBJECT, layer)
		{
			sectionOffsets = new List<Point3D>();
			lineTransforms = new List<VisualTransform>();
			pictureTransforms = new List<VisualTransform>();

			mResult = mr;
			mMember = mResult.ModelObject;

			lineViewTransform
				= new VisualTransform(VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM
												   | VisualTransform.ETTransformType.LINE_TRANSFORM
												   | VisualTransform.ETTransformType.OFFSET_TRANSFORM
												   | VisualTransform.ETTransformType.BIG_SELECTION_XY_EXPANDER);

			pictureViewTransform
				= new VisualTransform(VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM
												   | VisualTransform.ETTransformType.OFFSET_TRANSFORM);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The brush comes from the preference object shared with BeamVisual. The picture view uses
		/// the project's concrete color and other views use the member color. The brush is replaced
		/// only when the color differs, and LineBrush is set to the same brush instance.
		/// </summary>
		protected override PreferenceData Preferences
		{
			get
			{
				if (mMember != null)
				{
					Color color;

					if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
						color = ColorUtility.ToMediaColor(Management.CB.Controller.Project.Model.Concrete.Color);
					else
						color = BeamVisual.memberColor;

					if (BeamVisual.memberPreferences.NormalBrush.Color != color)
					{
						BeamVisual.memberPreferences.NormalBrush = new SolidColorBrush(color);
						BeamVisual.memberPreferences.LineBrush = BeamVisual.memberPreferences.NormalBrush;
					}
				}

				return BeamVisual.memberPreferences;
			}
		}		

		/// <summary>
		/// The name comes from the member, while FlyOverText takes it from the result.
		/// </summary>
		public string MemberName { get { return mMember.Name; } }

		#endregion

		#region GraphicObject Overrides

		/// <summary>
		/// The static flag makes only the first instance that initializes pull the division count.
		/// </summary>
		protected override void InitializeClass ()
		{
			if (!classHasBeenInitialized)
			{
				UpdateStaticObjects();
			}

			classHasBeenInitialized = true;
		}

		/// <summary>
		/// Nothing is rebuilt here; the new result is read by SetupGeometry on the next
		/// RefreshGeometry.
		/// </summary>
		public override void UpdateResult (Result r)
		{
			mResult = r as MemberResult;

			dataObject = r;
		}

		#endregion

		#region Private Code
		
		/// <summary>
		/// Places the visual at the start of the member's center line and builds the displaced
		/// station points. With nDivisions = 10 the ratios are 0, 0.1, …, 1.0, which gives 11
		/// points.
		/// </summary>
		private void SetupGeometry ()
		{
			var mPosition = MemberCenterLineLocation(mMember, 0);
			base.modelOffset.X = mPosition.X;
			base.modelOffset.Y = mPosition.Y;
			base.modelOffset.Z = mPosition.Z;

			double factor = DisplacementAmplificationFactor;

			sectionOffsets.Clear();

			for (int i = 0; i <= nDivisions; i++)
			{
				double ratio = i / (double)nDivisions;

				var p = mMember.OffsetPointAtRatio(ratio);

				// In line view the point is flattened to Z = 0 before displacement is added, so
				// vertical displacement still moves it.
				if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY)
					p.Z = 0;


				double deltaX = mResult.ValueAtRatio(MemberDisplacement.GlobalDX, ratio);
				double deltaY = mResult.ValueAtRatio(MemberDisplacement.GlobalDY, ratio);
				double deltaZ = mResult.ValueAtRatio(MemberDisplacement.GlobalDZ, ratio);


				// The new position is moved by some amplification factor
				Point3D np = new Point3D(p.X + deltaX * factor, p.Y + deltaY * factor, p.Z + deltaZ * factor);
				np.Z += 0.5;
				sectionOffsets.Add(np);
			}

			// Now calculate the extension we will need to make all of the shapes meet nicely
			double[] angles = new double[nDivisions];

			// For each segment this finds the angle between the member's local X axis and the
			// direction of the displaced segment. Clamping the cosine to [0, 1] keeps Acos defined
			// and turns any backward direction into a right angle.
			for (int i = 0; i < nDivisions; i++)
			{
				var v = new IXRARIX.Core.Geometry.Vector3D(sectionOffsets[i + 1].X - sectionOffsets[i].X,
									 sectionOffsets[i + 1].Y - sectionOffsets[i].Y,
									 sectionOffsets[i + 1].Z - sectionOffsets[i].Z);
				v.Normalize();

				double c = mMember.LocalX.Dot(v);

				// We want to avoid any values that would give us an imaginary number
				if (c < 0)
					c = 0;
				else if (c > 1)
					c = 1;

				angles[i] = Math.Acos(c);
			}

			tipExtension = new double[nDivisions];

			double maxLength = Math.Max(mMember.Width, mMember.Height);
			double length = mMember.Length / nDivisions;

			// Each segment takes the larger angle change toward either neighbor; the first and
			// last segments use their own angle on the side that has no neighbor. The extension is
			// half the larger cross-section dimension times tan of that angle. For example, a 0.3
			// × 0.6 section with a change of 0.1 rad gives 0.3 × tan(0.1) ≈ 0.030.
			for (int i = 0; i < nDivisions; i++)
			{
				double a1 = angles[i];
				if (i > 0)
					a1 = angles[i] - angles[i - 1];

				double a2 = angles[i];
				if (i < nDivisions - 1)
					a2 = angles[i + 1] - angles[i];

				double avgAngle = Math.Max(Math.Abs(a1), Math.Abs(a2));

				tipExtension[i] = maxLength / 2 * Math.Tan(avgAngle);
			}

			mLastDisplacementAmplification = factor;

			// Both visual groups are emptied here, so RefreshGeometry always fills them from
			// scratch.
			pictureViewVisuals.Children.Clear();
			lineViewVisuals.Children.Clear();
		}

		/// <summary>
		/// Rebuilds the station points first, then builds only the mesh set for the current drawing
		/// quality, and reapplies any stored coloring.
		/// </summary>
		protected override void RefreshGeometry ()
		{
			SetupGeometry();

			Transform.Freeze();

			if (DrawingQuality != GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
			{
				lineViewVisuals.Children.Clear();
				lineTransforms.Clear();

				for (int i = 0; i < nDivisions; i++)
				{
					Point3D po1 = sectionOffsets[i];
					Point3D po2 = sectionOffsets[i + 1];

					var v = new Vector3D(po2.X - po1.X, po2.Y - po1.Y, po2.Z - po1.Z);
					double maxDimension = Math.Max(v.Length, Math.Max(mMember.Height, mMember.Width));

					v.Normalize();

					// The overlap at each end of a segment grows with the displacement factor:
					// 0.001 below 0.01, 0.0033 from 0.01, 0.0075 from 0.1, and 0.01 from 1. With a
					// factor of 0.5 on a 0.3 × 0.6 member whose segment is 0.4 long, maxDimension
					// is 0.6 and each end is pushed out 0.0045.
					double offsetFactor = 0.001;

					if (ResultFilter.Filter.DisplacementFactor >= 0.01)
						offsetFactor = 0.0033;

					if (ResultFilter.Filter.DisplacementFactor >= 0.1)
						offsetFactor = 0.0075;

					if (ResultFilter.Filter.DisplacementFactor >= 1)
						offsetFactor = 0.01;

					double offsetDistance = offsetFactor * maxDimension;

					po1.X -= offsetDistance * v.X;
					po1.Y -= offsetDistance * v.Y;
					po1.Z -= offsetDistance * v.Z;

					po2.X += offsetDistance * v.X;
					po2.Y += offsetDistance * v.Y;
					po2.Z += offsetDistance * v.Z;

					// Every segment gets its own transform, which is also registered with the base
					// list. Beam shrink is passed only for the first and last segment.
					VisualTransform t = new VisualTransform(VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM
															   | VisualTransform.ETTransformType.LINE_TRANSFORM
															   | VisualTransform.ETTransformType.OFFSET_TRANSFORM
															   | VisualTransform.ETTransformType.BIG_SELECTION_XY_EXPANDER);
					additionalVisualTransforms.Add(t);

					t.UpdateLineLocation(po1, po2, BeamVisual.SectionToMemberLocalY(mMember), false, ResultFilter.Filter.ShowBeamShrink & (i == 0 || i == nDivisions - 1));

					GeometryModel3D lm = new GeometryModel3D();

					// Every segment reuses the unit line's positions and indices; the segment
					// transform scales and places it.
					MeshGeometry3D mg = new MeshGeometry3D();
					mg.Positions = UnitLine.Positions;
					mg.TriangleIndices = UnitLine.TriangleIndices;

					lm.Geometry = mg;
					lm.Material = Material;
					lm.Transform = t.Transform;

					lineViewVisuals.Children.Add(lm);

					lineTransforms.Add(t);
				}
			}
			else
			{
				// In picture view only the inner ends are pushed out by the tip extension, so
				// neighboring sections meet at kinks while the beam's two outer ends stay in
				// place.
				pictureTransforms.Clear();

				for (int i = 0; i < nDivisions; i++)
				{
					Point3D p1 = sectionOffsets[i];
					Point3D p2 = sectionOffsets[i + 1];

					var v = new Vector3D(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);

					double maxDimension = Math.Max(v.Length, Math.Max(mMember.Width, mMember.Height));

					v.Normalize();

					double extension = tipExtension[i];

					if (i > 0)
					{
						p1.X -= extension * v.X;
						p1.Y -= extension * v.Y;
						p1.Z -= extension * v.Z;
					}

					if (i < nDivisions - 1)
					{
						p2.X += extension * v.X;
						p2.Y += extension * v.Y;
						p2.Z += extension * v.Z;
					}

					pictureTransforms.Add(CreateTransformation(p1, p2));
				}

				Model3DGroup cgb = new Model3DGroup();

				// The two end segments use the outline mesh with end caps, and interior segments
				// use the one without caps.
				var outline = MemberShapeController.GetOutlineInformation(mMember); // This technique doesn't break (and it allows for shrink beams)

				for (int i = 0; i < nDivisions; i++)
				{
					MeshGeometry3D mgg;
					if (i == 0 || i == nDivisions - 1)
					{
						mgg = outline.MeshGeometryWithEnds;
					}
					else
					{
						mgg = outline.MeshGeometryWithoutEnds;
					}

					MeshGeometry3D mg = new MeshGeometry3D();
					Point3DCollection positions = new Point3DCollection();
					Vector3DCollection normals = new Vector3DCollection();
					Int32Collection indices = new Int32Collection();

					// The triangles are copied into separate vertices so that each triangle gets
					// its own flat face normal. A triangle for which no polygon can be built is
					// dropped.
					for (int t = 0; t < mgg.TriangleIndices.Count / 3; t++)
					{
						int t3 = 3 * t;
						Point3D a = mgg.Positions[mgg.TriangleIndices[t3]];
						Point3D b = mgg.Positions[mgg.TriangleIndices[t3 + 1]];
						Point3D c = mgg.Positions[mgg.TriangleIndices[t3 + 2]];
						
						// This is the only reason why we copy all of these vertices out of the existing data source
						var tri = Polygon3D.TryConstructPolygon3D(new List<IPoint3D>{new IXRARIX.Core.Geometry.Point3D(a.X, a.Y, a.Z),
																					 new IXRARIX.Core.Geometry.Point3D(b.X, b.Y, b.Z),
																					 new IXRARIX.Core.Geometry.Point3D(c.X, c.Y, c.Z)});
						if (tri != null)
						{
							var faceNormal = new Vector3D(tri.Normal.X, tri.Normal.Y, tri.Normal.Z);
							faceNormal.Normalize();
							var faceP = new Point3D(faceNormal.X, faceNormal.Y, faceNormal.Z);

							positions.Add(a);
							positions.Add(b);
							positions.Add(c);

							normals.Add(faceNormal);
							normals.Add(faceNormal);
							normals.Add(faceNormal);

							// These indices follow the running count of copied positions, so they
							// stay in line even when earlier triangles have been dropped.
							indices.Add(positions.Count - 3);
							indices.Add(positions.Count - 2);
							indices.Add(positions.Count - 1);
						}
					}

					mg.TriangleIndices = indices;
					mg.Positions = positions;
					mg.Normals = normals;

					GeometryModel3D gmm = new GeometryModel3D();
					gmm.Geometry = mg;
					gmm.Material = this.Material;
					gmm.Transform = pictureTransforms[i].Transform;

					cgb.Children.Add(gmm);
				}

				// SetTexture expects exactly one Model3DGroup here, with one child per segment in
				// segment order.
				pictureViewVisuals.Children.Clear();
				pictureViewVisuals.Children.Add(cgb);
			}

			// The rebuilt meshes have no texture coordinates, so a stored coloring is applied
			// again.
			if (mTextures != null && mGradientBrush != null)
				SetTexture(mTextures);

			base.RefreshGeometry();
		}

		/// <summary>
		/// Builds the picture-view transform for one segment, with the local Y axis taken from the
		/// member's nodes. Unlike the line view, the shrink flag is passed for every segment.
		/// </summary>
		protected VisualTransform CreateTransformation (Point3D p1, Point3D p2)
		{
			VisualTransform t = new VisualTransform(VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM
													   | VisualTransform.ETTransformType.OFFSET_TRANSFORM);
			additionalVisualTransforms.Add(t);

			t.UpdateLineLocation(p1, p2, BeamVisual.CalculateSectionToMemberLocalY(mMember, mMember.Node1, mMember.Node2),
								 false, ResultFilter.Filter.ShowBeamShrink);

			return t;
		}

		/// <summary>
		/// Left empty, because placement comes from the per-segment transforms built in
		/// RefreshGeometry.
		/// </summary>
		protected override void SetTransformation (ETGraphicChangeType type)
		{}

		/// <summary>
		/// Expects one value per station, nDivisions+1 in all; any other count is ignored. When a
		/// brush is given, the values are clamped into the caller's array to [0.01, 0.99] (−0.2
		/// becomes 0.01 and 1.3 becomes 0.99) and copied to mTextures.
		/// </summary>
		public void SetTexture (double[] values, Brush brush = null)
		{
			if (values.Length != nDivisions + 1)
				return;

			if (brush != null)
			{
				mTextures = new double[values.Length];

				for (int i = 0; i < values.Length; i++)
				{
					if (values[i] < 0.01)
						values[i] = 0.01;

					if (values[i] > 0.99)
						values[i] = 0.99;

					mTextures[i] = values[i];
				}
			}

			// Picture view reads mTextures. Each vertex whose untransformed Z is 0 gets the
			// segment's start value and every other vertex gets its end value.
			if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
			{
				if (pictureViewVisuals.Children.Count < 1)
					return;

				Model3DGroup cg = pictureViewVisuals.Children[0] as Model3DGroup;

				if (cg == null)
					return;

				if (cg.Children.Count != nDivisions)
					return;

				Point[] pts = null;

				for (int i = 0; i < nDivisions; i++)
				{
					Point pt1 = new Point(mTextures[i], 0.5);

					Point pt3 = new Point(mTextures[i + 1], 0.5);

					GeometryModel3D gm = cg.Children[i] as GeometryModel3D;

					if (gm != null)
					{
						MeshGeometry3D mg = gm.Geometry as MeshGeometry3D;

						if (mg != null)
						{
							int count = mg.Positions.Count;

							if (pts == null)
								pts = new Point[count];

							for (int c = 0; c < count; c++)
							{
								if (mg.Positions[c].Z == 0)
									pts[c] = pt1;
								else
									pts[c] = pt3;
							}

							mg.TextureCoordinates = new PointCollection(pts);
						}
					}
				}
			}
			else
			{
				// Line view reads values directly. The first half of each mesh's positions gets
				// the start value and the second half gets the end value.
				if ((lineViewVisuals.Children != null)
					&& (lineViewVisuals.Children.Count != nDivisions))
					return;

				for (int i = 0; i < nDivisions; i++)
				{
					Point pt = new Point(values[i], 0.5);
					Point pt2 = new Point(values[i + 1], 0.5);

					GeometryModel3D gm = lineViewVisuals.Children[i] as GeometryModel3D;

					if (gm != null)
					{
						MeshGeometry3D mg = gm.Geometry as MeshGeometry3D;

						if (mg != null)
						{
							int count = mg.Positions.Count;							

							List<Point> q = new List<Point>();
							q.AddRange(Enumerable.Repeat(pt, count / 2));
							q.AddRange(Enumerable.Repeat(pt2, count / 2));

							mg.TextureCoordinates = new PointCollection(q);
						}
					}
				}
			}

			// The brush is swapped only after the coordinates are in place.
			if (brush != null)
				ReplaceNormalBrush(brush);
		}

		#endregion

		#region Public Code

		/// <summary>
		/// Stores the value and unit that Text shows as the extreme label.
		/// </summary>
		public void SetExtreme (double max, ETUnit unit)
		{
			this.mExtremeUnit = unit;
			this.mExtremeValue = max;
		}

		#endregion

		#region Text and Fly-Over Methods

		/// <summary>
		/// Pieces of text that is attached to this graphic object.
		/// </summary>
		public override List<GraphicText> Text
		{
			// A label appears only when a beam result type is chosen and extreme labels are on; in
			// highlight mode it also needs the object to be selected. It sits above the midpoint
			// of the first-to-last station chord at height half the boundary thickness plus 6,
			// where the thickness is used only in picture view.
			get
			{
				var texts = new List<GraphicText>();

				bool hasLabel = false;

				if (ResultFilter.Filter.BeamResult != BeamResultType.None)
				{
					hasLabel = ResultFilter.Filter.BeamResultExtremeLabels;
				}

				if (hasLabel && (!Filter.HighLightViewMode || dataObject.IsSelected))
				{
					GraphicText t = new GraphicText();
					var v = new IXRARIX.Core.Geometry.Vector3D(sectionOffsets[nDivisions].X - sectionOffsets[0].X,
										 sectionOffsets[nDivisions].Y - sectionOffsets[0].Y,
										 sectionOffsets[nDivisions].Z - sectionOffsets[0].Z);

					t.Vector = v;

					t.Paragraph = new string[1];
					t.Paragraph[0] = Unit.show(mExtremeUnit, mExtremeValue, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

					double boundHeight = 0.0;

					if (Management.CB.Controller.Project.HasBoundaryAt(modelOffset.X, modelOffset.Y)
						&& (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY))
					{
						boundHeight = Management.CB.Controller.Project.BoundaryAt(this.modelOffset.X, this.modelOffset.Y).Mesh.Thickness;
					}

					t.Location3D = new Point3D(sectionOffsets[0].X + v.X / 2,
											   sectionOffsets[0].Y + v.Y / 2,
											   boundHeight / 2 + 6.0);

					texts.Add(t);
				}

				return texts;
			}
		}

		/// <summary>
		/// Only the transform list of the current drawing quality is updated, then the material is
		/// reset.
		/// </summary>
		public override void UpdateSelection ()
		{
			if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY)
			{
				foreach (VisualTransform vt in lineTransforms)
					vt.UpdateSelection(dataObject.IsSelected);
			}
			else
			{
				foreach (VisualTransform vt in pictureTransforms)
					vt.UpdateSelection(dataObject.IsSelected);
			}

			this.SetMaterial(false);
		}

		/// <summary>
		/// Adds one line per result type except None, named by the converter key that maps to that
		/// type. With no type chosen, every non-stress type is listed; otherwise only the chosen
		/// one is. A type is skipped when both min and max are zero, and equal values are shown
		/// once rather than as "min --&gt; max".
		/// </summary>
		public override string FlyOverText
		{
			get
			{
				string s = "Beam: " + mResult.MemberName;

				foreach (BeamResultType rt in Enum.GetValues(typeof(BeamResultType)))
				{
					if (rt == BeamResultType.None)
						continue;

					int index = ResultFilter.mBeamResultConverter.Values.ToList().IndexOf(rt);
					string ss = ResultFilter.mBeamResultConverter.Keys.ToList()[index];

					ETUnit unit = ETUnit.UNITLESS_UNIT;
					double[] resultValues = GetResultRange(rt, out unit);

					bool show = false;

					if (ResultFilter.Filter.BeamResult == BeamResultType.None)
					{
						if (unit != ETUnit.STRESS_UNIT)
							show = true;
					}
					else if (ResultFilter.Filter.BeamResult == rt)
						show = true;


					if (show)
					{
						if (!DoubleUtility.IsZero(resultValues[0]) || !DoubleUtility.IsZero(resultValues[1]))
						{
							if (DoubleUtility.Equals(resultValues[0], resultValues[1]))
							{
								s += "\n " + ss + ": " + Unit.show(unit, resultValues[0], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
							}
							else
							{
								s += "\n " + ss + ": " + Unit.show(unit, resultValues[0], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " --> " + Unit.show(unit, resultValues[1], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
							}
						}
					}
				}

				return s;
			}
		}

		/// <summary>
		/// Maps each result type to its result component and display unit and returns {min, max}.
		/// Types without a case throw.
		/// </summary>
		private double[] GetResultRange (BeamResultType rt, out ETUnit unit)
		{
			unit = ETUnit.UNITLESS_UNIT;
			ResultRange range;

			switch (rt)
			{
				case BeamResultType.Dz:
					range = mResult.GetRange(MemberDisplacement.Dz);
					unit = ETUnit.LENGTH_SMALL_UNIT;
					break;

				case BeamResultType.Mz:
					range = mResult.GetRange(MemberForce.Mz);
					unit = ETUnit.MOMENT_UNIT;
					break;

				case BeamResultType.Vy:
					range = mResult.GetRange(MemberForce.Vy);
					unit = ETUnit.FORCE_UNIT;
					break;

				case BeamResultType.Mx:
					range = mResult.GetRange(MemberForce.Mx);
					unit = ETUnit.MOMENT_UNIT;
					break;

				default:
					throw new IXRARIXException("Add new VAResultFilter.MemberResultType?");
			}

			return new double[] { range.Min, range.Max };
		}

		#endregion

		/// <summary>
		/// Sets the stored amplification to −1.
		/// </summary>
		public void Reset ()
		{
			mLastDisplacementAmplification = -1;
		}

		#region Data

		/// <summary>
		/// Shared by all instances; it stays 10 until UpdateStaticObjects first reads the
		/// preference.
		/// </summary>
		public static int nDivisions = 10;
		private static bool classHasBeenInitialized = false;

		private MemberResult mResult;
		private Member mMember;

		private double[] mTextures = null;

		/// <summary>
		/// Holds nDivisions+1 displaced station points in model coordinates.
		/// </summary>
		List<Point3D> sectionOffsets;

		/// <summary>
		/// Holds one extension length per segment, used by the picture view.
		/// </summary>
		double[] tipExtension;

		List<VisualTransform> lineTransforms;
		List<VisualTransform> pictureTransforms;

		private double mExtremeValue;
		private ETUnit mExtremeUnit;

		private double mLastDisplacementAmplification = 0;

		#endregion
	}
}
