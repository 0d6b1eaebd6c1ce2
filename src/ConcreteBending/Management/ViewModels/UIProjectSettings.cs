/*
 * Presents the project's Criteria as editable properties grouped into categories. Each getter
 * reads one field of the wrapped Criteria. Each setter acts only when the value differs: it builds
 * a new Criteria from the current one, changes that field, and passes old and new to
 * CB.Controller.ModifyCriteria. Static maps give enum properties their dropdown labels through
 * EnumConverter, Visible hides some properties depending on other settings, and
 * CategoryStartsExpanded collapses two categories. A few read-only properties report the meshed
 * plate count, the concrete name and licensee details.
 */
using IXRARIX.Core;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.ConcreteBending.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.ConcreteBending.Data.Meshing;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Units;
using StructureType = IXRARIX.FEA.Model.StructureType;

namespace IXRARIX.ConcreteBending.Management.ViewModels
{
    [DisplayName("Project Settings")]
    public class UIProjectSettings : UIObject
    {
        /// <summary>
        /// Readonly and never reassigned. Setters leave it unchanged and hand their edits to
        /// CB.Controller.ModifyCriteria, so every getter reads whatever this same instance holds
        /// after that call.
        /// </summary>
        public readonly Criteria WrappedCriteria;

        /// <summary>
        /// Label-to-value maps for dropdowns, held in static fields and shared by all instances.
        /// The collection initializer calls Add, so a duplicate label would throw while the type
        /// initializes. The keys are the text shown to the user, and the values are what the
        /// property receives.
        /// </summary>
        private static Dictionary<string, Enum> mProjectStructureTypeMap = new Dictionary<string, Enum>()
        {
            { "Plane Truss" , StructureType.PlaneTruss },
            { "Plane Frame" , StructureType.PlaneFrame },
            { "Space Truss" , StructureType.SpaceTruss },
            { "Space Frame" , StructureType.SpaceFrame }
        };
        /// <summary>
        /// Keys are the roman numerals; EnumConverter returns this map for the Risk property.
        /// </summary>
        private static Dictionary<string, Enum> mProjectRiskCategoryMap = new Dictionary<string, Enum>()
        {
            { "I" , RiskCategory.I },
            { "II" , RiskCategory.II },
            { "III" , RiskCategory.III },
            { "IV" , RiskCategory.IV }
        };
        /// <summary>
        /// Six categories. Of these, only C makes Type5Irreg visible (see Visible).
        /// </summary>
        private static Dictionary<string, Enum> mIBCSeismicCategoryMap = new Dictionary<string, Enum>()
        {
            { "A" , SeismicDesignCategory.A },
            { "B" , SeismicDesignCategory.B },
            { "C" , SeismicDesignCategory.C },
            { "D" , SeismicDesignCategory.D },
            { "E" , SeismicDesignCategory.E },
            { "F" , SeismicDesignCategory.F },
        };
        /// <summary>
        /// Labels differ from the enum names in spacing, for example "Polar X" for PolarX;
        /// EnumConverter uses this map for the System property.
        /// </summary>
        private static Dictionary<string, Enum> mCoordinateActionMap = new Dictionary<string, Enum>()
        {
            { "Cartesian", DefaultCoordinateSystem.Cartesian },
            { "Polar X", DefaultCoordinateSystem.PolarX },
            { "Polar Y", DefaultCoordinateSystem.PolarY },
            { "Polar Z", DefaultCoordinateSystem.PolarZ },
            { "Spherical", DefaultCoordinateSystem.Spherical }
        };
        /// <summary>
        /// EnumConverter hands this one map out for two different property names.
        /// </summary>
        private static Dictionary<string, Enum> mStabiltyCheckLevelMap = new Dictionary<string, Enum>()
        {
            { "Service", ETCheckLevel.ServiceLevel },
            { "Strength", ETCheckLevel.StrengthLevel }
        };
        /// <summary>
        /// The values belong to the nested enum ModelBoundary.OverlapThickness; choosing "Add
        /// Thickness" yields UseSum.
        /// </summary>
        private static Dictionary<string, Enum> mOverlapMap = new Dictionary<string, Enum>()
        {
            { "Add Thickness", ModelBoundary.OverlapThickness.UseSum },
            { "Smallest Thickness", ModelBoundary.OverlapThickness.UseSmallest },
            { "Largest Thickness", ModelBoundary.OverlapThickness.UseLargest }
        };
        /// <summary>
        /// Labels need not match enum names: "Medium" yields MeshDensityType.Normal. "User Defined"
        /// is the choice that makes Element Count visible in Visible.
        /// </summary>
        private static Dictionary<string, Enum> mMeshTypeMap = new Dictionary<string, Enum>()
        {
            { "Coarse", MeshDensityType.Coarse },
            { "Medium", MeshDensityType.Normal },
            { "Fine", MeshDensityType.Fine },
            { "User Defined", MeshDensityType.UserDefined }
        };
        /// <summary>
        /// Maps the two ETProjectType values to labels that describe self weight; ProjectType also
        /// drives the InsideSlab case in Visible.
        /// </summary>
        private static Dictionary<string, Enum> mProjectTypeMap = new Dictionary<string, Enum>()
        {
            { "Has Self Weight (Slab)", ETProjectType.UseSelfWeight },
            { "No Self Weight (Wall)", ETProjectType.NoSelfWeight }
        };
        /// <summary>
        /// Asserts on criteria through Debugging.AssertObject, then stores it. Every
        /// Criteria-backed property dereferences WrappedCriteria directly, so none of them
        /// tolerates it being null.
        /// </summary>
        public UIProjectSettings(Criteria criteria)
        {
            Debugging.AssertObject(criteria, "criteria sent to UIProjectSettings");
            this.WrappedCriteria = criteria;
        }
        #region Project Properties `( Project )

        [DisplayName("Self Weight"), Description("Do we need self weight (gravity loads) for the type of structure we are modeling."), Category("Project")]
        public ETProjectType ProjectType
        {
            get
            {
                return WrappedCriteria.ProjectType;
            }
            // Leaves WrappedCriteria untouched. A new Criteria is built from it, only ProjectType
            // is changed on that new one, and both go to CB.Controller.ModifyCriteria. The !=
            // check skips the call when the same value is committed again. Every setter below
            // follows this pattern with its own field.
            set
            {
                if (value != WrappedCriteria.ProjectType)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.ProjectType = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [Category("Project"), Description("Choose the coordinate system to use for your data."), DisplayName("Coordinate System")]
        public DefaultCoordinateSystem System
        {
            get
            {
                return WrappedCriteria.CoordinateSystem;
            }
            set
            {
                // Compares through the getter, which reads CoordinateSystem from the same
                // WrappedCriteria, so this equals comparing that field directly.
                if (this.System != value)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.CoordinateSystem = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [Description("Specify the structure's Risk category as defined in Table 1604.5 of the IBC."), Category("Project"), DisplayName("Risk Category")]
        public RiskCategory Risk
        {
            get
            {
                return WrappedCriteria.RiskCategory;
            }

            set
            {
                // The same build-change-hand-over sequence as ProjectType, applied to
                // RiskCategory.
                if (WrappedCriteria.RiskCategory != value)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.RiskCategory = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }
        #endregion

        #region FE Analysis `( Analysis )

        [Description("FEA analysis-results are approximate. Control the number of elements with this setting.\r\n" +
            "  To insure accurate analysis results, run multiple analyses with increasing numbers of \r\n plates and compare the results until they change little. See Help on: 'Mesh Refinement' for details."
        )]
        [Category("Analysis"), DisplayName("Mesh Refinement")]
        public MeshDensityType MeshType
        {
            get
            {
                return WrappedCriteria.MeshType;
            }
            // Changing this to or from UserDefined changes whether Element Count is shown, because
            // Visible reads MeshType each time it is asked.
            set
            {
                if (value != this.MeshType)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.MeshType = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        /// <summary>
        /// IntValueRange declares the accepted bounds for the count. The property is shown only
        /// while MeshType is UserDefined.
        /// </summary>
        [DisplayName("Element Count"), Category("Analysis"), IntValueRange(20000, 50), Description(
            "Specify the preferred element count to be used \r\nduring meshing of all the automatically meshed areas.\r\n" +
            "The actual element count should be close to this value\r\n" +
            "after meshing.")]
        public int MeshApproximateElementCount
        {
            get
            {
                return WrappedCriteria.ElementCount;
            }
            set
            {
                if (this.MeshApproximateElementCount != value)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.ElementCount = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [DisplayName("Meshed Plates"), Category("Analysis"), Description("The number of plates that have been created during area meshing.")]
        public int MeshedPlates
        {
            // Reports 0 when no project is open, when the project has no Mesh, or when the Mesh
            // has no DataPlates. Otherwise it counts DataPlates with LINQ Count() on every read.
            // There is no setter.
            get
            {
                int count = 0;
                if (CB.Controller.IsProjectOpen)
                {
                    MeshData mesh = CB.Controller.Project.Mesh;
                    count = mesh != null && mesh.DataPlates != null ? mesh.DataPlates.Count() : 0;
                }
                return count;
            }
        }

        [DialogControl, Category("Analysis"), DisplayName("Mesh Options")]
        public string Options
        {
            // No setter, and it returns the same caption every time, so it carries no project
            // data.
            get
            {
                return "Mesh Options...";
            }
        }

        #endregion

        #region Equation Solver `( Solver )

        /// <summary>
        /// Unlike the Criteria-backed properties, reads CB.Controller.Project.Model rather than
        /// WrappedCriteria, and has no setter.
        /// </summary>
        [Category("Analysis"), Description("The concrete material used for the model's boundary and beams."), DialogControl]
        public string Material
        {
            get
            {
                return CB.Controller.Project.Model.Concrete.ShortName;
            }
        }

        /// <summary>
        /// Units declares a unitless, positive value. The setter compares with != rather than
        /// DoubleUtility.Equals, so any difference at all in the double counts as a change.
        /// </summary>
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("All concrete modulus values will be multiplied by this value in the finite element model."), Category("Analysis"), DisplayName("Concrete E Factor")]
        public double ConcreteEFactor
        {
            get
            {
                return WrappedCriteria.ConcreteEFactor;
            }
            set
            {
                if (this.ConcreteEFactor != value)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.ConcreteEFactor = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [DisplayName("Overlap Handling"), Category("Analysis"), Description("When slabs overlap, how should the thickness of the model be handled?")]
        public ModelBoundary.OverlapThickness OverlapThickness
        {
            get
            {
                return WrappedCriteria.OverlapThicknessType;
            }
            set
            {
                // Compared with !=, as an enum; a different choice from mOverlapMap goes through
                // ModifyCriteria like the others.
                if (WrappedCriteria.OverlapThicknessType != value)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.OverlapThicknessType = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        #endregion

        #region Seismic Properties `( IBC Seismic Loading )

        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("The design spectral response acceleration at short periods as defined by the ASCE 7-10."), Category("IBC Seismic Loading"), DisplayName("SDS")]
        public double SDS
        {
            get
            {
                return WrappedCriteria.SDS;
            }

            set
            {
                // Doubles here are compared with DoubleUtility.Equals instead of !=, so a value
                // that helper treats as equal to SDS produces no ModifyCriteria call. The
                // overstrength, redundancy and tolerance setters do the same.
                if (!DoubleUtility.Equals(SDS, value))
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.SDS = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [DisplayName("Category"), Description("The Seismic Performance Categories as defined by the ASCE 7-10."), Category("IBC Seismic Loading")]
        public SeismicDesignCategory ECategory
        {
            get
            {
                return WrappedCriteria.SeismicDesignCategory;
            }
            set
            {
                // Changing the category also changes whether Type5Irreg is shown, since Visible
                // reads ECategory.
                if (WrappedCriteria.SeismicDesignCategory != value)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.SeismicDesignCategory = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        /// <summary>
        /// BooleanText supplies Yes and No labels for the bool. Visible hides this property unless
        /// ECategory is C, but hiding does not change the stored Type5Irregularity value.
        /// </summary>
        [DisplayName("Type 5 Irreg."), Description("Horizontal structural irregularity as defined in Table 12.3-1.  ASCE-7 \r\n" +
            "orthogonal procedure section 12.5.3 will be required for type 5 irregularities.  \r\n" +
            "Many more autogenerated load cases will be created for the type 5 irregularity."), Category("IBC Seismic Loading"), BooleanText("Yes", "No")]
        public bool Type5Irreg
        {
            get
            {
                return WrappedCriteria.Type5Irregularity;
            }
            set
            {
                if (WrappedCriteria.Type5Irregularity != value)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.Type5Irregularity = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        /// <summary>
        /// The three overstrength properties each back one Criteria field, OmegaX, OmegaY and
        /// OmegaZ, through the same setter pattern.
        /// </summary>
        [DisplayName("Overstrenth X"), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), Category("IBC Seismic Loading"), Description("Parameter for systems and members requiring overstrength factors as defined by the ASCE 7-10.")]
        public double OverstrengthX
        {
            get
            {
                return WrappedCriteria.OmegaX;
            }
            set
            {
                if (!DoubleUtility.Equals(this.OverstrengthX, value))
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.OmegaX = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Parameter for systems and members requiring overstrength factors as defined by the ASCE 7-10."), DisplayName("Overstrenth Y"), Category("IBC Seismic Loading")]
        public double OverstrengthY
        {
            get
            {
                return WrappedCriteria.OmegaY;
            }
            set
            {
                if (!DoubleUtility.Equals(OverstrengthY, value))
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.OmegaY = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [Description("Parameter for systems and members requiring overstrength factors as defined by the ASCE 7-10."), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), DisplayName("Overstrenth Z"), Category("IBC Seismic Loading")]
        public double OverstrengthZ
        {
            get
            {
                return WrappedCriteria.OmegaZ;
            }
            set
            {
                if (!DoubleUtility.Equals(OverstrengthZ, value))
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.OmegaZ = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        /// <summary>
        /// The three redundancy properties map one-to-one onto RhoX, RhoY and RhoZ.
        /// </summary>
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), DisplayName("X Redundancy"), Category("IBC Seismic Loading"), Description("Factor for structures exhibiting redundant features as defined by the ASCE 7-10.")]
        public double RedundancyX
        {
            get
            {
                return WrappedCriteria.RhoX;
            }
            set
            {
                if (!DoubleUtility.Equals(RedundancyX, value))
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.RhoX = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), DisplayName("Y Redundancy"), Category("IBC Seismic Loading"), Description("Factor for structures exhibiting redundant features as defined by the ASCE 7-10.")]
        public double RedundancyY
        {
            get
            {
                return WrappedCriteria.RhoY;
            }
            set
            {
                if (!DoubleUtility.Equals(RedundancyY, value))
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.RhoY = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [Description("Factor for structures exhibiting redundant features as defined by the ASCE 7-10."), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), Category("IBC Seismic Loading"), DisplayName("Z Redundancy")]
        public double RedundancyZ
        {
            get
            {
                return WrappedCriteria.RhoZ;
            }
            set
            {
                if (!DoubleUtility.Equals(RedundancyZ, value))
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.RhoZ = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        #endregion

        #region Miscellaneous `( Miscellaneous )

        [Description("Optional descriptive title for your project, if blank the file name is used."), Category("Miscellaneous"), DisplayName("Title")]
        public string Title
        {
            get
            {
                return WrappedCriteria.ProjectTitle;
            }
            set
            {
                // String != in C# compares content, so re-entering the same title makes no
                // ModifyCriteria call.
                if (value != this.Title)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.ProjectTitle = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [Category("Miscellaneous"), Description("Optional billing or other reference information to report to help you stay organized."), DisplayName("Billing Reference")]
        public string BillingReference
        {
            get
            {
                return WrappedCriteria.BillingInformation;
            }
            set
            {
                // Compared by content as with Title; the value is stored in BillingInformation.
                if (value != this.BillingReference)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.BillingInformation = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        [DialogControl, DisplayName("Project Notes"), Description("Lets you add text that is stored with your project file and reported with 'Project Settings'."), Category("Miscellaneous")]
        public string ProjectNotes
        {
            get
            {
                // Returns a one-line preview rather than the stored text. Empty notes show "Add a
                // note", a note with no line break is returned whole, and otherwise the first line
                // plus "..." is shown. For "Beam A\r\nBeam B", splitting on both '\r' and '\n'
                // yields three parts, so the result is "Beam A...". A note ending in a single
                // newline also gets "...".
                if (WrappedCriteria.ProjectNotes.Length == 0)
                    return "Add a note";
                string[] lines = WrappedCriteria.ProjectNotes.Split(new char[] { '\n', '\r' });
                if (lines.Length == 1)
                    return WrappedCriteria.ProjectNotes;
                return lines[0] + "...";
            }
            set
            {
                if (value != this.ProjectNotes)
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.ProjectNotes = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }

        /// <summary>
        /// Units declares the allowed span as Criteria.LOW_NODE_TOLERANCE to
        /// Criteria.HIGH_NODE_TOLERANCE, in the small length unit.
        /// </summary>
        [DisplayName("Point Tolerance"), Description("A setting specifying how close points (e.g. support points, load points, ends of beams) \r\nmay be placed before they are combined."), Category("Miscellaneous"), Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.SPECIFIED_RANGE, Criteria.LOW_NODE_TOLERANCE, Criteria.HIGH_NODE_TOLERANCE)]
        public double NodalTolerance
        {
            get
            {
                return WrappedCriteria.NodalTolerance;
            }
            set
            {
                if (!DoubleUtility.Equals(NodalTolerance, value))
                {
                    Criteria temp = new Criteria(WrappedCriteria);
                    temp.NodalTolerance = value;
                    CB.Controller.ModifyCriteria(WrappedCriteria, temp);
                }
            }
        }
        #endregion

        #region License Information `( License )
        /// <summary>
        /// The license properties read LicenseeInformation members rather than WrappedCriteria and
        /// have no setters.
        /// </summary>
        [Category("License"), DisplayName("Licensed To")]
        public string LicensedTo
        {
            get
            {
                return LicenseeInformation.Engineer;
            }
        }

        [Category("License"), DisplayName("Company")]
        public string Company
        {
            get
            {
                return LicenseeInformation.Company;
            }
        }

        [Category("License"), DisplayName("License Type")]
        public string LicenseType
        {
            get
            {
                // Passes the current License value to LicenseText to get the displayed string.
                return LicenseeInformation.LicenseText(LicenseeInformation.License);
            }
        }
        #endregion

        // This is the magic method which allows us to override what we see in drop down on a per-control basis
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // Property names are matched as exact strings, so renaming a property without updating
            // its string here leaves it without these labels.
            if (propertyName == "Type")
                return mProjectStructureTypeMap;
            else if (propertyName == "Risk")
                return mProjectRiskCategoryMap;
            else if (propertyName == "ECategory")
                return mIBCSeismicCategoryMap;
            else if (propertyName == "OverlapThickness")
                return mOverlapMap;
            else if (propertyName == "System")
                return mCoordinateActionMap;
            else if (propertyName == "StabilityCheckLevel" || propertyName == "BearingPressureType")
                return mStabiltyCheckLevelMap;
            else if (propertyName == "MeshType")
                return mMeshTypeMap;
            else if (propertyName == "ProjectType")
                return mProjectTypeMap;
            // Any other name gets null, meaning no label map is supplied for it.
            return null;
        }

        /// <summary>
        /// Starts from true, so every property not listed stays shown. For example, with ECategory
        /// D, Type5Irreg is hidden, and with MeshType Coarse, MeshApproximateElementCount is
        /// hidden. The categoryName argument is not consulted.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            bool visible = true;
            switch (propertyName)
            {
                case "Type5Irreg":
                    visible = this.ECategory == SeismicDesignCategory.C;
                    break;
                case "MeshApproximateElementCount":
                    visible = this.MeshType == MeshDensityType.UserDefined;
                    break;
                case "InsideSlab":
                    visible = this.ProjectType == ETProjectType.UseSelfWeight;
                    break;
            }
            return visible;
        }
        /// <summary>
        /// Begin in a collapsed state.
        /// </summary>
        /// <param name="categoryName">The category that contains the type of controls</param>
        public override bool CategoryStartsExpanded(string categoryName)
        {
            // "Nonlinear Analysis" and "IBC Seismic Loading" start collapsed; every other category
            // defers to the base class.
            if (categoryName == "Nonlinear Analysis")
                return false;
            else if (categoryName == "IBC Seismic Loading")
                return false;
            return base.CategoryStartsExpanded(categoryName);
        }
    }
}
