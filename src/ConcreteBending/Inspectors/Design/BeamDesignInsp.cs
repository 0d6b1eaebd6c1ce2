/*
 * Lets the user inspect and edit the currently selected design members of an open project.
 * TryConstruct and GetUIObjects wrap each selected member in a UIBeamDesign, and edits collect as
 * templates on those wrappers. OnObjectsModified turns each template into an original/template
 * pair for the controller and then clears the templates. One picture window, shared by all
 * instances, is created on first request and shown for the reinforcement definitions property.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.UI.Dialogs;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Design
{
    public class BeamDesignInsp : BaseInspector<UIBeamDesign>
    {
        /// <summary>
        /// Static, so after it is first created the same window is reused by every inspector
        /// instance.
        /// </summary>
        private static PictureWindow mBeamReinfWindow;

        public static BeamDesignInsp TryConstruct()
        {
            // Returns null rather than an empty inspector when nothing is selected.
            return GetUI().Map(beams =>
            {
                if (!beams.Any())
                {
                    return null;
                }
                return new BeamDesignInsp(beams);
            });
        }

        private static IEnumerable<UIBeamDesign> GetUI()
        {
            if (CB.Controller.IsProjectOpen)
            {
                var ui = CB.Controller.Project.Design.DesignMembers.Where(d => d.IsSelected)
                    .Select(d => new UIBeamDesign(d)).ToList();
                return ui;
            }
            return Enumerable.Empty<UIBeamDesign>();
        }

        public override void OnObjectsModified()
        {
            InspectorUtilites.ModifyObjects(mObjects, GetPair, CB.Controller.ModifyDesignMembers);
            // Templates are cleared only after the pairs have been built from them, so the next
            // edit starts again from the original.
            mObjects.ForEach(o => o.ClearTemplate());
            base.OnObjectsModified();
        }

        private static ModificationPair<DesignMember> GetPair(UIBeamDesign param)
        {
            if (param?.Template == null)
            {
                // Null marks an object with no pending edit, or a null entry.
                return null;
            }
            return ModificationPair.Create(param.Original, param.Template);
        }

        public BeamDesignInsp(IEnumerable<UIBeamDesign> beams)
            : base(beams)
        {
        }

        protected override IEnumerable<UIBeamDesign> GetUIObjects()
        {
            return GetUI();
        }
        public override bool HandleChange(global::IXRARIX.ConcreteBending.Data.Change c)
        {
		    return base.HandleChange(c);
        }

        public override void ShowDialog(string propertyName)
        {
            if (propertyName == "ReinforcementDefinitions")
            {
                if (mBeamReinfWindow == null)
                {
                    GetPictureWindow();
                }
                mBeamReinfWindow.Launch();
            }
            base.ShowDialog(propertyName);
        }
        private static void GetPictureWindow()
        {
            mBeamReinfWindow = new PictureWindow(@"pack://application:,,,/ConcreteBending;component/Resources/ConcreteBeams/BeamReinforcementDefinitions.png", 800,
                    "Concrete Beam Reinforcement Definitions", Application.Current.MainWindow);
        }
    }
}
