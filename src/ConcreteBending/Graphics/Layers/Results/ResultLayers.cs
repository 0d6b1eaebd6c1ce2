/*
 * Draws structural analysis results as WPF 3D visuals and keeps them in step with the shared
 * result filter and three color contour bars. Results create their visuals lazily through static
 * factory hooks set in the constructor. Each visual is cached by a model name and parented to one
 * of several child layers. Filter changes flow through visiblePropertyChanged into the
 * Update*Diagrams methods, which pick a case-wide extreme range for the chosen result type and
 * pass it to a color bar. The bars' brush-changed events then reach the slider handlers, which
 * turn each visual's values into texture coordinates normalized to the bar's range.
 * SetResultCaseLayer must run first, since most update paths return early while no result case is
 * set.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Linq;
using System.Windows;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Controls;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Filters;
using static IXRARIX.ConcreteBending.Filters.ResultFilter;
using IXRARIX.ConcreteBending.Management;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Results
{
	/// <summary>
	/// Parent of six child layers, one per kind of result visual, each built against
	/// ResultFilter.Filter with its own property name such as ShowBeams or the constant "true".
	/// </summary>
	public class ResultLayers : GraphicObjectLayer
	{
        #region ResultFields

        /// <summary>
        /// The constructor subscribes to these bars' brush-changed events, and the diagram updates
        /// drive their SetData, banding and Visibility.
        /// </summary>
        public ColorContourBar mBeamColorBar;
		public VerticalColorContourBar mPlateColorBar;
		public ColorContourBar mPointSupportColorBar;

		/// <summary>
		/// The handlers are kept in fields so the same delegate instances that were subscribed stay
		/// reachable for the life of the layer.
		/// </summary>
		private LinearGradientBrushChangedEventHandler mBeamBrushHandler;
		private LinearGradientBrushChangedEventHandler mPlateBrushHandler;
		private LinearGradientBrushChangedEventHandler mPointSupportBrushHandler;

		/// <summary>
		/// These child layers are created once in the constructor. The Make* methods parent new
		/// visuals to them, and the update loops walk their Children.
		/// </summary>
		private readonly GraphicObjectLayer mNodalResultLayer;
		private readonly GraphicObjectLayer mMeshedNodalResultLayer;
		private readonly GraphicObjectLayer mBeamResultLayer;
		private readonly GraphicObjectLayer mMeshedPlateResultLayer;
		private readonly GraphicObjectLayer mPointSupportResultLayer;
		private readonly GraphicObjectLayer mLineSupportResultLayer;

		/// <summary>
		/// Null until SetResultCaseLayer runs and again after ClearLayers. Most update paths return
		/// early while it is null.
		/// </summary>
		private ResultCase mResultCase = null;
		/// <summary>
		/// Returned by DisplacementAmplificationFactor. CalculateDisplacementAmplification yields 0
		/// when the displaced shape is off or cannot be scaled.
		/// </summary>
		private double mDisplacementAmplification = 0;
		/// <summary>
		/// These hold the effective filter factor and the case name from the last recalculation.
		/// DisplacementAmplificationFactor compares against them so result geometry is not rebuilt
		/// when neither has changed.
		/// </summary>
		private double mLastFilterDisplacementAmplification = 0;
		private string mLastDisplacementAmplificationCase = null;
		/// <summary>
		/// These caches are keyed by model object name, or by member or point support name. A later
		/// result with the same name reuses the existing visual instead of getting a new one.
		/// </summary>
		private Dictionary<string, LineSupportResultVisual> mWallResultVisuals;
		private Dictionary<string, BeamResultVisual> mBeamResultVisuals;
		private Dictionary<string, PlateResultVisual> mPlateResultVisuals;
		private Dictionary<string, PointSupportResultVisual> mPointSupportResultVisuals;

		/// <summary>
		/// SetBeamResultBounds sets this flag. The next beam brush change then recomputes textures
		/// and extreme labels instead of only swapping the brush, and clears the flag.
		/// </summary>
		private bool mNeedColorTextureValues;
		#endregion ResultFields

		/// <summary>
		/// The side bar stays with the view; the beam, plate and point support bars drive the
		/// result textures.
		/// </summary>
		public ResultLayers(ColorContourBar beamColorBar, VerticalColorContourBar plateColorBar, VerticalColorContourBar sideColorBar, ColorContourBar pointSupportColorBar)
			: base("Result Layers", ResultFilter.Filter, "true", null)
		{
			mBeamColorBar = beamColorBar;
			mPlateColorBar = plateColorBar;
			mPointSupportColorBar = pointSupportColorBar;

			mNodalResultLayer = new GraphicObjectLayer("Nodal Results", ResultFilter.Filter, "true", this);
			mMeshedNodalResultLayer = new GraphicObjectLayer("Meshed Nodal Results", ResultFilter.Filter, "true", this);
			mBeamResultLayer = new GraphicObjectLayer("Beam Results", ResultFilter.Filter, "ShowBeams", this);
			mMeshedPlateResultLayer = new GraphicObjectLayer("Plate Results", ResultFilter.Filter, "ShowSlab", this);
			mPointSupportResultLayer = new GraphicObjectLayer("Point Support Results", ResultFilter.Filter, "ShowPointSupports", this);
			mLineSupportResultLayer = new GraphicObjectLayer("Line Support Results", ResultFilter.Filter, "ShowLineSupports", this);

			mWallResultVisuals = new Dictionary<string, LineSupportResultVisual>();
			mBeamResultVisuals = new Dictionary<string, BeamResultVisual>();
			mPlateResultVisuals = new Dictionary<string, PlateResultVisual>();
			mPointSupportResultVisuals = new Dictionary<string, PointSupportResultVisual>();

			// The plate bar is a VerticalColorContourBar, so it is hooked through
			// VerticalLinearGradientBrushChanged rather than LinearGradientBrushChanged.
			mBeamBrushHandler = new LinearGradientBrushChangedEventHandler(BeamRangeSliderChanged);
			mBeamColorBar.LinearGradientBrushChanged += mBeamBrushHandler;
			mPlateBrushHandler = new LinearGradientBrushChangedEventHandler(PlateRangeSliderChanged);
			mPlateColorBar.VerticalLinearGradientBrushChanged += mPlateBrushHandler;
			mPointSupportBrushHandler = new LinearGradientBrushChangedEventHandler(PointSupportRangeSliderChanged);
			mPointSupportColorBar.LinearGradientBrushChanged += mPointSupportBrushHandler;

			// Each result builds its visual through these hooks when it first asks for one.
			LineSupportResult.GraphicsFactory = AssignWallResultVisual;
			// These hooks are static members. The factories of the most recently constructed
			// instance are therefore the ones every result calls.
			MemberResult.GraphicsFactory = AssignMemberResultVisual;
			PointSupportResult.GraphicsFactory = AssignPointSupportResultVisual;
			PlateResult.GraphicsFactory = AssignPlateResultVisual;

			ResultFilter.Filter.PropertyChanged += visiblePropertyChanged;
		}
		#region VisibleProperty Changed
		/// <summary>
		/// Routes a filter property change. Case switches, displacement settings and legend toggles
		/// are handled here. Any other name goes to Filter_PropertyChanged once a case is loaded,
		/// and to the base layer before that.
		/// </summary>
		protected override void visiblePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "VisibleResultCase")
			{
				this.SetResultCaseLayer(ResultFilter.Filter.VisibleResultCase);
			}
			else if (e.PropertyName == "DisplacementFactor" || e.PropertyName == "ShowDisplaced")
			{
				// DisplacementAmplificationFactor reads mResultCase.FullName, so displacement
				// changes are ignored until a case is loaded.
				if (mResultCase != null)
				{
					if (ResultFilter.Filter.ShowDisplaced)
						this.DisplacementAmplificationFactor = ResultFilter.Filter.DisplacementFactor;
					else
						this.DisplacementAmplificationFactor = 0;
				}
			}
			else if (e.PropertyName == "BeamResultLegend")
			{
				UpdateBeamLegends();
			}
			else if (e.PropertyName == "SlabResultLegend")
			{
				UpdatePlateLegends();
			}
			else if (mResultCase != null)
			{
				this.Filter_PropertyChanged(sender, e);
			}
			else
			{
				base.visiblePropertyChanged(sender, e);
			}
		}
		#endregion

		#region Layer (Visual Object) Management

		/// <summary>
		/// The plate bar is visible only when the slab legend option is on and
		/// NeedsVerticalContourBar holds. Hidden, unlike Collapsed, keeps the bar's layout space.
		/// </summary>
		private void UpdatePlateLegends()
		{
			if (this.NeedsVerticalContourBar)
				mPlateColorBar.Visibility = ResultFilter.Filter.SlabResultLegend ? Visibility.Visible : Visibility.Hidden;
			else
				mPlateColorBar.Visibility = Visibility.Hidden;
		}
		private void UpdateBeamLegends()
		{
			if (this.NeedsHorizontalContourBar)
				mBeamColorBar.Visibility = ResultFilter.Filter.BeamResultLegend ? Visibility.Visible : Visibility.Hidden;
			else
				mBeamColorBar.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Visuals are cached by name, so a visual built for the previous case still holds that
		/// case's result. The loop hands such visuals the matching result of the new case through
		/// UpdateResult. A null case, or the case already shown, is ignored.
		/// </summary>
		public void SetResultCaseLayer(ResultCase rc)
		{
			if (rc == null) return;
			if (mResultCase == rc) return;
			mResultCase = rc;
			foreach (Result r in mResultCase.Results)
			{
				CBBaseVisual3D vis = r.Visual as CBBaseVisual3D;
				if (vis != null && vis.DataObject != r)
					vis.UpdateResult(r);
			}
			// Assigning runs the amplification check. The stored case name normally differs from
			// the new case's FullName, so geometry is rebuilt even when the factor has not
			// changed.
			if (ResultFilter.Filter.ShowDisplaced)
				this.DisplacementAmplificationFactor = ResultFilter.Filter.DisplacementFactor;
			else
				this.DisplacementAmplificationFactor = 0;
			UpdateAllLegendsAndDiagrams();
		}
		public void UpdateAllLegendsAndDiagrams()
		{
			if (mResultCase == null)
				return;
			UpdateBeamDiagrams();
			UpdatePlateDiagrams();
			UpdatePointSupportDiagrams();
		}
		/// <summary>
		/// Returns the cached visual for the model object's name, or creates one on the line
		/// support layer and caches it. A second result with the same name gets the first result's
		/// visual.
		/// </summary>
		private LineSupportResultVisual MakeWallResultVisual(LineSupportResult nr)
		{
			LineSupportResultVisual vis = null;
			if (nr.ModelObject is LineSupport)
			{
				if (mWallResultVisuals.ContainsKey(nr.ModelObject.Name))
					vis = mWallResultVisuals[nr.ModelObject.Name];
				else
				{
					vis = new LineSupportResultVisual(nr, this.mLineSupportResultLayer);
					mWallResultVisuals.Add(nr.ModelObject.Name, vis);
				}
			}
			else
			{
				if (mWallResultVisuals.ContainsKey(nr.ModelObject.Name))
					vis = mWallResultVisuals[nr.ModelObject.Name];
				else
				{
					vis = new LineSupportResultVisual(nr, this.mLineSupportResultLayer);
					mWallResultVisuals.Add(nr.ModelObject.Name, vis);
				}
			}
			return vis;
		}
		/// <summary>
		/// Keyed by MemberName rather than by model object, so results of different cases for the
		/// same member share one visual.
		/// </summary>
		private BeamResultVisual MakeMemberResultVisual(MemberResult nr)
		{
			BeamResultVisual vis = null;

			if (mBeamResultVisuals.ContainsKey(nr.MemberName))
				vis = mBeamResultVisuals[nr.MemberName];
			else
			{
				vis = new BeamResultVisual(nr, this.mBeamResultLayer);
				mBeamResultVisuals.Add(nr.MemberName, vis);
			}
			return vis;
		}
		/// <summary>
		/// Only results whose model object is a MeshedPlate get a visual. For any other model
		/// object this returns null, and SetVisual receives null.
		/// </summary>
		private PlateResultVisual MakePlateResultVisual(PlateResult nr)
		{
			PlateResultVisual vis = null;
			if (nr.ModelObject is MeshedPlate)
			{
				if (mPlateResultVisuals.ContainsKey(nr.ModelObject.Name))
					vis = mPlateResultVisuals[nr.ModelObject.Name];
				else
				{
					vis = new PlateResultVisual(nr, this.mMeshedPlateResultLayer);
					mPlateResultVisuals.Add(nr.ModelObject.Name, vis);

				}
			}
			return vis;
		}
		/// <summary>
		/// Keyed by PointSupportName, and new visuals go on the point support layer.
		/// </summary>
		private PointSupportResultVisual MakePointSupportResultVisual(PointSupportResult nr)
		{
			PointSupportResultVisual vis = null;
			if (mPointSupportResultVisuals.ContainsKey(nr.PointSupportName))
				vis = mPointSupportResultVisuals[nr.PointSupportName];
			else
			{
				vis = new PointSupportResultVisual(nr, this.mPointSupportResultLayer);
				mPointSupportResultVisuals.Add(nr.PointSupportName, vis);
			}
			return vis;
		}
		/// <summary>
		/// Returns the layer to the no-case state. Zeroing the tracking fields makes the next
		/// SetResultCaseLayer force a fresh amplification and geometry rebuild.
		/// </summary>
		public void ClearLayers()
		{
			this.RemoveAllVisuals();
			this.ClearVisuals();
			mResultCase = null;
			mLastFilterDisplacementAmplification = 0;
			mLastDisplacementAmplificationCase = null;
		}
		/// <summary>
		/// Drops only the name caches, so the next factory call for any name builds a new visual.
		/// </summary>
		public void ClearVisuals()
		{
			mWallResultVisuals.Clear();
			mBeamResultVisuals.Clear();
			mPlateResultVisuals.Clear();
			mPointSupportResultVisuals.Clear();

		}
		#endregion
		#region Filtered Visuals
		/// <summary>
		/// The getter returns the cached amplification. The setter recomputes through
		/// CalculateDisplacementAmplification and rebuilds all RESULT_OBJECT geometry only when
		/// something differs from the last recalculation. That is either the filter's effective
		/// factor (0 when ShowDisplaced is off) or the case name. It needs mResultCase to be
		/// non-null, and both callers check this.
		/// </summary>
		public double DisplacementAmplificationFactor
		{
			get { return mDisplacementAmplification; }
			set
			{
				double checkLastFilterDisplacementAmplification = ResultFilter.Filter.DisplacementFactor;

				if (!ResultFilter.Filter.ShowDisplaced)
					checkLastFilterDisplacementAmplification = 0;

				if (mLastFilterDisplacementAmplification != checkLastFilterDisplacementAmplification ||
					mLastDisplacementAmplificationCase != mResultCase.FullName)
				{
					mDisplacementAmplification = CalculateDisplacementAmplification();
					BaseVisual3D.CreateVisualGeometry(BaseVisual3D.VisualObjectType.RESULT_OBJECT);
					mLastFilterDisplacementAmplification = checkLastFilterDisplacementAmplification;
					mLastDisplacementAmplificationCase = mResultCase.FullName;
				}
			}
		}
		/// <summary>
		/// This is used to override the normal displacement calculation in
		/// the contour analysis dialog.
		/// </summary>
		/// <param name="factor"></param>
		public void OverrideDisplacementAmplification(double factor)
		{
			// Does nothing when the factor is unchanged. The last-filter tracking fields are left
			// alone, so a later filter change with a different factor, or a case switch, replaces
			// the override.
			if (mDisplacementAmplification != factor)
			{
				mDisplacementAmplification = factor;
				BaseVisual3D.CreateVisualGeometry(BaseVisual3D.VisualObjectType.RESULT_OBJECT);
			}
		}
		/// <summary>
		/// True only when beams are shown, the project has at least one beam and a beam result type
		/// is selected. It gates the beam legend.
		/// </summary>
		public bool NeedsHorizontalContourBar
		{
			get
			{
				if (!ResultFilter.Filter.ShowBeams || CB.Controller.Project.Beams.Count() < 1)
					return false;
				if (ResultFilter.Filter.BeamResult == BeamResultType.None)
					return false;
				return true;
			}
		}
		/// <summary>
		/// The slab counterpart of NeedsHorizontalContourBar, checking ShowSlab, at least one area
		/// and a selected slab result type.
		/// </summary>
		public bool NeedsVerticalContourBar
		{
			get
			{
				if (!ResultFilter.Filter.ShowSlab || CB.Controller.Project.Areas.Count() < 1)
					return false;
				if (ResultFilter.Filter.SlabResult == SlabResultType.None)
					return false;
				return true;
			}
		}
		/// <summary>
		/// Maps each filter property name to the refresh it needs, and names outside these groups
		/// are ignored. The beam shrink toggle resets and updates beam visuals, while the slab
		/// shrink toggle only updates plate visuals.
		/// </summary>
		public void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "BeamResult" ||
				e.PropertyName == "ShowBeams" ||
				e.PropertyName == "BeamResultExtremeLabels" ||
				e.PropertyName == "BeamResultLegend" ||
				e.PropertyName == "UseBeamResultColorBands" ||
				e.PropertyName == "BeamResultColorBands")
				UpdateBeamDiagrams();

			else if (e.PropertyName == "SlabResult" ||
				e.PropertyName == "ShowSlab" ||
				e.PropertyName == "SlabResultLegend" ||
				e.PropertyName == "UseSlabResultColorBands" ||
				e.PropertyName == "SlabResultColorBands")

				UpdatePlateDiagrams();
			else if (e.PropertyName == "ShowFxReaction" ||
				e.PropertyName == "ShowFyReaction" ||
				e.PropertyName == "ShowFzReaction" ||
				e.PropertyName == "ShowMxReaction" ||
				e.PropertyName == "ShowMyReaction" ||
				e.PropertyName == "ShowMzReaction" ||
				e.PropertyName == "ShowNodeDisplacements" ||
				e.PropertyName == "ShowNodalReactions")
			{
				ResetNodeResults();
			}

			else if (e.PropertyName == "PointSupportResult" ||
				e.PropertyName == "PointSupportResultDisplay" ||
				e.PropertyName == "ShowPointSupports" ||
				e.PropertyName == "PointSupportResultExtremeLabels" ||
				e.PropertyName == "PointSupportResultLegend" ||
				e.PropertyName == "UsePointSupportResultColorBands" ||
				e.PropertyName == "PointSupportResultColorBands")
				UpdatePointSupportDiagrams();
			else if (e.PropertyName == "ShowBeamShrink")
			{
				foreach (BeamResultVisual v in mBeamResultLayer.Children.Where(r => r is BeamResultVisual))
				{
					v.Reset();
					v.Update();
				}
			}
			else if (e.PropertyName == "ShowSlabShrink")
			{
				foreach (PlateResultVisual v in mMeshedPlateResultLayer.Children)
					v.Update();

			}
		}
		/// <summary>
		/// The legend is updated first so it hides even when the project has no beams. Every beam
		/// brush is then cleared before the method stops for BeamResultType.None. Otherwise it sets
		/// banding, with 0 steps when banding is off, and passes the case-wide range to
		/// SetBeamResultBounds.
		/// </summary>
		private void UpdateBeamDiagrams()
		{
			if (mResultCase == null) return;
			
			UpdateBeamLegends();
			if (CB.Controller.Project.Beams.Count() < 1) return;

			ResetBeamResults();
			if (ResultFilter.Filter.BeamResult == BeamResultType.None)
				return;
			string name = "";
			// The last converter entry whose value matches wins, and name stays empty if none
			// match.
			foreach (KeyValuePair<string, Enum> pair in ResultFilter.mBeamResultConverter)
				if ((BeamResultType)pair.Value == ResultFilter.Filter.BeamResult)
					name = pair.Key;
			// This range is used as is when the selected type has no case in the switch below.
			ResultRange beamRange = new ResultRange(0, ETUnit.MOMENT_UNIT, "test");

			switch (ResultFilter.Filter.BeamResult)
			{
				case BeamResultType.Dz: beamRange = mResultCase.Extremes.BeamDz; 
					break;
				case BeamResultType.Mz: beamRange = mResultCase.Extremes.BeamMz; 
					break;
				case BeamResultType.Vy: beamRange = mResultCase.Extremes.BeamVy; 
					break;
				case BeamResultType.Mx: beamRange = mResultCase.Extremes.BeamMx; 
					break;
			}

			if (ResultFilter.Filter.UseBeamResultColorBands)
				mBeamColorBar.SetColorBandSteps(ResultFilter.Filter.BeamResultColorBands);
			else
				mBeamColorBar.SetColorBandSteps(0);

			SetBeamResultBounds(beamRange.Min, beamRange.Max,
				name, beamRange.Unit);

		}

		/// <summary>
		/// When no plate contour is wanted, this clears the brush on every plate visual and stops.
		/// Otherwise the range comes from the case-wide plate extremes: local displacement for dz,
		/// and global forces for the moment and shear types.
		/// </summary>
		private void UpdatePlateDiagrams()
		{
			if (mResultCase == null) return;

			UpdatePlateLegends();

			if (!NeedsVerticalContourBar)
			{
				foreach (PlateResultVisual v in mMeshedPlateResultLayer.Children)
					v.ReplaceNormalBrush(null);
				return;
			}
			string name = "";
			foreach (KeyValuePair<string, Enum> pair in ResultFilter.mSlabResultConverter)
				if ((SlabResultType)pair.Value == ResultFilter.Filter.SlabResult)
					name = pair.Key;
			ResultRange pRange = new ResultRange(0, ETUnit.MOMENT_UNIT, "test");

			PlateGlobalStressSummary gRange = mResultCase.Extremes.Plates.MiddleGlobal;
			PlateLocalStressSummary lRange = mResultCase.Extremes.Plates.MiddleLocal;
			PlatePrincipalStressSummary pcRange = mResultCase.Extremes.Plates.MiddlePrincipal;

			switch (ResultFilter.Filter.SlabResult)
			{
				case SlabResultType.dz: pRange = mResultCase.Extremes.Plates.LocalDisplacements; 
					break;
				case SlabResultType.MX: pRange = mResultCase.Extremes.Plates.GlobalForces.MomentX; 
					break;
				case SlabResultType.MY: pRange = mResultCase.Extremes.Plates.GlobalForces.MomentY; 
					break;
				case SlabResultType.VX: pRange = mResultCase.Extremes.Plates.GlobalForces.ShearX; 
					break;
				case SlabResultType.VY: pRange = mResultCase.Extremes.Plates.GlobalForces.ShearY; 
					break;
				case SlabResultType.MXY: pRange = mResultCase.Extremes.Plates.GlobalForces.MomentXY; 
					break;
			}

			if (ResultFilter.Filter.UseSlabResultColorBands)
				mPlateColorBar.SetColorBandSteps(ResultFilter.Filter.SlabResultColorBands);
			else
				mPlateColorBar.SetColorBandSteps(0);

			SetPlateResultBounds(pRange.Min, pRange.Max,
				name, pRange.Unit, Colors.Red);
		}
		/// <summary>
		/// Only resets each point support visual's material. No range or color bar data is set
		/// here.
		/// </summary>
		private void UpdatePointSupportDiagrams()
		{
			if (mResultCase == null) return;

			if (CB.Controller.Project.PointSupports.Count() < 1)
				return;

			foreach (PointSupportResultVisual v in mPointSupportResultLayer.Children)
				v.SetMaterial(false);
		}
		#endregion
		#region Utility Functions

		/// <summary>
		/// Refreshes the beam, plate and point support diagrams for the current case, and does
		/// nothing before a case is loaded.
		/// </summary>
		public void UpdateDiagrams()
		{
			if (mResultCase == null) return;
			UpdateBeamDiagrams();
			UpdatePlateDiagrams();
			UpdatePointSupportDiagrams();
		}
		/// <summary>
		/// Scales the largest vertical displacement to the filter factor times a model length. The
		/// largest of Size X, Y and Z is used when the model is nearly flat (Z under 1% of it),
		/// otherwise Size.Z. Example: Size (20, 10, 0.1), factor 0.05 and extreme DZ 0.02 give
		/// 0.1/20 = 0.005, which is below 0.01, so the result is 0.05 × 20 / 0.02 = 50.
		/// </summary>
		private double CalculateDisplacementAmplification()
		{
			double factor = Math.Abs(ResultFilter.Filter.DisplacementFactor);
			if (ResultFilter.Filter.ShowDisplaced &&
				CB.Controller.IsProjectOpen && mResultCase != null && factor > 0)
			{
				// Starting at MaxValue means a near-zero extreme displacement leaves it untouched.
				// The 9.99e9 check below then turns it into 0 rather than dividing by almost
				// nothing.
				double multiple = Double.MaxValue;
				IXRARIX.Core.Geometry.Point3D size = CB.Controller.Project.Size;
				double realModelSize = size.X;
				if (size.Y > realModelSize)
					realModelSize = size.Y;
				if (size.Z > realModelSize)
					realModelSize = size.Z;

				double globalDisplacement = Math.Abs(mResultCase.Extremes.DZ.MostExtreme);
				//prevent divide by 0
				if (globalDisplacement > 0.00000001)
				{
					//check to see whether all the members are concentrated on a
					//small part of the model.
					//If they are, use a different equation to produce the
					//amplification factor.  This is need to prevent setting 
					//extremely high values displaced width.
					if (size.Z / realModelSize < 0.01)
						multiple = Math.Min(multiple,
											 factor * realModelSize / globalDisplacement);
					else
						multiple = Math.Min(multiple,
											 factor * size.Z / globalDisplacement);
				}
				if (multiple >= 9.99e9)
					multiple = 0;
				// The magnitude used Math.Abs of the factor, and the sign is restored here, so a
				// factor of -0.05 in the example gives -50.
				return multiple * Math.Sign(ResultFilter.Filter.DisplacementFactor);
			}
			else
				return 0;
		}
		/// <summary>
		/// Runs before a new range is chosen, so beams keep no brush when the result type is None.
		/// </summary>
		private void ResetBeamResults()
		{
			foreach (BeamResultVisual v in mBeamResultLayer.Children)
				v.ReplaceNormalBrush(null);
		}
		/// <summary>
		/// Called when any reaction or nodal display option changes, and covers both nodal child
		/// layers.
		/// </summary>
		private void ResetNodeResults()
		{

			foreach (LineSupportResultVisual v in mNodalResultLayer.Children)
				v.Update();

			foreach (LineSupportResultVisual v in mMeshedNodalResultLayer.Children)
				v.Update();
		}
		private void ResetPointSupportResults()
		{
			foreach (PointSupportResultVisual v in mPointSupportResultLayer.Children)
				v.ReplaceNormalBrush(null);
		}
		#endregion Utility Functions

		#region LinearGradientBrush Stuff
		/// <summary>
		/// This will handle a request come in from the color bar gradient to update the beams to
		/// re-evaluate the color bar texture.  This is for color banded/banded solidified results.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void BeamRangeSliderChanged(Object sender, LinearGradientBrushChangedEventArgs e)
		{
			// Works on a clone of the brush the bar raised.
			Brush br = e.NewGradientBrush.Clone();

			if (ResultFilter.Filter.BeamResult != BeamResultType.None)
			{
				// After new bounds, each beam gets fresh texture coordinates and its extreme label
				// from its own range. Later brush changes without new bounds only swap the brush.
				if (mNeedColorTextureValues)
				{
					foreach (BeamResultVisual v in mBeamResultLayer.Children)
					{
						ETUnit unit;
						ResultRange range;
						double[] texVals = BeamTextureValues(v, out unit, out range);
						var mr = v.DataObject as MemberResult;
						v.SetExtreme(range.MostExtreme, unit);
						v.SetTexture(texVals, br);
					}
					mNeedColorTextureValues = false;
				}
				else
					foreach (BeamResultVisual v in mBeamResultLayer.Children)
						v.ReplaceNormalBrush(br);
			}
		}

		/// <summary>
		/// This will handle a request come in from the color bar gradient to update the plate to
		/// re-evaluate the color bar texture.  This is for color banded/banded solidified results.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void PlateRangeSliderChanged(Object sender, LinearGradientBrushChangedEventArgs e)
		{
			// Unlike the beam handler, this recomputes textures on every brush change, because no
			// flag tracks new plate bounds.
			Brush br = e.NewGradientBrush.Clone();

			if (ResultFilter.Filter.SlabResult != SlabResultType.None)
			{
				foreach (PlateResultVisual v in mMeshedPlateResultLayer.Children)
				{
					double[] texVals = PlateTextureValues(v);
					v.SetTexture(texVals, br); // no place to store or set the extreme values here
				}
			}
		}


		public void PointSupportRangeSliderChanged(Object sender, LinearGradientBrushChangedEventArgs e)
		{
		}
		#endregion
		#region Texture Stuff
		/// <summary>
		/// pass normalize false if you want a nonnormalized range (like like when setting range)
		/// </summary>
		/// <param name="vis"></param>
		/// <returns></returns>
		private double[] BeamTextureValues(BeamResultVisual vis, out ETUnit unit, out ResultRange range, bool normalize = true)
		{
			var nDivisions = BeamResultVisual.nDivisions + 1;
			var mr = vis.DataObject as MemberResult;
			IReadOnlyList<double> angles;
			unit = ETUnit.UNITLESS_UNIT;
			range = null;
			switch (ResultFilter.Filter.BeamResult)
			{
				case BeamResultType.Dz:
					angles = mr.Values(MemberDisplacement.Dz, nDivisions);
					unit = ETUnit.LENGTH_SMALL_UNIT;
					range = mr.GetRange(MemberDisplacement.Dz);
					break;
				case BeamResultType.Mz:
					angles = mr.Values(MemberForce.Mz, nDivisions);
					unit = ETUnit.MOMENT_UNIT;
					range = mr.GetRange(MemberForce.Mz);
					break;
				case BeamResultType.Vy:
					angles = mr.Values(MemberForce.Vy, nDivisions);
					unit = ETUnit.FORCE_UNIT;
					range = mr.GetRange(MemberForce.Vy);
					break;
				case BeamResultType.Mx:
					angles = mr.Values(MemberForce.Mx, nDivisions);
					unit = ETUnit.MOMENT_UNIT;
					range = mr.GetRange(MemberForce.Mx);
					break;

				default: throw new IXRARIXException("Add new VAResultFilter.BeamResultType?");

			}

			if (normalize && mBeamColorBar.RangeEnd - mBeamColorBar.RangeStart > 0 && angles.Count() > 0)
			{
				double[] texValues = new double[angles.Count()];
				for (var i = 0; i < angles.Count(); i++)
					texValues[i] = (angles[i] - mBeamColorBar.RangeStart) / (mBeamColorBar.RangeEnd - mBeamColorBar.RangeStart);
				return texValues;
			}
			else
				return angles.ToArray();
		}

		/// <summary>
		/// A max below min zeroes every beam's extreme label and hides the bar. Otherwise the bar
		/// gets the range and the flag makes the next beam brush change rebuild textures. Equal min
		/// and max still go to SetData.
		/// </summary>
		private void SetBeamResultBounds(double _wMin, double _wMax, string _resultName, ETUnit _units)
		{
			if (_wMax - _wMin < 0)
			{
				foreach (BeamResultVisual vis in mBeamResultLayer.Children)
					vis.SetExtreme(0, _units);
				mBeamColorBar.Visibility = Visibility.Hidden;
			}
			else
			{
				mNeedColorTextureValues = true;
				mBeamColorBar.SetData(_wMin, _wMax, _resultName, _units, Colors.Red);
			}
		}

		/// <summary>
		/// Uses the same normalization as BeamTextureValues, against the plate bar, on each plate
		/// result's values for the selected slab type. It throws for None, which
		/// PlateRangeSliderChanged excludes before calling.
		/// </summary>
		private double[] PlateTextureValues(PlateResultVisual vis)
		{
			PlateResult prs = vis.DataObject as PlateResult;

			IReadOnlyList<double> descriptors;
			switch (ResultFilter.Filter.SlabResult)
			{
				case SlabResultType.dz:
					descriptors = prs.Displacements(PlateDisplacement.LocalZ);
					break;
				case SlabResultType.MX:
					descriptors = prs.Forces(PlateGlobalForce.MomentX);
					break;
				case SlabResultType.MY:
					descriptors = prs.Forces(PlateGlobalForce.MomentY);
					break;
				case SlabResultType.VX:
					descriptors = prs.Forces(PlateGlobalForce.ShearX);
					break;
				case SlabResultType.VY:
					descriptors = prs.Forces(PlateGlobalForce.ShearY);
					break;
				case SlabResultType.MXY:
					descriptors = prs.Forces(PlateGlobalForce.MomentXY);
					break;
				default:
					throw new IXRARIXException("Add new VAResultFilter.PlateResultType?");
			}
			if (mPlateColorBar.RangeEnd - mPlateColorBar.RangeStart > 0 &&
			descriptors.Count() > 0)
			{
				double[] texValues = new double[descriptors.Count()];
				for (var i = 0; i < descriptors.Count(); i++)
					texValues[i] = (descriptors[i] - mPlateColorBar.RangeStart) / (mPlateColorBar.RangeEnd - mPlateColorBar.RangeStart);
				return texValues;
			}
			else
				return descriptors.ToArray();
		}
		/// <summary>
		/// An inverted range hides the plate bar. lastColor goes straight to SetData, and the only
		/// caller passes red.
		/// </summary>
		private void SetPlateResultBounds(double _wMin, double _wMax, string _resultName,ETUnit _units,Color lastColor)
		{
			if (_wMax - _wMin < 0)
			{
				mPlateColorBar.Visibility = Visibility.Hidden;
			}
			else
				mPlateColorBar.SetData(_wMin, _wMax, _resultName, _units, lastColor);
		}

		#endregion Texture Stuff

		/// <summary>
		/// These are the factory hooks installed in the constructor. Each fetches or builds the
		/// cached visual and attaches it to the result.
		/// </summary>
		private void AssignWallResultVisual(LineSupportResult nr)
		{
			nr.SetVisual(MakeWallResultVisual(nr));
		}
		private void AssignMemberResultVisual(MemberResult mr)
		{
			mr.SetVisual(MakeMemberResultVisual(mr));
		}
		private void AssignPointSupportResultVisual(PointSupportResult cr)
		{
			cr.SetVisual(MakePointSupportResultVisual(cr));
		}
		private void AssignPlateResultVisual(PlateResult mr)
		{
			mr.SetVisual(MakePlateResultVisual(mr));
		}
	}
}
