using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.UI.Validation;

namespace IXRARIX.ConcreteBending.Validation
{
  /// <summary>
  /// A class to add validation actions to cb.
  /// </summary>
  public class ValidationActions
  {
    /// <summary>
    /// Open the given file.
    /// </summary>
    /// <param name="filePath">The file to open.</param>
    public static string Open(string filePath)
    {
      // The three false flags are passed unchanged to OpenProject; a false return becomes an error
      // string, success returns null.
      return Controller.OpenProject(filePath, false, false, false) == false
                ? "Failed to open project."
                : null;
    }

    /// <summary>
    /// A method to add the validation actions to the validator.
    /// </summary>
    public static void AddCommands()
    {
      // Each action is registered under the name its constructor passes to its base, and scripts
      // call it by that name.
      Validator.Process.AddAction(new AnalyzeAction());
      Validator.Process.AddAction(new CheckStaticsAction());
      Validator.Process.AddAction(new TossResultsAction());
      Validator.Process.AddAction(new UnityCheckAction());

      Validator.Process.AddAction(new PlateResultAction());
      Validator.Process.AddAction(new BeamResultAction());

      Validator.Process.AddAction(new PointSupportAction());
      Validator.Process.AddAction(new LineSupportAction());

      Validator.Process.AddAction(new FlexureDesignRequiredAction());
      Validator.Process.AddAction(new FlexureDesignProvidedAction());
      Validator.Process.AddAction(new FlexureDesignUnityAction());
      Validator.Process.AddAction(new ShearDesignAction());
      Validator.Process.AddAction(new PunchingDesignAction());
      // Registered twice, once per flag value, so both variants are available to scripts.
      Validator.Process.AddAction(new BeamDesignAction(false));
      Validator.Process.AddAction(new BeamDesignAction(true));
    }
  }
}
