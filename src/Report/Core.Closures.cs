/*
 * Holds the F# function objects that the report core uses to turn activity stats into progress
 * table rows and per-period data. The row builder takes an activity index with its progress stats
 * and picks actual dates. It windows calendar and timeline data to the full period partition and
 * converts the delay left over into working days. Smaller singletons pair driving paths, keep
 * entries with non-negative delay and parse bool strings. A text width measurer, export command
 * state and a workbook path interface sit alongside them.
 */
using System;
using System.Windows.Input;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;
using Da.Shared;

namespace Da.Report
{
    public static partial class Core
    {
        internal sealed partial class ProgressTableRowBuilder : FSharpFunc<(int, TimelineAggregation.ActivityProgressStats), ProgressTableEntry>
        {
            public override ProgressTableEntry Invoke((int, TimelineAggregation.ActivityProgressStats) _arg1)
            {
                var stats = _arg1.Item2;

                var i = _arg1.Item1;

                var actualStart = actsWithImproperStarts.Contains(i) ?
                    beforeActualStarts.rawArrayUnsafe[i] : afterActualStarts.rawArrayUnsafe[i];

                var actualFinish = actsWithImproperFinishes.Contains(i) ?
                    beforeActualFinishes.rawArrayUnsafe[i] : afterActualFinishes.rawArrayUnsafe[i];

                // The calendar is found through a chain of lookups: activity to calendar version,
                // then its processed calendar id, then the processed calendar itself.
                var workingIntervals = TimelineAggregation.windowCalendarWorkingIntervals(
                    fullPeriodPartition.start, fullPeriodPartition.finish,
                    processedCalendars.rawArrayUnsafe[calVersions.rawArrayUnsafe[actCalendars.rawArrayUnsafe[i]].processedCalendarId]);

                var timelineIntervals = TimelineAggregation.windowActivityTimelineIntervals(fullPeriodPartition.start, fullPeriodPartition.finish,
                    timelines.intervals.rawArrayUnsafe[i]);

                // The first and last periods get distinct instant windowing, keyed on the diff
                // index against the last slot of partitioned.diffs.
                var isFirst = diff.periodIdx == 0;

                // The last period is the one whose index equals the last slot of
                // partitioned.diffs; with a single diff, both isFirst and isLast are true.
                var isLast = diff.periodIdx == partitioned.diffs.rawArrayUnsafe.Length - 1;

                var timelineInstants = TimelineAggregation.windowActivityTimelineInstants(fullPeriodPartition.start, isFirst, fullPeriodPartition.finish, isLast,
                    timelines.instants.rawArrayUnsafe[i]);

                var timelineData = new Da.Shared.ActivityTimelineData(
                    i, baseDate, fullPeriodPartition.start, fullPeriodPartition.finish, workingIntervals, timelineIntervals,
                    timelineInstants, actualStart, actualFinish);

                var cv = calVersions.rawArrayUnsafe[actCalendars.rawArrayUnsafe[i]];

                var oldestPrjCalVersion = cv.processedCalendarId;

                var cal = processedCalendars.rawArrayUnsafe[oldestPrjCalVersion];

                var convFactors = cv.conversionFactors;

                int finalDelayMin;

                // An activity lying wholly outside the period adds no delay; the comparisons are
                // inclusive, so an activity that starts exactly at periodFinish counts as outside.
                if (actualStart >= periodFinish
                    || actualFinish <= periodStart)
                {
                    finalDelayMin = 0;
                }
                else
                {
                    // The period is clipped to the activity's actual span; for example, a period
                    // from 08:00 to 17:00 and actuals from 10:00 to 20:00 give a window from 10:00
                    // to 17:00, measured in calendar working minutes.
                    var periodStart_ = periodStart < actualStart ? actualStart : periodStart;

                    var periodFinish_ = periodFinish < actualFinish ? periodFinish : actualFinish;

                    finalDelayMin = cal.GetWorkingMinutesBetween(periodStart_, periodFinish_);
                }

                // Rows built here are never flagged as TEL.
                var isTel = false;

                var actCode = codes.rawArrayUnsafe[i];

                // The name is resolved through the before name ids, even when the dates came from
                // the after arrays.
                var nameId = beforeNameIds.rawArrayUnsafe[i];

                var actName = names.rawArrayUnsafe[nameId];

                // Known delay and gap minutes are removed before converting to days; for example,
                // 960 minus 300 minus 180 gives 480 minutes, and with 8 hours per day that is 480
                // / 480 = 1.0 working day.
                var finalDelayWorkDays = (finalDelayMin
                    - stats.TotalDelayMinutes
                    - stats.TotalGapSizeInMinutes)
                / (convFactors.HoursPerDay * 60.0);

                return new ProgressTableEntry(isTel, i,
                    actCode, actName, finalDelayWorkDays, stats, timelineData, nearCriticalThreshold, vm);
            }
        }

        /// <summary>
        /// Pairs a previous and a new driving path into one change record, taking the paths id from the new
        /// path and the activities from both.
        /// </summary>
        [Serializable]
        internal sealed class DrivingPathsChangeMapping : FSharpFunc<Tuple<DrivingPathInfo, DrivingPathInfo>, ImpactChartDrivingPathsChange>
        {
            /// <summary>
            /// Item1 is the previous path and Item2 the new one; only the new path supplies the
            /// paths id.
            /// </summary>
            public override ImpactChartDrivingPathsChange Invoke(Tuple<DrivingPathInfo, DrivingPathInfo> tupledArg)
            {
                var previous = tupledArg.Item1;

                var current = tupledArg.Item2;

                return new ImpactChartDrivingPathsChange(current.drivingPathsId, previous.activities, current.activities);
            }

            internal static readonly DrivingPathsChangeMapping Instance = new DrivingPathsChangeMapping();
        }

        [Serializable]
        internal sealed class NonNegativeDelayFilter : FSharpFunc<ProgressTableEntry, bool>
        {
            public override bool Invoke(ProgressTableEntry entry)
            {
                // Entries with zero delay are kept along with positive ones.
                return entry.delay >= 0;
            }

            internal static readonly NonNegativeDelayFilter Instance = new NonNegativeDelayFilter();
        }

        [Serializable]
        internal sealed partial class PeriodDataBuilder : OptimizedClosures.FSharpFunc<int, Customization.CustomizedDiff, PeriodData>
        {
            /// <summary>
            /// Each field holds a constructor argument unchanged, for use when the builder is
            /// invoked with a period index and a customized diff.
            /// </summary>
            public DelayCalculation.ScheduleInputsOutputsCache scheduleCache;

            public DelayCalculation.PartitionedDataset partitioned;

            public DateTime baseDate;

            public FSharpValueOption<string> targetActivityIdString;

            public FSharpValueOption<string> nearCriticalThreshold;

            public TypedIndexArray<Da.Shared.TextFragment[]> periodFragments;

            public TypedIndexArray<string> codes;

            public TypedIndexArray<string> names;

            public TypedIndexArray<ProcessedCalendar> processedCalendars;

            public ReportDataVM vm;

            public TypedIndexArray<int> periodImpactChartSamplesOffset;

            public ReadOnlyMemory<ImpactChartSample> impactChartSamples;

            internal PeriodDataBuilder(DelayCalculation.ScheduleInputsOutputsCache scheduleCache, DelayCalculation.PartitionedDataset partitioned, DateTime baseDate, FSharpValueOption<string> targetActivityIdString, FSharpValueOption<string> nearCriticalThreshold, TypedIndexArray<Da.Shared.TextFragment[]> periodFragments, TypedIndexArray<string> codes, TypedIndexArray<string> names, TypedIndexArray<ProcessedCalendar> processedCalendars, ReportDataVM vm, TypedIndexArray<int> periodImpactChartSamplesOffset, ReadOnlyMemory<ImpactChartSample> impactChartSamples)
            {
                this.scheduleCache = scheduleCache;
                this.partitioned = partitioned;
                this.baseDate = baseDate;
                this.targetActivityIdString = targetActivityIdString;
                this.nearCriticalThreshold = nearCriticalThreshold;
                this.periodFragments = periodFragments;
                this.codes = codes;
                this.names = names;
                this.processedCalendars = processedCalendars;
                this.vm = vm;
                this.periodImpactChartSamplesOffset = periodImpactChartSamplesOffset;
                this.impactChartSamples = impactChartSamples;
            }
        }

        [Serializable]
        internal sealed class FirstBoolDeserializer : FSharpFunc<string, FSharpValueOption<bool>>
        {
            /// <summary>
            /// Delegates to Serialization.Bool.deserialize, which returns a value option.
            /// </summary>
            public override FSharpValueOption<bool> Invoke(string str)
            {
                return Serialization.Bool.deserialize(str);
            }

            internal static readonly FirstBoolDeserializer Instance = new FirstBoolDeserializer();
        }

        [Serializable]
        internal sealed class SecondBoolDeserializer : FSharpFunc<string, FSharpValueOption<bool>>
        {
            /// <summary>
            /// This does the same as FirstBoolDeserializer, through a separate instance.
            /// </summary>
            public override FSharpValueOption<bool> Invoke(string str)
            {
                return Serialization.Bool.deserialize(str);
            }

            internal static readonly SecondBoolDeserializer Instance = new SecondBoolDeserializer();
        }

        [Serializable]
        public partial class TextMeasurer : IDisposable
        {
            internal System.Drawing.Font font;

            /// <summary>
            /// Measures text with the stored font, which must be set before this is called, and
            /// returns the width in pixels that TextRenderer reports for the rendered string.
            /// </summary>
            public int GetSingleLineWidth(string text)
            {
                var measurement = System.Windows.Forms.TextRenderer.MeasureText(text, font);

                return measurement.Width;
            }
        }

        [Serializable]
        public partial class BrowseExportPathCommand : ICommand
        {
            internal ExportVM vm;

            internal FSharpEvent<EventHandler, EventArgs> ev;
        }

        /// <summary>
        /// Supplies output file paths for the overview, for each period and for the progress tables
        /// legend.
        /// </summary>
        public interface WorkbookPaths
        {
            string OverviewPath
            { get; }

            string GetPeriodPath(PeriodData p);

            string ProgressTablesLegendPath { get; }
        }
    }
}
