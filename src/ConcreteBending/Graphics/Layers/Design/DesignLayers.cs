/*
 * Manages the design-result graphics layer: four child layers hold beam, plate, punching and point
 * design visuals, and two color bars (a unity contour bar and a vertical plate-result bar) drive
 * their coloring. The constructor installs factory hooks so each design object gets its visual
 * from here, and subscribes to both bars' brush changes and to the shared DesignFilter.Filter.
 * Filter property changes route to Reset, to color-bar visibility, or to plate result recoloring.
 * Recoloring always runs in two stages: first the plate bar's range and bands are set from the
 * design checks, then every visual is retextured from the bars.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Reporting;
using static IXRARIX.ConcreteBending.Filters.DesignFilter;
using IXRARIX.ConcreteBending.Graphics.Objects;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.UI.Controls;
using IXRARIX.UI.Graphics;
using CB = IXRARIX.ConcreteBending.Management.CB;
using System.ComponentModel;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.ConcreteBending.Filters;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Design
{
    public class DesignLayers : GraphicObjectLayer
    {

        #region Fields
        /// <summary>
        /// Child layers are created once in the constructor and passed to each new visual, so
        /// visuals land in the layer matching their kind.
        /// </summary>
        private readonly GroupDesignLayer mBeamLayer;
        private readonly MeshDesignLayer mPlateLayer;
        private readonly PunchingDesignLayer mPunchingLayer;
        private readonly DesignPointLayer mPointLayer;
        /// <summary>
        /// Unity bar colors beams, punching groups and shear-factor plates; its brush changes
        /// trigger UpdateVisualColors.
        /// </summary>
        private DesignContourBar mUnityCheckColorBar;
        public VerticalColorContourBar mPlateVerticalColorBar;
        LinearGradientBrushChangedEventHandler mPlateVerticalColorBarBrushHandler;
        /// <summary>
        /// Cached discrete steps for DesignBarSteps; null means recompute, and Reset clears it
        /// whenever the view changes.
        /// </summary>
        IEnumerable<double> mPlateVerticalBarSteps;
        #endregion

        public DesignLayers(DesignContourBar unityCheckColorBar, VerticalColorContourBar plateVerticalColorBar)
            : base("Design Layers", DesignFilter.Filter, "true", null)
        {
            mUnityCheckColorBar = unityCheckColorBar;
            mPlateVerticalColorBar = plateVerticalColorBar;
            mBeamLayer = new GroupDesignLayer(this, DesignFilter.Filter);
            mPlateLayer = new MeshDesignLayer(this, DesignFilter.Filter);
            mPunchingLayer = new PunchingDesignLayer(this, DesignFilter.Filter);
            mPointLayer = new DesignPointLayer(this, DesignFilter.Filter);

            // The two bars use different handlers: a unity change recolors every visual kind, a
            // plate bar change only retextures plates.
            mUnityCheckColorBar.LinearGradientBrushChanged += UnityRangeSliderChanged;
            mPlateVerticalColorBarBrushHandler = new LinearGradientBrushChangedEventHandler(PlateRangeSliderChanged);
            mPlateVerticalColorBar.VerticalLinearGradientBrushChanged += mPlateVerticalColorBarBrushHandler;

            // Each design object builds its visual through these hooks when it first asks for one.
            DesignMember.GraphicsFactory = SetDesignMemberVisual;
            // Each factory returns null unless the Design view is active, so SetVisual can receive
            // null.
            DesignPlate.GraphicsFactory = SetDesignPlateVisual;
            DesignPunchingGroup.GraphicsFactory = SetDesignPunchingVisual;
            DesignPoint.GraphicsFactory = SetDesignPointVisual;

            // All filter changes go through visiblePropertyChanged, which picks what to rebuild
            // from the property name.
            DesignFilter.Filter.PropertyChanged += visiblePropertyChanged;
        }

        #region Methods
        private void UpdateColorBarVisiblity()
        {
            // Both bars are set independently, so both can be visible at once, for example with
            // beams shown and a steel result on plates.
            if (NeedsVerticalContourBar)
                mPlateVerticalColorBar.Visibility = Visibility.Visible;
            else
                mPlateVerticalColorBar.Visibility = Visibility.Collapsed;

            if (NeedsUnityContourBar)
                mUnityCheckColorBar.Visibility = Visibility.Visible;
            else
                mUnityCheckColorBar.Visibility = Visibility.Collapsed;
        }

        public bool NeedsVerticalContourBar
        {
            get
            {
                // True only when the plate result is a steel quantity, the legend and plates are
                // shown, and the project design has run; any other combination collapses the plate
                // bar.
                if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelSuggested ||
                    DesignFilter.Filter.PlateResultType == DesignViewResult.SteelRequired)
                    if (DesignFilter.Filter.ShowUnityLegend && DesignFilter.Filter.ShowPlates &&
                        CB.Controller.Project.IsDesignDone)
                        return true;
                return false;
            }
        }
        public bool NeedsUnityContourBar
        {
            get
            {
                // Because && binds tighter than ||, this reads (ShearFactor and ShowPlates) or
                // ShowBeams or ShowPunchingBoundaries; e.g. with SteelRequired plates, ShowBeams
                // true and the legend on, the unity bar still shows.
                if (DesignFilter.Filter.PlateResultType == DesignViewResult.ShearFactor && DesignFilter.Filter.ShowPlates ||
                    DesignFilter.Filter.ShowBeams ||
                    DesignFilter.Filter.ShowPunchingBoundaries)
                    if (DesignFilter.Filter.ShowUnityLegend)
                        return true;
                return false;
            }
        }

        public void Reset()
        {
            // Order matters: visuals and cached steps are cleared first, existing visuals are
            // rebuilt, then the plate bar range is set before UpdateVisualColors reads both bars
            // for textures.
            RemoveAllVisuals();
            mPlateVerticalBarSteps = null;
            // Zero bands resets the plate bar to a continuous gradient until
            // UpdatePlateResultColors supplies bands again.
            mPlateVerticalColorBar.SetColorBandSteps(0);
            UpdateColorBarVisiblity();
            PlateDesignVisual.ResetBoundaryInformation();
            // Only objects that already have a visual are updated; objects without one get theirs
            // later through the factory hooks.
            foreach (var dm in CB.Controller.Project.Design.DesignMembers.Where(dm => dm.Visual != null))
                dm.Visual.Update();
            foreach (var dp in CB.Controller.Project.Design.DesignPlates.Where(dp => dp.Visual != null))
                dp.Visual.Update();
            foreach (var dp in CB.Controller.Project.Design.DesignPunchingGroups.Where(dp => dp.Visual != null))
                dp.Visual.Update();
            foreach (var dp in CB.Controller.Project.Design.DesignPoints.Where(dp => dp.Visual != null))
                dp.Visual.Update();
            UpdatePlateResultColors();
            UpdateVisualColors();
        }

        public void UpdateLayerVisibilty()
        {
            // The child layer list is copied first so the loop runs over a snapshot while each
            // layer updates its filter visibility.
            foreach (GraphicObjectLayer l in mAllChildLayers.ToList())
            {
                l.UpdateFilterVisiblity(DesignFilter.Filter);
            }
        }

        private void UpdatePlateResultColors()
        {
            // With no design plates the bars keep their current data; nothing here collapses them.
            if (CB.Controller.Project.Design.DesignPlates.Count() < 1)
                return;

            if (DesignFilter.Filter.PlateResultType != DesignViewResult.SteelSuggested &&
                DesignFilter.Filter.PlateResultType != DesignViewResult.SteelRequired)
            {
                // Non-steel results leave the plate bar untouched; only the shear factor result
                // renames the unity bar, since plates are then colored from it.
                if (DesignFilter.Filter.PlateResultType == DesignViewResult.ShearFactor)
                    mUnityCheckColorBar.SetName("Design Unity Value");
                return;
            }

            // Top/bottom and X/Y select which moment steel result is read from each plate check.
            bool isTop = DesignFilter.Filter.PlateReinforcingLayer == ETReinforcingLayer.Top;
            bool isX = DesignFilter.Filter.PlateReinforcingDirection == ETReinforcingDirection.X;
            string units = "/" + CB.Controller.Project.Criteria.ConcreteCriteria.UnitWidthText;
            double maxBandValue, minBandValue;
            List<Tuple<string, double>> colorBandSteps;
            Color lastColor;
            string resultName = "";
            ResultRange r = null;

            switch (DesignFilter.Filter.PlateResultType)
            {
                case DesignViewResult.SteelSuggested:
                    maxBandValue = 0;
                    minBandValue = 0;
                    // Range covers only checks that have moment steel for the chosen layer and
                    // direction; without any, both bounds stay 0.
                    if (CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                            ck => ck != null && ck.MomentSteel(isTop, isX) != null).Any())
                    {
                        maxBandValue = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                            ck => ck != null && ck.MomentSteel(isTop, isX) != null)
                            .Max(c => (c.MomentSteel(isTop, isX)?.AreaPerInch ?? 10.0));
                        minBandValue = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                            ck => ck != null && ck.MomentSteel(isTop, isX) != null)
                            .Min(c => c.MomentSteel(isTop, isX)?.AreaPerInch ?? 0.0);
                    }

                    resultName = "Suggested Bars";
                    if (!CB.Controller.Project.UseOneLayer)
                    {
                        // Two-layer projects label the layer and direction, e.g. "Suggested
                        // Bars\nTop-X"; single-layer projects label only the direction.
                        resultName += "\n" + (isTop ? "Top" : "Bottom");
                        resultName += isX ? "-X" : "-Y";
                    }
                    else
                        resultName += "\n" + (isX ? "X Direction" : "Y Direction");

                    // ResultRange takes the maximum before the minimum; both are converted from
                    // area per inch into area per the project's unit width.
                    r = new ResultRange(CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(maxBandValue), CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(minBandValue), ETUnit.AREA_SMALL_UNIT, resultName);
                    // Distinct rebar sets, largest AreaPerInch first, become one band each; e.g.
                    // checks with sets of 0.4, 0.2 and 0.4 give two bands ordered 0.4 then 0.2,
                    // compared by SlabRebarSet's default equality.
                    var sortedColorSteps = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                            ck => ck != null && ck.MomentSteel(isTop, isX) != null).Select(st => st.MomentSteel(isTop, isX)).Distinct()
                            .OrderBy(b => -b.AreaPerInch);
                    colorBandSteps = new List<Tuple<string, double>>();
                    foreach (SlabRebarSet b in sortedColorSteps)
                    {
                        var quantityPerUnitIn = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(b.AreaPerInch);
                        // Band label is the bar text plus its area per unit width on a second line
                        // in parentheses.
                        var quantityText = b.Text(false) + "\n(" + Unit.show(ETUnit.AREA_SMALL_UNIT, quantityPerUnitIn, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + "/" + CB.Controller.Project.Criteria.ConcreteCriteria.UnitWidthText + ")";
                        colorBandSteps.Add(new Tuple<string, double>(quantityText, quantityPerUnitIn));
                    }

                    // Checks that exist but lack moment steel for this layer and direction get an
                    // extra band rather than being left out.
                    bool hasCheckWithoutMomentSteel = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                            ck => ck != null && ck.MomentSteel(isTop, isX) == null).Any();
                    maxBandValue = r.Max;
                    if (hasCheckWithoutMomentSteel)
                    {
                        // The label reads "Failed" if any area uses the Specify reinforcement
                        // approach, otherwise "Nothing\nAvailable".
                        string k = CB.Controller.Project.Areas.Any(a => a.SlabReinforcement.Approach == DesignApproach.Specify) ? "Failed" : "Nothing\nAvailable";

                        // Inserted at index 0, so it sits ahead of the largest rebar band.
                        colorBandSteps.Insert(0, Tuple.Create(k, 120.0));
                        // This replaces the r.Max just assigned, so the upper bound passed to the
                        // bar is 10 whenever such a check exists.
                        maxBandValue = 10;
                    }

                    mPlateVerticalColorBar.SetColorBandSteps(colorBandSteps);
                    lastColor = Colors.Red;
                    // Gray marks the top of the bar when the extra band was added, red otherwise.
                    if (hasCheckWithoutMomentSteel)
                        lastColor = Colors.Gray;
                    SetPlateResultBounds(r.Min, maxBandValue, resultName, r.Unit, lastColor);
                    break;
                case DesignViewResult.SteelRequired:

                    // Every required-steel point from every check is flattened into one sequence;
                    // null checks are skipped.
                    IEnumerable<Tuple<IPoint3D, double>> r1 = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(c => c != null).SelectMany(c => c.AsRequired(isTop, isX));
                    maxBandValue = r1.MaxOrZero(c => c.Item2);
                    minBandValue = r1.MinOrZero(c => c.Item2);

                    resultName = "Steel Required" + units;
                    r = new ResultRange(CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(maxBandValue), CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(minBandValue), ETUnit.AREA_SMALL_UNIT, resultName);
                    // Required steel uses the filter's user bands only when enabled; otherwise a
                    // continuous gradient.
                    if (DesignFilter.Filter.UseSlabResultColorBands)
                        mPlateVerticalColorBar.SetColorBandSteps(DesignFilter.Filter.SlabResultColorBands);
                    else
                        mPlateVerticalColorBar.SetColorBandSteps(0);
                    SetPlateResultBounds(r.Min, r.Max, resultName, r.Unit, Colors.Red);
                    break;
            }
        }

        public void DeleteUnityChecks()
        {
            // Member and plate visuals stay in place with their brushes cleared, while punching
            // visuals are removed outright.
            foreach (ModelVisual3D obj in mBeamLayer.Children)
            {
                if (obj is MemberDesignVisual)
                    ((MemberDesignVisual)obj).ReplaceNormalBrush(null);
            }
            foreach (ModelVisual3D obj in mPlateLayer.Children)
            {
                if (obj is PlateDesignVisual)
                    ((PlateDesignVisual)obj).ReplaceNormalBrush(null);
            }

            mPunchingLayer.RemoveAllVisuals();

        }

        public void PlateRangeSliderChanged(object sender, LinearGradientBrushChangedEventArgs e)
        {
            // Each plate layer child is cast to PlateDesignVisual, so the layer must hold only
            // plate visuals or the cast throws.
            foreach (Visual3D g in mPlateLayer.Children)
                ((PlateDesignVisual)g).SetTexture(mUnityCheckColorBar, mPlateVerticalColorBar);
        }
        private DesignPointVisual MakeDesignPointVisual(DesignPoint dp)
        {
            DesignPointVisual dv = null;
            // Visuals are built only while the Design view is active; in any other view null is
            // returned and no visual is created.
            if (BaseGraphics.ActiveViewType == GraphicMode.Design)
            {
                dv = new DesignPointVisual(dp, mPointLayer);
            }
            return dv;
        }

        private MemberDesignVisual MakeDesignMemberVisual(DesignMember dm)
        {
            MemberDesignVisual dv = null;
            if (BaseGraphics.ActiveViewType == GraphicMode.Design)
            {
                dv = new MemberDesignVisual(dm, BaseVisual3D.VisualObjectType.DESIGN_OBJECT, mBeamLayer);
            }

            return dv;
        }

        private PlateDesignVisual MakeDesignPlateVisual(DesignPlate dp)
        {
            PlateDesignVisual dv = null;

            if (BaseGraphics.ActiveViewType == GraphicMode.Design)
            {
                dv = new PlateDesignVisual(dp, BaseVisual3D.VisualObjectType.DESIGN_OBJECT, mPlateLayer);
            }

            return dv;
        }

        private PunchingShearDesignVisual MakeDesignPunchingShearVisual(DesignPunchingGroup dp)
        {
            PunchingShearDesignVisual dv = null;

            if (BaseGraphics.ActiveViewType == GraphicMode.Design)
            {
                dv = new PunchingShearDesignVisual(dp, mPunchingLayer);
            }

            return dv;
        }

        void UnityRangeSliderChanged(object sender, LinearGradientBrushChangedEventArgs e)
        {
            UpdateVisualColors();
        }

        private void UpdateVisualColors()
        {
            // Each foreach with a typed variable casts every child, so each layer must contain
            // only its own visual type.
            foreach (PlateDesignVisual v in this.mPlateLayer.Children)
            {
                // Plates take both bars, and their texture is picked from whichever matches the
                // active result type.
                v.SetTexture(mUnityCheckColorBar, mPlateVerticalColorBar);
            }
            foreach (PunchingShearDesignVisual v in this.mPunchingLayer.Children)
            {
                // Only the first texture value sets the solid color, mapped through the unity
                // bar's gradient.
                double[] textureValues = v.PunchingTextureValues();
                v.ReplaceNormalBrush(new SolidColorBrush(this.mUnityCheckColorBar.GetColor(textureValues[0])));
            }
            foreach (MemberDesignVisual v in this.mBeamLayer.Children)
            {

                double[] textureValues = v.MemberTextureValues();
                v.ReplaceNormalBrush(new SolidColorBrush(this.mUnityCheckColorBar.GetColor(textureValues[0])));
            }
        }

        private void SetPlateResultBounds(double _wMin, double _wMax, string _resultName, ETUnit _units, Color lastColor)
        {
            // A zero-width range still sets data; only an inverted range collapses the bar, e.g.
            // min 12 and max 10 after the suggested-bars override hides it.
            if ((_wMax - _wMin) >= 0)
                mPlateVerticalColorBar.SetData(_wMin, _wMax, _resultName, _units, lastColor);
            else
                mPlateVerticalColorBar.Visibility = Visibility.Collapsed;
        }

        protected override void visiblePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to what the plates show or how it is drawn needs the full Reset, which
            // also recolors.
            if (e.PropertyName == "PlateResultType" || 
                e.PropertyName == "PlateReinforcingDirection" || 
                e.PropertyName == "PlateReinforcingLayer" ||
                e.PropertyName == "PlatePatternBoundary" ||
                e.PropertyName == "ShrinkPlates" || 
                e.PropertyName == "DrawingQuality" || 
                e.PropertyName == "BeamUnityDisplay")
            {
                this.Reset();
            }
            // ShowPlates appears in both groups: it changes bar visibility and also recomputes
            // plate result bounds.
            if (e.PropertyName == "ShowUnityLegend"||
                e.PropertyName == "ShowPunchingBoundaries"||
                e.PropertyName == "ShowPlates" ||
                e.PropertyName == "ShowBeams")
                UpdateColorBarVisiblity();
            // Band settings only change the plate bar, so visuals keep their geometry and are not
            // rebuilt here.
            if (e.PropertyName == "UseSlabResultColorBands" || 
                e.PropertyName == "SlabResultColorBands" || 
                e.PropertyName == "ShowPlates")
                UpdatePlateResultColors();
        }

        public IEnumerable<double> DesignBarSteps
        {
            get
            {
                // Discrete steps set on the bar take precedence over the computed cache.
                if (mPlateVerticalColorBar.DiscreteSteps != null)
                    return mPlateVerticalColorBar.DiscreteSteps;
                // An empty cached list is recomputed too, so a project without moment steel
                // retries on every call.
                if (mPlateVerticalBarSteps == null || mPlateVerticalBarSteps.Count() < 1)
                {
                    bool isTop;
                    bool isX;
                    double maxBandValue = 0, minBandValue = 0;

                    // Layer and direction come from PlateDesignVisual's static settings, not the
                    // filter, so they can differ from the plate bar's own choice.
                    isTop = PlateDesignVisual.IsPositiveMoment;
                    isX = PlateDesignVisual.IsXReinforcing;

                    if (CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                            ck => ck != null && ck.MomentSteel(isTop, isX) != null).Any())
                    {
                        maxBandValue = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                            ck => ck != null && ck.MomentSteel(isTop, isX) != null)
                            .Max(c => (c.MomentSteel(isTop, isX)?.AreaPerInch ?? 10.0));
                        minBandValue = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                               ck => ck != null && ck.MomentSteel(isTop, isX) != null)
                               .Min(c => c.MomentSteel(isTop, isX)?.AreaPerInch ?? 0.0);
                    }
                    ResultRange r = new ResultRange(CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(maxBandValue), CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(minBandValue), ETUnit.AREA_SMALL_UNIT, "junk");

                    // Same descending, distinct rebar ordering as the suggested-bars bands, so
                    // each step lines up with a band on the plate bar.
                    IOrderedEnumerable<SlabRebarSet> sortedColorSteps = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                           ck => ck != null && ck.MomentSteel(isTop, isX) != null).Select(st => st.MomentSteel(isTop, isX)).Distinct()
                           .OrderBy(b => -b.AreaPerInch);

                    var colorBandSteps = new List<double>();
                    foreach (SlabRebarSet b in sortedColorSteps)
                    {
                        var quantityPerUnitIn = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(b.AreaPerInch);
                        colorBandSteps.Add(quantityPerUnitIn);
                    }
                    bool hasCheckWithoutMomentSteel = CB.Controller.Project.Design.DesignPlates.Select(dp => dp.Check).Where(
                           ck => ck != null && ck.MomentSteel(isTop, isX) == null).Any();
                    maxBandValue = r.Max;
                    if (hasCheckWithoutMomentSteel)
                    {
                        // Matches the extra 120.0 band that UpdatePlateResultColors inserts at
                        // index 0 for checks without moment steel.
                        colorBandSteps.Insert(0, 120.0);
                    }
                    mPlateVerticalBarSteps = colorBandSteps;
                }
                return mPlateVerticalBarSteps;
            }
        }
        #endregion

        #region Private Routines

        /// <summary>
        /// Factory hooks hand each design object its visual, or null outside the Design view.
        /// </summary>
        private void SetDesignMemberVisual(DesignMember n)
        {
            n.SetVisual(MakeDesignMemberVisual(n));
        }

        private void SetDesignPlateVisual(DesignPlate n)
        {
            n.SetVisual(MakeDesignPlateVisual(n));
        }

        private void SetDesignPunchingVisual(DesignPunchingGroup n)
        {
            n.SetVisual(MakeDesignPunchingShearVisual(n));
        }

        private void SetDesignPointVisual(DesignPoint n)
        {
            n.SetVisual(MakeDesignPointVisual(n));
        }
        #endregion
    }
}
