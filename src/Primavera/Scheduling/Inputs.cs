using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;

namespace Primavera.Scheduling
{
    /// <summary>An activity's progress as the forward pass sees it.</summary>
    public enum ActivityStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Completed = 2,
    }

    /// <summary>The constraint kinds, numbered as the ActivityConstraint tags (the packed low three bits).</summary>
    public enum ActivityConstraintType
    {
        NoConstraint = 0,
        StartOn = 1,
        StartOnOrAfter = 2,
        StartOnOrBefore = 3,
        FinishOn = 4,
        AsLateAsPossible = 5,
        FinishOnOrAfter = 6,
        FinishOnOrBefore = 7,
    }

    /// <summary>
    /// How the forward pass treats the remaining work of in-progress activities: under retained
    /// logic it follows the activity's predecessors, under progress override it starts at the
    /// data date (ScheduleInputs.useProgressOverride).
    /// </summary>
    [Serializable]
    public sealed class ForwardPassMode : IEquatable<ForwardPassMode>, IStructuralEquatable
    {
        public int Tag { get; }

        ForwardPassMode(int tag)
        {
            Tag = tag;
        }

        public static ForwardPassMode RetainedLogic { get; } = new ForwardPassMode(0);
        public static ForwardPassMode ProgressOverride { get; } = new ForwardPassMode(1);

        public bool Equals(ForwardPassMode other) => other != null && Tag == other.Tag;

        public override bool Equals(object obj) => Equals(obj as ForwardPassMode);

        public bool Equals(object other, IEqualityComparer comp) => Equals(other as ForwardPassMode);

        public override int GetHashCode() => Tag;

        public int GetHashCode(IEqualityComparer comp) => Tag;
    }

    /// <summary>The instant an activity's stableOnFinishMinutes flag (32) was cleared again.</summary>
    public readonly struct StableOnFinishMinuteSwitchback
    {
        public int activityId { get; }
        public int date { get; }

        public StableOnFinishMinuteSwitchback(int activityId, int date)
        {
            this.activityId = activityId;
            this.date = date;
        }
    }

    /// <summary>
    /// One activity as the engine reads it. A class: callers take an element of the activities
    /// array and change it in place. Dates are minutes from the base date; int.MaxValue means
    /// no actual date.
    /// </summary>
    public sealed class ActivityInputs
    {
        public int id;
        /// <summary>Bit 31: the activity exists; bits 3-30: the constraint date (0 or later);
        /// bits 0-2: the constraint kind (ActivityConstraintType; 5 = as late as possible).</summary>
        public int exists_activityConstraint;
        /// <summary>Bits 0-2: the ActivityType; the bits above: the index of the activity's first
        /// predecessor relationship in ScheduleInputs.predecessorRelationships.</summary>
        public int predsOffset_activityType;
        public int predsCount;
        /// <summary>The index of the activity's first successor relationship in
        /// ScheduleInputs.successorRelationships.</summary>
        public int succsOffset;
        public int succsCount;
        /// <summary>1: has suspend/resume dates; 2: an external early start applies; 4: has a
        /// constraint; 8: the actual start is after the data date; 16: the actual finish is after
        /// the data date; 32: the simulation consumed its remaining duration to zero.</summary>
        public byte hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes;
        public int calendarId;
        public int actualStart = int.MaxValue;
        public int actualFinish = int.MaxValue;
        /// <summary>Working minutes on the activity's calendar.</summary>
        public int remainingDuration;

        public bool isStarted => actualStart < int.MaxValue;
    }

    /// <summary>
    /// One relationship in an activity's predecessor or successor list; relatedId is the
    /// activity at the other end. The packed word: bit 31 exists; bit 30 ignored (the other end
    /// is outside the schedule); bit 29 has a lag; bit 28 unused; bit 27 the last entry of its
    /// activity's list; bits 25-26 the RelationshipType; bits 0-24 the relationship id (its
    /// index in predecessorRelationships, lags and remLags).
    /// </summary>
    public struct RelationshipInputs
    {
        public int exists_ignored_hasLag_unused_isFinal_relType_id;
        public int relatedId;
    }

    /// <summary>
    /// Everything the engine schedules from, changed in place by revisions and the simulation.
    /// Activities, relationships and calendars are addressed by dense ids (array indexes).
    /// </summary>
    public sealed class ScheduleInputs<TCal>
    {
        public TypedIndexArray<ActivityInputs> activities;
        public TypedIndexArray<ActivityConstraint> activityConstraints;
        /// <summary>The ALAP activities in topological order.</summary>
        public List<int> topoSortedAlapActivityIds;
        /// <summary>Every activity id, predecessors before successors over the existing relationships.</summary>
        public int[] topoSortedActivityIds;
        public int structureId;
        /// <summary>(suspend, resume); int.MinValue for a missing side.</summary>
        public Dictionary<int, (int, int)> activitySuspendResumeDates;
        /// <summary>Grouped by successor activity; index = relationship id; relatedId = predecessor.</summary>
        public TypedIndexArray<RelationshipInputs> predecessorRelationships;
        /// <summary>Grouped by predecessor activity; relatedId = successor.</summary>
        public RelationshipInputs[] successorRelationships;
        /// <summary>Lags in working minutes of the successor's calendar, by relationship id.</summary>
        public TypedIndexArray<int> lags;
        /// <summary>The lag left at the data date (written by every schedule run).</summary>
        public TypedIndexArray<int> remLags;
        public TypedIndexArray<int> activityWbsNodes;
        public TypedIndexArray<int> activityNames;
        public TypedIndexArray<int> wbsNodeNames;
        public TypedIndexArray<bool> wbsNodeExists;
        public TypedIndexArray<ProcessedCalendar> calendars;
        public TypedIndexArray<TCal> calendarVersions;
        public Dictionary<int, ExternalEarlyStartDate> activityExternalEarlyStarts;
        /// <summary>Under retained logic, S-S relationships do not hold an in-progress successor.</summary>
        public bool ignoreRetainedLogicForStartToStart;
        /// <summary>Whether external early starts apply (with flag 2 of the activity).</summary>
        public bool areExternalRelationshipsActive;
        /// <summary>In-progress activities ignore their predecessors (else retained logic).</summary>
        public bool useProgressOverride;
        /// <summary>Remaining work starts no earlier than this.</summary>
        public int dataDate;
    }

    /// <summary>The forward pass's results, by activity id and relationship id.</summary>
    public sealed class ForwardPassOutput
    {
        /// <summary>Where the remaining work starts and finishes (actual dates when completed).</summary>
        public TypedIndexArray<int> actRemEarlyStarts;
        public TypedIndexArray<int> actRemEarlyFinishes;
        /// <summary>The early start from logic alone: data date, predecessors and external early
        /// start, as if the activity had not started and had no constraint.</summary>
        public TypedIndexArray<int> actLogicalEarlyStarts;
        public TypedIndexArray<ActivityStatus> actStatuses;
        public int projectFinish;
        /// <summary>The date a relationship imposes on its successor, lag included.</summary>
        public TypedIndexArray<int> relDrivingDates;
        /// <summary>Whether the relationship took part in the forward pass.</summary>
        public TypedIndexArray<bool> relDrivingDateIsActive;
        /// <summary>Whether its driving date sets the successor's start or finish.</summary>
        public TypedIndexArray<bool> relIsDriving;

        public ForwardPassOutput(int activityCount, int relationshipCount)
        {
            actRemEarlyStarts = new TypedIndexArray<int>(new int[activityCount]);
            actRemEarlyFinishes = new TypedIndexArray<int>(new int[activityCount]);
            actLogicalEarlyStarts = new TypedIndexArray<int>(new int[activityCount]);
            actStatuses = new TypedIndexArray<ActivityStatus>(new ActivityStatus[activityCount]);
            relDrivingDates = new TypedIndexArray<int>(new int[relationshipCount]);
            relDrivingDateIsActive = new TypedIndexArray<bool>(new bool[relationshipCount]);
            relIsDriving = new TypedIndexArray<bool>(new bool[relationshipCount]);
        }
    }

    /// <summary>
    /// The backward pass's results. Floats are working minutes of the activity's calendar;
    /// int.MaxValue (and late finish int.MaxValue) for an activity that is completed, does not
    /// exist or does not lead to the backward-pass target.
    /// </summary>
    public sealed class BackwardPassOutput
    {
        public TypedIndexArray<bool> actStartIsWeaklyCritical;
        public TypedIndexArray<bool> actFinishIsWeaklyCritical;
        public TypedIndexArray<int> actStartTotalFloats;
        public TypedIndexArray<int> actFinishTotalFloats;
        public TypedIndexArray<int> actRemLateFinishes;

        public BackwardPassOutput(int activityCount)
        {
            actStartIsWeaklyCritical = new TypedIndexArray<bool>(new bool[activityCount]);
            actFinishIsWeaklyCritical = new TypedIndexArray<bool>(new bool[activityCount]);
            actStartTotalFloats = new TypedIndexArray<int>(new int[activityCount]);
            actFinishTotalFloats = new TypedIndexArray<int>(new int[activityCount]);
            actRemLateFinishes = new TypedIndexArray<int>(new int[activityCount]);
        }
    }

    /// <summary>The engine's scratch arrays (working counts on each activity's own calendar).</summary>
    public sealed class ScheduleCalculationBuffers
    {
        internal readonly long[] startCount, finishCount, startBound, lateStartCount, lateFinishCount, relBound;
        internal readonly bool[] startShifting, finishShifting;

        public ScheduleCalculationBuffers(int activityCount, int relationshipCount)
        {
            relBound = new long[relationshipCount];
            startCount = new long[activityCount];
            finishCount = new long[activityCount];
            startBound = new long[activityCount];
            lateStartCount = new long[activityCount];
            lateFinishCount = new long[activityCount];
            startShifting = new bool[activityCount];
            finishShifting = new bool[activityCount];
        }
    }

    /// <summary>Builds engine inputs from plain arrays or from a parsed schedule.</summary>
    public static class ScheduleInputs
    {
        public const int ExistsBit = int.MinValue;
        public const int IgnoredBit = 1 << 30;
        public const int HasLagBit = 1 << 29;
        public const int IsFinalBit = 1 << 27;
        public const int RelationshipIdMask = (1 << 25) - 1;

        /// <summary>The packed constraint word's low 31 bits: kind and date (dates before the base
        /// date are packed as 0).</summary>
        public static int packConstraint(ActivityConstraint constraint, DateTime baseDate)
        {
            if (constraint == null || constraint.IsNoConstraint || constraint.IsAsLateAsPossible)
                return constraint == null ? 0 : constraint.Tag;
            var minutes = (long)Math.Floor((constraint.Item - baseDate).TotalMinutes);
            return (int)(Math.Clamp(minutes, 0, (1 << 28) - 1) << 3) | constraint.Tag;
        }

        /// <summary>
        /// Wires the relationships into the predecessor and successor lists. Relationship r goes
        /// from predecessors[r] to successors[r]; an end of -1 is outside the schedule (the
        /// relationship is kept, marked ignored). The relationships must already be numbered in
        /// successor order (grouped by successor id, ascending), as their ids are their indexes.
        /// Sets the activities' list offsets and counts; returns the successor lists and, for each
        /// relationship id, its index in them.
        /// </summary>
        public static (RelationshipInputs[] preds, RelationshipInputs[] succs, int[] succIndexByRel) wireRelationships(
            ActivityInputs[] activities, int[] predecessors, int[] successors, RelationshipType[] types, bool[] exists, int[] lags)
        {
            var n = activities.Length;
            var m = predecessors.Length;
            var preds = new RelationshipInputs[m];
            var succs = new RelationshipInputs[m];
            var succIndexByRel = new int[m];
            var predCounts = new int[n + 1];
            var succCounts = new int[n + 1];
            for (var r = 0; r < m; r++)
            {
                if (r > 0 && (successors[r] < 0 ? n : successors[r]) < (successors[r - 1] < 0 ? n : successors[r - 1]))
                    throw new ArgumentException("relationships must be numbered in successor order");
                predCounts[successors[r] < 0 ? n : successors[r]]++;
                succCounts[predecessors[r] < 0 ? n : predecessors[r]]++;
            }
            // Relationships whose successor is outside come last in successor order.
            var predOffset = 0;
            var succOffset = 0;
            for (var a = 0; a < n; a++)
            {
                var act = activities[a];
                act.predsOffset_activityType = (predOffset << 3) | (act.predsOffset_activityType & 7);
                act.predsCount = predCounts[a];
                act.succsOffset = succOffset;
                act.succsCount = succCounts[a];
                predOffset += predCounts[a];
                succOffset += succCounts[a];
            }
            var nextSucc = new int[n + 1];
            for (var a = 0; a < n; a++)
                nextSucc[a] = activities[a].succsOffset;
            nextSucc[n] = succOffset;
            for (var r = 0; r < m; r++)
            {
                var word = r | ((int)types[r] << 25)
                    | (exists[r] ? ExistsBit : 0)
                    | (predecessors[r] < 0 || successors[r] < 0 ? IgnoredBit : 0)
                    | (lags[r] != 0 ? HasLagBit : 0);
                var s = successors[r];
                var isLastPred = s < 0 || r + 1 == m || successors[r + 1] != s;
                preds[r] = new RelationshipInputs
                {
                    exists_ignored_hasLag_unused_isFinal_relType_id = word | (isLastPred ? IsFinalBit : 0),
                    relatedId = predecessors[r],
                };
                var p = predecessors[r] < 0 ? n : predecessors[r];
                var slot = nextSucc[p]++;
                succIndexByRel[r] = slot;
                succs[slot] = new RelationshipInputs { exists_ignored_hasLag_unused_isFinal_relType_id = word, relatedId = successors[r] };
            }
            for (var a = 0; a < n; a++)
                if (activities[a].succsCount > 0)
                    succs[activities[a].succsOffset + activities[a].succsCount - 1].exists_ignored_hasLag_unused_isFinal_relType_id |= IsFinalBit;
            return (preds, succs, succIndexByRel);
        }

        /// <summary>
        /// Activity ids with every existing predecessor (over existing relationships) before its
        /// successors; throws on a loop.
        /// </summary>
        public static int[] topologicalOrder(ActivityInputs[] activities, RelationshipInputs[] preds)
        {
            var edges = new List<(int, int)>();
            for (var a = 0; a < activities.Length; a++)
            {
                var offset = activities[a].predsOffset_activityType >> 3;
                for (var k = 0; k < activities[a].predsCount; k++)
                {
                    var rel = preds[offset + k];
                    if ((rel.exists_ignored_hasLag_unused_isFinal_relType_id & (ExistsBit | IgnoredBit)) == ExistsBit)
                        edges.Add((rel.relatedId, a));
                }
            }
            return tryTopologicalOrder(activities.Length, edges) ?? throw new InvalidOperationException("the relationships form a loop");
        }

        /// <summary>
        /// Ids 0 to count - 1 ordered so that each (predecessor, successor) edge's predecessor
        /// comes first; null when the edges form a loop.
        /// </summary>
        public static int[] tryTopologicalOrder(int count, IEnumerable<(int predecessor, int successor)> edges)
        {
            var indegree = new int[count];
            var succs = new List<int>[count];
            foreach (var (pred, succ) in edges)
            {
                indegree[succ]++;
                (succs[pred] ??= new List<int>()).Add(succ);
            }
            var order = new int[count];
            var n = 0;
            for (var a = 0; a < count; a++)
                if (indegree[a] == 0)
                    order[n++] = a;
            for (var i = 0; i < n; i++)
            {
                if (succs[order[i]] == null)
                    continue;
                foreach (var s in succs[order[i]])
                    if (--indegree[s] == 0)
                        order[n++] = s;
            }
            return n < count ? null : order;
        }

        /// <summary>
        /// Inputs from per-activity and per-relationship arrays (ids are indexes). Actual dates
        /// use int.MaxValue for none; packedConstraints are the low 31 bits of
        /// exists_activityConstraint (see packConstraint); relationships must be numbered in
        /// successor order (see wireRelationships). Sets the flag byte from the data: suspension,
        /// external early start (when areExternalRelationshipsActive), constraint, actuals after
        /// the data date. Options other than external relationships keep their defaults
        /// (retained logic, S-S retained logic used); set the fields afterwards.
        /// </summary>
        public static ScheduleInputs<TCal> create<TCal>(int dataDate,
            bool[] activityExists, int[] calendarIds, ActivityType[] types, ActivityConstraint[] constraints, int[] packedConstraints,
            int[] remainingDurations, int[] actualStarts, int[] actualFinishes,
            Dictionary<int, (int, int)> suspendResumeDates, Dictionary<int, ExternalEarlyStartDate> externalEarlyStarts, bool areExternalRelationshipsActive,
            int[] relPredecessors, int[] relSuccessors, RelationshipType[] relTypes, bool[] relExists, int[] lags,
            ProcessedCalendar[] calendars, TCal[] calendarVersions,
            int[] activityWbsNodes, int[] activityNames, int[] wbsNodeNames, bool[] wbsNodeExists)
        {
            var n = activityExists.Length;
            var activities = new ActivityInputs[n];
            var alap = new List<int>();
            for (var i = 0; i < n; i++)
            {
                var act = new ActivityInputs
                {
                    id = i,
                    predsOffset_activityType = (int)types[i],
                    calendarId = calendarIds[i],
                    exists_activityConstraint = (activityExists[i] ? ExistsBit : 0) | packedConstraints[i],
                    actualStart = actualStarts[i],
                    actualFinish = actualFinishes[i],
                    remainingDuration = actualFinishes[i] < int.MaxValue ? 0 : remainingDurations[i],
                };
                var flags = (suspendResumeDates.ContainsKey(i) ? 1 : 0)
                    | (areExternalRelationshipsActive && externalEarlyStarts.ContainsKey(i) ? 2 : 0)
                    | ((packedConstraints[i] & 7) != 0 ? 4 : 0)
                    | (act.actualStart < int.MaxValue && act.actualStart > dataDate ? 8 : 0)
                    | (act.actualFinish < int.MaxValue && act.actualFinish > dataDate ? 16 : 0);
                act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte)flags;
                if ((packedConstraints[i] & 7) == (int)ActivityConstraintType.AsLateAsPossible)
                    alap.Add(i);
                activities[i] = act;
            }
            var (preds, succs, _) = wireRelationships(activities, relPredecessors, relSuccessors, relTypes, relExists, lags);
            var topo = topologicalOrder(activities, preds);
            var positions = new int[n];
            for (var i = 0; i < n; i++)
                positions[topo[i]] = i;
            alap.Sort((x, y) => positions[x].CompareTo(positions[y]));
            return new ScheduleInputs<TCal>
            {
                activities = new TypedIndexArray<ActivityInputs>(activities),
                activityConstraints = new TypedIndexArray<ActivityConstraint>(constraints),
                topoSortedAlapActivityIds = alap,
                topoSortedActivityIds = topo,
                structureId = 0,
                activitySuspendResumeDates = suspendResumeDates,
                predecessorRelationships = new TypedIndexArray<RelationshipInputs>(preds),
                successorRelationships = succs,
                lags = new TypedIndexArray<int>(lags),
                remLags = new TypedIndexArray<int>((int[])lags.Clone()),
                activityWbsNodes = new TypedIndexArray<int>(activityWbsNodes),
                activityNames = new TypedIndexArray<int>(activityNames),
                wbsNodeNames = new TypedIndexArray<int>(wbsNodeNames),
                wbsNodeExists = new TypedIndexArray<bool>(wbsNodeExists),
                calendars = new TypedIndexArray<ProcessedCalendar>(calendars),
                calendarVersions = new TypedIndexArray<TCal>(calendarVersions),
                activityExternalEarlyStarts = externalEarlyStarts,
                areExternalRelationshipsActive = areExternalRelationshipsActive,
                dataDate = dataDate,
            };
        }

        /// <summary>
        /// Inputs for a parsed project, through create: activities, calendars and WBS nodes get
        /// the ids of their positions in the schedule's arrays (an unknown calendar is the
        /// project's default), relationships are renumbered in successor order and those with an
        /// end outside the project are kept as ignored. Names are the activities' and WBS nodes'
        /// own ids. The data date is the project's; external relationships are active.
        /// </summary>
        public static ScheduleInputs<Calendar> ofSchedule(Schedule schedule, DateTime baseDate)
        {
            int minutes(DateTime d) => (int)Math.Round((d - baseDate).TotalMinutes);
            int minutesOr(FSharpValueOption<DateTime> d, int none) => d.IsSome ? minutes(d.Item) : none;
            var acts = schedule.Activities.rawArrayUnsafe;
            var cals = schedule.Calendars.rawArrayUnsafe;
            var wbs = schedule.WbsNodes.rawArrayUnsafe;
            Dictionary<int, int> indexOf<T>(T[] items, Func<T, int> id)
            {
                var index = new Dictionary<int, int>();
                for (var i = 0; i < items.Length; i++)
                    index[id(items[i])] = i;
                return index;
            }
            var actIndex = indexOf(acts, a => a.Id);
            var calIndex = indexOf(cals, c => c.Id);
            var wbsIndex = indexOf(wbs, w => w.Id);
            int indexOr(Dictionary<int, int> index, int id, int fallback) => index.TryGetValue(id, out var i) ? i : fallback;
            var defaultCalendar = indexOr(calIndex, schedule.Project.DefaultCalendarId, 0);

            var n = acts.Length;
            var activityExists = new bool[n];
            var calendarIds = new int[n];
            var types = new ActivityType[n];
            var constraints = new ActivityConstraint[n];
            var packed = new int[n];
            var remaining = new int[n];
            var starts = new int[n];
            var finishes = new int[n];
            var wbsOfActivity = new int[n];
            var names = new int[n];
            var suspensions = new Dictionary<int, (int, int)>();
            var externalStarts = new Dictionary<int, ExternalEarlyStartDate>();
            for (var i = 0; i < n; i++)
            {
                var a = acts[i];
                activityExists[i] = true;
                calendarIds[i] = indexOr(calIndex, a.CalendarId, defaultCalendar);
                types[i] = a.ActivityType;
                constraints[i] = a.Constraint ?? ActivityConstraint.NoConstraint;
                packed[i] = packConstraint(constraints[i], baseDate);
                remaining[i] = a.RemainingDuration;
                finishes[i] = minutesOr(a.ActualFinish, int.MaxValue);
                starts[i] = Math.Min(minutesOr(a.ActualStart, int.MaxValue), finishes[i]);
                wbsOfActivity[i] = indexOr(wbsIndex, a.WbsId, -1);
                names[i] = i;
                if (a.SuspendDate.IsSome || a.ResumeDate.IsSome)
                    suspensions[i] = (minutesOr(a.SuspendDate, int.MinValue), minutesOr(a.ResumeDate, int.MinValue));
                if (a.ExternalEarlyStart.IsSome)
                    externalStarts[i] = new ExternalEarlyStartDate(minutes(a.ExternalEarlyStart.Item));
            }

            var rels = (Relationship[])schedule.Relationships.rawArrayUnsafe.Clone();
            int successorKey(Relationship r) => indexOr(actIndex, r.SuccessorId, int.MaxValue);
            System.Array.Sort(rels, (x, y) => successorKey(x) != successorKey(y) ? successorKey(x).CompareTo(successorKey(y)) : x.Id.CompareTo(y.Id));
            var m = rels.Length;
            var predecessors = new int[m];
            var successors = new int[m];
            var relTypes = new RelationshipType[m];
            var relExists = new bool[m];
            var lags = new int[m];
            for (var r = 0; r < m; r++)
            {
                predecessors[r] = indexOr(actIndex, rels[r].PredecessorId, -1);
                successors[r] = indexOr(actIndex, rels[r].SuccessorId, -1);
                relTypes[r] = rels[r].Type;
                relExists[r] = true;
                lags[r] = rels[r].Lag;
            }

            var processed = new ProcessedCalendar[cals.Length];
            for (var i = 0; i < cals.Length; i++)
                processed[i] = new ProcessedCalendar(cals[i], baseDate);
            var wbsNames = new int[wbs.Length];
            var wbsExists = new bool[wbs.Length];
            for (var i = 0; i < wbs.Length; i++)
            {
                wbsNames[i] = i;
                wbsExists[i] = true;
            }
            return create(minutes(schedule.Project.DataDate), activityExists, calendarIds, types, constraints, packed, remaining, starts, finishes,
                suspensions, externalStarts, true, predecessors, successors, relTypes, relExists, lags, processed, cals,
                wbsOfActivity, names, wbsNames, wbsExists);
        }
    }
}
