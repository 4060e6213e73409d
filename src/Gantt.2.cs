using Da.Shared;
using Primavera.Scheduling;

namespace Da
{
    public static partial class Gantt
    {
        /// <summary>
        /// The row geometry of each activity of a scheduled period (index = activity id), with the
        /// incoming and outgoing links of each row filled from the period's engine outputs.
        /// </summary>
        public static RowGeometry[] buildActivityRows(ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
            ForwardPassOutput forwardPass, BackwardPassOutput backwardPass)
        {
            var activities = schedule.activities.rawArrayUnsafe;
            var rows = new RowGeometry[activities.Length];
            for (var actId = 0; actId < activities.Length; actId++)
            {
                rows[actId] = new RowGeometry();
                updateRowLinks(schedule, schedule.activities, schedule.remLags, forwardPass.relDrivingDates,
                    forwardPass.relDrivingDateIsActive, forwardPass.relIsDriving, backwardPass.actStartIsWeaklyCritical,
                    backwardPass.actFinishIsWeaklyCritical, rows[actId], actId, activities[actId], null);
            }
            return rows;
        }
    }
}
