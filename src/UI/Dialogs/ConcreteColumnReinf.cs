/*
 * Edits a concrete column's reinforcement layout in a modal WPF dialog that hosts a property
 * inspector. The constructor wraps the incoming reinforcement in a UIReinforcement, which holds
 * either a rectangular or a round pattern editor. Each editor setter stores the copy returned by a
 * With... call, so the current layout is always read back through GetReinforcement. SetImagePath
 * picks a preview image for the current pattern and raises PropertyChanged; it is handed to the
 * inspector as its change callback. OK reads Result and closes the dialog only when Error()
 * returns null.
 */
namespace IXRARIX.UI.Dialogs;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;

using Data;
using Design;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.Concrete.Column;

using Core.Utility;
using Core.Utility.Reflection;

using static Core.Licensing.Product;

public partial class ConcreteColumnReinf : INotifyPropertyChanged
{
    /// <summary>
    /// Backing field for the preview image's pack URI; it is assigned through ImageSource only from
    /// SetImagePath.
    /// </summary>
    string mImageSource;
    public ConcreteColumnReinf(System.Windows.Window owner, IColumnReinforcement reinforcement, bool useMetricBars): base()
    {
        // The dialog is its own binding source, so XAML bindings to ImageSource resolve against
        // this instance.
        DataContext = this;
        Owner = owner;

        // Must run before mInspector is touched, because WPF assigns named XAML elements inside
        // InitializeComponent.
        InitializeComponent();
        // SetImagePath is passed as the inspector's change callback, so the preview can follow
        // edits to RebarPattern.
        mInspector.Inspector = new PrivateInspector(new UIReinforcement(reinforcement, useMetricBars), SetImagePath);

        // a hack to display the bar size name fully.
        mInspector.NameWidth = 175;

        // Called once here so ImageSource already has a value when the dialog first shows.
        SetImagePath();
    }

    /// <summary>
    /// Re-read on every access from whichever pattern editor is current, so after a pattern switch
    /// it returns the new default layout, not the layout passed in.
    /// </summary>
    public IColumnReinforcement Result => (mInspector.Inspector as PrivateInspector).UIReinf.GetReinf();

    /// <summary>
    /// Each access rebuilds Result and re-runs its check; null means the layout is acceptable.
    /// </summary>
    String Error => Result.Error();

    public void OnOK(object sender, System.Windows.RoutedEventArgs e)
    {
        // On a non-null error the message is shown and the dialog stays open, so the user can
        // correct the values.
        if (Error != null) {
            System.Windows.MessageBox.Show(Error, Information.Name, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            return;
        }
        // In WPF, setting DialogResult on a modal window closes it and returns this value from
        // ShowDialog.
        DialogResult = true;
    }

    public void OnCancel(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Inspector adapter that exposes exactly one UIReinforcement and imposes a fixed category
    /// order.
    /// </summary>
    class PrivateInspector : Inspector.NotifyInspector
    {
        private readonly UIReinforcement mUIReinf; 
        public UIReinforcement UIReinf => mUIReinf;

        /// <summary>
        /// These three names must match the Category attributes on the editor properties below for
        /// the ordering to apply.
        /// </summary>
        static readonly IEnumerable<string> mCategoryOrder
            = ImmutableList<string>
            .Empty.Add("Reinforcement Pattern")
            .Add("Longitudinal Reinforcement")
            .Add("Confining Reinforcement");

        public PrivateInspector(UIReinforcement obj, Action onChange): base(obj, onChange)
        {
            mUIReinf = obj;
        }

        /// <summary>
        /// The inspector sees a single object, so the properties it lists are those of that
        /// UIReinforcement.
        /// </summary>
        protected override IEnumerable<UIObject> Objects => MoreLinq.SequenceOne(UIReinf);

        /// <summary>
        /// The names it is given are ignored, and the same three-entry order is returned every
        /// time.
        /// </summary>
        protected override List<string> CustomCategoryOrder(IEnumerable<string> categoryNames)
        {
            return mCategoryOrder.ToList();
        }
    }

    public string ImageSource
    {
        get => mImageSource;
        set => mImageSource = value;
    }

    private void SetImagePath()
    {
        // Reads the pattern through the inspector, so the inspector must already be assigned, as
        // the constructor ensures.
        switch ((mInspector.Inspector as PrivateInspector).UIReinf.RebarPattern)
        {
            case UIReinforcement.Pattern.Rectangular:
                ImageSource = @"pack://application:,,,/ConcreteBending;component/Resources/ConcreteColumns/RectanglePattern.png";
                break;
            case UIReinforcement.Pattern.Round:
                ImageSource = @"pack://application:,,,/ConcreteBending;component/Resources/ConcreteColumns/RoundPattern.png";
                break;

            default:
                // Thrown for any Pattern value that has no image mapped here.
                throw new IXRARIXException($"Added a new {nameof(UIReinforcement)}.{nameof(UIReinforcement.Pattern)}");
        }
        // The ImageSource setter does not notify, so this raise is what makes the bound image
        // refresh.
        OnPropertyChanged("ImageSource");
    }

    /// <summary>
    /// Starting with an empty delegate lets OnPropertyChanged invoke the event without a null
    /// check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Top-level inspected object; it owns the pattern choice and delegates the bar properties to
    /// the current pattern-specific editor.
    /// </summary>
    private class UIReinforcement: UIObject
    {
        private Pattern mPattern;
        private UIBaseReinf mBaseReinf;

        public UIReinforcement(IColumnReinforcement reinforcement, bool useMetricBars)
        {
            // The pattern and the editor type are both chosen from the same IsRectanglePattern
            // test, so they start out consistent.
            mPattern  = reinforcement.IsRectanglePattern() ? Pattern.Rectangular : Pattern.Round;
            BaseReinforcement = reinforcement.IsRectanglePattern()? new UIRectanglePattern(reinforcement as RectangularPattern, useMetricBars): new UIRoundPattern(reinforcement as RoundPattern, useMetricBars);
        }

        public UIBaseReinf BaseReinforcement { get => mBaseReinf; set => mBaseReinf = value; }

        internal IColumnReinforcement GetReinf() => BaseReinforcement.GetReinforcement();

        [DisplayName("Reinforcement Pattern")]
        [Category("Reinforcement Pattern")]
        [Description("The longitudinal rebar pattern used for the column.")]
        public Pattern RebarPattern 
        { 
            get => mPattern; 
            set 
            { 
                // Setting the same pattern again does nothing; otherwise the current layout would
                // be thrown away.
                if (RebarPattern != value)
                {
                    mPattern = value;    
                    // A switch discards the old bars and starts from a fixed default layout. Only
                    // the metric or imperial choice carries over.
                    BaseReinforcement = value == Pattern.Rectangular
                        ? new UIRectanglePattern(RectangularPattern.FourNumberSixes, BaseReinforcement.UseMetricBars)
                        : new UIRoundPattern(RoundPattern.SixNumberFours, BaseReinforcement.UseMetricBars);
                    // The editor object has changed type, so the inspector has to rebuild its
                    // categories to show the new property set.
                    InvalidateCategories();
                }                
            }
        }

        public enum Pattern
        {
            Rectangular,
            Round
        }

        /// <summary>
        /// Maps the names shown in the inspector's drop-down to Pattern values for RebarPattern.
        /// </summary>
        static readonly Dictionary<string, Enum> mRebarPatternDictionary = new Dictionary<string, Enum>
        {
            { nameof(Pattern.Rectangular), Pattern.Rectangular },
            { nameof(Pattern.Round), Pattern.Round }
        };
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // Only RebarPattern uses this map; every other property falls through to the base
            // lookup.
            if (propertyName == nameof(RebarPattern))
                return mRebarPatternDictionary;
            return base.EnumConverter(propertyName);
        }

        /// <summary>
        /// Non-generic base, so UIReinforcement can hold either editor and ask it for a
        /// reinforcement without knowing its type.
        /// </summary>
        public abstract class UIBaseReinf : UIObject
        {
            public abstract IColumnReinforcement GetReinforcement();
            
            bool _UseMetricBars;
            /// <summary>
            /// Hidden from the inspector; the flag only selects which bar-size map EnumConverter
            /// returns.
            /// </summary>
            [Browsable(false)]
            public bool UseMetricBars
            {
                get => _UseMetricBars;
                protected set => _UseMetricBars = value;
            }
        }

        /// <summary>
        /// Typed editor shared by both patterns; it holds the reinforcement as T, so subclasses can
        /// call pattern-specific With... methods.
        /// </summary>
        public abstract class UIBaseReinf<T> : UIBaseReinf where T: IColumnReinforcement
        {
            T mReinf;
            public UIBaseReinf(T reinforcement, bool useMetricBars) : base()
            {
                UseMetricBars = useMetricBars;
                Reinf = reinforcement;
            }

            public override IColumnReinforcement GetReinforcement() => Reinf;

            [Browsable(false)]
            public T Reinf { get => mReinf; protected set => mReinf = value; }

            [DisplayName("Size")]
            [Category("Longitudinal Reinforcement")]
            [Description("Size of longitudinal reinforcement.")]
            public RebarSize ColumnRebarSize 
            { 
                get => Reinf.BarSize; 
                // The returned copy is cast back to T, so Reinf keeps its concrete pattern type.
                set => Reinf = (T)Reinf.WithBarSize(value); 
            }

            [DisplayName("Main Fy")]
            [Description("The yield strength of the main longitudinal reinforcement.")]
            [Units(Core.Units.ETUnit.STRESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
            [Category("Longitudinal Reinforcement")]
            public double FyMain 
            { 
                get => Reinf.MainFy; 
                set => Reinf = (T)Reinf.WithMainFy(value); 
            }

            [DisplayName("Size")]
            [Description("The size of the column confinement reinforcement.")]
            [Category("Confining Reinforcement")]
            public RebarSize ConfinementSize 
            { 
                get => Reinf.ConfinementSize; 
                set => Reinf = (T)Reinf.WithConfinementSize(value); 
            }

            [DisplayName("Fy")]
            [Description("The yield strength of the confining reinforcement.")]
            [Units(Core.Units.ETUnit.STRESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
            [Category("Confining Reinforcement")]
            public double FyConfinement 
            { 
                get => Reinf.ConfinementFy; 
                set => Reinf = (T)Reinf.WithConfinementFy(value); 
            }

            public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
            {
                // The check is case-insensitive and matches any property name containing "size".
                // For example, both ColumnRebarSize and ConfinementSize get the bar-size map,
                // metric when UseMetricBars is true and imperial otherwise.
                if (propertyName.ToLower().Contains("size"))
                    return UseMetricBars? Rebar.MetricSizeMap : Rebar.ImperialSizeMap;
                return base.EnumConverter(propertyName);
            }
        }

        /// <summary>
        /// Rectangular editor; the bars are described by intermediate counts per face rather than
        /// by a total.
        /// </summary>
        private class UIRectanglePattern : UIBaseReinf<RectangularPattern>
        {
            public UIRectanglePattern(RectangularPattern reinforcement, bool useMetricBars) : base(reinforcement, useMetricBars) { }

            [DisplayName("Total Bar Count")]
            [Description("Total number of longitudinal bars in the cross-section.")]
            [Category("Longitudinal Reinforcement")]
            public int TotalBarCount 
            {
                // Has no setter, so the inspector can only display it. It changes when the two
                // intermediate counts are edited.
                get => Reinf.TotalBarCount; 
            }

            [DisplayName("Intermediate Count, z face")]
            [Description("Number of intermediate bars on each local-z column face \n(i.e. number of bars per face, excluding the corners).")]
            [Category("Longitudinal Reinforcement")]
            [IntValueRange(0, false)]
            public int ZIntermediateCount 
            { 
                get => Reinf.ZIntermediateCount; 
                // No cast is needed here because WithZCount is called on the concrete
                // RectangularPattern held in Reinf.
                set => Reinf = (Reinf.WithZCount(value)); 
            }

            [DisplayName("Intermediate Count, y face")]
            [Description("Number of intermediate bars on each local-y column face \n(i.e. number of bars per face, excluding the corners).")]
            [Category("Longitudinal Reinforcement")]
            [IntValueRange(0, false)]
            public int YIntermediateCount 
            { 
                get => Reinf.YIntermediateCount; 
                set => Reinf = (Reinf.WithYCount(value)); 
            }

            [DisplayName("Spacing")]
            [Description("The spacing (or pitch for spirals) of the column confinement reinforcement.")]
            [Category("Confining Reinforcement")]
            [Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
            public double ColumnTieSpacing 
            { 
                get => Reinf.ConfinementSpacing; 
                // The as-cast turns the general result back into a RectangularPattern for Reinf.
                set => Reinf = (Reinf.WithConfinementSpacing(value) as RectangularPattern); 
            }
        }

        /// <summary>
        /// Round editor; here the total bar count is edited directly, and the confinement can be
        /// ties or a spiral.
        /// </summary>
        private class UIRoundPattern : UIBaseReinf<RoundPattern>
        {
            public UIRoundPattern(RoundPattern reinforcement, bool useMetricBars) : base(reinforcement, useMetricBars) { }

            [DisplayName("Total Bar Count")]
            [Description("Total number of longitudinal bars in the cross-section.")]
            [Category("Longitudinal Reinforcement")]
            [IntValueRange(6, false)]
            public int TotalBarCount
            {
                get => Reinf.TotalBarCount;
                // Replaces the layout with one holding the new total count.
                set => Reinf = (Reinf.WithCount(value));
            }

            [DisplayName("Spacing")]
            [Description("The spacing (or pitch for spirals) of the column confinement reinforcement.")]
            [Category("Confining Reinforcement")]
            [Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
            public double ColumnTieSpacing 
            { 
                get => Reinf.ConfinementSpacing; 
                // The as-cast turns the general result back into a RoundPattern for Reinf.
                set => Reinf = (Reinf.WithConfinementSpacing(value) as RoundPattern); 
            }

            [DisplayName("Is Confinement Spiral")]
            [Description("Is the column confinement reinforcement spiral ties?")]
            [Category("Confining Reinforcement")]
            [BooleanText("Yes", "No")]
            public bool IsSpiral 
            { 
                get => Reinf.IsConfinementSpiral; 
                // Changing this also changes the label shown for ColumnTieSpacing, through
                // DisplayName below.
                set => Reinf = (Reinf.WithSpiralConfinement(value)); 
            }

            public override string DisplayName(string propertyName)
            {
                // While the confinement is a spiral, the spacing row is labelled "Pitch".
                // Otherwise the base label from the DisplayName attribute, "Spacing", is used.
                if (propertyName == nameof(ColumnTieSpacing) && IsSpiral)
                    return "Pitch";
                return base.DisplayName(propertyName);
            }
        }
    }
}
