/*
 * Builds small two-snapshot datasets from generated .xer files, simulates them as the program
 * does, and checks the report layer built on the result: per-period report data, at-complete
 * duration event metadata, export error grouping, the overview workbook, the calendars revision
 * sheet and a progress table sheet. The helpers Xer and Dataset write the files through
 * XerTestFiles, load, analyse and partition them, and run Simulation.simulateDataset. Most tests
 * then pass that pair to Main.buildReportData. Private members of Main and Revisions are reached
 * by reflection, so renaming them or changing their parameters breaks these tests at run time, not
 * at compile time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Da.Report;
using Da.Report.Export;
using Da.Shared;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using Primavera.Scheduling;
using UtilFs.Collections;
using Xunit;
using static Da.DelayCalculation;
using static Da.Report.Export.Revisions;

namespace Da.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Converts hours to the minute offsets from Monday 00:00 that the report fields hold; H(8)
        /// is 480, Monday 08:00.
        /// </summary>
        static int H(int hours) => hours * 60;

        /// <summary>
        /// Formats a time the given number of hours after the fixed Monday midnight base, in the
        /// text form the .xer rows use; D(36) is Tuesday 12:00 and D(56) Wednesday 08:00.
        /// </summary>
        static string D(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");

        /// <summary>One project on a calendar working 08:00-16:00 every day (8 h a day); tasks: code, remaining hours, actual start, actual finish; A drives B.</summary>
        static string Xer(XerTestFiles files, int proj, int dataDateHours, params (string code, int rem, string start, string finish)[] tasks) =>
            files.WriteProject($"p{proj}.xer", proj, D(dataDateHours), D(8), "Daily\t8\t56\t240\t2920\t" + XerTestFiles.EveryDay("08:00|f|16:00"),
                tasks.Select((t, i) => $"{i + 1}\t{t.code}\t{t.code} name\tTT_Task\t{t.rem}\t{t.start}\t{t.finish}\t\t"), new[] { "1\t2\t1\tPR_FS\t0" });

        /// <summary>
        /// Wraps the items in a TypedIndexArray, the indexed form the event-sequence code takes per
        /// period and per activity.
        /// </summary>
        static TypedIndexArray<T> Tia<T>(params T[] items) => new TypedIndexArray<T>(items);

        /// <summary>
        /// From Monday 08:00 to Wednesday 08:00: A, due Monday 16:00, finishes Tuesday 12:00; its
        /// successor B has not started and its remaining duration is revised from 8 to 16 hours;
        /// C starts and finishes on Monday as planned. Simulated as the program does.
        /// </summary>
        static (PartitionedDataset, ScheduleInputsOutputsCache) Dataset(XerTestFiles files)
        {
            // Before snapshot, data date Monday 08:00: A started at 08:00 with 8 h left, B and C
            // unstarted. Xer's relationship row makes task 1 (A) the finish-to-start predecessor
            // of task 2 (B).
            var before = Xer(files, 1, 8, ("A", 8, D(8), ""), ("B", 8, "", ""), ("C", 8, "", ""));
            // After snapshot, data date Wednesday 08:00: A finished Tuesday 12:00, B's remaining
            // hours raised to 16, and C worked Monday 08:00-16:00.
            var after = Xer(files, 2, 56, ("A", 0, D(8), D(36)), ("B", 16, "", ""), ("C", 0, D(8), D(16)));
            // No encoding is forced. Success is asserted first, so a load failure shows as a
            // failed assertion instead of an error from ResultValue.
            var loaded = loadDataset(FSharpValueOption<Encoding>.ValueNone, new[] { before, after });
            Assert.True(loaded.IsOk);
            var partitioned = partition(analyzeStructure(loaded.ResultValue));
            // Later assertions index activities by this order: A is 0, B is 1 and C is 2.
            Assert.Equal(new[] { "A", "B", "C" }, loaded.ResultValue.unifiedSchedule.activities.codes.rawArrayUnsafe);
            var parameters = new Simulation.SimulationParameters(new Engine.Settings(Engine.BackwardPassTarget.ProjectFinish), 480);
            // The progress callback ignores its value, and with CancellationToken.None the
            // simulation runs to its end.
            return (partitioned, Simulation.simulateDataset(CancellationToken.None, FuncConvert.FromAction<double>(_ => { }), parameters, partitioned));
        }

        [Fact]
        public void PeriodDataHasTheProgressRowsDelaysAndImpactsOfItsPeriod()
        {
            using var files = new XerTestFiles();
            var (partitioned, cache) = Dataset(files);

            // Both optional strings are left empty; with the first empty, the target stays the
            // project finish, as the impact comments below read it.
            var report = Main.buildReportData(partitioned, cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM());
            // Two snapshots give exactly one period, and Single fails the test otherwise.
            var period = report.periods.rawArrayUnsafe.Single();

            // A works Monday 8-16 and Tuesday 8-12 (720 minutes) and consumes its 480: 0.5 days of
            // delay. C works and consumes 480: no delay. B has not started.
            Assert.Equal(new[] { ("A", 0.5), ("C", 0.0) }, period.progressTableEntries.Select(e => (e.code, e.delay)));
            // Row activity indices: A (0) and C (2); B has no progress row.
            Assert.Equal(new[] { 0, 2 }, period.progressTableActivities);
            Assert.Equal(new TimelineAggregation.ActivityProgressStats(480, 0), period.progressTableEntries[0].stats);
            // A's working intervals in minutes: Monday 08:00-16:00 (480-960) and Tuesday
            // 08:00-16:00 (1920-2400).
            Assert.Equal(new[] { (H(8), H(16)), (H(32), H(40)) }, period.progressTableEntries[0].timeline.workingIntervals.Select(w => (w.start, w.finish)));
            // The project finish (B's): Tuesday 16:00 at the start, Wednesday 16:00 after the
            // progress, Thursday 16:00 after B's revision.
            Assert.Equal((1.0, 1.0, 2.0), (period.progressImpactDays, period.revisionImpactDays, period.netImpactDays));
            // Wednesday 16:00 is the finish after progress but before the revision: Tuesday 16:00
            // plus the 1 day of progress impact.
            Assert.Equal(new DateTime(2026, 1, 7, 16, 0, 0), period.targetFinishAtHalfStep);
            Assert.Equal(new PushPullSummary(2, 0, 2, "2 days"), period.netPushPullSummary);
            Assert.Equal(25.0, period.pushPullSummaryScalar);
            // One schedule revision is counted, B's remaining duration change; the period is
            // number 1 but its diff id is 0.
            Assert.Equal((0, 1, 1), (period.diffId, period.periodNumber, period.numScheduleRevisions));
            // The range text comes as fragments, so they are joined; it runs from the first data
            // date to the second.
            Assert.Equal("05-Jan-26 08:00 to 07-Jan-26 08:00", string.Concat(period.rangeFragments.Select(f => f.text)));
            var samples = period.impactChartData.samples.ToArray();
            // The chart starts at Tuesday 16:00 (40 h) and ends at Thursday 16:00 (88 h), the 2
            // days of net impact.
            Assert.Equal((H(40), H(88)), (samples.First().targetFinish, samples.Last().targetFinish));

            // A's at-complete duration grows by its progress (480 to 720 minutes), B's by its revision (480 to 960).
            var metadata = Revisions.precomputeTableMetadata(partitioned, report, cache);
            // A (index 0) has a single event, in period 0, of the impactful progress kind, with
            // 720 as both durations.
            Assert.Equal(new[] { new PeriodAtCompleteDurationEvents(0, AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery, 720, 720) }, metadata.activityAtCompleteDurationEvents.rawArrayUnsafe[0]);
            // C's slot is null because its at-complete duration does not change.
            Assert.Null(metadata.activityAtCompleteDurationEvents.rawArrayUnsafe[2]);
            // Adjacent events of B's (index 1) remaining-duration revision in period 0; the
            // period-start schedule is passed, and Value fails if the option is empty.
            var onB = ActivityAtCompleteDurationEventSequence.getAdjacentEvents(0, AtCompleteDurationEventType.RemDurRevision, 1, cache.periodStarts.rawArrayUnsafe[0], metadata).Value;
            // With no earlier event, the previous entry is an InfoOnly baseline of 480 and the
            // current value is 960.
            Assert.Equal((new AtCompleteDurationEvent(0, AtCompleteDurationEventType.InfoOnly, 480), 960), (onB.prev, onB.currAtCompleteDuration));
            // The progress baseline is read from the period start's schedule.
            Assert.Equal(480, ActivityAtCompleteDurationEventSequence.getAdjacentEvents(0, AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery, 0, cache.periodStarts.rawArrayUnsafe[0], metadata).Value.prev.atCompleteDuration);
            // The summary text counts no revisions as 0.
            var text = (string)typeof(Revisions).GetMethod("describeRevisionImpact", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { period, 0, 0, "project finish", "0", "" });
            // The count of 0 is written as "0" inside the sentence.
            Assert.Equal("In period 1, there were 0 schedule revisions, but they had no net impact on the project finish.", text);
        }

        [Fact]
        public void MergedEventSequencesGiveThePreviousAndNextChanges()
        {
            // Kinds are combined with |, so one event can carry several kinds; the lookups below
            // treat each kind as its own step within the period.
            const AtCompleteDurationEventType progress = AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery, otherProgress = AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery,
                calendar = AtCompleteDurationEventType.ActCalendarRevision, type = AtCompleteDurationEventType.ActTypeRevision, remDur = AtCompleteDurationEventType.RemDurRevision;
            // Sentinel that closes each period's list, with activity MaxAct and no kind.
            var end = new ActivityAtCompleteDurationEvents(ActivityAtCompleteDurationEvents.MaxAct, AtCompleteDurationEventType.None, 0, 0);
            // Three periods of event lists: activity 1 changes in every period, activity 0 only in
            // period 1. In period 1, activity 1 goes from 110 to 130 through three combined kinds.
            var byPeriod = Tia(
                new[] { new ActivityAtCompleteDurationEvents(1, progress, 100, 100), end }.ToList(),
                new[] { new ActivityAtCompleteDurationEvents(0, remDur, 50, 60), new ActivityAtCompleteDurationEvents(1, otherProgress | calendar | remDur, 110, 130), end }.ToList(),
                new[] { new ActivityAtCompleteDurationEvents(1, type, 130, 140), end }.ToList());

            var sequences = computePeriodAtCompleteDurationEventsForActivityRange(byPeriod, 0, 2);

            // Each activity gets the periods it changes in, in order: activity 0 only 1, and
            // activity 1 0, 1 and 2.
            Assert.Equal(new[] { (0, "1"), (1, "0,1,2") }, sequences.Select(s => (s.act, string.Join(",", s.sequence.Select(e => e.Period)))));
            // Activity 2 has no events, so its slot is null, which getAdjacentEvents reports as
            // None at 118.
            var metadata = new PrecomputedMetadata(Tia(sequences[0].sequence, sequences[1].sequence, null));
            // No period-start schedule is passed; every lookup here is answered from the event
            // values alone.
            AdjacentEvents adjacent(int period, AtCompleteDurationEventType kind, int act) =>
                ActivityAtCompleteDurationEventSequence.getAdjacentEvents(period, kind, act, null, metadata).Value;
            // Inside one period the neighbours are the lower and higher kinds of the same event.
            var onCalendar = adjacent(1, calendar, 1);
            // The calendar kind sits between otherProgress and remDur of the same combined event:
            // previous is otherProgress at 110, current 130, next remDur at 130.
            Assert.Equal((new AtCompleteDurationEvent(1, otherProgress, 110), 130, new AtCompleteDurationEvent(1, remDur, 130)), (onCalendar.prev, onCalendar.currAtCompleteDuration, onCalendar.next));
            // The lowest kind looks back to the last kind of the previous period.
            var onProgress = adjacent(1, otherProgress, 1);
            Assert.Equal((new AtCompleteDurationEvent(0, progress, 100), 110), (onProgress.prev, onProgress.currAtCompleteDuration));
            // Period 2's type revision links back to period 1's last kind (remDur, 130). Nothing
            // follows it, so next has kind None.
            var onType = adjacent(2, type, 1);
            Assert.Equal((new AtCompleteDurationEvent(1, remDur, 130), AtCompleteDurationEventType.None), (onType.prev, onType.next.eventType));
            // A first revision gets its own half-step value as an unlinked baseline.
            Assert.Equal(new AtCompleteDurationEvent(1, AtCompleteDurationEventType.InfoOnly, 50), adjacent(1, remDur, 0).prev);
            // The last event of activity 1 after period 0 is period 2's type revision, at 140.
            Assert.Equal(new AtCompleteDurationEvent(2, type, 140), ActivityAtCompleteDurationEventSequence.getLastEventAfter(0, progress, 1, metadata));
            Assert.True(ActivityAtCompleteDurationEventSequence.getAdjacentEvents(0, progress, 2, null, metadata).IsNone);
        }

        /// <summary>
        /// Invokes a private static method of Main by name. A wrong name makes GetMethod return
        /// null and the call throw, and a result of another type fails the cast.
        /// </summary>
        static T Call<T>(string name, params object[] args) =>
            (T)typeof(Main).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void ExportErrorsFallIntoTheirRetryGroups()
        {
            var errors = new[]
            {
                Core.ExportError.NewCouldNotCreateDirectory("d"), Core.ExportError.NewFileAlreadyExists("f"), Core.ExportError.NewFileInUse("f"), Core.ExportError.NewAccessDenied("f"),
                Core.ExportError.NewWriteFailed("m"), Core.ExportError.NewRenderFailed("m"), Core.ExportError.NewOutOfMemory("m"), Core.ExportError.NewUnknown("m"),
            };
            // Expected retry group per error, in the order listed: directory and already-exists 0,
            // in-use 1, access denied 3, write and render failures 2, out of memory 4, unknown 0.
            Assert.Equal(new[] { 0, 0, 1, 3, 2, 2, 4, 0 }, errors.Select(e => Call<int>("mapToRetryInterval", e)));
            // Only an IOException carrying this HResult counts as a sharing violation; the next
            // two cases change the code and then the exception type.
            Assert.True(Call<bool>("isSharingViolation", new IOException("held", unchecked((int)0x80070020))));
            Assert.False(Call<bool>("isSharingViolation", new IOException("denied", unchecked((int)0x80070005))));
            // A plain Exception is not counted even though its HResult is set to 32.
            Assert.False(Call<bool>("isSharingViolation", new Exception("not io") { HResult = 32 }));
        }

        /// <summary>
        /// Puts the overview, each period workbook and the legend in one folder. Period files are
        /// named by period number, which the hyperlink formula checked below depends on.
        /// </summary>
        sealed class Paths(string folder) : Core.WorkbookPaths
        {
            public string OverviewPath => Path.Combine(folder, "Project Overview.xlsx");
            public string GetPeriodPath(Core.PeriodData p) => Path.Combine(folder, $"Period {p.periodNumber}.xlsx");
            public string ProgressTablesLegendPath => Path.Combine(folder, "Progress Tables Legend.xlsx");
        }

        // The period workbooks measure text with Windows Forms and render a WPF gauge, so only the
        // overview is written here.
        [Fact]
        public void TheOverviewListsThePeriodsAndANewFileIsNotOverwritten()
        {
            using var files = new XerTestFiles();
            var (partitioned, cache) = Dataset(files);
            // Passing "B" as the first option makes the overview name B's finish as the target, as
            // the cell check below confirms.
            var report = Main.buildReportData(partitioned, cache, FSharpValueOption<string>.NewValueSome("B"), FSharpValueOption<string>.ValueNone, new ReportDataVM());
            // The output goes to an "out" subfolder below the test folder.
            var paths = new Paths(Path.Combine(files.Folder, "out"));
            // Collects every value writeOverview reports through its progress callback.
            var progress = new System.Collections.Generic.List<int>();
            FSharpValueOption<Core.ExportError> overview(ExportMode mode) => Call<FSharpValueOption<Core.ExportError>>("writeOverview", partitioned, report, 1, false, mode,
                CancellationToken.None, FuncConvert.FromAction<int>(progress.Add), paths);

            // No error means the overview was written.
            Assert.True(overview(ExportMode.Overwrite).IsNone);

            // Reopens the saved file with EPPlus to read back what was written.
            using (var package = new ExcelPackage(new FileInfo(paths.OverviewPath)))
            {
                var ws = package.Workbook.Worksheets["Project Overview"];
                Assert.Equal("Target: finish of B", ws.Cells[3, 3].Value);
                Assert.Equal((1.0, 1.0, 2.0), ((double)ws.Cells[5, 7].Value, (double)ws.Cells[5, 8].Value, (double)ws.Cells[5, 9].Value));
                Assert.Equal("A, …", ws.Cells[5, 13].Value);
                // Column C of the period row links to cell A1 of the summary sheet in the period
                // workbook.
                Assert.Contains("Period 1.xlsx]'P1 - Summary'!A1", ws.Cells[5, 3].Formula);
            }
            // A single period reports one progress value, 100.
            Assert.Equal(new[] { 100 }, progress);
            // In CreateNew mode the file now exists, so an error comes back. Tag 1 is the union's
            // second case, FileAlreadyExists.
            Assert.Equal(1, overview(ExportMode.CreateNew).Value.Tag);
        }
    
        [Fact]
        public void ACalendarNewInThePeriodHasNoRowsOnTheCalendarsSheet()
        {
            using var files = new XerTestFiles();
            // Daily calendar text, shared by both snapshots.
            var daily = "Daily\t8\t56\t240\t2920\t" + XerTestFiles.EveryDay("08:00|f|16:00");
            // A file with the given calendar rows and a single unstarted task A of 8 h, without
            // relationships.
            string xer(int proj, int dataDateHours, string calendars) =>
                files.WriteProject($"p{proj}.xer", proj, D(dataDateHours), D(8), calendars, new[] { "1\tA\tA\tTT_Task\t8\t\t\t\t" }, new string[0]);
            var loaded = loadDataset(FSharpValueOption<Encoding>.ValueNone,
                new[] { xer(1, 8, daily), xer(2, 56, daily + "\r\n%R\t2\tNight\t8\t56\t240\t2920\t" + XerTestFiles.EveryDay("00:00|f|08:00")) }).ResultValue;
            var partitioned = partition(analyzeStructure(loaded));
            var cache = Simulation.simulateDataset(CancellationToken.None, FuncConvert.FromAction<double>(_ => { }),
                new Simulation.SimulationParameters(new Engine.Settings(Engine.BackwardPassTarget.ProjectFinish), 480), partitioned);
            var report = Main.buildReportData(partitioned, cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM());
            // revisionSheets is private and yields sheet objects whose label and write properties
            // are read by reflection; the Calendars one is picked out.
            var sheet = Call<System.Collections.IEnumerable>("revisionSheets", partitioned, cache, report, new Paths(files.Folder),
                precomputeTableMetadata(partitioned, report, cache), false, null, report.periods.rawArrayUnsafe.Single()).Cast<object>()
                .Single(s => (string)s.GetType().GetProperty("label").GetValue(s) == "Calendars");
            using var package = new ExcelPackage();

            // write fills the sheet and returns an int. 5 is the value this test expects when the
            // new calendar gives the sheet no rows.
            Assert.Equal(5, ((Func<ExcelWorksheet, int>)sheet.GetType().GetProperty("write").GetValue(sheet)).Invoke(package.Workbook.Worksheets.Add("P1 - Calendars")));
        }

        [Fact]
        public void AProgressTableSheetHasItsRowsTitleAndLegend()
        {
            using var files = new XerTestFiles();
            var (partitioned, cache) = Dataset(files);
            var report = Main.buildReportData(partitioned, cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM());
            var period = report.periods.rawArrayUnsafe.Single();
            using var package = new ExcelPackage();
            // Sheet names use the "P1 - " prefix, the same form the overview's summary link refers
            // to.
            var ws = package.Workbook.Worksheets.Add("P1 - Progress Impacts");

            // Writes the table directly into the given sheet; it gets an empty stack of Gantt tile
            // geometry arguments.
            Call<object>("writeProgressTable", partitioned, cache, report, new Paths(files.Folder), "Progress Impacts", 0, false,
                new System.Collections.Generic.Stack<GanttControlGeometry.ComputeTileGeometryArgs>(), period, ws, CancellationToken.None);

            // Data rows begin at row 5: column C holds the code and column E the delay, A first
            // and C second.
            Assert.Equal(("A", 0.5, "C", 0.0), (ws.Cells[5, 3].Value, ws.Cells[5, 5].Value, ws.Cells[6, 3].Value, ws.Cells[6, 5].Value));
            // Row 4 is the header row, and the Timeline column is J.
            Assert.Equal(("Activity ID", "Timeline"), (ws.Cells[4, 3].Value, ws.Cells[4, 10].Value));
            // C2 holds the title: period number, table name, the row count in parentheses, and a
            // description marker.
            Assert.Equal("Period 1 | Progress Impacts (2) [Description]", ws.Cells[2, 3].Text);
            // The legend drawing is named from the table name, with an underscore in place of the
            // space.
            Assert.NotNull(ws.Drawings["Progress_Impacts-legend"]);
            package.SaveAs(new FileInfo(Path.Combine(files.Folder, "table.xlsx")));
        }
    }
}
