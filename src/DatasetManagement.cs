using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Controls;
using Da.Shared;
using static Da.DelayCalculation;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Primavera;
using MessageBox = System.Windows.MessageBox;

namespace Da
{
    using MsgCmd = FSharpList<FSharpFunc<FSharpFunc<DatasetManagement.Msg, Unit>, Unit>>;

    public static partial class DatasetManagement
    {
        /// <summary>
        /// When an open modal refuses to close, the model comes back unchanged with no command, so
        /// the click has no other effect.
        /// </summary>
        internal static Tuple<OpenProjectModel, MsgCmd> handleClickCancel(OpenProjectModel model)
        {
            var modal = model.condModal;
            // With no modal there is nothing to block cancelling, so closed is true.
            bool closed = modal.IsSome ? modal.Item.TryClose() : true;

            if (!closed)
                return Tuple.Create(model, MsgCmd.Empty);

            // Pending loads are cancelled outright, but saves are not cancelled; their Processing
            // tasks are awaited below, so closing waits for a write in progress to finish.
            loadDatasetsDebouncer.Cancel();
            openStoredDatasetDebouncer.Cancel();

            // These tasks are read once, here; anything queued on the save debouncers after this
            // point is not awaited.
            Task savingStoredDataset = saveStoredDatasetDebouncer.Processing;
            Task savingDataset = saveDatasetDebouncer.Processing;

            // If neither save is running, the close message is dispatched at once and the model is
            // left as it is.
            if (savingStoredDataset.IsCompleted && savingDataset.IsCompleted)
                return Tuple.Create(model, Elmish.Cmd.OfFunc.result<Msg>(Msg.NewExternal(ExternalMsg.CloseDialog)));

            // The stored-dataset save is awaited before the dataset save; if the first throws, the
            // second is not awaited and the error reaches the either error mapper as WorkFailure.
            async Task awaitSaving()
            {
                await savingStoredDataset;
                await savingDataset;
            }

            // The null is the Unit argument passed to the task function, because F# represents
            // unit as null; the converter ignores it anyway.
            var cmd =
                Elmish.Cmd.OfAsync.either<Unit, Unit, Msg>(
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => FSharpAsync.AwaitTask(awaitSaving())),
                    null,
                    FSharpFunc<Unit, Msg>.FromConverter(_ => Msg.NewExternal(ExternalMsg.CloseDialog)),
                    FSharpFunc<Exception, Msg>.FromConverter(ex => Msg.NewWorkFailure(ex)));

            // While the saves finish, condWorking is set true and a status text is shown; the
            // dialog only closes once the CloseDialog message from cmd arrives.
            return Tuple.Create(
                new OpenProjectModel(
                    model.condShowDebugButton, model.condShowClipboardButton, model.condShowObfuscateButton, model.name,
                    model.nodes, model.alignActivities, model.openedDatasetIdx, model.encodingIdx,
                    model.condUpdatedSnapshots, true, model.updatedSnapshots,
                    FSharpOption<string>.Some("Saving analysis sets..."), model.clipboardText,
                    model.fileDialogCts, model.storedDatasets, model.editing,
                    model.showManualRemTaskDialog, model.condNavigationModel, model.condItemsSource,
                    model.condRdaItemsSource, model.condModal, model.datasetsList, model.datasetsSource,
                    model.showXerCatalogDialog),
                cmd);
        }

        /// <summary>
        /// A token that is already cancelled returns the model passed in, unchanged, without
        /// touching persistence.
        /// </summary>
        internal static async Task<OpenProjectModel> _loadStoredDataset(OpenProjectModel model, int idx, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return model;

            return await Persistence.loadStoredDataset(idx, ct, model);
        }

        /// <summary>
        /// Runs the load through loadDatasetsDebouncer, which supplies the token that
        /// handleClickCancel cancels; the result is an option, not a bare model.
        /// </summary>
        internal static async Task<FSharpOption<OpenProjectModel>> _loadDataset(OpenProjectModel model, int idx)
        {
            return await loadDatasetsDebouncer.Debounce(ct => _loadStoredDataset(model, idx, ct));
        }

        internal static async Task<Tuple<StoredDataset, string, LoadedDataset, Dictionary<int, int[]>>> saveStoredDataset(
            Types.ApplicationContext appCtx,
            OpenProjectModel model,
            LoadedDataset loadedDataset,
            HashSet<int> newSnapshots)
        {
            // The returned set name is taken from the promoted model, not from the model passed
            // in.
            var (storedDataset, promotedModel) = await Persistence.createOrPromoteCurrentDataset(appCtx.db, model);

            // The activities of the new snapshots that the unaligned-activities list shows.
            return Tuple.Create(storedDataset, promotedModel.name, loadedDataset, unalignedActivities(model.nodes, loadedDataset, newSnapshots));
        }

        /// <summary>
        /// Per project of the loaded dataset read from a new snapshot (its position in the dataset),
        /// the indices of its activities with an actual start or finish off the whole hour or a
        /// remaining duration that is not whole hours, as handleShowUnalignedActivitiesDialog lists
        /// them; projects with none are left out.
        /// </summary>
        static Dictionary<int, int[]> unalignedActivities(IOpenedDatasetNode[] nodes, LoadedDataset loadedDataset, HashSet<int> newSnapshots)
        {
            // Keys are (projectId, dataDate) of active snapshots in active XER files whose id is
            // in newSnapshots; projectId is a string here, so the lookup below converts Project.Id
            // with ToString to match.
            var snapshots = activeXerFiles(nodes).SelectMany(file => file.snapshots)
                .Where(s => s.isActive && newSnapshots.Contains(s.id)).Select(s => (s.projectId, s.dataDate)).ToHashSet();
            // Keys are positions in loadedDataset.xers, the same positions the show handler uses
            // to index both projectInfos and xers.
            var unaligned = new Dictionary<int, int[]>();
            var xers = loadedDataset.xers.rawArrayUnsafe;
            for (int p = 0; p < xers.Length; p++)
            {
                // Projects not read from a new snapshot are skipped, so older snapshots never
                // produce entries.
                if (!snapshots.Contains((xers[p].Project.Id.ToString(), xers[p].Project.DataDate)))
                    continue;
                var activities = xers[p].Activities.rawArrayUnsafe;
                // Only the minute component of the actual dates is tested, and remaining duration
                // is taken as minutes. For example, ActualStart 08:30 is flagged (minute 30),
                // RemainingDuration 90 is flagged (90 % 60 = 30), and RemainingDuration 120 is
                // not.
                var indices = Enumerable.Range(0, activities.Length).Where(i =>
                    activities[i].ActualStart.IsSome && activities[i].ActualStart.Item.Minute != 0
                    || activities[i].ActualFinish.IsSome && activities[i].ActualFinish.Item.Minute != 0
                    || activities[i].RemainingDuration % 60 != 0).ToArray();
                // Projects with no flagged activity are left out, so every value in the result is
                // non-empty.
                if (indices.Length > 0)
                    unaligned.Add(p, indices);
            }
            return unaligned;
        }

        /// <summary>
        /// Waits for any save already running in saveDatasetDebouncer before promoting, so the
        /// promotion starts only after that save completes.
        /// </summary>
        internal static async Task<Tuple<StoredDataset, string, LoadedDataset, Dictionary<int, int[]>>> _saveAfterPendingSave(
            Types.ApplicationContext appCtx,
            OpenProjectModel model,
            LoadedDataset loadedDataset,
            HashSet<int> newSnapshots)
        {
            await saveDatasetDebouncer.Processing;

            return await saveStoredDataset(appCtx, model, loadedDataset, newSnapshots);
        }

        internal static Task<Tuple<StoredDataset, string, LoadedDataset, Dictionary<int, int[]>>> _saveAndGetCreatedStoredDataset(
            Types.ApplicationContext appCtx,
            OpenProjectModel model,
            LoadedDataset loadedDataset)
        {
            // The snapshots that count as new are taken from model.updatedSnapshots.
            return _saveAfterPendingSave(appCtx, model, loadedDataset, model.updatedSnapshots);
        }

        /// <summary>
        /// Builds the list rows for the unaligned-activities dialog. Each project gets a header
        /// row, then up to ten activity rows, then an overflow row if activities remain; the fourth
        /// SuperListBoxItem argument is 0, 1 or 2 for these three kinds.
        /// </summary>
        internal static Tuple<OpenProjectModel, MsgCmd> handleShowUnalignedActivitiesDialog(Msg msg, OpenProjectModel model)
        {
            var showMsg = (Msg.ShowUnalignedActivitiesDialog)msg;
            Dictionary<int, int[]> unalignedActivities = showMsg._unalignedActivities;
            StoredDataset storedDataset = showMsg._storedDataset;
            LoadedDataset dataset = showMsg._dataset;
            string datasetName = showMsg._datasetName;

            var itemsSource = new List<SuperListBoxItem>();

            foreach (var kvp in unalignedActivities)
            {
                int unalignedActivitiesCount = kvp.Value.Length;

                // unalignedActivities never adds empty arrays, but this guard also keeps an empty
                // entry from producing a header with no rows.
                if (unalignedActivitiesCount == 0)
                    continue;

                // kvp.Key is a position in dataset.xers, and projectInfos is indexed by that same
                // position.
                var projInfoSDA = dataset.projectInfos.rawArrayUnsafe[kvp.Key];

                // itemsSource.Count before each Add gives every row its running position in the
                // flat list.
                itemsSource.Add(
                    new SuperListBoxItem(
                        itemsSource.Count,
                        new { Count = unalignedActivitiesCount, ProjectCode = projInfoSDA.SortedProjectCode, ProjectName = projInfoSDA.ProjectShortName },
                        -1, 0, false, false, false, false, false));

                var schedule = dataset.xers.rawArrayUnsafe[kvp.Key];
                int unalignedActivitiesCounter = 0;
                var sb = new StringBuilder();

                // Stops after ten activities per project, however many were flagged.
                for (int i = 0; i < kvp.Value.Length && unalignedActivitiesCounter < 10; i++)
                {
                    var activity = schedule.Activities.rawArrayUnsafe[kvp.Value[i]];
                    // The builder is shared across activities and cleared per row; each later part
                    // adds ", " only if something is already written.
                    sb.Clear();

                    var actualStart = activity.ActualStart;
                    if (actualStart.IsSome && actualStart.Item.Minute != 0)
                        sb.Append("act. start = ").Append(actualStart.Item.ToString());

                    var actualFinish = activity.ActualFinish;
                    if (actualFinish.IsSome && actualFinish.Item.Minute != 0)
                    {
                        if (sb.Length > 0)
                            sb.Append(", ");
                        sb.Append("act. finish = ").Append(actualFinish.Item.ToString());
                    }

                    // remaining duration is in minutes
                    if (activity.RemainingDuration % 60 != 0)
                    {
                        if (sb.Length > 0)
                            sb.Append(", ");
                        // Minutes are shown as hours with two decimals, so a value of 90 gives
                        // "1.50 hrs", with the decimal separator set by the current culture.
                        sb
                            .Append("rem. dur. = ")
                            .Append((activity.RemainingDuration / 60d).ToString("N2"))
                            .Append(" hrs");
                    }

                    itemsSource.Add(
                        new SuperListBoxItem(
                            itemsSource.Count,
                            new { Code = activity.Code, Name = activity.Name, Details = sb.ToString() },
                            -1, 1, false, false, false, false, false));

                    unalignedActivitiesCounter++;
                }

                // Example: with 14 flagged activities, ten rows are shown and the overflow row
                // carries 4. Its payload is that int rather than an anonymous object.
                if (unalignedActivitiesCounter < unalignedActivitiesCount)
                {
                    itemsSource.Add(
                        new SuperListBoxItem(
                            itemsSource.Count,
                            unalignedActivitiesCount - unalignedActivitiesCounter,
                            -1, 2, false, false, false, false, false));
                }
            }

            // Clears working state and status, stores the dataset triple in condNavigationModel
            // for handleLoadRdaConversion to read, and sets condItemsSource to the built rows.
            return Tuple.Create(
                new OpenProjectModel(
                    model.condShowDebugButton, model.condShowClipboardButton, model.condShowObfuscateButton, model.name,
                    model.nodes, model.alignActivities, model.openedDatasetIdx, model.encodingIdx,
                    model.condUpdatedSnapshots, false, model.updatedSnapshots,
                    FSharpOption<string>.None, model.clipboardText,
                    model.fileDialogCts, model.storedDatasets, model.editing,
                    model.showManualRemTaskDialog,
                    FSharpValueOption<Tuple<StoredDataset, string, LoadedDataset>>.NewValueSome(
                        Tuple.Create(storedDataset, datasetName, dataset)),
                    FSharpValueOption<SuperListBoxItem[]>.NewValueSome(itemsSource.ToArray()),
                    model.condRdaItemsSource, model.condModal, model.datasetsList, model.datasetsSource,
                    model.showXerCatalogDialog),
                MsgCmd.Empty);
        }

        /// <summary>
        /// Requires condNavigationModel to be set, as both show handlers do; otherwise it throws.
        /// </summary>
        internal static Tuple<OpenProjectModel, MsgCmd> handleLoadRdaConversion(OpenProjectModel model)
        {
            var navigationModel = model.condNavigationModel;

            if (!navigationModel.IsSome)
                throw new Exception("impossible");

            var navigation = navigationModel.Item;
            LoadedDataset loadedDataset = navigation.Item3;

            // If the dataset has hidden RDA activities, the RDA conversion dialog comes next;
            // otherwise the loaded dataset is reported outward directly.
            Msg msg =
                loadedDataset.hiddenRdaActivities.Length > 0
                    ? Msg.NewShowRdaConversionDialog(navigation.Item1, navigation.Item2, navigation.Item3)
                    : Msg.NewExternal(ExternalMsg.NewDatasetLoaded(navigation.Item1, navigation.Item2, navigation.Item3));

            // Clears condItemsSource but keeps condNavigationModel, which the RDA dialog step
            // still carries in its message.
            return Tuple.Create(
                new OpenProjectModel(
                    model.condShowDebugButton, model.condShowClipboardButton, model.condShowObfuscateButton, model.name,
                    model.nodes, model.alignActivities, model.openedDatasetIdx, model.encodingIdx,
                    model.condUpdatedSnapshots, model.condWorking, model.updatedSnapshots,
                    model.statusText, model.clipboardText,
                    model.fileDialogCts, model.storedDatasets, model.editing,
                    model.showManualRemTaskDialog, model.condNavigationModel,
                    FSharpValueOption<SuperListBoxItem[]>.ValueNone,
                    model.condRdaItemsSource, model.condModal, model.datasetsList, model.datasetsSource,
                    model.showXerCatalogDialog),
                Elmish.Cmd.OfFunc.result<Msg>(msg));
        }

        internal static Tuple<OpenProjectModel, MsgCmd> handleShowRdaConversionDialog(Msg msg, OpenProjectModel model)
        {
            var showMsg = (Msg.ShowRdaConversionDialog)msg;
            StoredDataset storedDataset = showMsg._storedDataset;
            LoadedDataset dataset = showMsg.Item3;
            string datasetName = showMsg._datasetName;

            var itemsSource = new List<SuperListBoxItem>();

            // Each entry pairs a project position with the number of hidden RDA activities it
            // reports.
            foreach (var (projectIdx, hiddenRdaCount) in dataset.hiddenRdaActivities)
            {
                var projInfoSDA = dataset.projectInfos.rawArrayUnsafe[projectIdx];

                itemsSource.Add(
                    new SuperListBoxItem(
                        itemsSource.Count,
                        new { HiddenRdaCount = hiddenRdaCount, ProjectCode = projInfoSDA.SortedProjectCode, ProjectName = projInfoSDA.ProjectShortName },
                        -1, 0, false, false, false, false, false));

                var schedule = dataset.xers.rawArrayUnsafe[projectIdx];
                int iter = 0;
                int hiddenRdaCounter = 0;

                // With no stored index list, the scan walks activities in order and stops at the
                // end of the array or after ten hidden ones.
                while (iter < schedule.Activities.rawArrayUnsafe.Length && hiddenRdaCounter < 10)
                {
                    var activity = schedule.Activities.rawArrayUnsafe[iter];

                    if (activity.ActivityType == ActivityType.HiddenRda)
                    {
                        itemsSource.Add(
                            new SuperListBoxItem(
                                itemsSource.Count,
                                new { Code = activity.Code, Name = activity.Name },
                                -1, 1, false, false, false, false, false));
                        hiddenRdaCounter++;
                    }

                    iter++;
                }

                // The overflow count is based on the reported count, not on the scan. For example,
                // a reported 12 gives ten rows and an overflow row of 2.
                if (hiddenRdaCounter < hiddenRdaCount)
                {
                    itemsSource.Add(
                        new SuperListBoxItem(
                            itemsSource.Count,
                            hiddenRdaCount - hiddenRdaCounter,
                            -1, 2, false, false, false, false, false));
                }
            }

            // Sets condRdaItemsSource and leaves condItemsSource as it was, so both row sets can
            // exist at once.
            return Tuple.Create(
                new OpenProjectModel(
                    model.condShowDebugButton, model.condShowClipboardButton, model.condShowObfuscateButton, model.name,
                    model.nodes, model.alignActivities, model.openedDatasetIdx, model.encodingIdx,
                    model.condUpdatedSnapshots, false, model.updatedSnapshots,
                    FSharpOption<string>.None, model.clipboardText,
                    model.fileDialogCts, model.storedDatasets, model.editing,
                    model.showManualRemTaskDialog,
                    FSharpValueOption<Tuple<StoredDataset, string, LoadedDataset>>.NewValueSome(
                        Tuple.Create(storedDataset, datasetName, dataset)),
                    model.condItemsSource,
                    FSharpValueOption<SuperListBoxItem[]>.NewValueSome(itemsSource.ToArray()),
                    model.condModal, model.datasetsList, model.datasetsSource,
                    model.showXerCatalogDialog),
                MsgCmd.Empty);
        }

        internal static Task<Tuple<string, int>> obfuscateSchedules(string[] files, string outputDir, Encoding encoding)
        {
            return Task.Run(() => Parser.Obfuscator.obfuscateSchedules(files, outputDir, encoding));
        }

        /// <summary>
        /// The output folder is a fixed-name subfolder beside the first file, so files must not be
        /// empty.
        /// </summary>
        internal static Tuple<OpenProjectModel, MsgCmd> handleClickObfuscateDataset(OpenProjectModel model, string[] files)
        {
            Tuple<OpenProjectModel, MsgCmd> result;

            try
            {
                string outputDir =
                    Path.Combine(
                        Path.GetDirectoryName(files[0]),
                        "SDA Obfuscated Files");

                // CreateDirectory succeeds when the folder already exists; a failure here jumps to
                // the catch before any command is built.
                Directory.CreateDirectory(outputDir);

                // The encoding is looked up from model.encodingIdx when the command is built, not
                // when it runs.
                var cmd =
                    Elmish.Cmd.OfAsync.either<Unit, Tuple<string, int>, Msg>(
                        FSharpFunc<Unit, FSharpAsync<Tuple<string, int>>>.FromConverter(
                            _ => FSharpAsync.AwaitTask(obfuscateSchedules(files, outputDir, Types.encodings[model.encodingIdx].encoding))),
                        null,
                        FSharpFunc<Tuple<string, int>, Msg>.FromConverter(
                            completed => Msg.NewObfuscateDatasetCompleted(completed.Item1, completed.Item2)),
                        FSharpFunc<Exception, Msg>.FromConverter(ex => Msg.NewWorkFailure(ex)));

                string statusText = $"Obfuscating {files.Length} file(s) to folder \"{outputDir}\"...";

                // Only the status text changes; condWorking keeps its current value.
                result = Tuple.Create(
                    new OpenProjectModel(
                        model.condShowDebugButton, model.condShowClipboardButton, model.condShowObfuscateButton, model.name,
                        model.nodes, model.alignActivities, model.openedDatasetIdx, model.encodingIdx,
                        model.condUpdatedSnapshots, model.condWorking, model.updatedSnapshots,
                        FSharpOption<string>.Some(statusText), model.clipboardText,
                        model.fileDialogCts, model.storedDatasets, model.editing,
                        model.showManualRemTaskDialog, model.condNavigationModel, model.condItemsSource,
                        model.condRdaItemsSource, model.condModal, model.datasetsList, model.datasetsSource,
                        model.showXerCatalogDialog),
                    cmd);
            }
            catch (Exception)
            {
                // The user is told the folder could not be made, and the model is returned with no
                // command.
                MessageBox.Show(
                    $"Could not access or create the obfuscation output folder in the parent folder of .xer file \"{files[0]}\".");

                result = Tuple.Create(model, MsgCmd.Empty);
            }

            return result;
        }

        /// <summary>
        /// Reports how many files failed, then opens the output folder and clears the status.
        /// </summary>
        internal static Tuple<OpenProjectModel, MsgCmd> handleObfuscateDatasetCompleted(Msg msg, OpenProjectModel model)
        {
            var completed = (Msg.ObfuscateDatasetCompleted)msg;
            string outputDir = completed._outputDir;
            int filesWithError = completed._filesWithError;

            if (filesWithError > 0)
            {
                MessageBox.Show(
                    $"{filesWithError} of the files could not be obfuscated; see obfuscation-log.txt in the output folder for details");
            }

            try
            {
                // The path is quoted so that a folder path containing spaces reaches explorer.exe
                // as one argument.
                var startInfo = new System.Diagnostics.ProcessStartInfo("explorer.exe", $"\"{outputDir}\"");
                startInfo.UseShellExecute = true;

                // Process.Start can return null, so the handle is disposed only if one was
                // returned.
                var process = System.Diagnostics.Process.Start(startInfo);
                process?.Dispose();
            }
            catch (Exception)
            {
            }

            // Any failure to launch the folder is swallowed above, so this reset of working state
            // and status always runs.
            return Tuple.Create(
                new OpenProjectModel(
                    model.condShowDebugButton, model.condShowClipboardButton, model.condShowObfuscateButton, model.name,
                    model.nodes, model.alignActivities, model.openedDatasetIdx, model.encodingIdx,
                    model.condUpdatedSnapshots, false, model.updatedSnapshots,
                    FSharpOption<string>.None, model.clipboardText,
                    model.fileDialogCts, model.storedDatasets, model.editing,
                    model.showManualRemTaskDialog, model.condNavigationModel, model.condItemsSource,
                    model.condRdaItemsSource, model.condModal, model.datasetsList, model.datasetsSource,
                    model.showXerCatalogDialog),
                MsgCmd.Empty);
        }
    }
}
