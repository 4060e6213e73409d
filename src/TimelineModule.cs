/*
 * Compares and orders schedule revisions, and edits the ordered sort-key lists used to rank them.
 * compareByKey walks a list of (key, direction) pairs for one event kind. It asks compareKeyValues
 * about each key in turn and stops at the first non-zero result, negating it when the direction
 * tag is 1. compareKeyValues uses the key's tag to choose a measure: structure-change counts,
 * signed or absolute duration and lag changes, before or after float (through compareBeforeFloat
 * and compareAfterFloat), calendar activity counts, or the revision code. updateRevisionKey and
 * updateRevisionKeyDirection rewrite one 1-based slot of a kind's key list, using
 * areEquivalentKeys so that key tags 6 and 7 count as one slot.
 */
using Da.Views;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using Da.Shared;
using static Da.TimelineModule;
using static UtilFs.VTuple2;

namespace Da
{
    public static partial class TimelineModule
    {
        /// <summary>
        /// Orders two revisions by the beforeFloat of their annotated events, ascending from
        /// revision 1 to revision 2. A value is only produced when both events carry the same tag
        /// and that tag is one of 0, 3–11 or 14. Every other pairing yields 0, so compareByKey
        /// moves on to its next key. The Unit argument is ignored here; callers pass null.
        /// </summary>
        internal static int compareBeforeFloat(ScheduleRevisionProps revisionProps1, ScheduleRevisionProps revisionProps2, Unit unitVar)
        {
            var event1 = revisionProps1.Event;
            var event2 = revisionProps2.Event;

            // Event tags 1, 2, 12 and 13 have no case here, so they always compare as equal under
            // this key, even against each other.
            switch (event1.Tag)
            {
                case 0:
                    if (event2.Tag == 0)
                    {
                        // item comes from event2 and item2 from event1, so the CompareTo below
                        // reads as event1 versus event2. For example, floats of 2 and 5 give a
                        // negative result, and revision 1 sorts first in ascending order.
                        var ii = (AnnotatedSyntheticEvent.AnnotatedStructureChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedStructureChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 3:
                    if (event2.Tag == 3)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 4:
                    if (event2.Tag == 4)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 5:
                    if (event2.Tag == 5)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedConstraintChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedConstraintChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 6:
                    if (event2.Tag == 6)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 7:
                    if (event2.Tag == 7)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 8:
                    if (event2.Tag == 8)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 9:
                    if (event2.Tag == 9)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 10:
                    if (event2.Tag == 10)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 11:
                    if (event2.Tag == 11)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;

                case 14:
                    if (event2.Tag == 14)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedLagChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedLagChanged)event1;
                        var item2 = jj.Item;
                        return item2.beforeFloat.CompareTo(item.beforeFloat);
                    }
                    break;
            }
            // Reached when the tags differ (say tag 0 against tag 3) or the tag has no float case.
            // Returning 0 leaves the decision to any later sort key.
            return 0;
        }

        /// <summary>
        /// Mirrors compareBeforeFloat but reads afterFloat, with the same tag set (0, 3–11, 14). It
        /// returns 0 on mismatched or unsupported tags.
        /// </summary>
        internal static int compareAfterFloat(ScheduleRevisionProps revisionProps1, ScheduleRevisionProps revisionProps2, Unit unitVar)
        {

            var event1 = revisionProps1.Event;
            var event2 = revisionProps2.Event;

            switch (event1.Tag)
            {
                case 0:
                    if (event2.Tag == 0)
                    {
                        // As in compareBeforeFloat, the value from event1 is the receiver of
                        // CompareTo, which gives ascending order from revision 1 to revision 2.
                        var ii = (AnnotatedSyntheticEvent.AnnotatedStructureChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedStructureChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 3:
                    if (event2.Tag == 3)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 4:
                    if (event2.Tag == 4)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 5:
                    if (event2.Tag == 5)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedConstraintChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedConstraintChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 6:
                    if (event2.Tag == 6)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 7:
                    if (event2.Tag == 7)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 8:
                    if (event2.Tag == 8)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 9:
                    if (event2.Tag == 9)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 10:
                    if (event2.Tag == 10)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 11:
                    if (event2.Tag == 11)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;

                case 14:
                    if (event2.Tag == 14)
                    {
                        var ii = (AnnotatedSyntheticEvent.AnnotatedLagChanged)event2;
                        var item = ii.Item;
                        var jj = (AnnotatedSyntheticEvent.AnnotatedLagChanged)event1;
                        var item2 = jj.Item;
                        return item2.afterFloat.CompareTo(item.afterFloat);
                    }
                    break;
            }

            // Mismatched or unlisted tags compare as equal, so the next key in compareByKey
            // decides.
            return 0;
        }

        /// <summary>
        /// Compares two revisions under a single sort key and returns a sign only, ascending;
        /// compareByKey applies the direction. Key tags 2 to 10 each have a dedicated measure. When
        /// that measure does not apply to the revisions, the result is 0 and does not fall back to
        /// the code comparison. Only key tags outside 2–10, such as 0 and 1, reach the final
        /// comparison by Code.
        /// </summary>
        internal static int compareKeyValues(ScheduleRevisionProps revisionProps1, ScheduleRevisionProps revisionProps2, RevisionKey key)
        {
            switch (key.Tag)
            {
                case 2:
                    {
                        var ii = revisionProps1.TargetProps;
                        var jj = revisionProps2.TargetProps;
                        // Both target props must be StructureChange (tag 5). A structure change
                        // compared against any other target kind counts as equal under key tags
                        // 2–5.
                        if (ii.Tag == 5 && jj.Tag == 5)
                        {
                            var strct = (RevisionTargetProps.StructureChange)ii;
                            var strct2 = (RevisionTargetProps.StructureChange)jj;
                            // Ascending by number of added activities; for example, 2 against 7
                            // gives a negative result, so revision 1 comes first.
                            return strct.Item.numAddedActs.CompareTo(strct2.Item.numAddedActs);
                        }
                        return 0;
                    }

                case 3:
                    {
                        var ii = revisionProps1.TargetProps;
                        var jj = revisionProps2.TargetProps;
                        if (ii.Tag == 5 && jj.Tag == 5)
                        {
                            var strct = (RevisionTargetProps.StructureChange)ii;
                            var strct2 = (RevisionTargetProps.StructureChange)jj;
                            // Same pattern as key 2, measured by the number of removed activities.
                            return strct.Item.numRemovedActs.CompareTo(strct2.Item.numRemovedActs);
                        }
                        return 0;
                    }

                case 4:
                    {
                        var ii = revisionProps1.TargetProps;
                        var jj = revisionProps2.TargetProps;
                        if (ii.Tag == 5 && jj.Tag == 5)
                        {
                            var strct = (RevisionTargetProps.StructureChange)ii;
                            var strct2 = (RevisionTargetProps.StructureChange)jj;
                            // Same pattern, measured by the number of added relationships.
                            return strct.Item.numAddedRels.CompareTo(strct2.Item.numAddedRels);
                        }
                        return 0;
                    }

                case 5:
                    {
                        var ii = revisionProps1.TargetProps;
                        var jj = revisionProps2.TargetProps;
                        if (ii.Tag == 5 && jj.Tag == 5)
                        {
                            var strct = (RevisionTargetProps.StructureChange)ii;
                            var strct2 = (RevisionTargetProps.StructureChange)jj;
                            // Same pattern, measured by the number of removed relationships.
                            return strct.Item.numRemovedRels.CompareTo(strct2.Item.numRemovedRels);
                        }
                        return 0;
                    }

                case 6:
                    {
                        var ii = revisionProps1.Event;
                        var jj = revisionProps2.Event;

                        // Key 6 applies to two event kinds. Forecast-duration changes (tag 8)
                        // compare with each other, and lag changes (tag 14) compare with each
                        // other. A duration change against a lag change yields 0.
                        if (ii.Tag == 8 && jj.Tag == 8)
                        {
                            var fdcChangedEvent = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)ii;
                            var fdcChangedEvent2 = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)jj;
                            var fdcEvent2 = fdcChangedEvent2.Item;
                            var fdcEvent = fdcChangedEvent.Item;

                            // The signed change is event1's duration after minus before, because
                            // fdcEvent comes from ii. For example, 5→3 gives -2 and 1→4 gives +3, so
                            // the shrinking event sorts first in ascending order.
                            var fdcEventDiff = fdcEvent.@event.durationAfter - fdcEvent.@event.durationBefore;
                            var fdcEventDiff2 = fdcEvent2.@event.durationAfter - fdcEvent2.@event.durationBefore;

                            return fdcEventDiff.CompareTo(fdcEventDiff2);
                        }
                        else if (ii.Tag == 14 && jj.Tag == 14)
                        {
                            var evt = (AnnotatedSyntheticEvent.AnnotatedLagChanged)ii;
                            var evt2 = (AnnotatedSyntheticEvent.AnnotatedLagChanged)jj;


                            var lagEvt2 = evt2.Item;
                            var lagEvt = evt.Item;

                            // Ascending by event1's signed lag change compared with event2's.
                            var lagEventdiff = lagEvt.@event.after - lagEvt.@event.before;
                            var lagEventdiff2 = lagEvt2.@event.after - lagEvt2.@event.before;

                            // For example, a lag going 2→0 gives -2 and one going 0→5 gives +5, so
                            // the reduced lag sorts first when ascending.
                            return lagEventdiff.CompareTo(lagEventdiff2);
                        }
                        return 0;
                    }

                case 7:
                    {
                        var ii = revisionProps1.Event;
                        var jj = revisionProps2.Event;

                        // Key 7 uses the same two event kinds as key 6 but ranks by the size of
                        // the change and ignores its sign.
                        if (ii.Tag == 8 && jj.Tag == 8)
                        {
                            var fdcChangedEvent = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)ii;
                            var fdcChangedEvent2 = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)jj;
                            var fdcEvent2 = fdcChangedEvent2.Item;
                            var fdcEvent = fdcChangedEvent.Item;

                            // With durations 4→1 and 0→2, key 6 compares -3 with +2 and puts the
                            // first revision ahead. Key 7 compares 3 with 2 and puts the second
                            // ahead.
                            var fdcEventDiff = Math.Abs(fdcEvent.@event.durationAfter - fdcEvent.@event.durationBefore);
                            var fdcEventDiff2 = Math.Abs(fdcEvent2.@event.durationAfter - fdcEvent2.@event.durationBefore);

                            return fdcEventDiff.CompareTo(fdcEventDiff2);
                        }
                        else if (ii.Tag == 14 && jj.Tag == 14)
                        {
                            var evt = (AnnotatedSyntheticEvent.AnnotatedLagChanged)ii;
                            var evt2 = (AnnotatedSyntheticEvent.AnnotatedLagChanged)jj;


                            var lagEvt2 = evt2.Item;
                            var lagEvt = evt.Item;

                            // Lag magnitude: 2→0 gives 2 and 0→5 gives 5, so the smaller change
                            // sorts first when ascending.
                            var lagEventdiff = Math.Abs(lagEvt.@event.after - lagEvt.@event.before);
                            var lagEventdiff2 = Math.Abs(lagEvt2.@event.after - lagEvt2.@event.before);

                            return lagEventdiff.CompareTo(lagEventdiff2);
                        }

                        return 0;
                    }

                case 8:
                    {
                        // Keys 8 and 9 delegate to the float comparers. null is passed for the F#
                        // unit parameter, which is how unit appears to C# callers.
                        return compareBeforeFloat(revisionProps1, revisionProps2, null);
                    }

                case 9:
                    {
                        return compareAfterFloat(revisionProps1, revisionProps2, null);
                    }

                case 10:
                    {
                        // Key 10 applies only when both events are calendar edits (event tag 2).
                        // Any other pairing yields 0.
                        var ii = revisionProps1.Event;
                        var jj = revisionProps2.Event;

                        if (ii.Tag == 2 && jj.Tag == 2)
                        {
                            // The names are crossed: calEvt comes from event2 and calEvt2 from
                            // event1. Because strct2 is the CompareTo receiver, the order is still
                            // event1 versus event2, ascending by activities after the edit.
                            var calEvt = (AnnotatedSyntheticEvent.AnnotatedCalendarEdited)jj;
                            var calEvt2 = (AnnotatedSyntheticEvent.AnnotatedCalendarEdited)ii;

                            var strct = calEvt.Item;
                            var strct2 = calEvt2.Item;

                            return strct2.numActivitiesAfter.CompareTo(strct.numActivitiesAfter);
                        }
                        return 0;
                    }
            }

            // Fallback for key tags with no case above. Revisions are compared by their Code,
            // ascending.
            return revisionProps1.Code.CompareTo(revisionProps2.Code);
        }

        /// <summary>
        /// Decides whether two sort keys occupy the same slot in a key list. Tags 0–5 and 8–10
        /// match only themselves. Tags 6 and 7 match each other as well as themselves, since both
        /// rank duration and lag changes. Any tag above 10 matches nothing, not even itself.
        /// </summary>
        internal static bool areEquivalentKeys(RevisionKey key1, RevisionKey key2)
        {
            // The tuple only pairs the two keys for the switch below and has no other use.
            var tuple = Tuple.Create(key1, key2);
            switch (tuple.Item1.Tag)
            {
                case 0:
                    if (tuple.Item2.Tag == 0)
                    {
                        return true;
                    }
                    break;

                case 1:
                    if (tuple.Item2.Tag == 1)
                    {
                        return true;
                    }
                    break;

                case 2:
                    if (tuple.Item2.Tag == 2)
                    {
                        return true;
                    }
                    break;

                case 3:
                    if (tuple.Item2.Tag == 3)
                    {
                        return true;
                    }
                    break;

                case 4:
                    if (tuple.Item2.Tag == 4)
                    {
                        return true;
                    }
                    break;

                case 5:
                    if (tuple.Item2.Tag == 5)
                    {
                        return true;
                    }
                    break;

                // Signed change (6) and absolute change (7) are treated as one key, so switching
                // between them reuses the existing slot.
                case 6:
                    switch (tuple.Item2.Tag)
                    {
                        case 6:
                        case 7:
                            return true;
                    }
                    break;

                case 7:
                    switch (tuple.Item2.Tag)
                    {
                        case 6:
                        case 7:
                            return true;
                    }
                    break;

                case 8:
                    if (tuple.Item2.Tag == 8)
                    {
                        return true;
                    }
                    break;

                case 9:
                    if (tuple.Item2.Tag == 9)
                    {
                        return true;
                    }
                    break;

                case 10:
                    if (tuple.Item2.Tag == 10)
                    {
                        return true;
                    }
                    break;
            }
            // Reached for differing tags or for a first tag outside 0–10.
            return false;
        }

        /// <summary>
        /// Places key at the 1-based position keyNum in the key list for kind. The list length
        /// stays the same. An equivalent key already present is moved to the new position and keeps
        /// its direction. A new key gets its default direction, and the last entry is dropped to
        /// make room. The edited list goes to setKeyArray, whose result is returned.
        /// </summary>
        public static RevisionSortKeys updateRevisionKey(SyntheticEventKind kind, int keyNum, RevisionKey key, RevisionSortKeys sortKeys)
        {
            // keyArr is a List that is edited in place by the RemoveAt and Insert calls below.
            var keyArr = getKeyArray(kind, sortKeys);

            // tryFindIndex yields an F# option. None appears as null in C#, which is what the null
            // test below checks.
            var keyIdxOption = UtilFs.Collections.ResizeArray.tryFindIndex(FuncConvert.FromFunc<ValueTuple<RevisionKey, RevisionKeyDirection>, bool>(_ => areEquivalentKeys(_.Item1, key)), keyArr);

            if (keyIdxOption != null)
            {
                var idx = keyIdxOption.Value;

                // The old entry is captured before removal so that its direction can be carried
                // over to the moved key.
                var oldKeyDir = keyArr[idx];

                // Removing first means the list briefly holds one fewer entry. keyNum must
                // therefore be at most the original count, or the Insert below throws
                // ArgumentOutOfRangeException.
                keyArr.RemoveAt(idx);

                var keyDir = oldKeyDir.Item2;

                // For example, with [A, B, C], setting position 1 to C finds C at index 2.
                // Removing it gives [A, B], and inserting at 0 gives [C, A, B].
                keyArr.Insert(keyNum - 1, (key, keyDir));
            }
            else
            {
                // For example, with [A, B, C], setting position 2 to a new key D first gives [A,
                // D, B, C].
                keyArr.Insert(keyNum - 1, (key, getDefaultKeyDirection(key)));
                // Dropping the tail restores the original length, so the example ends as [A, D,
                // B].
                keyArr.RemoveAt(keyArr.Count - 1);
            }

            return setKeyArray(kind, keyArr, sortKeys);
        }

        /// <summary>
        /// Changes only the direction of the entry at 1-based position keyNum and leaves its key
        /// unchanged. A keyNum of 0 or greater than the list count makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static RevisionSortKeys updateRevisionKeyDirection(SyntheticEventKind kind, int keyNum, RevisionKeyDirection keyDir, RevisionSortKeys sortKeys)
        {
            var keyArr = getKeyArray(kind, sortKeys);

            // mapSnd replaces the second element of the (key, direction) pair with keyDir and
            // keeps the key, and the result is written back into the same slot.
            keyArr[keyNum - 1] = mapSnd(FuncConvert.FromFunc<RevisionKeyDirection, RevisionKeyDirection>(_ => keyDir), keyArr[keyNum - 1]);

            return setKeyArray(kind, keyArr, sortKeys);
        }

        /// <summary>
        /// Compares two (anything, revision) pairs lexicographically by the sort keys from keyIdx
        /// onward; only the revision half of each pair is read. Callers start at keyIdx 0. An empty
        /// keyArray makes the first index throw. Each tie moves to the next key, so the recursion
        /// is at most as deep as the list is long.
        /// </summary>
        internal static int compareByKey<a, b>(List<ValueTuple<RevisionKey, RevisionKeyDirection>> keyArray, int keyIdx, ValueTuple<a, ScheduleRevisionProps> tup1, ValueTuple<b, ScheduleRevisionProps> tup2)
        {
            var sortKey = keyArray[keyIdx];

            var sortKeyVal = sortKey.Item1;
            var sortKeyDirection = sortKey.Item2;

            var res = compareKeyValues(tup1.Item2, tup2.Item2, sortKeyVal);

            if (res != 0)
            {
                // Direction tag 1 reverses the order by negating the result. Every other direction
                // keeps the ascending result from compareKeyValues.
                switch (sortKeyDirection.Tag)
                {
                    case 1:
                        return (-res);

                    default:
                        return res;
                }
            }
            else
            {
                // A tie on the last key means every key tied, and the revisions count as equal.
                if (keyIdx == (keyArray.Count - 1))
                {
                    return 0;
                }
                else
                {
                    // For example, with keys [numAddedActs, Code], two revisions that each added 3
                    // activities tie on the first key. Their order is then decided by Code.
                    return compareByKey(keyArray, keyIdx + 1, tup1, tup2);
                }
            }
        }
        /// <summary>
        /// Returns the module's stored header value for activity float before and after, so every
        /// read yields the same stored field and nothing is built anew.
        /// </summary>
        public static RevisionGroup2ColumnHeaders activityFloatBeforeAndAfterHeaders
        {
            get
            {
                return TimelineModule._activityFloatBeforeAndAfterHeaders;
            }
        }
        /// <summary>
        /// Orders two three-column header records field by field: row1Col1, row1Col2, row2Col1,
        /// row2Col2, then row2Col3. The first field that differs decides, and the Unit argument is
        /// ignored.
        /// </summary>
        internal static int compareGroup3ColumnHeaders(RevisionGroup3ColumnHeaders @this, RevisionGroup3ColumnHeaders obj, Unit unitVar)
        {
            int num;
            // CompareOrdinal compares UTF-16 code units, so it is case-sensitive and culture-free.
            // For example, "Z" sorts before "a", and a null string sorts before any non-null one.
            num = string.CompareOrdinal(@this.row1Col1, obj.row1Col1);
            if (num != 0)
            {
                return num;
            }
            int num2;
            num2 = string.CompareOrdinal(@this.row1Col2, obj.row1Col2);
            if (num2 != 0)
            {
                return num2;
            }
            int num4;
            num4 = string.CompareOrdinal(@this.row2Col1, obj.row2Col1);
            if (num4 != 0)
            {
                return num4;
            }
            int num5;
            num5 = string.CompareOrdinal(@this.row2Col2, obj.row2Col2);
            if (num5 != 0)
            {
                return num5;
            }
            // When all four earlier fields match, the last column alone gives the result, and 0
            // means the headers are equal on every field.
            return string.CompareOrdinal(@this.row2Col3, obj.row2Col3);
        }
    }
}
