/*
 * Keeps a WPF status list in step with the project's calculation pipeline. OnChange receives each
 * pipeline change and rebuilds the matching section of StatusItem entries for meshing, stability,
 * analysis or design, reading state from the shared CB.Controller.Project. Sections follow
 * pipeline order, and most updates first remove their own and later sections with CleanType so
 * downstream results from an earlier run do not remain after an upstream stage reruns. Entries can
 * carry report tables fetched from TableFactory. Clicking an entry either switches the main window
 * to the Results or Design view or opens its tables in a report.
 */
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.Results;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;
using ResultTables = IXRARIX.ConcreteBending.Data.Reporting.ResultTables;

namespace IXRARIX.ConcreteBending.Controls
{
    public partial class ProjectStatus : UserControl
    {
        /// <summary>
        /// Bound as the list's ItemsSource, so every Add, Remove and Clear shows in the UI at once;
        /// entries appear in insertion order, which is why the update methods append sections stage
        /// by stage.
        /// </summary>
        readonly ObservableCollection<StatusItem> mStatusItems;
        public ProjectStatus()
        {
            mStatusItems = new ObservableCollection<StatusItem>();

            InitializeComponent();
            // Pointing the DataContext at the control itself lets XAML bindings resolve against
            // its own members.
            this.DataContext = this;

            // Must follow InitializeComponent, which creates mStatusList.
            mStatusList.ItemsSource = mStatusItems;
        }

        internal IReadOnlyList<StatusItem> Items => mStatusItems;

        /// <summary>
        /// The clicked item is found by matching the TextBlock's text to StatusText, so when two
        /// entries share a heading the first one wins. A click outside a TextBlock compares against
        /// null and normally finds nothing.
        /// </summary>
        void mStatisList_MouseClick(object sender, MouseButtonEventArgs e)
        {
            var tb = e.OriginalSource as TextBlock;

            var item = mStatusItems.FirstOrDefault(s => s.StatusText == tb?.Text);
            if (item == null) return;

            // Only the literal names "Results View" and "Design View" navigate, and only for
            // entries without tables; any other Control value does nothing here.
            if (!item.Tables.Any() && !string.IsNullOrWhiteSpace(item.Control))
            {
                if (item.Control == "Results View")
                {
                    ((MainWindow)Application.Current.MainWindow).TabbedWindowFrame.SwitchToResultsView();
                }
                if (item.Control == "Design View")
                {
                    ((MainWindow)Application.Current.MainWindow).TabbedWindowFrame.SwitchToDesignView();
                }
            }
            // Underlined entries open their tables in the report; the null-conditional guard skips
            // entries whose Tables is null or empty.
            if (item.Decorations.Equals(TextDecorations.Underline))
            {
                if (item.Tables?.Any() ?? false)
                {
                    ((MainWindow)Application.Current.MainWindow).TabbedWindowFrame.SwitchToReport(item.Tables);
                }
            }
        }

        /// <summary>
        /// Only the first matching branch runs, so the order of tests decides the outcome. For
        /// example, a DesignDone change that also sets DeleteUnityChecks goes to
        /// UpdateDesignStatus(false), not RedoDesignStatus, and an AreaLoadsDone change without an
        /// error updates nothing.
        /// </summary>
        internal void OnChange(Change change)
        {
            if (change.Type == ChangeType.MeshingDone || change.DeleteMesh)
            {
                UpdateMeshingStatus();
            }
            else if (change.Type == ChangeType.MemberMeshingDone)
            {
                UpdateMemberMeshingStatus();
            }
            else if (change.Type == ChangeType.StabilityDone || change.DeleteStability)
            {
                UpdateStabilityStatus();
            }
            else if (change.Type == ChangeType.AnalysisDone)
            {
                UpdateAnalysisStatus();
            }
            else if (change.Type == ChangeType.DesignDone)
            {
                UpdateDesignStatus(false);
            }
            else if (change.Type == ChangeType.AreaLoadsDone && change.HasError)
            {
                UpdateLoadGenerationStatus();
            }
            else if (change.DeleteUnityChecks)
            {
                RedoDesignStatus(true);
            }
        }

        /// <summary>
        /// Meshing is the first stage, so the whole list is cleared and every later section
        /// disappears until its own change arrives.
        /// </summary>
        void UpdateMeshingStatus()
        {
            mStatusItems.Clear();

            AddItem(GenericItem.Seperator);

            var mesh = CB.Controller.Project.MeshingInfo;
            if (mesh?.HasError == true)
            {
                var e = mesh.Error;
                // Error details are word-wrapped at 30 only when present; otherwise the entry gets
                // no description.
                AddItem(new GenericItem(StatusType.Failure, e.Heading, null,
                    e.Details.Any() ? StringHelpers.WordWrap(e.Details, 30) : null,
                    GetTables(t => t.Title == "Warnings/Errors")));
            }
            else if (CB.Controller.Project.MeshingInfo?.HasWarning == true)
            {
                AddItem(new GenericItem(StatusType.Warning, "Meshing Done",
                    null, CB.Controller.Project.MeshingInfo.CombinedWarning()));
            }
            else
            {
                // With no mesh there is no plate count to report, so a failure entry ends the
                // section.
                if (CB.Controller.Project.Model.Mesh == null)
                {
                    AddItem(new GenericItem(StatusType.Failure, "No Mesh",
                        null, "No meshing information exists."));
                    return;
                }
                AddItem(
                    new GenericItem(StatusType.Okay, "Meshing Done",
                        null, $"Meshing was successful, meshed plate count = {CB.Controller.Project.Model.Mesh.DataPlates.Count()}."));
            }
        }

        /// <summary>
        /// Nothing is removed first, so on error the entry is appended after whatever sections are
        /// already present; a successful member meshing adds nothing.
        /// </summary>
        void UpdateMemberMeshingStatus()
        {
            var error = CB.Controller.Project.Model.MemberMeshResults?.TaskInfo?.Error?.Heading;
            if (error != null)
            {
                AddItem(new GenericItem(StatusType.Failure, "Member Meshing Error",
                    null, error,
                    GetTables(t => t.GetType() == typeof(MemberMeshingError))));
            }
        }

        void UpdateStabilityStatus()
        {
            // We don't know if the analysis is done or not. So we remove everything after this
            CleanType<DesignItem>();
            // Stability entries are rebuilt from scratch, so they are removed along with the later
            // stages.
            CleanType<AnalysisItem>();
            CleanType<StabilityItem>();

            mStatusItems.AddRange(CB.Controller.Project.Stability.Select(s => new StabilityItem(s)));
            // A run that faulted has no items, only the error in its task info.
            var info = CB.Controller.Project.StabilityInfo;
            // The failure entry is added only when no stability items were produced, so a run that
            // produced items shows those instead.
            if (info?.HasError == true && !CB.Controller.Project.Stability.Any())
            {
                AddItem(new StabilityItem(new StabilityMessage("Stability Failed",
                    StringHelpers.WordWrap(info.Error.FullMessage, 50), CurrentStatus.FAILED)));
            }

            // A failed stability run ends the list here; analysis is not shown as pending when it
            // cannot follow.
            if (mStatusItems.OfType<StabilityItem>().Any(i => i.StatusType == StatusType.Failure)) return;

            AddAnalysisSection();
        }

        /// <summary>
        /// Placeholder only: the next UpdateAnalysisStatus or UpdateLoadGenerationStatus removes
        /// every AnalysisItem, including this one.
        /// </summary>
        void AddAnalysisSection()
        {
            AddItem(AnalysisItem.Seperator);
            AddItem(new AnalysisItem(StatusType.Warning, "Working on Results", null,
                "Analysis results are not available yet."));
        }

        /// <summary>
        /// Reached only for an AreaLoadsDone change that has an error; design entries are removed
        /// as well because design cannot run without analysis.
        /// </summary>
        void UpdateLoadGenerationStatus()
        {
            // A failed load generation stops the pipeline before analysis, so its error replaces
            // the "Working on Results" entry.
            CleanType<DesignItem>();
            CleanType<AnalysisItem>();

            AddItem(AnalysisItem.Seperator);
            AddItem(new AnalysisItem(StatusType.Failure, "Load Generation Failed", null,
                StringHelpers.WordWrap(CB.Controller.Project.LoadGenerationInfo.Error.FullMessage, 50)));
        }

        /// <summary>
        /// A failed analysis stops after its message. Otherwise the statics check and a design
        /// section follow, with deleteUnityChecks true so design shows as pending until DesignDone.
        /// </summary>
        void UpdateAnalysisStatus()
        {
            // We don't know if design is done or not. So we remove everything after this
            CleanType<DesignItem>();
            CleanType<AnalysisItem>();

            AddItem(AnalysisItem.Seperator);
            AddAnalysisMessage();

            if (CB.Controller.Project.AnalysisInfo.HasError) return;

            AddStaticsCheck();
            AddDesignCategory(true);
        }

        /// <summary>
        /// Each entry's "Results View" control means a click switches to the results view, since
        /// these entries carry no tables.
        /// </summary>
        void AddAnalysisMessage()
        {
            var info = CB.Controller.Project.AnalysisInfo;
            if (info.HasError)
            {
                AddItem(new AnalysisItem(StatusType.Failure, "Analysis Failed",
                    "Results View", StringHelpers.WordWrap(info.Error.FullMessage, 50)));
            }
            else if (CB.Controller.Project.AnalysisInfo.HasWarning)
            {
                AddItem(new AnalysisItem(StatusType.Warning, "Analysis Done",
                    "Results View", info.CombinedWarning() + "\nClick for more information."));
            }
            else
            {
                AddItem(new AnalysisItem(StatusType.Okay, "Analysis Done",
                    "Results View", "Analysis was successful.\nClick for more information."));
            }
        }

        /// <summary>
        /// Only the exact string "OK" counts as a pass; any other status string produces a failure
        /// entry whose heading appends that string.
        /// </summary>
        void AddStaticsCheck()
        {
            string maxErrString = GetStaticsErrorString();
            if (maxErrString == "OK")
            {
                AddItem(new AnalysisItem(StatusType.Okay,
                    "Statics Check " + maxErrString, null,
                    "All statics checks have been passed.\nClick for more information.",
                    GetTables(t => t.Title == "Statics Check Information")));
            }
            else
            {
                // With no analysis error the description is empty, but the statics tables are
                // still attached.
                AddItem(new AnalysisItem(StatusType.Failure,
                    "Statics Check " + maxErrString, null,
                    CB.Controller.Project.AnalysisInfo.Error != null ?
                        CB.Controller.Project.AnalysisInfo.Error.Heading + "\nClick for more information" : "",
                    GetTables(t => t.Title == "Statics Check Information")));
            }
        }

        /// <summary>
        /// Takes the status of the result case with the largest statics error. For errors 0.001,
        /// 0.02 and 0.005 it returns Status() of the 0.02 case. The strict comparison keeps the
        /// earlier case on ties, and if every error is 0 or no case has a statics check, the result
        /// stays "OK".
        /// </summary>
        static string GetStaticsErrorString()
        {
            // Determine overall status based on max error reported
            double maxErr = 0.0;
            string maxErrString = "OK";
            foreach (var rc in CB.Controller.Project.Results)
            {
                if (rc.StaticsCheck != null)
                {
                    GlobalDOF worstDOF;
                    double err = ResultTables.StaticsCheckTable.GetMaxError(rc.StaticsCheck, out worstDOF);
                    if (err > maxErr)
                    {
                        maxErr = err;
                        maxErrString = ResultTables.StaticsCheckTable.Status(rc.StaticsCheck);
                    }
                }
            }

            return maxErrString;
        }

        /// <summary>
        /// Used after a successful analysis: adds the design separator, then the status entry.
        /// </summary>
        void AddDesignCategory(bool deleteUnityChecks)
        {
            AddItem(DesignItem.Seperator);
            AddDesignStatus(deleteUnityChecks);

        }
        void AddDesignStatus(bool deleteUnityChecks)
        {
            // The ACI 350 warning comes first in the design section, ahead of the pending or final
            // design status.
            AddACI350Warning();

            // While unity checks are being deleted or not yet computed, only a pending entry is
            // shown and DesignInfo is not read.
            if (deleteUnityChecks)
            {
                AddItem(new DesignItem(StatusType.Warning, "Working on Design",
                    null, "Design results are not available yet."));
                return;
            }

            // A missing DesignInfo is reported as a failure and ends the method, so no later
            // checks read it.
            if (CB.Controller.Project.DesignInfo == null)
            {
                AddItem(new DesignItem(StatusType.Failure, "Design Failed", "Design View", "No Design Information"));
                return;
            }
            else if (CB.Controller.Project.DesignInfo.HasError)
            {
                string heading = CB.Controller.Project.DesignInfo.Error.Heading;
                AddItem(new DesignItem(StatusType.Failure, "Design Failed", "Design View", heading));
            }
            else if (CB.Controller.Project.DesignInfo.HasWarning)
            {
                AddItem(new DesignItem(StatusType.Warning, "Design Done", "Design View",
                    CB.Controller.Project.DesignInfo.CombinedWarning() + "\nClick for more information."));
            }
            else
            {
                AddItem(new DesignItem(StatusType.Okay, "Design Done",
                    "Design View", "Design was successful.\nClick for more information."));
            }
        }

        /// <summary>
        /// Called on DesignDone with false, so the final design status is shown. Nothing is added
        /// when analysis has never run.
        /// </summary>
        void UpdateDesignStatus(bool deleteUnityChecks)
        {
            CleanType<DesignItem>();

            if (CB.Controller.Project.AnalysisInfo == null) return;

            AddItem(DesignItem.Seperator);
            AddDesignStatus(deleteUnityChecks);

            // The plate separator appears only when punching groups or design plates exist, but
            // AddPlateChecks runs either way, so member checks can still appear below.
            if (CB.Controller.Project.Design.DesignPunchingGroups.Any() ||
                CB.Controller.Project.Design.DesignPlates.Any())
            {
                AddItem(DesignItem.PlateSeperator);
            }

            AddPlateChecks();
        }

        /// <summary>
        /// Rebuilds only the design header and status with no per-check entries; OnChange uses it
        /// when unity checks are deleted, which shows the pending entry.
        /// </summary>
        void RedoDesignStatus(bool deleteUnityChecks)
        {
            CleanType<DesignItem>();

            if (CB.Controller.Project.AnalysisInfo != null)
            {
                AddItem(DesignItem.Seperator);
                AddDesignStatus(deleteUnityChecks);
            }
        }

        /// <summary>
        /// Each check family is added independently, in a fixed order: punching, plate, then member
        /// checks.
        /// </summary>
        void AddPlateChecks()
        {
            if (CB.Controller.Project.Design.DesignPunchingGroups.Any())
            {
                AddPunchingCheckItem();
            }
            if (CB.Controller.Project.Design.HavePlateChecks)
            {
                AddPlateCheckItems();
            }
            if (CB.Controller.Project.Design.HaveMemberChecks)
            {
                AddMemberDesignCheckItems();
            }
        }

        void AddPunchingCheckItem()
        {
            // Called only when punching groups exist, because Max throws on an empty sequence.
            double max = CB.Controller.Project.Design.DesignPunchingGroups.Max(dp => dp.Check.WorstCaseUnity);
            AddItem(new DesignItem("Punching Shear",
                GetTables(t => t.Title.Contains("Punching Shear Capacity")), max, false));
        }

        void AddPlateCheckItems()
        {
            // Each plate check type is guarded by Any, so the following Max never sees an empty
            // sequence.
            if (CB.Controller.Project.Design.DesignPlates.Any(dp => dp.Check.FlexureChecks.Any()))
            {
                double max = CB.Controller.Project.Design.DesignPlates.SelectMany(dp => dp.Check.FlexureChecks).Max(fc => fc.Unity);
                AddItem(new DesignItem("Slab Flexural Steel",
                    GetTables(t => t.Title.Contains("Flexure Design:")), max, true));
            }

            if (CB.Controller.Project.Design.DesignPlates.Any(dp => dp.Check.ShearChecks.Any()))
            {
                double max = CB.Controller.Project.Design.DesignPlates.SelectMany(dp => dp.Check.ShearChecks).Max(fc => fc.Unity);
                AddItem(new DesignItem("Slab Shear",
                    GetTables(t => t.Title == "Shear Design"), max, false));
            }

            // Check?.Error lets plates without a check object count as having no error.
            if (CB.Controller.Project.Design.DesignPlates.Any(p => p.Check?.Error != null))
            {
                AddItem(new DesignItem(StatusType.Failure, "Plate Design Errors", 
                    "Design View", "Plate Design Failed", GetTables(t => t.Title == "Plate Design Errors")));
            }
        }

        /// <summary>
        /// Six fixed member check types follow, each showing the largest unity among all members
        /// for that type.
        /// </summary>
        void AddMemberDesignCheckItems()
        {
            AddItem(DesignItem.MemberSeperator);
            AddMemberErrorOrWarning();

            AddMemberCheckStatusItem("Flexure", IXRARIX.Design.Members.Results.CheckType.StrongFlexure, "Beam Flexural Strength");
            AddMemberCheckStatusItem("Shear", IXRARIX.Design.Members.Results.CheckType.StrongShear, "Beam Shear Strength");
            AddMemberCheckStatusItem("Torsion", IXRARIX.Design.Members.Results.CheckType.Torsion, "Beam Torsional Strength");
            AddMemberCheckStatusItem("Min Flexural Steel", IXRARIX.Design.Members.Results.CheckType.MinLongSteel, "Beam Flexural Minimum Steel");
            AddMemberCheckStatusItem("Trans. Min Steel Area", IXRARIX.Design.Members.Results.CheckType.MinTransArea, "Beam Transverse Min. Steel Area");
            AddMemberCheckStatusItem("Trans. Min Steel Spacing", IXRARIX.Design.Members.Results.CheckType.MinTransSpacing, "Beam Transverse Min. Steel Spacing");
        }

        void AddMemberErrorOrWarning()
        {
            // Errors take precedence: when any member has errors, the warnings entry is skipped.
            if (CB.Controller.Project.Design.DesignMembers.Any(m =>
                m.Check?.Errors.Any() ?? false))
            {
                AddItem(new DesignItem(StatusType.Failure, "Errors Exist", null,
                    "Click for Beam Design Summary table", GetTables(
                        t => t.Title == "Beam Design Summary")));
                return;
            }

            if (CB.Controller.Project.Design.DesignMembers.Any(m =>
                m.Check?.Warnings.Any() ?? false))
            {
                AddItem(new DesignItem(StatusType.Warning, "Warnings Exist", null,
                    "Click for Beam Design Summary table", GetTables(
                        t=>t.Title == "Beam Design Summary")));
            }
        }

        void AddMemberCheckStatusItem(string name, IXRARIX.Design.Members.Results.CheckType type, string tableTitle)
        {
            // A member without a check, or without a check of this type, counts as 0, so the
            // reported maximum is 0 when no member has that check.
            double maxUnity = CB.Controller.Project.Design.DesignMembers.Max(
                m => m.Check?.WorstCheckByType(type)?.Unity.Ratio ?? 0);

            AddItem(new DesignItem(name, GetTables(t => t.Title == tableTitle), maxUnity, false));
        }

        void AddACI350Warning()
        {
            var criteria = CB.Controller.Project.Criteria;
            var caseSpec = criteria.ConcreteCriteria.CodeType;

            // Collects service cases that appear in strength combinations included in the
            // analysis, are not empty for the project type, and are not themselves included in the
            // analysis.
            var cases = CB.Controller.Project.LoadManager.FactoredCombinations
                .Where(fc => fc.IncludeInAnalysis && fc.CombinationType == CombinationType.Strength)
                .SelectMany(fc => fc.CasesAndFactors.Keys).Where(sc => !sc.Empty(criteria.ProjectType) && !sc.IncludeInAnalysis);

            // The warning needs both an ACI 350 design specification and at least one such service
            // case.
            if (ConcreteCodes.IsACI350Spec(caseSpec) & cases.Any())
            {
                AddItem(new DesignItem(StatusType.Warning, "Analyze Service Cases",
                    null, $"Service cases must be analyzed when the Design Specification is set to {ConcreteCodes.Name(caseSpec)}."));
            }
        }

        void AddItem(StatusItem item)
        {
            mStatusItems.Add(item);
        }

        /// <summary>
        /// Filters the factory's current tables at call time; ToList takes a snapshot, so the entry
        /// keeps the tables that existed when it was built.
        /// </summary>
        static IReadOnlyList<IReportTable> GetTables(Func<IReportTable, bool> predicFunc)
        {
            return TableFactory.Instance.Tables.Where(predicFunc).ToList();
        }

        /// <summary>
        /// Removes every item of type T, including subclasses, one at a time; each Remove raises
        /// its own collection change notification.
        /// </summary>
        void CleanType<T>() where T : StatusItem
        {
            while (mStatusItems.OfType<T>().Any())
            {
                mStatusItems.Remove(mStatusItems.OfType<T>().FirstOrDefault());
            }
        }

    }
}
