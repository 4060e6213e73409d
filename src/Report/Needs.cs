using Primavera.Scheduling;
using UtilFs.Collections;

namespace Da
{
    // Stand-ins the report needs from the simulation's area until it provides them.
    public static partial class DelayCalculation
    {
        /// <summary>One scheduled state: the engine's inputs and the outputs of its run.</summary>
        public sealed class CachedScheduleInputsAndOutputs
        {
            public ScheduleInputs<Types.UnifiedCalendarVersion> inputs;
            public ForwardPassOutput forward;
            public BackwardPassOutput backward;
        }

        /// <summary>
        /// Per period (indexed by the diff's periodIdx), the scheduled states at the period start,
        /// at the half-step (the start with the period's progress applied) and at the finish (after
        /// the revisions), and the activity timelines the simulation recorded.
        /// </summary>
        public sealed class ScheduleInputsOutputsCache
        {
            public TypedIndexArray<CachedScheduleInputsAndOutputs> periodStart;
            public TypedIndexArray<CachedScheduleInputsAndOutputs> halfStep;
            public TypedIndexArray<CachedScheduleInputsAndOutputs> periodFinish;
            public Report.TimelineAggregation.ActivityTimelines timelines;
        }
    }
}

namespace Da.Report.Export
{
    /// <summary>A revision event with the properties it is listed with.</summary>
    public sealed record bep<TEvent, TProps>(TEvent @event, TProps props);
}
