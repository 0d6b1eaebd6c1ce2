/*
 * A modal WPF window lets the user pick one parametric cross-section shape from a list, edit its
 * dimensions through an inspector, and read the derived area, Ix, Iy and J values along with
 * warnings. Each constructor builds the candidate list of UIParametricShape wrappers and may put a
 * caller-supplied shape in place of the default of its type. It then makes the window its own data
 * context, points the inspector at the selection, and subscribes to every wrapper's
 * PropertyChanged. A dimension edit in a wrapper raises change notifications for the computed
 * properties, which the bound view then reads again. ShowShapeDialog returns the selected shape
 * only when OK closes the window, which requires valid dimensions and a non-null J.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.UI.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXRARIX.Core.Units;
using IXRARIX.Core.Licensing;


namespace IXRARIX.UI.Controls
{
    public partial class ParametricDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns null when the dialog is cancelled or closed without OK. When the user keeps the
        /// type of s, the returned object can be s itself, edited in place, because
        /// AddOrReplaceShape wraps s rather than a copy.
        /// </summary>
        public static BaseParametricShape ShowShapeDialog(BaseParametricShape s)
        {
            ParametricDialog d = new ParametricDialog(s);

            if (d.ShowDialog() == true)
                return d.mSelected.Shape;

            return null;
        }

        public ParametricDialog()
        {
            mShapes = new List<UIParametricShape>()
            {
                new UIParametricShape(new RectangleShape()),
                new UIParametricShape(new CircleShape()),
                new UIParametricShape(new PipeShape()),
                new UIParametricShape(new AngleShape()),
                new UIParametricShape(new TeeShape()),
                new UIParametricShape(new IShape()),
                new UIParametricShape(new ChannelShape()),
                new UIParametricShape(new RectangularTubeShape()),
                new UIParametricShape(new ZeeShape()),
                new UIParametricShape(new SpandrelShape())
            };
            // DataContext is assigned before InitializeComponent so that bindings created while
            // the XAML loads already resolve against this window.
            DataContext = this;
            mSelected = mShapes[0];
            InitializeComponent();
            // mShapeInspector only exists after InitializeComponent, so the inspector must be
            // attached after that call.
            mShapeInspector.Inspector = new Inspector.SingleInspector(mSelected);
            // Subscribe runs after the list is final, so every wrapper in mShapes, including any
            // replacement, gets the handler.
            Subscribe();
            WindowOwner.TrySetOwner(this);
        }

        public ParametricDialog(BaseParametricShape selectedShape, params Type[] availableTypes)
        {
            Debugging.AssertObject(availableTypes, "availableTypes array cannot be null");
            // These Debugging checks run before mShapes[0] is read below, which would otherwise
            // fail on an empty list.
            Debugging.AssertCondition(availableTypes.Length > 0, "must specify at least one type");

            // making a list of available types    
            mShapes = new List<UIParametricShape>();
            foreach (var t in availableTypes)
            {
                Debugging.AssertCondition(t.IsSubclassOf(typeof(BaseParametricShape)), "Type must derive from BaseParametricShape");

                string name = ParametricShapeManager.DisplayName(t);
                Debugging.AssertObject(name, "Unable to find a name for that type");

                // The instance is created from the display name rather than from the Type, so each
                // type needs a name that ParametricShapeManager can map back to a shape. Passing
                // the same type twice produces two entries.
                var shape = ParametricShapeManager.NewParametricShape(name);
                Debugging.AssertObject(shape, "Unable to find the specified shape name");                

                mShapes.Add(new UIParametricShape(shape));
            }

            // Setting the default selection
            mSelected = mShapes[0];

            // Replacement happens before Subscribe and before the inspector is built, so the
            // caller's shape is both selected and observed.
            AddOrReplaceShape(selectedShape);
            DataContext = this;
            InitializeComponent();
            mShapeInspector.Inspector = new Inspector.SingleInspector((mSelected));            
            Subscribe();
            WindowOwner.TrySetOwner(this);
        }

        public ParametricDialog(BaseParametricShape selectedShape)
        {
            mShapes = new List<UIParametricShape>()
            {
                new UIParametricShape(new RectangleShape()),
                new UIParametricShape(new CircleShape()),
                new UIParametricShape(new PipeShape()),
                new UIParametricShape(new AngleShape()),
                new UIParametricShape(new TeeShape()),
                new UIParametricShape(new IShape()),
                new UIParametricShape(new ChannelShape()),
                new UIParametricShape(new RectangularTubeShape()),
                new UIParametricShape(new ZeeShape()),
                new UIParametricShape(new SpandrelShape())
            };

            // Setting the default selection
            mSelected = mShapes[0];

            AddOrReplaceShape(selectedShape);
            DataContext = this;
            InitializeComponent();
            mShapeInspector.Inspector = new Inspector.SingleInspector(mSelected);
            Subscribe();
            WindowOwner.TrySetOwner(this);
        }

        /// <summary>
        /// For example, passing a CircleShape to the default list replaces the entry at index 1 and
        /// selects it. A type with no match in the list is appended and selected. With null, the
        /// selection stays on mShapes[0]. Only the first entry of a matching type is replaced.
        /// </summary>
        private void AddOrReplaceShape(BaseParametricShape selectedShape)
        {
            if(selectedShape != null)
            {
                bool shapeReplaced = false;
                UIParametricShape uiShape = new UIParametricShape(selectedShape);
                for (int i = 0; i < mShapes.Count; i++)
                {
                    if (mShapes[i].IsSameType(uiShape))
                    {
                        mShapes[i] = uiShape;
                        mSelected = mShapes[i];
                        shapeReplaced = true;
                        break;
                    }
                }
                
                // if there is no shape of same type as the current input shape, then add it.
                if(!shapeReplaced)
                {
                    mShapes.Add(uiShape);
                    // Setting the default selection again (it is initialized to mShapes[0] earlier, but if we add our own shape, then we want automatic selection to remain in sync)
                    mSelected = mShapes.Last();
                }
            }
        }

        #region Public Properties

        public string ImageSource
        {
            get
            {
                // The image is looked up by the selected shape's display name, so it changes only
                // when Selected changes.
                return ParametricShapeManager.Image(mSelected.TypeName, false);
            }
        }

        public string ShapeArea
        {
            get
            {
                return mSelected.DisplayValue("Area", true);
            }
        }

        public string ShapeIx
        {
            get
            {
                return mSelected.DisplayValue("Ix", true);
            }
        }

        public string ShapeIy
        {
            get
            {
                return mSelected.DisplayValue("Iy", true);
            }
        }

        public string ShapeJ
        {
            get
            {
                // A null J is displayed as zero.
                return Unit.show(ETUnit.INERTIA_UNIT, mSelected.Shape.J ?? 0.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            set
            {
                ETUnitError error = ETUnitError.NO_UNIT_ERROR;
                // POSITIVE_VALUE makes the parser report an error for values outside the positive
                // range. On any parse error the setter returns early, so neither J nor the warning
                // is updated.
                double v = Unit.parse(ETUnit.INERTIA_UNIT, value, ref error, ETUnitRange.POSITIVE_VALUE);

                if (error != ETUnitError.NO_UNIT_ERROR)
                {
                    string message = "Please enter a valid J. " + Unit.LastParseMessage;
                    MessageBox.Show(message, Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                    
                // SetUserJ returns null on success and a message otherwise. ShapeWarning is raised
                // in both cases so that the J-recommendation text can clear or appear.
                string result = mSelected.Shape.SetUserJ(v);
                if ( result != null)
                {
                    string message = "Please enter a valid J. " + result;
                    MessageBox.Show(message, Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                OnPropertyChanged("ShapeWarning");
            }
        }

        public string ShapeWarning
        {
            get
            {
                // A dimension error takes precedence over the J warning. When neither is present,
                // an empty string is returned, so the bound text shows nothing.
                string dimensionError = mSelected.Shape.ValidateDimensions();
                if(dimensionError != null)
                    return "Shape has invalid dimensions. \n" + dimensionError;                
                
                var warning = mSelected.Shape.JCalculationWarning();
                return warning != null ? "We recommend that you specify J for this shape. \n" + warning : "";
            }
        }

        public IEnumerable<UIParametricShape> Shapes
        {
            // The list is re-sorted by display name on every read, so the displayed order can
            // differ from the order of mShapes.
            get { return mShapes.OrderBy(a => a.TypeName); }
        }

        public UIParametricShape Selected
        {
            get { return mSelected; }
            set
            {
                // Null values, the current selection and wrappers outside mShapes are all ignored,
                // and in each of these cases no notification is raised.
                if (value != null && (!ReferenceEquals(value, mSelected)) && mShapes.Contains(value))
                {
                    // Invalid edits are not kept: before leaving a shape whose dimensions fail
                    // validation, that shape is reset to a fresh default instance, so returning to
                    // it later shows defaults.
                    if (!mSelected.Shape.HasValidDimensions)
                    {
                        mSelected.RevertToDefault();
                    }
                    mSelected = value;
                    // A new inspector is created for every change of selection, because the
                    // inspector is bound to a single object.
                    mShapeInspector.Inspector = new Inspector.SingleInspector(mSelected);
                    OnPropertyChanged("Selected");
                    OnPropertyChanged("ImageSource");
                    OnPropertyChanged("ShapeArea");
                    OnPropertyChanged("ShapeIx");
                    OnPropertyChanged("ShapeIy");
                    OnPropertyChanged("ShapeJ");
                    OnPropertyChanged("ShapeWarning");
                }
            }
        }

        #endregion

        #region Private Methods

        private void Subscribe()
        {
            foreach (var s in mShapes)
                s.PropertyChanged += OnShapePropertyChanges;
        }

        /// <summary>
        /// The handler is attached to every wrapper, but it always checks mSelected. While the
        /// dimensions are invalid, only the warning is refreshed, and the area, inertia and J
        /// displays keep their last values.
        /// </summary>
        private void OnShapePropertyChanges(object sender, PropertyChangedEventArgs e)
        {
            if (mSelected.Shape.ValidateDimensions() != null)
            {              
                OnPropertyChanged("ShapeWarning");
                return;
            }
            OnPropertyChanged("ShapeArea");
            OnPropertyChanged("ShapeIx");
            OnPropertyChanged("ShapeIy");
            OnPropertyChanged("ShapeJ");
            OnPropertyChanged("ShapeWarning");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // OK needs both valid dimensions and a J value. With valid dimensions but a null J, no
            // message box is shown and the window stays open, so the ShapeWarning text is the only
            // feedback.
            if (mSelected.Shape.HasValidDimensions && mSelected.Shape.J != null)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                string dimensionError = mSelected.Shape.ValidateDimensions();
                if (dimensionError != null) // There's an error in dimensions
                    MessageBox.Show(dimensionError, "Invalid Dimensions");
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        #region private fields

        /// <summary>
        /// mSelected must always reference an entry of mShapes, because the Selected setter and the
        /// OK check rely on it.
        /// </summary>
        private UIParametricShape mSelected;
        /// <summary>
        /// mShapes holds the wrappers in construction order, which is the order used for the
        /// default selection at index 0.
        /// </summary>
        private List<UIParametricShape> mShapes;

        #endregion
    }

    /// <summary>
    /// UIParametricShape wraps one parametric shape for the inspector. It limits the editable
    /// properties to the Dimensions category and raises PropertyChanged after each value is set.
    /// </summary>
    public class UIParametricShape : UIObject
    {
        BaseParametricShape mShape;

        public UIParametricShape(BaseParametricShape shape) : base(shape)
        {
            mShape = shape;
        }

        public BaseParametricShape Shape
        {
            get { return mShape; }
        }

        public string TypeName
        {
            get
            {
                // The display name drives the list ordering, the image lookup and RevertToDefault.
                return ParametricShapeManager.DisplayName(mShape.GetType());
            }
        }

        public bool IsSameType( UIParametricShape other )
        {
            // The comparison uses the exact runtime type, so a subclass does not match its base
            // shape type.
            return mShape.GetType() == other.mShape.GetType();
        }

        public void RevertToDefault()
        {
            // This replaces the wrapped instance rather than resetting values. The inherited
            // mDerivedType and mReflectionObject fields are reassigned so that they stay in step
            // with mShape.
            mShape = ParametricShapeManager.NewParametricShape(TypeName);
            mDerivedType = mShape.GetType();
            mReflectionObject = mShape;
        }

        public override IEnumerable<IXRARIXPropertyInfo> BrowsableProperties()
        {
            // make the list of Dimension Category only
            return base.BrowsableProperties().Where(p => p.Category == "Dimensions").ToList();
        }

        public override void SetValue(string name, object value)
        {
            base.SetValue(name, value);
            // Notification follows the base set so that listeners, such as the dialog's
            // OnShapePropertyChanges, read the new value.
            OnPropertyChanged(name);
        }
    }
}
