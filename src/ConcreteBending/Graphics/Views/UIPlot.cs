/*
 * UIPlot wraps a PlotBase view and exposes its display settings (key-point labels, data-point
 * symbols, grid line style and shadow style) as categorized, named properties for a property
 * editor. Each property reads straight from the view, and each setter writes to it only when the
 * value differs. Two label-to-enum maps supply readable names for the enum-typed properties
 * through EnumConverter. ShowDialog opens the view's own customize dialog when asked for the
 * CustomizeDialog property.
 */
namespace IXRARIX.ConcreteBending.Graphics.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Gigasoft.ProEssentials;
    using Gigasoft.ProEssentials.Enums;

    using IXRARIX.Core.Units;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data;
    using IXRARIX.UI.Graphics.Plotting;

    using Management;

    public class UIPlot : UIObject
    {
        /// <summary>
        /// The wrapped plot; all property reads and writes go through it, so it is set once in the
        /// constructor and never replaced.
        /// </summary>
        PlotBase mView;
        /// <summary>
        /// Display labels for GridStyle values; returned by EnumConverter only for the GridLines
        /// property.
        /// </summary>
        Dictionary<string, Enum> mGridLinesMap;
        /// <summary>
        /// Display labels for DataShadows values; returned by EnumConverter only for the Shadows
        /// property.
        /// </summary>
        Dictionary<string, Enum> mPlotShadowMap;

        public UIPlot(PlotBase view)
        {
            mGridLinesMap = new Dictionary<string, Enum>()
            {
                { "Thin",   GridStyle.Thin },
                { "Thick",  GridStyle.Thick },
                { "Dotted", GridStyle.Dot },
                { "Dashed", GridStyle.Dash }
            };
            mPlotShadowMap = new Dictionary<string, Enum>()
            {
                { "None",   DataShadows.None },
                { "Shadow", DataShadows.Shadows },
                { "3D",     DataShadows.ThreeDimensional }
            };

            // The view is checked for null before it is stored, since every property dereferences
            // it without a check.
            Debugging.AssertObject(view, "null view in UIPlot");
            mView = view;
        }

        [Category("Graph Details"),
         Description("Should key data points be labeled?"),
         DisplayName("Annotations")]
        public bool Annotations
        {
            get
            {
                return mView.Annotations;
            }
            set
            {
                // Assigning only on a real change leaves the view untouched when the editor writes
                // back the same value.
                if (mView.Annotations != value)
                    mView.Annotations = value;
            }
        }

        [Category("Graph Details"),
         Description("Should data points have symbols displayed?"),
         DisplayName("Data Points")]
        public bool DataPoints
        {
            get
            {
                return mView.DataPoints;
            }
            set
            {
                if (mView.DataPoints != value)
                    mView.DataPoints = value;
            }
        }

        [Category("Graph Details"),
         Description("What type of grid lines should be used?"),
         DisplayName("Grid Lines")]
        public GridStyle GridLines
        {
            get
            {
                return mView.GridLines;
            }
            set
            {
                if (mView.GridLines != value)
                    mView.GridLines = value;
            }
        }

        [Category("Graph Details"),
         Description("What type of shadows should be used?"),
         DisplayName("Shadows")]
        public DataShadows Shadows
        {
            get
            {
                return mView.Shadows;
            }
            set
            {
                if (mView.Shadows != value)
                    mView.Shadows = value;
            }
        }

        [Category("Graph Details"),
        Description("Change specific graph format information like colors and fonts as well as the basic type of plot used."),
        DisplayName("Details Dialog"),
        IXRARIX.Core.Utility.Reflection.DialogControl]
        public string CustomizeDialog { get { return "Customize"; } }
        public override void ShowDialog(string propertyName)
        {
            // Any other property name, or a null view, does nothing.
            if (propertyName == "CustomizeDialog" && mView != null)
                mView.DoCustomizeDialog();
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "GridLines")
                return mGridLinesMap;
            else if (propertyName == "Shadows")
                return mPlotShadowMap;
            // Null means the property has no label map, such as the bool properties here.
            return null;
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            return base.Visible(propertyName, categoryName);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
