/*
 * Presents a SizeConstraint in a property grid as editable depth and width limits. Each setter
 * stores back into Wrapped whatever the constraint's With... method returns, so code that keeps
 * the original SizeConstraint should read Wrapped after edits to see the result. The LimitDepth
 * and LimitWidth flags control, through Visible, whether their matching min and max rows are
 * shown, and every property is reported under one category.
 */
namespace IXRARIX.Design.Members
{
  using System.ComponentModel;
  using IXRARIX.Core.Units;
  using IXRARIX.Core.Utility.Reflection;
  using IXRARIX.Data;

  /// <summary>
  /// User-interface stuff for the UISizeConstraint object
  /// </summary>
  public class UISizeConstraint : UIObject
  {
    /// <summary> Category name to be used for code editing. </summary>
    public const string CAT = "Size Constraints";

    /// <summary>
    /// The underlying object.
    /// </summary>
    private SizeConstraint mConstraint;

    /// <summary>
    /// The underlying object.
    /// </summary>
    [Browsable(false)]
    public SizeConstraint Wrapped
    {
      get { return mConstraint; }
      set { mConstraint = value; }
    }

    /// <summary>
    /// Semi-private constructor. Use the properties in UIBeam.
    /// </summary>
    public UISizeConstraint(SizeConstraint constraint)
    {
      // Rejects a missing constraint up front, since every property below dereferences Wrapped.
      IXRARIX.Core.Utility.Debugging.AssertObject(constraint, "constraint sent to UISizeConstraint");
      this.Wrapped = constraint;
    }

    [Description("Enables or disables the depth constraint values. Check to limit design searches to a specific depth range.")]
    [BooleanText("Yes", "No")]
    [DisplayName("Limit Depth?")]
    public bool LimitDepth
    {
      get { return this.Wrapped.HasDepthConstraint; }
      // Wrapped is reassigned on every set, even when the flag already has the requested value.
      set { this.Wrapped = value ? this.Wrapped.WithConstrainedDepth() : this.Wrapped.WithUnConstrainedDepth(); }
    }

    [Description("Minimum depth. Shapes shallower than this are not considered in a design search.")]
    [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [DisplayName("  Min Depth")]
    public double MinDepth
    {
      // When no minimum depth is set, the nullable falls back to its default, so the grid shows 0
      // rather than an empty value.
      get { return this.Wrapped.MinimumDepth.GetValueOrDefault(); }
      set { this.Wrapped = this.Wrapped.WithMinimumDepth(value); }
    }

    [Description("Maximum depth. Shapes deeper than this are not considered in a design search.")]
    [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [DisplayName("  Max Depth")]
    public double MaxDepth
    {
      get { return this.Wrapped.MaximumDepth.GetValueOrDefault(); }
      // Only the maximum changes here; nothing in this setter compares it with MinDepth.
      set { this.Wrapped = this.Wrapped.WithMaximumDepth(value); }
    }

    [Description("Enables or disables the width constraint values. Check to limit design searches to a specific width range.")]
    [BooleanText("Yes", "No")]
    [DisplayName("Limit Width?")]
    public bool LimitWidth
    {
      get { return this.Wrapped.HasWidthConstraint; }
      // Works the same way as LimitDepth, using the constraint's width methods.
      set { this.Wrapped = value ? this.Wrapped.WithConstrainedWidth() : this.Wrapped.WithUnConstrainedWidth(); }
    }

    [Description("Minimum width. Shapes narrower than this are not considered in a design search.")]
    [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [DisplayName("  Min Width")]
    public double MinWidth
    {
      get { return this.Wrapped.MinimumWidth.GetValueOrDefault(); }
      set { this.Wrapped = this.Wrapped.WithMinimumWidth(value); }
    }

    [Description("Maximum width. Shapes wider than this are not considered in a design search.")]
    [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [DisplayName("  Max Width")]
    public double MaxWidth
    {
      // As with depth, an unset maximum width shows as 0.
      get { return this.Wrapped.MaximumWidth.GetValueOrDefault(); }
      set { this.Wrapped = this.Wrapped.WithMaximumWidth(value); }
    }

    public override bool Visible(string propertyName, string categoryName)
    {
      // With LimitDepth false, MinDepth and MaxDepth are hidden; names not tested here fall
      // through to the base rule.
      if(propertyName == "MaxDepth" || propertyName == "MinDepth")
        return this.LimitDepth;
      else if(propertyName == "MaxWidth" || propertyName == "MinWidth")
        return this.LimitWidth;
      return base.Visible(propertyName, categoryName);
    }

    public override string Category(string propertyName)
    {
      // The property name is ignored, so every property, including ones added later, lands in the
      // same category.
      return CAT;
    }
  }
}
