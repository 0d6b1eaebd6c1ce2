/*
 * Marks data objects that carry a settable material and can be cloned as this interface.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.Data.Materials;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public interface IHaveMaterial : IBaseData, IID
    {
        Material Material { get; set; }
        IHaveMaterial Clone();
    }
}
