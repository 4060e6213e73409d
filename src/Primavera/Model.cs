using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Primavera
{
    /// <summary>
    /// P6 activity types (task_type). The values fit in three bits, as the engine packs them into
    /// ActivityInputs.predsOffset_activityType. A start milestone (1) has no finish and a finish
    /// milestone (2) no start of its own. HiddenRda is a resource-dependent activity (TT_Rsrc):
    /// its dates follow resource calendars and assignments that a .xer analysis does not hold.
    /// </summary>
    public enum ActivityType
    {
        TaskDependent = 0,
        StartMilestone = 1,
        FinishMilestone = 2,
        LevelOfEffort = 3,
        WbsSummary = 4,
        HiddenRda = 5,
    }

    /// <summary>The relationship types in the order of the two type bits of a packed relationship.</summary>
    public enum RelationshipType
    {
        FinishToStart = 0,
        StartToStart = 1,
        FinishToFinish = 2,
        StartToFinish = 3,
    }

    /// <summary>
    /// Schedule option sched_lag_early_start_flag: whether start-to-start lags count from the
    /// actual start of an in-progress predecessor or are ignored under retained logic.
    /// </summary>
    public enum StartToStartLagMode
    {
        UseStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling = 0,
        IgnoreStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling = 1,
    }

    /// <summary>Schedule option sched_progress_override / sched_retained_logic for out-of-sequence progress.</summary>
    public enum ProgressedSchedulingMode
    {
        RetainedLogic = 0,
        ProgressOverride = 1,
        ActualDates = 2,
    }

    /// <summary>
    /// An activity's primary constraint (cstr_type and cstr_date). The tag is the kind that the
    /// engine packs into the low three bits of ActivityInputs.exists_activityConstraint; 5 is
    /// as-late-as-possible, which has no date.
    /// </summary>
    [Serializable]
    public sealed class ActivityConstraint : IEquatable<ActivityConstraint>, System.Collections.IStructuralEquatable
    {
        public const int NoConstraintTag = 0;
        public const int StartOnTag = 1;
        public const int StartOnOrAfterTag = 2;
        public const int StartOnOrBeforeTag = 3;
        public const int FinishOnTag = 4;
        public const int AsLateAsPossibleTag = 5;
        public const int FinishOnOrAfterTag = 6;
        public const int FinishOnOrBeforeTag = 7;

        public int Tag { get; }
        /// <summary>The constraint date; DateTime.MinValue for NoConstraint and AsLateAsPossible.</summary>
        public DateTime Item { get; }

        ActivityConstraint(int tag, DateTime item)
        {
            Tag = tag;
            Item = item;
        }

        public static ActivityConstraint NoConstraint { get; } = new ActivityConstraint(NoConstraintTag, DateTime.MinValue);
        public static ActivityConstraint AsLateAsPossible { get; } = new ActivityConstraint(AsLateAsPossibleTag, DateTime.MinValue);
        public static ActivityConstraint NewStartOn(DateTime item) => new ActivityConstraint(StartOnTag, item);
        public static ActivityConstraint NewStartOnOrAfter(DateTime item) => new ActivityConstraint(StartOnOrAfterTag, item);
        public static ActivityConstraint NewStartOnOrBefore(DateTime item) => new ActivityConstraint(StartOnOrBeforeTag, item);
        public static ActivityConstraint NewFinishOn(DateTime item) => new ActivityConstraint(FinishOnTag, item);
        public static ActivityConstraint NewFinishOnOrAfter(DateTime item) => new ActivityConstraint(FinishOnOrAfterTag, item);
        public static ActivityConstraint NewFinishOnOrBefore(DateTime item) => new ActivityConstraint(FinishOnOrBeforeTag, item);

        public bool IsNoConstraint => Tag == NoConstraintTag;
        public bool IsAsLateAsPossible => Tag == AsLateAsPossibleTag;

        public bool Equals(ActivityConstraint other) => other != null && Tag == other.Tag && Item == other.Item;

        public override bool Equals(object obj) => Equals(obj as ActivityConstraint);

        public bool Equals(object other, System.Collections.IEqualityComparer comp) => Equals(other as ActivityConstraint);

        public override int GetHashCode() => HashCode.Combine(Tag, Item);

        public int GetHashCode(System.Collections.IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>A working period of a day, in minutes from midnight (finish exclusive).</summary>
    public readonly struct WorkShift
    {
        public int StartMinute { get; }
        public int FinishMinute { get; }

        public WorkShift(int startMinute, int finishMinute)
        {
            StartMinute = startMinute;
            FinishMinute = finishMinute;
        }
    }

    /// <summary>A calendar's hours per day, week, month and year (day_hr_cnt, week_hr_cnt, month_hr_cnt, year_hr_cnt).</summary>
    public sealed class TimeConversionFactors
    {
        public double HoursPerDay { get; }
        public double HoursPerWeek { get; }
        public double HoursPerMonth { get; }
        public double HoursPerYear { get; }

        public TimeConversionFactors(double hoursPerDay, double hoursPerWeek, double hoursPerMonth, double hoursPerYear)
        {
            HoursPerDay = hoursPerDay;
            HoursPerWeek = hoursPerWeek;
            HoursPerMonth = hoursPerMonth;
            HoursPerYear = hoursPerYear;
        }
    }

    /// <summary>
    /// A row of the CALENDAR table. WorkWeek holds the shifts of each day, indexed by DayOfWeek
    /// (Sunday = 0); Exceptions replace the shifts of single dates (an empty array is a holiday).
    /// </summary>
    public sealed class Calendar
    {
        public int Id { get; }
        public string Name { get; }
        public WorkShift[][] WorkWeek { get; }
        public Dictionary<DateTime, WorkShift[]> Exceptions { get; }
        public TimeConversionFactors ConversionFactors { get; }

        public Calendar(int id, string name, WorkShift[][] workWeek, Dictionary<DateTime, WorkShift[]> exceptions, TimeConversionFactors conversionFactors)
        {
            Id = id;
            Name = name;
            WorkWeek = workWeek;
            Exceptions = exceptions;
            ConversionFactors = conversionFactors;
        }
    }

    /// <summary>A row of the PROJWBS table; ParentId is -1 for the project's root node.</summary>
    public sealed class WbsNode
    {
        public int Id { get; }
        public int ParentId { get; }
        public string Code { get; }
        public string Name { get; }

        public WbsNode(int id, int parentId, string code, string name)
        {
            Id = id;
            ParentId = parentId;
            Code = code;
            Name = name;
        }
    }

    /// <summary>
    /// A row of the TASK table. Durations are in working minutes; the dates are as the file gives
    /// them.
    /// </summary>
    public sealed class Activity
    {
        public int Id { get; }
        public string Code { get; }
        public string Name { get; }
        public ActivityType ActivityType { get; }
        public int CalendarId { get; }
        public int WbsId { get; }
        public int OriginalDuration { get; }
        public int RemainingDuration { get; }
        public FSharpValueOption<DateTime> ActualStart { get; }
        public FSharpValueOption<DateTime> ActualFinish { get; }
        public ActivityConstraint Constraint { get; }
        public FSharpValueOption<DateTime> SuspendDate { get; }
        public FSharpValueOption<DateTime> ResumeDate { get; }
        public FSharpValueOption<DateTime> ExternalEarlyStart { get; }

        public Activity(int id, string code, string name, ActivityType activityType, int calendarId, int wbsId,
            int originalDuration, int remainingDuration, FSharpValueOption<DateTime> actualStart, FSharpValueOption<DateTime> actualFinish,
            ActivityConstraint constraint, FSharpValueOption<DateTime> suspendDate, FSharpValueOption<DateTime> resumeDate,
            FSharpValueOption<DateTime> externalEarlyStart)
        {
            Id = id;
            Code = code;
            Name = name;
            ActivityType = activityType;
            CalendarId = calendarId;
            WbsId = wbsId;
            OriginalDuration = originalDuration;
            RemainingDuration = remainingDuration;
            ActualStart = actualStart;
            ActualFinish = actualFinish;
            Constraint = constraint;
            SuspendDate = suspendDate;
            ResumeDate = resumeDate;
            ExternalEarlyStart = externalEarlyStart;
        }
    }

    /// <summary>A row of the TASKPRED table; Lag is in working minutes of the lag calendar.</summary>
    public sealed class Relationship
    {
        public int Id { get; }
        public int PredecessorId { get; }
        public int SuccessorId { get; }
        public RelationshipType Type { get; }
        public int Lag { get; }

        public Relationship(int id, int predecessorId, int successorId, RelationshipType type, int lag)
        {
            Id = id;
            PredecessorId = predecessorId;
            SuccessorId = successorId;
            Type = type;
            Lag = lag;
        }
    }

    /// <summary>
    /// One project of a .xer file with what the analysis reads of it. A relationship whose
    /// other end is in another project of the file is kept, with that activity's id.
    /// </summary>
    public sealed class Schedule
    {
        public ProjectInfo Project { get; }
        public TypedIndexArray<Activity> Activities { get; }
        public TypedIndexArray<Relationship> Relationships { get; }
        public TypedIndexArray<Calendar> Calendars { get; }
        public TypedIndexArray<WbsNode> WbsNodes { get; }

        public Schedule(ProjectInfo project, TypedIndexArray<Activity> activities, TypedIndexArray<Relationship> relationships,
            TypedIndexArray<Calendar> calendars, TypedIndexArray<WbsNode> wbsNodes)
        {
            Project = project;
            Activities = activities;
            Relationships = relationships;
            Calendars = calendars;
            WbsNodes = wbsNodes;
        }
    }
}
