/*
 * Drives the application's update function the way its message loop would. It loads two-snapshot
 * schedule sets through the dataset dialog, then checks what the model holds after analysis,
 * retargeting, cancellation, errors, exports, sort and filter changes, and message printing. Send
 * feeds update one message at a time, runs the commands each update returns, queues what they
 * dispatch, and answers the dialog's confirmation steps itself. Load builds on Send to open, store
 * and analyse a set. Tests call update directly when they need the state between starting work and
 * its result.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Da.Shared;
using Microsoft.FSharp.Core;
using Primavera.Scheduling;
using Xunit;
using Model = Da.Program.Model;
using Msg = Da.Program.Msg;

namespace Da.Tests
{
    public class ProgramTests
    {
        /// <summary>A .xer file of project 1 on a round-the-clock calendar: A then B, 8 hours each, at a data date hours after 2026-01-05.</summary>
        static string Xer(XerTestFiles files, string name, int dataDateHours, string aFinish)
        {
            // Converts a count of hours after the base midnight into XER date text.
            string H(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");
            // With aFinish empty, A is unstarted with 8 hours remaining. Otherwise A has zero
            // remaining, an actual start at hour 0 and aFinish as its actual finish, so it is
            // complete.
            return files.WriteProject(name, 1, H(dataDateHours), H(0), "Always\t24\t168\t720\t8760\t" + XerTestFiles.EveryDay("00:00|f|00:00"),
                new[] { $"1\tA\tA\tTT_Task\t{(aFinish == "" ? 8 : 0)}\t{(aFinish == "" ? "" : H(0))}\t{aFinish}\t\t", "2\tB\tB\tTT_Task\t8\t\t\t\t" },
                new[] { "1\t2\t1\tPR_FS\t0" });
        }

        /// <summary>
        /// Hands msg to update, runs its commands and hands on what they send, until a message
        /// satisfies until (or, with no until, nothing is left to run). The dataset dialog's
        /// unaligned-activities and RDA steps are answered with Continue.
        /// </summary>
        internal static Model Send(Model model, Msg msg, Func<Msg, bool> until = null)
        {
            // The first message is queued up front. Dispatch adds each message a command sends to
            // the same queue, and those messages may come later from background work, hence the
            // blocking wait below.
            var queue = new BlockingCollection<Msg> { msg };
            var dispatch = FSharpFunc<Msg, Unit>.FromConverter(m => { queue.Add(m); return null; });
            while (true)
            {
                // Waits up to 60 s for the next message, so a command that never posts fails the
                // test instead of hanging it.
                Assert.True(queue.TryTake(out var next, TimeSpan.FromSeconds(60)), "no message");
                var (after, cmd) = Program.update(next, model);
                model = after;
                // The stopping message is applied to the model, but its commands are never run, so
                // any work it would start does not begin.
                if (until != null && until(next))
                {
                    return model;
                }
                foreach (var sub in cmd)
                {
                    sub.Invoke(dispatch);
                }
                // Whenever the dialog holds unaligned activities or an RDA list and is not
                // working, a submit is queued after the update, standing in for pressing Continue.
                var dialog = model.datasetDialog;
                if (dialog.IsSome && dialog.Value.condItemsSource.IsSome && !dialog.Value.condWorking)
                {
                    queue.Add(Msg.NewDatasetManagement(DatasetManagement.Msg.SubmitUnalignedActivities));
                }
                if (dialog.IsSome && dialog.Value.condRdaItemsSource.IsSome && !dialog.Value.condWorking)
                {
                    queue.Add(Msg.NewDatasetManagement(DatasetManagement.Msg.SubmitRdaConversion));
                }
                // Without until, the loop returns once an update gives no commands and the queue
                // is empty. Messages still to come from earlier commands are not waited for.
                if (until == null && cmd.IsEmpty && queue.Count == 0)
                {
                    return model;
                }
            }
        }

        /// <summary>
        /// Opens the dataset dialog, drops two snapshots of a project, and loads them as a stored
        /// set. Listing and creating stored sets goes through a WPF collection view, so here the
        /// set is stored as the dialog stores it and handed to the dialog as opened.
        /// </summary>
        static Model Load(XerTestFiles files) =>
            Load(files, Program.init(new Types.ApplicationContext(Path.Combine(files.Folder, "store"))).Item1,
                Xer(files, "week1.xer", 0, ""), Xer(files, "week2.xer", 24, new DateTime(2026, 1, 5, 12, 0, 0).ToString("yyyy-MM-dd HH:mm")));

        /// <summary>
        /// Takes any starting model and two file paths, so a test can preset settings or load over
        /// an existing analysis.
        /// </summary>
        internal static Model Load(XerTestFiles files, Model model, string first, string second)
        {
            // OpenDataset only opens the dialog, so its command is dropped. The dropped files then
            // go through Send so their confirmation steps are answered.
            model = Program.update(Msg.OpenDataset, model).Item1;
            model = Send(model, Msg.NewDatasetManagement(DatasetManagement.Msg.NewDropFiles(new[] { first, second })));

            var id = Guid.NewGuid();
            // A fresh id on each call keeps repeated loads in one store in separate dataset
            // folders. Both saves are waited on, so the files exist before the dialog loads them.
            var stored = new DatasetManagement.StoredDataset(id, 0, Path.Combine(model.appCtx.db, "dataset_" + id), "weeks", 1, DateTime.Now, DateTime.Now);
            DatasetManagement.Persistence.saveDataset(stored, model.datasetDialog.Value).Wait();
            DatasetManagement.Persistence.saveStoredDataset(stored).Wait();
            // The dialog state is set as if the stored set had been picked: it is the only set
            // listed, and index 0 is opened under its name.
            var opened = model.datasetDialog.Value with { storedDatasets = new[] { stored }, openedDatasetIdx = FSharpOption<int>.Some(0), name = "weeks" };
            model = Send(model, Msg.NewDatasetManagement(DatasetManagement.Msg.NewLoadDialogCompletedOrCanceled(FSharpOption<DatasetManagement.OpenProjectModel>.Some(opened))));
            // Stops at IsDatasetInitialized, so the model returned is the one right after the
            // analysis lands.
            return Send(model, Msg.NewDatasetManagement(DatasetManagement.Msg.LoadDataset), m => m.IsDatasetInitialized);
        }

        [Fact]
        public void LoadingASetInTheDatasetDialogAnalysesItAndItsSchedulesExportAsXer()
        {
            using var files = new XerTestFiles();
            var model = Load(files);

            // After loading, the dialog is closed and no work is running. Two snapshots give one
            // diff and one simulation.
            Assert.True(model.datasetDialog.IsNone && model.processing.IsNone);
            var analysis = model.analysis.Value;
            Assert.Equal(("weeks", 1), (analysis.name, analysis.partitioned.diffs.rawArrayUnsafe.Length));
            Assert.Single(analysis.cache.simulations.rawArrayUnsafe);
            Assert.Equal(analysis.name, model.title);

            model = Send(model, Msg.LaunchGanttExport);
            var folder = Path.Combine(files.Folder, "out");
            // The export folder is written straight into the export state in place of picking one.
            model = Send(model with { ganttExport = FSharpValueOption<Program.ExportState<Gantt.ExportError>>.NewValueSome(model.ganttExport.Value with { folder = folder }) },
                Msg.ExportGantt, m => m.IsOnGanttExportComplete);
            var outcome = model.ganttExport.Value.outcome.Value;
            // Tag 1 with no error inside is a completed, successful export. Each snapshot is
            // written back as a file holding one project.
            Assert.True(outcome.Tag == 1 && outcome.Item.IsNone);
            Assert.Equal(new[] { 1, 1 }, new[] { "week1.xer", "week2.xer" }.Select(f => XerScheduleTests.Parse(Path.Combine(folder, f)).Length));
        }

        [Fact]
        public void TheNearCriticalThresholdCountsDaysOfTheDefaultCalendar()
        {
            // On an 8-hour calendar, A (8h) then B (16h) is the critical path; C (8h) alone has 16h
            // of float: two days, so with a one-day threshold C is not near-critical.
            using var files = new XerTestFiles();
            var calendar = "Day\t8\t40\t172\t2000\t" + XerTestFiles.EveryDay("08:00|f|16:00");
            string snapshot(string name, string dataDate) => files.WriteProject(name, 1, dataDate, "2026-01-05 08:00", calendar,
                new[] { "1\tA\tA\tTT_Task\t8\t\t\t\t", "2\tB\tB\tTT_Task\t16\t\t\t\t", "3\tC\tC\tTT_Task\t8\t\t\t\t" },
                new[] { "1\t2\t1\tPR_FS\t0" });
            // The threshold is set before loading, so the first analysis already uses it.
            var init = Program.init(new Types.ApplicationContext(Path.Combine(files.Folder, "store"))).Item1 with { nearCriticalDays = 1 };
            var model = Load(files, init, snapshot("day1.xer", "2026-01-05 08:00"), snapshot("day2.xer", "2026-01-06 08:00"));

            var analysis = model.analysis.Value;
            // Simulation intervals refer to activities by index, so C's index is found in the
            // unified schedule's codes.
            var c = Array.IndexOf(analysis.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe, "C");
            // Gathers every interval recorded for C in the one simulation. NotEmpty is needed,
            // since All passes on an empty set.
            var intervals = analysis.cache.simulations.rawArrayUnsafe[0].events.rawArrayUnsafe
                .Select(e => e.detail).OfType<Simulation.SimulationEventDetail.Interval>()
                .SelectMany(i => i.Item).Where(a => a.activity == c).ToArray();
            Assert.NotEmpty(intervals);
            Assert.All(intervals, a => Assert.Equal(Simulation.Criticality.NonCritical, a.criticality));
        }

        [Fact]
        public void ANewTargetIsAnalysedAndCancellingItsAnalysisPutsThePreviousTargetBack()
        {
            using var files = new XerTestFiles();
            var model = Load(files);
            var b = Array.IndexOf(model.analysis.Value.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe, "B");

            // Send stops at the first CompoundMsg. By then the reanalysis has finished, as the new
            // target and the replaced analysis show.
            var retargeted = Send(model, Msg.NewSetTargetActivityView(new ElementHandle(b)), m => m.IsCompoundMsg);
            Assert.Equal(Engine.BackwardPassTarget.NewActivity(b), retargeted.backwardPassTarget);
            Assert.True(retargeted.processing.IsNone && retargeted.analysis.Value != model.analysis.Value);

            // Calling update directly returns the model with work started and its command unrun,
            // so the work can be cancelled midway.
            var (started, work) = Program.update(Msg.NewSetTargetActivityView(new ElementHandle(b)), model);
            Assert.True(started.processing.IsSome);
            // Cancelling with the restoration step recorded at the start puts the project-finish
            // target back and flags the running work as cancelled.
            var (cancelled, _) = Program.update(Msg.NewCancelDatasetProcessing(started.restorationStep.Value), started);
            Assert.True(cancelled.processing.IsNone && started.processing.Value.IsCancellationRequested);
            Assert.Equal(Engine.BackwardPassTarget.ProjectFinish, cancelled.backwardPassTarget);

            // The cancelled work ends quietly: the status stays as the cancel left it.
            var ended = Program.update(Run(work), cancelled).Item1;
            Assert.True(ended.error.IsNone && ended.status == "Cancelled");
        }

        /// <summary>Runs a command and returns the first message it sends.</summary>
        static Msg Run(Microsoft.FSharp.Collections.FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmd)
        {
            // Only the first message is returned. The wait of up to 60 s covers commands that post
            // from background work.
            var queue = new BlockingCollection<Msg>();
            foreach (var sub in cmd)
            {
                sub.Invoke(FSharpFunc<Msg, Unit>.FromConverter(m => { queue.Add(m); return null; }));
            }
            Assert.True(queue.TryTake(out var msg, TimeSpan.FromSeconds(60)), "no message");
            return msg;
        }

        [Fact]
        public void AnErrorStaysUntilWorkSucceedsAndFailedWorkEndsWithItsRestoration()
        {
            using var files = new XerTestFiles();
            // The model starts with an error set, so the test can see a successful load clear it.
            var init = Program.init(new Types.ApplicationContext(Path.Combine(files.Folder, "store"))).Item1 with
            {
                error = FSharpValueOption<Exception>.NewValueSome(new IOException("unreadable")),
            };
            var model = Load(files, init, Xer(files, "week1.xer", 0, ""), Xer(files, "week2.xer", 24, ""));
            Assert.True(model.error.IsNone);

            // An ErrorOccurred fed after a retarget stands in for failed work. Processing ends,
            // the error stays, the target reverts to project finish, and the status shows the
            // message.
            var (started, _) = Program.update(Msg.NewSetTargetActivityView(new ElementHandle(1)), model);
            var failed = Program.update(Msg.NewErrorOccurred(new InvalidOperationException("failed")), started).Item1;
            Assert.True(failed.processing.IsNone && failed.error.IsSome);
            Assert.Equal((Engine.BackwardPassTarget.ProjectFinish, "failed"), (failed.backwardPassTarget, failed.status));

            // An export that throws (here on the analysis it lacks) ends with its error in its panel.
            var broken = model with { analysis = FSharpValueOption<Program.Analysis>.NewValueSome(new Program.Analysis(Guid.Empty, "set", TimeSpan.Zero, null, null)) };
            // The report export is launched and run on this model, which otherwise keeps the
            // loaded model's state.
            broken = Send(broken, Msg.LaunchReportExport);
            broken = Send(broken with { reportExport = FSharpValueOption<Program.ExportState<Report.Core.ExportError>>.NewValueSome(broken.reportExport.Value with { folder = Path.Combine(files.Folder, "report") }) },
                Msg.ExportReport, m => m.IsOnReportExportComplete);
            var outcome = broken.reportExport.Value.outcome.Value;
            // The outcome is a completed one carrying an error, and nothing is left marked as
            // running.
            Assert.True(broken.reportExport.Value.running.IsNone && outcome.Tag == 1 && outcome.Item.Value.Tag == 7);
        }

        [Fact]
        public void ANearCriticalThresholdLandsWhenItsReanalysisCompletes()
        {
            using var files = new XerTestFiles();
            var model = Load(files);

            // Submitting an edit starts a reanalysis but leaves nearCriticalDays at 0 until that
            // work completes.
            var (started, _) = Program.update(Msg.NewCompoundMsg(new[] { Msg.NewEditNearCritical(1), Msg.SubmitNearCriticalEdit }), model);
            Assert.True(started.processing.IsSome && started.nearCriticalDays == 0);
            // Cancelling the reanalysis keeps the old threshold.
            var cancelled = Program.update(Msg.NewCancelDatasetProcessing(started.restorationStep.Value), started).Item1;
            Assert.Equal(0, cancelled.nearCriticalDays);

            // Run through Send, the same edit applies 1 day and produces a new analysis.
            // ClearNearCritical then sets the threshold back to 0.
            var applied = Send(cancelled, Msg.NewCompoundMsg(new[] { Msg.NewEditNearCritical(1), Msg.SubmitNearCriticalEdit }));
            Assert.True(applied.nearCriticalDays == 1 && applied.analysis.Value != model.analysis.Value);
            Assert.Equal(0, Send(applied, Msg.ClearNearCritical).nearCriticalDays);
        }

        [Fact]
        public void ANewlyLoadedSetIsAnalysedToItsProjectFinish()
        {
            using var files = new XerTestFiles();
            // Retargets first, so the load below has a non-default target to reset.
            var model = Send(Load(files), Msg.NewSetTargetActivityView(new ElementHandle(1)), m => m.IsCompoundMsg);
            Assert.Equal(Engine.BackwardPassTarget.NewActivity(1), model.backwardPassTarget);

            // A set of another project, id 2, whose only activity is X.
            string single(string name) => files.WriteProject(name, 2, "2026-01-05 00:00", "2026-01-05 00:00",
                "Always\t24\t168\t720\t8760\t" + XerTestFiles.EveryDay("00:00|f|00:00"), new[] { "7\tX\tX\tTT_Task\t8\t\t\t\t" }, new string[0]);
            model = Load(files, model, single("x1.xer"), single("x2.xer"));

            // Loading replaces the set: no error, no target activity, the project-finish target,
            // and only X in the unified schedule.
            Assert.True(model.error.IsNone && model.targetActivity.IsNone);
            Assert.Equal(Engine.BackwardPassTarget.ProjectFinish, model.backwardPassTarget);
            Assert.Single(model.analysis.Value.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe);
        }

        [Fact]
        public void ARevisionSortKeyAndAGanttFilterLandInTheModel()
        {
            // Nothing is loaded. These messages change only settings held in the model.
            var model = Program.init(new Types.ApplicationContext("")).Item1;
            var lag = SyntheticEventKind.LagChangedKind;
            var calendar = SyntheticEventKind.CalendarEditedKind;

            // Positions count from 1. Position 1 becomes Change for lag edits and position 2
            // becomes NumActivitiesAfter for calendar edits, as the expected lists show. The other
            // entries come from the initial model.
            model = Program.update(Msg.NewChangeRevisionSortKey(lag, 1, RevisionKey.Change), model).Item1;
            model = Program.update(Msg.NewChangeRevisionSortKeyDirection(lag, 2, RevisionKeyDirection.Descending), model).Item1;
            model = Program.update(Msg.NewChangeRevisionSortKey(calendar, 2, RevisionKey.NumActivitiesAfter), model).Item1;
            model = Program.update(Msg.NewChangeRevisionSortKeyDirection(calendar, 1, RevisionKeyDirection.Descending), model).Item1;
            // Critical is turned on and then off again, so only Complete stays active.
            model = Program.update(Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.Critical, true), model).Item1;
            model = Program.update(Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.Complete, true), model).Item1;
            model = Program.update(Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.Critical, false), model).Item1;

            Assert.Equal(new[] { (RevisionKey.Change, RevisionKeyDirection.Descending), (RevisionKey.Code, RevisionKeyDirection.Descending) },
                model.revisionSortKeys.keysByKind[lag.Tag]);
            Assert.Equal(new[] { (RevisionKey.Code, RevisionKeyDirection.Descending), (RevisionKey.NumActivitiesAfter, RevisionKeyDirection.Descending) },
                model.revisionSortKeys.keysByKind[calendar.Tag]);
            Assert.Equal(new[] { Gantt.BuiltInActivityFilter.Complete }, model.ganttOptions.activeFilters.ToArray());
        }

        [Fact]
        public void AReportExportToAFolderThatCannotBeCreatedEndsWithItsError()
        {
            using var files = new XerTestFiles();
            // A plain file sits where the report folder's parent should be, so creating the folder
            // inside it fails.
            var blocker = files.Write("file", "x");
            var model = Program.init(new Types.ApplicationContext("")).Item1 with
            {
                analysis = FSharpValueOption<Program.Analysis>.NewValueSome(new Program.Analysis(Guid.Empty, "set", TimeSpan.Zero, null, null)),
            };

            model = Send(model, Msg.LaunchReportExport);
            var folder = Path.Combine(blocker, "report");
            model = Send(model with { reportExport = FSharpValueOption<Program.ExportState<Report.Core.ExportError>>.NewValueSome(model.reportExport.Value with { folder = folder }) },
                Msg.ExportReport, m => m.IsOnReportExportComplete);

            var outcome = model.reportExport.Value.outcome.Value;
            var error = outcome.Item.Value;
            // A completed outcome holding error case 0, whose item is the folder that could not be
            // created. Its string shows only the case name.
            Assert.Equal((1, 0, folder), (outcome.Tag, error.Tag, error.Item));
            Assert.True(model.reportExport.Value.running.IsNone);
            Assert.Equal("Failed: CouldNotCreateDirectory", "Failed: " + error);
        }

        [Fact]
        public void AScheduleExportErrorAndTheMessagesPrintAsTheirCases()
        {
            using var files = new XerTestFiles();
            var model = Program.init(new Types.ApplicationContext("")).Item1 with
            {
                analysis = FSharpValueOption<Program.Analysis>.NewValueSome(new Program.Analysis(Guid.Empty, "set", TimeSpan.Zero, null, null)),
            };
            model = Send(model, Msg.LaunchGanttExport);
            var folder = Path.Combine(files.Write("file", "x"), "schedules");
            model = Send(model with { ganttExport = FSharpValueOption<Program.ExportState<Gantt.ExportError>>.NewValueSome(model.ganttExport.Value with { folder = folder }) },
                Msg.ExportGantt, m => m.IsOnGanttExportComplete);

            var outcome = model.ganttExport.Value.outcome.Value;
            Assert.Equal("Failed: CouldNotCreateDirectory", "Failed: " + outcome.Item.Value);
            // Formats a value with F#'s %A structured printing, which the messages' ToString is
            // compared against.
            string print<T>(T value) => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<T, string>, Unit, string, string>("%A")).Invoke(value);
            var completed = Msg.NewOnGanttExportComplete(outcome);
            Assert.Equal("OnGanttExportComplete (Completed (ValueSome CouldNotCreateDirectory))", print(completed));
            // ToString matches the %A print, including nested unions and tuple cases.
            Assert.Equal(print(completed), completed.ToString());
            Assert.Equal("SetGanttFilterIsActive (Critical, true)", Msg.NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter.Critical, true).ToString());
            Assert.Equal("CancelDatasetProcessing NoRestoration", print(Msg.NewCancelDatasetProcessing(Program.RestorationStep.NoRestoration)));
        }

        [Fact]
        public void ACompoundMessageRunsEachMessageInTurn()
        {
            var model = Program.init(new Types.ApplicationContext("")).Item1;

            // Send stops at ShutDown, after the lock and section messages and Exit have been
            // applied in turn.
            model = Send(model, Msg.NewCompoundMsg(new[] { Msg.NewSetGanttLock(true), Msg.NewGoToReportSection(3), Msg.Exit }), m => m.IsShutDown);

            Assert.True(model.ganttLocked && model.exiting && model.shutDown);
            Assert.Equal((Screen.Report, 3), (model.screen, model.reportSection));
        }
    }
}
