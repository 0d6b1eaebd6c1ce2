/*
 * Exposes the support condition of an object as a single read-only property for code that needs
 * only that condition.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.VisualAnalysis.Data;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Xml.Serialization;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public interface ISupportProvider
    {
        SupportCondition Support { get; }
    }
}
