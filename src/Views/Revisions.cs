using System.Collections.Generic;
using System.Linq;
using Da.Shared;
using Da.Views;

namespace Da.Views
{
    /// <summary>
    /// One row of the revision list: the annotated event, what it changed and the code it is
    /// listed under.
    /// </summary>
    public sealed class ScheduleRevisionProps(AnnotatedSyntheticEvent Event, RevisionTargetProps TargetProps, string Code)
    {
        public AnnotatedSyntheticEvent Event { get; } = Event;
        public RevisionTargetProps TargetProps { get; } = TargetProps;
        public string Code { get; } = Code;
    }

    /// <summary>
    /// A synthetic event annotated for the revision list. Tags follow SyntheticEventKind; only the
    /// kinds the list sorts by carry a case here.
    /// </summary>
    public abstract class AnnotatedSyntheticEvent
    {
        public int Tag { get; }

        private AnnotatedSyntheticEvent(int tag)
        {
            Tag = tag;
        }

        /// <summary>A case carrying its annotated item.</summary>
        public abstract class Case<T> : AnnotatedSyntheticEvent
        {
            public T Item { get; }

            private protected Case(int tag, T item) : base(tag)
            {
                Item = item;
            }
        }

        public sealed class AnnotatedStructureChanged(FloatAnnotation item) : Case<FloatAnnotation>(0, item);
        public sealed class AnnotatedCalendarEdited(CalendarEditAnnotation item) : Case<CalendarEditAnnotation>(2, item);
        public sealed class AnnotatedCalendarReassigned(FloatAnnotation item) : Case<FloatAnnotation>(3, item);
        public sealed class AnnotatedActivityTypeChanged(FloatAnnotation item) : Case<FloatAnnotation>(4, item);
        public sealed class AnnotatedConstraintChanged(FloatAnnotation item) : Case<FloatAnnotation>(5, item);
        public sealed class AnnotatedActualStartImproperlyChanged(FloatAnnotation item) : Case<FloatAnnotation>(6, item);
        public sealed class AnnotatedActualFinishImproperlyChanged(FloatAnnotation item) : Case<FloatAnnotation>(7, item);
        public sealed class AnnotatedForecastDurationChanged(ChangeAnnotation<DurationChange> item) : Case<ChangeAnnotation<DurationChange>>(8, item);
        public sealed class AnnotatedSuspendResumeChanged(FloatAnnotation item) : Case<FloatAnnotation>(9, item);
        public sealed class AnnotatedActivityWbsNodeChanged(FloatAnnotation item) : Case<FloatAnnotation>(10, item);
        public sealed class AnnotatedActivityNameChanged(FloatAnnotation item) : Case<FloatAnnotation>(11, item);
        public sealed class AnnotatedLagChanged(ChangeAnnotation<LagChange> item) : Case<ChangeAnnotation<LagChange>>(14, item);
    }

    /// <summary>The total float of the changed activity before and after the event, in minutes.</summary>
    public sealed class FloatAnnotation(int beforeFloat, int afterFloat)
    {
        public int beforeFloat { get; } = beforeFloat;
        public int afterFloat { get; } = afterFloat;
    }

    /// <summary>A change (of a duration or a lag) with the floats around it.</summary>
    public sealed class ChangeAnnotation<TChange>(TChange @event, int beforeFloat, int afterFloat)
    {
        public TChange @event { get; } = @event;
        public int beforeFloat { get; } = beforeFloat;
        public int afterFloat { get; } = afterFloat;
    }

    public sealed class DurationChange(int durationBefore, int durationAfter)
    {
        public int durationBefore { get; } = durationBefore;
        public int durationAfter { get; } = durationAfter;
    }

    public sealed class LagChange(int before, int after)
    {
        public int before { get; } = before;
        public int after { get; } = after;
    }

    /// <summary>An edited calendar with the number of activities on it afterwards.</summary>
    public sealed class CalendarEditAnnotation(int numActivitiesAfter)
    {
        public int numActivitiesAfter { get; } = numActivitiesAfter;
    }

    /// <summary>What a revision changed; only structure changes carry counts the list sorts by.</summary>
    public abstract class RevisionTargetProps
    {
        public int Tag { get; }

        private RevisionTargetProps(int tag)
        {
            Tag = tag;
        }

        public sealed class StructureChange(StructureChangeCounts item) : RevisionTargetProps(5)
        {
            public StructureChangeCounts Item { get; } = item;
        }
    }

    public sealed class StructureChangeCounts(int numAddedActs, int numRemovedActs, int numAddedRels, int numRemovedRels)
    {
        public int numAddedActs { get; } = numAddedActs;
        public int numRemovedActs { get; } = numRemovedActs;
        public int numAddedRels { get; } = numAddedRels;
        public int numRemovedRels { get; } = numRemovedRels;
    }

    /// <summary>Headers of a column group: one title over two columns.</summary>
    public sealed class RevisionGroup2ColumnHeaders(string row1Col1, string row2Col1, string row2Col2)
    {
        public string row1Col1 { get; } = row1Col1;
        public string row2Col1 { get; } = row2Col1;
        public string row2Col2 { get; } = row2Col2;
    }

    /// <summary>Headers of a column group of three columns under two titles.</summary>
    public sealed class RevisionGroup3ColumnHeaders(string row1Col1, string row1Col2, string row2Col1, string row2Col2, string row2Col3)
    {
        public string row1Col1 { get; } = row1Col1;
        public string row1Col2 { get; } = row1Col2;
        public string row2Col1 { get; } = row2Col1;
        public string row2Col2 { get; } = row2Col2;
        public string row2Col3 { get; } = row2Col3;
    }
}

namespace Da
{
    public static partial class TimelineModule
    {
        internal static readonly RevisionGroup2ColumnHeaders _activityFloatBeforeAndAfterHeaders =
            new RevisionGroup2ColumnHeaders("Activity float", "Before", "After");

        /// <summary>
        /// A copy of the kind's key list, to be changed and handed back through setKeyArray.
        /// </summary>
        internal static List<(RevisionKey, RevisionKeyDirection)> getKeyArray(SyntheticEventKind kind, RevisionSortKeys sortKeys)
        {
            return new List<(RevisionKey, RevisionKeyDirection)>(sortKeys.keysByKind[kind.Tag]);
        }

        /// <summary>
        /// New sort keys with the kind's list replaced; the other kinds keep theirs.
        /// </summary>
        internal static RevisionSortKeys setKeyArray(SyntheticEventKind kind, List<(RevisionKey, RevisionKeyDirection)> keyArray, RevisionSortKeys sortKeys)
        {
            var keysByKind = ((RevisionKey, RevisionKeyDirection)[][])sortKeys.keysByKind.Clone();
            keysByKind[kind.Tag] = keyArray.ToArray();
            return new RevisionSortKeys(keysByKind);
        }

        /// <summary>
        /// Codes and floats start ascending (least float, the most critical, first); counts and
        /// changes start descending (largest first).
        /// </summary>
        internal static RevisionKeyDirection getDefaultKeyDirection(RevisionKey key)
        {
            switch (key.Tag)
            {
                case 0:
                case 1:
                case 8:
                case 9:
                    return RevisionKeyDirection.Ascending;
                default:
                    return RevisionKeyDirection.Descending;
            }
        }

        /// <summary>
        /// The revisions of one event kind in the order of that kind's sort keys; revisions that
        /// tie on every key keep their listed order.
        /// </summary>
        public static ScheduleRevisionProps[] sortRevisions(SyntheticEventKind kind, RevisionSortKeys sortKeys, IEnumerable<ScheduleRevisionProps> revisions)
        {
            var keyArray = getKeyArray(kind, sortKeys);
            var byKeys = Comparer<ScheduleRevisionProps>.Create((props1, props2) => compareByKey(keyArray, 0, (0, props1), (0, props2)));
            return revisions.OrderBy(props => props, byKeys).ToArray();
        }
    }
}
