namespace IXRARIX.ConcreteBending.Graphics.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using IXRARIX.ConcreteBending.Data.Results;
    using IXRARIX.ConcreteBending.Data.Structure;
    using IXRARIX.ConcreteBending.Management;

    using Data;
    using Filters;
    using Gigasoft.ProEssentials.Enums;
    using IXRARIX.Core.Licensing;
    using IXRARIX.Core.Units;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data.Management;
    using IXRARIX.UI.Graphics.Plotting;
    using Change = IXRARIX.ConcreteBending.Data.Change;

    /// <summary>
    /// The graph used for shear/torsion along a member.
    /// </summary>
    public class MemberView : PlotBase
    {
        bool mDirty = false;
        ResultCase mpResultCase = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberView"/> class.
        /// </summary>
        public MemberView() : base()
        {
            mDirty = true;

            mpResultCase = null;
            mTitleFont = Preferences.PlotTitleFont;
            mPlotDataFont = Preferences.PlotDataFont;
        }

        /// <summary>
        /// Gets The style of this plot (a string token identifying the plot type, see class constants).
        /// This is part of the implementation of <see cref="PlotBase.PlotStyle">PlotStyle</see>
        /// </summary>
        public override string PlotStyle => "2D Beam";

        /// <summary>
        /// Prints the graph, first showing a dialog with a preview for the user to confirm the print request
        /// </summary>
        /// <param name="justPrint">flag indicating whether to skip the preview</param>
        public override void PrintPreview(bool justPrint = false)
        {
            PrintPreview(((MainWindow)System.Windows.Application.Current.MainWindow).TabbedWindowFrame.SwitchToPrintPreview, justPrint);
        }

        // Called when data changes,
        // necessary to keep up with the ResultCase visible state outside of this module
        public void OnChange(Change change, bool isVisible)
        {
            IXRARIX.Core.Utility.Debugging.CheckCondition(change != null);

            if (!CB.Controller.IsProjectOpen)
            {    // remember, this prevents us from initializing the layout manager
                return;
            }

            switch (change.Type)
            {
                case ChangeType.Project:
                case ChangeType.Data:
                case ChangeType.Units:
                case ChangeType.AnalysisDone: mDirty = true; break;
                case ChangeType.Window:
                    // Only FilterChange among window changes marks the graph dirty; other window
                    // changes fall through to the rebuild check and rebuild only if an earlier
                    // change left it dirty.
                    if (change is FilterChange)          // FilterChange tells us filters updated
                    {
                        mDirty = true;
                    }

                    break;
                default:
                    return;
            }

            if (isVisible && IsEnabled)
            {
                if (mDirty)
                {
                    if (ResultFilter.Filter.VisibleResultCase != null)
                    {
                        this.SetupGraph(MemberGraphFilter.Filter);
                        // Cleared only after a rebuild was attempted, so a change that arrives
                        // while hidden or without a result case is not lost.
                        mDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Set the data generating the plot. This will use current result case in FilterManager.
        /// </summary>
        /// <param name="objFilter"></param>
        /// <param name="fileName"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public override void SetupGraph(object objFilter, string fileName = null, int width = 0, int height = 0)
        {
            try
            {
                // The wait cursor is set before any early return, and the finally block always
                // resets it, including on the early returns below.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (objFilter == null || !(objFilter is MemberGraphFilter))
                {
                    return;
                }

                MemberGraphFilter mgFilter = (MemberGraphFilter)objFilter;
                // With no visible result case but existing results, the result cases are
                // initialized first so a case can be picked up.
                if (ResultFilter.Filter.VisibleResultCase == null && CB.Controller.Project.Results != null)
                {
                    ResultFilter.Filter.InitializeResultCases();
                }

                mpResultCase = ResultFilter.Filter.VisibleResultCase;

                // get member data
                if (!CB.Controller.IsProjectOpen || mpResultCase == null || mpResultCase.MemberResults == null || mpResultCase.MemberResults.Count() < 1)
                {
                    return;
                }

                // When no member result is selected, the first one stands in; with at least one
                // result present, the list is never empty after this.
                var selectedResults = mpResultCase.MemberResults.Where(d => d.IsSelected)?.ToList();
                if (selectedResults == null || selectedResults?.Count < 1)
                {
                    selectedResults = new List<MemberResult>();
                    selectedResults.Add(mpResultCase.MemberResults.First());
                }

                if (selectedResults.Count() < 1)
                {
                    return;
                }

                var filter = ResultFilter.Filter;

                // get results
                int nResults = mgFilter.CurrentResults.Count;
                if (nResults <= 0)
                {
                    return;
                }

                // clear the graph
                ClearGraphData();

                // Five title slots. Slot 0 holds product and version; slots 1 and 2 hold
                // "|"-separated cells. titleIndex tells SetTitles how many slots are filled.
                string[] titles = { "", "", "", "", "" };
                DateTime runDate = DateTime.Now;

                // titles
                bool hasLinkedMember = false;

                string title = CB.Controller.SmartProjectTitle;
                int titleIndex = 1;

                titles[0] = Controller<Project, Change>.ProductName + " " + Controller<Project, Change>.MajorVersion + "||";

                if (filter.VisibleResultCase != null)
                {
                    titles[1] = $"  Member: {mgFilter.GraphMember.Name}|{title}|{LicenseeInformation.Engineer}  ";
                    titles[2] = $"  Load Case: {filter.VisibleResultCase.FullName}|{LicenseeInformation.Company}|{runDate.ToShortDateString() + " - " + runDate.ToShortTimeString()}  ";
                    titleIndex = 3;
                }
                else
                {
                    titleIndex = 2;
                    titles[1] = $"  Member: {mgFilter.GraphMember.Name}|{title}|";
                }

                SetTitles(title, titles, titleIndex);

                // member results
                var result = filter.VisibleResultCase;
                if (result == null)
                {
                    return;
                }

                ResultCase second = null;
                if (hasLinkedMember)
                {
                    second = CB.Controller.Project.Results.Where(r => r.Parent.Name == result.Parent.Name).ToList().FirstOrDefault(r => r != result);
                    if (second == null)
                    {
                        return;
                    }
                }

                List<MemberResult> results = new List<MemberResult>();

                // construct a list of MemberResults along the member, taking care to proceed in order as member is constructed
                foreach (var m in mgFilter.GraphMember.Members)
                {
                    MemberResult r = result.MemberResults.FirstOrDefault(mr => mr.ModelObject.ID == m.ID);
                    if (r != null)
                    {
                        results.Add(r);
                    }
                }

                if (results.Count < 1)
                {
                    return;
                }

                List<MemberResult> secondResults = null;
                if (second != null)
                {
                    secondResults = new List<MemberResult>();

                    // construct a list of MemberResults along the member, taking care to proceed in order as member is constructed
                    foreach (var m in mgFilter.GraphMember.Members)
                    {
                        MemberResult r = second.MemberResults.FirstOrDefault(mr => mr.ModelObject.ID == m.ID);
                        if (r != null)
                        {
                            secondResults.Add(r);
                        }
                    }
                }

                if ((secondResults == null || secondResults.Count == 0) && hasLinkedMember)
                {
                    return;
                }

                // Total number of plotted points, summed over sub-members. For example,
                // sub-members with 5 and 7 locations give 12 points.
                int frameworkPoints = 0;
                foreach (MemberResult r in results)
                {
                    frameworkPoints += r.Locations;
                }

                // note GetValue for curvatures and deflections will fall back to values and if
                // the graphMember's axis and the current axis systems mismatch, this fall back will
                // result in the data being plotted being WRONG, even if there is NO indicator
                // of failure. However, if included here, this will allow the user to do understandable
                // things like switching axes without re-running the design/analysis, while not allowing
                // switching from local to global with out re-running.
                if (!SetupGraphCounts(nResults, frameworkPoints, 2, hasLinkedMember))
                {
                    return;
                }

                // deal with annotations
                double length = mgFilter.GraphMember.Length;
                string name = mgFilter.GraphMember.Node1.Name;
                SetXAnnotations(1, 0.0, name);
                name = mgFilter.GraphMember.Node2.Name;
                SetXAnnotations(2, Unit.unitFactor(ETUnit.LENGTH_LARGE_UNIT) * length, name);

                double[] xValues = new double[frameworkPoints];
                double cumOffset = 0.0;
                int locationIndex = 0;

                // Each offset is local to its sub-member, so the running sum of earlier sub-member
                // lengths is added. For example, with lengths 3 and 4, offset 1 in the second
                // sub-member plots at 4.
                foreach (MemberResult r in results)
                {                           // for each horizontal point on the graph
                    for (int j = 0; j < r.Locations; j++)
                    {
                        xValues[locationIndex] = Unit.unitFactor(ETUnit.LENGTH_LARGE_UNIT) * (r.Offset(j) + cumOffset);
                        locationIndex++;
                    }

                    cumOffset += r.Length;
                }

                // Series 0 holds the x axis; result series start at index 1.
                SetDataPoints(0, xValues, "Offset", ETUnit.LENGTH_LARGE_UNIT);

                int protoCount = frameworkPoints;
                if (hasLinkedMember)
                {
                    protoCount *= 2;
                }

                // One buffer is reused for every result series. This relies on SetDataPoints not
                // keeping a reference to it.
                double[] yValues = new double[protoCount];
                for (int i = 0; i < nResults; ++i)
                {                // for each result
                    int sectionOffset = 0;

                    // rUnit is set by GetResults and used to scale that series' values.
                    ETUnit rUnit = ETUnit.UNITLESS_UNIT;
                    double[] vals = MemberGraphFilter.GetResults(results, mgFilter.CurrentResults[i], out rUnit);

                    double rFactor = Unit.unitFactor(rUnit);

                    foreach (MemberResult r in results)
                    {           // for each sub-member
                        Member m = r.ModelObject;
                        bool reversed = mgFilter.GraphMember.IsReversed(m);

                        // vals is laid out per sub-member in the same order as results. When a
                        // sub-member runs against the graph member's direction, its block is read
                        // backwards so values line up with the increasing x offsets.
                        for (int j = 0; j < r.Locations; j++)
                        {
                            if (!reversed)
                            {
                                yValues[j + sectionOffset] = vals[j + sectionOffset] * rFactor;
                            }
                            else
                            {
                                yValues[j + sectionOffset] = vals[r.Locations - j - 1 + sectionOffset] * rFactor;
                            }
                        }

                        sectionOffset += r.Locations;
                    }

                    // Linked Member

                    if (hasLinkedMember && secondResults != null)
                    {
                        // Linked values go into the second half of the buffer, after
                        // frameworkPoints. They reuse rFactor from the first member's unit.
                        sectionOffset = 0;

                        double[] linkedVals = MemberGraphFilter.GetResults(secondResults, mgFilter.CurrentResults[i], out rUnit);

                        foreach (MemberResult r in secondResults)
                        {           // for each sub-member
                            Member m = r.ModelObject;
                            bool reversed = mgFilter.GraphMember.IsReversed(m);

                            for (int j = 0; j < r.Locations; j++)
                            {
                                if (!reversed)
                                {
                                    yValues[j + frameworkPoints + sectionOffset] = linkedVals[j + sectionOffset] * rFactor;
                                }
                                else
                                {
                                    yValues[j + frameworkPoints + sectionOffset] = linkedVals[r.Locations - j - 1 + sectionOffset] * rFactor;
                                }
                            }

                            sectionOffset += r.Locations;
                        }
                    }

                    this.SetDataPoints(i + 1, yValues, mgFilter.CurrentResults[i], rUnit);
                }

                // Stored before ChangeGraph so the redraw can use it.
                mHasConsistentLocalAxes = mgFilter.GraphMember.HasConsistentLocalAxes;

                // fileName, width and height are passed through; the graph is only redrawn after
                // every series is set.
                ChangeGraph(fileName, width, height);

                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Dispatcher.BeginInvoke(new Action(() => { Mouse.OverrideCursor = null; }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }
    }
}
