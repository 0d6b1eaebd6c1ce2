/*
 * Solid-wood material contract for piles and poles that adds species and designation text.
 */
using System.Xml.Serialization;

using IXRARIX.Core.Engineering;

namespace IXRARIX.Data.Materials {
    public interface IPilesAndPoles : ISolidWood, IMaterial, IMeshMaterial {
        string Species { get; }
        string Designation { get; }
    }
}
