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

        public ProjectInfo(int id, string shortName, DateTime dataDate, DateTime planStart, int defaultCalendarId)
        {
            Id = id;
            ShortName = shortName;
            DataDate = dataDate;
            PlanStart = planStart;
            DefaultCalendarId = defaultCalendarId;
        }
    }
}
