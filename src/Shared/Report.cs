using System;
using System.Collections;
using Da.Report;
using Microsoft.FSharp.Core;

namespace Da.Shared
{
    /// <summary>A piece of report text; emphasized pieces are shown in bold.</summary>
    public sealed record TextFragment(string text, bool isEmphasized);

    /// <summary>
    /// An impact split into the days it pushed (delayed) and pulled (recovered) the target, the
    /// net of the two, and the label shown with it.
    /// </summary>
    public readonly record struct PushPullSummary(double push, double pull, double net, string label)
    {
        public bool Equals(object obj, IEqualityComparer comp) => obj is PushPullSummary other && Equals(other);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>
    /// One row of a period's progress table: the activity, its delay in work days over the
    /// period, the aggregated timeline stats and the timeline drawn beside it.
    /// </summary>
    public sealed record ProgressTableEntry(
        bool isTel, int actId, string code, string name, double delay,
        TimelineAggregation.ActivityProgressStats stats, ActivityTimelineData timeline,
        FSharpValueOption<string> nearCriticalThreshold, ReportDataVM vm);

    /// <summary>A row of the full progress table: every activity in progress in the period, whatever its delay.</summary>
    public sealed record FullProgressTableEntry(ProgressTableEntry entry);

    /// <summary>A set of driving paths of the simulation: its activities and its id.</summary>
    public sealed record DrivingPathInfo(int[] activities, int drivingPathsId);

    /// <summary>The driving paths at the period start, at the half-step (after the progress) and at the finish.</summary>
    public sealed record PeriodSummaryDrivingPaths(DrivingPathInfo atStart, DrivingPathInfo atHalfStep, DrivingPathInfo atFinish)
    {
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as PeriodSummaryDrivingPaths);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>The target finish (minutes from the base date) at one date of the analysis.</summary>
    public readonly record struct ImpactChartSample(int date, int targetFinish);

    /// <summary>A change of the driving paths: the new paths' id and the activities before and after.</summary>
    public sealed record ImpactChartDrivingPathsChange(int drivingPathsId, int[] activitiesBefore, int[] activitiesAfter);

    /// <summary>The samples of one period's impact chart and the driving-path changes in it.</summary>
    public sealed record ImpactChartData(ReadOnlyMemory<ImpactChartSample> samples, ImpactChartDrivingPathsChange[] drivingPathsChanges)
    {
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ImpactChartData);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>
    /// What a progress row draws: the working intervals of the activity's calendar, its timeline
    /// intervals and instants, all clipped to the chart window, and its actual dates.
    /// </summary>
    public sealed record ActivityTimelineData(
        int actId, DateTime baseDate, int chartStart, int chartFinish,
        TimelineAggregation.Interval[] workingIntervals, TimelineAggregation.TimelineInterval[] timelineIntervals,
        int[] timelineInstants, int actualStart, int actualFinish);

    /// <summary>A date range of a chart's time scale.</summary>
    public sealed record TimescaleRange(DateTime start, DateTime finish);

    public static class Helpers
    {
        /// <summary>P6's date format, with the time when it is not midnight: "05-Mar-24" or "05-Mar-24 13:30".</summary>
        public static string getP6DateOrDateTimeString(DateTime date) =>
            date.ToString(date.TimeOfDay == TimeSpan.Zero ? "dd-MMM-yy" : "dd-MMM-yy HH:mm");

        /// <summary>"1 day", "3 days".</summary>
        public static string getDaysString(int days) => days == 1 ? "1 day" : $"{days} days";
    }

    public static class Serialization
    {
        public static class Bool
        {
            /// <summary>"true" or "false" in any case; anything else gives no value.</summary>
            public static FSharpValueOption<bool> deserialize(string text) =>
                bool.TryParse(text, out var value) ? FSharpValueOption<bool>.NewValueSome(value) : FSharpValueOption<bool>.ValueNone;
        }
    }
}
