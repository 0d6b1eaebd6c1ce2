using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data;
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
	/// GroupPunchingShearVisual class that draws punching shear polygon visuals.
	/// These are the visuals that appear when the user asks for punching shear visuals.
	/// </summary>
	internal class GroupPunchingShearVisual : CBBaseVisual3D
	{
		#region Fields

		public static int lineThickness;                 // <I> Grid line thickness. Pixel size.
		public static Color lineColor;                   // <I> The output line color. Set in UpdateStaticObjects().
		public static SolidColorBrush lineColorBrush;    // <I> The output line brush. Set in UpdateStaticObjects().
		public static PreferenceData linePreferences;    // <I> The line preferences. Set in UpdateStaticObjects().

		#endregion Fields

		#region Update Static Objects

        /// <summary>
        /// This method will be called when the user changes the program colors.
        /// </summary>
        /// <param name="sender">	</param>
        /// <param name="args">	</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void OnPreferencesChange(object? sender, EventArgs args) { UpdateStaticObjects(); }

        /// <summary>
        /// Required static constructor.
        /// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static GroupPunchingShearVisual()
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
			lineColor = ProgramColors.PunchingGroupShearColorPreference.ColorValue.ToMediaColor();
			// A new brush is built on every call, so visuals created earlier keep the old colour
			// until they fetch Preferences again.
			lineColorBrush = new SolidColorBrush(lineColor);

			// <p> 3. Set preferences. </p>
			linePreferences = new PreferenceData(lineThickness, lineColorBrush, lineColorBrush);
		}

		#endregion Update Static Objects

		#region Constructor

		/// <summary> Constructor for generating parallel visuals above and below the floor slab.</summary>
		/// <param name="n">The structure object used in constructing and drawing the visual.</param>
		/// <param name="supportLayer">The geometric layer upon which the support visual will be drawn.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public GroupPunchingShearVisual(StructureObject n, GraphicObjectLayer supportLayer)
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
			// A zero thickness stands for "not yet set up"; if the preference itself is zero,
			// UpdateStaticObjects runs again on every call.
			if (lineThickness == 0)
			{ UpdateStaticObjects(); }
		}

        /// <summary>
        /// The preferences that will be used to display the punching shear line.
        /// </summary>
		protected override PreferenceData Preferences
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (lineThickness == 0)
				{ UpdateStaticObjects(); }

				// Every group visual shares these static preferences, so they always use the
				// single group colour.
				return linePreferences;
			}
		}

        /// <summary>
        /// Build the geometry.
        /// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void RefreshGeometry()
		{
			base.RefreshGeometry();
			UpdatePolygon();
		}

		/// <summary>
		/// Build punching shear group polygons. <br/>
		/// These objects are made from Point3D objects. They are handled by base visual class internals <br/>
		/// for drawing. Graphics objects track a list of visuals from the graphics and they are <br/>
		/// passed to a drawing layer. <br/>
		///</summary>
		///
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdatePolygon()
		{
            // Below full quality the perimeter is drawn once at its own corner heights and then
            // shown through the offset transform. The Children.Count check stops a second build
            // until Update clears the group.
            if (DrawingQuality != GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY && lineViewVisuals.Children.Count < 1 && GroupPolygons is not null)
			{
                ClearPixelTransformations();

				// One data object can belong to several groups; each group's boundary gets its own
				// closed outline in the same visual.
				foreach (IPolygon3D p in GroupPolygons)
				{
					List<Point3D> points = new List<Point3D>();
					foreach (IPoint3D cp in p.CornerPoints)
					{ points.Add(new Point3D(cp.X, cp.Y, cp.Z)); }
					CreateLines(points, UnitLine, ref lineViewVisuals);
				}
				// The transform is reapplied even when nothing new was built, so the lines follow
				// the current view offset.
				lineViewVisuals.Transform = lineViewTransform.Transform;
				return;
			}

			// At full quality the outline is drawn twice, half a unit beyond each slab face, so it
			// shows above and below the floor. Example: a slab 200 thick gives z = 100.5 and z =
			// -100.5.
			if (pictureViewVisuals.Children.Count < 1 && GroupPolygons is not null)
			{
				// The thickness comes from one point, the object's centroid, and is used for every
				// group polygon, even where a group boundary lies over a different thickness.
				var thickness = IXRARIX.ConcreteBending.Management.CB.Controller.Project.Model.Thickness(this.Centroid);
                ClearPixelTransformations();

				foreach (IPolygon3D p in GroupPolygons)
				{
					List<Point3D> points = new List<Point3D>();
					foreach (IPoint3D cp in p.CornerPoints)
					{ points.Add(new Point3D(cp.X, cp.Y, thickness / 2 + 0.5)); }
					CreateLines(points, UnitLine, ref pictureViewVisuals);

					points = new List<Point3D>();
					foreach (IPoint3D cp in p.CornerPoints)
					{ points.Add(new Point3D(cp.X, cp.Y, -thickness / 2 - 0.5)); }
					CreateLines(points, UnitLine, ref pictureViewVisuals);
				}
			}
		}

		///	<summary>
		///	Builds the perimeters of the punching shear groups that contain this visual's data object.
		/// </summary>
		///
		private List<IPolygon3D>? GroupPolygons
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				PunchingModel pm = IXRARIX.ConcreteBending.Management.CB.Controller.Project.Design.PunchingModel;
				// The point-support, load-point and wall groups are searched for this object; a
				// group with a null member list is skipped. This getter never returns null, and it
				// returns an empty list when the object is in no group.
				List<PunchingShearGroup> groups = pm.PointSupportPunchingShearGroups.Where((gr) => gr.PointSupports?.Contains(dataObject) ?? false).ToList();
				groups.AddRange(pm.LoadPointPunchingShearGroups.Where((gr) => gr.LoadPoints?.Contains(dataObject) ?? false));
				groups.AddRange(pm.WallPunchingShearGroups.Where((gr) => gr.Walls?.Contains(dataObject) ?? false));

				List<IPolygon3D> polys = new();
                foreach (PunchingShearGroup gr in groups)
					polys.Add(new Polygon3D(gr.Boundary));
				return polys;
			}
		}

		/// <summary>
		/// This gives the point used for the slab thickness: the object itself for point supports
		/// and load points, or the midpoint for members. Any other type gets the origin.
		/// </summary>
		private IPoint3D Centroid
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
                if (dataObject is PointSupport)
					return (PointSupport)dataObject;
                if (dataObject is LoadPoint)
					return (LoadPoint)dataObject;
                if (dataObject is Member)
					return ((Member)dataObject).MidPoint();
				return new IXRARIX.Core.Geometry.Point3D(0, 0);
			}
		}

		/// <summary> Sets the internal data members that scale and orient the line visuals. </summary>
		///
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
		{
			// The current transform is frozen before the base class sets the new one.
			Transform.Freeze();
			base.SetTransformation(type);

			switch (type)
			{
				// Only view-scale changes rebuild geometry; UpdatePolygon adds nothing while the
				// groups already hold children.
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
			// Both groups must be emptied first, or UpdatePolygon's Count check would keep the old
			// outlines.
			pictureViewVisuals.Children.Clear();

			// <p> 2. Update the polygon. </p>
			UpdatePolygon();

			// <p> 3. Update rest of the polygon. </p>
			base.Update();
		}

		#region Text

        /// <summary>
        /// Fly-over text. (No text to display.)
        /// </summary>
		public override List<GraphicText> Text
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return new List<GraphicText>(); }
		}

        /// <summary>
        /// Fly-over text.
        /// </summary>
		public override string FlyOverText
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// GroupPolygons rebuilds its list on each read, so this getter queries the
				// punching model several times per hover.
				if (GroupPolygons is not null && GroupPolygons.Count > 0)
				{
					string sRet = "";
                    foreach (IPolygon3D poly in GroupPolygons)
					{
						if (sRet.Length > 0)
							sRet += "\n";
						// One line per group. The -1 is passed as given to Unit.show.
						sRet += "Perimeter: " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, poly.Perimeter, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
					}
					return sRet;
				}
				return "";
			}
		}
		#endregion
	}
}
