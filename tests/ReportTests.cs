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
        static int H(int hours) => hours * 60;

        static string D(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");

        /// <summary>One project on a calendar working 08:00-16:00 every day (8 h a day); tasks: code, remaining hours, actual start, actual finish.</summary>
        static string Xer(XerTestFiles files, int proj, int dataDateHours, params (string code, int rem, string start, string finish)[] tasks)
        {
            var day = "((0||0(s|08:00|f|16:00)()))";
            var week = string.Concat(Enumerable.Range(1, 7).Select(d => $"(0||{d}(){day})"));
            return files.Write($"p{proj}.xer", new[]
                {
                    "ERMHDR\t19.12",
                    "%T\tPROJECT", "%F\tproj_id\tproj_short_name\tlast_recalc_date\tplan_start_date\tclndr_id",
                    $"%R\t{proj}\tP{proj}\t{D(dataDateHours)}\t{D(8)}\t1",
                    "%T\tCALENDAR", "%F\tclndr_id\tclndr_name\tday_hr_cnt\tweek_hr_cnt\tmonth_hr_cnt\tyear_hr_cnt\tclndr_data",
                    $"%R\t1\tDaily\t8\t56\t240\t2920\t(0||CalendarData()((0||DaysOfWeek()({week}))(0||Exceptions()())))",
                    "%T\tPROJWBS", "%F\twbs_id\tproj_id\tproj_node_flag\tparent_wbs_id\twbs_short_name\twbs_name",
                    $"%R\t1\t{proj}\tY\t\tP{proj}\tProject",
                    "%T\tTASK",
                    "%F\ttask_id\ttask_code\ttask_name\ttask_type\tremain_drtn_hr_cnt\tact_start_date\tact_end_date\tcstr_type\tcstr_date\tproj_id\twbs_id\tclndr_id\ttarget_drtn_hr_cnt",
                }
                .Concat(tasks.Select((t, i) => $"%R\t{i + 1}\t{t.code}\t{t.code} name\tTT_Task\t{t.rem}\t{t.start}\t{t.finish}\t\t\t{proj}\t1\t1\t8"))
                .Concat(new[] { "%T\tTASKPRED", "%F\ttask_pred_id\ttask_id\tpred_task_id\tpred_type\tlag_hr_cnt\tproj_id\tpred_proj_id", "%E" }).ToArray());
        }

        /// <summary>A scheduled state as the simulation caches it: no relationships, the given early finishes.</summary>
        static CachedScheduleInputsAndOutputs State(int dataDate, params int[] finishes) => new CachedScheduleInputsAndOutputs
        {
            inputs = new ScheduleInputs<Types.UnifiedCalendarVersion>
            {
                dataDate = dataDate,
                activities = new TypedIndexArray<ActivityInputs>(finishes.Select((_, i) => new ActivityInputs { id = i }).ToArray()),
                predecessorRelationships = new TypedIndexArray<RelationshipInputs>(new RelationshipInputs[0]),
            },
            forward = new ForwardPassOutput(finishes.Length, 0) { actRemEarlyFinishes = new TypedIndexArray<int>(finishes), projectFinish = finishes.Max() },
        };

        static TypedIndexArray<T> Tia<T>(params T[] items) => new TypedIndexArray<T>(items);

        static (PartitionedDataset, ScheduleInputsOutputsCache) Dataset(XerTestFiles files)
        {
            // A is in progress all period, B starts and finishes in it, C is in progress but the
            // simulation already records its whole period as delay, D has not started and its
            // remaining duration is revised.
            var before = Xer(files, 1, 24, ("A", 16, D(8), ""), ("B", 8, "", ""), ("C", 24, D(8), ""), ("D", 8, "", ""));
            var after = Xer(files, 2, 96, ("A", 8, D(8), ""), ("B", 0, D(56), D(64)), ("C", 24, D(8), ""), ("D", 16, "", ""));
            var loaded = loadDataset(FSharpValueOption<Encoding>.ValueNone, new[] { before, after });
            Assert.True(loaded.IsOk);
            var partitioned = partition(analyzeStructure(loaded.ResultValue));
            Assert.Equal(new[] { "A", "B", "C", "D" }, loaded.ResultValue.unifiedSchedule.activities.codes.rawArrayUnsafe);
            var cache = new ScheduleInputsOutputsCache
            {
                periodStart = Tia(State(H(24), H(100), H(60), H(110), H(120))),
                halfStep = Tia(State(H(96), H(104), H(64), H(150), H(144))),
                periodFinish = Tia(State(H(96), H(104), H(64), H(130), H(138))),
                timelines = new TimelineAggregation.ActivityTimelines(
                    Tia(new[] { new TimelineAggregation.TimelineInterval(H(32), H(40), false), new TimelineAggregation.TimelineInterval(H(56), H(60), true) },
                        new TimelineAggregation.TimelineInterval[0],
                        new[] { new TimelineAggregation.TimelineInterval(H(0), H(200), false), new TimelineAggregation.TimelineInterval(H(80), H(88), true) },
                        new TimelineAggregation.TimelineInterval[0]),
                    Tia(new int[0], new[] { H(56), H(64) }, new int[0], new int[0])),
            };
            return (partitioned, cache);
        }

        [Fact]
        public void PeriodDataHasTheProgressRowsDelaysAndImpactsOfItsPeriod()
        {
            using var files = new XerTestFiles();
            var (partitioned, cache) = Dataset(files);

            var period = Main.buildReportData(partitioned, cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM()).periods.rawArrayUnsafe.Single();

            // Working minutes in the period (3 days of 480): A 1440 less 480 recorded delay and 240
            // of gap = 1.5 days; B 480 = 1 day; C 1440 less 1440 and 480 = -1 day, left out of the
            // progress-impact rows.
            Assert.Equal(new[] { ("A", 1.5), ("B", 1.0) }, period.progressTableEntries.Select(e => (e.code, e.Delay_)));
            Assert.Equal(new[] { 0, 1 }, period.progressTableActivities);
            Assert.Equal(new[] { 1.5, 1.0, -1.0 }, period.fullProgressTableEntries.Select(e => e.entry.Delay_));
            Assert.Equal(new TimelineAggregation.ActivityProgressStats(480, 240), period.progressTableEntries[0].stats);
            Assert.Equal(new[] { H(56), H(64) }, period.progressTableEntries[1].timeline.timelineInstants);
            Assert.Equal(3, period.progressTableEntries[0].timeline.workingIntervals.Length);
            // The project finish: 120 h at the start, 150 h at the half-step, 138 h at the finish.
            Assert.Equal((1.25, -0.5, 0.75), (period.progressImpactDays, period.revisionImpactDays, period.netImpactDays));
            Assert.Equal(new DateTime(2026, 1, 11, 6, 0, 0), period.targetFinishAtHalfStep);
            Assert.Equal(new PushPullSummary(0, 0.5, -0.5, "0 days"), period.revisionPushPullSummary);
            Assert.Equal(40.0, period.pushPullSummaryScalar);
            Assert.Equal((0, 1, 1), (period.diffId, period.periodNumber, period.numScheduleRevisions));
            Assert.Equal("06-Jan-26 to 09-Jan-26", string.Concat(period.rangeFragments.Select(f => f.text)));
            // The activity finishing last drives: D, then C at the half-step, then D again.
            Assert.Equal(new[] { 3, 2 }, period.drivingPaths.Select(p => p.targetActivity));
            Assert.Equal(new[] { (2, 3), (3, 2) }, period.impactChartData.drivingPathsChanges.Select(c => (c.targetActivity, c.pathBefore.Single())));
            Assert.Equal(new[] { H(120), H(150), H(138) }, period.impactChartData.samples.ToArray().Select(s => s.targetFinish));
        }

        [Fact]
        public void MergedEventSequencesGiveThePreviousAndNextChanges()
        {
            const AtCompleteDurationEventType progress = AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery, otherProgress = AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery,
                calendar = AtCompleteDurationEventType.ActCalendarRevision, type = AtCompleteDurationEventType.ActTypeRevision, remDur = AtCompleteDurationEventType.RemDurRevision;
            var end = new ActivityAtCompleteDurationEvents(ActivityAtCompleteDurationEvents.MaxAct, AtCompleteDurationEventType.None, 0, 0);
            var byPeriod = Tia(
                new[] { new ActivityAtCompleteDurationEvents(1, progress, 100, 100), end }.ToList(),
                new[] { new ActivityAtCompleteDurationEvents(0, remDur, 50, 60), new ActivityAtCompleteDurationEvents(1, otherProgress | calendar | remDur, 110, 130), end }.ToList(),
                new[] { new ActivityAtCompleteDurationEvents(1, type, 130, 140), end }.ToList());

            var sequences = computePeriodAtCompleteDurationEventsForActivityRange(byPeriod, 0, 2);

            Assert.Equal(new[] { (0, "1"), (1, "0,1,2") }, sequences.Select(s => (s.act, string.Join(",", s.sequence.Select(e => e.Period)))));
            var metadata = new PrecomputedMetadata(Tia(sequences[0].sequence, sequences[1].sequence, null));
            AdjacentEvents adjacent(int period, AtCompleteDurationEventType kind, int act) =>
                ActivityAtCompleteDurationEventSequence.getAdjacentEvents(period, kind, act, null, metadata).Value;
            // Inside one period the neighbours are the lower and higher kinds of the same event.
            var onCalendar = adjacent(1, calendar, 1);
            Assert.Equal((new AtCompleteDurationEvent(1, otherProgress, 110), 130, new AtCompleteDurationEvent(1, remDur, 130)), (onCalendar.prev, onCalendar.currAtCompleteDuration, onCalendar.next));
            // The lowest kind looks back to the last kind of the previous period.
            var onProgress = adjacent(1, otherProgress, 1);
            Assert.Equal((new AtCompleteDurationEvent(0, progress, 100), 110), (onProgress.prev, onProgress.currAtCompleteDuration));
            var onType = adjacent(2, type, 1);
            Assert.Equal((new AtCompleteDurationEvent(1, remDur, 130), AtCompleteDurationEventType.None), (onType.prev, onType.next.eventType));
            // A first revision gets its own half-step value as an unlinked baseline.
            Assert.Equal(new AtCompleteDurationEvent(1, AtCompleteDurationEventType.InfoOnly, 50), adjacent(1, remDur, 0).prev);
            Assert.Equal(new AtCompleteDurationEvent(2, type, 140), ActivityAtCompleteDurationEventSequence.getLastEventAfter(0, progress, 1, metadata));
            Assert.True(ActivityAtCompleteDurationEventSequence.getAdjacentEvents(0, progress, 2, null, metadata).IsNone);
        }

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
            Assert.Equal(new[] { 0, 0, 1, 3, 2, 2, 4, 0 }, errors.Select(e => Call<int>("mapToRetryInterval", e)));
            Assert.True(Call<bool>("isSharingViolation", new IOException("held", unchecked((int)0x80070020))));
            Assert.False(Call<bool>("isSharingViolation", new IOException("denied", unchecked((int)0x80070005))));
            Assert.False(Call<bool>("isSharingViolation", new Exception("not io") { HResult = 32 }));
        }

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
            var report = Main.buildReportData(partitioned, cache, FSharpValueOption<string>.NewValueSome("D"), FSharpValueOption<string>.ValueNone, new ReportDataVM());
            var paths = new Paths(Path.Combine(files.Folder, "out"));
            var progress = new System.Collections.Generic.List<int>();
            FSharpValueOption<Core.ExportError> overview(ExportMode mode) => Call<FSharpValueOption<Core.ExportError>>("writeOverview", partitioned, report, 1, false, mode,
                CancellationToken.None, FuncConvert.FromAction<int>(progress.Add), paths);

            Assert.True(overview(ExportMode.Overwrite).IsNone);

            using (var package = new ExcelPackage(new FileInfo(paths.OverviewPath)))
            {
                var ws = package.Workbook.Worksheets["Project Overview"];
                Assert.Equal("Target: finish of D", ws.Cells[3, 3].Value);
                Assert.Equal((1.0, -0.25, 0.75), ((double)ws.Cells[5, 7].Value, (double)ws.Cells[5, 8].Value, (double)ws.Cells[5, 9].Value));
                Assert.Equal("D", ws.Cells[5, 13].Value);
                Assert.Contains("Period 1.xlsx]'P1 - Summary'!A1", ws.Cells[5, 3].Formula);
            }
            Assert.Equal(new[] { 100 }, progress);
            Assert.Equal(1, overview(ExportMode.CreateNew).Value.Tag);
        }
    }
}
