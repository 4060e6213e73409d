/*
 * Holds the data a report export needs for each period, along with the pieces around the export:
 * the error cases an export can fail with, worksheet column labels, a disposable text measurer and
 * the command that picks the export folder. PeriodDataBuilder.Invoke turns one customized diff
 * into a PeriodData. It reads the period's simulation from the schedule cache, converts its target
 * finishes from minutes into days of impact, and fills a ProgressTableRowBuilder with the state
 * shared by every row. It then builds a row for each activity active during the period and slices
 * the driving paths and impact chart samples that belong to the period. ReportData collects the
 * periods by diff index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Core;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;

namespace Da.Report
{
    public static partial class Core
    {
        public sealed partial class PeriodData
        {
            /// <summary>The period's index (the diff's periodIdx), from 0.</summary>
            public int diffId { get; }
            /// <summary>The report section of the period: 0 is the overview, so period n is n.</summary>
            public int reportSectionId { get; }
            /// <summary>The period's number as shown, from 1.</summary>
            public int periodNumber { get; }
            /// <summary>
            /// baseDate plus the before snapshot's data date, in minutes; periodFinish uses the
            /// after snapshot's data date the same way.
            /// </summary>
            public DateTime periodStart { get; }
            public DateTime periodFinish { get; }
            /// <summary>
            /// The period's fragments, taken by period index from the builder's periodFragments.
            /// </summary>
            public TextFragment[] rangeFragments { get; }
            public FSharpValueOption<string> targetActivityId { get; }
            public FSharpValueOption<string> nearCriticalThreshold { get; }
            public PushPullSummary progressPushPullSummary { get; }
            public PushPullSummary revisionPushPullSummary { get; }
            /// <summary>
            /// Built by pushPull from netImpactDays, so it is the progress and revision impacts
            /// combined rather than a sum of the two gauges.
            /// </summary>
            public PushPullSummary netPushPullSummary { get; }
            /// <summary>Pixels a day for the period's gauges, so the longest bar fits.</summary>
            public double pushPullSummaryScalar { get; }
            /// <summary>Calendar days the period's progress moved the target finish (later is positive).</summary>
            public double progressImpactDays { get; }
            /// <summary>Calendar days the period's revisions moved the target finish.</summary>
            public double revisionImpactDays { get; }
            /// <summary>
            /// progressImpactDays + revisionImpactDays; for example, 3 days of progress delay and a
            /// 1-day revision gain give 2.
            /// </summary>
            public double netImpactDays { get; }
            /// <summary>
            /// The simulation's target finishes: before the period, after progress (the half-step)
            /// and after the revisions.
            /// </summary>
            public DateTime targetFinishAtStart { get; }
            public DateTime targetFinishAtHalfStep { get; }
            public DateTime targetFinishAtFinish { get; }
            /// <summary>
            /// How many revisions the period's simulation replayed.
            /// </summary>
            public int numScheduleRevisions { get; }
            /// <summary>
            /// Holds only the rows the non-negative delay filter keeps; progressTableActivities
            /// lists their activity ids in the same order.
            /// </summary>
            public ProgressTableEntry[] progressTableEntries { get; }
            public int[] progressTableActivities { get; }
        }

        public abstract partial class LoadedReportSection
        {
            /// <summary>
            /// The field-less case; Period carries an int.
            /// </summary>
            internal sealed class _ProjectOverview : LoadedReportSection
            {
            }

            public sealed class Period : LoadedReportSection
            {
                internal readonly int item;

                internal Period(int item)
                {
                    this.item = item;
                }

                public int Item => item;
            }

            public bool Equals(LoadedReportSection obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Anything that is not a section, null included, is unequal; sections compare through
            /// the generic comparer.
            /// </summary>
            public sealed override bool Equals(object obj) => obj is LoadedReportSection section && Equals(section);
        }

        /// <summary>Everything the export writes: the data of each period, by diff index.</summary>
        public sealed record ReportData(TypedIndexArray<PeriodData> periods);

        /// <summary>
        /// Why an export failed. The tags group the errors for retrying (Main.mapToRetryInterval):
        /// a file another program holds open may be free a moment later; the others are not.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class ExportError
        {
            public int Tag { get; }

            private ExportError(int tag)
            {
                Tag = tag;
            }

            /// <summary>A case carrying the path or message it is about.</summary>
            public sealed class Case : ExportError
            {
                public string Item { get; }

                internal Case(int tag, string item) : base(tag)
                {
                    Item = item;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static ExportError NewCouldNotCreateDirectory(string path) => new Case(0, path);
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static ExportError NewFileAlreadyExists(string path) => new Case(1, path);
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static ExportError NewFileInUse(string path) => new Case(2, path);
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static ExportError NewAccessDenied(string path) => new Case(3, path);
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static ExportError NewWriteFailed(string message) => new Case(4, message);
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static ExportError NewRenderFailed(string message) => new Case(5, message);
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static ExportError NewOutOfMemory(string message) => new Case(6, message);
            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            public static ExportError NewUnknown(string message) => new Case(7, message);

            /// <summary>
            /// Every factory here builds a Case, so the cast holds for those values; Tag tells
            /// which error the string belongs to.
            /// </summary>
            public string Item => ((Case)this).Item;

            /// <summary>The case's name, as F# prints a union; the view shows it after "Failed: ".</summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ExportError, string>, Unit, string, string>("%+A")).Invoke(this);
            }
        }

        /// <summary>A worksheet column's letters: 1 is "A", 26 "Z", 27 "AA".</summary>
        public static string colNumberToLabel(int col)
        {
            var label = "";
            // Subtracting 1 before each step makes the digits run from 1 to 26 with no zero, as
            // column letters need. Example: 28 gives 27 % 26 = 1, so 'B'; then col = 27 / 26 = 1
            // gives 'A'; then 0 stops, giving "AB". Zero or a negative number gives "".
            for (; col > 0; col = (col - 1) / 26)
                label = (char)('A' + (col - 1) % 26) + label;
            return label;
        }

        internal sealed partial class ProgressTableRowBuilder
        {
            /// <summary>
            /// Filled once per period by PeriodDataBuilder.Invoke and shared by every row it
            /// builds. These two sets hold the activities that a replayed revision marked as
            /// improperly changing an actual start or finish.
            /// </summary>
            internal HashSet<int> actsWithImproperStarts;
            internal HashSet<int> actsWithImproperFinishes;
            internal TypedIndexArray<int> beforeActualStarts;
            internal TypedIndexArray<int> afterActualStarts;
            internal TypedIndexArray<int> beforeActualFinishes;
            internal TypedIndexArray<int> afterActualFinishes;
            internal DateTime baseDate;
            internal TimelineAggregation.Interval fullPeriodPartition;
            internal DelayCalculation.PartitionedDataset partitioned;
            internal TimelineAggregation.ActivityTimelines timelines;
            internal TypedIndexArray<int> actCalendars;
            internal Customization.CustomizedDiff diff;
            internal TypedIndexArray<Types.UnifiedCalendarVersion> calVersions;
            internal TypedIndexArray<ProcessedCalendar> processedCalendars;
            /// <summary>
            /// Minutes from baseDate: the before and after snapshots' data dates, the same bounds
            /// as fullPeriodPartition.
            /// </summary>
            internal int periodStart;
            internal int periodFinish;
            internal TypedIndexArray<string> codes;
            internal TypedIndexArray<int> beforeNameIds;
            internal TypedIndexArray<string> names;
            internal FSharpValueOption<string> nearCriticalThreshold;
            internal ReportDataVM vm;
        }

        internal sealed partial class PeriodDataBuilder
        {
            /// <summary>
            /// Builds the period's data from its simulation: the target finish at the period start,
            /// after the progress (half-step) and after the revisions, the impacts between them, the
            /// progress rows of the activities in progress during the period, the driving paths and
            /// the period's slice of the impact chart.
            /// </summary>
            public override PeriodData Invoke(int index, Customization.CustomizedDiff diff)
            {
                // Everything below is indexed by the diff's period index p, which also gives the
                // section and the shown number p + 1.
                var p = diff.periodIdx;
                var before = diff.snapshotBefore;
                var after = diff.snapshotAfter;
                // The simulation stored for this period supplies the three target finishes, the
                // replayed revisions and the driving paths.
                var simulation = scheduleCache.simulations.rawArrayUnsafe[p];
                var timelines = TimelineAggregation.ofSimulation(simulation, after);
                var finishAtStart = simulation.initialTargetFinish;
                var finishAtHalfStep = simulation.targetFinishAfterReturningToP6;
                var finishAtFinish = simulation.finalTargetFinish;
                // Target finishes are minutes from baseDate, so dividing by 1440 gives days: a
                // finish 2880 minutes later after progress gives a progressImpact of 2.0.
                var progressImpact = (finishAtHalfStep - finishAtStart) / 1440.0;
                var revisionImpact = (finishAtFinish - finishAtHalfStep) / 1440.0;
                var netImpact = progressImpact + revisionImpact;

                // The revisions are counted for numScheduleRevisions and also mark the activities
                // whose actuals a revision changed improperly.
                var revisions = Simulation.replayedRevisions(simulation);
                var rowBuilder = new ProgressTableRowBuilder
                {
                    actsWithImproperStarts = revisions.OfType<SyntheticEvent.ActualStartImproperlyChanged>().Select(e => e.Item.activityId).ToHashSet(),
                    actsWithImproperFinishes = revisions.OfType<SyntheticEvent.ActualFinishImproperlyChanged>().Select(e => e.Item.activityId).ToHashSet(),
                    beforeActualStarts = before.activityActualStart,
                    afterActualStarts = after.activityActualStart,
                    beforeActualFinishes = before.activityActualFinish,
                    afterActualFinishes = after.activityActualFinish,
                    baseDate = baseDate,
                    fullPeriodPartition = new TimelineAggregation.Interval(before.dataDate, after.dataDate),
                    partitioned = partitioned,
                    timelines = timelines,
                    actCalendars = before.activityCalendarId,
                    diff = diff,
                    calVersions = before.calendarVersion,
                    processedCalendars = processedCalendars,
                    periodStart = before.dataDate,
                    periodFinish = after.dataDate,
                    codes = codes,
                    beforeNameIds = before.activityName,
                    names = names,
                    nearCriticalThreshold = nearCriticalThreshold,
                    vm = vm,
                };
                var rows = new List<ProgressTableEntry>();
                // Walks every activity index; an activity missing from either snapshot gets no
                // row.
                for (var act = 0; act < codes.rawArrayUnsafe.Length; act++)
                {
                    if (!before.activityExists.rawArrayUnsafe[act] || !after.activityExists.rawArrayUnsafe[act])
                        continue;
                    // When a revision changed an activity's actual start improperly, the before
                    // snapshot's start is used instead of the after one; the next line does the
                    // same for finishes.
                    var start = (rowBuilder.actsWithImproperStarts.Contains(act) ? before : after).activityActualStart.rawArrayUnsafe[act];
                    var finish = (rowBuilder.actsWithImproperFinishes.Contains(act) ? before : after).activityActualFinish.rawArrayUnsafe[act];
                    // Keeps activities active during the period: started before its end and
                    // finished after its start. Example: with data dates 1000 and 2000, a start of
                    // 1500 and finish of 2500 is kept, but a finish at exactly 1000 is not.
                    if (start >= after.dataDate || finish <= before.dataDate)
                        continue;
                    // The calendar is reached through activity, then calendar id, then calendar
                    // version in the before snapshot, then processed calendar.
                    var calendar = processedCalendars.rawArrayUnsafe[before.calendarVersion.rawArrayUnsafe[before.activityCalendarId.rawArrayUnsafe[act]].processedCalendarId];
                    var stats = TimelineAggregation.aggregateActivityProgress(before.dataDate, after.dataDate, timelines.intervals.rawArrayUnsafe[act], calendar);
                    rows.Add(rowBuilder.Invoke((act, stats)));
                }
                // Only rows the filter keeps are shown, but every row still goes into the full
                // table built below.
                var shown = rows.Where(NonNegativeDelayFilter.Instance.Invoke).ToArray();

                // The paths at the half-step are the last ones that start before the revisions.
                var paths = simulation.drivingPaths.rawArrayUnsafe.Select((activities, id) => new DrivingPathInfo(activities, id)).ToArray();
                var sequence = simulation.drivingPathsSequence;
                // Used for all three summary paths when the sequence is empty; its id -1 is not a
                // position in paths.
                var none = new DrivingPathInfo(System.Array.Empty<int>(), -1);
                // A path's id is its position in the simulation's drivingPaths array, so an
                // interval's pathsId indexes paths directly.
                DrivingPathInfo pathsOf(Simulation.DrivingPathsInterval interval) => paths[interval.pathsId];
                // One past the last of the numGoEvents events that start at firstGoEventIdx.
                var firstRevisionEvent = simulation.firstGoEventIdx + simulation.numGoEvents;
                // An interval with no lower-bound event also counts as starting before the
                // revisions.
                var atHalfStep = sequence.LastOrDefault(i => !i.lowerBoundEventId_dataDate.IsSome || i.lowerBoundEventId_dataDate.Value < firstRevisionEvent);
                // The first, half-step and last intervals give the paths at the period's start,
                // after progress and at its end.
                var summary = sequence.Length == 0
                    ? new PeriodSummaryDrivingPaths(none, none, none)
                    : new PeriodSummaryDrivingPaths(pathsOf(sequence[0]), pathsOf(atHalfStep), pathsOf(sequence[sequence.Length - 1]));
                // Pairs each interval with the next and keeps only the pairs where the path
                // changes: ids 0, 0, 1, 1, 2 give two changes, 0 to 1 and 1 to 2.
                var changes = sequence.Zip(sequence.Skip(1), (x, y) => Tuple.Create(pathsOf(x), pathsOf(y)))
                    .Where(pair => pair.Item1.drivingPathsId != pair.Item2.drivingPathsId)
                    .Select(DrivingPathsChangeMapping.Instance.Invoke).ToArray();
                // The period's samples run from offset[p] to offset[p+1], or to the end for the
                // last period. Example: offsets 0, 12 and 30 with 45 samples give period 2 samples
                // 30 to 44, which is 15 of them.
                var samplesStart = periodImpactChartSamplesOffset.rawArrayUnsafe[p];
                var samplesEnd = p + 1 < periodImpactChartSamplesOffset.rawArrayUnsafe.Length ? periodImpactChartSamplesOffset.rawArrayUnsafe[p + 1] : impactChartSamples.Length;

                // The gauge scalar spreads 50 pixels over the largest absolute impact, taken as at
                // least 1 day: impacts of 10, -4 and 6 give 5 pixels a day, and impacts all under
                // a day give 50.
                return new PeriodData(
                    p, p + 1, p + 1,
                    baseDate.AddMinutes(before.dataDate), baseDate.AddMinutes(after.dataDate),
                    periodFragments.rawArrayUnsafe[p], targetActivityIdString, nearCriticalThreshold,
                    pushPull(progressImpact), pushPull(revisionImpact), pushPull(netImpact),
                    50.0 / Math.Max(1.0, new[] { progressImpact, revisionImpact, netImpact }.Max(Math.Abs)),
                    progressImpact, revisionImpact, netImpact,
                    baseDate.AddMinutes(finishAtStart), baseDate.AddMinutes(finishAtHalfStep), baseDate.AddMinutes(finishAtFinish),
                    revisions.Length,
                    shown, shown.Select(r => r.actId).ToArray(), rows.Select(r => new FullProgressTableEntry(r)).ToArray(),
                    summary, paths,
                    new ImpactChartData(impactChartSamples.Slice(samplesStart, samplesEnd - samplesStart), changes),
                    vm);
            }

            /// <summary>
            /// Positive days push the finish and negative days pull it, with the other side set to
            /// 0; the label rounds the size, so -2.6 gives push 0, pull 2.6 and a 3-day label.
            /// </summary>
            static PushPullSummary pushPull(double days) =>
                new PushPullSummary(Math.Max(0, days), Math.Max(0, -days), days, Helpers.getDaysString((int)Math.Round(Math.Abs(days))));
        }

        public partial class TextMeasurer
        {
            /// <summary>Measures with the given font, which the measurer disposes of.</summary>
            public TextMeasurer(System.Drawing.Font font)
            {
                // Ownership of the font passes to the measurer, and Dispose releases it.
                this.font = font;
            }

            public void Dispose() => font.Dispose();
        }

        public partial class BrowseExportPathCommand
        {
            public BrowseExportPathCommand(ExportVM vm)
            {
                this.vm = vm;
                // ev backs CanExecuteChanged; handlers attach to and detach from its published
                // event.
                ev = new Microsoft.FSharp.Control.FSharpEvent<EventHandler, EventArgs>();
            }

            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            /// <summary>
            /// The folder can be browsed whatever the parameter.
            /// </summary>
            public bool CanExecute(object parameter) => true;

            /// <summary>Lets the user pick the export folder, starting from the current one.</summary>
            public void Execute(object parameter)
            {
                // A null export path starts the dialog with an empty SelectedPath, and using
                // disposes the dialog when Execute returns.
                using var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = vm.ExportPath ?? "" };
                // Only OK assigns the path, so cancelling leaves ExportPath as it was.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    vm.ExportPath = dialog.SelectedPath;
            }
        }
    }
}
