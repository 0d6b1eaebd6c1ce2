/*
 * Builds and maintains the material picker tree. FilterTree stores a predicate. RefreshTree then
 * takes every material in the database, keeps those the predicate accepts, rebuilds TreeCategories
 * grouped by material kind and sub-group, and raises a change notification. SetSelectedMaterial
 * finds the category holding a material, falling back to the first item, marks it selected,
 * expands its path and invokes the category-changed callback. RefreshTree needs CurrentFilter, so
 * FilterTree must run before the first refresh.
 */
namespace IXRARIX.UI.Dialogs.Materials {
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Windows.Controls;
    using IXRARIX.Data.Materials;
    using IXRARIX.Core.Utility;

    public class MaterialTree : DatabaseTree<UICategory<UIMaterial>> {
        #region Construction

        /// <summary>
        /// The tree starts empty; FilterTree fills it.
        /// </summary>
        public MaterialTree() : base(new List<UICategory<UIMaterial>>()) { }

        /// <summary>
        /// Set only by FilterTree and kept so that RefreshTree can rebuild with the same predicate.
        /// </summary>
        public Func<Material, bool> CurrentFilter { get; private set; }
        /// <summary>
        /// Needs a non-empty tree. A null material, or one that Find cannot match, is swapped for
        /// the first item before selection.
        /// </summary>
        public void SetSelectedMaterial(Material material) {
            if (material == null || this.Find(material) == null) { 
                material = TreeHelpers.FirstItem(this.TreeCategories)?.Material; // if there is no material, arbitrarily select first
                Debugging.AssertObject(material, "material tree is empty?");
            }
            // Find compares with IsSameMaterial, so an equivalent instance that is not the tree's
            // own object still resolves to its category.
            this.SelectedCategory = this.Find(material);
            this.SelectedCategory.IsSelected = true;
            // SetExpand receives a fresh UIMaterial wrapper, so matching relies on EqualMaterial
            // rather than on reference identity.
            TreeHelpers.SetExpand(new UIMaterial(material), this.TreeCategories, this.EqualMaterial);
            this.mOnCategoryChanged(this.SelectedCategory);
            
        }

        public void FilterTree(Func<Material, bool> putMaterialInTree) {
            this.CurrentFilter = putMaterialInTree;
            this.RefreshTree();
        }


        /// <summary>
        /// Refreshes the tree, using the same filtering method. 
        /// </summary>
        public void RefreshTree() {
            var materials = MaterialDatabase.DB.AllMaterials;
            // The filtered sequence is materialized first because SetupTree enumerates it several
            // times, through Where, Count and Except.
            this.TreeCategories = MaterialTree.SetupTree(materials.Where(this.PassesFilter).ToList());
            this.OnPropertyChanged(nameof(this.TreeCategories));

        }

        /// <summary>
        /// Fills the table once per type load, listing the property names GetPropertiesToHide
        /// reports for each exact material type.
        /// </summary>
        static MaterialTree() {
            mHideProperties = new Dictionary<Type, IReadOnlyList<string>> {
                { typeof(Aluminum), new List<string>{ nameof(Aluminum.Alloy) } },
                { typeof(GlulamHardwoodAxial), new List<string>{ nameof(GlulamHardwoodAxial.IsVisual) } },
                { typeof(GlulamHardwoodBending), new List<string>{ nameof(GlulamHardwoodBending.IsVisual) } },
                { typeof(GlulamSoftwoodAxial), new List<string>{ nameof(GlulamSoftwoodAxial.Region), } },
                { typeof(GlulamSoftwoodBending), new List<string>{ nameof(GlulamSoftwoodBending.StressClass) } },
                { typeof(Lumber), new List<string>{ nameof(Lumber.Species), nameof(Lumber.GradeType) }},
                { typeof(Masonry), new List<string>{ nameof(Masonry.Type) } },
                { typeof(PilesAndPoles), new List<string>{ nameof(PilesAndPoles.Designation) } },
                { typeof(SCL), new List<string>{ nameof(SCL.Manufacturer) } },
                { typeof(Timber), new List<string>{ nameof(Timber.Species) } },
            };
        }

        private bool PassesFilter(Material m) {
            return this.CurrentFilter(m);
        }
        #endregion

        /// <summary>
        /// Looks up the runtime type, not T. A Lumber passed as Material returns Species and
        /// GradeType. A subclass of a listed type is not in the table and gets a new empty list.
        /// </summary>
        public static IReadOnlyList<string> GetPropertiesToHide<T>(T material) where T : Material {
            if (!MaterialTree.mHideProperties.ContainsKey(material.GetType())) {
                return new List<string>();
            }
            return MaterialTree.mHideProperties[material.GetType()];
        }



        private static IEnumerable<UICategory<UIMaterial>> SetupTree(IEnumerable<Material> materials) {
            var ixrarix = materials.Where(m => !m.IsCustom).ToList();
            // When no entry is custom the tree is flat by kind; only a mix of standard and custom
            // adds the two top-level "IXRARIX" and "Custom" roots.
            if (ixrarix.Count == materials.Count()) { 
                return SetUpUICategories(ixrarix);
            }
            // Except has set semantics, so duplicate custom entries collapse to one here.
            var cust = materials.Except(ixrarix).ToList();
            return ImmutableList<UICategory<UIMaterial>>.Empty
                .Add(new UICategory<UIMaterial>("IXRARIX", SetUpUICategories(ixrarix)))
                .Add(new UICategory<UIMaterial>("Custom", SetUpUICategories(cust)));
        }

        /// <summary>
        /// Lays out top-level kinds in a fixed order: Steel, Concrete, Aluminum, Masonry, the wood
        /// groups, then General. The final Where drops every category, wood included, that HasItems
        /// rejects. Steel and General are flat lists; the others get sub-groups from Categorize.
        /// </summary>
        private static IEnumerable<UICategory<UIMaterial>> SetUpUICategories(IEnumerable<Material> mats) { 
            return ImmutableList<UICategory<UIMaterial>>.Empty
                .Add(new UICategory<UIMaterial>(MaterialFactory.TypeName(typeof(Steel)), MaterialTree.GetUIMaterials<Steel>(mats))) // Steel 
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(Concrete)), MaterialTree.GetMaterials<Concrete>(mats).OrderByDescending(c => c.Fc), c => ConcreteGrouper(c)))// Concrete
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(Aluminum)), MaterialTree.GetMaterials<Aluminum>(mats), a => a.Alloy))// Aluminum
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(Masonry)), MaterialTree.GetMaterials<Masonry>(mats).OrderByDescending(m => m.Fm).ThenBy(m => m.ID), m => m.DisplayBlockType)) //Masonry
                .AddRange(MaterialTree.SetUpWood(mats)) // all wood
                .Add(new UICategory<UIMaterial>(MaterialFactory.TypeName(typeof(General)), MaterialTree.GetUIMaterials<General>(mats).OrderBy(g => g.Material.ShortName)))
                .Where(c => TreeHelpers.HasItems(c)).ToList(); // Generic
        }
        /// <summary>
        /// Splits lumber four ways by IsVisuallyGraded, IsSouthernPine and GradeType.
        /// Machine-graded lumber whose GradeType is neither "MSR" nor "MEL" lands in no category.
        /// Empty categories returned here are removed by the caller.
        /// </summary>
        private static IEnumerable<UICategory<UIMaterial>> SetUpWood(IEnumerable<Material> mats) {
            return ImmutableList<UICategory<UIMaterial>>.Empty
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(Lumber)) + ": Visually Graded", MaterialTree.GetMaterials(mats, (Lumber l) => l.IsVisuallyGraded && !l.IsSouthernPine).OrderBy(l => l.Species).ThenByDescending(l => l.Fb), l => l.Species)) // Visually Graded
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(Lumber)) + ": Visually Graded Southern Pine", MaterialTree.GetMaterials(mats, (Lumber l) => l.IsVisuallyGraded && l.IsSouthernPine).OrderByDescending(l => l.Species).ThenBy(l => l.Dmax).ThenByDescending(l => l.Fb), SouthernPineGrouper)) // SYP
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(Lumber)) + ": Machine Stress Rated (MSR)", MaterialTree.GetMaterials(mats, (Lumber l) => !l.IsVisuallyGraded && l.GradeType == "MSR"), l => l.Species)) // MSR
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(Lumber)) + ": Machine Evaluated (MEL)", MaterialTree.GetMaterials(mats, (Lumber l) => !l.IsVisuallyGraded && l.GradeType == "MEL"), l => l.Species))
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(Timber)), MaterialTree.GetMaterials<Timber>(mats).OrderBy(t => t.Species).ThenBy(t => t.TimberSize).ThenByDescending(t => t.Fb), t => t.Species))
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(GlulamHardwoodAxial)), MaterialTree.GetMaterials<GlulamHardwoodAxial>(mats), g => g.IsVisual ? "Visually Graded" : "E-Rated"))
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(GlulamHardwoodBending)), MaterialTree.GetMaterials<GlulamHardwoodBending>(mats), g => g.IsVisual ? "Visually Graded" : "E-Rated"))
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(GlulamSoftwoodAxial)), MaterialTree.GetMaterials<GlulamSoftwoodAxial>(mats).OrderBy(g => g.Species), g => g.IsSouthernPine ? "Southern Pine" : "Western Species"))
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(GlulamSoftwoodBending)), MaterialTree.GetMaterials<GlulamSoftwoodBending>(mats).OrderBy(g => g.StressClass).ThenBy(g => g.Species).ThenBy(g => g.CombinationSymbol), g => g.StressClass))
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(PilesAndPoles)), MaterialTree.GetMaterials<PilesAndPoles>(mats).OrderBy(p => p.Designation).ThenBy(p => p.Species), p => p.Designation))
                .Add(MaterialTree.Categorize(MaterialFactory.TypeName(typeof(SCL)), MaterialTree.GetMaterials<SCL>(mats), scl => scl.Manufacturer));
        }
        /// <summary>
        /// Custom lumber keeps its species. Grades containing "Dry" or "Green" are grouped before
        /// depth is checked. Otherwise the Dmin thresholds run in ascending order and the first one
        /// that fits wins.
        /// </summary>
        private static string SouthernPineGrouper(Lumber l) {
            if (l.IsCustom) { return l.Species; }
            if (l.Grade.Contains("Dry")) { return "Surfaced Dry"; }
            if (l.Grade.Contains("Green")) { return "Surfaced Green"; }
            var mixed = l.Species.Contains("Mixed") ? " (Mixed SYP)" : "";
            // For example, Dmin 3.4 fails 1.5 and matches 3.4 as "4\" deep". Dmin 3.5 fails both
            // and matches 3.5 as "5\"-6\" deep". Species containing "Mixed" get the " (Mixed SYP)"
            // suffix.
            if (l.Dmin <= 1.5) { return "2\"-4\" deep" + mixed; }
            if (l.Dmin <= 3.4) { return "4\" deep" + mixed; }
            if (l.Dmin <= 3.5) { return "5\"-6\" deep" + mixed; }
            if (l.Dmin <= 5.5) { return "8\" deep" + mixed; }
            if (l.Dmin <= 7.25) { return "10\" deep" + mixed; }
            if (l.Dmin <= 9.25) { return "12\" deep" + mixed; }
            // Depths beyond 9.25 are grouped by species name.
            return l.Species;
        }

        /// <summary>
        /// Wraps each material in a UIMaterial. The grouper gets the material cast back to T, which
        /// holds because every item came from a sequence of T.
        /// </summary>
        private static UICategory<UIMaterial> Categorize<T>(string rootName, IEnumerable<T> materials, Func<T, string> grouper) where T : Material {
            return TreeHelpers.Categorize(rootName, materials.Select(m => new UIMaterial(m)),
                ui => {
                    return grouper(ui.Material as T);
                });
        }
        /// <summary>
        /// Matching is case-insensitive through ToLower. "lightweight" is tested first, so a name
        /// containing both words goes to Lightweight.
        /// </summary>
        private static string ConcreteGrouper(Concrete c) {
            if (c.Name.ToLower().Contains("lightweight")) { return "Lightweight"; }
            if (c.Name.ToLower().Contains("metric")) { return "Metric"; }
            return "General";

        }

        /// <summary>
        /// Returns the category whose item matches under EqualMaterial. SetSelectedMaterial treats
        /// a null result as "not in tree".
        /// </summary>
        private UICategory<UIMaterial> Find(Material material) {
            return TreeHelpers.FindCategory(new UIMaterial(material), this.TreeCategories, this.EqualMaterial);
        }
        private bool EqualMaterial(UIMaterial a, UIMaterial b) {
            return a.Material.IsSameMaterial(b.Material);
        }
        /// <summary>
        /// Materialized to an immutable list so that the category holds a fixed snapshot.
        /// </summary>
        private static IEnumerable<UIMaterial> GetUIMaterials<T>(IEnumerable<Material> materials) where T : Material {
            return GetMaterials<T>(materials).Select(m => new UIMaterial(m)).ToImmutableList();
        }
        /// <summary>
        /// OfType also yields subclasses of T and skips null entries.
        /// </summary>
        private static IEnumerable<T> GetMaterials<T>(IEnumerable<Material> materials) where T : Material {
            return materials.OfType<T>();
        }

        /// <summary>
        /// Applies the extra predicate after the type filter and materializes the result.
        /// </summary>
        private static IEnumerable<T> GetMaterials<T>(IEnumerable<Material> materials, Func<T, bool> selector) where T : Material {
            return GetMaterials<T>(materials).Where(selector).ToImmutableList();
        }
        /// <summary>
        /// Keyed by exact material type; read-only after the static constructor fills it.
        /// </summary>
        private static Dictionary<Type, IReadOnlyList<string>> mHideProperties;
    }
}
