using System;

namespace Da.Shared
{
    /// <summary>
    /// A node of an opened analysis set: a folder or a .xer file, with a key that messages name
    /// it by.
    /// </summary>
    public interface IOpenedDatasetNode
    {
        int id { get; }
        string path { get; }
        bool isActive { get; }
    }

    /// <summary>A project of a .xer file; only active snapshots are loaded.</summary>
    public sealed record OpenedSnapshot(
        int id, string projectId, string projectName, DateTime dataDate, bool isActive,
        DateTime? lastSuccessfulLoadTime, DateTime? rdaConversionTime);

    public sealed record OpenedXerFile(int id, string path, bool isActive, OpenedSnapshot[] snapshots) : IOpenedDatasetNode;

    /// <summary>A folder with the .xer files and folders found below it.</summary>
    public sealed record OpenedFolder(int id, string path, bool isActive, IOpenedDatasetNode[] children) : IOpenedDatasetNode;
}
