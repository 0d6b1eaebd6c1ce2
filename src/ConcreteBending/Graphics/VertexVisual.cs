/*
 * Shows a vertex as a small sphere at its X and Y with Z fixed at 0, plus an optional name label
 * and a fly-over with its coordinates. The sphere mesh, radius, color and preferences are static
 * and shared by every vertex. They are built lazily when mSphere is null and rebuilt on each
 * graphic-preferences change. Both display qualities share one visual group and one transform.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.Meshes;
using IXRARIX.ConcreteBending.Data;

using IXRARIX.ConcreteBending.Data.Structure;
using static IXRARIX.ConcreteBending.Filters.ModelFilter;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Graphics
{
	/// <summary>
	///     Represents visual properties of a Geometry.Vertex object
	/// </summary>
	public class VertexVisual : CBBaseVisual3D
	{

		#region Fields
		/// <summary>
		///     Reference to the data object.
		/// </summary>
		private Vertex mVertex;

        // Size of vertex
        public static int vertexLength;
        // Color of vertex
        public static Color vertexColor;

        /// <summary>
		///     Preferences of a <see cref=" Vertex " />.
		/// </summary>
		public static PreferenceData vertexPreferences = new PreferenceData(vertexLength, new SolidColorBrush(vertexColor), new SolidColorBrush(vertexColor));
        /// <summary>
        /// Shared frozen sphere mesh; null until UpdateStaticObjects runs, and InitializeClass and
        /// Preferences both use that null as the signal to build it.
        /// </summary>
        private static Geometry3D mSphere = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Static subscription, so a preference change rebuilds the one shared sphere for all
        /// vertices at once.
        /// </summary>
        static VertexVisual()
        {
            BaseGraphics.PreferencesChangedEvent +=
        new System.EventHandler(OnPreferencesChange);
        }
		/// <summary>
		///     Create a new instance of a <see cref="VertexVisual" />.
		/// </summary>
		/// <param name="v">Reference to the data object the visual <see cref="Graphics.VertexVisual" /> represents.</param>
		public VertexVisual(Vertex v, GraphicObjectLayer myLayer)
			: base(v, VisualObjectType.MODEL_OBJECT, myLayer)
		{
			// The pictureViewLines model is set up here and reused on every refresh; only its
			// Geometry is reassigned later.
			mVertex = v;
			lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_ALL_TRANFORM | VisualTransform.ETTransformType.LINE_TRANSFORM | VisualTransform.ETTransformType.SELECTION_ALL_EXPANDER | VisualTransform.ETTransformType.OFFSET_TRANSFORM);
			pictureViewTransform = lineViewTransform;
			this.pictureViewLines = new GeometryModel3D();
			this.pictureViewLines.Geometry = mSphere;
			this.pictureViewLines.Material = Material;
			this.pictureViewVisuals.Children.Add(this.pictureViewLines);
			// Line view and picture view point at the same group, so the sphere and transform
			// apply to both.
			this.lineViewVisuals = pictureViewVisuals;
			this.pictureViewVisuals.Transform = lineViewTransform.Transform;
		}
		#endregion

		#region Methods

		/// <summary>
		///     Initialize the class
		/// </summary>
		protected override void InitializeClass()
		{
			if (mSphere == null)
			{
				UpdateStaticObjects();
			}
		}

		/// <summary>
		///     Data reference.
		/// </summary>
		public Vertex Vertex
		{
			get
			{
				return mVertex;
			}
		}

		/// <summary>
		///     Preferences
		/// </summary>
		protected override PreferenceData Preferences
		{
			get
			{
				if (mSphere == null)
					UpdateStaticObjects();
				return vertexPreferences;
			}
		}

		/// <summary>
		///     Refresh the geometry of the visual.
		/// </summary>
		protected override void RefreshGeometry()
		{
            // Reassigning picks up a sphere rebuilt by UpdateStaticObjects since the model was
            // created.
            this.pictureViewLines.Geometry = mSphere;
            base.RefreshGeometry();
		}

        /// <summary>
		/// Set transformation.
		/// </summary>
		/// <param name="type">Type of graphic change</param>
		protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            base.SetTransformation(type);
            if (type == ETGraphicChangeType.Position || type == ETGraphicChangeType.Everything)
            {
                // Z is always 0 here, so the vertex is placed in the XY plane whatever else the
                // transform holds.
                CurrentTransform.UpdatePosition(mVertex.X, mVertex.Y, 0);
            }
        }

        /// <summary>
        /// Return text about the visual.
        /// </summary>
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> nodeText = new List<GraphicText>();
                // The name label appears only when both vertex display and vertex-name display are
                // switched on; otherwise the list is empty.
                if (ModelFilter.Filter.ShowAreaVertices && ModelFilter.Filter.ShowAreaVertexNames)
                {                    
                    GraphicText txt = new GraphicText();
                    txt.Paragraph = new string[1];
                    txt.Paragraph[0] = mVertex.Name;                    
                   
                    txt.Location3D = mVertex.ToMediaPoint3D();
                    
                    nodeText.Add(txt);
                }
                return nodeText;
            }
        }

        /// <summary>
		///     Return fly-over text.
		/// </summary>
        public override string FlyOverText
        {
            get
            {
                // X is formatted with its unit shown and Y without, so the unit appears once,
                // after the X value.
                return "Vertex: " + dataObject.Name + "\n" +
                    " X: " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, Vertex.X, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + "\n" +
                    " Y: " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, Vertex.Y, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
            }
        }

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        /// <summary>
        /// Update static variables
        /// </summary>
        public static void UpdateStaticObjects()
        {
            vertexLength = GraphicSizes.VertexRadius;
            vertexColor = ProgramColors.VertexColorPreference.ColorValue.ToMediaColor();
            vertexPreferences = new PreferenceData(vertexLength, new SolidColorBrush(vertexColor), new SolidColorBrush(vertexColor));
            // The sphere's radius comes from the preferences' pixel size at the origin; placement
            // and pixel scaling come from the visual's transform.
            var sphereMeshGeometry = new SphereMesh3D(new Point3D(0, 0, 0), vertexPreferences.PixelSize, 3);
            mSphere = sphereMeshGeometry.Geometry;
            // Freezing makes the mesh unmodifiable so the same instance can be shared by every
            // vertex visual.
            mSphere.Freeze();
        }
		#endregion

	}
}
