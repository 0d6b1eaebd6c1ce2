/*
 * Builds the flexure design report table for one reinforcement layer (top, bottom or single) and
 * one direction (X or Y); the six small subclasses at the end fix each pairing. GenerateTable
 * first checks project availability, then walks every design plate's flexure checks, keeps those
 * whose combination is a visible result case and whose layer and direction match, and writes one
 * fourteen-cell row per match through AddRow. Two-layer plates send positive-moment checks to the
 * Top table and negative-moment checks to the Bottom table, while single-mat plates appear only in
 * the Single tables. CloneDefault maps the layer and direction back to the matching subclass.
 */
using System;
using System.Linq;

using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Report;

using IXRARIX.ConcreteBending.Data.Design.Plates;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    /// <summary>
    /// Design table that lists the flexure checks of the design plates
    /// for one reinforcement layer and one direction.
    /// </summary>
    public partial class FlexureDesignTable : BaseReportTable
    {
        /// <summary>
        /// Set only by the constructors and read by CloneDefault, GenerateTable and
        /// IsAvailableForProject to decide which checks this table shows.
        /// </summary>
        private readonly ETBarLayer mLayer;
        private readonly Cartesian mDirection;

        public FlexureDesignTable()
            : base("Flexure Design Table", IXRARIX.Data.Report.TableGroup.Design, true)
        {
            // The parameterless constructor stores a layer value matching none of Top, Bottom or
            // Single, so a table built this way finds no rows in GenerateTable, and CloneDefault
            // returns a ShearDesignTable for it.
            mLayer = (ETBarLayer)99;

            // The 14 columns in the order AddRow writes its cells.
            AddTableColumn("Plate", true, false);
            AddTableColumn("Location", true, false);
            AddTableColumn("Case", true, false);
            AddTableColumn("M", ETUnit.LINEAR_MOMENT_UNIT, true, false);
            AddTableColumn("ϕMn", ETUnit.LINEAR_MOMENT_UNIT, true, false);
            AddTableColumn("ϕ", ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("d", ETUnit.LENGTH_SMALL_UNIT, true, false);
            AddTableColumn("As Flexure", ETUnit.AREA_SMALL_UNIT, false, false);
            AddTableColumn("As Min", ETUnit.AREA_SMALL_UNIT, false, false);
            AddTableColumn("As Reqd", ETUnit.AREA_SMALL_UNIT, true, false);
            AddTableColumn("As Provd", ETUnit.AREA_SMALL_UNIT, false, false);
            AddTableColumn("Unity Check", ETUnit.UNITLESS_UNIT, true, false);
            AddTableColumn("Details", true, false);
            AddTableColumn("Bar Arrgnt", true, false);
            ResetTableDefaults();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the columns are added before the layer and
        /// direction overwrite the defaults.
        /// </summary>
        protected FlexureDesignTable(ETBarLayer layer, Cartesian direction)
            : this()
        {
            mLayer = layer;
            mDirection = direction;
        }

        /// <summary>
        /// Gets the description for this table.
        /// </summary>
        public override string Description
        {
            get { return "Displays one row per flexure check location per result case with capacity design results."; }
        }

        /// <summary>
        /// Only the six layer and direction pairs of the subclasses give a flexure table back; any
        /// other pair falls through both switches to a new ShearDesignTable.
        /// </summary>
        public override ReportTable CloneDefault()
        {
            switch (mDirection)
            {
                case Cartesian.X:
                    switch(mLayer)
                    {
                        case ETBarLayer.Bottom: return new BottomXFlexureDesignTable();
                        case ETBarLayer.Single: return new SingleXFlexureDesignTable();
                        case ETBarLayer.Top: return new TopXFlexureDesignTable();
                    }
                    break;

                case Cartesian.Y:
                    switch (mLayer)
                    {
                        case ETBarLayer.Bottom: return new BottomYFlexureDesignTable();
                        case ETBarLayer.Single: return new SingleYFlexureDesignTable();
                        case ETBarLayer.Top: return new TopYFlexureDesignTable();
                    }
                    break;
            }
            return new ShearDesignTable();
        }

        /// <summary>
        /// Gets the data type that this table operates on.
        /// </summary>
        public override Type DataType
        {
            get { return typeof(DesignPlate); }
        }

        /// <summary>
        /// Generates one row per flexure check of the visible result cases that matches this table's layer and direction.
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            // AddRow writes cells by position 0 to 13, so generation stops unless exactly the
            // fourteen constructor columns are present.
            if (AvailableColumns.Count != 14) return false;
            if (!IsAvailableForProject(report.Project))
                return false;

            bool FoundRows = false;

            //append the width unit to the area column headers
            string widthSymbol = report.ProjectWidthText();
            ModifyTableColumnHeader("As Flexure", "As Flexure/" + widthSymbol);
            ModifyTableColumnHeader("As Min", "As Min/" + widthSymbol);
            ModifyTableColumnHeader("As Reqd", "As Reqd/" + widthSymbol);
            ModifyTableColumnHeader("As Provd", "As Provd/" + widthSymbol);

            // Flexure checks are matched to visible cases by comparing their Combination string to
            // each result case's FullName.
            var visibleResultCases = report.ResultCases.Select(c => c.FullName).ToHashSet();

            bool xDir = mDirection == Cartesian.X;
            foreach (DesignPlate plate in report.DesignPlates)
            {
                var check = plate.Check;
                foreach (var fc in check.FlexureChecks)
                {
                    if (!visibleResultCases.Contains(fc.Combination))
                        continue;

                    // A single-mat plate is listed only in the Single table for its direction; the
                    // Top and Bottom tables skip it.
                    if (check.IsSingleMat && mLayer == ETBarLayer.Single && fc.IsXDirection == xDir)
                    {
                        // In testOnly mode the first matching check is enough to answer, so no
                        // rows are added.
                        if (testOnly) return true;

                        FoundRows = true;
                        AddRow(plate, fc, check, ref report);
                        continue;
                    }
                    else if (!check.IsSingleMat && mLayer != ETBarLayer.Single)
                    {
                        // The && pairs bind before the ||, so a positive-moment check of a
                        // two-layer plate goes to Top and a negative-moment one to Bottom, and
                        // only then is the direction compared.
                        if (fc.IsPositiveMoment && mLayer == ETBarLayer.Top
                        || !fc.IsPositiveMoment && mLayer == ETBarLayer.Bottom)
                        {
                            if (fc.IsXDirection == xDir)
                            {
                                if (testOnly) return true;
                                FoundRows = true;
                                AddRow(plate, fc, check, ref report);
                            }
                        }
                    }
                }
            }

            return FoundRows;
        }

        /// <summary>
        /// Returns null when the plate has no error, which lets AddRow drop it from the details;
        /// with specified reinforcement the repeated-error text is used instead of the full
        /// message.
        /// </summary>
        private static string ErrorMsg(PlateDesign check)
        {           
            if (check.Error == null)
                return null;

            if (!check.Error.SpecifiedReinf)
                return check.Error.FullMessage;
            else
                return check.Error.RepeatedError;
        }

        /// <summary>
        /// Gets whether this report table is available for the given project.
        /// This corresponds to whether the project has design plates with areas reinforced in this table's layer arrangement.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            if (!project.Design.DesignPlates.Any())
                return false;

            // Holes are left out, so only real slab areas decide which reinforcement arrangements
            // exist.
            var areas = project.Areas.Where(a => !a.IsHole).ToArray();
            bool anyOneLayer = areas.Any(a => a.SlabReinforcement.UseOneLayer);
            bool anyTwoLayer = areas.Any(a => !a.SlabReinforcement.UseOneLayer);


            // A project that mixes one-layer and two-layer areas shows every table; otherwise, for
            // example with all areas one-layer, only the Single tables are available.
            return anyOneLayer && anyTwoLayer
                || mLayer == ETBarLayer.Single && anyOneLayer
                || mLayer != ETBarLayer.Single && anyTwoLayer;
        }

        /// <summary>
        /// Listed only when reinforcement is patterned by plates and the view shows unity or
        /// suggested steel.
        /// </summary>
        public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern)
        {
            return pattern == ReinforcingPatternBoundary.ByPlates
                && (designType == DesignViewResult.Unity
                 || designType == DesignViewResult.SteelSuggested);
        }

        /// <summary>
        /// In GenerateTable, Top collects positive-moment checks and Bottom negative-moment checks
        /// of two-layer plates, and Single collects checks of single-mat plates.
        /// </summary>
        public enum ETBarLayer
        {
            Top,
            Bottom,
            Single,
        }

        /// <summary>
        /// Writes the fourteen cells in the constructor's column order; the running index j must
        /// stay in step with the columns, or values land under the wrong headers.
        /// </summary>
        private void AddRow(IBaseData plate, PlateFlexureCheck fc, PlateDesign check, ref IProgramTextReport report)
        {
            var row = AddRow(plate);
            int j = 0;

            //"Plate",       
            row.AddCell(j++, plate.Name);
            //"Location",
            row.AddCell(j++, IPoint3DExtensions.PrintXY(fc.Point));
            //"Case",        
            row.AddCell(j++, fc.Combination);
            //"M",           
            row.AddCell(j++, fc.Mu);
            //"ϕMn",     
            row.AddCell(j++, fc.PhiMn);
            //"ϕ",    
            row.AddCell(j++, fc.Phi);
            //"d",     
            row.AddCell(j++, fc.d);
            //"As Flexure",      
            row.AddCell(j++, report.PerProjectWidth(fc.AsFlexRequired));
            //"As Min",      
            row.AddCell(j++, report.PerProjectWidth(fc.AsMinRequired));
            //"As Reqd"    
            row.AddCell(j++, report.PerProjectWidth(fc.AsRequired));
            //"As Provd", 
            row.AddCell(j++, report.PerProjectWidth(fc.AsProvided));
            //"Unity Check", 
            row.AddCell(j++, fc.Unity);
            //"Details",
            var details = MoreLinq.cons(ErrorMsg(check), fc.Details.Select(d => d.Display)).Where(s => s != null);
            // The plate error message, when there is one, is put in front of the check's own
            // detail texts, and null entries are removed before display.
            row.AddCell(j++, DisplayDetails.Display(details));
            //"Bar Arrgnt" 
            row.AddCell(j++, check.ReinforcingText(fc.IsPositiveMoment, fc.IsXDirection));
        }
    }

    #region Direction and Layer instances

    /// <summary>
    /// Each subclass fixes one layer and direction pair so it can be registered as its own table;
    /// CloneDefault returns these same types.
    /// </summary>
    public class BottomXFlexureDesignTable : FlexureDesignTable
    {
        public BottomXFlexureDesignTable() : base(ETBarLayer.Bottom, Cartesian.X) { }
    }

    public class BottomYFlexureDesignTable : FlexureDesignTable
    {
        public BottomYFlexureDesignTable() : base(ETBarLayer.Bottom, Cartesian.Y) { }
    }

    public class TopXFlexureDesignTable : FlexureDesignTable
    {
        public TopXFlexureDesignTable() : base(ETBarLayer.Top, Cartesian.X) { }
    }

    public class TopYFlexureDesignTable : FlexureDesignTable
    {
        public TopYFlexureDesignTable() : base(ETBarLayer.Top, Cartesian.Y) { }
    }

    public class SingleXFlexureDesignTable : FlexureDesignTable
    {
        public SingleXFlexureDesignTable() : base(ETBarLayer.Single, Cartesian.X) { }
    }

    public class SingleYFlexureDesignTable : FlexureDesignTable
    {
        public SingleYFlexureDesignTable() : base(ETBarLayer.Single, Cartesian.Y) { }
    }
    #endregion 
}
