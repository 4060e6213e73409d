/*
 * Declares the revisions found between two schedule snapshots and SyntheticEvent, a closed union
 * over them written in C# the way F# lays out a union. The union is an abstract base with a Tag,
 * one sealed nested class per case wrapping one record in Item, and a static New… factory per
 * case. Union equality reaches each case's Item by reflection and then uses F# generic equality,
 * so it is structural down to the records. StructureInvertedEvent supplies its own element-wise
 * equality because it holds an array.
 */
using System;
using Microsoft.FSharp.Core;
using Primavera;
using Primavera.Scheduling;

namespace Da
{
    /// <summary>An actual start that falls inside a period, at the minute it is recorded.</summary>
    public sealed record ActivityStartedEvent(int Activity, int EstimatedDate);

    /// <summary>An actual finish that falls inside a period, at the minute it is recorded.</summary>
    public sealed record ActivityFinishedEvent(int Activity, int EstimatedDate);
}

namespace Da.Shared
{
    // The revisions between two snapshots. Ids are the unified ids of the analysis set; dates are
    // minutes from its base date; snapshotId is the index of the snapshot whose values apply.
    public sealed record StructureChangedEvent(int snapshotId, ScheduleStructure.StructureChangeBatch batch);
    /// <summary>
    /// Carries every batch of the inversion together with structureId; unlike the other records it
    /// needs hand-written equality because it holds an array.
    /// </summary>
    public sealed record StructureInvertedEvent(int snapshotId, ScheduleStructure.StructureChangeBatch[] batches, int structureId)
    {
        /// <summary>
        /// Compiler-generated record equality would compare the batches array by reference, so
        /// events built from equal but separate arrays would differ. This compares snapshotId and
        /// structureId, then the batches element by element with their default equality.
        /// </summary>
        public bool Equals(StructureInvertedEvent other) =>
            other is not null && snapshotId == other.snapshotId && structureId == other.structureId && batches.AsSpan().SequenceEqual(other.batches);

        /// <summary>
        /// Hashes the length rather than the elements, which stays consistent with Equals because
        /// equal sequences always have equal lengths; for example, two events with three equal
        /// batches each hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(snapshotId, structureId, batches.Length);
    }
    /// <summary>
    /// processedCalendarId indexes UnifiedCalendars.processedCalendars, as in
    /// UnifiedCalendarVersion, so calendar versions with the same content share it.
    /// </summary>
    public sealed record CalendarEditedEvent(int calendarId, int processedCalendarId, int calendarVersionId);
    public sealed record ActivityCalendarReassignedEvent(int activityId, int calendarId);
    /// <summary>
    /// snapshotId names the snapshot whose type is the one recorded.
    /// </summary>
    public sealed record ActivityTypeChangedEvent(int activityId, ActivityType activityType, int snapshotId);
    public sealed record ConstraintChangedEvent(int activityId, ActivityConstraint constraint, int packedConstraint);
    /// <summary>
    /// An absent actual start is ValueNone, not a sentinel minute; snapshotId picks the snapshot
    /// whose value is meant.
    /// </summary>
    public sealed record ActualStartImproperlyChangedEvent(int activityId, FSharpValueOption<int> actualStart, int snapshotId);
    /// <summary>
    /// Same shape as the actual-start case, for the finish.
    /// </summary>
    public sealed record ActualFinishImproperlyChangedEvent(int activityId, FSharpValueOption<int> actualFinish, int snapshotId);
    public sealed record ForecastDurationChangedEvent(int activityId, int forecastDuration);
    /// <summary>
    /// Each date is separately present or absent, so a suspend without a resume can be represented.
    /// </summary>
    public sealed record SuspendResumeChangedEvent(int activityId, FSharpValueOption<int> suspendDate, FSharpValueOption<int> resumeDate);
    public sealed record ActivityWbsNodeChangedEvent(int activityId, int wbsNodeId);
    /// <summary>
    /// name is an index into UnifiedSchedule.names, not text.
    /// </summary>
    public sealed record ActivityNameChangedEvent(int activityId, int name);
    public sealed record ActivityExternalEarlyStartChangedEvent(int activityId, FSharpValueOption<ExternalEarlyStartDate> externalEarlyStart, bool areExternalRelationshipsActive);
    public sealed record LagChangedEvent(int lag, int relationshipId, int activityId);
    /// <summary>
    /// One record covers both directions: exists is the node's presence in snapshot snapshotId, so
    /// true reads as added and false as removed.
    /// </summary>
    public sealed record WbsNodeAddedOrRemovedEvent(int wbsNodeId, bool exists, int snapshotId);
    /// <summary>
    /// name indexes UnifiedSchedule.names, as for activities.
    /// </summary>
    public sealed record WbsNodeNameChangedEvent(int wbsNodeId, int name);
    /// <summary>
    /// These three settings apply to the whole schedule, so they carry no activity or snapshot id.
    /// </summary>
    public sealed record StartToStartLagModeChangedEvent(StartToStartLagMode mode);
    public sealed record AreExternalRelationshipsActiveChangedEvent(bool isActive);
    public sealed record ProgressedSchedulingModeChangedEvent(ProgressedSchedulingMode mode);

    /// <summary>One revision between two snapshots; the tag orders the cases as declared.</summary>
    public abstract class SyntheticEvent
    {
        /// <summary>
        /// Runs from 0 to 18 in the order the cases are declared below; Equals compares it before
        /// the payloads.
        /// </summary>
        public int Tag { get; }

        /// <summary>
        /// Private, so only the nested case classes can derive from the base and the set of cases
        /// stays closed.
        /// </summary>
        SyntheticEvent(int tag)
        {
            Tag = tag;
        }

        /// <summary>The case's payload (every case has one Item).</summary>
        object payload => GetType().GetProperty("Item").GetValue(this);

        /// <summary>Structural, as F# unions: the same case with equal payloads.</summary>
        public override bool Equals(object obj) =>
            obj is SyntheticEvent other && Tag == other.Tag && LanguagePrimitives.GenericEqualityComparer.Equals(payload, other.payload);

        /// <summary>
        /// Hashes the payload alone, without the tag; objects equal under Equals have equal
        /// payloads, so their hashes agree.
        /// </summary>
        public override int GetHashCode() => LanguagePrimitives.GenericEqualityComparer.GetHashCode(payload);

        /// <summary>
        /// Every case follows this pattern: an internal field for the record, a constructor passing
        /// the case's fixed tag to the base, and a public Item. The reflective payload lookup reads
        /// Item by name, so renaming Item would break Equals and GetHashCode.
        /// </summary>
        public sealed class StructureChanged : SyntheticEvent
        {
            internal readonly StructureChangedEvent item;
            internal StructureChanged(StructureChangedEvent item) : base(0) { this.item = item; }
            public StructureChangedEvent Item => item;
        }

        /// <summary>
        /// Returns the base type, so callers hold a SyntheticEvent and tell the cases apart by Tag
        /// or by a type test, as with an F# union.
        /// </summary>
        public static SyntheticEvent NewStructureChanged(StructureChangedEvent item) => new StructureChanged(item);

        /// <summary>
        /// Its equality rests on StructureInvertedEvent.Equals, which compares the batches element
        /// by element.
        /// </summary>
        public sealed class StructureInverted : SyntheticEvent
        {
            internal readonly StructureInvertedEvent item;
            internal StructureInverted(StructureInvertedEvent item) : base(1) { this.item = item; }
            public StructureInvertedEvent Item => item;
        }

        public static SyntheticEvent NewStructureInverted(StructureInvertedEvent item) => new StructureInverted(item);

        public sealed class CalendarEdited : SyntheticEvent
        {
            internal readonly CalendarEditedEvent item;
            internal CalendarEdited(CalendarEditedEvent item) : base(2) { this.item = item; }
            public CalendarEditedEvent Item => item;
        }

        public static SyntheticEvent NewCalendarEdited(CalendarEditedEvent item) => new CalendarEdited(item);

        public sealed class CalendarReassigned : SyntheticEvent
        {
            internal readonly ActivityCalendarReassignedEvent item;
            internal CalendarReassigned(ActivityCalendarReassignedEvent item) : base(3) { this.item = item; }
            public ActivityCalendarReassignedEvent Item => item;
        }

        public static SyntheticEvent NewCalendarReassigned(ActivityCalendarReassignedEvent item) => new CalendarReassigned(item);

        public sealed class ActivityTypeChanged : SyntheticEvent
        {
            internal readonly ActivityTypeChangedEvent item;
            internal ActivityTypeChanged(ActivityTypeChangedEvent item) : base(4) { this.item = item; }
            public ActivityTypeChangedEvent Item => item;
        }

        public static SyntheticEvent NewActivityTypeChanged(ActivityTypeChangedEvent item) => new ActivityTypeChanged(item);

        public sealed class ConstraintChanged : SyntheticEvent
        {
            internal readonly ConstraintChangedEvent item;
            internal ConstraintChanged(ConstraintChangedEvent item) : base(5) { this.item = item; }
            public ConstraintChangedEvent Item => item;
        }

        public static SyntheticEvent NewConstraintChanged(ConstraintChangedEvent item) => new ConstraintChanged(item);

        public sealed class ActualStartImproperlyChanged : SyntheticEvent
        {
            internal readonly ActualStartImproperlyChangedEvent item;
            internal ActualStartImproperlyChanged(ActualStartImproperlyChangedEvent item) : base(6) { this.item = item; }
            public ActualStartImproperlyChangedEvent Item => item;
        }

        public static SyntheticEvent NewActualStartImproperlyChanged(ActualStartImproperlyChangedEvent item) => new ActualStartImproperlyChanged(item);

        public sealed class ActualFinishImproperlyChanged : SyntheticEvent
        {
            internal readonly ActualFinishImproperlyChangedEvent item;
            internal ActualFinishImproperlyChanged(ActualFinishImproperlyChangedEvent item) : base(7) { this.item = item; }
            public ActualFinishImproperlyChangedEvent Item => item;
        }

        public static SyntheticEvent NewActualFinishImproperlyChanged(ActualFinishImproperlyChangedEvent item) => new ActualFinishImproperlyChanged(item);

        public sealed class ForecastDurationChanged : SyntheticEvent
        {
            internal readonly ForecastDurationChangedEvent item;
            internal ForecastDurationChanged(ForecastDurationChangedEvent item) : base(8) { this.item = item; }
            public ForecastDurationChangedEvent Item => item;
        }

        public static SyntheticEvent NewForecastDurationChanged(ForecastDurationChangedEvent item) => new ForecastDurationChanged(item);

        public sealed class SuspendResumeChanged : SyntheticEvent
        {
            internal readonly SuspendResumeChangedEvent item;
            internal SuspendResumeChanged(SuspendResumeChangedEvent item) : base(9) { this.item = item; }
            public SuspendResumeChangedEvent Item => item;
        }

        public static SyntheticEvent NewSuspendResumeChanged(SuspendResumeChangedEvent item) => new SuspendResumeChanged(item);

        public sealed class ActivityWbsNodeChanged : SyntheticEvent
        {
            internal readonly ActivityWbsNodeChangedEvent item;
            internal ActivityWbsNodeChanged(ActivityWbsNodeChangedEvent item) : base(10) { this.item = item; }
            public ActivityWbsNodeChangedEvent Item => item;
        }

        public static SyntheticEvent NewActivityWbsNodeChanged(ActivityWbsNodeChangedEvent item) => new ActivityWbsNodeChanged(item);

        public sealed class ActivityNameChanged : SyntheticEvent
        {
            internal readonly ActivityNameChangedEvent item;
            internal ActivityNameChanged(ActivityNameChangedEvent item) : base(11) { this.item = item; }
            public ActivityNameChangedEvent Item => item;
        }

        public static SyntheticEvent NewActivityNameChanged(ActivityNameChangedEvent item) => new ActivityNameChanged(item);

        public sealed class ActivityExternalEarlyStartChanged : SyntheticEvent
        {
            internal readonly ActivityExternalEarlyStartChangedEvent item;
            internal ActivityExternalEarlyStartChanged(ActivityExternalEarlyStartChangedEvent item) : base(12) { this.item = item; }
            public ActivityExternalEarlyStartChangedEvent Item => item;
        }

        public static SyntheticEvent NewActivityExternalEarlyStartChanged(ActivityExternalEarlyStartChangedEvent item) => new ActivityExternalEarlyStartChanged(item);

        public sealed class LagChanged : SyntheticEvent
        {
            internal readonly LagChangedEvent item;
            internal LagChanged(LagChangedEvent item) : base(13) { this.item = item; }
            public LagChangedEvent Item => item;
        }

        public static SyntheticEvent NewLagChanged(LagChangedEvent item) => new LagChanged(item);

        public sealed class WbsNodeAddedOrRemoved : SyntheticEvent
        {
            internal readonly WbsNodeAddedOrRemovedEvent item;
            internal WbsNodeAddedOrRemoved(WbsNodeAddedOrRemovedEvent item) : base(14) { this.item = item; }
            public WbsNodeAddedOrRemovedEvent Item => item;
        }

        public static SyntheticEvent NewWbsNodeAddedOrRemoved(WbsNodeAddedOrRemovedEvent item) => new WbsNodeAddedOrRemoved(item);

        public sealed class WbsNodeNameChanged : SyntheticEvent
        {
            internal readonly WbsNodeNameChangedEvent item;
            internal WbsNodeNameChanged(WbsNodeNameChangedEvent item) : base(15) { this.item = item; }
            public WbsNodeNameChangedEvent Item => item;
        }

        public static SyntheticEvent NewWbsNodeNameChanged(WbsNodeNameChangedEvent item) => new WbsNodeNameChanged(item);

        /// <summary>
        /// Tags 16 to 18 wrap schedule-wide settings rather than per-activity revisions.
        /// </summary>
        public sealed class StartToStartLagModeChanged : SyntheticEvent
        {
            internal readonly StartToStartLagModeChangedEvent item;
            internal StartToStartLagModeChanged(StartToStartLagModeChangedEvent item) : base(16) { this.item = item; }
            public StartToStartLagModeChangedEvent Item => item;
        }

        public static SyntheticEvent NewStartToStartLagModeChanged(StartToStartLagModeChangedEvent item) => new StartToStartLagModeChanged(item);

        public sealed class AreExternalRelationshipsActiveChanged : SyntheticEvent
        {
            internal readonly AreExternalRelationshipsActiveChangedEvent item;
            internal AreExternalRelationshipsActiveChanged(AreExternalRelationshipsActiveChangedEvent item) : base(17) { this.item = item; }
            public AreExternalRelationshipsActiveChangedEvent Item => item;
        }

        public static SyntheticEvent NewAreExternalRelationshipsActiveChanged(AreExternalRelationshipsActiveChangedEvent item) => new AreExternalRelationshipsActiveChanged(item);

        /// <summary>
        /// The last case, tag 18. A case appended after it would take tag 19 and leave existing
        /// tags unchanged, whereas one inserted earlier would renumber every later case.
        /// </summary>
        public sealed class ProgressedSchedulingModeChanged : SyntheticEvent
        {
            internal readonly ProgressedSchedulingModeChangedEvent item;
            internal ProgressedSchedulingModeChanged(ProgressedSchedulingModeChangedEvent item) : base(18) { this.item = item; }
            public ProgressedSchedulingModeChangedEvent Item => item;
        }

        public static SyntheticEvent NewProgressedSchedulingModeChanged(ProgressedSchedulingModeChangedEvent item) => new ProgressedSchedulingModeChanged(item);
    }
}
