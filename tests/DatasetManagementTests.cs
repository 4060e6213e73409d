/*
 * Drives the DatasetManagement update function the way the dialog does, and checks what comes out.
 * A message goes into update, and the command it returns is run by invoking each subscription with
 * a dispatch function that collects messages. The first collected message is fed back in until an
 * External message appears or no command is returned. Test .xer files come from XerTestFiles, and
 * stored sets are written through Persistence under appCtx.db. The tests then compare the model's
 * node tree, its stored-set lists, its row sources and the files left on disk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;
using static Da.DatasetManagement;

namespace Da.Tests
{
    using MsgCmd = FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>;

    public class DatasetManagementTests
    {
        /// <summary>A .xer file of one project whose activities A1.. have this type and actual start.</summary>
        static string Xer(XerTestFiles files, string name, int proj, int activities, string type = "TT_Task", string start = "") =>
            files.WriteProject(name, proj, $"2026-01-0{proj} 08:00", "2026-01-01 08:00", "Standard\t8\t40\t172\t2000\t",
                Enumerable.Range(1, activities).Select(i => $"{i}\tA{i}\tA{i} name\t{type}\t8\t{start}\t\t\t"), new string[0]);

        /// <summary>Starts a command's subscriptions; the messages they dispatch are collected.</summary>
        static BlockingCollection<Msg> Start(MsgCmd cmd)
        {
            // Subscriptions may dispatch later or from another thread, so messages go into a
            // blocking collection that Take waits on.
            var sent = new BlockingCollection<Msg>();
            // Every subscription in the command list gets the same dispatch function; the null it
            // returns is F#'s unit.
            foreach (var sub in cmd)
                sub.Invoke(FSharpFunc<Msg, Unit>.FromConverter(m => { sent.Add(m); return null; }));
            return sent;
        }

        static Msg Take(BlockingCollection<Msg> sent)
        {
            // Waits at most 20 seconds, so a command that never dispatches fails with "no message"
            // instead of hanging the test.
            Assert.True(sent.TryTake(out var msg, TimeSpan.FromSeconds(20)), "no message");
            return msg;
        }

        /// <summary>Runs a command and gives the first message it dispatches.</summary>
        static Msg Run(MsgCmd cmd) => Take(Start(cmd));

        /// <summary>Hands msg and the messages its commands send to update until one is External or none is sent.</summary>
        static (OpenProjectModel model, Msg last) Drive(Types.ApplicationContext appCtx, OpenProjectModel model, Msg msg)
        {
            // Only the first message of each command is followed. If a command is empty, the
            // returned message is the last one handled rather than an External one.
            while (!msg.IsExternal)
            {
                var (next, cmd) = update(appCtx, msg, model);
                model = next;
                if (cmd.IsEmpty)
                    break;
                msg = Run(cmd);
            }
            return (model, msg);
        }

        /// <summary>
        /// Builds a string fingerprint of the tree: each folder's path, flag and children in
        /// brackets, and each file's path, flag and snapshots. Two trees compare equal when their
        /// node structure, paths and active flags match.
        /// </summary>
        static string Describe(IEnumerable<IOpenedDatasetNode> nodes) =>
            string.Join(";", nodes.Select(node => node switch
            {
                OpenedFolder f => $"{f.path} {f.isActive} [{Describe(f.children)}]",
                OpenedXerFile x => $"{x.path} {x.isActive} ({string.Join(",", x.snapshots.Select(s => $"{s.projectName} {s.dataDate} {s.isActive}"))})",
                _ => "?",
            }));

        /// <summary>Saves the model's files as a stored set, as a new set is saved.</summary>
        static StoredDataset Save(string root, OpenProjectModel model, string name, DateTime modified)
        {
            // A fresh id gives each saved set its own "dataset_" folder under root, and modified
            // is used for both timestamps.
            var id = Guid.NewGuid();
            var stored = new StoredDataset(id, 0, Path.Combine(root, "dataset_" + id), name, 1, modified, modified);
            // The model's files are written before the set's record, and both calls are waited on
            // so the next Listed sees them.
            Persistence.saveDataset(stored, model).Wait();
            Persistence.saveStoredDataset(stored).Wait();
            return stored;
        }

        /// <summary>The model as LoadDialog gives it: the stored sets listed from the persistence root.</summary>
        static OpenProjectModel Listed(Types.ApplicationContext appCtx)
        {
            // Starts from init's model with the stored sets read from disk, then applies the
            // dialog's completion message; its command is dropped.
            var model = init(appCtx).Item1 with { storedDatasets = Persistence.listStoredDatasets(appCtx.db) };
            return update(appCtx, Msg.NewLoadDialogCompletedOrCanceled(FSharpOption<OpenProjectModel>.Some(model)), model).Item1;
        }

        [Fact]
        public void AStoredSetIsListedAndReopenedWithItsFilesAndFlagsAndMovesFirstWhenLoaded()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(Path.Combine(files.Folder, "store"));
            Directory.CreateDirectory(Path.Combine(files.Folder, "sched", "sub"));
            Xer(files, Path.Combine("sched", "sub", "a.xer"), 1, 2);
            var b = Xer(files, Path.Combine("sched", "sub", "b.xer"), 2, 2);
            var two = files.Write("two.xer", XerScheduleTests.TwoProjects);

            // Drops a folder holding a subfolder with two files, plus a top-level file. two.xer
            // holds two projects, which makes four snapshots in all.
            var (model, _) = Drive(appCtx, init(appCtx).Item1, Msg.NewDropFiles(new[] { Path.Combine(files.Folder, "sched"), two }));
            // The folder's first child is the subfolder, so its children are the two files in it;
            // a top-level file is kept as it is.
            var all = model.nodes.SelectMany(n => n is OpenedFolder f ? ((OpenedFolder)f.children[0]).children : new[] { n }).Cast<OpenedXerFile>().ToArray();
            Assert.Equal(4, model.updatedSnapshots.Count);
            // Switches off b.xer as a whole and only the second snapshot of two.xer.
            model = update(appCtx, Msg.NewSetNodeIsActive(all.Single(x => x.path == b).id, false), model).Item1;
            model = update(appCtx, Msg.NewSetSnapshotIsActive(all.Single(x => x.path == two).snapshots[1].id, false), model).Item1;
            // The model is named after the first dropped path.
            Assert.Equal(Path.Combine(files.Folder, "sched"), model.name);

            var older = Save(appCtx.db, model, "older", new DateTime(2026, 1, 1));
            var newer = Save(appCtx.db, init(appCtx).Item1, "newer", new DateTime(2026, 2, 1));
            var listed = Listed(appCtx);
            // The list is expected newest first, so "newer" comes before "older".
            Assert.Equal(new[] { newer.id, older.id }, listed.storedDatasets.Select(s => s.id));

            // Index 1 of the newest-first list is the "older" set.
            var (opened, _) = Drive(appCtx, listed, Msg.NewOpenStoredDataset(listed.storedDatasets[1].key));
            // Reopening must restore the same tree and the same active flags that were saved.
            Assert.Equal(Describe(model.nodes), Describe(opened.nodes));
            Assert.Equal(("older", 1, 1), (opened.name, opened.encodingIdx, opened.openedDatasetIdx.Value));

            var (loaded, last) = Drive(appCtx, opened, Msg.LoadDataset);
            var datasetLoaded = (ExternalMsg.DatasetLoaded)((Msg.External)last).Item;
            Assert.Equal("older", datasetLoaded.Item2);
            // Only a.xer's project and the active snapshot of two.xer are loaded; the switched-off
            // file and snapshot are left out.
            Assert.Equal(new[] { "ALPHA", "P1" }, datasetLoaded.Item3.projectInfos.rawArrayUnsafe.Select(p => p.SortedProjectCode).OrderBy(c => c));
            // After loading, the loaded set moves to the front in the model, in the list view's
            // rows and in what Persistence lists from disk.
            Assert.Equal(new[] { older.id, newer.id }, loaded.storedDatasets.Select(s => s.id));
            Assert.Equal(listed.storedDatasets.Reverse().Select(s => (object)s.key), loaded.datasetsList.Items.Select(r => r.Id));
            Assert.Equal(new[] { older.id, newer.id }, Persistence.listStoredDatasets(appCtx.db).Select(s => s.id));
        }

        [Fact]
        public void TopLevelFilesAndFoldersSwitchedOffAreNotLoaded()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(files.Folder);
            Directory.CreateDirectory(Path.Combine(files.Folder, "sched"));
            Xer(files, Path.Combine("sched", "a.xer"), 1, 1);
            var (model, _) = Drive(appCtx, init(appCtx).Item1, Msg.NewDropFiles(new[] { Path.Combine(files.Folder, "sched"), Xer(files, "b.xer", 2, 1), Xer(files, "c.xer", 3, 1) }));

            // nodes[0] is the dropped folder and nodes[1] is b.xer; switching both off leaves only
            // c.xer active.
            model = update(appCtx, Msg.NewSetNodeIsActive(model.nodes[0].id, false), model).Item1;
            model = update(appCtx, Msg.NewSetNodeIsActive(model.nodes[1].id, false), model).Item1;

            Assert.Equal(new[] { false, false, true }, model.nodes.Select(node => node.isActive));
            // The first message of LoadDataset's command is expected to be LoadDatasetSucceeded,
            // carrying only c.xer's project.
            var loaded = (Msg.LoadDatasetSucceeded)Run(update(appCtx, Msg.LoadDataset, model).Item2);
            Assert.Equal(new[] { "P3" }, loaded.Item.projectInfos.rawArrayUnsafe.Select(p => p.SortedProjectCode));
        }

        [Fact]
        public void AFolderAddedWithATrailingSeparatorIsReopenedWithItsFiles()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(Path.Combine(files.Folder, "store"));
            Directory.CreateDirectory(Path.Combine(files.Folder, "site", "sub"));
            Xer(files, Path.Combine("site", "a.xer"), 1, 1);
            Xer(files, Path.Combine("site", "sub", "b.xer"), 2, 1);
            // The trailing separator must not stop the folder from being saved and reopened with
            // its contents.
            var (model, _) = Drive(appCtx, init(appCtx).Item1, Msg.NewDropFiles(new[] { Path.Combine(files.Folder, "site") + Path.DirectorySeparatorChar }));
            Save(appCtx.db, model, "set", DateTime.Now);

            var (opened, _) = Drive(appCtx, Listed(appCtx), Msg.NewOpenStoredDataset(1));

            // The folder holds a.xer and the "sub" folder, which makes two children.
            Assert.Equal(2, ((OpenedFolder)opened.nodes.Single()).children.Length);
            Assert.Equal(Describe(model.nodes), Describe(opened.nodes));
        }

        [Fact]
        public void ActivitiesOffTheWholeHourInAddedSnapshotsAreShownBeforeTheSetLoads()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(Path.Combine(files.Folder, "store"));
            string snapshot(string name, string dataDate, params string[] tasks) =>
                files.WriteProject(name, 1, dataDate, "2026-01-05 08:00", "Standard\t8\t40\t172\t2000\t", tasks, new string[0]);
            // The first snapshot has A100 starting at 08:30 with 7.5 hours, so it is off the whole
            // hour.
            var (model, _) = Drive(appCtx, init(appCtx).Item1, Msg.NewDropFiles(new[]
            {
                snapshot("week1.xer", "2026-01-05 08:00", "1\tA100\tA100 name\tTT_Task\t7.5\t2026-01-05 08:30\t\t\t", "2\tA200\tA200 name\tTT_Task\t8\t\t\t\t"),
            }));
            // The set is saved and reopened before the second snapshot is dropped, so only
            // week2.xer counts as added.
            Save(appCtx.db, model, "set", DateTime.Now);
            (model, _) = Drive(appCtx, Listed(appCtx), Msg.NewOpenStoredDataset(1));
            (model, _) = Drive(appCtx, model, Msg.NewDropFiles(new[]
            {
                snapshot("week2.xer", "2026-01-12 08:00", "2\tA200\tA200 name\tTT_Task\t7.5\t2026-01-12 08:30\t\t\t", "3\tA300\tA300 name\tTT_Task\t8\t\t\t\t"),
            }));

            // Loading stops at a dialog that lists the off-hour activities before the set is
            // loaded.
            var (shown, _) = Drive(appCtx, model, Msg.LoadDataset);

            var rows = shown.condItemsSource.Item;
            // One project row at level 0 and one activity row at level 1 are expected. A100, which
            // sits in the stored snapshot, is not listed.
            Assert.Equal(new[] { 0, 1 }, rows.Select(r => r.Level));
            Assert.Contains("ProjectCode = P1", rows[0].Content.ToString());
            Assert.Matches("A200 .*act. start = .*08:30:00, rem. dur. = 7.50 hrs", rows[1].Content.ToString());
        }

        /// <summary>Runs what is sent to it at once on the sender's thread, marking that thread as inside it meanwhile.</summary>
        sealed class MarkingContext : System.Threading.SynchronizationContext
        {
            /// <summary>
            /// Because the flag is thread-static, only the thread running a callback inside Send
            /// sees it set. The finally block clears it even if the callback throws. A change
            /// raised any other way, including through the base Post, records false.
            /// </summary>
            [ThreadStatic] internal static bool inside;

            public override void Send(System.Threading.SendOrPostCallback d, object state)
            {
                inside = true;
                try { d(state); } finally { inside = false; }
            }
        }

        [Fact]
        public void EveryChangeOfTheStoredSetListIsHandedToTheWindowsContext()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(Path.Combine(files.Folder, "store"));
            var (model, _) = Drive(appCtx, init(appCtx).Item1, Msg.NewDropFiles(new[] { Xer(files, "a.xer", 1, 1) }));
            Save(appCtx.db, model, "set", DateTime.Now);
            // Each change of the source's Items records whether it ran inside MarkingContext.Send.
            var source = new StoredDatasetsSource { Context = new MarkingContext() };
            var changes = new ConcurrentQueue<bool>();
            source.Items.CollectionChanged += (_, __) => changes.Enqueue(MarkingContext.inside);

            var listed = init(appCtx).Item1 with { storedDatasets = Persistence.listStoredDatasets(appCtx.db), datasetsSource = source };
            (model, _) = Drive(appCtx, listed, Msg.NewLoadDialogCompletedOrCanceled(FSharpOption<OpenProjectModel>.Some(listed)));
            (model, _) = Drive(appCtx, model, Msg.NewOpenStoredDataset(1));
            var (_, last) = Drive(appCtx, model, Msg.LoadDataset);

            Assert.True(((Msg.External)last).Item.IsDatasetLoaded);
            // Listing, opening and loading together must raise four list changes, and every one of
            // them has to run through the context's Send.
            Assert.Equal(new[] { true, true, true, true }, changes);
        }

        [Fact]
        public void RemovingAStoredSetMovesItsFolderToTheArchive()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(files.Folder);
            var stored = Save(appCtx.db, init(appCtx).Item1, "set", DateTime.Now);
            var model = Listed(appCtx);

            // Removes the only listed set by its key.
            var (removed, _) = Drive(appCtx, model, Msg.NewRemoveStoredDataset(model.storedDatasets[0].key));

            Assert.False(Directory.Exists(stored.folder));
            // The set's folder is gone from the root, and an "archive_" folder with the same id
            // holds its "files" index.
            Assert.True(File.Exists(Path.Combine(files.Folder, "archive_" + stored.id, "files")));
            Assert.Empty(removed.storedDatasets);
            Assert.Empty(removed.datasetsList.Items);
        }

        [Fact]
        public void CancelWaitsForAPendingSaveBeforeClosing()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(files.Folder);
            var (model, _) = Drive(appCtx, init(appCtx).Item1, Msg.NewDropFiles(new[] { Xer(files, "a.xer", 1, 1) }));
            var stored = Save(appCtx.db, model, "set", DateTime.Now);
            (model, _) = Drive(appCtx, Listed(appCtx), Msg.NewOpenStoredDataset(1));
            // Deleting the index first means the assertion at the end can only pass if Cancel
            // writes it again.
            var index = Path.Combine(stored.folder, "files");
            File.Delete(index);

            model = update(appCtx, Msg.NewSetAllSnapshotsAreActive(false), model).Item1;
            // CancelDialog first shows a saving status, and its command closes the dialog only
            // once the save is done.
            var (closing, cmd) = update(appCtx, Msg.CancelDialog, model);

            Assert.Equal("Saving analysis sets...", closing.statusText.Value);
            Assert.True(((Msg.External)Run(cmd)).Item.IsCloseDialog);
            // The rewritten index must record the snapshots switched off just before cancelling.
            Assert.Contains("\"isActive\":false", File.ReadAllText(index));
        }

        [Fact]
        public void UnalignedActivitiesAreListedTenAtMostWithTheRestCounted()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(files.Folder);
            // All 14 activities start at 08:30, so all of them are off the whole hour.
            var dataset = DelayCalculation.loadDataset(FSharpValueOption<Encoding>.ValueNone, new[] { Xer(files, "a.xer", 1, 14, start: "2026-01-01 08:30") }).ResultValue;
            var stored = new StoredDataset(Guid.NewGuid(), 1, files.Folder, "set", 0, DateTime.Now, DateTime.Now);
            var model = init(appCtx).Item1 with { storedDatasets = new[] { stored } };

            // Lists activity indices 0 to 13 of project index 0 as unaligned.
            var unaligned = new Dictionary<int, int[]> { [0] = Enumerable.Range(0, 14).ToArray() };
            var (shown, _) = update(appCtx, Msg.NewShowUnalignedActivitiesDialog(stored, "set", dataset, unaligned), model);

            var rows = shown.condItemsSource.Item;
            // One level-0 project row, then ten level-1 activity rows, then one level-2 row for
            // the rest. With 14 activities that rest is 14 - 10 = 4.
            Assert.Equal(new[] { 0 }.Concat(Enumerable.Repeat(1, 10)).Append(2), rows.Select(r => r.Level));
            Assert.Contains("act. start = ", rows[1].Content.ToString());
            Assert.Equal(4, rows[11].Content);
        }

        [Fact]
        public void HiddenRdaActivitiesAreListedAfterTheUnalignedDialog()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(files.Folder);
            // Twelve activities of type TT_Rsrc are the ones the RDA dialog lists.
            var dataset = DelayCalculation.loadDataset(FSharpValueOption<Encoding>.ValueNone, new[] { Xer(files, "a.xer", 1, 12, type: "TT_Rsrc") }).ResultValue;
            var stored = new StoredDataset(Guid.NewGuid(), 1, files.Folder, "set", 0, DateTime.Now, DateTime.Now);
            // The navigation model holds the set as it would after the unaligned dialog, so
            // SubmitUnalignedActivities can move on to the RDA step.
            var model = init(appCtx).Item1 with { condNavigationModel = FSharpValueOption<Tuple<StoredDataset, string, DelayCalculation.LoadedDataset>>.NewValueSome(Tuple.Create(stored, "set", dataset)) };

            var (_, cmd) = update(appCtx, Msg.SubmitUnalignedActivities, model);
            // The first message of the submit command is handed back to update to build the RDA
            // rows.
            var (shown, _) = update(appCtx, Run(cmd), model);
            var rows = shown.condRdaItemsSource.Item;
            Assert.Equal(new[] { 0 }.Concat(Enumerable.Repeat(1, 10)).Append(2), rows.Select(r => r.Level));
            // Ten activity rows are shown, and the level-2 row counts the remaining 12 - 10 = 2.
            Assert.Equal(2, rows[11].Content);

            var (_, submitted) = update(appCtx, Msg.SubmitRdaConversion, shown);
            // Submitting the conversion must end in an External DatasetLoaded message.
            Assert.True(((Msg.External)Run(submitted)).Item.IsDatasetLoaded);
        }

        [Fact]
        public void OnlyTheLastOfTwoQuickOpensIsApplied()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(files.Folder);
            Save(appCtx.db, init(appCtx).Item1, "first", new DateTime(2026, 1, 1));
            Save(appCtx.db, init(appCtx).Item1, "second", new DateTime(2026, 1, 2));
            var model = Listed(appCtx);

            // Both opens are started from the same model before either result is taken, so the
            // second one supersedes the first.
            var superseded = Start(update(appCtx, Msg.NewOpenStoredDataset(2), model).Item2);
            var latest = Start(update(appCtx, Msg.NewOpenStoredDataset(1), model).Item2);

            // The superseded open completes with None, which F# represents as null.
            Assert.Null(((Msg.OperationCompletedOrCanceled)Take(superseded)).Item);
            Assert.Equal("second", ((Msg.OperationCompletedOrCanceled)Take(latest)).Item.Value.name);
        }

        [Fact]
        public void AStoredIndexWithANullSnapshotIsReportedIncomplete()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(files.Folder);
            Directory.CreateDirectory(Path.Combine(files.Folder, "sched"));
            Xer(files, Path.Combine("sched", "a.xer"), 1, 1);
            var (model, _) = Drive(appCtx, init(appCtx).Item1, Msg.NewDropFiles(new[] { Path.Combine(files.Folder, "sched"), Xer(files, "b.xer", 2, 1) }));
            var index = Path.Combine(Save(appCtx.db, model, "set", DateTime.Now).folder, "files");
            var saved = File.ReadAllText(index);

            foreach (var project in new[] { "P1", "P2" })
            {
                // Finds the '{' that opens the snapshot with this project name and replaces
                // everything up to the next '}' with null. P1 sits inside the folder and P2 is a
                // top-level file. Each pass starts again from the original text, so only one
                // snapshot is nulled at a time.
                var start = saved.LastIndexOf('{', saved.IndexOf($"\"projectName\":\"{project}\""));
                File.WriteAllText(index, saved.Substring(0, start) + "null" + saved.Substring(saved.IndexOf('}', start) + 1));
                var (_, last) = Drive(appCtx, Listed(appCtx), Msg.NewOpenStoredDataset(1));
                // Opening the set must end in an error saying the index is incomplete.
                Assert.Contains("is incomplete", ((ExternalMsg.ErrorOccurred)((Msg.External)last).Item).Item.Message);
            }
        }

        [Fact]
        public void AFileThatCannotBeLoadedIsReportedAndTheDialogStaysOpen()
        {
            using var files = new XerTestFiles();
            var appCtx = new Types.ApplicationContext(files.Folder);
            var path = Xer(files, "a.xer", 1, 1);
            // notes.txt is dropped along with the .xer file, and a.xer is overwritten only after
            // the drop has read it.
            var (model, _) = Drive(appCtx, init(appCtx).Item1, Msg.NewDropFiles(new[] { path, files.Write("notes.txt", "x") }));
            File.WriteAllText(path, "not an xer file any more");

            var (failed, last) = Drive(appCtx, model, Msg.LoadDataset);

            // The error message must name the file that failed to load.
            Assert.Contains(path, ((ExternalMsg.ErrorOccurred)((Msg.External)last).Item).Item.Message);
            // condWorking must be false and the node must still be there, so the dialog stays
            // usable after the failure. Only one node remains, so notes.txt is not kept as a node.
            Assert.False(failed.condWorking);
            Assert.Single(failed.nodes);
        }
    }
}
