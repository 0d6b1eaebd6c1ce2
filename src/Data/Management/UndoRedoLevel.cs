/*
 * Three undo/redo scopes: analysis, design and reporting.
 */
namespace IXRARIX.Data.Management {
    public enum UndoRedoLevel { Analysis, Design, Reporting }
}
