/*
 * Builds and runs the task-builder steps that save the open project's dataset and that archive a
 * stored dataset. PersistProjectDatasetStep makes the StoredDataset, either by refreshing the
 * opened entry or by creating a new one. Only a new one is written first through saveDataset.
 * SaveStoredDatasetStep then awaits saveStoredDataset, and UpdateStoredDatasetsStep moves the
 * entry to index 0 in both storedDatasets and the list control; ReturnUpdatedModelStep returns it
 * with a model copy. SaveDatasetStep fills four collectors from the opened nodes, and
 * SaveDatasetWriteStep serializes them to JSON on the thread pool. Each await step returns at once
 * if the task already finished; otherwise it resumes through a continuation that calls GetResult.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Da
{
    public static partial class DatasetManagement
    {
        public static partial class Persistence
        {
            /// <summary>
            /// Body of the thread-pool work for a save: it writes the serialized dataset as JSON
            /// into a file named "files" inside the dataset's folder.
            /// </summary>
            [Serializable]
            internal sealed class WriteDatasetFileAction
            {
                public Da.DatasetManagement.StoredDataset storedDataset;

                public Da.DatasetManagement.Persistence.SerializedDataset serializedDataset;

                public WriteDatasetFileAction(Da.DatasetManagement.StoredDataset storedDataset, Persistence.SerializedDataset serializedDataset)
                {
                    this.storedDataset = storedDataset;
                    this.serializedDataset = serializedDataset;
                }

                internal void Invoke()
                {
                    // The folder is created only when absent, so the first save of a new dataset
                    // can write its file, while an existing folder and its other contents are left
                    // alone.
                    if (System.IO.Directory.Exists(this.storedDataset.folder))
                    {
                    }
                    else
                    {
                        System.IO.Directory.CreateDirectory(this.storedDataset.folder);
                    }

                    // WriteAllText replaces any existing "files" content, so each save overwrites
                    // the previous serialized dataset as a whole rather than appending to it.
                    System.IO.File.WriteAllText(System.IO.Path.Combine(this.storedDataset.folder, "files"), Newtonsoft.Json.JsonConvert.SerializeObject(this.serializedDataset));
                }
            }

            /// <summary>
            /// Continuation used when the write task had not finished by the time it was checked;
            /// GetResult rethrows any exception from the write, so a failed write faults the save
            /// instead of being lost.
            /// </summary>
            [Serializable]
            internal sealed class SaveDatasetAwaitStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>>
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                public System.Runtime.CompilerServices.TaskAwaiter awaiter;

                [DebuggerNonUserCode]
                internal SaveDatasetAwaitStep(System.Runtime.CompilerServices.TaskAwaiter awaiter)
                {
                    this.awaiter = awaiter;
                }

                public override FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar0)
                {
                    this.awaiter.GetResult();
                    return FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>.NewReturn((Microsoft.FSharp.Core.Unit)null);
                }
            }

            /// <summary>
            /// Second half of a save: it receives the same list instances that SaveDatasetNodeStep
            /// filled during the loop, and turns them into the stored file.
            /// </summary>
            [Serializable]
            internal sealed class SaveDatasetWriteStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>>
            {
                public Da.DatasetManagement.StoredDataset storedDataset;

                public Da.DatasetManagement.OpenProjectModel openProjectModel;

                public System.Collections.Generic.List<string> rootFolders;

                /// <summary>
                /// Each entry pairs a string with the serialized snapshots that belong to it.
                /// </summary>
                public System.Collections.Generic.List<System.ValueTuple<string, Persistence.SerializedSnapshot[]>> rootXerFiles;

                /// <summary>
                /// Like rootXerFiles, but each entry also carries a nullable bool between the
                /// string and its snapshots.
                /// </summary>
                public System.Collections.Generic.List<System.ValueTuple<string, bool?, Persistence.SerializedSnapshot[]>> nestedXerFiles;

                public System.Collections.Generic.List<string> inactiveNestedFolders;

                [DebuggerNonUserCode]
                internal SaveDatasetWriteStep(Da.DatasetManagement.StoredDataset storedDataset, Da.DatasetManagement.OpenProjectModel openProjectModel, System.Collections.Generic.List<string> rootFolders, System.Collections.Generic.List<System.ValueTuple<string, Persistence.SerializedSnapshot[]>> rootXerFiles, System.Collections.Generic.List<System.ValueTuple<string, bool?, Persistence.SerializedSnapshot[]>> nestedXerFiles, System.Collections.Generic.List<string> inactiveNestedFolders)
                {
                    this.storedDataset = storedDataset;
                    this.openProjectModel = openProjectModel;
                    this.rootFolders = rootFolders;
                    this.rootXerFiles = rootXerFiles;
                    this.nestedXerFiles = nestedXerFiles;
                    this.inactiveNestedFolders = inactiveNestedFolders;
                }

                public override FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
                {
                    // The lists are read only here, after the loop over the opened nodes has
                    // finished, so the snapshot taken by ToArray holds every entry the loop added.
                    // The dataset id is wrapped as a non-null Guid?.
                    var serializedDataset = new Persistence.SerializedDataset
                                (
                                    new Guid?(this.storedDataset.id),
                                    this.rootFolders.ToArray(),
                                    this.rootXerFiles.ToArray(),
                                    this.nestedXerFiles.ToArray(),
                                    this.openProjectModel.alignActivities,
                                    this.inactiveNestedFolders.ToArray()
                                );
                    // Task.Run moves the blocking directory and file work off the calling thread;
                    // the returned task completes or faults with that work.
                    System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run((System.Action)new Persistence.WriteDatasetFileAction(this.storedDataset, serializedDataset).Invoke);
                    System.Runtime.CompilerServices.TaskAwaiter awaiter = task.GetAwaiter();

                    // Fast path: if the write already finished, GetResult surfaces any exception
                    // and the step returns unit without registering a continuation.
                    if (awaiter.IsCompleted)
                    {
                        awaiter.GetResult();
                        return FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>.NewReturn((Microsoft.FSharp.Core.Unit)null);
                    }

                    // Otherwise the builder is handed the awaiter and resumes in
                    // SaveDatasetAwaitStep once the write completes.
                    return FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>.NewAwait((ICriticalNotifyCompletion)awaiter, (Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>>)new Persistence.SaveDatasetAwaitStep(awaiter));
                }
            }

            /// <summary>
            /// Entry point of the save for one dataset. It builds empty collectors, lets SaveDatasetNodeStep visit
            /// every node in nodes to fill them, and then hands the same list instances to
            /// SaveDatasetWriteStep.
            /// </summary>
            [Serializable]
            internal sealed class SaveDatasetStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>>
            {
                public Da.DatasetManagement.StoredDataset storedDataset;

                public Da.DatasetManagement.OpenProjectModel openProjectModel;

                [DebuggerNonUserCode]
                internal SaveDatasetStep(Da.DatasetManagement.StoredDataset storedDataset, Da.DatasetManagement.OpenProjectModel openProjectModel)
                {
                    this.storedDataset = storedDataset;
                    this.openProjectModel = openProjectModel;
                }

                /// <summary>
                /// Fresh collectors are made on every call, so two saves never share lists; combine
                /// runs the loop over every node first and only then the write step.
                /// </summary>
                public override FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
                {
                    var rootFolders = new List<string>();
                    var rootXerFiles = new List<System.ValueTuple<string, Persistence.SerializedSnapshot[]>>();
                    var nestedXerFiles = new List<System.ValueTuple<string, bool?, Persistence.SerializedSnapshot[]>>();
                    var inactiveNestedFolders = new List<string>();
                    return FSharp.Control.Tasks.TaskBuilder.combine<Microsoft.FSharp.Core.Unit>(
                        FSharp.Control.Tasks.TaskBuilder.forLoop<Da.Shared.IOpenedDatasetNode>(
                            (System.Collections.Generic.IEnumerable<Da.Shared.IOpenedDatasetNode>)this.openProjectModel.nodes,
                            new Persistence.SaveDatasetNodeStep(this.openProjectModel, rootFolders, rootXerFiles, nestedXerFiles, inactiveNestedFolders)
                        ),
                        (Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>>)new Persistence.SaveDatasetWriteStep(this.storedDataset, this.openProjectModel, rootFolders, rootXerFiles, nestedXerFiles, inactiveNestedFolders)
                    );
                }
            }

            /// <summary>
            /// Stateless step that just returns unit; it serves as the binder after saveDataset so
            /// that its unit result is passed on and nothing else runs.
            /// </summary>
            [Serializable]
            internal sealed class ReturnUnitStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>>
            {
                [DebuggerNonUserCode]
                internal ReturnUnitStep()
                {
                }

                public override FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg1)
                {
                    return FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit>.NewReturn((Microsoft.FSharp.Core.Unit)null);
                }

                /// <summary>
                /// One shared instance is enough because the step holds no fields.
                /// </summary>
                internal static readonly ReturnUnitStep Instance = new ReturnUnitStep();
            }

            /// <summary>
            /// Maps a position in the stored dataset list (storedDatasets) to that entry's key value, for use
            /// as the order keys passed to ReorderChildren.
            /// </summary>
            [Serializable]
            internal sealed class StoredDatasetOrderFunc : Microsoft.FSharp.Core.FSharpFunc<int, int>
            {
                public Da.DatasetManagement.OpenProjectModel openProjectModel;

                [DebuggerNonUserCode]
                internal StoredDatasetOrderFunc(Da.DatasetManagement.OpenProjectModel openProjectModel)
                {
                    this.openProjectModel = openProjectModel;
                }

                /// <summary>
                /// Looks up the key in the storedDatasets array of the model it was built with,
                /// which is the array before the move, since the new array only goes into a copy of
                /// the model later.
                /// </summary>
                public override int Invoke(int orderIdx)
                {
                    return this.openProjectModel.storedDatasets[orderIdx].key;
                }
            }

            /// <summary>
            /// Final step of a project save: it returns the saved dataset together with a copy of
            /// the model whose storedDatasets is the reordered array.
            /// </summary>
            [Serializable]
            internal sealed class ReturnUpdatedModelStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>>
            {
                public Da.DatasetManagement.OpenProjectModel openProjectModel;

                public Da.DatasetManagement.StoredDataset storedDataset;

                public Da.DatasetManagement.StoredDataset[] storedDatasets;

                [DebuggerNonUserCode]
                internal ReturnUpdatedModelStep(Da.DatasetManagement.OpenProjectModel openProjectModel, Da.DatasetManagement.StoredDataset storedDataset, Da.DatasetManagement.StoredDataset[] storedDatasets)
                {
                    this.openProjectModel = openProjectModel;
                    this.storedDataset = storedDataset;
                    this.storedDatasets = storedDatasets;
                }

                public override FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>> Invoke(Microsoft.FSharp.Core.Unit unitVar)
                {
                    // The with expression builds a new model value with storedDatasets replaced;
                    // the object held in openProjectModel is not changed by this step.
                    return FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>.NewReturn(new System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>(this.storedDataset, this.openProjectModel with { storedDatasets = this.storedDatasets }));
                }
            }

            /// <summary>
            /// After the index is stored, this puts the saved dataset first in the stored list and
            /// brings the list control (datasetsList) into the same order.
            /// </summary>
            [Serializable]
            internal sealed class UpdateStoredDatasetsStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>>
            {
                public Da.DatasetManagement.OpenProjectModel openProjectModel;

                public Da.DatasetManagement.StoredDataset storedDataset;

                [DebuggerNonUserCode]
                internal UpdateStoredDatasetsStep(Da.DatasetManagement.OpenProjectModel openProjectModel, Da.DatasetManagement.StoredDataset storedDataset)
                {
                    this.openProjectModel = openProjectModel;
                    this.storedDataset = storedDataset;
                }

                /// <summary>
                /// Rebuilds the stored list with the saved entry at index 0. For example, with [A,
                /// B, C] and opened index 1, removing index 1 gives [A, C], and inserting the
                /// refreshed B' at 0 gives [B', A, C]. A new dataset is simply put in front.
                /// </summary>
                public override FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>> Invoke(Microsoft.FSharp.Core.Unit _arg2)
                {
                    // Passed as the parent argument of ReorderChildren; it is null.
                    int? noParent = null;
                    Da.DatasetManagement.StoredDataset[] storedDatasets;
                    FSharpOption<int> projectDatasetIdxOpt = this.openProjectModel.openedDatasetIdx;
                    if (projectDatasetIdxOpt != null)
                    {
                        int projectDatasetIdx = projectDatasetIdxOpt.Value;
                        storedDatasets = DatasetManagement.insertAt<Da.DatasetManagement.StoredDataset>(0, this.storedDataset, DatasetManagement.removeAt<Da.DatasetManagement.StoredDataset>(projectDatasetIdx, this.openProjectModel.storedDatasets));
                    }
                    else
                    {
                        storedDatasets = DatasetManagement.insertAt<Da.DatasetManagement.StoredDataset>(0, this.storedDataset, this.openProjectModel.storedDatasets);
                    }

                    // The data source is given the new array before the list control is reordered
                    // or extended below.
                    this.openProjectModel.datasetsSource.UpdateStoredDatasets(storedDatasets);

                    FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit> reorderStep;
                    // Read again from the same model, so this branch matches the one taken above.
                    projectDatasetIdxOpt = this.openProjectModel.openedDatasetIdx;
                    if (projectDatasetIdxOpt != null)
                    {
                        int projectDatasetIdx = projectDatasetIdxOpt.Value;
                        // The permutation is sized from the old storedDatasets and is built before the model
                        // is replaced, so it describes the old positions. Each slot is computed by
                        // indexBeforeMoveToTop from the moved index and the position.
                        int[] idxPermutation = new int[this.openProjectModel.storedDatasets.Length];
                        for (int i = 0; i < idxPermutation.Length; i++)
                        {
                            idxPermutation[i] = Persistence.indexBeforeMoveToTop(projectDatasetIdx, i);
                        }

                        // The permutation positions are mapped lazily to keys through
                        // StoredDatasetOrderFunc, and ReorderChildren receives the resulting key
                        // sequence.
                        this.openProjectModel.datasetsList.ReorderChildren(noParent, Microsoft.FSharp.Collections.SeqModule.Map<int, int>((FSharpFunc<int, int>)new Persistence.StoredDatasetOrderFunc(this.openProjectModel), (System.Collections.Generic.IEnumerable<int>)idxPermutation));
                        // Both branches finish their UI work synchronously, so the step is an
                        // empty one, and combine continues straight to ReturnUpdatedModelStep.
                        reorderStep = FSharp.Control.Tasks.V2.ContextSensitive.task.Zero();
                    }
                    else
                    {
                        // A new dataset gets a new top-level list item at position 0 that matches
                        // its place in storedDatasets, keyed by its key.
                        this.openProjectModel.datasetsList.InsertAtOrdered(new Controls.SuperListBoxItem(this.storedDataset.key, this.storedDataset, -1, 0, true, false, false, false, false), 0);
                        reorderStep = FSharp.Control.Tasks.V2.ContextSensitive.task.Zero();
                    }

                    return FSharp.Control.Tasks.TaskBuilder.combine<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>(reorderStep, new Persistence.ReturnUpdatedModelStep(this.openProjectModel, this.storedDataset, storedDatasets));
                }
            }

            /// <summary>
            /// Awaits saveStoredDataset and only then runs UpdateStoredDatasetsStep, so the
            /// in-memory list and the control change only after that task succeeds; if it faults,
            /// the bound step does not run.
            /// </summary>
            [Serializable]
            internal sealed class SaveStoredDatasetStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>>
            {
                public Da.DatasetManagement.OpenProjectModel openProjectModel;

                public Da.DatasetManagement.StoredDataset storedDataset;

                [DebuggerNonUserCode]
                internal SaveStoredDatasetStep(Da.DatasetManagement.OpenProjectModel openProjectModel, Da.DatasetManagement.StoredDataset storedDataset)
                {
                    this.openProjectModel = openProjectModel;
                    this.storedDataset = storedDataset;
                }

                public override FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>> Invoke(Microsoft.FSharp.Core.Unit unitVar)
                {
                    System.Threading.Tasks.Task<Microsoft.FSharp.Core.Unit> task = Da.DatasetManagement.Persistence.saveStoredDataset(this.storedDataset);
                    Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>> binder = new Persistence.UpdateStoredDatasetsStep(this.openProjectModel, this.storedDataset);
                    return FSharp.Control.Tasks.TaskBuilder.BindS.op_GreaterGreaterEquals<Microsoft.FSharp.Core.Unit, System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>(FSharp.Control.Tasks.TaskBuilder.BindS.Priority1, task).Invoke(binder);
                }
            }

            /// <summary>
            /// Entry step of a project save. It decides whether the open project maps to an
            /// existing stored entry, through openedDatasetIdx, or needs a new one.
            /// </summary>
            [Serializable]
            internal sealed class PersistProjectDatasetStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>>
            {
                public string persistenceRoot;

                public Da.DatasetManagement.OpenProjectModel openProjectModel;

                [DebuggerNonUserCode]
                internal PersistProjectDatasetStep(string persistenceRoot, Da.DatasetManagement.OpenProjectModel openProjectModel)
                {
                    this.persistenceRoot = persistenceRoot;
                    this.openProjectModel = openProjectModel;
                }

                public override FSharp.Control.Tasks.TaskBuilder.Step<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>> Invoke(Microsoft.FSharp.Core.Unit unitVar)
                {
                    // Read once, so a new dataset gets the same value for its created and last
                    // fields.
                    System.DateTime now = System.DateTime.Now;
                    Da.DatasetManagement.StoredDataset storedDataset;
                    FSharpOption<int> projectDatasetIdxOpt = this.openProjectModel.openedDatasetIdx;
                    if (projectDatasetIdxOpt != null)
                    {
                        int projectDatasetIdx = projectDatasetIdxOpt.Value;
                        Da.DatasetManagement.StoredDataset previous = this.openProjectModel.storedDatasets[projectDatasetIdx];
                        // An existing dataset keeps its id, key, folder and other fields; only the
                        // last field is replaced with the current time.
                        storedDataset = new Da.DatasetManagement.StoredDataset(previous.id, previous.key, previous.folder, previous.name, previous.encodingIdx, previous.created, now);
                    }
                    else
                    {
                        System.Guid newGuid = System.Guid.NewGuid();
                        // A new dataset gets a fresh Guid, a folder named "dataset_" plus that
                        // Guid under the persistence root, and a key taken from a counter that is
                        // raised atomically, so concurrent saves never share a value.
                        storedDataset = new Da.DatasetManagement.StoredDataset(newGuid, System.Threading.Interlocked.Increment(ref Da.Startup.DatasetManagement.datasetCounter), System.IO.Path.Combine(this.persistenceRoot, "dataset_" + newGuid.ToString()), this.openProjectModel.name, this.openProjectModel.encodingIdx, now, now);
                    }

                    FSharp.Control.Tasks.TaskBuilder.Step<Microsoft.FSharp.Core.Unit> newProjectDatasetSaveTask;
                    // Only a new dataset has its content written here, before its entry is saved;
                    // an opened one skips this with an empty step.
                    if (this.openProjectModel.openedDatasetIdx == null)
                    {
                        System.Threading.Tasks.Task<Microsoft.FSharp.Core.Unit> task = Da.DatasetManagement.Persistence.saveDataset(storedDataset, this.openProjectModel);
                        // Binding ReturnUnitStep makes the next step wait until saveDataset has
                        // completed, and lets its exception, if any, end the chain.
                        newProjectDatasetSaveTask = FSharp.Control.Tasks.TaskBuilder.BindS.op_GreaterGreaterEquals<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(FSharp.Control.Tasks.TaskBuilder.BindS.Priority1, task).Invoke(Persistence.ReturnUnitStep.Instance);
                    }
                    else
                    {
                        newProjectDatasetSaveTask = FSharp.Control.Tasks.V2.ContextSensitive.task.Zero();
                    }

                    // The content write, when there is one, always runs before the stored entry is
                    // saved and the list is updated.
                    return FSharp.Control.Tasks.TaskBuilder.combine<System.ValueTuple<Da.DatasetManagement.StoredDataset, Da.DatasetManagement.OpenProjectModel>>(newProjectDatasetSaveTask, new Persistence.SaveStoredDatasetStep(this.openProjectModel, storedDataset));
                }
            }

            /// <summary>
            /// Body of the thread-pool work for archiving: it moves the dataset folder to the
            /// archive path.
            /// </summary>
            [Serializable]
            internal sealed class ArchiveDatasetAction
            {
                public Da.DatasetManagement.StoredDataset storedDataset;

                public string archivedPath;

                public ArchiveDatasetAction(Da.DatasetManagement.StoredDataset storedDataset, string archivedPath)
                {
                    this.storedDataset = storedDataset;
                    this.archivedPath = archivedPath;
                }

                internal void Invoke()
                {
                    // Directory.Move throws if the source folder is missing or the target already
                    // exists; the exception reaches the caller through the awaiter's GetResult.
                    System.IO.Directory.Move(this.storedDataset.folder, this.archivedPath);
                }
            }

            /// <summary>
            /// Continuation for an archive move that had not finished when checked; it rethrows any
            /// failure and otherwise yields the archived index.
            /// </summary>
            [Serializable]
            internal sealed class ArchiveDatasetAwaitStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<int>>
            {
                public int idx;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                public System.Runtime.CompilerServices.TaskAwaiter awaiter;

                [DebuggerNonUserCode]
                internal ArchiveDatasetAwaitStep(int idx, System.Runtime.CompilerServices.TaskAwaiter awaiter)
                {
                    this.idx = idx;
                    this.awaiter = awaiter;
                }

                public override FSharp.Control.Tasks.TaskBuilder.Step<int> Invoke(Microsoft.FSharp.Core.Unit unitVar0)
                {
                    this.awaiter.GetResult();
                    return FSharp.Control.Tasks.TaskBuilder.Step<int>.NewReturn(this.idx);
                }
            }

            /// <summary>
            /// Archives the stored dataset at idx by moving its folder, then yields the same idx.
            /// This step does not change storedDatasets or the list control.
            /// </summary>
            [Serializable]
            internal sealed class ArchiveDatasetStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<int>>
            {
                public string persistenceRoot;

                public int idx;

                public Da.DatasetManagement.OpenProjectModel openProjectModel;

                [DebuggerNonUserCode]
                internal ArchiveDatasetStep(string persistenceRoot, int idx, Da.DatasetManagement.OpenProjectModel openProjectModel)
                {
                    this.persistenceRoot = persistenceRoot;
                    this.idx = idx;
                    this.openProjectModel = openProjectModel;
                }

                public override FSharp.Control.Tasks.TaskBuilder.Step<int> Invoke(Microsoft.FSharp.Core.Unit unitVar)
                {
                    Da.DatasetManagement.StoredDataset storedDataset = this.openProjectModel.storedDatasets[this.idx];
                    // The target is "archive_" followed by the dataset's Guid in default format,
                    // placed directly under the persistence root.
                    string archivedPath = System.IO.Path.Combine(this.persistenceRoot, "archive_" + storedDataset.id.ToString());
                    System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run((System.Action)new Persistence.ArchiveDatasetAction(storedDataset, archivedPath).Invoke);
                    System.Runtime.CompilerServices.TaskAwaiter awaiter = task.GetAwaiter();

                    // Same fast path as the save write: a move that already finished returns idx
                    // at once.
                    if (awaiter.IsCompleted)
                    {
                        awaiter.GetResult();
                        return FSharp.Control.Tasks.TaskBuilder.Step<int>.NewReturn(this.idx);
                    }

                    return FSharp.Control.Tasks.TaskBuilder.Step<int>.NewAwait((ICriticalNotifyCompletion)awaiter, (Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, FSharp.Control.Tasks.TaskBuilder.Step<int>>)new Persistence.ArchiveDatasetAwaitStep(this.idx, awaiter));
                }
            }
        }
    }
}
