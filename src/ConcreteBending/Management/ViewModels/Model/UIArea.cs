/*
 * Wraps an Area for a property grid and holds edits as a pending copy until they are committed.
 * Each editable setter first discards any pending copy. If the new value differs from the
 * committed Area, the setter builds a fresh copy of Original with just that one change and stores
 * it in Template, so only the latest edit waits to be applied. Update swaps that copy in as
 * Original and then writes any pending mesh template onto it. ClearTemplates drops the pending
 * area, mesh and slab reinforcement edits. Visible and EnumConverter decide which properties the
 * grid shows for the current shape and how the shape enum is labelled.
 */
namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using IXRARIX.ConcreteBending.Data.Structure;
    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Units;
    using IXRARIX.Core.Utility;
    using IXRARIX.Core.Utility.Reflection;
    using IXRARIX.Data;
    using IXRARIX.Data.TwoD;

    [DisplayName("Concrete Boundary")]
    public class UIArea : UIObject
    {
        /// <summary>
        /// The committed Area. Every getter reads from it, so the grid keeps showing committed
        /// values while an edit is pending.
        /// </summary>
        private Area mOriginal;
        /// <summary>
        /// Pending copy of Original that carries one edited property, or null when nothing is
        /// pending.
        /// </summary>
        private Area mTemplate;
        private UILocation mLocation;
        private UIMeshSettings mMeshSettings;
        private UISlabReinforcement mSlabReinforcement;

        public UIArea(Area a)
        {
            Debugging.AssertObject(a, "area sent to UIArea");

            Original = a;
            MeshSettings = new UIMeshSettings(Original.Mesh);
            // An Area without a stored center gets a new Vertex at its centroid, so Location
            // always has a point to wrap.
            var c = Original.Center ?? new Vertex("Center", Original.Centroid);
            Location = new UILocation(c, "Center");
            SlabReinforcement = new UISlabReinforcement(Original.SlabReinforcement);
            Template = null;
        }

        /// <summary>
        /// Labels shown for each shape value. EnumConverter hands this map out only for the Type
        /// property.
        /// </summary>
        private static readonly Dictionary<string, Enum> mShapeMap = new Dictionary<string, Enum>
        {
            { "User Drawn",  Area.AreaType.CustomizedVertexList },
            { "Rectangle",   Area.AreaType.Rectangle },
            { "Circle",      Area.AreaType.Circle },
            { "Polygon",     Area.AreaType.EqualSidedPolygon },
        };

        [Browsable(false)] public Area Original { get => mOriginal; private set => mOriginal = value; }
        [Browsable( false )] public Area Template { get => mTemplate; private set => mTemplate = value; }

        /// <summary>
        /// The pending location edit, read as a Vertex. It is null when nothing is pending or when
        /// the location template is not a Vertex.
        /// </summary>
        [Browsable(false)] public Vertex TemplateCenter => this.Location.Template as Vertex;

        /// <summary>
        /// Applies pending edits. After an area edit, Template is cleared, so a later Update does
        /// not apply it again.
        /// </summary>
        public void Update()
        {
            // The area swap runs first, so a pending mesh template below lands on the new Original
            // rather than on the one it replaces.
            if (Template != null)
            {
                Original = Template;
                Template = null;
            }

            // Mesh edits are held by MeshSettings, not in Template, so they are committed
            // separately and apply even when no area edit is pending.
            if (MeshSettings.Template != null)
            {
                Original.Mesh = MeshSettings.Template;
                MeshSettings.Update(MeshSettings.Template);
            }
        }

        public void ClearTemplates()
        {
            Template = null;
            MeshSettings.Template = null;
            // Slab reinforcement is not set to null; it is reset against the committed Area's own
            // reinforcement.
            SlabReinforcement.ResetTemplate(Original.SlabReinforcement);
        }

        [Description( "Enter a descriptive name for the concrete boundary.  Good names make it easier to keep track of results." )]
        [Category( "General" )]
        public string Name
        {
            get => mOriginal.Name;
            set
            {
                // Clearing first means that setting the committed value again cancels any pending
                // edit, including one made through another property.
                mTemplate = null;
                if (value != Name)
                {
                    // The copy is made from Original, not from Template, so an earlier uncommitted
                    // change to another property is lost.
                    mTemplate = new Area(mOriginal);
                    mTemplate.Name = value;
                }
            }
        }

        [DisplayName( "Hole?" )]
        [Description( "Is this boundary to be treated as a hole?" )]
        [Category( "General" )]
        [BooleanText( "Yes", "No" )]
        public bool IsHole
        {
            get => mOriginal.IsHole;
            set
            {
                mTemplate = null;
                if (value != IsHole)
                {
                    mTemplate = new Area(mOriginal);
                    mTemplate.IsHole = value;
                }
            }
        }

        /// <summary>
        /// Shape is read-only here; no setter builds a template for it.
        /// </summary>
        [Description("The shape of the concrete boundary.")]
        [DisplayName("Shape Type")]
        [Category("Boundary Size & Shape")]
        public Area.AreaType Type => mOriginal.Type;

        [DisplayName("Height"), Units( ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE ), Description( "Hight of the concrete boundary in the global Y direction.") ]
        [Category("Boundary Size & Shape")]
        public double Height
        {
            get => mOriginal.Height;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals( value, Height ))
                {
                    mTemplate = new Area( mOriginal );
                    mTemplate.Height = value;
                }
            }
        }

        [DisplayName( "Width" ), Description( "Width of the concrete boundary in the global X direction." ) ]
        [Category("Boundary Size & Shape")]
        [Units( ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE )]
        public double Width
        {
            get => mOriginal.Width;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals( value, Width))
                {
                    mTemplate = new Area(mOriginal);
                    mTemplate.Width = value;
                }
            }
        }

        [DisplayName( "Radius" ), Description( "Radius of the concrete boundary." ) ]
        [Category("Boundary Size & Shape")]
        [Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
        public double Radius
        {
            get => mOriginal.Radius;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Radius))
                {
                    mTemplate = new Area(mOriginal);
                    mTemplate.Radius = value;
                }
            }
        }

        [Description( "Single side length of the polygon boundary." ) ]
        [DisplayName("Side Length")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Boundary Size & Shape")]
        public double SideLength
        {
            // With n sides and Radius R measured to a vertex, each side is 2R·sin(π/n). For
            // example, n = 4 and R = 1 give theta = π/4 and a side of 2·0.7071 ≈ 1.414.
            get
            {
                // Requiring at least three sides keeps theta at or below π/3, so sin(theta) is
                // positive and the setter's division is defined. Other shapes report 0.
                if (mOriginal.Type == Area.AreaType.EqualSidedPolygon && mOriginal.SideCount > 2)
                {
                    var theta = Math.PI / mOriginal.SideCount;
                    return 2 * mOriginal.Radius * Math.Sin(theta);
                }
                return 0;
            }
            set
            {
                mTemplate = null;
                // For any shape other than a polygon, the setter only clears the pending edit and
                // stores nothing.
                if (mOriginal.Type == Area.AreaType.EqualSidedPolygon && mOriginal.SideCount > 2)
                {
                    var theta = Math.PI / mOriginal.SideCount;
                    // Inverts the getter. A side of 1.414 on a four-sided polygon gives r = 1.414
                    // / (2·0.7071) ≈ 1.
                    var r = value / (2 * Math.Sin(theta));
                    if (!DoubleUtility.Equals( r, Radius ))
                    {
                        mTemplate = new Area( mOriginal );
                        mTemplate.Radius = r;
                    }
                }
            }
        }

        [Description( "Number of sides the polygon has." ) ]
        [Category("Boundary Size & Shape")]
        [DisplayName("Sides")]
        [IntValueRange(10, 3)]
        public int Sides
        {
            get => mOriginal.SideCount;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Sides))
                {
                    mTemplate = new Area(mOriginal);
                    mTemplate.SideCount = value;
                }
            }
        }

        [Description( "Rotation angle for the local coordiante system of the polygon.") ]
        [Category("Boundary Size & Shape")]
        [DisplayName("Theta")]
        [Units(ETUnit.ANGLE_UNIT, ETUnitRange.ANY_VALUE)]
        [IntValueRange(10, 3)]
        public double Theta
        {
            get => mOriginal.Theta;
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Theta))
                {
                    mTemplate = new Area(mOriginal);
                    mTemplate.Theta = value;
                }
            }
        }

        public UILocation Location { get => mLocation; private set => mLocation = value; }

        public UIMeshSettings MeshSettings { get => mMeshSettings; private set => mMeshSettings = value; }

        [Description("Shows the gross area of the selected area.")]
        [DisplayName("Gross Area")]
        [Units(ETUnit.AREA_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Boundary Size & Shape")]
        public double GrossArea => mOriginal.GrossArea;

        [Description("Shows the centroid of the selected area.")]
        [DisplayName("Centroid")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE)]
        [Category("Boundary Size & Shape")]
        public string Centroid
        {
            get
            {
                // Each coordinate is formatted in the large length unit, and only the Z value
                // carries the unit label, so the text reads as one unit-tagged triple.
                IPoint3D p = Original.Centroid;
                return $"({Unit.show( ETUnit.LENGTH_LARGE_UNIT, p.X, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT )}, " +
                    $"{Unit.show(ETUnit.LENGTH_LARGE_UNIT, p.Y, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)}, " +
                    $"{Unit.show(ETUnit.LENGTH_LARGE_UNIT, p.Z, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)})";
            }
        }

        public UISlabReinforcement SlabReinforcement { get => mSlabReinforcement; private set => mSlabReinforcement = value; }

        public override bool Visible(string propertyName, string categoryName)
        {
            // This check runs before any property rule, so a hole hides the whole Analysis Info.
            // category whatever the property.
            if (categoryName == "Analysis Info.") return !IsHole;

            // Width and Height apply only to rectangles, and Radius only to circles and polygons.
            if (propertyName == nameof( Width ) || propertyName == nameof( Height ))
                return Type == Area.AreaType.Rectangle;

            if (propertyName == nameof( Radius ))
                return Type == Area.AreaType.Circle || Type == Area.AreaType.EqualSidedPolygon;

            if (propertyName == nameof( Location )) return Type != Area.AreaType.CustomizedVertexList;
            // Sides and SideLength appear only for polygons, while Theta is shown for both
            // polygons and rectangles.
            if (propertyName == nameof( Sides )) return Type == Area.AreaType.EqualSidedPolygon;
            if (propertyName == nameof( SideLength )) return Type == Area.AreaType.EqualSidedPolygon;
            if (propertyName == nameof( Theta )) return Type == Area.AreaType.EqualSidedPolygon || Type == Area.AreaType.Rectangle;

            // Mesh settings and slab reinforcement are hidden for holes, just like the analysis
            // category.
            if (propertyName == nameof( MeshSettings )) return !IsHole;
            if (propertyName == nameof( SlabReinforcement )) return !IsHole;

            return base.Visible(propertyName, categoryName);
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // Every other property gets null, not the base converter.
            if (propertyName != nameof( Type )) return null;
            return mShapeMap;
        }
    }
}
