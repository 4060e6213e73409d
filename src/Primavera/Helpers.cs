/*
 * Returns each activity's predecessor and successor relationships as ArraySegment views over the
 * schedule's shared arrays, without copying; the engine's passes walk them. The predecessor offset
 * sits above the three low bits that hold the activity type, hence the shift by 3.
 */
using System;
using Primavera.Scheduling;

namespace Primavera
{
    /// <summary>
    /// For example, predsOffset_activityType 43 (binary 101011) gives predecessor offset 5 and
    /// activity type 3, level of effort.
    /// </summary>
    public static class Helpers
    {
        /// <summary>The activity's predecessor list (relatedId = predecessor).</summary>
        public static ArraySegment<RelationshipInputs> getActivityPredecessorRelationships<TCal>(ScheduleInputs<TCal> schedule, ActivityInputs activity) =>
            new ArraySegment<RelationshipInputs>(schedule.predecessorRelationships.rawArrayUnsafe, activity.predsOffset_activityType >> 3, activity.predsCount);

        /// <summary>The activity's successor list (relatedId = successor).</summary>
        public static ArraySegment<RelationshipInputs> getActivitySuccessorRelationships<TCal>(ScheduleInputs<TCal> schedule, ActivityInputs activity) =>
            new ArraySegment<RelationshipInputs>(schedule.successorRelationships, activity.succsOffset, activity.succsCount);
    }
}
