/*
 * Shows a modal window in which a ProjectBlob is created or edited through a property inspector
 * bound to a UIBlob wrapper. The OK handler checks the name with the caller's uniqueness test and
 * then runs the blob's own property validation, and it closes the window only when both pass. The
 * static ShowDialog returns the wrapped blob on OK and null otherwise, while UIBlob decides which
 * properties the inspector shows and how it groups and labels them.
 */
using System;
using System.Collections.Immutable;
using System.Windows;
using IXRARIX.Core.Licensing;
using IXRARIX.Data;
using IXRARIX.Data.Shapes;
using IXRARIX.UI.Inspector;
using IXRARIX.UI.Utilities;

namespace IXRARIX.UI.Controls
{
    public partial class BlobDialog : Window
    {
        /// <summary>
        /// Caller-supplied test that returns true when a name is free; it is used both to pick the
        /// default name and to check the name on OK.
        /// </summary>
        private readonly Func<string, bool> mTestForUniqueName;
        private readonly UIBlob mBlob;

        private string InitialName()
        {
            // Find a suitable default blob name
            return NameGenerator.Generate("New Custom Blob", mTestForUniqueName, true);
        }

        public BlobDialog(ProjectBlob blob, Func<string, bool> uniqueNameTester)
        {
            InitializeComponent();

            mTestForUniqueName = uniqueNameTester;

            if (blob == null)
            {
                // A new blob gets a generated default name before the inspector first shows it.
                mBlob = new UIBlob();
                mBlob.Blob.SectionName = InitialName();
            }
            else
            {
                // The wrapper holds the caller's own instance, so editing returns that same object
                // rather than a new one.
                mBlob = new UIBlob(blob);
            }

            // The inspector is set after mBlob exists, because it reads the wrapper's properties.
            mPropertyInspector.Inspector = new SingleInspector(mBlob);

            WindowOwner.TrySetOwner(this);
        }

        // Shows a modal dialog for creating or editing a blob and returns the resulting blob
        // Provide a null initial blob for creation of a new one
        // Returns null if the user cancels creation
        public static ProjectBlob ShowDialog(ProjectBlob initial, Func<string, bool> uniqueNameTester)
        {
            BlobDialog dialog = new BlobDialog(initial, uniqueNameTester);

            ProjectBlob blob = null;
            // ShowDialog returns a nullable bool; only an explicit true, set by the OK handler,
            // counts as acceptance, and closing the window any other way yields null.
            if (dialog.ShowDialog() == true)
            {
                blob = dialog.mBlob.Blob;
            }

            return blob;
        }
        
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An existing blob whose name is unchanged is also checked here, so the tester must
            // accept a blob's current name.
            if (!mTestForUniqueName(mBlob.Blob.SectionName))
            {
                MessageBox.Show("Please enter a unique name.", Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A non-null string from ValidateProperties is a message to show; null means the blob
            // is valid.
            string error = mBlob.Blob.ValidateProperties();
            if (error != null)
            {
                MessageBox.Show(error, Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    public class UIBlob : UIObject
    {
        private readonly ProjectBlob mBlob;

        public UIBlob(ProjectBlob blob)
            : base(blob)
        {
            mBlob = blob;
        }

        public UIBlob()
        {
            // With no blob passed to a base constructor, the inherited reflection target and type
            // are set here by hand.
            mBlob = new ProjectBlob();

            mReflectionObject = mBlob;
            mDerivedType = mBlob.GetType();
        }

        public ProjectBlob Blob => mBlob;

        /// <summary>
        /// Hides four named properties from the inspector and shows every other one.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (propertyName == "DrawingGeometry")
            {
                return false;
            }
            
            if (propertyName == "Outlines")
            {
                return false;
            }

            if (propertyName == "Holes")
            {
                return false;
            }

            if (propertyName == "PrincipalAngle")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the default category but prefixes it; for example, a property whose default
        /// category is "Geometry" becomes "Required Geometry", unless it is SectionName,
        /// ShearArea1, ShearArea2 or Cw.
        /// </summary>
        public override string Category(string propertyName)
        {
            // Generate default category name
            string category = base.Category(propertyName);

            // Customize specific properties
            if (propertyName == "SectionName")
            {
                category = "General";
            }
            else if (propertyName == "ShearArea1" ||
                     propertyName == "ShearArea2" ||
                     propertyName == "Cw")
            {
                category = "Optional " + category;
            }
            else
            {
                category = "Required " + category;
            }

            return category;
        }

        // Gets the display name for a property
        public override string DisplayName(string propertyName)
        {
            // Customize specific property names
            if (propertyName == "SectionName")
            {
                return  "Name";
            }

            // Call the base class method
            return base.DisplayName(propertyName);
        }
    }
}
