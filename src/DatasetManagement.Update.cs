/*
 * Drives the dialog that opens, builds and stores analysis sets, in Elmish style: init returns an
 * empty model plus a LoadDialog command, and update maps each Msg to a new model and the commands
 * to run next. Slow steps go through work, which sets condWorking and a status text and later
 * posts a result message or WorkFailure; idle clears both again. The tree of folders, .xer files
 * and snapshots is rebuilt with record copies, while datasetsList and datasetsSource are objects
 * updated by method calls so that they mirror storedDatasets. Edits to an opened stored set are
 * written through saveDatasetDebouncer and saveStoredDatasetDebouncer, and archive waits for both
 * before it moves a folder. defaultEncodingIdx and the Startup dataset counter are static state
 * shared across calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Primavera;

namespace Da
{
    using MsgCmd = FSharpList<FSharpFunc<FSharpFunc<DatasetManagement.Msg, Unit>, Unit>>;

    public static partial class DatasetManagement
    {
        /// <summary>
        /// A new, empty set with no stored sets yet; LoadDialog lists the stored sets under
        /// appCtx.db.
        /// </summary>
        public static Tuple<OpenProjectModel, MsgCmd> init(Types.ApplicationContext appCtx)
        {
            // A new SuperListBox is made on each init, while storedDatasetsSource is a static
            // member reused by every model.
            var model = new OpenProjectModel(
                false, false, true, "", new IOpenedDatasetNode[0], false, FSharpOption<int>.None, defaultEncodingIdx,
                false, false, new HashSet<int>(), FSharpOption<string>.None, "", null, new StoredDataset[0], false, false,
                FSharpValueOption<Tuple<StoredDataset, string, DelayCalculation.LoadedDataset>>.ValueNone,
                FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone, FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone,
                FSharpValueOption<IModalDialog>.ValueNone, new Controls.SuperListBox(), storedDatasetsSource, false);
            // The stored list starts empty; the LoadDialog command fills it in the background
            // straight after init.
            return Tuple.Create(model, ofMsg(Msg.LoadDialog));
        }

        /// <summary>
        /// Returns the next model together with the commands to run. Record copies leave the
        /// previous model's fields unchanged, but datasetsList and datasetsSource are shared by all
        /// copies and are changed in place by some cases.
        /// </summary>
        public static Tuple<OpenProjectModel, MsgCmd> update(Types.ApplicationContext appCtx, Msg msg, OpenProjectModel model)
        {
            // Cases with data by their type, then the cases without data by their tag.
            switch (msg)
            {
                case Msg.LoadDialogCompletedOrCanceled completed:
                    // An FSharpOption None reaches C# as null and means the load was cancelled,
                    // which closes the dialog. On success the model carried by the message
                    // replaces the current one, is made idle, and its stored sets are written into
                    // the list.
                    return completed.Item == null ? result(model, ofMsg(Msg.NewExternal(ExternalMsg.CloseDialog))) : showStoredDatasets(idle(completed.Item.Value));
                case Msg.BrowseForFilesCompleted files:
                    // A cancelled file dialog arrives as null and leaves the model as it is.
                    return files.Item == null ? result(model) : addPaths(model, files.Item.Value);
                case Msg.BrowseForFolderCompleted folder:
                    return folder.Item == null ? result(model) : addPaths(model, new[] { folder.Item.Value });
                case Msg.DropFiles dropped:
                    return addPaths(model, dropped.Item);
                case Msg.RemoveNode remove:
                    // removeNode drops the node with this id wherever it sits in the tree,
                    // together with its subtree. saveFiles then persists the change only if a
                    // stored set is open.
                    return saveFiles(model with { nodes = removeNode(model.nodes, remove.Item) });
                case Msg.SetNodeIsActive setNode:
                    return saveFiles(model with { nodes = model.nodes.Select(node => withActive(node, setNode.Item1, setNode.Item2)).ToArray() });
                case Msg.SetSnapshotIsActive setSnapshot:
                    // Only snapshots whose id matches are changed, in every file of the tree.
                    return saveFiles(model with { nodes = withSnapshotsActive(model.nodes, s => s.id == setSnapshot.Item1, setSnapshot.Item2) });
                case Msg.SetAllSnapshotsAreActive setAll:
                    return saveFiles(model with { nodes = withSnapshotsActive(model.nodes, _ => true, setAll.Item) });
                case Msg.OpenStoredDataset open:
                {
                    // The set is found by key rather than by its position, so a key that is no
                    // longer listed does nothing.
                    int idx = Array.FindIndex(model.storedDatasets, s => s.key == open._id);
                    if (idx < 0)
                        return result(model);
                    // Debounced in message order: a later open supersedes this one.
                    var opening = _loadDataset(model, idx);
                    // The load has already started when work wraps it, and its result comes back
                    // as OperationCompletedOrCanceled. A null result keeps the current model.
                    return work(model, "Opening analysis set...", () => opening, Msg.NewOperationCompletedOrCanceled);
                }
                case Msg.RemoveStoredDataset remove:
                {
                    int idx = Array.FindIndex(model.storedDatasets, s => s.key == remove.item);
                    // The index found here is handed to archive, and the int that archive returns
                    // becomes the index that RemoveStoredDatasetCompleted removes.
                    return idx < 0 ? result(model) : work(model, "Removing analysis set...", () => archive(appCtx.db, idx, model), Msg.NewRemoveStoredDatasetCompleted);
                }
                case Msg.RemoveStoredDatasetCompleted removed:
                    return result(idle(withoutStoredDataset(model, removed.item)));
                case Msg.UpdateAnalysisSetName name:
                    // The name is set on the model first, so it is kept even when no stored set is
                    // open; the lambda applies the same change to the stored record.
                    return saveNameAndEncoding(model with { name = name.item }, s => s with { name = name.item });
                case Msg.UpdateAnalysisSetEncodingIdx encoding:
                    return saveNameAndEncoding(model with { encodingIdx = encoding.item }, s => s with { encodingIdx = encoding.item });
                case Msg.LoadDatasetSucceeded succeeded:
                    // The four-part result of the save becomes the arguments of
                    // ShowUnalignedActivitiesDialog.
                    return work(model, "Saving analysis set...", () => _saveAndGetCreatedStoredDataset(appCtx, model, succeeded.item),
                        saved => Msg.NewShowUnalignedActivitiesDialog(saved.Item1, saved.Item2, saved.Item3, saved.Item4));
                case Msg.LoadDatasetFailed failed:
                    // The error text is the failing file followed by the parser's message, for
                    // example "a.xer: bad table".
                    return result(idle(model), ofMsg(Msg.NewExternal(ExternalMsg.NewErrorOccurred(new Exception($"{failed.item.file}: {failed.item.message}")))));
                case Msg.ShowUnalignedActivitiesDialog show:
                {
                    // The promoted set is now first in the stored list.
                    var promoted = model with
                    {
                        storedDatasets = insertAt(0, show._storedDataset, model.storedDatasets.Where(s => s.id != show._storedDataset.id).ToArray()),
                        openedDatasetIdx = FSharpOption<int>.Some(0),
                    };
                    var shown = handleShowUnalignedActivitiesDialog(msg, promoted);
                    // When there are no unaligned activities to show, that dialog is skipped and
                    // the flow goes straight on to the RDA conversion step.
                    return shown.Item1.condItemsSource.Item.Length == 0 ? handleLoadRdaConversion(shown.Item1) : shown;
                }
                case Msg.SetShouldAlignActivities align:
                    return saveFiles(model with { alignActivities = align._shouldAlign });
                case Msg.ShowRdaConversionDialog:
                    return handleShowRdaConversionDialog(msg, model);
                case Msg.ObfuscateDatasetCompleted:
                    return handleObfuscateDatasetCompleted(msg, model);
                case Msg.OperationCompleted completed:
                    // addPaths sends saveDatasetFiles as true, so files added to an opened stored
                    // set are persisted as well.
                    return completed.saveDatasetFiles ? saveFiles(idle(completed.item1)) : result(idle(completed.item1));
                case Msg.OperationCompletedOrCanceled completed:
                    // A cancelled operation keeps the current model but still clears the working
                    // state.
                    return result(idle(completed.Item == null ? model : completed.Item.Value));
                case Msg.WorkFailure failure:
                    return result(idle(model), ofMsg(Msg.NewExternal(ExternalMsg.NewErrorOccurred(failure.item))));
            }

            switch (msg.Tag)
            {
                case 0: // LoadDialog
                    // Listing runs on the thread pool. The completion message carries a copy of
                    // the model as it was when LoadDialog was handled, and case
                    // LoadDialogCompletedOrCanceled adopts that copy whole.
                    return work(model, "Loading analysis sets...", () => Task.Run(() => listStoredDatasetsAtStart(appCtx.db)),
                        stored => Msg.NewLoadDialogCompletedOrCanceled(FSharpOption<OpenProjectModel>.Some(model with { storedDatasets = stored })));
                case 2: // CancelDialog
                    return handleClickCancel(model);
                case 3: // BrowseForFiles
                    return result(model, ofSub(browseForFiles));
                case 4: // BrowseForFolder
                    return result(model, ofSub(browseForFolder));
                case 12: // OpenNewDataset
                    // Pending debounced loads are cancelled before the reset. storedDatasets and
                    // the list are kept, and only the set being edited is cleared.
                    loadDatasetsDebouncer.Cancel();
                    return result(idle(model with
                    {
                        name = "", nodes = new IOpenedDatasetNode[0], alignActivities = false, openedDatasetIdx = FSharpOption<int>.None,
                        encodingIdx = defaultEncodingIdx, condUpdatedSnapshots = false, updatedSnapshots = new HashSet<int>(),
                    }));
                case 14: // RequestQuickLoad: opens the most recent stored set and loads it
                    // An empty stored list does nothing. Otherwise index 0 is opened outside work,
                    // so condWorking is not set, and LoadDataset is dispatched only after the
                    // opened model has been applied.
                    return model.storedDatasets.Length == 0 ? result(model) : result(model, ofSub(async dispatch =>
                    {
                        try
                        {
                            var opened = await _loadDataset(model, 0);
                            dispatch(Msg.NewOperationCompletedOrCanceled(opened));
                            if (opened != null)
                                dispatch(Msg.LoadDataset);
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the open becomes a WorkFailure message, which
                            // update reports to the application as ErrorOccurred.
                            dispatch(Msg.NewWorkFailure(ex));
                        }
                    }));
                case 19: // MakeCurrentEncodingDefault
                    // This is a static field, so later calls to init and OpenNewDataset start with
                    // this encoding.
                    defaultEncodingIdx = model.encodingIdx;
                    return result(model);
                case 20: // LoadDataset
                {
                    // Only active files that have at least one active snapshot are loaded; if
                    // there are none, nothing happens.
                    var files = activeXerFiles(model.nodes).ToArray();
                    // The encoding is looked up in Types.encodings by its index.
                    var encoding = FSharpValueOption<Encoding>.NewValueSome(Types.encodings[model.encodingIdx].encoding);
                    return files.Length == 0 ? result(model) : work(model, "Loading analysis set...", () => Task.Run(() => loadActiveSnapshots(encoding, files)),
                        loaded => loaded.IsOk ? Msg.NewLoadDatasetSucceeded(loaded.ResultValue) : Msg.NewLoadDatasetFailed(loaded.ErrorValue));
                }
                case 25: // CancelUnalignedActivities
                    return result(model with { condItemsSource = FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone, condNavigationModel = default });
                case 26: // SubmitUnalignedActivities
                    return handleLoadRdaConversion(model);
                case 28: // CancelRdaConversion
                    return result(model with { condRdaItemsSource = FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone, condNavigationModel = default });
                case 29: // SubmitRdaConversion
                {
                    // The stored set, name and loaded dataset held in condNavigationModel are
                    // passed on unchanged. Only the RDA item source is cleared, and
                    // condNavigationModel keeps its value.
                    var (storedDataset, name, dataset) = model.condNavigationModel.Item;
                    return result(
                        model with { condRdaItemsSource = FSharpValueOption<Controls.SuperListBoxItem[]>.ValueNone },
                        ofMsg(Msg.NewExternal(ExternalMsg.NewDatasetLoaded(storedDataset, name, dataset))));
                }
                case 30: // ShowExportXerCatalogDialog
                    return result(model with { showXerCatalogDialog = true });
                case 31: // CloseExportXerCatalogDialog
                    return result(model with { showXerCatalogDialog = false });
                case 32: // ObfuscateDataset
                {
                    // Every .xer file in the tree is collected, whether it is active or not.
                    var files = allNodes(model.nodes).OfType<OpenedXerFile>().Select(file => file.path).ToArray();
                    return files.Length == 0 ? result(model) : handleClickObfuscateDataset(model, files);
                }
            }
            // External messages are handled by the application; NoOp changes nothing.
            return result(model);
        }

        static Tuple<OpenProjectModel, MsgCmd> result(OpenProjectModel model) => Tuple.Create(model, MsgCmd.Empty);

        static Tuple<OpenProjectModel, MsgCmd> result(OpenProjectModel model, MsgCmd cmd) => Tuple.Create(model, cmd);

        /// <summary>
        /// Builds a command that dispatches msg as soon as it runs.
        /// </summary>
        static MsgCmd ofMsg(Msg msg) => Elmish.Cmd.OfFunc.result<Msg>(msg);

        /// <summary>
        /// Wraps a callback that receives dispatch in a one-element command list. The async lambda
        /// of RequestQuickLoad returns at its first await and dispatches later.
        /// </summary>
        static MsgCmd ofSub(Action<Action<Msg>> sub) =>
            MsgCmd.Cons(FSharpFunc<FSharpFunc<Msg, Unit>, Unit>.FromConverter(dispatch =>
            {
                sub(m => dispatch.Invoke(m));
                // F# unit is represented as null in .NET, so null is the FSharpFunc's unit result.
                return null;
            }), MsgCmd.Empty);

        /// <summary>
        /// Every path that ends an operation passes through here, which hides the status text and
        /// clears condWorking.
        /// </summary>
        static OpenProjectModel idle(OpenProjectModel model) => model with { condWorking = false, statusText = FSharpOption<string>.None };

        /// <summary>Runs work in the background with a status text; its result or failure comes back as a message.</summary>
        static Tuple<OpenProjectModel, MsgCmd> work<T>(OpenProjectModel model, string status, Func<Task<T>> task, Func<T, Msg> ofResult) =>
            result(
                model with { condWorking = true, statusText = FSharpOption<string>.Some(status) },
                Elmish.Cmd.OfAsync.either<Unit, T, Msg>(
                    FSharpFunc<Unit, FSharpAsync<T>>.FromConverter(_ => FSharpAsync.AwaitTask(task())),
                    null,
                    FSharpFunc<T, Msg>.FromConverter(x => ofResult(x)),
                    FSharpFunc<Exception, Msg>.FromConverter(Msg.NewWorkFailure)));

        /// <summary>Lists the stored sets and makes their keys the ones new sets count on from (Startup state).</summary>
        static StoredDataset[] listStoredDatasetsAtStart(string persistenceRoot)
        {
            // Runs on the thread pool from LoadDialog, before the stored list reaches the model.
            var stored = Persistence.listStoredDatasets(persistenceRoot);
            // The counter is only ever raised, never lowered. With a counter of 7 and 3 stored
            // sets it stays 7; with 2 and 5 stored sets it becomes 5.
            Startup.DatasetManagement.datasetCounter = Math.Max(Startup.DatasetManagement.datasetCounter, stored.Length);
            return stored;
        }

        /// <summary>
        /// Each row is keyed by the set's key, which withoutStoredDataset and saveNameAndEncoding
        /// use to remove it.
        /// </summary>
        static Controls.SuperListBoxItem storedDatasetRow(StoredDataset storedDataset) =>
            new Controls.SuperListBoxItem(storedDataset.key, storedDataset, -1, 0, true, false, false, false, false);

        static Tuple<OpenProjectModel, MsgCmd> showStoredDatasets(OpenProjectModel model)
        {
            // The list is cleared and rebuilt, and each row is inserted at its position i in
            // storedDatasets.
            model.datasetsList.Items.Clear();
            for (int i = 0; i < model.storedDatasets.Length; i++)
                model.datasetsList.InsertAtOrdered(storedDatasetRow(model.storedDatasets[i]), i);
            model.datasetsSource.UpdateStoredDatasets(model.storedDatasets);
            return result(model);
        }

        static async Task<int> archive(string persistenceRoot, int idx, OpenProjectModel model)
        {
            // A pending save would write the folder again after it moved.
            await saveDatasetDebouncer.Processing;
            await saveStoredDatasetDebouncer.Processing;
            // The index returned here goes back into update as the index to drop from
            // storedDatasets.
            return await Persistence.archiveStoredDataset(persistenceRoot, idx, model);
        }

        static OpenProjectModel withoutStoredDataset(OpenProjectModel model, int idx)
        {
            // The row is removed by its key, and datasetsSource receives the shortened array.
            var removed = model.storedDatasets[idx];
            var storedDatasets = removeAt(idx, model.storedDatasets);
            model.datasetsList.Remove(removed.key);
            model.datasetsSource.UpdateStoredDatasets(storedDatasets);
            // The removed set stays open as a new, unsaved set.
            var opened = model.openedDatasetIdx;
            // The opened index is shifted to follow the removal. With 3 open and 1 removed it
            // becomes 2; with 1 open and 3 removed it stays 1; when the open set itself is removed
            // it becomes None.
            return model with
            {
                storedDatasets = storedDatasets,
                openedDatasetIdx = opened == null || opened.Value == idx ? FSharpOption<int>.None
                    : FSharpOption<int>.Some(opened.Value > idx ? opened.Value - 1 : opened.Value),
            };
        }

        /// <summary>Saves the files index of an opened stored set after its files or flags changed.</summary>
        static Tuple<OpenProjectModel, MsgCmd> saveFiles(OpenProjectModel model)
        {
            // With no stored set open, the change is kept in the model only.
            if (model.openedDatasetIdx == null)
                return result(model);
            var storedDataset = model.storedDatasets[model.openedDatasetIdx.Value];
            // Saves are debounced per stored set id. The lambda captures this model, so the save
            // writes the state as it was at this call.
            return result(model, awaitSave(saveDatasetDebouncer.Debounce(storedDataset.id, ct => Persistence.saveDataset(storedDataset, model))));
        }

        /// <summary>
        /// A save is debounced when the change is handled, so that Processing already covers it;
        /// the command only reports its failure.
        /// </summary>
        static MsgCmd awaitSave(Task<FSharpOption<Unit>> saving) =>
            Elmish.Cmd.OfAsync.either<Unit, FSharpOption<Unit>, Msg>(
                FSharpFunc<Unit, FSharpAsync<FSharpOption<Unit>>>.FromConverter(_ => FSharpAsync.AwaitTask(saving)),
                null,
                FSharpFunc<FSharpOption<Unit>, Msg>.FromConverter(_ => Msg.NoOp),
                FSharpFunc<Exception, Msg>.FromConverter(Msg.NewWorkFailure));

        /// <summary>Saves the name or encoding of an opened stored set.</summary>
        static Tuple<OpenProjectModel, MsgCmd> saveNameAndEncoding(OpenProjectModel model, Func<StoredDataset, StoredDataset> change)
        {
            if (model.openedDatasetIdx == null)
                return result(model);
            // The array is cloned, so the previous model's storedDatasets stays unchanged while
            // the copy receives the edited record.
            int idx = model.openedDatasetIdx.Value;
            var storedDataset = change(model.storedDatasets[idx]);
            var storedDatasets = (StoredDataset[])model.storedDatasets.Clone();
            storedDatasets[idx] = storedDataset;
            // The row is removed and put back at the same index, so that the list shows the edited
            // name.
            model.datasetsList.Remove(storedDataset.key);
            model.datasetsList.InsertAtOrdered(storedDatasetRow(storedDataset), idx);
            model.datasetsSource.UpdateStoredDatasets(storedDatasets);
            return result(model with { storedDatasets = storedDatasets },
                awaitSave(saveStoredDatasetDebouncer.Debounce(storedDataset.id, ct => Persistence.saveStoredDataset(storedDataset))));
        }

        /// <summary>Reads the folders and .xer files (not yet in the set) in the background and adds them.</summary>
        static Tuple<OpenProjectModel, MsgCmd> addPaths(OpenProjectModel model, string[] paths) =>
            work(model, "Reading files...", () => Task.Run(() => withPaths(model, paths)), added => Msg.NewOperationCompleted(added, true));

        /// <summary>
        /// Runs on the thread pool and touches the file system. An unreadable .xer file throws, and
        /// work turns the throw into WorkFailure.
        /// </summary>
        static OpenProjectModel withPaths(OpenProjectModel model, string[] paths)
        {
            // Paths that already exist anywhere in the tree are skipped; duplicates within paths
            // itself are not caught by this set.
            var known = new HashSet<string>(allNodes(model.nodes).Select(node => node.path));
            var encoding = FSharpValueOption<Encoding>.NewValueSome(Types.encodings[model.encodingIdx].encoding);
            // Folders that exist are kept, as are paths ending in .xer in any letter case; every
            // other path is dropped without a message.
            var added = paths.Where(path => !known.Contains(path) && (Directory.Exists(path) || path.EndsWith(".xer", StringComparison.OrdinalIgnoreCase)))
                .Select(path => Directory.Exists(path) ? scanFolder(path, encoding) : (IOpenedDatasetNode)readXerFile(path, encoding))
                .Where(node => node != null)
                .ToArray();
            var updatedSnapshots = new HashSet<int>(model.updatedSnapshots);
            // The snapshot ids of the new files are added to updatedSnapshots, and
            // condUpdatedSnapshots follows whether that set is non-empty.
            updatedSnapshots.UnionWith(allNodes(added).OfType<OpenedXerFile>().SelectMany(file => file.snapshots).Select(s => s.id));
            return model with
            {
                nodes = model.nodes.Concat(added).ToArray(),
                name = model.name == "" && added.Length > 0 ? added[0].path : model.name,
                updatedSnapshots = updatedSnapshots,
                condUpdatedSnapshots = updatedSnapshots.Count > 0,
            };
        }

        /// <summary>A folder with the .xer files below it; subfolders without .xer files are left out.</summary>
        static OpenedFolder scanFolder(string folder, FSharpValueOption<Encoding> encoding)
        {
            // Subfolders are scanned recursively in path order, and those with no children are
            // dropped; the folder's own .xer files follow them, also sorted. A file with no
            // projects is still kept as a child.
            var children =
                Directory.GetDirectories(folder).OrderBy(path => path).Select(sub => (IOpenedDatasetNode)scanFolder(sub, encoding))
                    .Where(sub => ((OpenedFolder)sub).children.Length > 0)
                    .Concat(Directory.GetFiles(folder, "*.xer").OrderBy(path => path).Select(file => readXerFile(file, encoding)))
                    .ToArray();
            // Children take their ids from nextNodeId before their folder does, because they are
            // scanned first.
            return new OpenedFolder(nextNodeId(), folder, true, children);
        }

        /// <summary>A .xer file with one active snapshot per project; a file that cannot be read is an error.</summary>
        static OpenedXerFile readXerFile(string path, FSharpValueOption<Encoding> encoding)
        {
            // Only the project infos are parsed here; the full schedules are read later by
            // loadActiveSnapshots.
            var read = XerParser.ParseProjectInfos(encoding, path);
            if (read.IsError)
                throw new InvalidDataException($"\"{path}\" could not be read: {read.ErrorValue}");
            // Each snapshot's projectId is the project's Id as text, which loadActiveSnapshots
            // matches against.
            return new OpenedXerFile(nextNodeId(), path, true,
                read.ResultValue.normalProjects.Select(p => new OpenedSnapshot(nextNodeId(), p.Id.ToString(), p.ShortName, p.DataDate, true, null, null)).ToArray());
        }

        /// <summary>
        /// Walks the tree in pre-order, with each folder coming before its descendants.
        /// </summary>
        static IEnumerable<IOpenedDatasetNode> allNodes(IEnumerable<IOpenedDatasetNode> nodes) =>
            nodes.SelectMany(node => node is OpenedFolder folder ? allNodes(folder.children).Prepend(node) : new[] { node });

        /// <summary>The active .xer files in active folders that have an active snapshot.</summary>
        static IEnumerable<OpenedXerFile> activeXerFiles(IEnumerable<IOpenedDatasetNode> nodes) =>
            nodes.Where(node => node.isActive)
                .SelectMany(node => node is OpenedFolder folder ? activeXerFiles(folder.children)
                    : ((OpenedXerFile)node).snapshots.Any(s => s.isActive) ? new[] { (OpenedXerFile)node } : new OpenedXerFile[0]);

        /// <summary>
        /// The projects of the active snapshots, loaded as DelayCalculation.loadDataset loads whole
        /// files; the first file that cannot be read is the failure.
        /// </summary>
        static FSharpResult<DelayCalculation.LoadedDataset, DelayCalculation.LoadFailureInfo> loadActiveSnapshots(FSharpValueOption<Encoding> encoding, OpenedXerFile[] files)
        {
            var schedules = new List<Schedule>();
            foreach (var file in files)
            {
                // Each whole file is parsed, and only the projects with active snapshots are kept
                // from it.
                var parsed = XerParser.ParseSchedules(encoding, file.path);
                if (parsed.IsError)
                    return FSharpResult<DelayCalculation.LoadedDataset, DelayCalculation.LoadFailureInfo>.NewError(new DelayCalculation.LoadFailureInfo(file.path, parsed.ErrorValue.ToString()));
                // Ids are compared as text, in the same form that readXerFile stored them.
                var active = file.snapshots.Where(s => s.isActive).Select(s => s.projectId).ToHashSet();
                schedules.AddRange(parsed.ResultValue.Where(schedule => active.Contains(schedule.Project.Id.ToString())));
            }
            // The caller passes at least one file, so files[0] names the set in the empty-result
            // error.
            return schedules.Count == 0
                ? FSharpResult<DelayCalculation.LoadedDataset, DelayCalculation.LoadFailureInfo>.NewError(new DelayCalculation.LoadFailureInfo(files[0].path, "no active snapshot was found in the files"))
                : FSharpResult<DelayCalculation.LoadedDataset, DelayCalculation.LoadFailureInfo>.NewOk(DelayCalculation.createLoadedDataset(schedules.ToArray()));
        }

        /// <summary>
        /// Filters each level and recurses into folders, so a matching id is removed at any depth.
        /// </summary>
        static IOpenedDatasetNode[] removeNode(IOpenedDatasetNode[] nodes, int id) =>
            nodes.Where(node => node.id != id)
                .Select(node => node is OpenedFolder folder ? folder with { children = removeNode(folder.children, id) } : node)
                .ToArray();

        /// <summary>Sets the flag of a file or folder below this folder.</summary>
        static IOpenedDatasetNode withNestedActive(IOpenedDatasetNode node, int id, bool isActive) =>
            node is OpenedFolder folder
                ? folder with { children = folder.children.Select(child => withActive(child, id, isActive)).ToArray() }
                : node;

        /// <summary>Sets the flag of this node, or of a file or folder below it.</summary>
        static IOpenedDatasetNode withActive(IOpenedDatasetNode node, int id, bool isActive) =>
            node is OpenedFolder folder
                ? withNestedActive(node.id == id ? folder with { isActive = isActive } : folder, id, isActive)
                : node.id == id ? ((OpenedXerFile)node) with { isActive = isActive } : node;

        /// <summary>
        /// Folders are copied with rebuilt children, and every file is copied even when none of its
        /// snapshots match.
        /// </summary>
        static IOpenedDatasetNode[] withSnapshotsActive(IOpenedDatasetNode[] nodes, Func<OpenedSnapshot, bool> which, bool isActive) =>
            nodes.Select(node => node is OpenedFolder folder
                    ? folder with { children = withSnapshotsActive(folder.children, which, isActive) }
                    : (IOpenedDatasetNode)(((OpenedXerFile)node) with
                    {
                        snapshots = ((OpenedXerFile)node).snapshots.Select(s => which(s) ? s with { isActive = isActive } : s).ToArray(),
                    }))
                .ToArray();

        /// <summary>Asks for .xer files (WPF dialog, Windows only).</summary>
        static void browseForFiles(Action<Msg> dispatch)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true, Filter = "Primavera P6 files (*.xer)|*.xer" };
            // ShowDialog returns a nullable bool, and only true counts; both false and null send
            // None.
            dispatch(Msg.NewBrowseForFilesCompleted(dialog.ShowDialog() == true ? FSharpOption<string[]>.Some(dialog.FileNames) : FSharpOption<string[]>.None));
        }

        /// <summary>Asks for a folder (WPF dialog, Windows only).</summary>
        static void browseForFolder(Action<Msg> dispatch)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog();
            // A cancelled dialog sends None, which update ignores.
            dispatch(Msg.NewBrowseForFolderCompleted(dialog.ShowDialog() == true ? FSharpOption<string>.Some(dialog.FolderName) : FSharpOption<string>.None));
        }
    }
}
