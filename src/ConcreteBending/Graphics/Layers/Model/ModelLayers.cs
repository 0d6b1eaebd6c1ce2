/*
 * Root model layer with no parent: it builds the child layers for areas, meshed plates, beams,
 * supports, load points and column lines, then installs factory hooks so that each model object
 * puts its visual into the matching layer. Load visuals go into one ServiceCaseLayer per load
 * case. These layers are cached in mServiceCaseLayers, attached through AddChildLayer into
 * mAllChildLayers, and copied into or out of Children by UpdateVisibilityOfAllLayers according to
 * each layer's Visible flag. Filter changes reach visiblePropertyChanged, which shows a service
 * case or refreshes beam and line-support visuals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Media3D;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Filters;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Data.Load;
using IXRARIX.UI.Graphics;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
	public class ModelLayers : GraphicObjectLayer
	{
		/// <summary>
		/// Parent of both mWallLayer and mPointSupportLayer, so it must be built before them.
		/// </summary>
		readonly SupportLayer mSupportLayer;

		readonly BeamLayer mBeamLayer;
		/// <summary>
		/// Receives a LineSupportVisual for every member whose Source is not Beam.
		/// </summary>
		readonly LineSupportLayer mWallLayer;
		readonly AreaLayer mAreaLayer;
		readonly PointSupportLayer mPointSupportLayer;
		readonly LoadPointLayer mLoadPointLayer;
		readonly ColumnLineLayer mColumnLineLayer;
		public readonly GraphicObjectLayer MeshPlatesGroup;

		/// <summary>
		/// Cache of every ServiceCaseLayer built here; RemoveLoadCase leaves it untouched, so a
		/// layer for a removed case ID is reused if that ID is shown again.
		/// </summary>
		List<ServiceCaseLayer> mServiceCaseLayers;

		readonly MeshedPlateVisuals mMeshVisuals;

		/// <summary>
		/// Public hook that callers invoke to refresh column line visuals; it is set to
		/// updateColumnLines.
		/// </summary>
		public Action DrawColumnLines;

		public ModelLayers()
			: base("Model Layers", ModelFilter.Filter, "true", null)
		{
			mServiceCaseLayers = new List<ServiceCaseLayer>();
			mAreaLayer = new AreaLayer(this, ModelFilter.Filter);
			MeshPlatesGroup = new GraphicObjectLayer("Meshed Plates", ModelFilter.Filter, "ShowMeshedPlates", this);
			mMeshVisuals = new MeshedPlateVisuals(MeshPlatesGroup);
			mBeamLayer = new BeamLayer(this, ModelFilter.Filter);
			mSupportLayer = new SupportLayer(this, ModelFilter.Filter);
			mWallLayer = new LineSupportLayer(mSupportLayer, ModelFilter.Filter);
			mPointSupportLayer = new PointSupportLayer(mSupportLayer, ModelFilter.Filter);
			mLoadPointLayer = new LoadPointLayer(this, ModelFilter.Filter);
			// The column line layer is the only child here that is driven by DesignFilter.Filter
			// rather than ModelFilter.Filter.
			mColumnLineLayer = new ColumnLineLayer(this, DesignFilter.Filter);
			DrawColumnLines = updateColumnLines;

			// Each model object builds its visual through these hooks when it first asks for one.
			Member.GraphicsFactory = generateVisual;
			PointSupport.GraphicsFactory = generateVisual;
			LoadPoint.GraphicsFactory = generateVisual;
			global::IXRARIX.Data.UI.ColumnLines.GraphicsFactory = generateVisual;
			PointLoad.GraphicsFactory = generateVisual;
			MemberLoad.GraphicsFactory = generateVisual;
			AreaLoad.GraphicsFactory = generateVisual;

			// The root shows whatever its filter says; the service case and load settings are
			// followed through visiblePropertyChanged.
			ModelFilter.Filter.PropertyChanged += visiblePropertyChanged;
		}

		/// <summary>
		/// When VisibleServiceCase is null, a "VisibleServiceCase" change skips the first two
		/// branches and reaches the base handler unless that name is in LoadFilters.
		/// </summary>
		protected override void visiblePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "VisibleServiceCase" && ModelFilter.Filter.VisibleServiceCase != null)
			{
				SetServiceCaseLayer(ModelFilter.Filter.VisibleServiceCase);
			}
			else if (ModelFilter.LoadFilters.Contains(e.PropertyName) && ModelFilter.Filter.VisibleServiceCase != null)
			{
				SetServiceCaseLayer(ModelFilter.Filter.VisibleServiceCase);
			}
			else if (e.PropertyName == "ShowBeamShrink")
			{
				// Update rebuilds each BeamVisual in place so the shrink setting takes effect;
				// children of other types are skipped.
				foreach (Visual3D g in mBeamLayer.Children.Where(v => v is BeamVisual))
				{
					((BeamVisual)g).Update();
				}
			}
			else if (e.PropertyName == "ShowLineSupportShrink")
			{
				foreach (Visual3D v in mWallLayer.Children.Where(v => v is LineSupportVisual))
				{
					((LineSupportVisual)v).Update();
				}
			}
			else
				base.visiblePropertyChanged(sender, e);
		}

		public void DrawMeshedPlates()
		{
			mMeshVisuals.DrawMeshedAndSlab();
		}

		public void DeleteMesh()
		{
			if (mMeshVisuals != null)
				mMeshVisuals.DeleteMesh();
		}

		public void DrawMemberDirection()
		{
			mBeamLayer.DrawMemberDirection();
		}

		/// <summary>
		/// Deferred query; it returns an empty sequence when mAllChildLayers is null instead of
		/// throwing.
		/// </summary>
		IEnumerable<ServiceCaseLayer> QueryServiceCaseLayers()
		{
			if (mAllChildLayers == null)
				return Enumerable.Empty<ServiceCaseLayer>();
			return mAllChildLayers.Select(l => l as ServiceCaseLayer).Where(l => l != null);
		}

		/// <param name="sc">Service Case to display</param>
		public void SetServiceCaseLayer(LoadCase sc)
		{
			// Attached layers are searched first; a layer that is missing or shows no visible
			// objects is refetched from the cache or created, attached again, and every load whose
			// Parent is sc has its visual updated.
			var layer = mAllChildLayers.FirstOrDefault(l => l is ServiceCaseLayer && ((ServiceCaseLayer)l).LoadCaseID == sc.ID);
			if (layer == null || layer.VisibleVisualObjects().Count == 0)
			{
				layer = mServiceCaseLayers.FirstOrDefault(lay => lay.LoadCaseID == sc.ID);
				if (layer == null)
				{
					layer = new ServiceCaseLayer(sc, this);
					mServiceCaseLayers.Add((ServiceCaseLayer)layer);
				}
				AddChildLayer(layer);
				foreach (var load in CB.Controller.Project.Loads)
				{
					if (sc == load.Parent)
						(load.Visual as CBBaseVisual3D).Update();
				}
			}
			((ServiceCaseLayer)layer).UpdateChildVisibility();
			UpdateVisibilityOfAllLayers();
		}

		/// <summary>
		/// Service cases that already have an attached layer and belong to a strength combination
		/// go into serviceCases; their loads are skipped below, so neither their layers nor their
		/// visuals are touched.
		/// </summary>
		public void SetServiceCasesForDesignView()
		{
			var serviceCases = new List<ServiceCase>();
			foreach (Visual3D l in mAllChildLayers)
			{
				if (l is ServiceCaseLayer)
				{
					var lay = l as ServiceCaseLayer;
					var sc = CB.Controller.Project.ServiceCases.FirstOrDefault(c => c.ID == lay.LoadCaseID);
					if (DrawForDesign(sc))
					{
						serviceCases.Add(sc);
					}
				}
			}


			// Compared by reference, so each parent case is attached at most once per call.
			// Example: with A attached, B unattached and both in strength combinations, only B's
			// loads get a layer and an Update.
			var layersVisible = new List<LoadCase>();
			// add visuals for loads that should be displayed for design view
			foreach (Load load in CB.Controller.Project.Loads)
			{
				if (DrawForDesign(load.Parent as ServiceCase) && !serviceCases.Contains<LoadCase>(load.Parent))
				{
					if (!layersVisible.Any(lay => lay == load.Parent))
					{
						layersVisible.Add(load.Parent);
						var layer = mServiceCaseLayers.FirstOrDefault(lay => lay.LoadCaseID == load.Parent.ID);
						if (layer == null)
						{
							layer = new ServiceCaseLayer(load.Parent, this);
							mServiceCaseLayers.Add(layer);
						}
						if (!mAllChildLayers.Contains(layer))
						{
							AddChildLayer(layer);
						}
					}
					var cbVis = load.Visual as CBBaseVisual3D;
					if (cbVis != null)
						cbVis.Update();
				}
			}
			UpdateVisibilityOfAllLayers();
		}

		/// <summary>
		/// True only for a non-null case included in at least one factored combination of type
		/// Strength; a load whose Parent is not a ServiceCase casts to null and yields false.
		/// </summary>
		public static bool DrawForDesign(ServiceCase sc)
		{
			return sc != null && CB.Controller.Project.LoadManager.FactoredCombinations.Any(combo => combo.CombinationType == CombinationType.Strength && combo.ContainsServiceCase(sc));
		}

		/// <summary>
		/// First attached layer matching the filter's VisibleServiceCase, or null; it reads
		/// VisibleServiceCase.ID, so that case must not be null.
		/// </summary>
		ServiceCaseLayer VisibleServiceCaseLayer
		{
			get
			{
				foreach (var l in mAllChildLayers)
				{
					if (l is ServiceCaseLayer)
					{
						var layer = l as ServiceCaseLayer;
						if (layer.LoadCaseID == ModelFilter.Filter.VisibleServiceCase.ID)
						{
							return layer;
						}
					}
				}
				return null;
			}

		}

		/// <summary>
		/// Unlike the design view, Update here runs for every dependent load, including loads whose
		/// case already has an attached layer; only the layer lookup and attach are skipped for
		/// those.
		/// </summary>
		public void SetServiceCasesForResultsView(ResultCase resultCase)
		{
			// A null result case leaves all layers unchanged.
			if (resultCase == null)
				return;

			// collect the service cases the result case depends on that already have a layer
			var serviceCases = new List<ServiceCase>();
			foreach (Visual3D l in mAllChildLayers)
			{
				if (l is ServiceCaseLayer)
				{
					var lay = l as ServiceCaseLayer;
					var sc = CB.Controller.Project.ServiceCases.FirstOrDefault(c => c.ID == lay.LoadCaseID);
					if (sc != null && resultCase.DependsOn(sc))
					{
						serviceCases.Add(sc);
					}
				}
			}

			var layersVisible = new List<LoadCase>();
			// add visuals for loads that should be displayed for results view
			foreach (Load load in CB.Controller.Project.Loads)
			{
				if (resultCase.DependsOn(load.Parent))
				{
					if (!serviceCases.Contains<LoadCase>(load.Parent) && !layersVisible.Any(lay => lay == load.Parent))
					{
						layersVisible.Add(load.Parent);
						var layer = mServiceCaseLayers.FirstOrDefault(lay => lay.LoadCaseID == load.Parent.ID);
						if (layer == null)
						{
							layer = new ServiceCaseLayer(load.Parent, this);
							mServiceCaseLayers.Add(layer);
						}
						if (!mAllChildLayers.Contains(layer))
						{
							AddChildLayer(layer);
						}
					}
					var cbVis = load.Visual as CBBaseVisual3D;
					if (cbVis != null)
						cbVis.Update();
				}
			}
			UpdateVisibilityOfAllLayers();
		}

		/// <summary>
		/// Makes Children agree with each service case layer's Visible flag; UpdateMaterials runs
		/// only on a layer that has just been added, not on one already shown.
		/// </summary>
		void UpdateVisibilityOfAllLayers()
		{
			foreach (var l in mAllChildLayers)
			{
				if (l is ServiceCaseLayer)
				{
					var layer = l as ServiceCaseLayer;
					if (layer.Visible && !Children.Contains(layer))
					{
						Children.Add(layer);
						layer.UpdateMaterials();
					}
					else if (!layer.Visible && Children.Contains(layer))
					{
						Children.Remove(layer);
					}
				}
			}
		}

		/// <summary>
		/// Source Beam gives a BeamVisual in the beam layer; any other source gives a
		/// LineSupportVisual in the wall layer.
		/// </summary>
		public CBBaseVisual3D GetMemberVisual(Member m)
		{
			if (m.Source == MemberSource.Beam)
				return new BeamVisual(m, BaseVisual3D.VisualObjectType.MODEL_OBJECT, mBeamLayer);
			else
				return new LineSupportVisual(m, BaseVisual3D.VisualObjectType.MODEL_OBJECT, mWallLayer);
		}

		/// <summary>
		/// ToList snapshots the matches before Children is changed; after that, the layers are
		/// dropped from mAllChildLayers but stay in mServiceCaseLayers.
		/// </summary>
		public void RemoveLoadCase(LoadCase loadCase)
		{
			foreach (var shown in mAllChildLayers.OfType<ServiceCaseLayer>().Where(l => l.LoadCaseID == loadCase.ID).ToList())
				Children.Remove(shown);
			mAllChildLayers.RemoveAll(child => child is ServiceCaseLayer && ((ServiceCaseLayer)child).LoadCaseID == loadCase.ID);
		}


		/// <summary>
		/// Returns the load's sublayer from its parent case's layer; if that case has no attached
		/// layer, the cached layer or a new one is attached first, but it is not put into Children
		/// here.
		/// </summary>
		public GraphicObjectLayer GetServiceCaseLayer(Load p)
		{
			var loadlayer = (ServiceCaseLayer)mAllChildLayers.FirstOrDefault(lay => lay is ServiceCaseLayer && ((ServiceCaseLayer)lay).LoadCaseID == p.Parent.ID);
			if (loadlayer != null)
			{
				return loadlayer.GetLoadLayer(p);
			}
			loadlayer = mServiceCaseLayers.FirstOrDefault(lay => lay.LoadCaseID == p.Parent.ID);
			if (loadlayer == null)
			{
				loadlayer = new ServiceCaseLayer(p.Parent, this);
				mServiceCaseLayers.Add(loadlayer);
			}
			AddChildLayer(loadlayer);
			return loadlayer.GetLoadLayer(p);
		}


		/// <summary>
		/// Factory hook for members: the visual type and layer come from GetMemberVisual.
		/// </summary>
		void generateVisual(Member m)
		{
			m.SetVisual(GetMemberVisual(m));
		}

		void generateVisual(PointSupport c)
		{
			c.SetVisual(new PointSupportVisual(c, BaseVisual3D.VisualObjectType.MODEL_OBJECT, mPointSupportLayer));
		}

		void generateVisual(LoadPoint c)
		{
			c.SetVisual(new LoadPointVisual(c, BaseVisual3D.VisualObjectType.MODEL_OBJECT, mLoadPointLayer));
		}

		void generateVisual(global::IXRARIX.Data.UI.ColumnLines cl)
		{
			cl.SetVisual(new ColumnLineVisual(cl, BaseVisual3D.VisualObjectType.MODEL_OBJECT, mColumnLineLayer));
		}

		/// <summary>
		/// Load factories resolve their layer through GetServiceCaseLayer, so the first load of a
		/// case can create and attach that case's layer.
		/// </summary>
		void generateVisual(PointLoad nl)
		{
			nl.SetVisual(new LoadPointLoadVisual(nl, GetServiceCaseLayer(nl)));
		}

		void generateVisual(MemberLoad ml)
		{
			ml.SetVisual(new MemberLoadVisual(ml, GetServiceCaseLayer(ml)));
		}

		void generateVisual(AreaLoad nl)
		{
			nl.SetVisual(new AreaLoadVisual(nl, GetServiceCaseLayer(nl)));
		}

		/// <summary>
		/// Runs only when the project's ColumnLines already has a visual; only the visible objects
		/// in the column line layer are updated.
		/// </summary>
		void updateColumnLines()
		{
			if (null != CB.Controller.Project.ColumnLines.Visual)
			{
				foreach (CBBaseVisual3D vis in mColumnLineLayer.VisibleVisualObjects())
					vis.Update();
			}
		}
	}
}
