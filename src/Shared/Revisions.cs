using System;

namespace Da.Shared
{
    /// <summary>
    /// A value the revision list can be sorted by. Code and Target both order by the revision's
    /// code; the others read the structure-change counts, the size of a duration or lag change,
    /// the float before or after, or the activities left on an edited calendar.
    /// </summary>
    public sealed class RevisionKey
    {
        public static RevisionKey Code { get; } = new RevisionKey(0);
        public static RevisionKey Target { get; } = new RevisionKey(1);
        public static RevisionKey NumAddedActivities { get; } = new RevisionKey(2);
        public static RevisionKey NumRemovedActivities { get; } = new RevisionKey(3);
        public static RevisionKey NumAddedRelationships { get; } = new RevisionKey(4);
        public static RevisionKey NumRemovedRelationships { get; } = new RevisionKey(5);
        public static RevisionKey Change { get; } = new RevisionKey(6);
        public static RevisionKey AbsoluteChange { get; } = new RevisionKey(7);
        public static RevisionKey FloatBefore { get; } = new RevisionKey(8);
        public static RevisionKey FloatAfter { get; } = new RevisionKey(9);
        public static RevisionKey NumActivitiesAfter { get; } = new RevisionKey(10);

        public int Tag { get; }

        private RevisionKey(int tag)
        {
            Tag = tag;
        }
    }

    /// <summary>
    /// The direction of one sort key; Descending (tag 1) reverses the key's order.
    /// </summary>
    public sealed class RevisionKeyDirection
    {
        public static RevisionKeyDirection Ascending { get; } = new RevisionKeyDirection(0);
        public static RevisionKeyDirection Descending { get; } = new RevisionKeyDirection(1);

        public int Tag { get; }

        private RevisionKeyDirection(int tag)
        {
            Tag = tag;
        }
    }

    /// <summary>
    /// The sort keys picked for each event kind, indexed by the kind's tag, most significant key
    /// first. Each kind's list keeps its length when keys are changed.
    /// </summary>
    public sealed class RevisionSortKeys
    {
        public ValueTuple<RevisionKey, RevisionKeyDirection>[][] keysByKind { get; }

        public RevisionSortKeys(ValueTuple<RevisionKey, RevisionKeyDirection>[][] keysByKind)
        {
            this.keysByKind = keysByKind;
        }
    }
}
