using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Licensing;

using IXRARIX.Data.Materials;
using IXRARIX.Data.Materials.Builders;

using IXRARIX.UI.Inspector;

namespace IXRARIX.UI.Dialogs.Materials
{
   /// <summary>
   /// Interaction logic for CustomMaterialDialog.xaml
   /// </summary>
   public partial class CustomMaterialDialog : Window
   {
      // Add / Edit / Remove Section

      /// <summary>
      /// Add a custom material to the database. Returns added material, or null if user cancelled.
      /// </summary>
      /// <param name="seed">The initial values that will appear in the dialog.</param>
      /// <returns>The user's material, or null.</returns>
      public static Material Add(Material seed = null)
      {
         // A null seed starts the dialog from ProgramDefault, which SetProgramMaterialDefaults can
         // replace.
         return InternalAddEdit(seed == null ? ProgramDefault : seed, false); // since we're adding, there will be no original, hence the literal false
      }

      /// <summary>
      /// Edit the supplied custom material. Returns edited material, or null if user cancelled.
      /// </summary>
      /// <param name="original">The initial values that will appear in the dialog.</param>
      /// <returns>The user's material, or null.</returns>
      public static Material Edit(Material original)
      {
         return InternalAddEdit(original, true);
      }

      // internal method for code sharing in the above two methods.
      private static Material InternalAddEdit(Material seed, bool editMode)
      {
         // MaterialFromDialog also returns null when the dialog throws, after showing the error,
         // so that case is treated like a cancel.
         Material original = seed;
         while (true)
         {
            Material mat = MaterialFromDialog(seed, editMode);     // get user's choice
            if (mat == null) return null;                          // null means they cancelled
            bool fail = !(editMode ? EditFunc(original, mat) : AddFunc(mat)); // perform add, or replace the original with the user's modified material
            // On failure the dialog reopens, seeded with the rejected material so the user's input is
            // kept. This repeats until the operation succeeds or the user cancels.
            if (!fail) return mat;                                 // if edit succeeded, return material
            seed = mat;                                            // otherwise go back to dialog
         }
      }

      private static Material MaterialFromDialog(Material original, bool editMode)
      {
         try
         {
            CustomMaterialDialog dialog = new CustomMaterialDialog(original, editMode);
            // ShowDialog returns a nullable bool, so only an explicit true counts as OK.
            return dialog.ShowDialog() == true ? dialog.GetResult() : null;
         }
         catch (Exception e)
         {
            // ERROR: do not translate
            MessageBox.Show("Custom Material Dialog Failed: " + e.Message, "Custom Materials", MessageBoxButton.OK, MessageBoxImage.Error);
         }
         return null;
      }

      /// <summary>
      /// Remove a material from the database.
      /// </summary>
      /// <param name="toRemove">The user's choice.</param>
      /// <returns>True if successful, false otherwise.</returns>
      public static bool Remove(Material toRemove)
      {
         // A null material returns false without calling RemoveFunc.
         return toRemove != null && RemoveFunc(toRemove);
      }

      // Dialog Code...

      private MaterialBuilder mBuilder;

      private CustomMaterialDialog(Material initial, bool editMode)
      {
         DataContext = this;
         // Prefers the main window's own owner and falls back to the main window. Both are null
         // when there is no running Application.
         Owner = Application.Current?.MainWindow?.Owner ?? Application.Current?.MainWindow;
         InitializeComponent();
         // The type must be selected before mBuilder and the inspector are set. Selecting it
         // raises MaterialTypeSelectionChanged, which swaps in the type's default builder, and the
         // next two lines then overwrite that with the seed.
         mMaterialTypeComboBox.SelectedItem = initial.TypeName;
         mBuilder = initial.ToBuilder();
         mMaterialInspector.Inspector = new SingleInspector(mBuilder);
         if (editMode) mMaterialTypeComboBox.IsEnabled = false; // the type of an existing material cannot change
      }

      /// <returns>The material built from the dialog, marked as custom.</returns>
      public Material GetResult()
      {
         // Every result is marked custom, even when the seed was a library material.
         mBuilder.IsCustom = true;
         return mBuilder.ToMaterial();
      }

      // PROPERTIES
      /// <returns>All custom materials that can be made.</returns>
      public IReadOnlyList<string> MaterialTypes =>
         MaterialFactory.MaterialTypes
                        .Select(MaterialFactory.Default)
                        .Where(o => AvailableMaterials(o))
                        .Select(MaterialFactory.TypeName).OrderBy(s => s).ToList();

      // EVENTS

      // Validate the material before closing the dialog.
      private void OnOkClick(object sender, RoutedEventArgs e)
      {
         try
         {
            // Builds only to validate, and the result is discarded. A IXRARIXException leaves
            // DialogResult unset, so the dialog stays open for correction.
            mBuilder.ToMaterial();
            DialogResult = true;
         }
         catch (IXRARIXException ex)
         {
            MessageBoxLink.ShowWarning(ex.Message, Product.Information.Name);
         }
      }

      private void OnCancelClick(object sender, RoutedEventArgs e)
      {
         // Assigning DialogResult closes the modal window.
         DialogResult = false;
      }

      // Start over with the default material of the newly chosen type.
      private void MaterialTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (sender is ComboBox cb)
         {
            // Changing the type discards all edits made so far.
            mBuilder = MaterialFactory.Default(cb.SelectedItem.ToString()).ToBuilder();
            mMaterialInspector.Inspector = new SingleInspector(mBuilder);
         }
      }

      // MEMBERS

      // Map software's "default" to this, and start here.
      private static Material ProgramDefault = General.Default;

      // Function that determines if a material should be on dialog at all.
      private static Func<Material, bool> AvailableMaterials = material => true;

      // Add, Edit, Remove events (control what is done when those operations are asked by the user).
      private static Func<Material, bool> AddFunc = m => MaterialDatabase.DB.Add(m).Map(error => ErrorMsg(error));
      /// <summary>
      /// Each database call routes its error string through ErrorMsg, so any failure is shown to
      /// the user and reported as false.
      /// </summary>
      private static Func<Material, Material, bool> EditFunc = (remove, add) => MaterialDatabase.DB.ReplaceMaterial(remove, add).Map(error => ErrorMsg(error));
      private static Func<Material, bool> RemoveFunc = m => MaterialDatabase.DB.Remove(m).Map(error => ErrorMsg(error));

      // CONVENIENCE

      // true if there was no error
      private static bool ErrorMsg(string error)
      {
         // A null error means success.
         if (error != null) MessageBox.Show(error, "Custom Materials", MessageBoxButton.OK, MessageBoxImage.Exclamation);
         return error == null;
      }

      // CONFIGURATION

      /// <summary>
      /// Replace what is done when the user adds, edits or removes a custom material.
      /// </summary>
      public static void SetModificationFunctions(Func<Material, bool> add, Func<Material, Material, bool> edit, Func<Material, bool> remove)
      {
         Debugging.AssertObject(add, "add sent to SetModificationFunctions");
         Debugging.AssertObject(edit, "edit sent to SetModificationFunctions");
         Debugging.AssertObject(remove, "remove sent to SetModificationFunctions");
         // These fields are static, so the replacements apply to every later dialog in the
         // process.
         AddFunc = add;
         EditFunc = edit;
         RemoveFunc = remove;
      }

      /// <summary>
      /// Set the program's default material and which material types the dialog offers.
      /// </summary>
      public static void SetProgramMaterialDefaults(Material programDefault, Func<Material, bool> availableMaterials)
      {
         Debugging.AssertObject(programDefault, "programDefault sent to SetProgramMaterialDefaults");
         Debugging.AssertObject(availableMaterials, "availableMaterials sent to SetProgramMaterialDefaults");
         // Static as well. The filter also decides which types MaterialTypes lists.
         ProgramDefault = programDefault;
         AvailableMaterials = availableMaterials;
      }
   }
}
