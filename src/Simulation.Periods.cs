/*
 * Simulates each period of a partitioned dataset and caches what each period starts from.
 * periodStartInputs copies a period's first snapshot into separate engine inputs ordered by the
 * period's structure. simulatePeriod schedules those inputs and may switch the forward-pass mode.
 * It then runs simulateIntervals up to the next data date, switches back, and replays the period's
 * revisions in batches of one kind. Every reschedule mutates the same inputs, buffers and pass
 * outputs and appends an event, so the order of steps fixes both the event indexes and the
 * target-finish deltas. applyStructureChangeBatch patches those inputs in place, and the remaining
 * helpers compare events while ignoring their index and the order of per-activity data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Primavera;
using Primavera.Scheduling;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;

namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>A schedule's engine inputs with the forward and backward passes computed from them.</summary>
        public sealed record CachedScheduleInputsAndOutputs(
            ScheduleInputs<Types.UnifiedCalendarVersion> inputs, ForwardPassOutput forwardPass, BackwardPassOutput backwardPass);

        /// <summary>Per period: the schedule at its start, its simulation and its annotated revisions with their kinds.</summary>
        public sealed record ScheduleInputsOutputsCache(
            TypedIndexArray<CachedScheduleInputsAndOutputs> periodStarts, TypedIndexArray<Simulation.DiffSimulation> simulations,
            TypedIndexArray<(SyntheticEventKind kind, Views.ScheduleRevisionProps props)[]> revisions);
    }

    public static partial class Simulation
    {
        /// <summary>
        /// Makes the activities and relationships of a batch appear or disappear; an activity that
        /// appears takes the snapshot's values, a relationship its lag.
        /// </summary>
        internal static void applyStructureChangeBatch(Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
            Types.ScheduleSnapshot snapshot, ScheduleStructure.StructureChangeBatch batch)
        {
            // Each entry flips one activity; an activity that disappears keeps its other fields,
            // and only its existence bit changes.
            foreach (var (id, exists) in batch.activityExistenceChanges)
            {
                var act = schedule.activities.rawArrayUnsafe[id];
                if (!exists)
                {
                    // Masking with int.MaxValue clears only the sign bit, which is the existence
                    // flag, and keeps the packed constraint; for example, int.MinValue | 3 becomes
                    // 3.
                    act.exists_activityConstraint &= int.MaxValue;
                    continue;
                }
                var packedConstraint = snapshot.activityCalculationConstraint.rawArrayUnsafe[id];
                // The sign bit marks existence, and the low three bits of the packed calculation
                // constraint give the constraint type that is tested against
                // ActivityConstraintType below.
                act.exists_activityConstraint = int.MinValue | packedConstraint;
                act.calendarId = snapshot.activityCalendarId.rawArrayUnsafe[id];
                // The low three bits hold the activity type; & ~7 keeps the predecessor offset
                // stored in the higher bits.
                act.predsOffset_activityType = (act.predsOffset_activityType & ~7) | (int)snapshot.activityType.rawArrayUnsafe[id];
                act.actualStart = snapshot.activityActualStart.rawArrayUnsafe[id];
                act.actualFinish = snapshot.activityActualFinish.rawArrayUnsafe[id];
                // int.MaxValue stands for no actual, so an activity with any actual finish gets a
                // remaining duration of 0 whatever the snapshot says.
                act.remainingDuration = act.actualFinish < int.MaxValue ? 0 : snapshot.activityRemainingDuration.rawArrayUnsafe[id];
                var hasSuspension = snapshot.activitySuspendResume.TryGetValue(id, out var suspendResume);
                var hasExternalEarlyStart = snapshot.activityExternalEarlyStarts.TryGetValue(id, out var externalEarlyStart);
                // Entries are only added or overwritten here; an id that the snapshot lacks keeps
                // any entry the schedule already had.
                if (hasSuspension)
                    schedule.activitySuspendResumeDates[id] = suspendResume;
                if (hasExternalEarlyStart)
                    schedule.activityExternalEarlyStarts[id] = externalEarlyStart;
                // The flag byte is rebuilt from scratch: 4 when constrained, 1 for a suspension, 2
                // for an external early start only while external relationships are active, 8 and
                // 16 for an actual start or finish after the data date, and every higher bit is
                // reset to 0. For example, a constrained activity started after the data date gets
                // 4 | 8 = 12.
                act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte)(((packedConstraint & 7) != 0 ? 4 : 0)
                    | (hasSuspension ? 1 : 0) | (hasExternalEarlyStart && schedule.areExternalRelationshipsActive ? 2 : 0)
                    | (act.actualStart < int.MaxValue && act.actualStart > schedule.dataDate ? 8 : 0) | (act.actualFinish < int.MaxValue && act.actualFinish > schedule.dataDate ? 16 : 0));
                // The engine moves only the listed ALAP activities, kept in topological order.
                if ((packedConstraint & 7) == (int)ActivityConstraintType.AsLateAsPossible && !schedule.topoSortedAlapActivityIds.Contains(id))
                {
                    schedule.topoSortedAlapActivityIds.Add(id);
                    // The list is re-sorted by each id's index in topoSortedActivityIds. Every
                    // comparison runs two linear IndexOf scans, and an id that is missing from the
                    // order gets -1 and sorts first.
                    schedule.topoSortedAlapActivityIds.Sort((x, y) => System.Array.IndexOf(schedule.topoSortedActivityIds, x).CompareTo(System.Array.IndexOf(schedule.topoSortedActivityIds, y)));
                }
                // The constraint, WBS node and name columns are refreshed too, so a reappearing
                // activity shows the snapshot's data.
                schedule.activityConstraints.rawArrayUnsafe[id] = snapshot.activityConstraint.rawArrayUnsafe[id];
                schedule.activityWbsNodes.rawArrayUnsafe[id] = snapshot.activityWbsNode.rawArrayUnsafe[id];
                schedule.activityNames.rawArrayUnsafe[id] = snapshot.activityName.rawArrayUnsafe[id];
            }
            // Relationship changes come after the activity changes.
            foreach (var (id, exists) in batch.relationshipExistenceChanges)
            {
                // A relationship that disappears gets lag 0, so its HasLag bit is cleared along
                // with Exists.
                var lag = exists ? snapshot.relationshipLag.rawArrayUnsafe[id] : 0;
                // Only the Exists and HasLag bits are rewritten; the ignored, final, type and id
                // bits are kept.
                void update(ref RelationshipInputs rel) => rel.exists_ignored_hasLag_unused_isFinal_relType_id =
                    (rel.exists_ignored_hasLag_unused_isFinal_relType_id & ~(ScheduleInputs.ExistsBit | ScheduleInputs.HasLagBit))
                    | (exists ? ScheduleInputs.ExistsBit : 0) | (lag != 0 ? ScheduleInputs.HasLagBit : 0);
                update(ref schedule.predecessorRelationships.rawArrayUnsafe[id]);
                // The same relationship is stored twice, once in predecessor order at id and once
                // in successor order at successorIndexByPredecessor[id]; both copies are updated
                // so they stay in step.
                update(ref schedule.successorRelationships[unifiedSchedule.relationships.successorIndexByPredecessor.rawArrayUnsafe[id]]);
                schedule.lags.rawArrayUnsafe[id] = lag;
            }
        }

        /// <summary>Whether two arrays hold the same data per activity, in any order (byActivity is scratch).</summary>
        static bool haveSameDataByActivity<T, V>(Dictionary<int, V> byActivity, T[] xs, T[] ys, Func<T, int> activity, Func<T, V> data)
        {
            // Arrays of different lengths cannot pair up one to one.
            if (xs.Length != ys.Length)
                return false;
            // byActivity is shared scratch, so it is emptied before each use.
            byActivity.Clear();
            // When an activity repeats in xs, its last data wins.
            foreach (var x in xs)
                byActivity[activity(x)] = data(x);
            // Each element of ys must remove a matching entry, so a repeated activity in ys fails
            // on its second occurrence. For example, xs [(1,a),(2,b)] and ys [(2,b),(1,a)] give
            // true, while ys [(1,a),(1,a)] gives false.
            return ys.All(y => byActivity.Remove(activity(y), out var value) && EqualityComparer<V>.Default.Equals(value, data(y)));
        }

        /// <summary>
        /// Whether two events are the same but for their index: same dates and delta, and the same
        /// jumps, interval states or recovery details whatever their order.
        /// </summary>
        internal static bool areSimEventsEquivalent(Dictionary<int, (IntervalStatus, Criticality)> actStatesByActId, Dictionary<int, (bool, bool)> startingEarlyActIdsData,
            Dictionary<int, (bool, bool)> finishingEarlyActIdsData, Dictionary<int, (int, int, bool, bool, bool)> actuals1ByActId, Dictionary<int, (short, bool)> progresses1ByActId,
            Tuple<SimulationEvent, SimulationEvent> pair)
        {
            var (event1, event2) = (pair.Item1, pair.Item2);
            // The event index is never compared, only the dates and the target-finish delta.
            if (event1.start != event2.start || event1.finish != event2.finish || event1.targetFinishDelta != event2.targetFinishDelta)
                return false;
            // Each list case uses its own scratch dictionary. Any other pairing, including two
            // events of different cases, falls back to detail.Equals.
            return (event1.detail, event2.detail) switch
            {
                (SimulationEventDetail.StartJumps a, SimulationEventDetail.StartJumps b) =>
                    haveSameDataByActivity(startingEarlyActIdsData, a.item, b.item, j => j.activity, j => (j.isStartSide, j.isNotWeaklyCritical)),
                (SimulationEventDetail.FinishJumps a, SimulationEventDetail.FinishJumps b) =>
                    haveSameDataByActivity(finishingEarlyActIdsData, a.item, b.item, j => j.activity, j => (j.isStartSide, j.isNotWeaklyCritical)),
                (SimulationEventDetail.Recovery a, SimulationEventDetail.Recovery b) => areRecoveryDetailsEquivalent(actuals1ByActId, progresses1ByActId, b.item, a.item, null),
                (SimulationEventDetail.Interval a, SimulationEventDetail.Interval b) =>
                    haveSameDataByActivity(actStatesByActId, a.item, b.item, i => i.activity, i => (i.status, i.criticality)),
                _ => event1.detail.Equals(event2.detail),
            };
        }

        /// <summary>Adjacent interval events in which every activity keeps its status and criticality.</summary>
        internal static bool areInSameSimEventsChunk(Dictionary<int, (IntervalStatus, Criticality)> actStatesByActId, SimulationEvent x, SimulationEvent y) =>
            x.detail is SimulationEventDetail.Interval a && y.detail is SimulationEventDetail.Interval b && x.finish == y.start
            && haveSameDataByActivity(actStatesByActId, a.item, b.item, i => i.activity, i => (i.status, i.criticality));

        /// <summary>One event for a chunk: from its first start to its last finish, with the deltas summed.</summary>
        internal static SimulationEvent normalizeSimEventsChunk(int chunkIdx, SimulationEvent[] chunk) =>
            new SimulationEvent(chunkIdx, chunk[0].start, chunk[chunk.Length - 1].finish, chunk.Sum(e => e.targetFinishDelta), chunk[0].detail);

        /// <summary>
        /// The engine inputs of a period's first snapshot over the analysis set's ids (dates in
        /// minutes from its base date), ordered by the period's structure. Copies what revisions change.
        /// </summary>
        internal static ScheduleInputs<Types.UnifiedCalendarVersion> periodStartInputs(DelayCalculation.StructureAnalyzedDataset analyzed, Customization.CustomizedDiff diff)
        {
            var unified = analyzed.loaded.unifiedSchedule;
            var snapshot = diff.snapshotBefore;
            // Each column is cloned, so revisions applied later to these inputs in place leave the
            // snapshot's arrays untouched.
            T[] copy<T>(TypedIndexArray<T> column) => (T[])column.rawArrayUnsafe.Clone();
            // The unified relationships give the predecessor, successor and type arrays, and the
            // snapshot gives each relationship's existence and lag.
            var rels = unified.relationships.rels.rawArrayUnsafe;
            // A calendar that the snapshot lacks takes any version: no activity of it uses it.
            var versions = snapshot.calendarVersion.rawArrayUnsafe
                .Select((version, cal) => version ?? unified.calendars.calendarVersions.rawArrayUnsafe.First(v => v.calendarId == cal)).ToArray();
            // The suspension and external-start dictionaries are copied as well, and external
            // relationships count as active unless the snapshot ignores them.
            var inputs = ScheduleInputs.create(snapshot.dataDate, copy(snapshot.activityExists), copy(snapshot.activityCalendarId), copy(snapshot.activityType),
                copy(snapshot.activityConstraint), copy(snapshot.activityCalculationConstraint), copy(snapshot.activityRemainingDuration),
                copy(snapshot.activityActualStart), copy(snapshot.activityActualFinish), new Dictionary<int, (int, int)>(snapshot.activitySuspendResume),
                new Dictionary<int, ExternalEarlyStartDate>(snapshot.activityExternalEarlyStarts), !snapshot.ignoreExternalRelationships,
                rels.Select(r => r.predecessor).ToArray(), rels.Select(r => r.successor).ToArray(), rels.Select(r => r.type).ToArray(),
                copy(snapshot.relationshipExists), copy(snapshot.relationshipLag),
                versions.Select(v => unified.calendars.processedCalendars.rawArrayUnsafe[v.processedCalendarId]).ToArray(), versions,
                copy(snapshot.activityWbsNode), copy(snapshot.activityName), copy(snapshot.wbsNodeName), copy(snapshot.wbsNodeExists));
            // The topological order of the period's structure, looked up by its structure id.
            var order = analyzed.structures.rawArrayUnsafe[diff.structure.structureId];
            inputs.structureId = diff.structure.structureId;
            inputs.topoSortedActivityIds = order.topoSortedActivityIds;
            // ALAP activities are ordered by topological position through AlapSortKey, which reads
            // order.topoPositions.
            ResizeArray.sortBy(new AlapSortKey(order), inputs.topoSortedAlapActivityIds);
            // Both mode flags come straight from the snapshot's settings.
            inputs.ignoreRetainedLogicForStartToStart = snapshot.startToStartLagMode == StartToStartLagMode.IgnoreStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling;
            inputs.useProgressOverride = snapshot.progressedSchedulingMode == ProgressedSchedulingMode.ProgressOverride;
            return inputs;
        }

        /// <summary>
        /// Simulates one period: from the first snapshot's schedule it switches to retained logic
        /// (SDA mode) if the snapshot uses progress override, runs the progress of the period up to
        /// the second snapshot's data date (simulateIntervals), switches back (P6 mode), then replays the
        /// period's revisions in batches of one kind. Each step after the first records an event
        /// with its change of the target finish. The rows of the revisions the list annotates go
        /// to revisionRows when given.
        /// </summary>
        public static DiffSimulation simulatePeriod(CancellationToken token, FSharpFunc<double, Unit> reportFraction, SimulationParameters parameters,
            DelayCalculation.PartitionedDataset dataset, int period, List<(SyntheticEventKind, Views.ScheduleRevisionProps)> revisionRows = null)
        {
            // The period runs from the first snapshot's data date to the second's.
            var analyzed = dataset.analyzed;
            var diff = dataset.diffs.rawArrayUnsafe[period];
            var (periodStart, periodFinish) = (diff.snapshotBefore.dataDate, diff.snapshotAfter.dataDate);
            // These inputs belong to this call alone and are mutated by every step below.
            var inputs = periodStartInputs(analyzed, diff);
            // n activities and m relationships size every buffer and pass output.
            var n = inputs.activities.rawArrayUnsafe.Length;
            var m = inputs.lags.rawArrayUnsafe.Length;
            var buffers = new ScheduleCalculationBuffers(n, m);
            var forwardPass = new ForwardPassOutput(n, m);
            // Reschedules here write into backwardPassA; simulateIntervals receives both refs.
            var backwardPassA = new FSharpRef<BackwardPassOutput>(new BackwardPassOutput(n));
            var backwardPassB = new FSharpRef<BackwardPassOutput>(new BackwardPassOutput(n));
            var target = parameters.engineSettings.backwardPassTarget;
            // The target finish is read from the forward pass, according to the backward-pass
            // target in the engine settings.
            var targetFinishOf = FuncConvert.FromFunc<ForwardPassOutput, int>(fwd => getTargetFinish(target, inputs, fwd));
            // The first schedule gives the initial target finish, and it records no event.
            Engine.schedule(parameters.engineSettings, inputs, buffers, forwardPass, backwardPassA.contents);
            var initialTargetFinish = targetFinishOf.Invoke(forwardPass);
            // Total floats equal to int.MaxValue are skipped, and an empty set yields 0. For
            // example, floats [30, MaxValue, 10] give 30.
            var maxActivityFloat = backwardPassA.contents.actFinishTotalFloats.rawArrayUnsafe.Where(f => f < int.MaxValue).DefaultIfEmpty(0).Max();
            // It starts at the initial project finish and only grows, through
            // updateMaxProjectFinish.
            var maxProjectFinish = new FSharpRef<int>(forwardPass.projectFinish);
            var currTargetFinish = new FSharpRef<int>(initialTargetFinish);
            var events = new List<SimulationEvent>();
            // reschedule reruns the engine on the current inputs. It appends an event at the data
            // date whose delta is the new target finish minus the previous one, then advances
            // currTargetFinish and returns the event's index. For example, going from 1000 to 1060
            // records +60.
            int reschedule(SimulationEventDetail detail)
            {
                Engine.schedule(parameters.engineSettings, inputs, buffers, forwardPass, backwardPassA.contents);
                updateMaxProjectFinish(maxProjectFinish, forwardPass);
                var targetFinish = targetFinishOf.Invoke(forwardPass);
                // events.Count is the new event's position, so each event index matches its place
                // in the list.
                events.Add(new SimulationEvent(events.Count, inputs.dataDate, inputs.dataDate, targetFinish - currTargetFinish.contents, detail));
                currTargetFinish.contents = targetFinish;
                return events.Count - 1;
            }

            // Progress override is turned off for the progress run, and the switch is recorded as
            // an event only when it was on; -1 means no such event.
            var usesProgressOverride = inputs.useProgressOverride;
            inputs.useProgressOverride = false;
            var switchToSDAModeEventIdx = usesProgressOverride ? reschedule(SimulationEventDetail.NewForwardPassModeChangedTo(ForwardPassMode.RetainedLogic)) : -1;

            // Activities in progress at the period start are tracked from the start and may consume all their remaining duration.
            var actMinRemainingBeforeStall = diff.stallExemptActivities.ToDictionary(id => id, id => inputs.activities.rawArrayUnsafe[id].remainingDuration);
            // So are those that finish in the period without starting in it (their start is a revision).
            foreach (var finish in diff.actualFinishes.Where(f => !actMinRemainingBeforeStall.ContainsKey(f.Activity) && diff.actualStarts.All(s => s.Activity != f.Activity)))
                actMinRemainingBeforeStall[finish.Activity] = 0;
            // These are activities that exist at the period start but not at its end.
            var activitiesToRemove = Enumerable.Range(0, n)
                .Where(id => diff.snapshotBefore.activityExists.rawArrayUnsafe[id] && !diff.snapshotAfter.activityExists.rawArrayUnsafe[id]).ToArray();
            var impulseData = new Engine.ImpulseData(n);
            var (syntheticStarts, syntheticFinishes) = (new List<ActivityStartedEvent>(), new List<ActivityFinishedEvent>());
            var (consumptionIntervals, oosConsumptionInstants) = (new List<DurationConsumptionInterval>(), new List<OutOfSequenceDurationConsumptionInstant>());
            // Driving-path set 0 comes from the initial schedule; the current set is 0, and -1 as
            // its first event means none yet.
            var drivingPaths = new List<int[]> { getDrivingPaths(inputs, backwardPassA.contents) };
            var drivingPathsSequence = new List<DrivingPathsInterval>();
            var (currDrivingPaths, currDrivingPathsFirstEvtIdx) = (new FSharpRef<int>(0), new FSharpRef<int>(-1));
            // Events from simulateIntervals start here, after the optional mode-change event.
            var firstGoEventIdx = events.Count;
            // Progress is reported per minute as 1 / period length, and Math.Max keeps a
            // zero-length period from dividing by zero; for example, 2880 minutes give 1/2880 per
            // minute. The base date's time of day and 1440, the minutes in a day, are passed along
            // with fresh scratch collections.
            simulateIntervals(token, reportFraction, parameters, diff, events, periodStart, periodFinish, 1.0 / Math.Max(1, periodFinish - periodStart),
                (int)analyzed.loaded.baseDate.TimeOfDay.TotalMinutes, 1440, inputs, buffers, forwardPass, activitiesToRemove, syntheticStarts, syntheticFinishes,
                new Queue<ActivityStartedEvent>(diff.actualStarts), new Queue<ActivityFinishedEvent>(diff.actualFinishes), actMinRemainingBeforeStall,
                new TypedIndexArray<int>(new int[inputs.calendars.rawArrayUnsafe.Length]), new Dictionary<int, int>(),
                impulseData.actWasEligibleForFinishImpulse, impulseData.actIsBeingPushed, impulseData.actIsShifting, impulseData.pseudoShiftingALAPActs, impulseData,
                targetFinishOf, new int[n], new List<int>(), new List<int>(), new List<int>(), new List<int>(), new HashSet<int>(),
                new List<int>(), new List<int>(), new HashSet<(int, int)>(), new HashSet<(int, int)>(), new List<int>(), new HashSet<int>(),
                new List<StartJump>(), new List<FinishJump>(), new List<ActivityInterval>(), new List<EarlyActual>(), new List<OutOfSequenceActivityProgress>(),
                consumptionIntervals, oosConsumptionInstants, drivingPaths, drivingPathsSequence, new List<(int, int)>(), backwardPassA, backwardPassB,
                maxProjectFinish, currTargetFinish, new FSharpRef<int>(int.MaxValue), new FSharpRef<bool>(false), currDrivingPaths, currDrivingPathsFirstEvtIdx,
                new FSharpRef<int>(0), new FSharpRef<int>(periodStart), periodStart);
            // numGoEvents counts only the events that simulateIntervals appended.
            var numGoEvents = events.Count - firstGoEventIdx;
            var targetFinishAfterGo = currTargetFinish.contents;

            // The snapshot's own mode is restored before the revisions are replayed.
            inputs.useProgressOverride = usesProgressOverride;
            var switchToP6ModeEventIdx = usesProgressOverride ? reschedule(SimulationEventDetail.NewForwardPassModeChangedTo(ForwardPassMode.ProgressOverride)) : -1;
            var targetFinishAfterReturningToP6 = currTargetFinish.contents;

            // A new remaining duration that the simulated progress already reached is no revision.
            var revisions = analyzed.periodRevisions.rawArrayUnsafe[period]
                .Where(e => !(e is Shared.SyntheticEvent.ForecastDurationChanged f && inputs.activities.rawArrayUnsafe[f.Item.activityId].remainingDuration == f.Item.forecastDuration))
                .ToArray();
            var revisionEvents = new List<(int, ScheduleRevisionBatch)>();
            // Consecutive revisions with the same Tag form one batch; for example, kinds A, A, B,
            // A give [A,A], [B], [A].
            foreach (var batch in UtilFs.Collections.Array.chunk(FuncConvert.FromFunc<Shared.SyntheticEvent, Shared.SyntheticEvent, bool>((x, y) => x.Tag == y.Tag), revisions))
            {
                foreach (var revision in batch)
                {
                    // Revisions in a batch are applied in order to the same inputs, and a null row
                    // means the revision has no annotation.
                    var row = applyAnnotatedRevision(parameters.engineSettings, analyzed, inputs, buffers, forwardPass, backwardPassA.contents, revision);
                    if (row != null)
                        revisionRows?.Add(row.Value);
                }
                var revisionBatch = new ScheduleRevisionBatch(batch);
                // One reschedule per batch gives one Revision event.
                var revisionEvent = reschedule(SimulationEventDetail.NewRevision(revisionBatch));
                revisionEvents.Add((revisionEvent, revisionBatch));
                // The driving paths after the batch: a new set opens an interval at its event.
                if (!areDrivingPathsEquivalentAfterRevisions(new HashSet<int>(drivingPaths[currDrivingPaths.contents]), backwardPassA.contents, inputs))
                {
                    // The driving paths changed, so they are recomputed, and an equal set already
                    // stored is reused by its id.
                    var batchPaths = getDrivingPaths(inputs, backwardPassA.contents);
                    var cached = tryGetCachedDrivingPathsId(drivingPaths, batchPaths, inputs);
                    if (cached.IsNone)
                        drivingPaths.Add(batchPaths);
                    // The open interval ends at the event just before this batch's event, and the
                    // new current set starts at the batch's event.
                    drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, revisionEvent - 1));
                    (currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents) = (cached.IsSome ? cached.Value : drivingPaths.Count - 1, revisionEvent);
                }
            }
            // The last open interval is closed at the final event.
            drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, events.Count - 1));

            var eventArray = new TypedIndexArray<SimulationEvent>(events.ToArray());
            var paths = new TypedIndexArray<int[]>(drivingPaths.ToArray());
            var sequence = drivingPathsSequence.ToArray();
            // The revisions' own effect is the final target finish minus the finish after
            // returning to progress-override mode. No stable-on-finish-minute switchbacks are
            // recorded here.
            return new DiffSimulation(diff, parameters, eventArray, firstGoEventIdx, numGoEvents, revisionEvents.ToArray(), paths, sequence,
                postprocessPathsSequence(eventArray, paths, sequence), new HashSet<int>(drivingPaths.SelectMany(p => p)), syntheticStarts.ToArray(), syntheticFinishes.ToArray(),
                switchToSDAModeEventIdx, switchToP6ModeEventIdx, initialTargetFinish, targetFinishAfterGo, targetFinishAfterReturningToP6, currTargetFinish.contents,
                revisions.Length, currTargetFinish.contents - targetFinishAfterReturningToP6, maxProjectFinish.contents, maxActivityFloat,
                consumptionIntervals.ToArray(), oosConsumptionInstants.ToArray(), System.Array.Empty<StableOnFinishMinuteSwitchback>());
        }

        /// <summary>The revisions a period's simulation replayed, in order.</summary>
        public static Shared.SyntheticEvent[] replayedRevisions(DiffSimulation simulation) =>
            simulation.scheduleRevisionEvents.SelectMany(e => e.Item2.revisions).ToArray();

        /// <summary>
        /// Simulates every period of the dataset and keeps the schedule at each period's start;
        /// reportFraction gets the fraction of the whole dataset done.
        /// </summary>
        public static DelayCalculation.ScheduleInputsOutputsCache simulateDataset(CancellationToken token, FSharpFunc<double, Unit> reportFraction,
            SimulationParameters parameters, DelayCalculation.PartitionedDataset dataset)
        {
            // Each period is handled independently, in order.
            var periods = dataset.diffs.rawArrayUnsafe.Length;
            var starts = new DelayCalculation.CachedScheduleInputsAndOutputs[periods];
            var simulations = new DiffSimulation[periods];
            var revisions = new (SyntheticEventKind, Views.ScheduleRevisionProps)[periods][];
            for (var period = 0; period < periods; period++)
            {
                // These inputs are built separately from the ones simulatePeriod builds for
                // itself, so the cached copy keeps the period-start schedule.
                var inputs = periodStartInputs(dataset.analyzed, dataset.diffs.rawArrayUnsafe[period]);
                var (n, m) = (inputs.activities.rawArrayUnsafe.Length, inputs.lags.rawArrayUnsafe.Length);
                starts[period] = new DelayCalculation.CachedScheduleInputsAndOutputs(inputs, new ForwardPassOutput(n, m), new BackwardPassOutput(n));
                // The period-start inputs are scheduled with fresh buffers into the cached pass
                // outputs.
                Engine.schedule(parameters.engineSettings, inputs, new ScheduleCalculationBuffers(n, m), starts[period].forwardPass, starts[period].backwardPass);
                // The lambda captures done, a copy made per iteration, rather than the loop
                // variable. Reporting maps a period's fraction onto the whole run; for example,
                // period 2 of 4 at 0.5 reports 2.5 / 4 = 0.625.
                var done = period;
                var rows = new List<(SyntheticEventKind, Views.ScheduleRevisionProps)>();
                simulations[period] = simulatePeriod(token, FuncConvert.FromAction<double>(f => reportFraction.Invoke((done + f) / periods)), parameters, dataset, period, rows);
                // The annotated revision rows are kept per period, in the order they were
                // replayed.
                revisions[period] = rows.ToArray();
            }
            return new DelayCalculation.ScheduleInputsOutputsCache(new TypedIndexArray<DelayCalculation.CachedScheduleInputsAndOutputs>(starts),
                new TypedIndexArray<DiffSimulation>(simulations), new TypedIndexArray<(SyntheticEventKind, Views.ScheduleRevisionProps)[]>(revisions));
        }
    }
}
