/*
 * Serves as the base for grid wrappers of design parameters, which hold an original builder and an
 * edited template. It lists their browsable properties grouped by category, in the order the
 * subclass supplies.
 */
using IXRARIX.Data;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace IXRARIX.Design.Members
{
  public abstract class UIDesignParameters : UIObject
  {
    /// <summary> The original parameters this was built upon </summary>
    public abstract ParametersBuilder Original { get; }

    /// <summary> The parameters built off of current state </summary>
    public abstract ParametersBuilder Template { get; }

    public abstract void ClearTemplate( ParametersBuilder original );

    public abstract ImmutableList<string> GetOrderedCategories();

    public override IEnumerable<IXRARIXPropertyInfo> BrowsableProperties()
    {
      // Categories missing from GetOrderedCategories get index -1 and sort first; OrderBy is
      // stable, so properties keep their base order within a category.
      return from category in base.BrowsableProperties().GroupBy( p => p.Category )
                                                        .OrderBy( @group => GetOrderedCategories().IndexOf( @group.Key ) )
                                                        .SelectMany( @group => @group )
             select category;
    }
  }
}
