using System;
using System.Collections;
using System.Collections.Generic;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;

namespace Primavera.Scheduling
{
    /// <summary>
    /// The CPM engine. Each activity is scheduled in working counts of its own calendar (see
    /// ProcessedCalendar): a relationship from P to S imposes W_S(date of P) + lag on S's start
    /// (FS, SS) or finish (FF, SF), so lags count in working minutes of the successor's
    /// calendar. Remaining work never starts before the data date. In-progress activities follow
    /// their predecessors under retained logic (S-S ones unless ignoreRetainedLogicForStartToStart)
    /// and start at the data date under progress override; completed ones keep their actuals.
    /// Constraints: start ones bind not-started activities, finish ones unfinished activities;
    /// Start On acts as on-or-after forwards and on-or-before backwards, Finish On likewise;
    /// as-late-as-possible activities are then moved as late as their successors' early dates
    /// allow (to the project finish when they have none). An external early start (flag 2, while
    /// external relationships are active) acts as a predecessor of the start; an in-progress
    /// activity's resume date holds its remaining work. Floats are working minutes of the
    /// activity's calendar to the backward-pass target; open finishes (no FS/FF successor)
    /// finish by the project finish. Level-of-effort and WBS-summary activities are scheduled as
    /// task-dependent ones; flags 8, 16 and 32 are the simulation's and are not read here.
    /// </summary>
    public static class Engine
    {
        /// <summary>What the backward pass measures float against.</summary>
        [Serializable]
        public class BackwardPassTarget : IEquatable<BackwardPassTarget>, IStructuralEquatable
        {
            public int Tag { get; }

            internal BackwardPassTarget(int tag)
            {
                Tag = tag;
            }

            /// <summary>The finish of one activity: only its predecessors get a float.</summary>
            public sealed class Activity : BackwardPassTarget
            {
                public int Item { get; }

                internal Activity(int item) : base(0)
                {
                    Item = item;
                }
            }

            public static BackwardPassTarget NewActivity(int item) => new Activity(item);

            /// <summary>The project finish: open ends finish by it.</summary>
            public static BackwardPassTarget ProjectFinish { get; } = new BackwardPassTarget(1);

            public bool Equals(BackwardPassTarget other) =>
                other != null && Tag == other.Tag && (Tag != 0 || ((Activity)this).Item == ((Activity)other).Item);

            public override bool Equals(object obj) => Equals(obj as BackwardPassTarget);

            public bool Equals(object other, IEqualityComparer comp) => Equals(other as BackwardPassTarget);

            public override int GetHashCode() => Tag == 0 ? ((Activity)this).Item : -1;

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>The engine's settings (SimulationParameters.engineSettings).</summary>
        public sealed class Settings
        {
            public BackwardPassTarget backwardPassTarget { get; }

            public Settings(BackwardPassTarget backwardPassTarget)
            {
                this.backwardPassTarget = backwardPassTarget;
            }
        }

        /// <summary>
        /// Finish: the schedule an instant after the data date for what shifts with it (finishes
        /// of shifting activities take the start of the next working minute, so a finish about to
        /// jump over non-working time shows the jump). StartJump: the schedule an instant before
        /// (starts of shifting activities take the end of the previous working minute, so a start
        /// at the end of a working period has not jumped yet).
        /// </summary>
        public enum Impulse
        {
            Finish = 0,
            StartJump = 1,
        }

        /// <summary>
        /// Payload bits: 1 the start is at the data date only because a predecessor pushes it;
        /// 2 the start and 4 the finish move forward with the data date (the simulation may set
        /// them on in-progress activities, which they move once no work is left, from inside
        /// working time).
        /// </summary>
        public struct ActShiftingStatus
        {
            public int payload;

            public ActShiftingStatus(bool isStartShifting, bool isFinishShifting, bool isPushed)
            {
                payload = (isPushed ? 1 : 0) | (isStartShifting ? 2 : 0) | (isFinishShifting ? 4 : 0);
            }
        }

        /// <summary>
        /// What scheduleWithImpulse reports, per activity and as horizons in real minutes from
        /// the data date (int.MaxValue for none). The arrays are the simulation's own: it
        /// passes the same ones to its loop.
        /// </summary>
        public sealed class ImpulseData
        {
            public TypedIndexArray<ActShiftingStatus> actIsShifting;
            /// <summary>Not-completed activities at the data date that no predecessor pushes.</summary>
            public TypedIndexArray<bool> actWasEligibleForFinishImpulse;
            public TypedIndexArray<bool> actIsBeingPushed;
            /// <summary>ALAP activities that move only because a successor they hang on shifts.</summary>
            public HashSet<int> pseudoShiftingALAPActs;
            /// <summary>Until a non-driving relationship from a shifting end catches up.</summary>
            public int minUntilNextPotentialIsShiftingChange = int.MaxValue;
            /// <summary>Until a shifting start at the data date reaches non-working time.</summary>
            public int minUntilNextStartJump = int.MaxValue;
            /// <summary>Until the shifting target finish reaches non-working time.</summary>
            public int minUntilNextFinishJump = int.MaxValue;

            public ImpulseData(int activityCount)
            {
                actIsShifting = new TypedIndexArray<ActShiftingStatus>(new ActShiftingStatus[activityCount]);
                actWasEligibleForFinishImpulse = new TypedIndexArray<bool>(new bool[activityCount]);
                actIsBeingPushed = new TypedIndexArray<bool>(new bool[activityCount]);
                pseudoShiftingALAPActs = new HashSet<int>();
            }
        }

        const long Inf = long.MaxValue;
        const long NegInf = long.MinValue;

        enum Limit { None, Right, Left }

        static bool exists(ActivityInputs a) => (a.exists_activityConstraint & ScheduleInputs.ExistsBit) != 0;

        static int typeOf(ActivityInputs a) => a.predsOffset_activityType & 7;

        static ActivityStatus statusOf(ActivityInputs a) =>
            a.actualFinish < int.MaxValue ? ActivityStatus.Completed
            : a.actualStart < int.MaxValue ? ActivityStatus.InProgress
            : ActivityStatus.NotStarted;

        static int durationOf(ActivityInputs a)
        {
            var type = typeOf(a);
            return type == (int)ActivityType.StartMilestone || type == (int)ActivityType.FinishMilestone || a.actualFinish < int.MaxValue
                ? 0 : Math.Max(0, a.remainingDuration);
        }

        /// <summary>
        /// Whether the data date lies inside working time: the minute after it (the minute before
        /// it for the instant before).
        /// </summary>
        static bool isWorkingAt(ProcessedCalendar cal, Limit limit, int dd) =>
            (limit == Limit.Left ? cal.FinishAtCount(cal.WorkingCount(dd)) : cal.StartAtCount(cal.WorkingCount(dd))) == dd;

        static RelationshipType relType(int word) => (RelationshipType)((word >> 25) & 3);

        static int relId(int word) => word & ScheduleInputs.RelationshipIdMask;

        static bool usable(int word) => (word & (ScheduleInputs.ExistsBit | ScheduleInputs.IgnoredBit)) == ScheduleInputs.ExistsBit;

        static bool fromFinish(RelationshipType t) => t == RelationshipType.FinishToStart || t == RelationshipType.FinishToFinish;

        static bool toStart(RelationshipType t) => t == RelationshipType.FinishToStart || t == RelationshipType.StartToStart;

        static bool fromIsActual(ActivityInputs p, RelationshipType t) =>
            (fromFinish(t) ? p.actualFinish : p.actualStart) < int.MaxValue;

        /// <summary>Whether the predecessor end a relationship leaves is not actual and is shifting.</summary>
        static bool fromEndShifts(ScheduleCalculationBuffers buf, ActivityInputs p, RelationshipType t) =>
            !fromIsActual(p, t) && (fromFinish(t) ? buf.finishShifting[p.id] : buf.startShifting[p.id]);

        /// <summary>The predecessor date a relationship counts from: its (actual or early) finish or start.</summary>
        static int fromDate(ActivityInputs p, RelationshipType t, ForwardPassOutput fwd) =>
            fromFinish(t)
                ? (p.actualFinish < int.MaxValue ? p.actualFinish : fwd.actRemEarlyFinishes.rawArrayUnsafe[p.id])
                : (p.actualStart < int.MaxValue ? p.actualStart : fwd.actRemEarlyStarts.rawArrayUnsafe[p.id]);

        /// <summary>Whether a relationship binds the successor's remaining work.</summary>
        static bool applies<TCal>(ScheduleInputs<TCal> inputs, ActivityStatus status, RelationshipType t) =>
            status == ActivityStatus.NotStarted
            || (status == ActivityStatus.InProgress && !inputs.useProgressOverride
                && !(t == RelationshipType.StartToStart && inputs.ignoreRetainedLogicForStartToStart));

        /// <summary>
        /// The latest finish (FS, FF) or start (SS, SF) count on the predecessor's calendar whose
        /// date keeps the successor's count at y - lag or below.
        /// </summary>
        static long backBound(ActivityInputs pred, int predDuration, ProcessedCalendar predCal, ProcessedCalendar succCal, long y, int lag, RelationshipType t)
        {
            var latest = succCal.StartAtCount(y - lag);
            var c = predCal.WorkingCount(latest);
            // Starts, and both ends of a zero-duration activity other than a finish milestone,
            // sit at the beginning of a working minute (see setDates).
            var atStartForm = predDuration == 0 ? typeOf(pred) != (int)ActivityType.FinishMilestone : !fromFinish(t);
            return atStartForm && predCal.StartAtCount(c) > latest ? c - 1 : c;
        }

        /// <summary>
        /// Whether a relationship leaves its predecessor's finish, with a milestone's one date on
        /// its own side: a start milestone's links leave its start, a finish milestone's its finish.
        /// </summary>
        static bool fromFinishOf(ActivityInputs pred, RelationshipType t) =>
            typeOf(pred) == (int)ActivityType.FinishMilestone || (typeOf(pred) != (int)ActivityType.StartMilestone && fromFinish(t));

        static int clampToInt(long v) => (int)Math.Clamp(v, int.MinValue + 1L, int.MaxValue - 1L);

        /// <summary>
        /// The working minutes of a relationship's lag still to elapse at the data date: a
        /// positive lag counted from an actual date shrinks by the successor-calendar working
        /// time from that date to the data date, down to 0; otherwise the lag itself.
        /// </summary>
        public static int computeRemainingLagWithInputs<TCal>(ScheduleInputs<TCal> inputs, ActivityInputs succ, RelationshipInputs rel)
        {
            var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
            var lag = inputs.lags.rawArrayUnsafe[relId(word)];
            if (lag <= 0 || rel.relatedId < 0)
                return lag;
            var pred = inputs.activities.rawArrayUnsafe[rel.relatedId];
            var from = fromFinish(relType(word)) ? pred.actualFinish : pred.actualStart;
            if (from == int.MaxValue)
                return lag;
            var elapsed = inputs.calendars.rawArrayUnsafe[succ.calendarId].GetWorkingMinutesBetween(from, inputs.dataDate);
            return Math.Max(0, lag - elapsed);
        }

        /// <summary>Forward pass, ALAP, relationship driving info, backward pass and weak criticality.</summary>
        public static void schedule<TCal>(Settings settings, ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buffers, ForwardPassOutput fwd, BackwardPassOutput bwd)
        {
            run(settings, inputs, buffers, fwd, bwd, Limit.None, null);
        }

        /// <summary>
        /// Schedules as an instant after (Finish) or before (StartJump) the data date for the
        /// activities that shift with it, then fills impulseData. A start shifts when it sits at
        /// the data date because of the data date (not started), or is set by a driving
        /// relationship from a shifting end; a finish shifts with its start or through a driving
        /// FF/SF relationship. prevRemLateFinishes is not needed by this engine.
        /// </summary>
        public static void scheduleWithImpulse<TCal>(Impulse impulse, ImpulseData impulseData, Settings settings, ScheduleInputs<TCal> inputs,
            ScheduleCalculationBuffers buffers, ForwardPassOutput fwd, BackwardPassOutput bwd, TypedIndexArray<int> prevRemLateFinishes)
        {
            var limit = impulse == Impulse.Finish ? Limit.Right : Limit.Left;
            run(settings, inputs, buffers, fwd, bwd, limit, impulseData);
            reportImpulse(impulseData, settings, inputs, buffers, fwd, limit);
        }

        static void run<TCal>(Settings settings, ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buffers, ForwardPassOutput fwd, BackwardPassOutput bwd,
            Limit limit, ImpulseData impulseData)
        {
            forwardPass(inputs, buffers, fwd, limit, impulseData);
            alapPass(inputs, buffers, fwd);
            drivingPass(inputs, buffers, fwd);
            backwardPass(settings, inputs, buffers, fwd, bwd);
            weakCriticality(settings, inputs, buffers, fwd, bwd);
        }

        static void forwardPass<TCal>(ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buf, ForwardPassOutput fwd, Limit limit, ImpulseData impulseData)
        {
            var acts = inputs.activities.rawArrayUnsafe;
            var cals = inputs.calendars.rawArrayUnsafe;
            var lags = inputs.lags.rawArrayUnsafe;
            var es = fwd.actRemEarlyStarts.rawArrayUnsafe;
            var ef = fwd.actRemEarlyFinishes.rawArrayUnsafe;
            var dd = inputs.dataDate;
            var projectFinish = int.MinValue;
            foreach (var s in inputs.topoSortedActivityIds)
            {
                var act = acts[s];
                var status = statusOf(act);
                fwd.actStatuses.rawArrayUnsafe[s] = status;
                buf.startShifting[s] = buf.finishShifting[s] = false;
                foreach (var rel in Helpers.getActivityPredecessorRelationships(inputs, act))
                {
                    var rid = relId(rel.exists_ignored_hasLag_unused_isFinal_relType_id);
                    fwd.relDrivingDateIsActive.rawArrayUnsafe[rid] = false;
                    fwd.relIsDriving.rawArrayUnsafe[rid] = false;
                }
                if (!exists(act))
                {
                    es[s] = ef[s] = fwd.actLogicalEarlyStarts.rawArrayUnsafe[s] = int.MaxValue;
                    continue;
                }
                var cal = cals[act.calendarId];
                var dur = durationOf(act);
                var ddCount = cal.WorkingCount(dd);
                // a, b: lower bounds on the start and finish counts; la, lb: the same over every
                // relationship, for the logical early start.
                long a = ddCount, b = NegInf, la = ddCount, lb = NegInf;
                var startRelShifts = false;
                var finishRelShifts = false;
                foreach (var rel in Helpers.getActivityPredecessorRelationships(inputs, act))
                {
                    var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                    var p = rel.relatedId;
                    if (!usable(word) || p < 0 || !exists(acts[p]))
                        continue;
                    var rid = relId(word);
                    var t = relType(word);
                    var c = cal.WorkingCount(fromDate(acts[p], t, fwd)) + lags[rid];
                    buf.relBound[rid] = c;
                    if (toStart(t))
                        la = Math.Max(la, c);
                    else
                        lb = Math.Max(lb, c);
                    if (!applies(inputs, status, t))
                        continue;
                    fwd.relDrivingDateIsActive.rawArrayUnsafe[rid] = true;
                    if (toStart(t))
                        a = Math.Max(a, c);
                    else
                        b = Math.Max(b, c);
                }
                var flags = act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes;
                if ((flags & 2) != 0 && inputs.areExternalRelationshipsActive && inputs.activityExternalEarlyStarts.TryGetValue(s, out var external))
                {
                    var e = cal.WorkingCount(external.Date);
                    la = Math.Max(la, e);
                    if (status != ActivityStatus.Completed && applies(inputs, status, RelationshipType.FinishToStart))
                        a = Math.Max(a, e);
                }
                if (status == ActivityStatus.InProgress && (flags & 1) != 0
                    && inputs.activitySuspendResumeDates.TryGetValue(s, out var suspension) && suspension.Item2 != int.MinValue)
                    a = Math.Max(a, cal.WorkingCount(suspension.Item2));
                fwd.actLogicalEarlyStarts.rawArrayUnsafe[s] = cal.StartAtCount(lb == NegInf ? la : Math.Max(la, lb - dur));

                var kind = act.exists_activityConstraint & 7;
                var constraintCount = cal.WorkingCount((act.exists_activityConstraint & int.MaxValue) >> 3);
                if (status == ActivityStatus.NotStarted && (kind == (int)ActivityConstraintType.StartOn || kind == (int)ActivityConstraintType.StartOnOrAfter))
                    a = Math.Max(a, constraintCount);
                if (status != ActivityStatus.Completed && (kind == (int)ActivityConstraintType.FinishOn || kind == (int)ActivityConstraintType.FinishOnOrAfter))
                    b = Math.Max(b, constraintCount);
                buf.startBound[s] = a;

                if (status == ActivityStatus.Completed)
                {
                    buf.startCount[s] = cal.WorkingCount(act.actualStart);
                    buf.finishCount[s] = cal.WorkingCount(act.actualFinish);
                    es[s] = act.actualStart;
                    ef[s] = act.actualFinish;
                    projectFinish = Math.Max(projectFinish, ef[s]);
                    continue;
                }
                var start = b == NegInf ? a : Math.Max(a, b - dur);
                buf.startCount[s] = start;
                buf.finishCount[s] = start + dur;

                if (limit != Limit.None)
                {
                    foreach (var rel in Helpers.getActivityPredecessorRelationships(inputs, act))
                    {
                        var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                        var rid = relId(word);
                        if (!fwd.relDrivingDateIsActive.rawArrayUnsafe[rid])
                            continue;
                        var t = relType(word);
                        var p = acts[rel.relatedId];
                        var fromShifts = fromEndShifts(buf, p, t);
                        if (toStart(t) && buf.relBound[rid] == start)
                            startRelShifts |= fromShifts;
                        else if (!toStart(t) && buf.relBound[rid] == start + dur)
                            finishRelShifts |= fromShifts;
                    }
                    var bySt = start == a;
                    var byFin = b != NegInf && start == b - dur;
                    var seed = impulseData.actIsShifting.rawArrayUnsafe[s].payload;
                    // The data date moves the start only from inside working time.
                    var ddWorking = isWorkingAt(cal, limit, dd);
                    if (status == ActivityStatus.NotStarted)
                    {
                        var shifts = (bySt && ((a == ddCount && ddWorking) || startRelShifts)) || (byFin && finishRelShifts);
                        buf.startShifting[s] = buf.finishShifting[s] = shifts;
                    }
                    else
                    {
                        // The simulation's flags move a started activity only once no work is left,
                        // and only from inside working time.
                        var relShifts = (bySt && startRelShifts) || (byFin && finishRelShifts);
                        var seeded = dur == 0 && ddWorking;
                        buf.startShifting[s] = (seeded && (seed & 2) != 0) || relShifts;
                        buf.finishShifting[s] = (seeded && (seed & 4) != 0) || relShifts;
                    }
                }
                // The remaining work of a started activity that nothing holds past the data date
                // resumes at the data date itself, also in non-working time.
                setDates(act, cal, buf, fwd, dd,
                    (limit == Limit.Left && buf.startShifting[s]) || (status == ActivityStatus.InProgress && start == ddCount), limit == Limit.Right && buf.finishShifting[s]);
                projectFinish = Math.Max(projectFinish, ef[s]);
            }
            fwd.projectFinish = projectFinish == int.MinValue ? dd : projectFinish;
        }

        /// <summary>
        /// Turns the counts into dates: a start at the beginning of a working minute, a finish
        /// at the end of one; a finish milestone sits at a finish (not before the data date).
        /// leftStart/rightFinish take the other form (the impulse limits; leftStart also puts
        /// remaining work that resumes at the data date there).
        /// </summary>
        static void setDates(ActivityInputs act, ProcessedCalendar cal, ScheduleCalculationBuffers buf, ForwardPassOutput fwd, int dd, bool leftStart, bool rightFinish)
        {
            var s = act.id;
            var start = buf.startCount[s];
            var finish = buf.finishCount[s];
            int es, ef;
            if (start == finish && typeOf(act) == (int)ActivityType.FinishMilestone && !rightFinish)
            {
                es = ef = cal.FinishAtCount(start);
                if (es < dd)
                    es = ef = cal.StartAtCount(start);
            }
            else
            {
                es = leftStart ? Math.Max(dd, cal.FinishAtCount(start)) : cal.StartAtCount(start);
                ef = start == finish ? es : rightFinish ? cal.StartAtCount(finish) : cal.FinishAtCount(finish);
            }
            fwd.actRemEarlyStarts.rawArrayUnsafe[s] = es;
            fwd.actRemEarlyFinishes.rawArrayUnsafe[s] = ef;
        }

        /// <summary>Moves not-started ALAP activities, last first, as late as their successors allow.</summary>
        static void alapPass<TCal>(ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buf, ForwardPassOutput fwd)
        {
            var acts = inputs.activities.rawArrayUnsafe;
            var cals = inputs.calendars.rawArrayUnsafe;
            var alap = inputs.topoSortedAlapActivityIds;
            for (var i = alap.Count - 1; i >= 0; i--)
            {
                var act = acts[alap[i]];
                if (!exists(act) || statusOf(act) != ActivityStatus.NotStarted || (act.exists_activityConstraint & 7) != (int)ActivityConstraintType.AsLateAsPossible)
                    continue;
                var cal = cals[act.calendarId];
                var dur = durationOf(act);
                var latest = alapLatestFinish(inputs, buf, fwd, act, cal, dur, -1);
                if (latest > buf.finishCount[act.id])
                {
                    buf.startCount[act.id] = latest - dur;
                    buf.finishCount[act.id] = latest;
                    setDates(act, cal, buf, fwd, inputs.dataDate, false, false);
                }
            }
        }

        /// <summary>
        /// The latest finish count that delays no successor's early date (the project finish
        /// when none binds); with onlyShiftingSuccessors != -1, only over successors whose
        /// bound end shifts (returns Inf when none).
        /// </summary>
        static long alapLatestFinish<TCal>(ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buf, ForwardPassOutput fwd, ActivityInputs act,
            ProcessedCalendar cal, int dur, int onlyShiftingSuccessors)
        {
            var acts = inputs.activities.rawArrayUnsafe;
            var latest = Inf;
            var any = false;
            foreach (var rel in Helpers.getActivitySuccessorRelationships(inputs, act))
            {
                var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                var rid = relId(word);
                if (!fwd.relDrivingDateIsActive.rawArrayUnsafe[rid])
                    continue;
                any = true;
                var t = relType(word);
                var succ = rel.relatedId;
                if (onlyShiftingSuccessors != -1 && !(toStart(t) ? buf.startShifting[succ] : buf.finishShifting[succ]))
                    continue;
                var y = toStart(t) ? buf.startCount[succ] : buf.finishCount[succ];
                var bound = backBound(act, dur, cal, inputs.calendars.rawArrayUnsafe[acts[succ].calendarId], y, inputs.lags.rawArrayUnsafe[rid], t);
                latest = Math.Min(latest, fromFinish(t) ? bound : bound + dur);
            }
            return any || onlyShiftingSuccessors != -1 ? latest : cal.WorkingCount(fwd.projectFinish);
        }

        /// <summary>Driving dates and flags of the relationships, and the remaining lags.</summary>
        static void drivingPass<TCal>(ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buf, ForwardPassOutput fwd)
        {
            var acts = inputs.activities.rawArrayUnsafe;
            var cals = inputs.calendars.rawArrayUnsafe;
            var lags = inputs.lags.rawArrayUnsafe;
            System.Array.Copy(lags, inputs.remLags.rawArrayUnsafe, lags.Length);
            foreach (var act in acts)
            {
                if (!exists(act))
                    continue;
                var cal = cals[act.calendarId];
                foreach (var rel in Helpers.getActivityPredecessorRelationships(inputs, act))
                {
                    var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                    var rid = relId(word);
                    var p = rel.relatedId;
                    inputs.remLags.rawArrayUnsafe[rid] = computeRemainingLagWithInputs(inputs, act, rel);
                    if (!usable(word) || p < 0 || !exists(acts[p]))
                        continue;
                    var t = relType(word);
                    var c = cal.WorkingCount(fromDate(acts[p], t, fwd)) + lags[rid];
                    buf.relBound[rid] = c;
                    fwd.relDrivingDates.rawArrayUnsafe[rid] = toStart(t) ? cal.StartAtCount(c) : cal.FinishAtCount(c);
                    fwd.relIsDriving.rawArrayUnsafe[rid] = fwd.relDrivingDateIsActive.rawArrayUnsafe[rid]
                        && c == (toStart(t) ? buf.startCount[act.id] : buf.finishCount[act.id]);
                }
            }
        }

        static void backwardPass<TCal>(Settings settings, ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buf, ForwardPassOutput fwd, BackwardPassOutput bwd)
        {
            var acts = inputs.activities.rawArrayUnsafe;
            var cals = inputs.calendars.rawArrayUnsafe;
            var lags = inputs.lags.rawArrayUnsafe;
            var targetId = settings.backwardPassTarget is BackwardPassTarget.Activity target ? target.Item : -1;
            var topo = inputs.topoSortedActivityIds;
            for (var i = topo.Length - 1; i >= 0; i--)
            {
                var s = topo[i];
                var act = acts[s];
                buf.lateStartCount[s] = buf.lateFinishCount[s] = Inf;
                bwd.actStartTotalFloats.rawArrayUnsafe[s] = bwd.actFinishTotalFloats.rawArrayUnsafe[s] = int.MaxValue;
                bwd.actRemLateFinishes.rawArrayUnsafe[s] = int.MaxValue;
                var status = statusOf(act);
                if (!exists(act) || status == ActivityStatus.Completed)
                    continue;
                var cal = cals[act.calendarId];
                var dur = durationOf(act);
                long u = Inf, v = Inf;
                var anyFinishSuccessor = false;
                foreach (var rel in Helpers.getActivitySuccessorRelationships(inputs, act))
                {
                    var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                    var rid = relId(word);
                    if (!fwd.relDrivingDateIsActive.rawArrayUnsafe[rid])
                        continue;
                    var t = relType(word);
                    anyFinishSuccessor |= fromFinish(t);
                    var succ = rel.relatedId;
                    var y = toStart(t) ? buf.lateStartCount[succ] : buf.lateFinishCount[succ];
                    if (y == Inf)
                        continue;
                    var bound = backBound(act, dur, cal, cals[acts[succ].calendarId], y, lags[rid], t);
                    if (fromFinish(t))
                        u = Math.Min(u, bound);
                    else if (status == ActivityStatus.NotStarted)
                        v = Math.Min(v, bound);
                }
                // An open finish (no FS or FF successor) finishes by the project finish.
                if (targetId < 0 ? !anyFinishSuccessor : s == targetId)
                    u = Math.Min(u, targetId < 0 ? cal.WorkingCount(fwd.projectFinish) : buf.finishCount[s]);
                if (targetId < 0 || u != Inf || v != Inf)
                {
                    var kind = act.exists_activityConstraint & 7;
                    var constraintCount = cal.WorkingCount((act.exists_activityConstraint & int.MaxValue) >> 3);
                    if (status == ActivityStatus.NotStarted && (kind == (int)ActivityConstraintType.StartOn || kind == (int)ActivityConstraintType.StartOnOrBefore))
                        v = Math.Min(v, constraintCount);
                    if (kind == (int)ActivityConstraintType.FinishOn || kind == (int)ActivityConstraintType.FinishOnOrBefore)
                        u = Math.Min(u, constraintCount);
                }
                var lf = v == Inf ? u : Math.Min(u, v + dur);
                if (lf == Inf)
                    continue;
                buf.lateFinishCount[s] = lf;
                buf.lateStartCount[s] = lf - dur;
                bwd.actStartTotalFloats.rawArrayUnsafe[s] = clampToInt(lf - dur - buf.startCount[s]);
                bwd.actFinishTotalFloats.rawArrayUnsafe[s] = clampToInt(lf - buf.finishCount[s]);
                bwd.actRemLateFinishes.rawArrayUnsafe[s] = dur > 0 || typeOf(act) == (int)ActivityType.FinishMilestone ? cal.FinishAtCount(lf) : cal.StartAtCount(lf);
            }
        }

        /// <summary>
        /// Weakly critical = on a driving path to the target, whatever the float: the target's
        /// finish (or every unfinished finish at the project finish) is; a start is when its
        /// finish is and the start is set by its own start-side bounds (data date, start
        /// relationships, start constraint, external start), not only by finish relationships;
        /// a predecessor's finish (FS, FF) or not-yet-actual start (SS, SF) is when a driving
        /// relationship leads from it to a weakly critical end (a milestone's links leave its one
        /// date: a start milestone's start, a finish milestone's finish). Completed activities never are.
        /// </summary>
        static void weakCriticality<TCal>(Settings settings, ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buf, ForwardPassOutput fwd, BackwardPassOutput bwd)
        {
            var acts = inputs.activities.rawArrayUnsafe;
            var startWc = bwd.actStartIsWeaklyCritical.rawArrayUnsafe;
            var finishWc = bwd.actFinishIsWeaklyCritical.rawArrayUnsafe;
            System.Array.Clear(startWc);
            System.Array.Clear(finishWc);
            var live = (Func<int, bool>)(s => exists(acts[s]) && statusOf(acts[s]) != ActivityStatus.Completed);
            if (settings.backwardPassTarget is BackwardPassTarget.Activity target)
            {
                if (live(target.Item))
                    finishWc[target.Item] = true;
            }
            else
            {
                for (var s = 0; s < acts.Length; s++)
                    finishWc[s] = live(s) && fwd.actRemEarlyFinishes.rawArrayUnsafe[s] == fwd.projectFinish;
            }
            var topo = inputs.topoSortedActivityIds;
            for (var i = topo.Length - 1; i >= 0; i--)
            {
                var s = topo[i];
                if (!live(s))
                    continue;
                if (finishWc[s] && buf.startCount[s] == buf.startBound[s])
                    startWc[s] = true;
                foreach (var rel in Helpers.getActivityPredecessorRelationships(inputs, acts[s]))
                {
                    var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                    if (!fwd.relIsDriving.rawArrayUnsafe[relId(word)])
                        continue;
                    var t = relType(word);
                    var p = rel.relatedId;
                    if (!(toStart(t) ? startWc[s] : finishWc[s]) || !live(p))
                        continue;
                    if (fromFinishOf(acts[p], t))
                        finishWc[p] = true;
                    else if (!acts[p].isStarted)
                        startWc[p] = true;
                }
            }
        }

        /// <summary>Shifting statuses, pushes, eligibility and the horizons after an impulse.</summary>
        static void reportImpulse<TCal>(ImpulseData data, Settings settings, ScheduleInputs<TCal> inputs, ScheduleCalculationBuffers buf, ForwardPassOutput fwd, Limit limit)
        {
            var acts = inputs.activities.rawArrayUnsafe;
            var cals = inputs.calendars.rawArrayUnsafe;
            var dd = inputs.dataDate;
            var untilStartJump = long.MaxValue;
            var untilFinishJump = long.MaxValue;
            var untilShiftChange = long.MaxValue;
            long realUntil(ProcessedCalendar cal, long working) => (long)cal.AddWorkingMinutes(dd, clampToInt(working)) - dd;

            data.pseudoShiftingALAPActs.Clear();
            var alap = inputs.topoSortedAlapActivityIds;
            for (var i = alap.Count - 1; i >= 0; i--)
            {
                var act = acts[alap[i]];
                if (!exists(act) || statusOf(act) != ActivityStatus.NotStarted || (act.exists_activityConstraint & 7) != (int)ActivityConstraintType.AsLateAsPossible)
                    continue;
                var cal = cals[act.calendarId];
                var dur = durationOf(act);
                if (alapLatestFinish(inputs, buf, fwd, act, cal, dur, act.id) == buf.finishCount[act.id])
                {
                    buf.startShifting[act.id] = buf.finishShifting[act.id] = true;
                    data.pseudoShiftingALAPActs.Add(act.id);
                }
            }

            for (var s = 0; s < acts.Length; s++)
            {
                var act = acts[s];
                var status = statusOf(act);
                if (!exists(act) || status == ActivityStatus.Completed)
                {
                    data.actIsShifting.rawArrayUnsafe[s] = default;
                    data.actIsBeingPushed.rawArrayUnsafe[s] = false;
                    data.actWasEligibleForFinishImpulse.rawArrayUnsafe[s] = false;
                    continue;
                }
                var cal = cals[act.calendarId];
                var atDataDate = buf.startCount[s] == cal.WorkingCount(dd) && cal.NextWorkingMinute(dd) == dd;
                var pushed = false;
                foreach (var rel in Helpers.getActivityPredecessorRelationships(inputs, act))
                {
                    var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                    var rid = relId(word);
                    if (!fwd.relDrivingDateIsActive.rawArrayUnsafe[rid])
                        continue;
                    var t = relType(word);
                    var p = acts[rel.relatedId];
                    if (fwd.relIsDriving.rawArrayUnsafe[rid])
                    {
                        pushed |= atDataDate && toStart(t) && !fromIsActual(p, t);
                        continue;
                    }
                    var fromShifts = fromEndShifts(buf, p, t);
                    var gap = (toStart(t) ? buf.startCount[s] : buf.finishCount[s]) - buf.relBound[rid];
                    if (fromShifts && gap > 0)
                        untilShiftChange = Math.Min(untilShiftChange, realUntil(cal, gap));
                }
                data.actIsBeingPushed.rawArrayUnsafe[s] = pushed;
                data.actWasEligibleForFinishImpulse.rawArrayUnsafe[s] = atDataDate && !pushed;
                // A started activity with no work left keeps the simulation's flags over
                // non-working time, where they do not move it.
                var kept = status == ActivityStatus.InProgress && durationOf(act) == 0 && !isWorkingAt(cal, limit, dd)
                    ? data.actIsShifting.rawArrayUnsafe[s].payload : 0;
                data.actIsShifting.rawArrayUnsafe[s] = new ActShiftingStatus(buf.startShifting[s] || (kept & 2) != 0, buf.finishShifting[s] || (kept & 4) != 0, pushed);
                if (atDataDate && !pushed && status == ActivityStatus.NotStarted && buf.startShifting[s])
                {
                    var distance = cal.GetRealTimeDistanceToNextNonworkingPeriodUnsafe(dd);
                    if (distance > 0)
                        untilStartJump = Math.Min(untilStartJump, distance);
                }
                var isTarget = settings.backwardPassTarget is BackwardPassTarget.Activity target
                    ? target.Item == s
                    : fwd.actRemEarlyFinishes.rawArrayUnsafe[s] == fwd.projectFinish;
                if (isTarget && buf.finishShifting[s] && !data.pseudoShiftingALAPActs.Contains(s))
                {
                    // Working minutes left in the stretch the finish would move into.
                    var k = cal.GetRealTimeDistanceToNextNonworkingPeriodUnsafe(cal.StartAtCount(buf.finishCount[s]));
                    if (k > 0 && k < int.MaxValue)
                        untilFinishJump = Math.Min(untilFinishJump, realUntil(cal, k));
                }
            }
            data.minUntilNextStartJump = untilStartJump > 0 && untilStartJump < int.MaxValue ? (int)untilStartJump : int.MaxValue;
            data.minUntilNextFinishJump = untilFinishJump > 0 && untilFinishJump < int.MaxValue ? (int)untilFinishJump : int.MaxValue;
            data.minUntilNextPotentialIsShiftingChange = untilShiftChange > 0 && untilShiftChange < int.MaxValue ? (int)untilShiftChange : int.MaxValue;
        }
    }
}
