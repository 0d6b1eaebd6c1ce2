/*
 * Read-only view of a project file's name, default path, description and extension.
 */
namespace IXRARIX.Data.Management {
    public interface IReadonlyProjectFile {
        string CurrentName { get; }
        string DefaultPath { get; }
        string FileDescription { get; }
        string FileExtension { get; }
    }
}
