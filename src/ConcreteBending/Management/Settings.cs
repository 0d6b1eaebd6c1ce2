/*
 * Defines the application's stored preferences by creating named categories on the UserPreferences
 * base and registering existing static preferences in each: reports, the last open path, default
 * bar patterns and plate result graphs.
 */
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Report;
using IXRARIX.UI.Graphics.Plotting;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Management
{
    internal class Settings : UserPreferences
    {
        /// <summary>
        /// Static, so the same preference object is shared by every Settings instance and can be
        /// read through the class name.
        /// </summary>
        public static readonly StringPreference LastOpenProjectPath = new StringPreference("Last Open Path", "", null);

        public Settings(string productName, string majorVersion) : base(productName, majorVersion, "Settings")
        {
            #region Reports

            var category = this.AddCategory("Reports");
            category.AddPreference(BaseTextReport.PrintLandscape, null);
            category.AddPreference(BaseTextReport.LeftMargin, null);
            category.AddPreference(BaseTextReport.RightMargin, null);
            category.AddPreference(BaseTextReport.TopMargin, null);
            category.AddPreference(BaseTextReport.BottomMargin, null);

            #endregion

            // The category variable is reassigned, so each AddPreference lands in the category
            // created just before it, and the order of these lines decides the grouping.
            category = this.AddCategory("General");
            category.AddPreference(LastOpenProjectPath, null);

            category = AddCategory("Design");
            category.AddPreference(SlabReinforcement.DefaultBarPatterns, null);
            
            #region PlateResultGraphs

            // Registers the plot count and seven plot slots, Plot1 through Plot7.
            category = this.AddCategory("PlateResultGraphs");
            category.AddPreference(PlateResultGraphFilter.NPlots, null);
            category.AddPreference(PlateResultGraphFilter.Plot1, null);
            category.AddPreference(PlateResultGraphFilter.Plot2, null);
            category.AddPreference(PlateResultGraphFilter.Plot3, null);
            category.AddPreference(PlateResultGraphFilter.Plot4, null);
            category.AddPreference(PlateResultGraphFilter.Plot5, null);
            category.AddPreference(PlateResultGraphFilter.Plot6, null);
            category.AddPreference(PlateResultGraphFilter.Plot7, null);

            #endregion
        }
    }
}
