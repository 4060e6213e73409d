using System;

namespace Primavera
{
    /// <summary>A row of the PROJECT table of a .xer file.</summary>
    public sealed class ProjectInfo
    {
        public int Id { get; }
        public string ShortName { get; }
        /// <summary>The data date: last_recalc_date.</summary>
        public DateTime DataDate { get; }
        public DateTime PlanStart { get; }
        public int DefaultCalendarId { get; }
        /// <summary>sched_lag_early_start_flag: Y ignores retained logic for start-to-start lags.</summary>
        public StartToStartLagMode StartToStartLagMode { get; }
        /// <summary>sched_progress_override and sched_retained_logic.</summary>
        public ProgressedSchedulingMode ProgressedSchedulingMode { get; }
        /// <summary>sched_outer_depend_type SD_None: relationships to and from other projects are ignored.</summary>
        public bool IgnoreExternalRelationships { get; }

        public ProjectInfo(int id, string shortName, DateTime dataDate, DateTime planStart, int defaultCalendarId)
            : this(id, shortName, dataDate, planStart, defaultCalendarId,
                StartToStartLagMode.UseStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling, ProgressedSchedulingMode.RetainedLogic, false)
        {
        }

        public ProjectInfo(int id, string shortName, DateTime dataDate, DateTime planStart, int defaultCalendarId,
            StartToStartLagMode startToStartLagMode, ProgressedSchedulingMode progressedSchedulingMode, bool ignoreExternalRelationships)
        {
            Id = id;
            ShortName = shortName;
            DataDate = dataDate;
            PlanStart = planStart;
            DefaultCalendarId = defaultCalendarId;
            StartToStartLagMode = startToStartLagMode;
            ProgressedSchedulingMode = progressedSchedulingMode;
            IgnoreExternalRelationships = ignoreExternalRelationships;
        }
    }
}
