using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Primavera.Scheduling;

namespace Da;

/// <summary>
/// Contains functions related to data simulation.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
public static partial class Simulation
{
    /// <summary>
    /// Processes the current interval finish, which is either:
    ///   1. A logical interval finish (which follows a starting/finishing actual date being set).
    ///   2. An out-of-sequence measurement time
    /// </summary>
    internal static void processIntervalFinish(SimulationParameters parameters, Customization.CustomizedDiff diff, List<SimulationEvent> events, Primavera.Scheduling.ScheduleInputs<Types.UnifiedCalendarVersion> scheduleInputs, Primavera.Scheduling.ScheduleCalculationBuffers engineBuffers, Primavera.Scheduling.ForwardPassOutput forwardPassOutput, Dictionary<int, int> actMinRemainingBeforeStall, Dictionary<int, int> actDailyOutOfSequenceProgress, FSharpFunc<Primavera.Scheduling.ForwardPassOutput, int> getTargetFinish, List<int> startingActivities, List<int> finishingActivities, HashSet<ValueTuple<int, int>> startingEarlyActivities, HashSet<ValueTuple<int, int>> finishingEarlyActivities, List<EarlyActual> earlyActuals, List<OutOfSequenceActivityProgress> oosProgresses, List<OutOfSequenceDurationConsumptionInstant> oosConsumptionInstants, List<int[]> drivingPaths, List<DrivingPathsInterval> drivingPathsSequence, List<ValueTuple<int, int>> actOosProgressRecoveryBuffer, FSharpRef<Primavera.Scheduling.BackwardPassOutput> backwardPassOutputA, FSharpRef<Primavera.Scheduling.BackwardPassOutput> backwardPassOutputB, FSharpRef<int> maxProjectFinish, FSharpRef<int> currTargetFinish, FSharpRef<int> currDrivingPaths, FSharpRef<int> currDrivingPathsFirstEvtIdx, int intervalFinish, bool isDesignatedOosMeasurementTime)
    {
        // In normal use of this function, empty lists and sets are passed, so this Clear() call won't do much.
        // Still, to be safe, we clear these lists (which are supposed to be cleared at the end of each iteration of the loop).
        startingEarlyActivities.Clear();
        finishingEarlyActivities.Clear();

        var areActualsToSet = startingActivities.Count > 0 || finishingActivities.Count > 0;

        if (areActualsToSet)
        {
            // Note: it is required that the update of the schedule inputs is done at this exact instant, before any start/finish
            // has been marked as early.
            // This is because the marking of a start/finish as early is performed using knowledge of contemporaneous floats (which are calculated via DCMA tests)
            // which require the contemporaneous versec for its calculation.
            assignIntervalActuals(scheduleInputs, forwardPassOutput, actDailyOutOfSequenceProgress, startingActivities, finishingActivities, startingEarlyActivities, finishingEarlyActivities, intervalFinish, null);
        }

        // Cleared on every call, because it is only refilled at an OOS measurement time but is
        // read whenever scheduling runs.
        actOosProgressRecoveryBuffer.Clear();

        // With no out-of-sequence progress recorded there is nothing to measure, so the update is
        // skipped even at a designated time.
        if (isDesignatedOosMeasurementTime && actDailyOutOfSequenceProgress.Count > 0)
            consumeOutOfSequenceProgress(diff, scheduleInputs, actDailyOutOfSequenceProgress, oosConsumptionInstants, actOosProgressRecoveryBuffer, intervalFinish, null);

        if (areActualsToSet || isDesignatedOosMeasurementTime)
        {
            // Calculate the new target finish
            Engine.schedule(parameters.engineSettings, scheduleInputs, engineBuffers, forwardPassOutput, backwardPassOutputB.contents);
            // The maximum is updated from every reschedule, not only from those that produce a
            // recovery event.
            updateMaxProjectFinish(maxProjectFinish, forwardPassOutput);
            var newTargetFinish = getTargetFinish.Invoke(forwardPassOutput);

            // Generate early actuals
            earlyActuals.Clear();
            oosProgresses.Clear();
            // -- Early starts
            foreach (var t in startingEarlyActivities)
            {
                var earlyDate = t.Item2;
                var actId = t.Item1;
                var act = scheduleInputs.activities.rawArrayUnsafe[actId];
                // Activity type 2 is excluded here, so early-start recovery is recorded for every
                // activity whose low three type bits are not 2.
                if ((act.predsOffset_activityType & 0b111) != 2)
                {
                    // A start counts as weakly critical only when the projected finish actually
                    // moved earlier and the previous backward pass (A, still unswapped here)
                    // marked the start or finish weakly critical.
                    var isWeaklyCrit = (newTargetFinish < currTargetFinish.contents && backwardPassOutputA.contents.actStartIsWeaklyCritical.rawArrayUnsafe[actId])
                        || (newTargetFinish < currTargetFinish.contents && backwardPassOutputA.contents.actFinishIsWeaklyCritical.rawArrayUnsafe[actId] &&
                        // Note that if an activity has an either-finish-or-start constraint then the constraint _must_ be finish
                        // (otherwise the start wouldn't have been set (as early) because the computed logical finish wouldn't have matched).
                        // However, we still ask for the constraint type rather than simply verifying the absence of a start constraint
                        // (e.g., the constraint might be finish on or start on).
                        ((act.exists_activityConstraint & 0b111) switch
                        {
                            (int)ActivityConstraintType.StartOn => forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actId] < (forwardPassOutput.actLogicalEarlyStarts.rawArrayUnsafe[actId] < ((act.exists_activityConstraint & int.MaxValue) >> 3) ? ((act.exists_activityConstraint & int.MaxValue) >> 3) : forwardPassOutput.actLogicalEarlyStarts.rawArrayUnsafe[actId]),
                            (int)ActivityConstraintType.StartOnOrBefore => forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actId] < forwardPassOutput.actLogicalEarlyStarts.rawArrayUnsafe[actId]
                                || forwardPassOutput.actRemEarlyFinishes.rawArrayUnsafe[actId] < ((act.exists_activityConstraint & int.MaxValue) >> 3),
                            _ => forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actId] < forwardPassOutput.actLogicalEarlyStarts.rawArrayUnsafe[actId]
                        }));

                    // The working minutes between the early date and the interval finish are
                    // counted on the activity's own calendar, so non-working time is not credited
                    // as recovery.
                    earlyActuals.Add(new EarlyActual(actId, earlyDate, scheduleInputs.calendars.rawArrayUnsafe[act.calendarId].GetWorkingMinutesBetweenUnsafe(intervalFinish, earlyDate), true, false, isWeaklyCrit));
                }
            }
            // -- Early finishes
            foreach (var t in finishingEarlyActivities)
            {
                var earlyDate = t.Item2;
                var actId = t.Item1;
                var act = scheduleInputs.activities.rawArrayUnsafe[actId];
                // Activity type 1 is excluded from early-finish recovery, mirroring the type 2
                // exclusion for starts.
                if ((act.predsOffset_activityType & 0b111) != 1)
                {
                    var isFinishWeaklyCrit = newTargetFinish < currTargetFinish.contents && backwardPassOutputA.contents.actFinishIsWeaklyCritical.rawArrayUnsafe[actId];
                    // An early finish is flagged when its activity is absent from
                    // actMinRemainingBeforeStall; that dictionary is only updated after this
                    // block, so membership reflects state before this interval.
                    earlyActuals.Add(new EarlyActual(actId, earlyDate, scheduleInputs.calendars.rawArrayUnsafe[act.calendarId].GetWorkingMinutesBetweenUnsafe(intervalFinish, earlyDate), false, !actMinRemainingBeforeStall.ContainsKey(actId), isFinishWeaklyCrit));
                }
            }

            // Generate OOS actuals
            foreach (var t in actOosProgressRecoveryBuffer)
            {
                var currOosProgress = t.Item2;
                var actId = t.Item1;

                // The recovered progress is narrowed to short; values outside the short range
                // would wrap.
                oosProgresses.Add(new OutOfSequenceActivityProgress(actId, (short)currOosProgress, newTargetFinish < currTargetFinish.contents && backwardPassOutputA.contents.actFinishIsWeaklyCritical.rawArrayUnsafe[actId]));
            }

            if (earlyActuals.Count > 0 || oosProgresses.Count > 0)
            {
                // The event's delay is newTargetFinish minus the previous target; a negative value
                // means the finish was pulled in, e.g. 480 to 420 gives -60.
                var newSimEv = new SimulationEvent(events.Count, intervalFinish, intervalFinish, newTargetFinish - currTargetFinish.contents,
                    SimulationEventDetail.NewRecovery(new RecoveryDetails(oosProgresses.Count == 0 ? Array.Empty<OutOfSequenceActivityProgress>() : oosProgresses.ToArray(), earlyActuals.Count == 0 ? Array.Empty<EarlyActual>() : earlyActuals.ToArray())));
                events.Add(newSimEv);

                // Engine.schedule wrote into B, so A holds the previous pass and B the current
                // one; equivalent paths keep the current driving-paths interval open.
                if (areDrivingPathsEquivalent(backwardPassOutputA.contents, backwardPassOutputB.contents, scheduleInputs))
                {
                    // Already there - no change
                }
                else
                {
                    var paths = getDrivingPaths(scheduleInputs, backwardPassOutputB.contents);

                    // Reusing a cached index keeps identical path sets from being stored twice in
                    // drivingPaths.
                    var cachedIdx1 = tryGetCachedDrivingPathsId(drivingPaths, paths, scheduleInputs);
                    int idx;
                    if (cachedIdx1 is { IsSome: true } cachedIdx2)
                        idx = cachedIdx2.Value;
                    else
                    {
                        idx = drivingPaths.Count;
                        drivingPaths.Add(paths);
                    }

                    // The interval being closed ends at the event before the new one; the new
                    // paths start at the new event's number.
                    drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, newSimEv.idx - 1));
                    currDrivingPaths.contents = idx;
                    currDrivingPathsFirstEvtIdx.contents = newSimEv.idx;
                }
            }

            // Swap the backward pass output arrays, so that the next iteration builds a backward pass
            // output that can be compared to the current one.
            (backwardPassOutputA.contents, backwardPassOutputB.contents) = (backwardPassOutputB.contents, backwardPassOutputA.contents);

            // Updated even when no event is logged, so later deltas are measured against the
            // latest schedule.
            currTargetFinish.contents = newTargetFinish;
        }
        // Case where an activity stalls
        // An activity stall has no impact on the forward and backward scheduling passes, so no consequent scheduling action is required here.
        foreach (var idx in startingActivities)
        {
            var actDaysBeforeStall = diff.stallSettings.actDaysBeforeStall.rawArrayUnsafe[idx];
            // Clamped at zero, so an activity with fewer remaining days than its stall allowance
            // is at the stall point straight away.
            actMinRemainingBeforeStall.Add(idx, Math.Max(0, scheduleInputs.activities.rawArrayUnsafe[idx].remainingDuration - actDaysBeforeStall));
        }
        foreach (var t in finishingActivities)
        {
            // Every finishing activity must have been registered at its start unless it is exempt
            // from stalls; a miss throws rather than silently continuing.
            if (actMinRemainingBeforeStall.Remove(t) == false && diff.stallExemptActivities.Contains(t) == false)
                throw new Exception("finishing act wasn't in actMinRemainingBeforeStall");
        }

        // Nothing to do if none of the above conditions holds
    }
}
