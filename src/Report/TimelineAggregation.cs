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
        /// A span the simulation recorded on an activity: a delay it already puts down to another
        /// cause (e.g. a stalled predecessor) or a gap (the activity was not meant to progress,
        /// e.g. suspended). What is left of the activity's working time in a period is its own delay.
        /// </summary>
        public readonly record struct TimelineInterval(int start, int finish, bool isGap);

        /// <summary>Per activity, the recorded intervals and instants (dates of recorded events), each sorted.</summary>
        public sealed record ActivityTimelines(TypedIndexArray<TimelineInterval[]> intervals, TypedIndexArray<int[]> instants);

        /// <summary>The working minutes of an activity's delay intervals and gap intervals in a period.</summary>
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

        /// <summary>Working minutes of the delay and gap intervals inside [start, finish) on the calendar.</summary>
        public static ActivityProgressStats aggregateActivityProgress(int start, int finish, TimelineInterval[] intervals, ProcessedCalendar calendar)
        {
            var delay = 0;
            var gap = 0;
            foreach (var i in windowActivityTimelineIntervals(start, finish, intervals))
            {
                var minutes = calendar.GetWorkingMinutesBetween(i.start, i.finish);
                if (i.isGap)
                    gap += minutes;
                else
                    delay += minutes;
            }
            return new ActivityProgressStats(delay, gap);
        }
    }
}
