using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Plates.Model;
using IXRARIX.Design.Plates.Results;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;

namespace IXRARIX.VisualAnalysis.Data.Design
{
    /// <summary>
    /// A container for the results of a single global shape optimization.
    /// </summary>
    public class GroupOptimization
    {
        private readonly string mGroupName;
        private readonly string mError;
        private readonly ISection mSection;
        private readonly IXRARIX.Design.Members.ISectionSearchParameters mLastSearch;
        private bool mApply;

        /// <summary>
        /// The name of the <see cref="DesignGroup"/>
        /// for which this optimization applies.
        /// </summary>
        public string GroupName                 { get { return mGroupName; } }

        /// <summary>
        /// Any optimization errors...
        /// </summary>
        public string Error                     { get { return mError; } }

        /// <inheritdoc cref="Error"/>
        public bool HasError                    { get { return Error != null; } }

        /// <summary>
        /// If <see cref="HasError"/> is <c>false</c> this is the optimized design section.
        /// Otherwise this will be <c>null</c> and you should check <see cref="Error"/>.
        /// </summary>
        public ISection Section                 { get { return mSection; } }

        /// <inheritdoc cref="Section"/>
        public bool HasSection                  { get { return Section != null; } }

        /// <summary>
        /// The search parameters used in the most recent attempt to optimize the group.
        /// If <see cref="HasError"/> is <c>false</c> then these parameters were used
        /// and found to find an optimized section, otherwise these parameters were the
        /// ones that ended the shape optimization.
        /// </summary>
        public IXRARIX.Design.Members.ISectionSearchParameters LastSearch { get { return mLastSearch; } }

        /// <summary>
        /// A new value for <see cref="Section"/> will be applied.
        /// </summary>
        public bool Apply
        {
            // Apply can only be true when a section exists. Setting it to true on an error result
            // still reads back as false.
            get { return HasSection && mApply; }
            set { mApply = value; }
        }

        /// <summary>
        /// The name of the optimized section...or the failure reason...
        /// </summary>
        public string SectionInfo               { get { return Section?.SectionName ?? Error; } }

        /// <summary>
        /// Construct a new result container with the given error code.
        /// </summary>
        /// <param name="groupName">The name of the design group the optimization
        /// was performed upon</param>
        /// <param name="error">The reason the design group could not be optimized.</param>
        public GroupOptimization(string groupName, string error)
        {
            // The error constructor requires a non-empty error string, because HasError relies on
            // Error being non-null to tell failed results apart from successful ones.
            Debugging.AssertString(groupName, "groupName sent to GroupOptimizationResult");
            Debugging.AssertString(error, "error sent to GroupOptimizationResult");
            mGroupName = groupName;
            mError = error;
            mSection = null;
            mLastSearch = null;
            // Error results are never applied, and the Apply getter enforces this as well, through
            // HasSection.
            Apply = false;
        }

        /// <summary>
        /// Construct a new group optimization result.
        /// </summary>
        /// <param name="groupName">The name of the design group the optimization
        /// was performed upon</param>
        /// <param name="section">The new design shape</param>
        /// <param name="lastSearch">The final, successful search for shapes used to
        /// select the new design shape - see <see cref="LastSearch"/>.</param>
        public GroupOptimization(string groupName, ISection section, IXRARIX.Design.Members.ISectionSearchParameters lastSearch)
        {
            // A successful result needs both a section and the search that produced it. If section
            // were null, HasSection would be false and the result would look neither failed nor
            // applicable.
            Debugging.AssertString(groupName, "groupName sent to GroupOptimizationResult");
            Debugging.AssertObject(section, "section sent to GroupOptimizationResult");
            Debugging.AssertObject(lastSearch, "lastSearch sent to GroupOptimizationResult");
            mGroupName = groupName;
            mSection = section;
            mLastSearch = lastSearch;
            mError = null;
            // Successful results default to applied. Users may later clear Apply to keep the
            // modeled shape.
            Apply = true;
        }

    }  // end of class GroupOptimization

    /// <summary>
    /// The result of a (single) optimization of a mesh, which includes any 
    /// required reinforcement.
    /// </summary>
    public class MeshOptimization
    {
        private readonly DesignMesh mMesh;
        private readonly IXRARIX.Design.Plates.Concrete.ISlabReinforcement mReinforcement;
        private readonly IXRARIX.Design.Plates.Concrete.SlabOptimizationSettings mSettings;
        /// <summary>
        /// Construct a mesh optimization result.
        /// </summary>
        /// <param name="mesh">The mesh which was optimized</param>
        /// <param name="reinforcement">The new, optimized reinforcement</param>
        /// <param name="settings">The settings used to optimize the mesh.</param>
        public MeshOptimization(DesignMesh mesh, IXRARIX.Design.Plates.Concrete.ISlabReinforcement reinforcement, IXRARIX.Design.Plates.Concrete.SlabOptimizationSettings settings)
        {
            // No arguments are asserted here, so any of the mesh, the reinforcement or the
            // settings may be null.
            mMesh = mesh;
            mReinforcement = reinforcement;
            mSettings = settings;
        }

        /// <summary>
        /// The mesh which was optimized
        /// </summary>
        public DesignMesh Mesh                  { get { return mMesh; } }

        /// <summary>
        /// The new, optimized reinforcement for the mesh.
        /// </summary>
        public IXRARIX.Design.Plates.Concrete.ISlabReinforcement Reinforcement { get { return mReinforcement; } }

        /// <summary>
        /// The settings used to optimize the mesh.
        /// </summary>
        public IXRARIX.Design.Plates.Concrete.SlabOptimizationSettings Settings { get { return mSettings; } }
    } // end of class MeshOptimization

    /// <summary>
    /// Data regrading the result of a single member check.
    /// </summary>
    public class MemberCheckInfo : IDesignCheck
    {
        private readonly MemberCheck mCheck;
        private readonly IXRARIX.Design.Members.Model.DesignMember mMember;
        private readonly IXRARIX.Design.Members.DesignParameters mParameters;

        /// <summary>
        /// The result of a single member check.
        /// </summary>
        public MemberCheck Check                    { get { return mCheck; } }

        /// <summary>
        /// The member which was checked.
        /// </summary>
        public IXRARIX.Design.Members.Model.DesignMember Member { get { return mMember; } }

        /// <summary>
        /// The contextual parameters used to check the member.
        /// </summary>
        public IXRARIX.Design.Members.DesignParameters Parameters { get { return mParameters; } }

        /// <summary>
        /// Construct a new data struct...
        /// </summary>
        /// <param name="check">The result of a single member check.</param>
        /// <param name="member">The member which was checked.</param>
        /// <param name="parameters">The contextual parameters used to check the member.</param>
        public MemberCheckInfo(MemberCheck check, IXRARIX.Design.Members.Model.DesignMember member, IXRARIX.Design.Members.DesignParameters parameters)
        {
            // Only the check is asserted, because Errors, Warnings and WorstUnity all read through
            // it. Member and parameters may be null.
            Debugging.AssertObject(check, "check sent to MemberCheckInfo");
            mCheck = check;
            mMember = member;
            mParameters = parameters;
        }

        /// <summary>
        /// Is there a design error?
        /// </summary>
        public IReadOnlyList<string> Errors { get { return Check.Errors; } }

        /// <summary>
        /// Just some information...
        /// </summary>
        public IReadOnlyList<string> Warnings { get { return Check.Warnings; } }

        /// <summary>
        /// All unity values factored...
        /// </summary>
        public double WorstUnity { get { return Check.WorstUnity; } }

    } // end of class MemberCheckInfo

    /// <summary>
    /// Data regrading the result of a single plate check.
    /// </summary>
    public class PlateCheckInfo : IDesignCheck
    {
        private readonly PlateCheck mCheck;
        private readonly IXRARIX.Design.Plates.Concrete.ConcreteSlabParameters mParameters;
        private readonly IXRARIX.Design.Plates.Model.DesignPlate mPlate;
        private readonly PlateDemandSet mDemands;

        /// <summary>
        /// The result of a single plate check.
        /// </summary>
        public PlateCheck Check                     { get { return mCheck; } }

        /// <summary>
        /// The parameters used to check the plate.
        /// </summary>
        public IXRARIX.Design.Plates.Concrete.ConcreteSlabParameters Parameters { get { return mParameters; } }

        /// <summary>
        /// The plate which was checked.
        /// </summary>
        public IXRARIX.Design.Plates.Model.DesignPlate Plate { get { return mPlate; } }

        /// <summary>
        /// The demands used to check the plate.
        /// </summary>
        public IXRARIX.Design.Plates.Model.PlateDemandSet Demands { get { return mDemands; } }

        /// <summary>
        /// Construct a plate check info container.
        /// </summary>
        /// <param name="check">The result of a single plate check.</param>
        /// <param name="parameters">The design parameters which were used to check the plate.</param>
        /// <param name="plate">The plate which was checked.</param>
        /// <param name="demands">The demands used to check the plate.</param>
        public PlateCheckInfo(PlateCheck check, IXRARIX.Design.Plates.Concrete.ConcreteSlabParameters parameters,
            IXRARIX.Design.Plates.Model.DesignPlate plate, IXRARIX.Design.Plates.Model.PlateDemandSet demands)
        {
            // As with member checks, only the check is required. Parameters, plate and demands are
            // stored as given, even if null.
            Debugging.AssertObject(check, "check sent to PlateCheckInfo");
            mCheck = check;
            mParameters = parameters;
            mPlate = plate;
            mDemands = demands;
        }

        /// <summary>
        /// Is there a design error?
        /// </summary>
        public IReadOnlyList<string> Errors { get { return Check.Errors; } }

        /// <summary>
        /// Just some information...
        /// </summary>
        public IReadOnlyList<string> Warnings { get { return Check.Warnings; } }

        /// <summary>
        /// All unity values factored...
        /// </summary>
        public double WorstUnity { get { return Check.WorstUnity; } }

    } // end of class PlateCheckInfo


    /// <summary>
    /// Helps us group and view together groups of members that have the same shape.
    /// </summary>
    public class UIDesignGroup : IXRARIX.Data.UIObject
    {
        private readonly DesignGroup mOriginal;
        private DesignGroup mTemplate;
        private IXRARIX.Design.Members.UIDesignParameters mParameters;

        /// <summary>
        /// Build a design group UI component for the given design group.
        /// </summary>
        /// <param name="group">The design group to build a UI component for.</param>
        /// <param name="LLReductions">A distinct set of cached live load reduction factors.</param>
        public UIDesignGroup(DesignGroup group, IEnumerable<double> LLReductions)
        {
            Debugging.AssertObject(group, "group sent to UIDesignGroup");
            mOriginal = group;
            // The UI parameter object is built once from the group's parameters together with the
            // cached live load reduction factors, and it is reused for the lifetime of this
            // wrapper.
            Parameters = group.Parameters.MakeUIObject(LLReductions);
            mTemplate = null;
        }

        /// <summary>
        /// Identify the design group so that you know which design group reports belong to.
        /// </summary>
        /// <remarks>Tag: #backwards-compatbilityv</remarks>
        [Category("Design Group")]
        [DisplayName("Name")]
        [Description("Defines the name of a new design group.  This name will appear on all design reports\r\n" +
                     "to help you sort results.")]
        public string GroupName
        {
            get { return mOriginal.Name; }
            set
            {
                // Setting the name always discards any pending template first, including one built
                // from parameter edits. Renaming therefore drops unsaved parameter changes, and
                // setting the current name leaves no template at all.
                mTemplate = null;
                if (GroupName != value)
                {
                    // The copy is made from the original, not from an earlier template, so only
                    // the new name is carried in this template.
                    mTemplate = new DesignGroup(mOriginal, true);
                    mTemplate.Name = value;
                }
            }
        }

        /// <summary>
        /// Identify the members that are in the grouping ... 
        /// </summary>
        [Category("Design Group"), DisplayName("Members")]
        [Description("The members in the selected design group.  All grouped members are given the same final design\r\n" +
                     "shape according to the most critically stressed member in the group.  You may add or remove members\r\n" +
                     "graphically in a Design View by selecting them and using the ribbon or context menu.")]
        public string Members
        {
            // This lists every member name, so on large groups the string grows with the count.
            // For example, 2 members give "2 Members: B1, B2".
            get { return $"{mOriginal.Count} Members: {String.Join(", ", mOriginal.Select(m => m.Name))}"; }
        }

        /// <summary>
        /// What is the material used by this design group?
        /// </summary>
        /// <remarks>Tag: #backwards-compatbilityv</remarks>
        [DisplayName("Material")]
        [Description("The material type currently used by this design group.")]
        [Category("Design Group")]
        public string Material
        {
            get
            {
                if (mOriginal.IsEmpty)
                    return "None";
                // Every member's material is compared with the first one. For example, ["A36",
                // "A36"] gives "A36", while ["A36", "A992"] gives "Varies". The emptiness check
                // above guarantees that names[0] exists.
                var names = mOriginal.Select(m => m.Material.ShortName).ToList();
                return names.All(n => n == names[0]) ? names[0] : "Varies";
            }
        }

        /// <summary>
        /// What is the design shape withsection name...
        /// </summary>
        [Category("Design Group")]
        [DisplayName("Unsynchronized Shape")]
        [Description("This is the optimized shape and is common to all members in this design group. \r\nIf you select to \"Sychronize Design\" this shape will be applied to the model. \r\nIf you do not sychronize the design shape, the shapes that were originally modeled \r\nwill be kept.")]
        public string GroupShape
        {
            get
            {
                // An empty group yields null, which the grid shows as blank, and only the first
                // member's section is reported.
                return mOriginal.FirstOrDefault()?.Section.SectionName;
            }
        }

        /// <summary>
        /// The parameter overrides which apply to this list of members.
        /// </summary>
        /// <remarks>
        /// Unfortunately this must be public because of the
        /// way the <see cref="PropertyGrid"/> uses reflection
        /// to rediscover properties...
        /// </remarks>
        public IXRARIX.Design.Members.UIDesignParameters Parameters
        {
            get { return mParameters; }
            private set { mParameters = value; }
        }

        /// <summary>
        /// Access the design group which this is wrapping...
        /// </summary>
        /// <remarks>Tag: #svgouv</remarks>
        [Browsable(false)]
        public DesignGroup Original { get { return mOriginal; } }

        /// <summary>
        /// Unlike most UIObjects, a template must be completed BEFORE it can be used.
        /// </summary>
        [Browsable(false)]
        public DesignGroup Template
        {
            get
            {
                // The template is built lazily and only once parameter edits exist. It returns
                // null while nothing has been edited, so callers must handle null. Once built it
                // stays cached until ClearTemplate or a rename resets it.
                if (mTemplate == null && Parameters.Template != null)
                {
                    mTemplate = new DesignGroup(mOriginal, true);
                    mTemplate.AssignParameterValues(Parameters.Template);
                }
                return mTemplate;
            }
        }

        /// <summary>
        /// Remove any cached template object...
        /// </summary>
        public void ClearTemplate()
        {
            // The template is a copy, so clearing it leaves the wrapped original untouched. The
            // parameter editor is then reset against the original's parameters so both sides
            // agree.
            mTemplate?.Clear();
            mTemplate = null;
            Parameters.ClearTemplate(mOriginal.Parameters);
        }

        /// <inheritdoc cref="UIObject.Heading" />
        public override string Heading(bool plural)
        {
            // A group's heading is the singular parameter heading followed by "Group" or "Groups".
            // The plural form is applied here, not in the parameter heading.
            return Parameters.Heading(false) + " Group" + (plural ? "s" : "");
        }

        /// <inheritdoc cref="UIObject.CategoryStartsExpanded" />
        public override bool CategoryStartsExpanded(string categoryName)
        {
            return Parameters.CategoryStartsExpanded(categoryName);
        }

        ///<inheritdoc cref="UIObject.Visible"/>
        public override bool Visible(string propertyName, string categoryName)
        {
            // The shape row is shown only when every member has an unsynchronized section and all
            // members share one section name. In any other case the property is hidden. For an
            // empty group, All is true and Varies decides.
            if (propertyName == nameof(GroupShape))
            {
                if(Original.All(m => m.HasUnSyncedSection))
                {
                    return !Original.Select(o => o.SectionName).Varies();
                }

                return false;
            }    
            return base.Visible(propertyName, categoryName);
        }

    } // end of class UIDesignGroup


    /// <summary>
    /// This is a UI that represents a design mesh.
    /// </summary>
    public class UIDesignMesh : IXRARIX.Data.UIObject
    {
        private readonly DesignMesh mOriginal;
        private DesignMesh mTemplate;
        private IXRARIX.Design.Plates.Concrete.UISlabParameters mParameters;

        /// <summary>
        /// Construct a new UI body for the given design mesh.
        /// </summary>
        /// <param name="mesh">The raw design mesh...</param>
        public UIDesignMesh(DesignMesh mesh)
        {
            Debugging.AssertObject(mesh, "mesh sent to UIDesignMesh");
            mOriginal = mesh;
            // The initial slab thickness shown in the editor is taken from the first plate only.
            // An empty mesh passes 0, and plates with differing thicknesses still pass the first
            // plate's value.
            Parameters = new IXRARIX.Design.Plates.Concrete.UISlabParameters(mOriginal.Parameters, 
                First(p => p.Thickness));
            mTemplate = null;
        }

        /// <summary>
        /// Access the design mesh if you are a function and don't  care about UI whatnots.
        /// </summary>
        [Browsable(false)]
        public DesignMesh Original                  { get { return mOriginal; } }

        /// <summary>
        /// Access the design mesh template...creates it if it is missing and we have a template
        /// concrete parameter object.
        /// </summary>
        [Browsable(false)]
        public DesignMesh Template
        {
            get
            {
                // This is the same lazy rule as the group template. It yields null until
                // Parameters.Template exists, and after that the cached copy is returned even if
                // the parameters change again.
                if (mTemplate == null && Parameters.Template != null)
                {
                    mTemplate = new DesignMesh(mOriginal);
                    mTemplate.AssignParameterValues(Parameters.Template);
                }
                return mTemplate;
            }
        }

        /// <summary>
        /// Identify the design mesh.
        /// </summary>
        /// <remarks>Tag: #backwards-compatbilityv</remarks>
        [Category("Concrete")]
        [DisplayName("Mesh Name")]
        [Description("The name for the Design Mesh.  This will appear on all design reports to help you sort results.")]
        public string MeshName
        {
            get { return mOriginal.Name; }
            set
            {
                // This follows the same rule as the group rename: any pending template is
                // discarded, and a new copy is made only when the name actually changes.
                mTemplate = null;
                if (MeshName != value)
                {
                    mTemplate = new DesignMesh(mOriginal);
                    mTemplate.Name = value;
                }
            }
        }

        /// <summary>
        /// Allows you to view which plates are in a mesh.
        /// </summary>
        [Category("Concrete")]
        [DisplayName("Plates")]
        [Description("The plates in the selected design mesh.  All grouped plates are given the same final design\r\n" +
                     "parameters according to the most critically stressed plate in the mesh.  You may add or remove\r\n" +
                     "plates graphically in a Design View by selecting them and using the ribbon or context menu.")]
        public string Plates
        {
            // The empty check avoids the text "0 Plates: ". Otherwise the count and the plate
            // names are listed, as with members.
            get { return IsEmpty ? "Empty" : $"{mOriginal.Count} Plates: {String.Join(", ", mOriginal.Select(p => p.Name))}"; }
        }

        /// <summary>
        /// What is the design Fc of this mesh?
        /// </summary>
        /// <remarks>Tag: #backwards-compatbilityv</remarks>
        [Category("Concrete")]
        [DisplayName("f'c")]
        [Description("The 28-day concrete compressive strength.")]
        public string ConcreteFc
        {
            get { return MeshProperty(p => (p.Material as IXRARIX.Data.Materials.Concrete)?.Fc, 
                Core.Units.ETUnit.STRESS_UNIT); }
        }

        #region Helper Region
        /// <summary>
        /// Show a design mesh property.
        /// </summary>
        private string MeshProperty(Func<DesignPlate, double?> transform, Core.Units.ETUnit unit)
        {
            // The empty check must run before Constant and First, so an empty mesh reads "Empty"
            // rather than being reported as a constant 0.
            if (IsEmpty)
                return "Empty";
            // Plates whose material is not concrete give a null f'c. A mix of null and numeric
            // values counts as varying, so the grid shows "Varies" rather than a misleading
            // number.
            if (!Constant(transform))
                return "Varies";
            // At this point every plate shares the same value. If that shared value is null,
            // because no plate is concrete, First yields 0 and that 0 is what gets shown.
            return Show(First(transform), unit);
        }
        /// <summary>
        /// Is the mesh empty?
        /// </summary>
        private bool IsEmpty        { get { return !mOriginal.Any(); } }
        /// <summary>
        /// Are any of the values transformed a on design plate of a certain quantity the same this mesh?
        /// </summary>
        private bool Constant<T>(Func<DesignPlate, T> transform)
        {
            // The values are compared across all plates. Mixed null and non-null values count as
            // varying.
            return !mOriginal.Select(transform).Varies();
        }
        /// <summary>
        /// Format the value to be the last selected unit.
        /// </summary>
        private string Show(double value, Core.Units.ETUnit unit)
        {
            return Core.Units.Unit.show(unit, value, Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.SHOW_UNIT);
        }
        /// <summary>
        /// From the first member in this mesh, pull the quantity given by the selector. If the selector
        /// does not apply, we return zero.
        /// </summary>
        private double First(Func<DesignPlate, double?> transform)
        {
            // FirstOrDefault on a sequence of double? gives null for an empty mesh, and the
            // null-coalescing operator turns that into 0, so an empty mesh never throws here.
            return mOriginal.Select(transform).FirstOrDefault() ?? 0;
        }
        #endregion

        /// <summary>
        /// This is so we can use the PropertyGrid to drive an in-situ editor...
        /// </summary>
        public IXRARIX.Design.Plates.Concrete.UISlabParameters Parameters
        {
            get { return mParameters; }
            private set { mParameters = value; }
        }

        /// <summary>
        /// Clear the template mesh, and if possible clear its concrete parameters...
        /// </summary>
        public bool ClearTemplate()
        {
            // This is the same reset order as for design groups. The result reports whether the
            // parameter editor itself could clear its template.
            mTemplate?.Clear();
            mTemplate = null;
            return Parameters.ClearTemplate(mOriginal.Parameters);
        }

        /// <inheritdoc cref="UIObject.Heading" />
        public override string Heading(bool plural)
        {
            // "es" is added for the plural, giving "Meshes".
            return Parameters.Heading(false) + " Mesh" + (plural ? "es" : "");
        }

        /// <inheritdoc cref="IXRARIX.Data.UIObject.CategoryStartsExpanded" />
        public override bool CategoryStartsExpanded(string categoryName)
        {
            return Parameters.CategoryStartsExpanded(categoryName);
        }

    } // end of class UIDesignMesh
}
