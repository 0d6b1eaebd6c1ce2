/*
 * Wraps a material for display in a grid. It keeps the material and a builder made from it once at
 * construction. Properties lists the visible browsable properties as column descriptors, and any
 * dynamic member read returns the builder's display value for that name.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using IXRARIX.Core.Licensing;

namespace IXRARIX.UI.Dialogs.Materials
{
    public class UIMaterial : DynamicObject
    {
        private readonly Data.Materials.Material material;
        private readonly Data.Materials.Builders.MaterialBuilder mBuilder;

        public Data.Materials.Material Material => material;
        /// <summary>
        /// Rebuilt on each access; properties without units get a null unit label.
        /// </summary>
        public IEnumerable<MaterialProperty> Properties => 
            mBuilder.BrowsableProperties().Where(prop => prop.IsVisible).Select(prop => new MaterialProperty(prop.DisplayName, prop.HasUnits ? prop.UnitLabel : null, prop.Description, prop.ID));

        public UIMaterial(Data.Materials.Material material)
        {
            this.material = material;
            mBuilder = material.ToBuilder();
        }

        /// <summary>
        /// Always reports success, so any member name resolves to whatever DisplayValue returns for
        /// it.
        /// </summary>
        public override Boolean TryGetMember(GetMemberBinder binder, out Object result)
        {
            result = mBuilder.DisplayValue(binder.Name, false);
            return true;
        }
    }
}
