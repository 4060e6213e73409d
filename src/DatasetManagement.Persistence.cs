using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Da.Shared;
using FSharp.Control.Tasks;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Da
{
    public static partial class DatasetManagement
    {
        public static partial class Persistence
        {
            /// <summary>
            /// The `info` file of a stored set: its id, its name, its encoding index (optional), when
            /// it was created and when it was last saved.
            /// </summary>
            public sealed partial class SerializedDatasetInfo
            {
                [JsonProperty("id")] public Guid? id { get; }
                [JsonProperty("name")] public string name { get; }
                [JsonProperty("encodingIdx")] public int? encodingIdx { get; }
                [JsonProperty("created")] public DateTime? created { get; }
                [JsonProperty("modified")] public DateTime? modified { get; }

                public SerializedDatasetInfo(Guid? id, string name, int? encodingIdx, DateTime? created, DateTime? modified)
                {
                    this.id = id;
                    this.name = name;
                    this.encodingIdx = encodingIdx;
                    this.created = created;
                    this.modified = modified;
                }

                public int GetHashCode(IEqualityComparer comp) =>
                    ((IStructuralEquatable)new object[] { id, name, encodingIdx, created, modified }).GetHashCode(comp);

                public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Adds one top-level node of the set to the index lists: a folder with the files and
            /// inactive folders below it, or a .xer file.
            /// </summary>
            internal sealed class SaveDatasetNodeStep : FSharpFunc<IOpenedDatasetNode, TaskBuilder.Step<Unit>>
            {
                readonly List<string> rootFolders;
                readonly List<(string, SerializedSnapshot[])> rootXerFiles;
                readonly List<(string, bool?, SerializedSnapshot[])> nestedXerFiles;
                readonly List<string> inactiveNestedFolders;

                internal SaveDatasetNodeStep(OpenProjectModel model, List<string> rootFolders, List<(string, SerializedSnapshot[])> rootXerFiles,
                    List<(string, bool?, SerializedSnapshot[])> nestedXerFiles, List<string> inactiveNestedFolders)
                {
                    this.rootFolders = rootFolders;
                    this.rootXerFiles = rootXerFiles;
                    this.nestedXerFiles = nestedXerFiles;
                    this.inactiveNestedFolders = inactiveNestedFolders;
                }

                public override TaskBuilder.Step<Unit> Invoke(IOpenedDatasetNode node)
                {
                    if (node is OpenedFolder folder)
                    {
                        rootFolders.Add(folder.path);
                        addNested(folder.children);
                    }
                    else if (node is OpenedXerFile file)
                    {
                        rootXerFiles.Add((file.path, serialized(file)));
                    }
                    return TaskBuilder.Step<Unit>.NewReturn(null);
                }

                void addNested(IOpenedDatasetNode[] children)
                {
                    foreach (var child in children)
                    {
                        if (child is OpenedFolder folder)
                        {
                            if (!folder.isActive)
                                inactiveNestedFolders.Add(folder.path);
                            addNested(folder.children);
                        }
                        else if (child is OpenedXerFile file)
                        {
                            nestedXerFiles.Add((file.path, file.isActive, serialized(file)));
                        }
                    }
                }

                static SerializedSnapshot[] serialized(OpenedXerFile file) =>
                    file.snapshots.Select(s => new SerializedSnapshot(s.projectId, s.projectName, s.dataDate, s.isActive, s.lastSuccessfulLoadTime, s.rdaConversionTime)).ToArray();
            }

            /// <summary>Writes the set's `files` index into its folder.</summary>
            public static Task<Unit> saveDataset(StoredDataset storedDataset, OpenProjectModel model) =>
                TaskBuilder.run(new SaveDatasetStep(storedDataset, model));

            /// <summary>Writes the set's `info` file (id, name, encoding, dates) into its folder.</summary>
            public static Task<Unit> saveStoredDataset(StoredDataset storedDataset) =>
                Task.Run(() =>
                {
                    Directory.CreateDirectory(storedDataset.folder);
                    var info = new SerializedDatasetInfo(storedDataset.id, storedDataset.name, storedDataset.encodingIdx, storedDataset.created, storedDataset.modified);
                    File.WriteAllText(Path.Combine(storedDataset.folder, "info"), JsonConvert.SerializeObject(info));
                    return (Unit)null;
                });

            /// <summary>
            /// Saves the set being edited: a new set gets a folder under persistenceRoot; either way
            /// the set moves to the top of the stored list.
            /// </summary>
            public static Task<ValueTuple<StoredDataset, OpenProjectModel>> createOrPromoteCurrentDataset(string persistenceRoot, OpenProjectModel model) =>
                TaskBuilder.run(new PersistProjectDatasetStep(persistenceRoot, model));

            /// <summary>Moves the folder of stored set idx to archive_&lt;id&gt; and gives back idx.</summary>
            public static Task<int> archiveStoredDataset(string persistenceRoot, int idx, OpenProjectModel model) =>
                TaskBuilder.run(new ArchiveDatasetStep(persistenceRoot, idx, model));

            /// <summary>
            /// The old index of the set at position in the list after set movedIdx moved to the top:
            /// movedIdx first, then the others in their old order.
            /// </summary>
            public static int indexBeforeMoveToTop(int movedIdx, int position) =>
                position == 0 ? movedIdx : position <= movedIdx ? position - 1 : position;

            /// <summary>
            /// The stored sets under persistenceRoot (folders dataset_&lt;id&gt; with a readable `info`
            /// file), most recently saved first, keyed 1, 2, ... in that order.
            /// </summary>
            public static StoredDataset[] listStoredDatasets(string persistenceRoot)
            {
                if (!Directory.Exists(persistenceRoot))
                    return new StoredDataset[0];

                return Directory.GetDirectories(persistenceRoot, "dataset_*")
                    .Select(folder => (folder, info: readInfo(folder)))
                    .Where(set => set.info != null && !set.info.IsMissingRequiredData)
                    .OrderByDescending(set => set.info.modified.Value)
                    .Select((set, i) => new StoredDataset(set.info.id.Value, i + 1, set.folder, set.info.name,
                        set.info.encodingIdx ?? defaultEncodingIdx, set.info.created.Value, set.info.modified.Value))
                    .ToArray();
            }

            static SerializedDatasetInfo readInfo(string folder)
            {
                var path = Path.Combine(folder, "info");
                try
                {
                    return File.Exists(path) ? JsonConvert.DeserializeObject<SerializedDatasetInfo>(File.ReadAllText(path)) : null;
                }
                catch (JsonException)
                {
                    return null;
                }
            }

            /// <summary>Reads the `files` index of stored set idx and opens the set in the model.</summary>
            public static async Task<OpenProjectModel> loadStoredDataset(int idx, CancellationToken ct, OpenProjectModel model)
            {
                var storedDataset = model.storedDatasets[idx];
                var path = Path.Combine(storedDataset.folder, "files");
                var index = JsonConvert.DeserializeObject<SerializedDataset>(await File.ReadAllTextAsync(path, ct));
                if (index == null || index.IsMissingData)
                    throw new InvalidDataException($"The analysis set index \"{path}\" is incomplete.");

                var nested = index.nestedXerFiles;
                var nodes =
                    index.rootFolders
                        .Select(folder => (IOpenedDatasetNode)folderNode(folder, true, nested, index.inactiveNestedFolders))
                        .Concat(index.rootXerFiles.Select(file => (IOpenedDatasetNode)fileNode(file.Item1, true, file.Item2)))
                        .ToArray();

                return model with
                {
                    name = storedDataset.name,
                    nodes = nodes,
                    alignActivities = index.alignActivities,
                    openedDatasetIdx = FSharpOption<int>.Some(idx),
                    encodingIdx = storedDataset.encodingIdx,
                    condUpdatedSnapshots = false,
                    updatedSnapshots = new HashSet<int>(),
                };
            }

            static OpenedXerFile fileNode(string path, bool isActive, SerializedSnapshot[] snapshots) =>
                new OpenedXerFile(nextNodeId(), path, isActive,
                    snapshots.Select(s => new OpenedSnapshot(nextNodeId(), s.projectId, s.projectName, s.dataDate.Value, s.isActive.Value, s.lastSuccessfulLoadTime, s.rdaConversionTime)).ToArray());

            /// <summary>A folder node with the indexed files and inactive folders below it.</summary>
            static OpenedFolder folderNode(string folder, bool isActive, (string, bool?, SerializedSnapshot[])[] nested, string[] inactiveFolders)
            {
                // The folder's path may end in a separator (a drive root such as E:\ always does).
                var prefix = folder.EndsWith(Path.DirectorySeparatorChar) ? folder : folder + Path.DirectorySeparatorChar;
                string subfolder(string path) => path.Substring(0, path.IndexOf(Path.DirectorySeparatorChar, prefix.Length) is var end && end > 0 ? end : path.Length);
                bool below(string path) => path.StartsWith(prefix) && path.Length > prefix.Length;

                var subfolders = nested.Select(file => Path.GetDirectoryName(file.Item1)).Concat(inactiveFolders)
                    .Where(below).Select(subfolder).Distinct();
                var files = nested.Where(file => below(file.Item1) && file.Item1.IndexOf(Path.DirectorySeparatorChar, prefix.Length) < 0);

                return new OpenedFolder(nextNodeId(), folder, isActive,
                    subfolders.Select(sub => (IOpenedDatasetNode)folderNode(sub, !inactiveFolders.Contains(sub), nested, inactiveFolders))
                        .Concat(files.Select(file => fileNode(file.Item1, file.Item2.Value, file.Item3)))
                        .ToArray());
            }
        }
    }
}
