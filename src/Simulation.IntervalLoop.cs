/*
 * Steps a project schedule forward through one period as a run of intervals of varying length,
 * recalculating it at each boundary and recording events for finish jumps, start jumps, intervals
 * and driving-path changes. Each pass applies a finish impulse, then sorts existing activities
 * into postponing, stalling, normally executing and out-of-sequence groups. It picks the next
 * boundary as the earliest of several candidate dates, consumes working time and reschedules, with
 * a start impulse when one is due. Two backward-pass buffers alternate: B receives each new
 * result, A keeps the previous one for comparison, and they swap after each recalculation.
 */
namespace Da
{
    using Microsoft.FSharp.Core;
    using Primavera.Scheduling;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using UtilFs.Collections;

    public static partial class Simulation
    {
        /// <summary>
        /// Runs passes until a boundary reaches periodFinish. The lists, sets and FSharpRef cells
        /// are working state owned by the caller: buffers are cleared and refilled each pass, refs
        /// are read and written in place, and events, drivingPaths, drivingPathsSequence,
        /// consumptionIntervals and the synthetic actual lists only grow. On entry
        /// forwardPassOutput and backwardPassOutputA are read as the schedule at intervalStart, and
        /// backwardPassOutputB is the buffer for the next result. Dates are minutes, with
        /// Int32.MaxValue meaning no date.
        /// </summary>
        internal static void simulateIntervals(CancellationToken token, FSharpFunc<double, Unit> reportFraction, Simulation.SimulationParameters parameters, Customization.CustomizedDiff diff, List<Simulation.SimulationEvent> events, int periodStart, int periodFinish, double periodInvLength, int baseDateDayOffset, int periodReportingUnit, 
            Primavera.Scheduling.ScheduleInputs<Types.UnifiedCalendarVersion> scheduleInputs, Primavera.Scheduling.ScheduleCalculationBuffers engineBuffers, Primavera.Scheduling.ForwardPassOutput forwardPassOutput, int[] activitiesToRemove, List<ActivityStartedEvent> syntheticActualStarts, 
            List<ActivityFinishedEvent> syntheticActualFinishes, Queue<ActivityStartedEvent> upcomingActualStarts, Queue<ActivityFinishedEvent> upcomingActualFinishes, Dictionary<int, int> actMinRemainingBeforeStall, TypedIndexArray<int> workingMinInIntervalByCalId, Dictionary<int, int> actDailyOutOfSequenceProgress, 
            TypedIndexArray<bool> actWasEligibleForFinishImpulse, TypedIndexArray<bool> actIsBeingPushed, TypedIndexArray<Primavera.Scheduling.Engine.ActShiftingStatus> actIsShifting, HashSet<int> pseudoShiftingALAPActs, Primavera.Scheduling.Engine.ImpulseData impulseData, 
            FSharpFunc<Primavera.Scheduling.ForwardPassOutput, int> getTargetFinish, int[] actRemStartsCopy, List<int> normallyExecutingActivities, List<int> outOfSequenceExecutingActivities, List<int> postponingActivities, List<int> stallingActivities, HashSet<int> activeActivities, 
            List<int> startingActivities, List<int> finishingActivities, HashSet<ValueTuple<int, int>> startingEarlyActivities, HashSet<ValueTuple<int, int>> finishingEarlyActivities, List<int> executingActivitiesWithFinishJump, HashSet<int> activitiesIgnoringStartJump, 
            List<Simulation.StartJump> startJumps, List<Simulation.FinishJump> finishJumps, List<Simulation.ActivityInterval> activityIntervals, List<Simulation.EarlyActual> earlyActuals, List<Simulation.OutOfSequenceActivityProgress> oosProgresses, List<Simulation.DurationConsumptionInterval> consumptionIntervals, List<Simulation.OutOfSequenceDurationConsumptionInstant> oosConsumptionInstants, 
            List<int[]> drivingPaths, List<Simulation.DrivingPathsInterval> drivingPathsSequence, List<ValueTuple<int, int>> actOosProgressRecoveryBuffer, FSharpRef<Primavera.Scheduling.BackwardPassOutput> backwardPassOutputA, FSharpRef<Primavera.Scheduling.BackwardPassOutput> backwardPassOutputB, FSharpRef<int> maxProjectFinish, FSharpRef<int> currTargetFinish, 
            FSharpRef<int> nextFutureRemStart, FSharpRef<bool> isCriticalShiftingActivity, FSharpRef<int> currDrivingPaths, FSharpRef<int> currDrivingPathsFirstEvtIdx, FSharpRef<int> numSamples, FSharpRef<int> nextReportingMin, int intervalStart)
        {
            // Actuals dated at the period start are taken before the first pass, as the loop takes
            // those of each later boundary at the end of the pass before it.
            while (upcomingActualStarts.Count > 0 && upcomingActualStarts.Peek().EstimatedDate == intervalStart)
                startingActivities.Add(upcomingActualStarts.Dequeue().Activity);
            // Both queues are read only at their heads, so each is taken as ordered by
            // EstimatedDate; entries dated later stay for the loop.
            while (upcomingActualFinishes.Count > 0 && upcomingActualFinishes.Peek().EstimatedDate == intervalStart)
                finishingActivities.Add(upcomingActualFinishes.Dequeue().Activity);
            // Handles the period-start actuals before any impulse; the last argument is false here
            // whatever date the period starts on.
            processIntervalFinish(parameters, diff, events, scheduleInputs, engineBuffers, forwardPassOutput, actMinRemainingBeforeStall, actDailyOutOfSequenceProgress, getTargetFinish, startingActivities, finishingActivities, startingEarlyActivities, finishingEarlyActivities, earlyActuals, oosProgresses, oosConsumptionInstants, drivingPaths, drivingPathsSequence, actOosProgressRecoveryBuffer, backwardPassOutputA, backwardPassOutputB, maxProjectFinish, currTargetFinish, currDrivingPaths, currDrivingPathsFirstEvtIdx, intervalStart, false);

            // Each pass covers one interval, from intervalStart to nextBoundary, and ends by
            // making nextBoundary the new intervalStart.
            while (true)
            {
                // Counted at the top of every pass, the last one included; the cancellation check
                // at the end of the pass uses this count.
                numSamples.contents += 1;

                // 1. Copy the remaining early starts as they will be modified in place next.
                System.Array.Copy(forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe, actRemStartsCopy, actRemStartsCopy.Length);

                // 2. Recalculate the schedule with a finish impulse.
                Primavera.Scheduling.Engine.scheduleWithImpulse(
                    Primavera.Scheduling.Engine.Impulse.Finish,
                    impulseData,
                    parameters.engineSettings,
                    scheduleInputs,
                    engineBuffers,
                    forwardPassOutput,
                    backwardPassOutputB.contents,
                    backwardPassOutputA.contents.actRemLateFinishes);
                // Called after each recalculation in a pass, of which there are two or three,
                // depending on whether a start impulse happens.
                updateMaxProjectFinish(maxProjectFinish, forwardPassOutput);
                // targetFinish is compared with currTargetFinish, which still holds the value from
                // before this impulse, to detect a finish jump.
                var targetFinish = getTargetFinish.Invoke(forwardPassOutput);

                // 3. Check whether the driving paths have changed.
                var drivingPathsChangedByFinishImpulse = !areDrivingPathsEquivalent(
                    backwardPassOutputA.contents,
                    backwardPassOutputB.contents,
                    scheduleInputs);
                // At this point backwardPassOutputA holds the result before the finish impulse and
                // backwardPassOutputB the result after it, so a difference means the impulse
                // changed the driving paths.
                if (drivingPathsChangedByFinishImpulse)
                {
                    // Paths are built from backwardPassOutputB, the post-impulse result.
                    var newDrivingPaths = getDrivingPaths(scheduleInputs, backwardPassOutputB.contents);
                    // An equivalent set already stored in drivingPaths is reused by its index, so
                    // identical path sets seen at different times share one id.
                    var cachedPathsId = tryGetCachedDrivingPathsId(drivingPaths, newDrivingPaths, scheduleInputs);
                    int pathsId;
                    if (cachedPathsId.IsSome)
                    {
                        pathsId = cachedPathsId.Value;
                    }
                    else
                    {
                        // A new set gets the next index, which matches its position in
                        // drivingPaths after the Add.
                        pathsId = drivingPaths.Count;
                        drivingPaths.Add(newDrivingPaths);
                    }

                    // The running set is closed at the last event recorded so far, and the new set
                    // starts at events.Count, the index the next event will get, which is the
                    // event added below when one is added.
                    drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, events.Count - 1));
                    currDrivingPaths.contents = pathsId;
                    currDrivingPathsFirstEvtIdx.contents = events.Count;
                }

                // 4. Check for, and generate, a finish jump event.
                if (targetFinish > currTargetFinish.contents)
                {
                    // finishJumps is a reused buffer; its contents are copied into an array for
                    // the event, so clearing it does not touch earlier events.
                    finishJumps.Clear();

                    var forwardPassStatuses = forwardPassOutput.actStatuses;
                    var activities = scheduleInputs.activities;

                    // The loop runs over actRemStartsCopy, the starts from before the impulse,
                    // because the impulse has rewritten forwardPassOutput.actRemEarlyStarts in
                    // place.
                    for (int actIdx = 0; actIdx < actRemStartsCopy.Length; actIdx += 1)
                    {
                        // Only activities that were due to start at this interval start and are
                        // flagged in actWasEligibleForFinishImpulse can produce a finish jump.
                        if ((actRemStartsCopy[actIdx] == intervalStart) && actWasEligibleForFinishImpulse.rawArrayUnsafe[actIdx])
                        {
                            var activity = activities.rawArrayUnsafe[actIdx];

                            if ((activity.exists_activityConstraint & ScheduleInputs.ExistsBit) != 0)
                            {
                                // The status comes from the forward pass after the impulse.
                                switch (forwardPassStatuses.rawArrayUnsafe[actIdx])
                                {
                                    case ActivityStatus.NotStarted:
                                    {
                                        // Float is read from backwardPassOutputA, the result
                                        // before the impulse, while weak criticality is read from
                                        // backwardPassOutputB, the result after it. Float of zero
                                        // or less counts as critical.
                                        var actStartIsCriticalFwd = (backwardPassOutputA.contents.actStartTotalFloats.rawArrayUnsafe[actIdx] <= 0);
                                        var actFinishIsCriticalFwd = (backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[actIdx] <= 0);

                                        if (actStartIsCriticalFwd || actFinishIsCriticalFwd)
                                        {
                                            // A side counts only if it was critical before the
                                            // impulse and is weakly critical after it; for example
                                            // a critical start that is weakly critical after the
                                            // impulse qualifies even when the finish does not.
                                            var isWeaklyCritical = (actStartIsCriticalFwd && backwardPassOutputB.contents.actStartIsWeaklyCritical.rawArrayUnsafe[actIdx])
                                                || (actFinishIsCriticalFwd && backwardPassOutputB.contents.actFinishIsWeaklyCritical.rawArrayUnsafe[actIdx]);
                                            var isNotWeaklyCritical = !isWeaklyCritical;

                                            // Only weakly critical activities are recorded, so the
                                            // third argument is false in each entry added here;
                                            // the second argument is true for a not-started
                                            // activity and false for an in-progress one.
                                            if (!isNotWeaklyCritical)
                                            {
                                                finishJumps.Add(new Simulation.FinishJump(actIdx, true, isNotWeaklyCritical));
                                            }
                                        }

                                        break;
                                    }

                                    case ActivityStatus.InProgress:
                                    {
                                        // An in-progress activity can jump only once it has no
                                        // working minutes left before its stall, which is what
                                        // places it among the stalling activities, and only
                                        // through its finish float.
                                        if (actMinRemainingBeforeStall[actIdx] == 0)
                                        {
                                            var actFinishIsCriticalFwd = (backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[actIdx] <= 0);

                                            if (actFinishIsCriticalFwd)
                                            {
                                                // Weak criticality after the impulse is read from
                                                // backwardPassOutputB.
                                                var isNotWeaklyCritical = !backwardPassOutputB.contents.actFinishIsWeaklyCritical.rawArrayUnsafe[actIdx];

                                                if (!isNotWeaklyCritical)
                                                {
                                                    finishJumps.Add(new Simulation.FinishJump(actIdx, false, isNotWeaklyCritical));
                                                }
                                            }
                                        }

                                        break;
                                    }

                                    // Any other status produces no finish jump.
                                    default:
                                        break;
                                }
                            }
                        }
                    }

                    // create a finish jump simulation event if it resulted in any jumps
                    if (finishJumps.Count > 0)
                    {
                        // The event starts and ends at intervalStart and carries the rise in
                        // target finish; for example a target finish moving from 10000 to 10480
                        // gives 480.
                        events.Add(new SimulationEvent(events.Count, intervalStart, intervalStart, targetFinish - currTargetFinish.contents, Simulation.SimulationEventDetail.NewFinishJumps(finishJumps.ToArray())));
                    }
                }
                else if (drivingPathsChangedByFinishImpulse) // no finish change but the driving paths did change - record that
                {
                    // A zero-delta event with an empty jump list gets index events.Count, the
                    // index stored in currDrivingPathsFirstEvtIdx above, so the new driving paths
                    // begin at a recorded event.
                    events.Add(new SimulationEvent(events.Count, intervalStart, intervalStart, 0, Simulation.SimulationEventDetail.NewFinishJumps(System.Array.Empty<Simulation.FinishJump>())));
                }

                // 5. Swap the backward pass buffers.
                bool swap(FSharpRef<Primavera.Scheduling.BackwardPassOutput> topBuffer, FSharpRef<Primavera.Scheduling.BackwardPassOutput> bottomBuffer)
                {
                    // Exchanges only the references held by the two FSharpRef cells; the buffers
                    // themselves stay where they are.
                    var previousTop = topBuffer.contents;
                    topBuffer.contents = bottomBuffer.contents;
                    bottomBuffer.contents = previousTop;
                    return true;
                }
                // After the swap backwardPassOutputA holds the post-impulse result used for the
                // floats below, and backwardPassOutputB is the older buffer, which the next
                // recalculation overwrites.
                swap(backwardPassOutputA, backwardPassOutputB);

                // From here the finish impulse's target finish is the baseline against which the
                // interval's delta is measured.
                currTargetFinish.contents = targetFinish;

                // 6. Put each existing activity in a category for the current interval.
                normallyExecutingActivities.Clear();
                outOfSequenceExecutingActivities.Clear();
                postponingActivities.Clear();
                stallingActivities.Clear();
                activeActivities.Clear();
                // Int32.MaxValue means no future start has been found yet; the scan below lowers
                // it.
                nextFutureRemStart.contents = Int32.MaxValue;

                // Each existing activity is classified by its remaining early start after the
                // finish impulse: equal to intervalStart means it acts in this interval, later
                // means it waits, and earlier leaves it out of every list.
                var lastActIdx = forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe.Length - 1;
                for (int actIdx = 0; actIdx <= lastActIdx; actIdx += 1)
                {
                    // Activities without the exists bit are skipped entirely.
                    var activity = scheduleInputs.activities.rawArrayUnsafe[actIdx];

                    if ((activity.exists_activityConstraint & ScheduleInputs.ExistsBit) != 0)
                    {
                        var remStart = forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actIdx];

                        if (remStart == intervalStart) // then this activity might be executing or starting or both
                        {
                            // A pushed activity is listed only when it has an actual start, no
                            // actual finish and minutes left before its stall, and then only as
                            // out-of-sequence; otherwise it is in no list this interval.
                            if (actIsBeingPushed.rawArrayUnsafe[actIdx])
                            {
                                if (((activity.actualStart < Int32.MaxValue) && (activity.actualFinish >= Int32.MaxValue)) && (actMinRemainingBeforeStall[actIdx] > 0))
                                {
                                    outOfSequenceExecutingActivities.Add(actIdx);
                                }
                            }
                            else if (activity.actualStart >= Int32.MaxValue)
                            {
                                // Not yet started, so it is postponing.
                                postponingActivities.Add(actIdx);
                                activeActivities.Add(actIdx);
                            }
                            else if (activity.actualFinish >= Int32.MaxValue)
                            {
                                // Started but unfinished: with no minutes left before its stall it
                                // is stalling, otherwise it executes normally and consumes time in
                                // step 7. A non-pushed activity with both actuals set lands in no
                                // list.
                                if (actMinRemainingBeforeStall[actIdx] == 0)
                                {
                                    stallingActivities.Add(actIdx);
                                }
                                else
                                {
                                    normallyExecutingActivities.Add(actIdx);
                                }

                                // Postponing, stalling and normally executing activities are
                                // active; pushed and out-of-sequence ones are not, and step 13
                                // closes only active activities.
                                activeActivities.Add(actIdx);
                            }
                        }
                        else if (remStart > intervalStart)
                        {
                            // A started, unfinished activity whose remaining start lies in the
                            // future still progresses out of sequence while it has minutes left
                            // before its stall.
                            if (((activity.actualStart < Int32.MaxValue) && (activity.actualFinish >= Int32.MaxValue)) && (actMinRemainingBeforeStall[actIdx] > 0))
                            {
                                outOfSequenceExecutingActivities.Add(actIdx); 
                            }

                            var actShiftingStatus = actIsShifting.rawArrayUnsafe[actIdx];

                            // Only activities with neither bit masked by 6 set in their shifting
                            // status, or ones in pseudoShiftingALAPActs, bound the interval by
                            // their future start; for example starts of 3000 and 2500 leave 2500.
                            // Each such start is after intervalStart, so this candidate always
                            // lies ahead.
                            if (((actShiftingStatus.payload & 6) == 0) || pseudoShiftingALAPActs.Contains(actIdx))
                            {
                                nextFutureRemStart.contents = (nextFutureRemStart.contents < remStart ? nextFutureRemStart.contents : remStart);
                            }
                        }
                    }
                }

                // 6.1. Find the candidate dates for the end of the current interval.
                var minUntilNextPotentialIsShiftingChange = impulseData.minUntilNextPotentialIsShiftingChange;
                int nextPotentialIsShiftingChange;
                // Each offset from impulseData becomes an absolute date, and Int32.MaxValue is
                // kept as it is so that adding intervalStart cannot overflow; for example an
                // offset of 300 at intervalStart 1000 gives 1300.
                if (minUntilNextPotentialIsShiftingChange == Int32.MaxValue) { nextPotentialIsShiftingChange=Int32.MaxValue; }
                else { nextPotentialIsShiftingChange=intervalStart + minUntilNextPotentialIsShiftingChange; }
                var minUntilNextStartJump = impulseData.minUntilNextStartJump;
                int nextStartJumpDate;
                if (minUntilNextStartJump == Int32.MaxValue) { nextStartJumpDate=Int32.MaxValue; }
                else { nextStartJumpDate=intervalStart + minUntilNextStartJump; }
                var minUntilNextFinishJump = impulseData.minUntilNextFinishJump;
                int nextFinishJumpDate;
                if (minUntilNextFinishJump == Int32.MaxValue) { nextFinishJumpDate=Int32.MaxValue; }
                else { nextFinishJumpDate=intervalStart + minUntilNextFinishJump; }
                int nextActualStartDate;
                // Only the queue heads are read, taken as the earliest pending actual start and
                // finish.
                if (upcomingActualStarts.Count > 0) { nextActualStartDate=upcomingActualStarts.Peek().EstimatedDate; }
                else { nextActualStartDate=Int32.MaxValue; }
                int nextActualFinishDate;
                if (upcomingActualFinishes.Count > 0) { nextActualFinishDate=upcomingActualFinishes.Peek().EstimatedDate; }
                else { nextActualFinishDate=Int32.MaxValue; }
                var minUntilNextStall = Int32.MaxValue;
                // For example normally executing activities with 120 and 45 minutes before their
                // stalls give 45; out-of-sequence activities are combined the same way below.
                foreach (int idx in normallyExecutingActivities)
                {
                    var minRemaining = actMinRemainingBeforeStall[idx];
                    minUntilNextStall = (minUntilNextStall < minRemaining ? minUntilNextStall : minRemaining);
                }
                var minUntilNextOosProgress = Int32.MaxValue;
                foreach (int idx in outOfSequenceExecutingActivities)
                {
                    var minRemaining = actMinRemainingBeforeStall[idx];
                    minUntilNextOosProgress = (minUntilNextOosProgress < minRemaining ? minUntilNextOosProgress : minRemaining);
                }
                // The earlier of the two is used, since reaching either changes which list an
                // activity falls into on a later pass.
                var minUntilNextStallOrOosProgress = (minUntilNextStall < minUntilNextOosProgress ? minUntilNextStall : minUntilNextOosProgress);
                int nextStallOrOosProgressDate;
                if (minUntilNextStallOrOosProgress == Int32.MaxValue) { nextStallOrOosProgressDate=Int32.MaxValue; }
                else { nextStallOrOosProgressDate=intervalStart + minUntilNextStallOrOosProgress; }

                // 6.2. Look for a critical activity that is shifting.
                isCriticalShiftingActivity.contents = false;
                // These floats come from backwardPassOutputA, which after the swap holds the
                // post-finish-impulse result.
                var startTotalFloats = backwardPassOutputA.contents.actStartTotalFloats;
                var finishTotalFloats = backwardPassOutputA.contents.actFinishTotalFloats;
                var scannedIdx = 0;
                var keepScanning = true;
                while (scannedIdx < actIsShifting.rawArrayUnsafe.Length && keepScanning)
                {
                    var scannedActivity = scheduleInputs.activities.rawArrayUnsafe[scannedIdx];
                    bool isCritical;
                    // An unfinished activity with finish float zero or less is critical; otherwise
                    // a start float of zero or less counts only if the activity has not started.
                    // For example a started activity with start float -10 and finish float 50 is
                    // not critical.
                    if (finishTotalFloats.rawArrayUnsafe[scannedIdx] <= 0 && scannedActivity.actualFinish >= Int32.MaxValue) { isCritical = true; }
                    else if (startTotalFloats.rawArrayUnsafe[scannedIdx] <= 0) { isCritical = scannedActivity.actualStart >= Int32.MaxValue; }
                    else { isCritical = false; }

                    // Shifting means either bit masked by 6 is set; activities in
                    // pseudoShiftingALAPActs are not counted even when those bits are set.
                    if (isCritical && (actIsShifting.rawArrayUnsafe[scannedIdx].payload & 6) != 0 && !pseudoShiftingALAPActs.Contains(scannedIdx))
                    {
                        isCriticalShiftingActivity.contents = true;
                        keepScanning = false;
                    }

                    scannedIdx = scannedIdx + 1;
                }

                // 6.3. Find the moment when a postponing or stalling activity crosses the near-critical threshold.
                int nextCriticalPathShiftDate;
                // While a critical activity is shifting, no threshold-crossing date is offered as
                // a boundary.
                if (isCriticalShiftingActivity.contents) { nextCriticalPathShiftDate=Int32.MaxValue; }
                else {
                    // Starts at Int32.MaxValue and keeps the smallest distance over the postponing
                    // and stalling activities.
                    var minUntilThresholdCrossing = Int32.MaxValue;
                    foreach (int idx in postponingActivities)
                    {
                        // A postponing activity uses the smaller of its start and finish floats.
                        var startTotalFloat = backwardPassOutputA.contents.actStartTotalFloats.rawArrayUnsafe[idx];
                        var finishTotalFloat = backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[idx];
                        var minimumTotalFloat = (startTotalFloat < finishTotalFloat ? startTotalFloat : finishTotalFloat);
                        int totalFloatMinusThreshold;
                        // Minutes until the float falls to the near-critical threshold nearCriticalThreshold. For
                        // example, float 600 with nearCriticalThreshold 480 gives 120. Float at or below nearCriticalThreshold is used
                        // as it is.
                        if (minimumTotalFloat > parameters.nearCriticalThreshold) {totalFloatMinusThreshold = minimumTotalFloat - parameters.nearCriticalThreshold;} else {totalFloatMinusThreshold = minimumTotalFloat;}
                        minUntilThresholdCrossing = (minUntilThresholdCrossing < totalFloatMinusThreshold ? minUntilThresholdCrossing : totalFloatMinusThreshold);
                    }

                    foreach (int idx in stallingActivities)
                    {
                        // A stalling activity uses its finish float alone.
                        var totalFloat = backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[idx];
                        int totalFloatMinusThreshold;
                        if (totalFloat > parameters.nearCriticalThreshold) {totalFloatMinusThreshold = totalFloat - parameters.nearCriticalThreshold;} else {totalFloatMinusThreshold = totalFloat;}
                        minUntilThresholdCrossing = (minUntilThresholdCrossing < totalFloatMinusThreshold ? minUntilThresholdCrossing : totalFloatMinusThreshold);
                    }

                    var thresholdDate = intervalStart + minUntilThresholdCrossing;
                    // A sum at or before the interval start (float 0 or less, or a negative sum
                    // read as overflow, for example float near Int32.MaxValue) could never be
                    // left and means no boundary.
                    if (thresholdDate <= intervalStart) {nextCriticalPathShiftDate = Int32.MaxValue;} else {nextCriticalPathShiftDate = thresholdDate;}
                }
                int nextDayBoundaryDate;
                // The day boundary is the next multiple of 1440 minutes after intervalStart,
                // shifted by baseDateDayOffset, and applies only while out-of-sequence progress
                // runs or daily totals are pending. For example offset 360 and intervalStart 2000
                // give (2360 / 1440 + 1) * 1440 - 360 = 2520. For a non-negative sum a start
                // exactly on a boundary moves to the next one, so the date is later than
                // intervalStart.
                if (outOfSequenceExecutingActivities.Count > 0 || actDailyOutOfSequenceProgress.Count > 0) {nextDayBoundaryDate = ((intervalStart + baseDateDayOffset) / 1440 + 1) * 1440 - baseDateDayOffset;} else {nextDayBoundaryDate = Int32.MaxValue;}

                // nextBoundary is taken from ten candidate dates, with the unused ones at
                // Int32.MaxValue; periodFinish is always a candidate, and the loop ends once
                // nextBoundary reaches it.
                var nextBoundary = UtilFs.General.min10(nextPotentialIsShiftingChange, nextStartJumpDate, nextFinishJumpDate, nextActualStartDate, nextActualFinishDate, nextStallOrOosProgressDate, periodFinish, nextCriticalPathShiftDate, nextFutureRemStart.contents, nextDayBoundaryDate);

                // startImpulseDate starts as the next start jump date and is moved to nextBoundary
                // in step 7 when an executing activity runs out of duration; steps 8 and 13
                // compare it with nextBoundary.
                var startImpulseDate = nextStartJumpDate;
                // Cleared every pass, since step 13 reads it only for the pass that filled it.
                executingActivitiesWithFinishJump.Clear();

                // 7. Consume the working time of the interval from the executing activities.
                if (normallyExecutingActivities.Count > 0 || outOfSequenceExecutingActivities.Count > 0)
                {
                    // Working minutes are computed once per calendar for the interval, then shared
                    // by all executing activities on that calendar.
                    var lastCalIdx = scheduleInputs.calendars.rawArrayUnsafe.Length - 1;
                    for (int calIdx = 0; calIdx <= lastCalIdx; calIdx += 1)
                    {
                        workingMinInIntervalByCalId.rawArrayUnsafe[calIdx] = scheduleInputs.calendars.rawArrayUnsafe[calIdx].GetWorkingMinutesBetween(intervalStart, nextBoundary);
                    }

                    foreach (int idx in normallyExecutingActivities)
                    {
                        var activity = scheduleInputs.activities.rawArrayUnsafe[idx];

                        var workingMin = workingMinInIntervalByCalId.rawArrayUnsafe[activity.calendarId];
                        var minRemaining = actMinRemainingBeforeStall[idx];
                        // An activity consumes the working minutes but never more than it has left
                        // before its stall. For example 240 working minutes against 100 remaining
                        // consume 100, leave 0, and make the activity stalling on the next pass.
                        var consumedTime = (workingMin < minRemaining ? workingMin : minRemaining);

                        actMinRemainingBeforeStall[idx] = minRemaining - consumedTime;
                        var newRemainingDuration = activity.remainingDuration - consumedTime;
                        activity.remainingDuration = newRemainingDuration;
                        // Reaching zero remaining duration triggers a start impulse at the
                        // boundary only when the calendar's real-time distance from nextBoundary
                        // to its next nonworking period is zero or less.
                        if (newRemainingDuration == 0)
                        {
                            var calendar = scheduleInputs.calendars.rawArrayUnsafe[activity.calendarId];

                            if (calendar.GetRealTimeDistanceToNextNonworkingPeriodUnsafe(nextBoundary) <= 0)
                            {
                                executingActivitiesWithFinishJump.Add(idx);
                                // Setting startImpulseDate to nextBoundary makes step 8 use the
                                // start jump impulse even when no start jump was due.
                                startImpulseDate = nextBoundary;
                            }
                        }
                    }

                    // Out-of-sequence activities consume minutes before their stall but not
                    // remainingDuration; their consumption is totalled per activity in
                    // actDailyOutOfSequenceProgress.
                    foreach (int idx in outOfSequenceExecutingActivities)
                    {
                        var activity = scheduleInputs.activities.rawArrayUnsafe[idx];

                        var workingMin = workingMinInIntervalByCalId.rawArrayUnsafe[activity.calendarId];
                        var minRemaining = actMinRemainingBeforeStall[idx];
                        var consumedTime = (workingMin < minRemaining ? workingMin : minRemaining);

                        actMinRemainingBeforeStall[idx] = minRemaining - consumedTime;
                        // The first consumption creates the entry and later ones add to it; for
                        // example 60 then 45 give 105.
                        if (actDailyOutOfSequenceProgress.TryGetValue(idx, out var progress))
                        {
                            actDailyOutOfSequenceProgress[idx] = progress + consumedTime;
                        }
                        else
                        {
                            actDailyOutOfSequenceProgress.Add(idx, consumedTime);
                        }
                    }
                }

                // 8. Move the data date and recalculate the schedule.
                scheduleInputs.dataDate = nextBoundary;

                // Equality holds when a start jump falls exactly at the boundary or when step 7
                // moved startImpulseDate there; otherwise a plain recalculation is used.
                if (nextBoundary == startImpulseDate)
                {
                    foreach (int idx in executingActivitiesWithFinishJump)
                    {
                        var oldShiftStatus = actIsShifting.rawArrayUnsafe[idx];
                        // These activities get a shifting status built from true, true and the
                        // lowest bit of the old payload before the impulse runs.
                        actIsShifting.rawArrayUnsafe[idx] = new Primavera.Scheduling.Engine.ActShiftingStatus(true, true, (oldShiftStatus.payload & 1) != 0);
                    }

                    // As with the finish impulse, the new backward result goes into
                    // backwardPassOutputB, and backwardPassOutputA's remaining late finishes are
                    // passed alongside.
                    Primavera.Scheduling.Engine.scheduleWithImpulse(
                        Primavera.Scheduling.Engine.Impulse.StartJump,
                        impulseData,
                        parameters.engineSettings,
                        scheduleInputs,
                        engineBuffers,
                        forwardPassOutput,
                        backwardPassOutputB.contents,
                        backwardPassOutputA.contents.actRemLateFinishes);
                }
                else
                {
                    Primavera.Scheduling.Engine.schedule(
                        parameters.engineSettings,
                        scheduleInputs,
                        engineBuffers,
                        forwardPassOutput,
                        backwardPassOutputB.contents);
                }

                updateMaxProjectFinish(maxProjectFinish, forwardPassOutput);
                // The difference from the finish impulse's target is the interval's delta; for
                // example 10480 to 10600 gives 120.
                var nextTargetFinish = getTargetFinish.Invoke(forwardPassOutput);
                var delta = nextTargetFinish - currTargetFinish.contents;

                // 9. Create an interval report for the last two scheduling events.
                activityIntervals.Clear();

                // Criticality uses the smaller of the start and finish floats. Float at or below zero is
                // critical, float up to nearCriticalThreshold is near-critical, and anything more is non-critical.
                foreach (int idx in postponingActivities)
                {
                    // Floats come from backwardPassOutputA, which still holds the result from the
                    // start of the interval because the recalculation above wrote into
                    // backwardPassOutputB. For example with nearCriticalThreshold 480 a float of
                    // 200 is near-critical.
                    var totalFloat = Math.Min(backwardPassOutputA.contents.actStartTotalFloats.rawArrayUnsafe[idx], backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[idx]);
                    activityIntervals.Add(new Simulation.ActivityInterval(idx, Simulation.IntervalStatus.Postponing, totalFloat <= 0 ? Simulation.Criticality.Critical : (totalFloat <= parameters.nearCriticalThreshold ? Simulation.Criticality.NearCritical : Simulation.Criticality.NonCritical)));
                }

                foreach (int idx in stallingActivities)
                {
                    var totalFloat = backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[idx];
                    // Stalling activities are rated by their finish float alone.
                    activityIntervals.Add(new Simulation.ActivityInterval(idx, Simulation.IntervalStatus.Stalling, totalFloat <= 0 ? Simulation.Criticality.Critical : (totalFloat <= parameters.nearCriticalThreshold ? Simulation.Criticality.NearCritical : Simulation.Criticality.NonCritical)));
                }

                foreach (int idx in normallyExecutingActivities)
                {
                    var totalFloat = Math.Min(backwardPassOutputA.contents.actStartTotalFloats.rawArrayUnsafe[idx], backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[idx]);
                    activityIntervals.Add(new Simulation.ActivityInterval(idx, Simulation.IntervalStatus.Normal, totalFloat <= 0 ? Simulation.Criticality.Critical : (totalFloat <= parameters.nearCriticalThreshold ? Simulation.Criticality.NearCritical : Simulation.Criticality.NonCritical)));
                }
                foreach (int idx in outOfSequenceExecutingActivities)
                {
                    // Out-of-sequence activities are always reported as non-critical, with no
                    // float read.
                    activityIntervals.Add(new Simulation.ActivityInterval(idx, Simulation.IntervalStatus.ExecutingOutOfSequence, Simulation.Criticality.NonCritical));
                }

                // The event spans the whole interval and takes index events.Count, so its idx
                // matches its position in events.
                var intervalEvent = new SimulationEvent(events.Count, intervalStart, nextBoundary, delta, Simulation.SimulationEventDetail.NewInterval(activityIntervals.ToArray()));

                events.Add(intervalEvent);

                // Compares the interval's starting result in A with the recalculated result in B.
                var drivingPathsChangedOverInterval = !areDrivingPathsEquivalent(
                    backwardPassOutputA.contents,
                    backwardPassOutputB.contents,
                    scheduleInputs);
                if (drivingPathsChangedOverInterval)
                {
                    var newDrivingPaths = getDrivingPaths(scheduleInputs, backwardPassOutputB.contents);
                    var cachedPathsId = tryGetCachedDrivingPathsId(drivingPaths, newDrivingPaths, scheduleInputs);
                    int pathsId;
                    if (cachedPathsId.IsSome) { pathsId = cachedPathsId.Value; }
                    else
                    {
                        pathsId = drivingPaths.Count;
                        drivingPaths.Add(newDrivingPaths);
                    }

                    // The driving paths end at the event just before this interval event, and the
                    // new set starts with it; idx is read as the event's index.
                    drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, intervalEvent.idx - 1));
                    currDrivingPaths.contents = pathsId;
                    currDrivingPathsFirstEvtIdx.contents = intervalEvent.idx;
                }

                // 10. Swap the backward pass buffers.
                swap(backwardPassOutputA, backwardPassOutputB);

                // The recalculated target becomes the baseline for the start impulse in step 13
                // and for the next pass.
                currTargetFinish.contents = nextTargetFinish;
                // Both lists are refilled for the boundary and then handed to
                // processIntervalFinish; the previous call has already consumed their old
                // contents.
                startingActivities.Clear();
                finishingActivities.Clear();

                // 11. Take all upcomingActualStarts and upcomingActualFinishes for this interval.
                {
                    var moreStartsDue = true;

                    while (moreStartsDue)
                    {
                        // Entries are taken while the head is dated exactly at nextBoundary.
                        if (upcomingActualStarts.Count > 0 && upcomingActualStarts.Peek().EstimatedDate == nextBoundary)
                        {
                            startingActivities.Add(upcomingActualStarts.Dequeue().Activity);
                        }
                        else
                        {
                            moreStartsDue = false;
                        }
                    }
                }
                {
                    var moreFinishesDue = true;

                    while (moreFinishesDue)
                    {
                        if (upcomingActualFinishes.Count > 0 && upcomingActualFinishes.Peek().EstimatedDate == nextBoundary)
                        {
                            finishingActivities.Add(upcomingActualFinishes.Dequeue().Activity);
                        }
                        else
                        {
                            moreFinishesDue = false;
                        }
                    }
                }

                // 12. Add synthetic actual starts and finishes for this interval.
                var enumerator = ((IEnumerable<int>)activitiesToRemove).GetEnumerator();

                // Walks activitiesToRemove with an explicit enumerator, disposed in finally in the
                // same way as a foreach.
                try
                {
                    while (enumerator.MoveNext())
                    {
                        var idx = enumerator.Current;
                        var activity = scheduleInputs.activities.rawArrayUnsafe[idx];

                        // An activity with no actual start whose early start lands on the boundary
                        // is started there and a synthetic start is recorded. The finish check is
                        // separate, so an activity whose early start and early finish both equal
                        // nextBoundary gets both.
                        if (activity.actualStart >= Int32.MaxValue && (forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[idx] == nextBoundary))
                        {
                            startingActivities.Add(idx);
                            syntheticActualStarts.Add(new ActivityStartedEvent(idx, nextBoundary));
                        }

                        if (activity.actualFinish >= Int32.MaxValue && (forwardPassOutput.actRemEarlyFinishes.rawArrayUnsafe[idx] == nextBoundary))
                        {
                            finishingActivities.Add(idx);
                            syntheticActualFinishes.Add(new ActivityFinishedEvent(idx, nextBoundary));
                        }
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }

                // 13. On a start impulse, finish the active activities that finish now and recalculate.
                if (nextBoundary == startImpulseDate)
                {
                    activitiesIgnoringStartJump.Clear();

                    // Only finishing activities that were active this interval and whose early
                    // finish is exactly at the boundary are closed here; they are then kept out of
                    // the start jumps below.
                    foreach (int i in finishingActivities)
                    {
                        if (activeActivities.Contains(i))
                        {
                            if (forwardPassOutput.actRemEarlyFinishes.rawArrayUnsafe[i] == nextBoundary)
                            {
                                activitiesIgnoringStartJump.Add(i);
                                var activity = scheduleInputs.activities.rawArrayUnsafe[i];
                                // An actual start is filled in only if missing, so an existing one
                                // is kept.
                                if (activity.actualStart >= Int32.MaxValue) {activity.actualStart = nextBoundary;}
                                activity.actualFinish = nextBoundary;
                                activity.remainingDuration = 0;
                                // The mask 223 clears the bit of value 32 and keeps all the
                                // others.
                                activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 223);
                            }
                        }
                    }

                    // Recalculates after the closures, again into backwardPassOutputB, with no
                    // impulse.
                    Primavera.Scheduling.Engine.schedule(
                        parameters.engineSettings,
                        scheduleInputs,
                        engineBuffers,
                        forwardPassOutput,
                        backwardPassOutputB.contents);

                    // The maximum is updated after this recalculation as well.
                    updateMaxProjectFinish(maxProjectFinish, forwardPassOutput);
                    var targetFinishAfterStartImpulse = getTargetFinish.Invoke(forwardPassOutput);
                    // Here A holds the post-interval result and B the result after closing
                    // activities.
                    var drivingPathsChanged = !areDrivingPathsEquivalent(
                        backwardPassOutputA.contents,
                        backwardPassOutputB.contents,
                        scheduleInputs);

                    if (drivingPathsChanged)
                    {
                        var newDrivingPaths = getDrivingPaths(scheduleInputs, backwardPassOutputB.contents);
                        var cachedPathsId = tryGetCachedDrivingPathsId(drivingPaths, newDrivingPaths, scheduleInputs);
                        int pathsId;
                        if (cachedPathsId.IsSome)
                        {
                            pathsId = cachedPathsId.Value;
                        }
                        else
                        {
                            pathsId = drivingPaths.Count;
                            drivingPaths.Add(newDrivingPaths);
                        }

                        // As in step 3, the new set starts at the index the start jump event below
                        // will get, when one is added.
                        drivingPathsSequence.Add(createDrivingPathsInterval(currDrivingPaths.contents, currDrivingPathsFirstEvtIdx.contents, events.Count - 1));
                        currDrivingPaths.contents = pathsId;
                        currDrivingPathsFirstEvtIdx.contents = events.Count;
                    }

                    // Start jumps are looked for only if the target finish rose past the
                    // post-interval baseline.
                    if (targetFinishAfterStartImpulse > currTargetFinish.contents)
                    {
                        // startJumps is a reused buffer, copied into an array for the event.
                        startJumps.Clear();
                        foreach (int idx in postponingActivities)
                        {
                            var actStartIsCriticalFwd = (backwardPassOutputA.contents.actStartTotalFloats.rawArrayUnsafe[idx] <= 0);
                            var actFinishIsCriticalFwd = (backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[idx] <= 0);

                            // As with finish jumps, a side must be critical in A and weakly
                            // critical in B, and activities closed above are skipped.
                            if (((actStartIsCriticalFwd || actFinishIsCriticalFwd) && !activitiesIgnoringStartJump.Contains(idx)))
                            {
                                var isWeaklyCritical = (actStartIsCriticalFwd && backwardPassOutputB.contents.actStartIsWeaklyCritical.rawArrayUnsafe[idx])
                                    || (actFinishIsCriticalFwd && backwardPassOutputB.contents.actFinishIsWeaklyCritical.rawArrayUnsafe[idx]);
                                var isNotWeaklyCritical = !isWeaklyCritical;

                                if (!isNotWeaklyCritical)
                                {
                                    startJumps.Add(new Simulation.StartJump(idx, true, isNotWeaklyCritical));
                                }
                            }
                        }

                        // Stalling activities qualify through their finish float only and are
                        // recorded with false as the second argument.
                        foreach (int activityIndex in stallingActivities)
                        {
                            var totalFloat = backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[activityIndex];

                            if (totalFloat <= 0 && !activitiesIgnoringStartJump.Contains(activityIndex))
                            {
                                var isNotWeaklyCritical = !backwardPassOutputB.contents.actFinishIsWeaklyCritical.rawArrayUnsafe[activityIndex];

                                if (!isNotWeaklyCritical)
                                {
                                    startJumps.Add(new Simulation.StartJump(activityIndex, false, isNotWeaklyCritical));
                                }
                            }
                        }

                        foreach (int activityIndex in executingActivitiesWithFinishJump)
                        {
                            var activity = scheduleInputs.activities.rawArrayUnsafe[activityIndex];

                            // Only activities whose remaining duration is still zero after the
                            // recalculation are considered.
                            if (activity.remainingDuration == 0)
                            {
                                var totalFloat = backwardPassOutputA.contents.actFinishTotalFloats.rawArrayUnsafe[activityIndex];

                                if (totalFloat <= 0 && !activitiesIgnoringStartJump.Contains(activityIndex))
                                {
                                    var isNotWeaklyCritical = !backwardPassOutputB.contents.actFinishIsWeaklyCritical.rawArrayUnsafe[activityIndex];

                                    if (!isNotWeaklyCritical)
                                    {
                                        startJumps.Add(new Simulation.StartJump(activityIndex, false, isNotWeaklyCritical));
                                    }
                                }
                            }
                        }

                        // create a start jump simulation event if it resulted in any jumps
                        if (startJumps.Count > 0)
                        {
                            // The event sits at nextBoundary with the rise in target finish as its
                            // delta.
                            events.Add(new SimulationEvent(events.Count, nextBoundary, nextBoundary, targetFinishAfterStartImpulse - currTargetFinish.contents, Simulation.SimulationEventDetail.NewStartJumps(startJumps.ToArray())));
                        }
                    }
                    else if (drivingPathsChanged) // no start change but the driving paths did change - record that
                    {
                        // A zero-delta event with no jumps marks the driving-path change at the
                        // boundary.
                        events.Add(new SimulationEvent(events.Count, nextBoundary, nextBoundary, 0, Simulation.SimulationEventDetail.NewStartJumps(System.Array.Empty<Simulation.StartJump>())));
                    }

                    // Swap the backward pass buffers.
                    swap(backwardPassOutputA, backwardPassOutputB);

                    // The post-impulse target becomes the baseline for the next pass.
                    currTargetFinish.contents = targetFinishAfterStartImpulse;
                }

                // processIntervalFinish is told whether this boundary closes a day or the period, which matters for
                // daily out-of-sequence totals.
                var isDayOrPeriodEnd = (nextBoundary == nextDayBoundaryDate) || (nextBoundary == periodFinish);
                // Receives the boundary's starting and finishing lists, including synthetic
                // actuals and the activities closed in step 13.
                processIntervalFinish(parameters, diff, events, scheduleInputs, engineBuffers, forwardPassOutput, actMinRemainingBeforeStall, actDailyOutOfSequenceProgress, getTargetFinish, startingActivities, finishingActivities, startingEarlyActivities, finishingEarlyActivities, earlyActuals, oosProgresses, oosConsumptionInstants, drivingPaths, drivingPathsSequence, actOosProgressRecoveryBuffer, backwardPassOutputA, backwardPassOutputB, maxProjectFinish, currTargetFinish, currDrivingPaths, currDrivingPathsFirstEvtIdx, nextBoundary, isDayOrPeriodEnd);

                if (normallyExecutingActivities.Count > 0)
                {
                    // Only normally executing activities are recorded as consuming duration over
                    // the interval; out-of-sequence consumption is kept in
                    // actDailyOutOfSequenceProgress.
                    consumptionIntervals.Add(new DurationConsumptionInterval(intervalStart, nextBoundary, normallyExecutingActivities.ToArray()));
                }

                if (nextBoundary >= nextReportingMin.contents)
                {
                    // The fraction is the share of the period covered; for example periodStart 0,
                    // nextBoundary 4800 and periodInvLength 1/9600 give 0.5.
                    reportFraction.Invoke((nextBoundary - periodStart) * periodInvLength);

                    // nextReportingMin moves forward by whole reporting units until it passes the
                    // boundary, so an interval spanning several units reports once. For example
                    // 1440 with unit 1440 and boundary 4000 becomes 2880, then 4320.
                    while (nextBoundary >= nextReportingMin.contents)
                    {
                        nextReportingMin.contents = nextReportingMin.contents + periodReportingUnit;
                    }
                }

                // The loop ends once the boundary reaches periodFinish, before the cancellation
                // check.
                if (nextBoundary >= periodFinish)
                {
                    break;
                }

                // Cancellation is checked on every eighth pass, when numSamples is a multiple of
                // 8, and not after the final pass, which has already broken out.
                if ((numSamples.contents & 7) == 0) { token.ThrowIfCancellationRequested(); }

                // The boundary becomes the next interval's start; the actuals dated there were
                // already taken in steps 11 and 12.
                intervalStart = nextBoundary;
            }
        }
    }
}
