/*
 * Describes a tree entry for a category list: name, image, child categories, whether it has items,
 * and selection and expansion state.
 */
using System.Collections;

namespace IXRARIX.UI.Dialogs
{
    public interface ICategory
    {
        string Name { get; }
        string Image { get; }
        IEnumerable SubCategories { get; }
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        bool HasItems { get; }
    }
}
