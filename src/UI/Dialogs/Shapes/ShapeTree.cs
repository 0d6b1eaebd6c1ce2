/*
 * Holds the category tree for the shape dialog, built from the shape database after the caller's
 * predicates filter databases and categories. FilterTree must run before SetSelectedShape, which
 * picks the category holding a shape, or the first item, expands the tree to it and reports it
 * through the change delegate.
 */
using IXRARIX.Data.Shapes.Database;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Dialogs.Shapes
{
    public class ShapeTree : DatabaseTree<UICategory<IXRARIX.Data.Shapes.Database.DB_Base>>
    {
        /// <summary>
        /// The tree starts empty; FilterTree fills it.
        /// </summary>
        public ShapeTree() : base(new List<UICategory<IXRARIX.Data.Shapes.Database.DB_Base>>()) { }

        public void SetSelectedShape(IXRARIX.Data.Shapes.Database.DB_Base shape)
        {
            // A null shape, or one that no category in the tree contains, falls back to the first
            // item of the tree.
            if (shape == null || Find(shape) == null)
            {
                shape = TreeHelpers.FirstItem(TreeCategories);
                Debugging.AssertObject(shape, "shape tree is empty?");
            }

            TreeHelpers.SetExpand(shape, TreeCategories, EqualShapes);
            SelectedCategory = Find(shape);
            SelectedCategory.IsSelected = true;
            mOnCategoryChanged(SelectedCategory);
        }

        public void FilterTree(Func<SubShapeDatabase, bool> putDatabaseInTree, Func<ShapeCategory, bool> putShapeCategoryInTree)
        {
            var tree = ShapeDatabase.DB.ShapeTree(putDatabaseInTree, putShapeCategoryInTree);
            TreeCategories = SetupTree(tree);
            OnPropertyChanged(nameof(TreeCategories));
        }

        /// <summary>
        /// Example: a category whose first shape belongs to database "X" yields "X"; an empty
        /// category yields its own name.
        /// </summary>
        public string SelectedDatabase => SelectedCategory?.Items.FirstOrDefault()?.Database ?? SelectedCategory?.Name;

        static IEnumerable<UICategory<IXRARIX.Data.Shapes.Database.DB_Base>> SetupTree(IEnumerable<SubShapeDatabase> tree)
        {
            var ixrarixDbs = tree.Where(s => !s.IsCustom).ToList();

            // If every database is built-in, the list stays flat. Otherwise it is grouped under
            // "IXRARIX" and "Custom" roots.
            if (ixrarixDbs.Count == tree.Count())
            {
                return SetupUICategories(ixrarixDbs);
            }

            var customDbs = tree.Except(ixrarixDbs).ToList();
            return ImmutableList<UICategory<IXRARIX.Data.Shapes.Database.DB_Base>>.Empty
                        .Add(new UICategory<IXRARIX.Data.Shapes.Database.DB_Base>("IXRARIX", SetupUICategories(ixrarixDbs), null))
                        .Add(new UICategory<IXRARIX.Data.Shapes.Database.DB_Base>("Custom", SetupUICategories(customDbs), null));
        }

        static IEnumerable<UICategory<IXRARIX.Data.Shapes.Database.DB_Base>> SetupUICategories(IEnumerable<SubShapeDatabase> tree)
        {
            // Each database becomes a node holding one child per category, and databases for which
            // TreeHelpers.HasItems is false are dropped.
            return tree.Select(db => new UICategory<IXRARIX.Data.Shapes.Database.DB_Base>(db.DatabaseName, db.Categories.Select(c => new UICategory<IXRARIX.Data.Shapes.Database.DB_Base>(c.DatabaseShapeCategory, c, c.Image)), db.Image))
                .Where(c => TreeHelpers.HasItems(c)).ToList();
        }

        UICategory<IXRARIX.Data.Shapes.Database.DB_Base> Find(IXRARIX.Data.Shapes.Database.DB_Base shape)
        {
            return TreeHelpers.FindCategory(shape, TreeCategories, EqualShapes);
        }

        bool EqualShapes(IXRARIX.Data.Shapes.Database.DB_Base a, IXRARIX.Data.Shapes.Database.DB_Base b)
        {
            // Tree lookups compare shapes with IsSameShape rather than by reference.
            return a.IsSameShape(b);
        }
    }
}
