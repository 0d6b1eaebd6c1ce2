/*
 * Displays a slab's finite element mesh as a WPF 3D model. A draw request on the main thread makes
 * CreateMeshedPlates copy the frozen mesh elements, the outlines of visible areas and the pixel
 * size. It then runs DoDrawingWork on a background task, which merges one plate polygon per
 * qualifying element into a single frozen MeshGeometry3D. When the await resumes, the result is
 * kept in mResults, and UpdateContent wraps it in materials and sets it as Content. A cancel
 * source and a restart flag keep one build running at a time, while static arrow meshes and
 * brushes are shared by every instance and rebuilt when preferences change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace IXRARIX.ConcreteBending.Graphics
{
	public class MeshedPlateVisuals : CBBaseVisual3D
	{  // this class exists to provide the display of meshed slab to the environment
      /// <summary>
      /// Non-null exactly while a drawing task is in flight; CreateMeshedPlates treats it as its
      /// busy flag and clears it once the await completes.
      /// </summary>
      private CancellationTokenSource? mCancelSource;
      /// <summary>
      /// Set when a draw is requested while one is running, so that the cancelled run starts over
      /// instead of deleting the visuals.
      /// </summary>
      private bool mNeedsToRestart;
      /// <summary>
      /// Managed thread id of the constructing thread; AssertMainThread compares against it, so
      /// instances must be created on the thread that will drive drawing.
      /// </summary>
      readonly int mHomeID;
      
      /// <summary>
      /// Registered once by the static constructor, so a preference change rebuilds the shared
      /// sizes, brushes and arrows for all instances at once.
      /// </summary>
      private static void OnPreferencesChange(object? sender, EventArgs args)  {
         UpdateStaticObjects();
      }

      /// <summary>
      /// Filled from GraphicSizes by UpdateStaticObjects; the thickness is halved with integer
      /// division before use, so 5 becomes 2.
      /// </summary>
      public static int supportSize, supportArrowPixelLineThickness;
      /// <summary>
      /// These hold their default value until UpdateStaticObjects first runs, which replaces the
      /// brushes built from them below.
      /// </summary>
      public static Color meshColor, meshSupportColor;
      public static double meshOpacity = 1.0;

      /// <summary>
      /// Carries the geometry from the background task to the main thread; DoDrawingWork freezes
      /// both meshes so they can cross threads.
      /// </summary>
      public class DrawingResults
      {
         public MeshGeometry3D? meshedPlates = null;
         public MeshGeometry3D?  supports = null;
      }
      
      /// <summary>
      /// Reset to empty at the start of every draw and on delete, so UpdateContent then adds
      /// nothing.
      /// </summary>
      private DrawingResults mResults = new DrawingResults();
      
      //Static preferences and Geometry to be shared by all instances of the complex
      private static PreferenceData meshPreferences
         = new PreferenceData(2, new SolidColorBrush(meshColor), new SolidColorBrush(meshColor), meshOpacity);

      private static PreferenceData supportPreferences
         = new PreferenceData(2, new SolidColorBrush(meshSupportColor), new SolidColorBrush(meshSupportColor), 1);

      /// <summary>
      /// IMPORTANT: Static Mesh3D are shared among all instances of MeshedPlateVisuals
      /// </summary>
      public static MeshGeometry3D? XSupportArrow = null, YSupportArrow = null, ZSupportArrow = null,
                                    XSupportArcArrow = null, YSupportArcArrow = null, ZSupportArcArrow = null;
      
      /// <summary>
      /// Subscribes the static handler once per process, not per instance.
      /// </summary>
      static MeshedPlateVisuals()
      {
         BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
      }

      /// <summary>
      /// Static mesh sizes need to be updated based on PixelSize and changes in preferences.
      /// </summary>
      public static void UpdateStaticObjects()
      {
         // Sizes and colours are read first because the brushes and arrow meshes below are built
         // from them.
         supportSize = GraphicSizes.MeshSupportSize;
         supportArrowPixelLineThickness = GraphicSizes.MeshSupportThickness;

         meshColor = ProgramColors.MeshedPlateColorPreference.ColorValue.ToMediaColor();
         meshSupportColor = ProgramColors.MeshedSupportColorPreference.ColorValue.ToMediaColor();
         meshPreferences = new PreferenceData(2, new SolidColorBrush(meshColor), new SolidColorBrush(meshColor), meshOpacity);
         
         supportPreferences = new PreferenceData(2,
            new SolidColorBrush(meshSupportColor), 
            new SolidColorBrush(meshSupportColor), 1);
         XSupportArrow = BottomArrow(
            new Vector3D(1, 0, 0),
             supportSize,
             supportArrowPixelLineThickness/2);
         // Frozen so that one shared mesh can be read by every instance and from other threads;
         // CreateMeshGeometry only copies from these.
         XSupportArrow.Freeze();

         YSupportArrow = BottomArrow(
            new Vector3D(0, 1, 0),
            supportSize,
             supportArrowPixelLineThickness/2);
         YSupportArrow.Freeze();

         ZSupportArrow = BottomArrow(
            new Vector3D(0, 0, 1),
            supportSize,
             supportArrowPixelLineThickness/2);
         ZSupportArrow.Freeze();

         // Arc arrows are the meshes CreateMeshGeometry adds for the RX, RY and RZ flags, one per
         // axis like the straight arrows.
         XSupportArcArrow = ArcArrow(new Vector3D(1, 0, 0),
             supportSize,
             supportArrowPixelLineThickness/2,
            false, Math.PI / 2);
         XSupportArcArrow.Freeze();

         YSupportArcArrow = ArcArrow(new Vector3D(0, 1, 0),
            supportSize,
                                     supportArrowPixelLineThickness/2,
            false, Math.PI / 2);
         YSupportArcArrow.Freeze();

         ZSupportArcArrow = ArcArrow(new Vector3D(0, 0, 1),
             supportSize,
             supportArrowPixelLineThickness/2,
            false, Math.PI / 2);
         ZSupportArcArrow.Freeze();
      }

      /// <summary>
      /// Builds the shared objects lazily, the first time any instance initializes.
      /// </summary>
      protected override void InitializeClass()
      {
         if (XSupportArrow is null)
            UpdateStaticObjects();
      }

      protected override PreferenceData Preferences
      {
         get
         {
            // Repeats the lazy build so meshPreferences is populated even if this is read before
            // InitializeClass.
            if (XSupportArrow is null)
               UpdateStaticObjects();
            return meshPreferences;
         }
      }
      public MeshedPlateVisuals(GraphicObjectLayer layer) : base(null, VisualObjectType.MODEL_OBJECT, layer)
      {
         mHomeID = Thread.CurrentThread.ManagedThreadId;
      }

      public override bool CanHaveFlyBy => false;
      /// <summary>
      /// Interface has keep at least 2 visible areas visible. This overrides that.
      /// </summary>
      public override bool FilterVisible => true;

      /// <summary>
      /// Visible areas feed the element filter in DoDrawingWork, so any filter change needs a full
      /// rebuild.
      /// </summary>
      public override void UpdateFilterVisibility()
      {
         DrawMeshedAndSlab();
      }
      

      public void DrawMeshedAndSlab()
      {  // produces visualization of the meshed plates model
         AssertMainThread(); 
         CreateMeshedPlates();
      }

      /// <summary>
      /// Runs synchronously up to the await and then returns to its caller; every exception from
      /// the task is caught below, so none escapes this async void.
      /// </summary>
      async void CreateMeshedPlates()
      {
         AssertMainThread(); // can only be called from main thread
         // A build is already running: cancel it and flag a restart, and the running call
         // re-enters this method when its task ends.
         if (mCancelSource is not null)
         {
            mNeedsToRestart = true;
            Stop();
            return;
         }

         if (!ProjectHasMesh )
         {
            DeleteMeshVisuals();
            return;
         }

         // 1) set up the task, including cancel source
         mCancelSource = new CancellationTokenSource();
         CancellationToken cancelToken = mCancelSource.Token;

         // must move the mesh and supports to the drawing thread - they will use this version
         MeshData mesh = CB.Controller.Project!.Mesh;
         // The background task reads these elements while the main thread keeps going, so an
         // unfrozen mesh is refused with an exception.
         if (!mesh.BasicMesh.IsFrozen)
            throw new IXRARIXException("Hey Project: Mesh should be frozen before moving to drawing thread");
         // 2) add the layer that will represent this
         AddIfNotInLayer();
         // extract stuff not on main thread
         double currentPixelSize = BaseGraphics.PixelSize;
         IReadOnlyList<MeshElement> elements = mesh.BasicMesh.Elements;
         List<Polygon3D> visibleAreas = CB.Controller.Project.Areas
               .Where(a => ModelFilter.Filter.Visible(a))
               .Select(a => new Polygon3D(a.OutsideBoundary))
               .ToList();


         //drawing thread
         Task<DrawingResults> task = null;

         // The token is also given to Task.Run, so a cancel before the task starts ends it without
         // running DoDrawingWork.
         task = Task.Run(() => DoDrawingWork(
            ref cancelToken,
            elements,
            visibleAreas,
            currentPixelSize, 1),
            cancelToken);
         // Emptied first so a failed or cancelled task leaves no stale geometry behind.
         mResults = new DrawingResults();

         try
         {
            // 3) run the task 
            mResults = await  task;
         }
         catch (OperationCanceledException)
         {
            // ignored
         }
         catch (Exception)
         {
            // mResults stays empty after a failure, so UpdateContent shows no mesh.
            Log.Error("Meshing drawing task threw an exception and failed");
         }

         AssertMainThread(); // should still be main thread
         // check for canceling, must be done on main thread
         if (mCancelSource?.IsCancellationRequested == true && !mNeedsToRestart)
         {
            DeleteMeshVisuals();
            mCancelSource = null;
            return; // stop
         }
         // task is done
         mCancelSource = null; // service is not running anymore
         if (mNeedsToRestart)
         {
            mNeedsToRestart = false;
            // The new run reads the project and filter as they are now, picking up whatever
            // changed during the cancelled run.
            CreateMeshedPlates();
            return;
         }

         UpdateContent();
      } // end task

      void UpdateContent()
      {
         // Rebuilds the view from mResults alone; a geometry with fewer than three positions
         // cannot form a triangle and is skipped.
         lineViewVisuals.Children.Clear();
         if (mResults.meshedPlates is not null && mResults.meshedPlates.Positions.Count > 2)
         {
            GeometryModel3D meshModel = new GeometryModel3D();
            meshModel.Geometry = mResults.meshedPlates;
            meshModel.Material = new DiffuseMaterial(meshPreferences.NormalBrush); // turn drawing on on main thread
            lineViewVisuals.Children.Add(meshModel);
         }

         if (mResults.supports is not null && mResults.supports.Positions.Count > 2)
         {
            GeometryModel3D supportModel = new GeometryModel3D();
            supportModel.Geometry = mResults.supports;
            supportModel.Material = new DiffuseMaterial(supportPreferences.NormalBrush);
            lineViewVisuals.Children.Add(supportModel);
         }

         // The picture view shares the same group, so both quality modes show this content.
         pictureViewVisuals = lineViewVisuals;
         Content = lineViewVisuals;
         SetMaterial(false);
      }

      /// <summary>
      /// Stop only signals; the running CreateMeshedPlates sees the cancel, deletes the visuals
      /// again and clears mCancelSource.
      /// </summary>
      public void DeleteMesh()
      {
         Stop();
         DeleteMeshVisuals();
      }

      /// <summary>
      /// The null-forgiving Project access is reached only after IsProjectOpen is true.
      /// </summary>
      private bool ProjectHasMesh => CB.Controller.IsProjectOpen && CB.Controller.Project!.Mesh != null;

      void DeleteMeshVisuals()
      {
         // Puts an empty placeholder model with the current Material into the group for the active
         // quality mode.
         if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
         {
            pictureViewObject = new GeometryModel3D();
            pictureViewObject.Material = Material;
            pictureViewVisuals.Children.Clear();
            pictureViewVisuals.Children.Add(pictureViewObject);
         }
         else
         {
            lineViewPlane = new GeometryModel3D();
            lineViewPlane.Material = Material;
            lineViewVisuals.Children.Clear();
            lineViewVisuals.Children.Add(lineViewPlane);
         }

         Content = new Model3DGroup();

         mResults = new DrawingResults();
      }

      /// <summary>
      /// Static, so it works only on its arguments. An element is kept whole if any corner lies in
      /// any visible area: a quad with one corner inside is drawn in full, one with none is
      /// skipped, and an empty filter draws nothing.
      /// </summary>
      static DrawingResults DoDrawingWork(
         ref CancellationToken cancelToken,
         IEnumerable<MeshElement> mesh,
         IEnumerable<IPolygon3D> filter,
         double currentPixelSize, double lineWeight)
      {
         // this is the work that MUST NOT BE CALLED on the Ab3dView rendering thread. ONLY for use on drawing 
         //	thread as a task

         MeshGeometry3D combinedMeshTriangles = new MeshGeometry3D();

         // create 3d mesh triangles
         foreach (MeshElement element in mesh)
         {
            // Checked per element; the OperationCanceledException thrown here is caught by
            // CreateMeshedPlates.
            cancelToken.ThrowIfCancellationRequested(); // will throw exception
            List<MeshNode> nodes = element.CornerPoints.ToList();
            IPoint3D? fourthpoint = null;
            if (nodes.Count > 3)
               fourthpoint = nodes[3];
            if (nodes.Any(n => filter.Any(f => f.IsPointContained(n))))
               MergeMeshGeometries(CreatePlate(nodes[0], nodes[1], nodes[2], fourthpoint,
                  lineWeight, currentPixelSize, nodes.Count == 3), ref combinedMeshTriangles);
         }

         MeshGeometry3D supportArrows = new MeshGeometry3D();

         // WPF freezables created on this thread must be frozen before the main thread may use
         // them.
         combinedMeshTriangles.Freeze();
         supportArrows.Freeze();
			
         return new DrawingResults
         {
            meshedPlates = combinedMeshTriangles,
            supports = supportArrows
         };
      }

      /// <summary>
      /// isTri uses only the first three nodes; otherwise n4 must be set, which DoDrawingWork
      /// guarantees because it passes the fourth node whenever there are more than three.
      /// </summary>
      private static MeshGeometry3D CreatePlate(
         IPoint3D n1, IPoint3D n2, IPoint3D n3, IPoint3D? n4,
         double pixelCount,
         double currentPixelSize,
         bool isTri)
      {  // create a model visual 3d 
         // of the plate drawn to scale
         List<Point3D> points = new List<Point3D>();
         points.Add(new Point3D(n1.X, n1.Y, n1.Z));
         points.Add(new Point3D(n2.X, n2.Y, n2.Z));
         points.Add(new Point3D(n3.X, n3.Y, n3.Z));
         if (!isTri)
            points.Add(new Point3D(n4!.X, n4.Y, n4.Z));
         // The second argument is lineWeight times pixel size, e.g. 1 × 0.02 = 0.02 model units.
         return Polygon(points, pixelCount * currentPixelSize);

      }

      /// <summary>
      /// Only requests the cancel; mCancelSource is cleared by the awaiting CreateMeshedPlates, not
      /// here.
      /// </summary>
      private void Stop()
      {  // used to stop the meshing task
         AssertMainThread(); // it is expected that the Stop will be called from the main thread
         mCancelSource?.Cancel();
      }

      void AssertMainThread()
      {
         if (Thread.CurrentThread.ManagedThreadId != mHomeID)
            throw new IXRARIXException("Only the main thread may call this function");
      }

      /// <summary>
      /// Redisplays the stored results without recomputing the mesh.
      /// </summary>
      protected override void RefreshGeometry()
      {
         UpdateContent();

         base.RefreshGeometry();
      }

      /// <summary>
      /// Same as RefreshGeometry: the existing results are reapplied before the base transform
      /// update.
      /// </summary>
      protected override void SetTransformation(ETGraphicChangeType type)
      {
         UpdateContent();
         base.SetTransformation(type);
      }

      /// <summary>
      /// Merges one shared mesh per set flag, then scales and moves the copy. For DX|RZ with scale
      /// 2 and centre (10,5,0), a point (1,0,0) becomes (12,5,0). The shared arrows must already be
      /// built.
      /// </summary>
      static MeshGeometry3D CreateMeshGeometry(SupportDOFs state, Point3D center, double scale)
      {  // create an object to display next to node
         MeshGeometry3D arrows = new MeshGeometry3D();
         if (state.HasFlag(SupportDOFs.DX))
            MergeMeshGeometries(XSupportArrow!, ref arrows);
         if (state.HasFlag(SupportDOFs.DY))
            MergeMeshGeometries(YSupportArrow!, ref arrows);
         if (state.HasFlag(SupportDOFs.DZ))
            MergeMeshGeometries(ZSupportArrow!, ref arrows);

         if (state.HasFlag(SupportDOFs.RX))
            MergeMeshGeometries(XSupportArcArrow!, ref arrows);
         if (state.HasFlag(SupportDOFs.RY))
            MergeMeshGeometries(YSupportArcArrow!, ref arrows);
         if (state.HasFlag(SupportDOFs.RZ))
            MergeMeshGeometries(ZSupportArcArrow!, ref arrows);

         // change size and spot
         Point3DCollection pointCollection = new Point3DCollection();
         foreach (Point3D p in arrows.Positions)
         {
            Point3D p2 = new Point3D(p.X * scale + center.X, p.Y * scale + center.Y, p.Z * scale + center.Z);
            // or these could be done as a transform of entire object
            pointCollection.Add(p2);
         }

         // Only positions are replaced, in the same order, so the triangle indices from merging
         // still match.
         arrows.Positions = pointCollection;
         return arrows;
      }
   }
}
