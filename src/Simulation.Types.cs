using System;
using System.Collections;
using System.Collections.Generic;
using Da.Shared;
using Microsoft.FSharp.Core;
using Primavera.Scheduling;
using UtilFs.Collections;

namespace Da
{
    public static partial class Simulation
    {
        /// <summary>The engine settings of a simulation and its near-critical threshold (working minutes of float).</summary>
        public sealed record SimulationParameters(Engine.Settings engineSettings, int nearCriticalThreshold);

        /// <summary>A weakly critical activity whose start (isStartSide) or finish jumped when the data date moved.</summary>
        public sealed record StartJump(int activity, bool isStartSide, bool isNotWeaklyCritical);

        /// <summary>A weakly critical activity whose start (isStartSide) or finish pushed the target finish at a finish impulse.</summary>
        public sealed record FinishJump(int activity, bool isStartSide, bool isNotWeaklyCritical);

        /// <summary>What an activity did during an interval, and how critical it was.</summary>
        public sealed record ActivityInterval(int activity, IntervalStatus status, Criticality criticality);

        /// <summary>
        /// An actual start or finish recorded before its forecast: workingTimeDelta is the working time
        /// gained; hasImpact when it pulled the target finish in.
        /// </summary>
        public sealed record EarlyActual(int activityId, int forecast, int workingTimeDelta, bool isStart, bool forcedStart, bool hasImpact);

        /// <summary>Out-of-sequence progress consumed from an activity's remaining duration.</summary>
        public sealed record OutOfSequenceActivityProgress(int activityId, short progressAmount, bool hasImpact);

        /// <summary>The early actuals and out-of-sequence progress of a Recovery event; equal when their arrays are.</summary>
        public sealed record RecoveryDetails(OutOfSequenceActivityProgress[] progresses, EarlyActual[] earlyActuals) : IStructuralEquatable
        {
            public bool Equals(RecoveryDetails other) => Equals(other, LanguagePrimitives.GenericEqualityComparer);

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(object other, IEqualityComparer comp) =>
                other is RecoveryDetails that && comp.Equals(progresses, that.progresses) && comp.Equals(earlyActuals, that.earlyActuals);

            public int GetHashCode(IEqualityComparer comp) => comp.GetHashCode(progresses) * 31 + comp.GetHashCode(earlyActuals);
        }

        /// <summary>Consecutive revisions of one kind, replayed together as one Revision event.</summary>
        public sealed record ScheduleRevisionBatch(SyntheticEvent[] revisions) : IStructuralEquatable
        {
            public bool Equals(ScheduleRevisionBatch other) => Equals(other, LanguagePrimitives.GenericEqualityComparer);

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(object other, IEqualityComparer comp) => other is ScheduleRevisionBatch that && comp.Equals(revisions, that.revisions);

            public int GetHashCode(IEqualityComparer comp) => comp.GetHashCode(revisions);
        }

        /// <summary>
        /// An activity's state in an interval (Normal..ExecutingOutOfSequence), or what an event
        /// brought about (Progressed, Recovered, FinishedEarly; see SimulationEvent.intervalStatus).
        /// </summary>
        public sealed class IntervalStatus
        {
            public int Tag { get; }

            IntervalStatus(int tag)
            {
                Tag = tag;
            }

            public static IntervalStatus Normal { get; } = new IntervalStatus(0);
            public static IntervalStatus Postponing { get; } = new IntervalStatus(1);
            public static IntervalStatus Stalling { get; } = new IntervalStatus(2);
            public static IntervalStatus ExecutingOutOfSequence { get; } = new IntervalStatus(3);
            public static IntervalStatus Progressed { get; } = new IntervalStatus(4);
            public static IntervalStatus Recovered { get; } = new IntervalStatus(5);
            public static IntervalStatus FinishedEarly { get; } = new IntervalStatus(6);

            public bool IsProgressed => Tag == 4;
            public bool IsRecovered => Tag == 5;
            public bool IsFinishedEarly => Tag == 6;
        }

        public enum Criticality
        {
            Critical = 0,
            NearCritical = 1,
            NonCritical = 2,
        }

        public enum CriticalSetStatus
        {
            Different = 0,
            SameElementsButOverweight = 1,
            Same = 2,
        }

        /// <summary>A stored simulation of one period (see hashCachedGo).</summary>
        public sealed record CachedGo(
            ActivityFinishedEvent[] activityFinishedEvents,
            ActivityStartedEvent[] activityStartedEvents,
            StableOnFinishMinuteSwitchback[] stableOnFinishMinuteSwitchbacks,
            OutOfSequenceDurationConsumptionInstant[] outOfSequenceDurationConsumptionInstants,
            DurationConsumptionInterval[] durationConsumptionIntervals,
            int startMinute,
            int finishMinute,
            PostprocessedDrivingPathsInterval[] drivingPathsIntervals,
            int[] activityEventIds,
            int snapshotId,
            SimulationEvent[] events);

        public abstract partial class SimulationEventDetail
        {
            internal readonly int _tag;

            public int Tag => _tag;

            internal SimulationEventDetail(int tag)
            {
                _tag = tag;
            }

            public static SimulationEventDetail NewStartJumps(StartJump[] item) => new StartJumps(item);
            public static SimulationEventDetail NewFinishJumps(FinishJump[] item) => new FinishJumps(item);
            public static SimulationEventDetail NewRecovery(RecoveryDetails item) => new Recovery(item);
            public static SimulationEventDetail NewInterval(ActivityInterval[] item) => new Interval(item);
            public static SimulationEventDetail NewRevision(ScheduleRevisionBatch item) => new Revision(item);
            public static SimulationEventDetail NewForwardPassModeChangedTo(ForwardPassMode item) => new ForwardPassModeChangedTo(item);

            object content => this switch
            {
                StartJumps x => x.item,
                FinishJumps x => x.item,
                Recovery x => x.item,
                Interval x => x.item,
                Revision x => x.item,
                _ => ((ForwardPassModeChangedTo)this).item,
            };

            /// <summary>By case, then by content (F# generic comparison).</summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var other = (SimulationEventDetail)obj;
                return _tag != other._tag ? _tag.CompareTo(other._tag) : comp.Compare(content, other.content);
            }

            public int CompareTo(object obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

            public int CompareTo(SimulationEventDetail obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

            public int GetHashCode(IEqualityComparer comp) => _tag * 31 + comp.GetHashCode(content);

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public sealed partial class SimulationEvent
        {
            /// <summary>
            /// What the event brought about: Recovered (FinishedEarly when an activity finished
            /// early), Progressed for an interval in which activities executed, else Normal.
            /// </summary>
            public IntervalStatus intervalStatus => detail switch
            {
                SimulationEventDetail.Recovery r => System.Array.Exists(r.item.earlyActuals, a => !a.isStart) ? IntervalStatus.FinishedEarly : IntervalStatus.Recovered,
                SimulationEventDetail.Interval i => System.Array.Exists(i.item, a => a.status == IntervalStatus.Normal || a.status == IntervalStatus.ExecutingOutOfSequence)
                    ? IntervalStatus.Progressed : IntervalStatus.Normal,
                _ => IntervalStatus.Normal,
            };
        }

        public sealed partial class PostprocessedDrivingPathsInterval
        {
            public PostprocessedDrivingPathsInterval(int drivingPathId, FSharpValueOption<int> firstEventIdx, FSharpValueOption<int> lastEventIdx,
                int startMinute, int finishMinute, bool isFrozen)
            {
                _paths = drivingPathId;
                _firstEventIdx = firstEventIdx;
                _lastEventIdx = lastEventIdx;
                _start = startMinute;
                _finish = finishMinute;
                _isFrozen = isFrozen;
            }

            public int finishMinute => _finish;

            /// <summary>Whether the interval spans progress or recovery events.</summary>
            public bool isFrozen => _isFrozen;

            (int, FSharpValueOption<int>, FSharpValueOption<int>, int, int, bool) fields => (_paths, _firstEventIdx, _lastEventIdx, _start, _finish, _isFrozen);

            public bool Equals(PostprocessedDrivingPathsInterval other) => other is not null && fields.Equals(other.fields);

            public override bool Equals(object obj) => Equals(obj as PostprocessedDrivingPathsInterval);

            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as PostprocessedDrivingPathsInterval);

            public override int GetHashCode() => fields.GetHashCode();

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();

            public int CompareTo(PostprocessedDrivingPathsInterval obj) => compareDrivingPathsIntervals(this, obj, null);

            public int CompareTo(object obj) => compareDrivingPathsIntervals(this, (PostprocessedDrivingPathsInterval)obj, null);

            public int CompareTo(object obj, IComparer comp) => compareDrivingPathsIntervalsWith(comp, this, (PostprocessedDrivingPathsInterval)obj, 0, null);
        }

        /// <summary>A driving-paths interval over event indexes; a negative index is none.</summary>
        internal static DrivingPathsInterval createDrivingPathsInterval(int pathsId, int firstEvtIdx, int lastEvtIdx)
        {
            FSharpValueOption<int> index(int i) => i < 0 ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(i);
            return new DrivingPathsInterval(pathsId, index(firstEvtIdx), index(lastEvtIdx));
        }

        /// <summary>Keeps the latest project finish any schedule of the simulation reached.</summary>
        internal static void updateMaxProjectFinish(FSharpRef<int> maxProjectFinish, ForwardPassOutput forwardPassOutput)
        {
            maxProjectFinish.contents = Math.Max(maxProjectFinish.contents, forwardPassOutput.projectFinish);
        }

        /// <summary>An ALAP activity's sort key: its position in the topological order.</summary>
        [Serializable]
        internal sealed class AlapSortKey : FSharpFunc<int, int>
        {
            public ScheduleStructure.TopologicalOrder order;

            internal AlapSortKey(ScheduleStructure.TopologicalOrder order)
            {
                this.order = order;
            }

            public override int Invoke(int id) => order.topoPositions.rawArrayUnsafe[id];
        }

        /// <summary>Whether an activity comes after the given topological position.</summary>
        [Serializable]
        internal sealed class IsPositionedAfter : FSharpFunc<int, bool>
        {
            public TypedIndexArray<int> topoPositions;
            public int position;

            internal IsPositionedAfter(TypedIndexArray<int> topoPositions, int position)
            {
                this.topoPositions = topoPositions;
                this.position = position;
            }

            public override bool Invoke(int id) => topoPositions.rawArrayUnsafe[id] > position;
        }
    }
}
