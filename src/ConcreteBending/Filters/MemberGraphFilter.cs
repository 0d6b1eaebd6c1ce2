/*
 * Holds the settings behind a member result graph: which beam is plotted and up to four result
 * curves, exposed as property-grid properties with dropdown choices. Result names map to force or
 * displacement components through two static dictionaries, and GetResults uses that mapping to
 * pull values and a unit out of MemberResult objects. OnChange clears the chosen member and resets
 * the curves to the defaults in MemberGraphStyleSettings, then asks the MemberView to rebuild the
 * graph. Every property change also rebuilds the graph through OnPropertyChanged. The constructor
 * stores itself in a static field read through Filter, so the most recently built filter is the
 * one returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using IXRARIX.Core;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.ConcreteBending.Controls;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Graphics.Views;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Graphics.Plotting;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Filters
{
    public class MemberGraphFilter : UIPlot
    {
        /// <summary>
        /// The keys are the strings kept in mCurrentResults and offered in the plot dropdowns.
        /// GetResults treats Mx, My and Mz as moments, so "Moment" and "Torsion" report MOMENT_UNIT
        /// while "Shear" reports FORCE_UNIT.
        /// </summary>
        public static Dictionary<string, MemberForce> ForceResults =
           new Dictionary<string, MemberForce>
        {
            { "Shear", MemberForce.Vy },
            { "Moment", MemberForce.Mz },
            { "Torsion", MemberForce.Mx },
        };

        public static Dictionary<string, MemberDisplacement> DisplacementResults =
            new Dictionary<string, MemberDisplacement>
         {
            { "Displacement", MemberDisplacement.GlobalDZ },
         };

        /// <summary>
        /// One row of default curves, read column by column by updateCurrentResultPlots. Static
        /// initializers run in textual order, so ForceResults and DisplacementResults are already
        /// filled when DispName and ForceName run here; the row resolves to "Displacement",
        /// "Shear", "Moment", "Torsion" and two empty slots.
        /// </summary>
        public static string[,] MemberGraphStyleSettings = new string[,]
        {
                    { DispName(MemberDisplacement.GlobalDZ), ForceName(MemberForce.Vy), ForceName(MemberForce.Mz), ForceName(MemberForce.Mx), "", ""}
        };

        public enum PlotStyle { CUSTOM_GRAPH };

        private readonly MemberView mView = null;
        /// <summary>
        /// Ordered names of the curves shown; index 0 backs Plot1, index 1 backs Plot2, and so on.
        /// </summary>
        private readonly List<string> mCurrentResults;
        /// <summary>
        /// Null means no member has been chosen yet; the MemberName getter then fills it from the
        /// current selection.
        /// </summary>
        private string mMemberName = null;

        public MemberGraphFilter(MemberView view) : base(view)
        {
            Debugging.AssertObject(view, "view sent to MemberGraphFilter");
            mView = view;
            mCurrentResults = new List<string>();

            Reset();

            // Each new filter replaces the static instance returned by Filter.
            mInstance = this;
        }

        private static MemberGraphFilter mInstance = null;

        [Browsable(false)]
        public static MemberGraphFilter Filter
        {
            get
            {
                Debugging.AssertCondition(mInstance != null, "Null member graph filter");
                return mInstance;
            }
        }

        public void OnChange(Change change)
        {
            // Project and criteria changes only reset state without redrawing; the other cases
            // redraw only when the member graph is or becomes the active view.
            switch (change.Type)
            {
                case ChangeType.Project:
                case ChangeType.Criteria:
                    Reset();
                    break;

                case ChangeType.Window:
                case ChangeType.Units:
                    if (change is ViewTypeChange)
                    {
                        if (((ViewTypeChange)change).Mode == GraphicMode.MemberGraph) SetupGraph();
                    }
                    else SetupGraphIfVisible();
                    break;

                case ChangeType.Selection:
                    // Cleared even when the graph is hidden, so the next MemberName read
                    // re-derives the member from the new selection.
                    mMemberName = null;
                    if (BaseGraphics.ActiveViewType != GraphicMode.MemberGraph) break;
                    Reset();
                    SetupGraph();
                    break;

                case ChangeType.Data:
                case ChangeType.AnalysisDone:
                    Reset();
                    SetupGraphIfVisible();
                    break;
            }
        }


        [Browsable(false)]
        public IReadOnlyList<string> CurrentResults
        {
            get
            {
                return mCurrentResults;
            }
        }

        [Browsable(false)]
        public MemberList GraphMember
        {
            get
            {
                // "Selected" yields an empty MemberList. A name with no matching beam falls back
                // to the first beam, and a project without beams yields null.
                string name = MemberName;
                if (name == "Selected") return new MemberList();
                if (name != null && name.Length > 0 && CB.Controller.Project.Beams.Count() > 0)
                {
                    Member m = CB.Controller.Project.Beams.FirstOrDefault(mm => mm.Name == name);
                    if (m != null) return new MemberList(m);
                    return new MemberList(CB.Controller.Project.Beams.ElementAt(0));
                }
                else if (CB.Controller.Project.Beams.Count() > 0) return new MemberList(CB.Controller.Project.Beams.ElementAt(0));
                return null;
            }
        }

        /// <summary>
        /// Joins the per-result arrays end to end. For two results with 11 and 9 locations the
        /// array has 20 entries and the second result starts at offset 11. The unit returned is the
        /// one from the last result; an empty list gives an empty array and UNITLESS_UNIT.
        /// </summary>
        public static double[] GetResults(List<MemberResult> res, string resultName, out ETUnit unit)
        {
            int locationCount = 0;
            unit = ETUnit.UNITLESS_UNIT;
            foreach (MemberResult m in res) locationCount += m.Locations;

            double[] results = new double[locationCount];
            int offset = 0;
            foreach (MemberResult s in res)
            {

                double[] r = GetResults(s, resultName, out unit);
                for (int t = 0; t < s.Locations; t++) results[t + offset] = r[t];
                offset += s.Locations;
            }
            return results;
        }

        /// <summary>
        /// Force names are checked before displacement names; a name in neither dictionary returns
        /// null with UNITLESS_UNIT.
        /// </summary>
        private static double[] GetResults(MemberResult res, string resultName, out ETUnit unit)
        {
            unit = ETUnit.UNITLESS_UNIT;
            if (isUsed(resultName) == false) return null;

            if (ForceResults.Keys.Contains(resultName) == true)
            {
                MemberForce res1 = ForceResults[resultName];
                unit = ETUnit.FORCE_UNIT;
                if (res1 == MemberForce.Mx || res1 == MemberForce.My || res1 == MemberForce.Mz) unit = ETUnit.MOMENT_UNIT;
                return res.Values(res1).ToArray();
            }
            else if (DisplacementResults.Keys.Contains(resultName) == true)
            {
                unit = ETUnit.LENGTH_SMALL_UNIT;
                MemberDisplacement res1 = DisplacementResults[resultName];
                return res.Values(res1).ToArray();
            }

            return null;
        }

        [Category("Graph Details")]
        [DisplayName("Member")]
        [StringComboBox]
        public string MemberName
        {
            get
            {
                // With a project open and no stored name, one selected beam gives its name,
                // several give "Selected", and none give the first beam's name. Without a project
                // or beams the stored name is cleared.
                if (CB.Controller.IsProjectOpen == true && CB.Controller.Project.Beams.Count() > 0)
                {
                    IReadOnlyList<Member> members = CB.Controller.Project.Beams;

                    if (mMemberName == null)
                    {
                        int count = members.Count(m => m.IsSelected == true);
                        if (count == 1) mMemberName = members.First(m => m.IsSelected == true).Name;
                        else if (count > 1) mMemberName = "Selected";
                        else mMemberName = members.ElementAt(0).Name;
                    }
                }
                else
                {
                    mMemberName = null;
                }
                return mMemberName;
            }
            set
            {
                if (mMemberName != value)
                {
                    // Changing the member calls SetupMemberPlotFilter, which puts the curve list
                    // back to the defaults before the redraw.
                    mMemberName = value;

                    SetupMemberPlotFilter();
                    OnPropertyChanged("MemberName");
                }
            }
        }

        [Category("Member Plots")]
        [DisplayName("Plot 1")]
        [StringComboBox]
        public string Plot1
        {
            get
            {
                return mCurrentResults.Count > 0 ? mCurrentResults[0] : "Not Used";
            }
            set
            {
                // A value already used by any slot is ignored, so no curve appears twice. "Not
                // Used" removes the entry and shifts later curves down one slot. When the list is
                // shorter than this slot, the value is appended at its end: with ["Shear"],
                // setting Plot3 to "Moment" gives ["Shear","Moment"], so it then reads back as
                // Plot2.
                if (mCurrentResults.Contains(value) == false)
                {
                    if (value == "Not Used") { if (mCurrentResults.Count > 0) mCurrentResults.RemoveAt(0); }
                    else if (mCurrentResults.Count < 1) mCurrentResults.Add(value);
                    else mCurrentResults[0] = value;
                    OnPropertyChanged("Plot1");
                }
            }
        }

        [Category("Member Plots")]
        [DisplayName("Plot 2")]
        [StringComboBox]
        public string Plot2
        {
            get
            {
                return mCurrentResults.Count > 1 ? mCurrentResults[1] : "Not Used";
            }
            set
            {
                // Same rules as Plot1, applied to index 1.
                if (mCurrentResults.Contains(value) == false)
                {
                    if (value == "Not Used") { if (mCurrentResults.Count > 1) mCurrentResults.RemoveAt(1); }
                    else if (mCurrentResults.Count < 2) mCurrentResults.Add(value);
                    else mCurrentResults[1] = value;
                    OnPropertyChanged("Plot2");
                }
            }
        }

        [Category("Member Plots")]
        [DisplayName("Plot 3")]
        [StringComboBox]
        public string Plot3
        {
            get
            {
                return mCurrentResults.Count > 2 ? mCurrentResults[2] : "Not Used";
            }
            set
            {
                // Same rules as Plot1, applied to index 2.
                if (mCurrentResults.Contains(value) == false)
                {
                    if (value == "Not Used") { if (mCurrentResults.Count > 2) mCurrentResults.RemoveAt(2); }
                    else if (mCurrentResults.Count < 3) mCurrentResults.Add(value);
                    else mCurrentResults[2] = value;
                    OnPropertyChanged("Plot3");
                }
            }
        }

        [Category("Member Plots")]
        [DisplayName("Plot 4")]
        [StringComboBox]
        public string Plot4
        {
            get
            {
                return mCurrentResults.Count > 3 ? mCurrentResults[3] : "Not Used";
            }
            set
            {
                // Same rules as Plot1, applied to index 3.
                if (mCurrentResults.Contains(value) == false)
                {
                    if (value == "Not Used") { if (mCurrentResults.Count > 3) mCurrentResults.RemoveAt(3); }
                    else if (mCurrentResults.Count < 4) mCurrentResults.Add(value);
                    else mCurrentResults[3] = value;
                    OnPropertyChanged("Plot4");
                }
            }
        }

        public override void ShowDialog(string propertyName)
        {
            // Only the "CustomizeDialog" property opens a dialog; any other name does nothing.
            if (propertyName == "CustomizeDialog")
            {
                if (mView != null) mView.DoCustomizeDialog();
            }
        }

        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            if (CB.Controller.IsProjectOpen)
            {
                if (propertyName == "MemberName")
                {
                    List<String> names = CB.Controller.Project.Beams.Select(s => s.Name).ToList();
                    // "Selected" is offered first only when at least one beam is selected,
                    // matching the value the MemberName getter can produce.
                    if (CB.Controller.Project.Beams.Count(m => m.IsSelected == true) > 0) names.Insert(0, "Selected");
                    return names;
                }
                else if (propertyName.Contains("Plot"))
                {
                    List<string> options = new List<string>();
                    // The slot number is the last character of the property name, so "Plot3" gives
                    // 3; the name has to end in a digit for int.Parse to succeed.
                    int index = int.Parse(propertyName[propertyName.Length - 1].ToString());
                    List<string> currentItems = new List<string>();
                    for (int ctr = 0; ctr < mCurrentResults.Count; ctr++)
                    {
                        // Curves held by the other slots are left out of the choices, while this
                        // slot's own current value stays available.
                        if (ctr != (index - 1)) currentItems.Add(mCurrentResults[ctr]);
                    }

                    foreach (string s in ForceResults.Keys)
                    {
                        if (isUsed(s) == true)
                        {
                            if (currentItems.Contains(s) == false) options.Add(s);
                        }
                    }

                    foreach (string d in DisplacementResults.Keys)
                    {
                        if (isUsed(d) == true)
                        {
                            if (currentItems.Contains(d) == false) options.Add(d);
                        }
                    }

                    // The resulting order is "Not Used", then force names, then displacement
                    // names, each in dictionary order.
                    options.Insert(0, "Not Used");
                    return options;
                }
            }
            // Unknown properties, and every property when no project is open, get an empty list.
            return new List<string>();
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // With no project open, every property of the filter is hidden.
            if (CB.Controller.IsProjectOpen == false) return false;
            return base.Visible(propertyName, categoryName);
        }


        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Every property change, including those raised by the setters above, triggers a full
            // graph rebuild.
            SetupGraph();
        }

        private void SetupGraphIfVisible()
        {
            if (BaseGraphics.ActiveViewType == GraphicMode.MemberGraph) SetupGraph();
        }

        private void SetupGraph()
        {
            if (mView != null) mView.SetupGraph(this, null, 0, 0);
        }

        private void Reset()
        {
            // With no project open the list stays empty, so every plot slot reads "Not Used".
            mCurrentResults.Clear();
            mMemberName = null;

            if (CB.Controller.IsProjectOpen) SetupMemberPlotFilter();
        }

        private void SetupMemberPlotFilter()
        {
            updateCurrentResultPlots();
        }

        private void updateCurrentResultPlots()
        {
            mCurrentResults.Clear();
            // Reads the first MAX_SUBGRAPH_COUNT columns of row 0; empty strings are skipped, so
            // the list stays packed from index 0.
            for (int i = 0; i < PlotBase.MAX_SUBGRAPH_COUNT; i++)
            {
                if (MemberGraphStyleSettings[0, i].Length > 0) mCurrentResults.Add(MemberGraphStyleSettings[0, i]);
            }
        }

        private static bool isUsed(string result)
        {
            // With no project every result counts as unused, so the dropdowns offer only "Not
            // Used" and GetResults yields null.
            if (CB.Controller.IsProjectOpen == false) return false;

            if (result == "Shear")
                {
                    return true;
                }
                else if (result == "Moment")
                {
                    return true;
                }
                else if (result == "Torsion")
                {
                    return true;
                }
                else if (result == "Displacement")
                {
                    return true;
                }

            // Any name other than the four known ones fails the assertion, then is still reported
            // as used.
            Debugging.AssertCondition(false, "Bad result string in MemberGraphFilter");
            return true;
        }

        public static string DispName(MemberDisplacement disp)
        {
            // Reverse lookup returning the first key mapped to the component; an unmapped
            // component gives an empty string, which updateCurrentResultPlots skips.
            if (DisplacementResults.Values.Contains(disp) == true)
            {
                return DisplacementResults.First(k => k.Value == disp).Key;
            }
            return "";
        }

        public static string ForceName(MemberForce disp)
        {
            // Same reverse lookup over ForceResults.
            if (ForceResults.Values.Contains(disp) == true)
            {
                return ForceResults.First(k => k.Value == disp).Key;
            }
            return "";
        }
    }
}
