/*
 * Holds the application's state as an immutable Model record and advances it in update, which
 * takes one Msg and the current model and returns the next model with a command of further work.
 * Long work runs through ofTask on a background task and reports back as messages. That work is
 * analysing a loaded dataset, re-simulating it with a new target or near-critical threshold, and
 * writing report or schedule exports. The model keeps the CancellationTokenSource that can stop
 * each run. A new analysis run signals the one in progress, and a restoration step recorded at its
 * start lets a cancel or failure put back the title or backward-pass target it changed. Messages
 * with a payload are matched by type first, those without one fall through to a switch on their
 * tag, and anything unmatched leaves the model as it is.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Primavera.Scheduling;
using UtilFs.Collections;

namespace Da
{
    using Cmd = FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>;

    public static partial class Program
    {
        /// <summary>An analysed dataset: the stored set it came from, its schedules and their simulation.</summary>
        public sealed record Analysis(
            Guid datasetId, string name, TimeSpan duration, DelayCalculation.ScheduleInputsOutputsCache cache,
            DelayCalculation.PartitionedDataset partitioned);

        /// <summary>
        /// An export in progress or done: where it writes (the folder its view model holds, which
        /// the panel's Browse... changes), how to cancel it, and its outcome once it ended.
        /// </summary>
        public sealed record ExportState<TError>(
            ExportVM vm, FSharpValueOption<CancellationTokenSource> running, FSharpValueOption<Types.Cancellable<FSharpValueOption<TError>>> outcome)
        {
            /// <summary>
            /// Reading the folder reads the view model's ExportPath. Setting it in an initializer
            /// or a with-expression replaces vm with a fresh ExportVM that holds only that path, so
            /// no other state of the old view model is carried over.
            /// </summary>
            public string folder { get => vm.ExportPath; init => vm = new ExportVM { ExportPath = value }; }
        }

        /// <summary>The application's state: the dataset dialog, the analysis and the settings of each screen.</summary>
        public sealed record Model
        {
            /// <summary>
            /// Passed to the dataset dialog's init and update; its db is where sourceFiles looks up
            /// stored sets.
            /// </summary>
            public Types.ApplicationContext appCtx { get; init; }
            /// <summary>
            /// Replaced by the dataset's name when an analysis starts; the earlier value is saved
            /// in restorationStep so a cancel can put it back.
            /// </summary>
            public string title { get; init; } = "Delay Analysis";
            public string status { get; init; } = "";
            /// <summary>
            /// Present while the dataset dialog is open; internal dialog messages that arrive while
            /// it is absent are dropped by updateDatasetDialog.
            /// </summary>
            public FSharpValueOption<DatasetManagement.OpenProjectModel> datasetDialog { get; init; }
            public FSharpValueOption<Analysis> analysis { get; init; }
            /// <summary>
            /// Present while an analysis or re-analysis runs, holding the token source that run's
            /// task observes. It is signalled before a new run starts, on Exit, on
            /// CancelDatasetProcessing and, through that, on ErrorOccurred during a run.
            /// </summary>
            public FSharpValueOption<CancellationTokenSource> processing { get; init; }
            /// <summary>
            /// What a cancel or failure of the running analysis gives back: the earlier title, the
            /// earlier backward-pass target, or nothing. It is cleared when the run completes or is
            /// cancelled.
            /// </summary>
            public FSharpValueOption<RestorationStep> restorationStep { get; init; }
            /// <summary>
            /// The last failure reported through ErrorOccurred; a completed analysis clears it.
            /// </summary>
            public FSharpValueOption<Exception> error { get; init; }
            /// <summary>
            /// Set by Exit so that FlushLogsCompleted goes on to ShutDown instead of stopping.
            /// </summary>
            public bool exiting { get; init; }
            public bool shutDown { get; init; }

            // Analysis parameters.
            public Engine.BackwardPassTarget backwardPassTarget { get; init; } = Engine.BackwardPassTarget.ProjectFinish;
            /// <summary>
            /// The activity chosen as backward-pass target, kept beside backwardPassTarget so a
            /// cancelled target change can restore both; it is cleared when a new dataset is
            /// analysed.
            /// </summary>
            public FSharpValueOption<ElementHandle> targetActivity { get; init; }
            /// <summary>
            /// Threshold in days of the analysis being shown, where 0 names no threshold in the
            /// report. It changes when a near-critical re-analysis completes, or at once when there
            /// is no analysis to re-run.
            /// </summary>
            public double nearCriticalDays { get; init; }
            /// <summary>
            /// The value in the near-critical editor while it is open. StartNearCriticalEdit seeds
            /// it with nearCriticalDays and EditNearCritical replaces it; Submit, Cancel and Clear
            /// each remove it.
            /// </summary>
            public FSharpValueOption<double> nearCriticalEdit { get; init; }
            /// <summary>The threshold a near-critical re-analysis runs with; it becomes nearCriticalDays when that completes.</summary>
            public double nearCriticalPending { get; init; }

            // Screens.
            public Screen screen { get; init; } = Screen.Timeline;
            public PaneStates paneStates { get; init; }
            /// <summary>
            /// Stored as sent by SelectTimelineNode; update never reads it.
            /// </summary>
            public FSharpValueOption<SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> timelineNode { get; init; }
            public FSharpValueOption<SelectActivityArgs> selectedActivity { get; init; }
            public FSharpValueOption<FindActivityArgs> findArgs { get; init; }
            /// <summary>
            /// Set together with openSearchAutomatically by SetIsFindActive.
            /// </summary>
            public bool isFindActive { get; init; }
            public bool openSearchAutomatically { get; init; }
            /// <summary>
            /// Set by FindActivity to its match, or cleared when nothing matches.
            /// </summary>
            public FSharpValueOption<ElementHandle> activityToFind { get; init; }
            /// <summary>
            /// Set along with the Report screen by GoToReportSection.
            /// </summary>
            public int reportSection { get; init; }
            public CurCumChartSeriesMode curCumSeriesMode { get; init; }
            public CurCumChartXAxisMode curCumXAxisMode { get; init; }
            public LabelsMode labelsMode { get; init; } = LabelsMode.ActivityIds;
            public ColorsMode colorsMode { get; init; } = ColorsMode.Criticality;
            public bool isLegendPaneExpanded { get; init; } = true;
            public TimelinePartitionScheme partitionScheme { get; init; } = TimelinePartitionScheme.ByPeriod;
            public bool showDelayAnnotations { get; init; } = true;
            /// <summary>
            /// Expanded state per node key. SetNodeExpansion adds or overwrites one key, and keys
            /// never set are absent rather than false.
            /// </summary>
            public FSharpMap<int, bool> nodeExpansion { get; init; } = MapModule.Empty<int, bool>();
            /// <summary>
            /// Starts with one entry per index of the range, each sorting by Code and then
            /// FloatBefore, both ascending; the revision sort messages replace entries through
            /// TimelineModule.
            /// </summary>
            public RevisionSortKeys revisionSortKeys { get; init; } = new RevisionSortKeys(Enumerable.Range(0, 18)
                .Select(_ => new[] { (RevisionKey.Code, RevisionKeyDirection.Ascending), (RevisionKey.FloatBefore, RevisionKeyDirection.Ascending) })
                .ToArray());

            // Network.
            public FSharpValueOption<(NodeClickType, int)> selectedNetworkNode { get; init; }
            /// <summary>
            /// Activity the Network screen is asked to show, set together with that screen by
            /// GoToNetworkActivity.
            /// </summary>
            public FSharpValueOption<int> networkActivity { get; init; }
            /// <summary>
            /// annotationPage indexes this array; it is reset to 0 when pages are replaced, and the
            /// page-navigation messages keep it between 0 and the last index.
            /// </summary>
            public AnnotationPage[] annotationPages { get; init; } = new AnnotationPage[0];
            public int annotationPage { get; init; }

            // Gantt.
            public Gantt.FilterGroupSortOptions ganttOptions { get; init; } = new Gantt.FilterGroupSortOptions(
                ActivitySortField.Activity_ID, true, true, false, false, new ReadOnlyHashSet<Gantt.BuiltInActivityFilter>(new Gantt.BuiltInActivityFilter[0]));
            /// <summary>
            /// Index into the Gantt's shown lines, not an activity index. The move messages clamp
            /// it to those lines, and GoToGanttActivity clears it when the activity is not among
            /// them.
            /// </summary>
            public FSharpValueOption<int> ganttSelectedRow { get; init; }
            public SelectedActivityDetailsSubView ganttSubView { get; init; }
            public bool ganttLocked { get; init; }
            public bool ganttShowExceptionLines { get; init; }
            /// <summary>
            /// When true the Gantt's groups are folded; GoToGanttActivity with an activity unfolds
            /// them so that activity's row exists.
            /// </summary>
            public bool ganttCollapsed { get; init; }
            public GanttColumn[] ganttColumns { get; init; } = new GanttColumn[0];
            /// <summary>
            /// Activity to bring into view and how to focus it, as last requested by
            /// GoToGanttActivity.
            /// </summary>
            public FSharpValueOption<(FSharpValueOption<int>, ActivityFocusBehavior)> ganttActivity { get; init; }

            // Exports.
            public FSharpValueOption<ExportState<Report.Core.ExportError>> reportExport { get; init; }
            /// <summary>
            /// Present while the matching export panel is open, whether idle, running or finished.
            /// Closing sets it back to none, which turns any late completion into a no-op in
            /// endExport.
            /// </summary>
            public FSharpValueOption<ExportState<Gantt.ExportError>> ganttExport { get; init; }
        }

        /// <summary>
        /// Starts with every setting at its initializer default, no dataset dialog and no analysis,
        /// and issues no command.
        /// </summary>
        public static Tuple<Model, Cmd> init(Types.ApplicationContext appCtx)
        {
            return Tuple.Create(new Model { appCtx = appCtx }, Cmd.Empty);
        }

        /// <summary>
        /// Pairs a model with its command; a null cmd, the default, becomes the empty command, so
        /// callers that change only state can omit it.
        /// </summary>
        static Tuple<Model, Cmd> result(Model model, Cmd cmd = null)
        {
            return Tuple.Create(model, cmd ?? Cmd.Empty);
        }

        /// <summary>
        /// Wraps a message as a command that dispatches it straight back into update, used to chain
        /// steps such as the exit sequence.
        /// </summary>
        static Cmd ofMsg(Msg msg)
        {
            return Elmish.Cmd.OfFunc.result<Msg>(msg);
        }

        /// <summary>
        /// Runs work in the background; its message, or ErrorOccurred if it throws, comes back to update.
        /// Cancelled work ends quietly: its OperationCanceledException arrives wrapped in the task's AggregateException.
        /// </summary>
        static Cmd ofTask(Func<Msg> work)
        {
            // The null second argument is the unit input the work function ignores. Only one level
            // of AggregateException is unwrapped for the cancellation test. Any other exception
            // becomes ErrorOccurred carrying the exception as received, still wrapped if it came
            // as an AggregateException.
            return Elmish.Cmd.OfAsync.either<Unit, Msg, Msg>(
                FSharpFunc<Unit, FSharpAsync<Msg>>.FromConverter(_ => FSharpAsync.AwaitTask(Task.Run(work))),
                null,
                FSharpFunc<Msg, Msg>.FromConverter(msg => msg),
                FSharpFunc<Exception, Msg>.FromConverter(ex => (ex is AggregateException aggregate ? aggregate.InnerException : ex) is OperationCanceledException
                    ? Msg.NoOp : Msg.NewErrorOccurred(ex)));
        }

        /// <summary>
        /// The engine's target and the near-critical threshold in working minutes of float: a day
        /// is the hours per day of the latest snapshot's default calendar, as the report counts float days.
        /// </summary>
        static Simulation.SimulationParameters parameters(Model model, DelayCalculation.LoadedDataset loaded)
        {
            // The last element of the loaded schedules is taken as the latest snapshot. Its
            // project's DefaultCalendarId must match one of its calendars, or First throws.
            var latest = loaded.xers.rawArrayUnsafe[^1];
            var hoursPerDay = latest.Calendars.rawArrayUnsafe.First(c => c.Id == latest.Project.DefaultCalendarId).ConversionFactors.HoursPerDay;
            // Days become minutes of float. For example, 0.5 days with an 8-hour calendar gives
            // 0.5 × 8 × 60 = 240, rounded to the nearest int; 0 days gives 0.
            return new Simulation.SimulationParameters(new Engine.Settings(model.backwardPassTarget), (int)Math.Round(model.nearCriticalDays * hoursPerDay * 60));
        }

        /// <summary>
        /// Analyses a loaded dataset: its structure, its periods and their simulation with the
        /// model's target and near-critical threshold.
        /// </summary>
        static Analysis analyse(Guid datasetId, string name, DelayCalculation.PartitionedDataset partitioned,
            Simulation.SimulationParameters parameters, CancellationToken ct)
        {
            // Times only the simulation, because structure analysis and partitioning are evaluated
            // as arguments before this method is entered; the elapsed time becomes the status
            // after DatasetInitialized.
            var watch = Stopwatch.StartNew();
            // The progress callback is a no-op, so no progress reaches the model.
            var cache = Simulation.simulateDataset(ct, FuncConvert.FromAction<double>(_ => { }), parameters, partitioned);
            // A simulation that returns after cancellation is turned into
            // OperationCanceledException here, which ofTask maps to NoOp, so its result is not
            // delivered as an analysis.
            ct.ThrowIfCancellationRequested();
            return new Analysis(datasetId, name, watch.Elapsed, cache, partitioned);
        }

        static Msg initialized(Analysis analysis)
        {
            return Msg.NewDatasetInitialized(analysis.duration, analysis.datasetId, analysis.name, analysis.cache, analysis.partitioned);
        }

        /// <summary>
        /// Starts the analysis of the set the dataset dialog loaded, to its project finish (a target
        /// activity belongs to the set it was chosen in); the previous title comes back if it is cancelled.
        /// </summary>
        static Tuple<Model, Cmd> startAnalysis(Model model, DatasetManagement.StoredDataset stored, string name, DelayCalculation.LoadedDataset loaded)
        {
            // Any run in progress is signalled first, so if it reaches analyse's cancellation
            // check after this it ends as NoOp.
            cancel(model.processing);
            // The target goes back to project finish and the chosen activity is cleared before
            // parameters are computed, so the new set is simulated against its own finish.
            model = model with { backwardPassTarget = Engine.BackwardPassTarget.ProjectFinish, targetActivity = default };
            var cts = new CancellationTokenSource();
            // Parameters are computed here, on the update path, from the model as just reset; the
            // background task only captures them.
            var parameters = Program.parameters(model, loaded);
            // The dialog closes at once and the title switches to the set's name, with the old
            // title saved as the restoration step. Structure analysis and partitioning run inside
            // the task before the simulation.
            return result(
                model with
                {
                    datasetDialog = FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone,
                    processing = some(cts),
                    restorationStep = some(RestorationStep.NewRestorePrevTitle(model.title)),
                    title = name,
                    status = "Analysing " + name + "...",
                },
                ofTask(() => initialized(analyse(stored.id, name,
                    DelayCalculation.partition(DelayCalculation.analyzeStructure(loaded)), parameters, cts.Token))));
        }

        /// <summary>
        /// Re-runs the simulation of the analysed dataset with the model's parameters; the new
        /// analysis arrives as DatasetInitialized followed by the given completion message.
        /// </summary>
        static Tuple<Model, Cmd> reanalyse(Model model, RestorationStep restorationStep, Func<DelayCalculation.PartitionedDataset, Msg> completed)
        {
            // With nothing analysed there is nothing to re-run, so the model is returned as given,
            // including any parameter changes the caller already made to it.
            if (model.analysis.IsNone)
            {
                return result(model);
            }
            // Signals any run in progress, so an older run stops at its next cancellation check.
            cancel(model.processing);
            var cts = new CancellationTokenSource();
            var analysis = model.analysis.Value;
            // Parameters come from the model the caller passed, which already carries the new
            // target or threshold, and from the calendar of the dataset already loaded.
            var parameters = Program.parameters(model, analysis.partitioned.analyzed.loaded);
            return result(
                model with
                {
                    processing = some(cts),
                    restorationStep = some(restorationStep),
                    status = "Re-analysing " + analysis.name + "...",
                },
                ofTask(() =>
                {
                    // The existing partition is reused, so only the simulation runs again.
                    var next = analyse(analysis.datasetId, analysis.name, analysis.partitioned, parameters, cts.Token);
                    // Order matters. DatasetInitialized first installs the new analysis and clears
                    // processing and the restoration step. The completion message then overwrites
                    // the status and, after a threshold change, applies the pending days.
                    return Msg.NewCompoundMsg(new[] { initialized(next), completed(next.partitioned) });
                }));
        }

        /// <summary>
        /// Re-analyses with a near-critical threshold of days; the model keeps the threshold of the
        /// analysis it shows until that re-analysis completes (with no analysis, the days are taken at once).
        /// </summary>
        static Tuple<Model, Cmd> reanalyseNearCritical(Model model, double days)
        {
            // The copy passed to reanalyse has the new days, so parameters use them, and it closes
            // the editor. Example: with a shown threshold of 1 and 2.5 submitted, the simulation
            // runs with 2.5 and pending becomes 2.5. nearCriticalDays is then reset to 1 below.
            var (next, cmd) = reanalyse(model with { nearCriticalDays = days, nearCriticalEdit = default, nearCriticalPending = days },
                RestorationStep.NoRestoration, Msg.NewReanalysisCompletedAfterNearCriticalEdit);
            // When reanalyse found an analysis, the shown threshold stays the old one until
            // ReanalysisCompletedAfterNearCriticalEdit copies nearCriticalPending in. A cancelled
            // run uses NoRestoration and so leaves the old days in place.
            return result(next.analysis.IsSome ? next with { nearCriticalDays = model.nearCriticalDays } : next, cmd);
        }

        /// <summary>Hands a message to the dataset dialog, or takes its external message for the application.</summary>
        static Tuple<Model, Cmd> updateDatasetDialog(DatasetManagement.Msg msg, Model model)
        {
            // External messages are handled even when the dialog is already closed.
            if (msg is DatasetManagement.Msg.External external)
            {
                switch (external.Item)
                {
                    case DatasetManagement.ExternalMsg.DatasetLoaded loaded:
                        // Item1 is the stored set, Item2 its name and Item3 the loaded data;
                        // startAnalysis also closes the dialog.
                        return startAnalysis(model, loaded.Item1, loaded.Item2, loaded.Item3);
                    case DatasetManagement.ExternalMsg.ErrorOccurred error:
                        // The error is re-dispatched as the application's ErrorOccurred, and the
                        // dialog stays open.
                        return result(model, ofMsg(Msg.NewErrorOccurred(error.Item)));
                    default:
                        // Any other external message closes the dialog.
                        return result(model with { datasetDialog = FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone });
                }
            }
            // Internal dialog messages that arrive after the dialog closed, such as late command
            // results, are dropped.
            if (model.datasetDialog.IsNone)
            {
                return result(model);
            }
            var (dialog, cmd) = DatasetManagement.update(model.appCtx, msg, model.datasetDialog.Value);
            // The dialog's commands are wrapped in Msg.DatasetManagement, so their results come
            // back through this method.
            return result(
                model with { datasetDialog = some(dialog) },
                Elmish.Cmd.map(FSharpFunc<DatasetManagement.Msg, Msg>.FromConverter(Msg.NewDatasetManagement), cmd));
        }

        /// <summary>
        /// Copies the options with only the named arguments replaced; an argument left null keeps
        /// the old field value.
        /// </summary>
        static Gantt.FilterGroupSortOptions withGanttOptions(Gantt.FilterGroupSortOptions o, ActivitySortField sortField = null, bool? sortAscending = null,
            bool? groupByWbs = null, bool? enableFiltering = null, bool? mustMatchAllFilters = null, ReadOnlyHashSet<Gantt.BuiltInActivityFilter> activeFilters = null)
        {
            return new Gantt.FilterGroupSortOptions(sortField ?? o.sortField, sortAscending ?? o.sortAscending, groupByWbs ?? o.groupByWbs,
                enableFiltering ?? o.enableFiltering, mustMatchAllFilters ?? o.mustMatchAllFilters, activeFilters ?? o.activeFilters);
        }

        static ReadOnlyHashSet<Gantt.BuiltInActivityFilter> withFilter(ReadOnlyHashSet<Gantt.BuiltInActivityFilter> filters, Gantt.BuiltInActivityFilter filter, bool isActive)
        {
            // Removing every equal filter first means the set never holds one filter twice.
            // Activating adds it once, deactivating removes it, and repeating either changes
            // nothing.
            var others = filters.Where(f => !f.Equals(filter));
            return new ReadOnlyHashSet<Gantt.BuiltInActivityFilter>(isActive ? others.Append(filter) : others);
        }

        /// <summary>
        /// Only signals cancellation; running work notices it at its own checks, and the source
        /// stays in the model until replaced.
        /// </summary>
        static void cancel(FSharpValueOption<CancellationTokenSource> cts)
        {
            if (cts.IsSome)
            {
                cts.Value.Cancel();
            }
        }

        /// <summary>
        /// Signals a running export; an idle or finished panel, or none at all, is left as it is.
        /// </summary>
        static void cancel<TError>(FSharpValueOption<ExportState<TError>> export)
        {
            if (export.IsSome)
            {
                cancel(export.Value.running);
            }
        }

        static FSharpValueOption<T> some<T>(T value)
        {
            return FSharpValueOption<T>.NewValueSome(value);
        }

        /// <summary>
        /// Starts an export in the background; its outcome comes back through completed, Cancelled if cancelled first,
        /// and an export that throws ends with the error failed makes of the exception.
        /// </summary>
        static Tuple<FSharpValueOption<ExportState<TError>>, Cmd> startExport<TError>(FSharpValueOption<ExportState<TError>> export,
            Func<string, CancellationToken, FSharpValueOption<TError>> run, Func<Exception, TError> failed, Func<Types.Cancellable<FSharpValueOption<TError>>, Msg> completed)
        {
            // No panel means nothing to export, and a running export is not started twice, so
            // repeated Export requests while one runs do nothing.
            if (export.IsNone || export.Value.running.IsSome)
            {
                return Tuple.Create(export, Cmd.Empty);
            }
            var cts = new CancellationTokenSource();
            // The folder is read once here; changing the panel's path while the export runs does
            // not redirect it.
            var folder = export.Value.folder;
            var cmd = ofTask(() =>
            {
                FSharpValueOption<TError> error;
                try
                {
                    // run is the exporter: it returns its own failures as an error value and
                    // returns no error when it stops early on cancellation.
                    error = run(folder, cts.Token);
                }
                catch (Exception ex)
                {
                    // An exception from run becomes a failed export through failed, so the task
                    // itself does not throw and export failures never raise ErrorOccurred.
                    error = some(failed(ex));
                }
                // Cancellation requested at any time before this check wins: even an export that
                // completed or failed is reported as Cancelled.
                return completed(cts.IsCancellationRequested
                    ? Types.Cancellable<FSharpValueOption<TError>>.Cancelled
                    : Types.Cancellable<FSharpValueOption<TError>>.NewCompleted(error));
            });
            // The previous outcome is cleared so the panel shows the export as running rather than
            // showing the last result.
            return Tuple.Create(some(export.Value with { running = some(cts), outcome = default }), cmd);
        }

        static FSharpValueOption<ExportState<TError>> endExport<TError>(FSharpValueOption<ExportState<TError>> export, Types.Cancellable<FSharpValueOption<TError>> outcome)
        {
            // A completion for a panel that was closed meanwhile is dropped, because closing set
            // the export to none.
            return export.IsNone ? export : some(export.Value with { running = default, outcome = some(outcome) });
        }

        /// <summary>The set's name as a file name: a set named after a folder or file has its path as name.</summary>
        static string fileName(Analysis analysis)
        {
            // Trailing separators are trimmed first so a folder path yields its last folder:
            // "Data/Site A/" gives "Site A".
            var name = Path.GetFileName(analysis.name.TrimEnd('/', '\\'));
            // Every character not allowed in file names becomes an underscore.
            name = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            // A name that ends up empty falls back to "Dataset".
            return name == "" ? "Dataset" : name;
        }

        static string exportFolder(Model model, string what)
        {
            var name = model.analysis.IsSome ? fileName(model.analysis.Value) : "Dataset";
            // The default folder sits in the user's Documents and is named from the set and the
            // kind of export: a set "Site A" gives "Site A Report" or "Site A Schedules".
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name + " " + what);
        }

        /// <summary>
        /// Writes each analysed snapshot into the folder as its own .xer file, named after the .xer
        /// file it was loaded from: snapshots of one project share their ids, so one file cannot hold them.
        /// </summary>
        static FSharpValueOption<Gantt.ExportError> exportGantt(Model model, Analysis analysis, string folder, CancellationToken ct)
        {
            try
            {
                // Creating a folder that already exists is not an error; only a failure to create
                // it maps to CouldNotCreateDirectory.
                Directory.CreateDirectory(folder);
            }
            catch (Exception)
            {
                return some(Gantt.ExportError.CouldNotCreateDirectory);
            }
            // Read from the stored set's file index on each export; a missing set or index yields
            // no sources, and then each snapshot is named after the dataset.
            var sources = sourceFiles(model.appCtx.db, analysis.datasetId);
            // Case-insensitive, so names that differ only in case are made unique as well.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var schedule in analysis.partitioned.analyzed.loaded.xers.rawArrayUnsafe)
            {
                // Cancellation stops before the next file with no error value, and startExport
                // then reports the export as Cancelled; files already written stay.
                if (ct.IsCancellationRequested)
                {
                    return default;
                }
                // A snapshot is matched to its source by project id, compared as text, and by data
                // date, and the first match wins.
                var source = sources.FirstOrDefault(s => s.projectId == schedule.Project.Id.ToString() && s.dataDate == schedule.Project.DataDate).path;
                var name = source == null ? fileName(analysis) : Path.GetFileNameWithoutExtension(source);
                var unique = name;
                // Repeats get a counter starting at 2: three snapshots from "Update.xer" are
                // written as "Update.xer", "Update (2).xer" and "Update (3).xer".
                for (var n = 2; !names.Add(unique); n++)
                {
                    unique = $"{name} ({n})";
                }
                // Each file holds exactly one schedule, written in UTF-8.
                var written = Primavera.XerOutput.writeSchedules(Path.Combine(folder, unique + ".xer"), System.Text.Encoding.UTF8, new[] { schedule });
                if (written.IsError)
                {
                    // The first write failure ends the export, and later snapshots are not
                    // written.
                    return some(Gantt.ExportError.NewScheduleExportFailed(written.ErrorValue));
                }
            }
            return default;
        }

        /// <summary>The .xer files of the stored set with the snapshots (project id, data date) the set read from each.</summary>
        static (string path, string projectId, DateTime? dataDate)[] sourceFiles(string db, Guid datasetId)
        {
            // With no stored set of this id the path is empty, which File.Exists rejects, so the
            // result is empty.
            var stored = DatasetManagement.Persistence.listStoredDatasets(db).FirstOrDefault(set => set.id == datasetId);
            var path = stored == null ? "" : Path.Combine(stored.folder, "files");
            // The index is the JSON file named "files" in the set's folder. A parse failure
            // throws, and during an export that reaches startExport's catch.
            var index = File.Exists(path) ? Newtonsoft.Json.JsonConvert.DeserializeObject<DatasetManagement.Persistence.SerializedDataset>(File.ReadAllText(path)) : null;
            // An index with missing data gives no sources. Nested files keep their first and third
            // items, and both lists are flattened to one row per snapshot, so a file holding two
            // snapshots gives two rows with the same path.
            return index == null || index.IsMissingData ? new (string, string, DateTime?)[0]
                : index.rootXerFiles.Concat(index.nestedXerFiles.Select(file => (file.Item1, file.Item3)))
                    .SelectMany(file => file.Item2.Select(snapshot => (file.Item1, snapshot.projectId, snapshot.dataDate))).ToArray();
        }

        /// <summary>
        /// Writes the report's workbooks into the folder, which is created first; the target
        /// activity and the near-critical threshold are named in the report as the model has them.
        /// </summary>
        static FSharpValueOption<Report.Core.ExportError> exportReport(Model model, Analysis analysis, string folder, CancellationToken ct)
        {
            try
            {
                // As in the schedule export, an existing folder is fine.
                Directory.CreateDirectory(folder);
            }
            catch (Exception)
            {
                return some(Report.Core.ExportError.NewCouldNotCreateDirectory(folder));
            }
            var codes = analysis.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe;
            // A target activity is named by its code from the unified schedule, looked up by the
            // index the backward-pass target carries; a project-finish target names none.
            var target = model.backwardPassTarget is Engine.BackwardPassTarget.Activity activity ? some(codes[activity.Item]) : default;
            // Uses the threshold of the analysis being shown, not a pending edit, and 0 names
            // none. A value of 2.5 is written as "2.5 days", formatted by the current culture.
            var threshold = model.nearCriticalDays > 0 ? some(model.nearCriticalDays + " days") : default;
            var outcome = writeReport(analysis, folder, target, threshold, ct);
            // Only an outcome with tag 1 passes its error value on. Any other outcome returns no
            // error, and startExport's own cancellation check decides whether the export counts as
            // cancelled.
            return outcome.Tag == 1 ? outcome.Item : default;
        }

        /// <summary>The report export proper; it takes WPF's dispatcher and DPI, so it runs only on Windows.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static Types.Cancellable<FSharpValueOption<Report.Core.ExportError>> writeReport(Analysis analysis, string folder, FSharpValueOption<string> target,
            FSharpValueOption<string> threshold, CancellationToken ct)
        {
            // Runs on the export's background task and takes the dispatcher of the current WPF
            // application. Progress is ignored and existing files are overwritten. NoInlining
            // keeps this body, with its WPF references, a separate method from exportReport.
            return Report.Export.Main.exportReport(System.Windows.Application.Current.Dispatcher, FuncConvert.FromAction<int>(_ => { }), analysis.partitioned,
                analysis.cache, new System.Windows.DpiScale(1, 1), folder, false, Report.ExportMode.Overwrite, target, threshold, 10, null, null, null, ct);
        }

        /// <summary>
        /// Payload cases are matched by type in the first switch, and cases without payload by tag
        /// in the second. Some messages recurse into update: CompoundMsg, ErrorOccurred during a
        /// run, SelectActivity on the Gantt, FindActivity and GoToGanttActivity chains. All but
        /// ErrorOccurred return the inner command through the outer result.
        /// </summary>
        public static Tuple<Model, Cmd> update(Msg msg, Model model)
        {
            switch (msg)
            {
                case Msg.DatasetManagement dataset:
                    return updateDatasetDialog(dataset.item, model);
                case Msg.DatasetInitialized initialized:
                    // The message's items are in a different order from the record: item1
                    // duration, item2 id, item3 name, item4 cache, item5 partitioned. A completed
                    // run clears processing, the restoration step and any earlier error; 12.34
                    // seconds shows as "Analysed in 12.3 s".
                    return result(model with
                    {
                        analysis = some(new Analysis(initialized.item2, initialized.item3, initialized.item1, initialized.item4, initialized.item5)),
                        processing = default,
                        restorationStep = default,
                        error = default,
                        title = initialized.item3,
                        status = $"Analysed in {initialized.item1.TotalSeconds:0.0} s",
                    });
                case Msg.CancelDatasetProcessing cancelProcessing:
                {
                    // Signals the run, then returns the model to idle; the restoration step sent
                    // with the message, not the one in the model, decides what comes back.
                    cancel(model.processing);
                    var cancelled = model with { processing = default, restorationStep = default, status = "Cancelled" };
                    switch (cancelProcessing.item)
                    {
                        case RestorationStep.RestorePrevTitle title:
                            return result(cancelled with { title = title.item });
                        case RestorationStep.RestoreBackwardPassTarget target:
                            // Both the earlier target and its activity are put back, so the views
                            // and the next re-analysis use the old target again.
                            return result(cancelled with { backwardPassTarget = target.item1, targetActivity = some(target.item2) });
                        default:
                            return result(cancelled);
                    }
                }
                case Msg.SetTargetActivityView target:
                {
                    // The current target and activity are captured before they change, so a cancel
                    // or failure can restore them.
                    var restore = RestorationStep.NewRestoreBackwardPassTarget(model.backwardPassTarget, model.targetActivity.IsSome ? model.targetActivity.Value : default);
                    // The model passed on carries the new target, so the simulation runs to that
                    // activity's id.
                    return reanalyse(
                        model with { backwardPassTarget = Engine.BackwardPassTarget.NewActivity(target.item.id), targetActivity = some(target.item) },
                        restore, Msg.NewReanalysisCompletedAfterTargetChanged);
                }
                case Msg.EditNearCritical edit:
                    // Only the editor's value changes; nothing is re-analysed until Submit.
                    return result(model with { nearCriticalEdit = some(edit.item) });
                case Msg.ReanalysisCompletedAfterTargetChanged:
                    return result(model with { status = "Re-analysed" });
                case Msg.ReanalysisCompletedAfterNearCriticalEdit:
                    // Applies the threshold the finished run used, completing the deferred change
                    // from reanalyseNearCritical.
                    return result(model with { status = "Re-analysed", nearCriticalDays = model.nearCriticalPending });
                case Msg.ChangeRevisionSortKey key:
                    return result(model with { revisionSortKeys = TimelineModule.updateRevisionKey(key.item1, key._keyNumber, key.item3, model.revisionSortKeys) });
                case Msg.ChangeRevisionSortKeyDirection direction:
                    return result(model with
                    {
                        revisionSortKeys = TimelineModule.updateRevisionKeyDirection(direction.item1, direction._keyNumber, direction.item3, model.revisionSortKeys)
                    });
                case Msg.SetGanttSortField sort:
                    // Each Gantt option message replaces one field of the options and keeps the
                    // rest.
                    return result(model with { ganttOptions = withGanttOptions(model.ganttOptions, sortField: sort.item) });
                case Msg.SetGanttSortFieldIsAscending ascending:
                    return result(model with { ganttOptions = withGanttOptions(model.ganttOptions, sortAscending: ascending.item) });
                case Msg.SetGanttIsGroupedByWbs grouped:
                    return result(model with { ganttOptions = withGanttOptions(model.ganttOptions, groupByWbs: grouped.item) });
                case Msg.SetGanttIsFilteringEnabled filtering:
                    return result(model with { ganttOptions = withGanttOptions(model.ganttOptions, enableFiltering: filtering.item) });
                case Msg.SetGanttMustAllFiltersMatch all:
                    return result(model with { ganttOptions = withGanttOptions(model.ganttOptions, mustMatchAllFilters: all.item) });
                case Msg.SetGanttFilterIsActive filter:
                    return result(model with
                    {
                        ganttOptions = withGanttOptions(model.ganttOptions, activeFilters: withFilter(model.ganttOptions.activeFilters, filter.item1, filter.item2))
                    });
                case Msg.OnReportExportComplete report:
                    // Records the outcome and clears running, so the panel can start another
                    // export.
                    return result(model with { reportExport = endExport(model.reportExport, report.item) });
                case Msg.OnGanttExportComplete gantt:
                    return result(model with { ganttExport = endExport(model.ganttExport, gantt.item) });
                case Msg.ErrorOccurred error:
                    // An analysis that fails ends its processing and gives back what its restoration step holds.
                    if (model.processing.IsSome)
                    {
                        // The nested call's command is discarded and only its model is kept; an
                        // error with no run in progress is only recorded.
                        model = update(Msg.NewCancelDatasetProcessing(model.restorationStep.IsSome ? model.restorationStep.Value : RestorationStep.NoRestoration), model).Item1;
                    }
                    // A null exception still gives the status "Error".
                    return result(model with { error = some(error.item), status = error.item?.Message ?? "Error" });
                case Msg.CompoundMsg compound:
                {
                    // Messages are applied in order, each to the model the previous one produced,
                    // and their commands run together as one batch; for a re-analysis this makes
                    // DatasetInitialized land before the completion message.
                    var cmds = new List<Cmd>();
                    foreach (var each in compound.item)
                    {
                        var (next, cmd) = update(each, model);
                        model = next;
                        cmds.Add(cmd);
                    }
                    return result(model, Elmish.Cmd.batch<List<Cmd>, Msg>(cmds));
                }
                // View settings: each is stored for the view to show.
                case Msg.SelectTimelineNode node:
                    return result(model with { timelineNode = node.item });
                case Msg.SelectActivity select:
                {
                    // On the Gantt, the activity's row is selected.
                    var selected = model with { selectedActivity = some(select.item) };
                    // Comparing tags tests which screen case is active; on other screens only the
                    // selection is stored.
                    return model.screen.Tag == Screen.Gantt.Tag
                        ? update(Msg.NewGoToGanttActivity(some(select.item.activityId), select.item.focusBehavior), selected)
                        : result(selected);
                }
                case Msg.FindActivity find:
                {
                    // The first activity whose id or name holds the text is the one to find; its row is selected and shown.
                    var found = Gantt.findActivity(model, find.item.text);
                    var finding = model with { findArgs = some(find.item) };
                    // No match clears the activity to find. A match is marked with true and
                    // brought up on the Gantt, which GoToGanttActivity switches to.
                    return found < 0
                        ? update(Msg.NewSetActivityToFind(default, false), finding)
                        : update(Msg.NewCompoundMsg(new[]
                        {
                            Msg.NewSetActivityToFind(some(new ElementHandle(found)), true), Msg.NewGoToGanttActivity(some(found), ActivityFocusBehavior.ScrollIntoView),
                        }), finding);
                }
                case Msg.SelectScreen screen:
                    return result(model with { screen = screen.item });
                case Msg.GoToReportSection section:
                    return result(model with { screen = Screen.Report, reportSection = section._sectionId });
                case Msg.SetOverallCurCumChartSeriesMode series:
                    return result(model with { curCumSeriesMode = series.item });
                case Msg.SetOverallCurCumChartXAxisMode xAxis:
                    return result(model with { curCumXAxisMode = xAxis.item });
                case Msg.GanttSelectRow row:
                    return result(model with { ganttSelectedRow = row.item });
                case Msg.GanttChangeSelectedActivitySubView subView:
                    return result(model with { ganttSubView = subView.item });
                case Msg.SetGanttLock locked:
                    return result(model with { ganttLocked = locked.item });
                case Msg.SetGanttShowExceptionLines lines:
                    return result(model with { ganttShowExceptionLines = lines.item });
                case Msg.SetLabelsMode labels:
                    return result(model with { labelsMode = labels.item });
                case Msg.SetColorsMode colors:
                    return result(model with { colorsMode = colors.item });
                case Msg.SetIsLegendPaneExpanded legend:
                    return result(model with { isLegendPaneExpanded = legend.item });
                case Msg.SetPartitionScheme scheme:
                    return result(model with { partitionScheme = scheme.item });
                case Msg.SetShowDelayAnnotations annotations:
                    return result(model with { showDelayAnnotations = annotations.item });
                case Msg.SetNodeExpansion expansion:
                    // Add replaces the key's earlier value, so the last message for a node wins.
                    return result(model with { nodeExpansion = model.nodeExpansion.Add(expansion.item1, expansion.item2) });
                case Msg.SetIsFindActive find:
                    return result(model with { isFindActive = find._isActive, openSearchAutomatically = find._openSearchAutomatically });
                case Msg.SetActivityToFind find:
                    return result(model with { activityToFind = find.item1 });
                case Msg.UpdatePanes panes:
                    return result(model with { paneStates = panes.item1 });
                case Msg.UpdateGanttColumns columns:
                    return result(model with { ganttColumns = columns.item });
                case Msg.SelectNetworkNode node:
                    return result(model with { selectedNetworkNode = some((node.item1, node.item2)) });
                case Msg.SetAnnotationPages pages:
                    // New pages start at the first one.
                    return result(model with { annotationPages = pages.item, annotationPage = 0 });
                case Msg.GoToNetworkActivity network:
                    return result(model with { screen = Screen.Network, networkActivity = network.item });
                case Msg.GoToGanttActivity gantt:
                {
                    // item1 is an activity, not a row: the row selected is the activity's, its group unfolded so that it shows.
                    var shown = model with { screen = Screen.Gantt, ganttActivity = some((gantt.item1, gantt._focusBehavior)), ganttCollapsed = model.ganttCollapsed && gantt.item1.IsNone };
                    // The search runs over the lines of shown rather than model, so the unfolded
                    // layout is used; FindIndex gives -1 when the activity is not among them, and
                    // the selection is then cleared.
                    var row = gantt.item1.IsSome ? System.Array.FindIndex(Gantt.shownLines(shown), line => line.activityId == gantt.item1.Value) : -1;
                    return result(shown with { ganttSelectedRow = row >= 0 ? some(row) : default });
                }
            }

            // Each tag number here is paired with the case named beside it, so the numbers must
            // stay in step with the order of Msg's cases.
            switch (msg.Tag)
            {
                case 3: // OpenDataset
                {
                    // Opening again while the dialog is open does nothing, so its state is not
                    // reset.
                    if (model.datasetDialog.IsSome)
                    {
                        return result(model);
                    }
                    var (dialog, cmd) = DatasetManagement.init(model.appCtx);
                    return result(model with { datasetDialog = some(dialog) }, Elmish.Cmd.map(FSharpFunc<DatasetManagement.Msg, Msg>.FromConverter(Msg.NewDatasetManagement), cmd));
                }
                case 14: // LaunchReportExport
                    // Opens the panel idle with the default folder; a panel already present is
                    // replaced.
                    return result(model with { reportExport = some(new ExportState<Report.Core.ExportError>(new ExportVM { ExportPath = exportFolder(model, "Report") }, default, default)) });
                case 15: // ExportReport
                {
                    if (model.analysis.IsNone)
                    {
                        return result(model);
                    }
                    var analysis = model.analysis.Value;
                    // The lambda captures the model as it is now, so the report names the target
                    // and threshold in effect when Export was requested.
                    var (export, cmd) = startExport(model.reportExport, (folder, ct) => exportReport(model, analysis, folder, ct),
                        ex => Report.Core.ExportError.NewUnknown(ex.Message), Msg.NewOnReportExportComplete);
                    return result(model with { reportExport = export }, cmd);
                }
                case 17: // CancelReportExport
                    // Cancel keeps the panel open so the Cancelled outcome can be shown, whereas
                    // Close cancels and removes it.
                    cancel(model.reportExport);
                    return result(model);
                case 18: // CloseReportExport
                    cancel(model.reportExport);
                    return result(model with { reportExport = default });
                case 20: // GanttMoveSelectionDown
                case 21: // GanttMoveSelectionUp
                {
                    // The selection stays within the rows shown.
                    var last = Gantt.shownLines(model).Length - 1;
                    // With no row selected both directions start at row 0. Example: with five
                    // shown lines (last 4), Down from row 4 gives 5, clamped to 4; Up from row 0
                    // gives -1, clamped to 0.
                    var row = model.ganttSelectedRow.IsSome ? model.ganttSelectedRow.Value + (msg.IsGanttMoveSelectionDown ? 1 : -1) : 0;
                    // With no shown lines the selection is left as it was.
                    return last < 0 ? result(model) : result(model with { ganttSelectedRow = some(Math.Clamp(row, 0, last)) });
                }
                case 32: // GanttCollapseAll
                    return result(model with { ganttCollapsed = true });
                case 33: // GanttExpandAll
                    return result(model with { ganttCollapsed = false });
                case 34: // LaunchGanttExport
                    // Opens the schedule export panel idle with its default folder, replacing any
                    // panel already present.
                    return result(model with { ganttExport = some(new ExportState<Gantt.ExportError>(new ExportVM { ExportPath = exportFolder(model, "Schedules") }, default, default)) });
                case 35: // ExportGantt
                {
                    if (model.analysis.IsNone)
                    {
                        return result(model);
                    }
                    var analysis = model.analysis.Value;
                    var (export, cmd) = startExport(model.ganttExport, (folder, ct) => exportGantt(model, analysis, folder, ct),
                        _ => Gantt.ExportError.Unknown, Msg.NewOnGanttExportComplete);
                    return result(model with { ganttExport = export }, cmd);
                }
                case 37: // CancelGanttExport
                    cancel(model.ganttExport);
                    return result(model);
                case 38: // CloseGanttExport
                    cancel(model.ganttExport);
                    return result(model with { ganttExport = default });
                case 48: // StartNearCriticalEdit
                    // The editor opens with the threshold now shown.
                    return result(model with { nearCriticalEdit = some(model.nearCriticalDays) });
                case 50: // CancelNearCriticalEdit
                    return result(model with { nearCriticalEdit = default });
                case 51: // SubmitNearCriticalEdit
                    // Submitting without an open editor does nothing.
                    return model.nearCriticalEdit.IsNone
                        ? result(model)
                        : reanalyseNearCritical(model, model.nearCriticalEdit.Value);
                case 52: // ClearNearCritical
                    // Clearing re-analyses with 0 days, which also leaves the report without a
                    // threshold.
                    return reanalyseNearCritical(model, 0);
                case 59: // PrevAnnotationPage
                    return result(model with { annotationPage = Math.Max(0, model.annotationPage - 1) });
                case 60: // NextAnnotationPage
                    // Stays on the last page: three pages at page 2 gives min(2, 3) = 2, and with
                    // no pages the result is 0.
                    return result(model with { annotationPage = Math.Min(Math.Max(0, model.annotationPages.Length - 1), model.annotationPage + 1) });
                case 65: // FlushLogs: nothing is buffered, so flushing is done at once.
                    return result(model, ofMsg(Msg.FlushLogsCompleted));
                case 66: // FlushLogsCompleted
                    // Only during an exit does the flush continue to ShutDown; a flush requested
                    // at any other time ends here.
                    return model.exiting ? result(model, ofMsg(Msg.ShutDown)) : result(model);
                case 67: // Exit
                    cancel(model.processing);
                    // The running analysis is signalled, then dispatched messages run FlushLogs,
                    // FlushLogsCompleted and ShutDown in turn.
                    return result(model with { exiting = true }, ofMsg(Msg.FlushLogs));
                case 68: // ShutDown: the view closes the window.
                    return result(model with { shutDown = true });
            }
            // CheckLicense, ManageLicense, ChangeReportingSetting, UpdateGanttStructure and NoOp change nothing.
            return result(model);
        }
    }
}
