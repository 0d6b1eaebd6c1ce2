/*
 * Exposes the open project's criteria as one settings object in the modify panel, created through
 * TryConstruct from ModifyInspector's factory list. Change handling rebuilds the wrapper when the
 * project's criteria object is replaced and otherwise refreshes it. ShowDialog edits the material,
 * project notes and mesher options through the controller or through the wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management.ViewModels;
using IXRARIX.Data.Materials;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.UI.Controls;
using IXRARIX.UI.Dialogs;
using IXRARIX.UI.Dialogs.Materials;
using ChangeType = IXRARIX.Data.Management.ChangeType;


namespace IXRARIX.ConcreteBending.Inspectors
{
  public class SettingsInspector : BaseInspector<UIProjectSettings>
  {
    /// <summary>
    /// Returns null when no project is open, so there are no settings to inspect.
    /// </summary>
    public static SettingsInspector TryConstruct()
    {
      if (Controller.IsProjectOpen)
      {
        return new SettingsInspector(new UIProjectSettings(Controller.Project.Criteria));
      }

      return null;
    }

    public SettingsInspector(UIProjectSettings settings) : base(settings)
    { }

    /// <summary>
    /// Called by the base ResetObjects, which returns false when this yields nothing.
    /// </summary>
    protected override IEnumerable<UIProjectSettings> GetUIObjects()
    {
      if (Controller.IsProjectOpen)
      {
        var ui = new UIProjectSettings(Controller.Project.Criteria);

        return new UIProjectSettings[] { ui };
      }

      return Enumerable.Empty<UIProjectSettings>();
    }

    public override bool HandleChange(Change change)
    {
      // A replaced criteria instance makes the wrapper stale, so it is rebuilt rather than just
      // refreshed.
      if (mObjects[0].WrappedCriteria != Controller.Project.Criteria)
      {
        return ResetObjects();
      }

      if (change.Type == ChangeType.MeshingDone || change.DeleteMesh)
      {
        Refresh();
      }

      if (change.Type == ChangeType.Data || change.Type == ChangeType.Units || change.Type == ChangeType.Criteria)
      {
        Refresh();
      }

      // Unlisted change types keep the inspector in place, unlike the base handling, which resets
      // on them.
      return true;
    }

    public override void ShowDialog(string propertyName)
    {
      switch (propertyName)
      {
        case "Material":
          // A null result, including one that is not a Concrete, leaves the material unchanged.
          var mat = MaterialDialog.ShowConcrete(Controller.Project.Model.Concrete) as Concrete;

          if (mat != null)
          {
            Controller.ChangeMaterial(mat);
          }

          break;

        case "ProjectNotes":
          var modify = ((MainWindow)Application.Current.MainWindow).ProjectManager.mModifyControl;
          // Declared before it is assigned so the callback can refer to the popup. The callback
          // writes the popup text into the first wrapper and then rebuilds the wrapper from the
          // criteria.
          MultilinePopup popup = null;
          popup      = new MultilinePopup(modify,
                                          new Size(200, 40), // min size of the popup
                                          Controller.Project.Criteria.ProjectNotes,
                                          (send, args) =>
                                          {
                                            if (popup != null)
                                            {
                                              var ui = mObjects.FirstOrDefault(x => x != null);

                                              if (ui != null)
                                              {
                                                ui.ProjectNotes = popup.Text;

                                                ResetObjects();
                                              }
                                            }
                                          });
          break;

        case "Options":
          var criteria = Controller.Project.Criteria;
          
          var options = AdvancedMesherOptionsDialog.SetMesherOptions(criteria.MesherOptions);

          if (options != null)
          {
            // Edits a copy and passes both the old and the new criteria to the controller, instead
            // of changing the live options.
            var newCriteria = new IXRARIX.ConcreteBending.Data.Criteria(criteria);
            newCriteria.MesherOptions = options;

            Controller.ModifyCriteria(criteria, newCriteria);
          }
          break;
      }
    }
  }
}
