using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using WW.Cad.Model;

namespace IXRARIX.UI.Utilities
{
    /// <summary>
    /// Reads a DXF model and turns chosen layers into model objects. Model and Layers describe the
    /// loaded file. ProcessCadFile then converts the requested layers using the given options; an
    /// empty layer list processes every layer.
    /// </summary>
    public interface ICadProcessor
    {
        /// <summary>
        /// Gets the processed CAD model.
        /// </summary>
        DxfModel Model { get; }

        /// <summary>
        /// Gets the list of available layers in the Model.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<CadLayer> Layers { get; }

        /// <summary>
        /// Gets a bounding box that contains the model.
        /// </summary>
        /// <returns></returns>
        IBox3D ModelBounds();

        /// <summary>
        /// Processes the CAD file for the desired layers.
        /// </summary>
        /// <param name="layers">The list of layers to process (or a full list
        /// for any empty layer list.</param>
        /// <param name="options">The options structure to modify how the data
        /// is processed.</param>
        /// <returns></returns>
        CadFileObjects ProcessCadFile(System.Collections.Generic.IEnumerable<string> layers, CadImportOptions options);
    }
}
