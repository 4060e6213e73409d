using System;
using System.Collections.Generic;
using System.Linq;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;

namespace Da.Report
{
    /// <summary>
    /// Clips the simulation's per-activity timelines and calendar working time to a period's
    /// chart window and sums them up for the progress table. Dates are minutes from the base date.
    /// </summary>
    public static class TimelineAggregation
    {
        /// <summary>A span [start, finish) of minutes.</summary>
        public readonly record struct Interval(int start, int finish);

        /// <summary>
        /// A span of an activity's timeline: it consumed duration (the simulation moved it on) or,
        /// for a gap, it was suspended. What is left of its working time in progress is its delay.
        /// </summary>
        public readonly record struct TimelineInterval(int start, int finish, bool isGap);

        /// <summary>Per activity, the timeline intervals and instants (out-of-sequence consumption), each sorted.</summary>
        public sealed record ActivityTimelines(TypedIndexArray<TimelineInterval[]> intervals, TypedIndexArray<int[]> instants);

        /// <summary>
        /// The timelines of a period's simulation: each activity's duration-consumption intervals,
        /// its suspension in the snapshot at the period finish as a gap (to the resume date, or
        /// open), and its out-of-sequence consumption instants.
        /// </summary>
        public static ActivityTimelines ofSimulation(Simulation.DiffSimulation simulation, Types.ScheduleSnapshot after)
        {
            var n = after.activityExists.rawArrayUnsafe.Length;
            var intervals = Enumerable.Range(0, n).Select(_ => new List<TimelineInterval>()).ToArray();
            foreach (var consumption in simulation.consumptionIntervals)
                foreach (var act in consumption.activityIds)
                    intervals[act].Add(new TimelineInterval(consumption.start, consumption.finish, false));
            foreach (var (act, (suspend, resume)) in after.activitySuspendResume)
                if (suspend != int.MinValue)
                    intervals[act].Add(new TimelineInterval(suspend, resume == int.MinValue ? int.MaxValue : resume, true));
            var instants = simulation.oosConsumptionInstants.ToLookup(i => i.activity, i => i.instant);
            return new ActivityTimelines(
                new TypedIndexArray<TimelineInterval[]>(intervals.Select(l => l.OrderBy(i => i.start).ToArray()).ToArray()),
                new TypedIndexArray<int[]>(Enumerable.Range(0, n).Select(a => instants[a].OrderBy(t => t).ToArray()).ToArray()));
        }

        /// <summary>
        /// The working minutes of an activity's timeline intervals in a period: TotalDelayMinutes
        /// (the name the progress table reads) those it consumed duration in, TotalGapSizeInMinutes
        /// those it was suspended in.
        /// </summary>
        public sealed record ActivityProgressStats(int TotalDelayMinutes, int TotalGapSizeInMinutes);

        /// <summary>The working intervals of the calendar inside [start, finish).</summary>
        public static Interval[] windowCalendarWorkingIntervals(int start, int finish, ProcessedCalendar calendar)
        {
            var intervals = new List<Interval>();
            var t = calendar.NextWorkingMinute(start);
            while (t < finish)
            {
                var end = t + calendar.GetRealTimeDistanceToNextNonworkingPeriodUnsafe(t);
                intervals.Add(new Interval(t, Math.Min(end, finish)));
                t = calendar.NextWorkingMinute(end);
            }
            return intervals.ToArray();
        }

        /// <summary>The intervals that overlap [start, finish), clipped to it.</summary>
        public static TimelineInterval[] windowActivityTimelineIntervals(int start, int finish, TimelineInterval[] intervals) =>
            intervals.Where(i => i.start < finish && i.finish > start)
                .Select(i => new TimelineInterval(Math.Max(i.start, start), Math.Min(i.finish, finish), i.isGap))
                .ToArray();

        /// <summary>
        /// The instants in [start, finish); the first period also takes those before it and the
        /// last period those at or after its finish, so every instant lands in one period.
        /// </summary>
        public static int[] windowActivityTimelineInstants(int start, bool isFirst, int finish, bool isLast, int[] instants) =>
            instants.Where(t => (isFirst || t >= start) && (isLast || t < finish)).ToArray();

        /// <summary>Working minutes of the consumption and gap intervals inside [start, finish) on the calendar.</summary>
        public static ActivityProgressStats aggregateActivityProgress(int start, int finish, TimelineInterval[] intervals, ProcessedCalendar calendar)
        {
            var consumed = 0;
            var gap = 0;
            foreach (var i in windowActivityTimelineIntervals(start, finish, intervals))
            {
                var minutes = calendar.GetWorkingMinutesBetween(i.start, i.finish);
                if (i.isGap)
                    gap += minutes;
                else
                    consumed += minutes;
            }
            return new ActivityProgressStats(consumed, gap);
        }
    }
}
