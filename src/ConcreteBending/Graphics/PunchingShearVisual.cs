using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace IXRARIX.ConcreteBending.Graphics
{
#nullable enable

	/// <summary>
	/// PunchingShearVisual class that draws punching shear polygon visuals.
	/// These are the visuals that appear when the user asks for punching shear visuals.
	/// </summary>
	internal class PunchingShearVisual : CBBaseVisual3D
	{
		#region Fields

		public static int lineThickness;                 // <I> Grid line thickness. Pixel size.
		public static Color lineColor;                   // <I> The output line color. Set in UpdateStaticObjects().
		/// <summary>
		/// This is the shared static mesh that every instance hands to CreateLines. It is replaced
		/// when preferences change.
		/// </summary>
		protected static MeshGeometry3D UnitLine;        // <I> Full length 3D line model. It is recycled and reused.
		public static SolidColorBrush lineColorBrush;    // <I> The output line brush. Set in UpdateStaticObjects().
		public static SolidColorBrush skipColorBrush;    // <I> The output line brush. Set in UpdateStaticObjects().
		public static PreferenceData linePreferences;    // <I> The line preferences. Set in UpdateStaticObjects().
		public static PreferenceData skipPreferences;    // <I> The line preferences. Set in UpdateStaticObjects().

		#endregion Fields

		#region Update Static Objects


		/// <summary>
		/// This method will be called when the user changes the program preferences.
		/// </summary>
		/// <param name="sender">	</param>
		/// <param name="args">	</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void OnPreferencesChange(object? sender, EventArgs args) { UpdateStaticObjects(); }

		/// <summary>
		/// Required static constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static PunchingShearVisual()
		{
			// <p> Set up a link to renew the static values if the user changes preferences. </p>
			BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
		}

		/// <summary> Resets static variables that are displayed in the drawing. This is done at start-up and whenever the user changes 	preferences. </summary>
		///
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UpdateStaticObjects()
		{
			// <p> 1. Update line thickness (world units). </p>
			lineThickness = GraphicSizes.PunchingShearThickness;

			// <p> 2. Set line colors. </p>
			lineColor = ProgramColors.PunchingShearColorPreference.ColorValue.ToMediaColor();
			lineColorBrush = new SolidColorBrush(lineColor);
			skipColorBrush = new SolidColorBrush(ProgramColors.SkipPunchingShearColorPreference.ColorValue.ToMediaColor());

			// <p> 3. Set preferences. </p>
			linePreferences = new PreferenceData(lineThickness, lineColorBrush, lineColorBrush);
			// Skipped perimeters keep the same thickness and differ only in colour.
			skipPreferences = new PreferenceData(lineThickness, skipColorBrush, skipColorBrush);

			// <p> 4. Create unit meshes: lines created along the z axis. </p>
			UnitLine = Line(new Point3D(0, 0, 0), new Point3D(0, 0, 1), BaseVisual3D.lineThickness, 11, false, false);
			if (!UnitLine.Positions.IsFrozen)
				UnitLine.Positions.Freeze();
			if (!UnitLine.TriangleIndices.IsFrozen)
				UnitLine.TriangleIndices.Freeze();
			if (!UnitLine.IsFrozen)
				UnitLine.Freeze();
		}

		#endregion Update Static Objects

		#region Constructor

		/// <summary> Constructor for the punching shear visual.</summary>
		/// <param name="n">This visual's data object.</param>
		/// <param name="supportLayer">The geometric layer upon which the support visual will be drawn.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PunchingShearVisual(StructureObject n, GraphicObjectLayer supportLayer)
			: base(n, VisualObjectType.MODEL_OBJECT, supportLayer)
		{
			lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.OFFSET_TRANSFORM);
			pictureViewTransform = lineViewTransform;
			lineViewVisuals = new Model3DGroup();
			pictureViewVisuals = new Model3DGroup();
		}

		#endregion Constructor

		/// <summary>
		/// Sets up the static drawing objects if they have not been set yet.
		///</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void InitializeClass()
		{
			// A zero thickness means "not yet set up", so the statics are built on first use.
			if (lineThickness == 0)
			{ UpdateStaticObjects(); }
		}

		/// <summary> Returns the punching perimeter (or throughput punching perimeter) for this visual's data object. </summary>
		///
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IPolygon3D? GetPoly()
		{
			var proj = CB.Controller.Project!;
			// When the punching model gives a punch-through polygon, that polygon replaces the
			// ordinary perimeter.
			var (poly, throughPolygon) = proj.Design.PunchingModel.PunchingBoundary((StructureObject)dataObject, proj.Criteria.ConcreteCriteria.CodeType);
			poly = throughPolygon ?? poly;
			// This has a side effect: the skip flag that Preferences and FlyOverText read is set
			// only here. So those two show the state from the last call to GetPoly.
			bSkipPunching = (poly is null);
			return poly;
		}

		private bool bSkipPunching;

		protected override PreferenceData Preferences
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (lineThickness == 0)
				{ UpdateStaticObjects(); }

				// A skipped perimeter is drawn in the skip colour instead of the normal colour.
				if (bSkipPunching)
					return skipPreferences;

				return linePreferences;
			}
		}

		///	<summary>
		/// Do the actual drawing<br/>
		///	Call CreateLines to do the actual drawing from the points.<br/>
		///	</summary>
		///
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void RefreshGeometry()
		{
			base.RefreshGeometry();
			UpdatePolygon();
		}

		/// <summary>
		/// Build punching shear polygon. <br/>
		/// These objects are made from Point3D objects. They are handled by base visual class internals <br/>
		/// for drawing. Graphics objects track a list of visuals from the graphics and they are <br/>
		/// passed to a drawing layer. <br/>
		///</summary>
		///
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdatePolygon()
		{
			var poly = GetPoly();
			// When the polygon is null, nothing is drawn at either quality. The skip colour
			// therefore only affects lines built before, and those are cleared on Update.
			if (DrawingQuality != GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY && lineViewVisuals.Children.Count < 1 && poly is not null)
			{
                ClearPixelTransformations();

				List<Point3D> points = new List<Point3D>();
				foreach (IPoint3D cp in poly.CornerPoints)
				{ points.Add(new Point3D(cp.X, cp.Y, cp.Z)); }
				CreateLines(points, UnitLine, ref lineViewVisuals);

				lineViewVisuals.Transform = lineViewTransform.Transform;
				return;
			}

			// The full-quality outline is drawn only where the model reports a boundary at the
			// polygon centroid. Otherwise no line is drawn at all.
			if (pictureViewVisuals.Children.Count < 1 && poly is not null &&
				IXRARIX.ConcreteBending.Management.CB.Controller.Project.Model.HasBoundaryAt(poly.Centroid.X, poly.Centroid.Y))
			{
				var thickness = IXRARIX.ConcreteBending.Management.CB.Controller.Project.Model.Thickness(poly.Centroid);
                ClearPixelTransformations();

				List<Point3D> points = new List<Point3D>();
				foreach (IPoint3D cp in poly.CornerPoints)
				{ points.Add(new Point3D(cp.X, cp.Y, thickness / 2 + 0.5)); }
				CreateLines(points, UnitLine, ref pictureViewVisuals);
			}
		}

		/// <summary> Sets the internal data members that scale and orient the line visuals. </summary>
		///
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
		{
			Transform.Freeze();
			base.SetTransformation(type);

			switch (type)
			{
				case ETGraphicChangeType.PixelSize:
				case ETGraphicChangeType.Everything:
					UpdatePolygon();
					break;
			}
		}

		///	<summary>
		///	Update class to add punching shear polygon.
		///	</summary>
		///
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Update()
		{
			// <p> 1. Empty the polygon from the visuals. </p>
			lineViewVisuals.Children.Clear();
			// Both groups are cleared so that the Count checks in UpdatePolygon allow a rebuild.
			pictureViewVisuals.Children.Clear();

			// <p> 2. Update the polygon. </p>
			UpdatePolygon();

			// <p> 3. Update rest of the polygon. </p>
			base.Update();
		}

		#region Text

		public override List<GraphicText> Text
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return new List<GraphicText>(); }
		}

		public override string FlyOverText
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// This reads the flag from the last GetPoly call, not from a fresh query.
				if (bSkipPunching)
					return "Punching shear not checked on this perimeter because\nperimeters of two different object types intersect\nmaking punch-through not possible.";

				// Polygon lookup is called again here, which refreshes the skip flag for the next
				// hover.
				var poly = GetPoly();
				if (poly is not null)
					return "Perimeter: " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, poly.Perimeter, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

				return "";
			}
		}
		#endregion
	}
}
