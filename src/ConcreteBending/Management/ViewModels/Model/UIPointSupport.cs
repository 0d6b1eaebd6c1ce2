/*
 * Wraps a PointSupport for a property grid and collects edits into a pending copy exposed as
 * Template. Scalar setters discard any pending copy and, when the value differs, build a fresh
 * copy of the wrapped support with that single change. Location and mesh refinement edits live in
 * their own helper objects and are folded into Template only when it is read while empty. Update
 * rebinds the wrapper, the location and the refinement builder to a new support and drops pending
 * edits; ClearTemplates drops them without rebinding. Visible ties size fields to the
 * cross-section shape and stiffness fields to their support type.
 */
namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using IXRARIX.ConcreteBending.Data.Structure;
    using IXRARIX.Core.Utility.Reflection;
    using IXRARIX.Core.Units;
    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data;
    using IXRARIX.Data.TwoD;

    [DisplayName("Point Support")]
    public class UIPointSupport : UIObject
    {
        /// <summary>
        /// The committed support. Getters read from it, and Update replaces it.
        /// </summary>
        private PointSupport mWrappedPointSupport;
        /// <summary>
        /// Pending edited copy, or null. A setter fills it, or the Template getter computes it
        /// lazily.
        /// </summary>
        private PointSupport mTemplate;
        private readonly UILocation mLocation;
        /// <summary>
        /// Editable builder seeded from the support's refinement. The Template getter compares its
        /// immutable form with the committed refinement to detect an edit.
        /// </summary>
        private readonly MeshRefinement.Builder mMeshRefinement;
        
        public UIPointSupport(PointSupport p)
        {
            Debugging.AssertObject(p, "point support");

            mWrappedPointSupport = p;
            mTemplate = null;

            mLocation = new UILocation(p, "Point Support");
            mMeshRefinement = new MeshRefinement.Builder(p.Refinement);
        }

        /// <summary>
        /// Label maps are built from ModelEnumns on first use and shared by all instances. The
        /// three support-type properties share one map.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mShapeMap =
            UIObject.MakeLazyMap(ModelEnumns.SupportShapes, s => ModelEnumns.Name(s));
        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mSupportTypeMap =
            UIObject.MakeLazyMap(ModelEnumns.PointSupportTypes, s => ModelEnumns.Name(s));

        [Browsable( false )]
        public PointSupport WrappedSupport => mWrappedPointSupport;
        [Browsable( false )]
        public PointSupport Template
        {
            get
            {
                // A copy already held, from a setter or an earlier read, is returned as is.
                // Location or refinement edits made afterwards are not seen until mTemplate is
                // cleared.
                if (mTemplate == null)
                {
                    // A pending location takes precedence: the copy takes only the new X and Y,
                    // and a refinement edit made at the same time is not added.
                    if (Location.Template != null)
                    {
                        mTemplate = new PointSupport(mWrappedPointSupport);
                        mTemplate.X = Location.Template.X;
                        mTemplate.Y = Location.Template.Y;
                    }
                    else
                    {
                        // Without a location edit, a copy is made only when the built refinement
                        // differs from the committed one; otherwise Template stays null.
                        var refinement = MeshRefinement.ToImmutable();
                        if (refinement != mWrappedPointSupport.Refinement)
                            mTemplate = new PointSupport(mWrappedPointSupport) { Refinement = refinement };
                    }
                }
                return mTemplate;
            }
        }
        
        [Category("General")]
        public string Name 
        {
            get => mWrappedPointSupport.Name;
            set
            {
                // Clearing first means that re-entering the committed value cancels any pending
                // edit, including one from another property or a cached location or refinement
                // copy.
                mTemplate = null;
                if (value != Name) 
                {
                    // Each copy starts from the wrapped support, not from the pending one, so only
                    // the latest scalar edit is kept.
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.Name = value;
                }
            }
        }
        
        public UILocation Location => mLocation;

        [Category("Support Size & Shape")]
        [DisplayName("Shape Type"), Description("The cross-sectional shape of the support, used to define shear-check area.")]
        public PointSupportShape Shape
        {
            get => mWrappedPointSupport.Shape;
            set
            {
                mTemplate = null;
                if (value != Shape)
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.Shape = value;
                }
            }
        }

        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Support Size & Shape")]
        [DisplayName("Height"), Description("Height of the support's cross-section in the global Y direction.")]
        public double Height
        {
            get => mWrappedPointSupport.Height;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Height))
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.Height = value;
                }
            }
        }

        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Support Size & Shape")]
        [DisplayName("Width"), Description("Width of the support's cross-section in the global X direction.")]
        public double Width
        {
            get => mWrappedPointSupport.Width;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Width))
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.Width = value;
                }
            }
        }

        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Support Size & Shape")]
        [DisplayName("Radius"), Description("Radius of the support's cross-section.")]
        public double Radius
        {
            get => mWrappedPointSupport.Radius;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Radius))
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.Radius = value;
                }
            }
        }

        [Category("Support Type")]
        [DisplayName("Force-Z"), Description("The type of support used in the Z direction.")]
        public PointSupportType SupportFz
        {
            get => mWrappedPointSupport.DZ.Type;
            set
            {
                mTemplate = null;
                if (value != SupportFz) 
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    // The new DZ comes from With on the committed support's DZ, never from a
                    // pending copy, so an uncommitted stiffness change made just before is
                    // dropped.
                    mTemplate.DZ = mWrappedPointSupport.DZ.With(value);
                }
            }
        }

        [Units(ETUnit.LINEAR_FORCE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Support Type")]
        [DisplayName("Stiffness-Fz"), Description("The support's axial stiffness.  For an end bearing support this can be calulated using AE/L.")]
        public double StiffnessFz
        {
            get => mWrappedPointSupport.DZ.K;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, StiffnessFz))
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.DZ = mWrappedPointSupport.DZ.With(value);
                }
            }
        }

        [Category("Support Type")]
        [DisplayName("Moment-X"), Description("The type of support used in the rotational X direction.")]
        public PointSupportType SupportRx
        {
            get => mWrappedPointSupport.RX.Type;
            set 
            {
                mTemplate = null;
                if (value != SupportRx)
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.RX = mWrappedPointSupport.RX.With(value);
                }
            }
        }

        [Units(ETUnit.ROTATIONAL_STIFFNESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Support Type")]
        [DisplayName("Stiffness-Rx"), Description("The support's rotational X stiffness.")]
        public double StiffnessRx
        {
            get => mWrappedPointSupport.RX.K;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, StiffnessRx))
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.RX = mWrappedPointSupport.RX.With(value);
                }
            }
        }

        [Category("Support Type")]
        [DisplayName("Moment-Y"), Description("The type of support used in the rotational Y direction.")]
        public PointSupportType SupportRy
        {
            get => mWrappedPointSupport.RY.Type;
            set 
            {
                mTemplate = null;
                if (value != SupportRy)
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.RY = mWrappedPointSupport.RY.With(value);
                }
            }
        }

        [Units(ETUnit.ROTATIONAL_STIFFNESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Stiffness-Ry"), Description("The support's rotational Y stiffness.")]
        [Category("Support Type")]
        public double StiffnessRy
        {
            get => mWrappedPointSupport.RY.K;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, StiffnessRy))
                {
                    mTemplate = new PointSupport(mWrappedPointSupport);
                    mTemplate.RY = mWrappedPointSupport.RY.With(value);
                }
            }
        }
        public MeshRefinement.Builder MeshRefinement => mMeshRefinement;

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // Shape and the three support-type properties get label maps, and the first request
            // builds the lazy map. All other properties go to the base converter.
            if (propertyName == nameof( Shape )) return mShapeMap.Value;
            if (propertyName == nameof( SupportFz ) || propertyName == nameof( SupportRx ) || propertyName == nameof( SupportRy ))
                return mSupportTypeMap.Value;
            return base.EnumConverter( propertyName );
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // Sizes for specific shapes are settled first. For a shape not listed here, Height,
            // Width and Radius fall through to the checks below and finally to base.Visible.
            switch (Shape)
            {
                case PointSupportShape.Rectangle: // fall through
                case PointSupportShape.IShape:
                    if (propertyName == nameof( Height )) return true;
                    if (propertyName == nameof( Width )) return true;
                    if (propertyName == nameof( Radius )) return false;
                    break;

                // A square shows only Width, and a circle shows only Radius.
                case PointSupportShape.Square:
                    if (propertyName == nameof( Height )) return false;
                    if (propertyName == nameof( Width )) return true;
                    if (propertyName == nameof( Radius )) return false;
                    break;

                case PointSupportShape.Circle:
                    if (propertyName == nameof( Height )) return false;
                    if (propertyName == nameof( Width )) return false;
                    if (propertyName == nameof( Radius )) return true;
                    break;
            }

            // Each support type picker is always shown, while its stiffness appears only for
            // SpecifiedK. For example, SupportRx = SpecifiedK makes StiffnessRx visible, and any
            // other type hides it.
            if (propertyName == nameof( SupportFz )) return true;
            if (propertyName == nameof( StiffnessFz )) 
                return SupportFz == PointSupportType.SpecifiedK;
            
            if (propertyName == nameof( SupportRx )) return true;
            if (propertyName == nameof( StiffnessRx )) 
                return SupportRx == PointSupportType.SpecifiedK;

            if (propertyName == nameof( SupportRy )) return true;
            if (propertyName == nameof( StiffnessRy )) 
                return SupportRy == PointSupportType.SpecifiedK;
            
            return base.Visible(propertyName, categoryName);
        }

        public void Update(PointSupport m)
        {
            // The wrapped support, the location's wrapped object and the refinement builder are
            // all rebound to m before ClearTemplates runs, so no pending copy built from the
            // replaced support survives.
            mWrappedPointSupport = m;
            mLocation.Wrapped = m;
            // Reloading the builder from m.Refinement makes later refinement comparisons in
            // Template run against the new support.
            MeshRefinement.Assign(m.Refinement);
            ClearTemplates();
        }

        public void ClearTemplates()
        {
            // The refinement builder is not reset here, so a pending refinement edit can still
            // produce a copy on the next Template read.
            mTemplate = null;
            // Clearing the location template as well keeps the next Template read from rebuilding
            // a location copy.
            Location.Template = null;
        }
    }
}
