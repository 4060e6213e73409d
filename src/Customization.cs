using UtilFs.Collections;

namespace Da
{
    /// <summary>The user's settings applied to the diff of each period.</summary>
    public static class Customization
    {
        /// <summary>
        /// Per activity, the remaining working minutes at which a started activity stops progressing
        /// (stalls) until its actual finish; 0 (the default) stalls it only when none is left.
        /// </summary>
        public sealed record StallSettings(TypedIndexArray<int> actDaysBeforeStall);

        /// <summary>Per activity, the remaining duration that out-of-sequence progress cannot consume (default 0).</summary>
        public sealed record ActivityCustomizations(TypedIndexArray<int> oosPermanentImpacts);

        /// <summary>
        /// One period of the analysis: the snapshots at its start and finish, the structure it
        /// starts with, the actual starts and finishes recorded inside it, and the activities
        /// already in progress at its start (exempt from stall tracking).
        /// </summary>
        public sealed record CustomizedDiff(
            int periodIdx,
            Types.ScheduleSnapshot snapshotBefore,
            Types.ScheduleSnapshot snapshotAfter,
            ScheduleStructure.StructuredProject structure,
            ActivityStartedEvent[] actualStarts,
            ActivityFinishedEvent[] actualFinishes,
            int[] stallExemptActivities,
            StallSettings stallSettings,
            ActivityCustomizations activities);
    }
}
