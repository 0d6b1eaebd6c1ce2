/*
 * Declares a private interface nested in VAModel that extends IManagingCollection with one
 * read-only StructureObject sequence, so only VAModel's own code can implement or use it.
 */
using System.Collections.Generic;
using System.Collections;
using IXRARIX.Data.Materials;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using System.Windows;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using System.Runtime.CompilerServices;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public partial class VAModel : IReadonlyModel
    {
        private interface IModelCollection : IManagingCollection
        {
            /// <summary>
            /// Only a getter is declared, and any IEnumerable may back it, so code using it cannot
            /// rely on list indexing or a count.
            /// </summary>
            IEnumerable<StructureObject> SelectableChildren { get; }
        }
    }
}
