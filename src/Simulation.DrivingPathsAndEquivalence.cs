using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using UtilFs.Collections;
using Primavera.Scheduling;

namespace Da {

public static partial class Simulation {

/// Indices of the activities whose start or finish is weakly critical and
/// whose exists flag is set.
public static int[] getDrivingPaths<a>(
  ScheduleInputs<a> schedule, BackwardPassOutput backwardPass)
{
  var actStartIsWeaklyCriticalArr = backwardPass.actStartIsWeaklyCritical;
  var actFinishIsWeaklyCriticalArr = backwardPass.actFinishIsWeaklyCritical;
  var actInputs = schedule.activities;
  var list = new List<int>();
  // The result is in ascending index order, which the cache comparisons rely on.
  for (int j = 0; j < actStartIsWeaklyCriticalArr.rawArrayUnsafe.Length; j++)
  {
    bool weaklyCritical;
    if (actStartIsWeaklyCriticalArr.rawArrayUnsafe[j] || actFinishIsWeaklyCriticalArr.rawArrayUnsafe[j]) {
      var actInput = actInputs.rawArrayUnsafe[j];
      // ExistsBit is the sign bit alone, so this tests only the top bit of the flag field.
      weaklyCritical = (actInput.exists_activityConstraint & ScheduleInputs.ExistsBit) != 0;
    } else weaklyCritical = false;
    if (weaklyCritical) list.Add(j);
  }
  return list.ToArray();
}

/// Returns true if `cached` contains all elements of `drivingPaths` and all the
/// additional elements are associated with completed activities.
internal static bool areDrivingPathsEquivalentToCached(int[] drivingPaths, TypedIndexArray<ActivityInputs> currActivities, int[] cached, Unit unitVar)
{
  bool equiv = true;
  int i = 0, j = 0;
  // Both arrays must be sorted ascending, as `getDrivingPaths` produces them. That ordering gives
  // a single merge pass.
  while (equiv && i < cached.Length && j < drivingPaths.Length)
  {
    int cachedItem = cached[i], itemToCheck = drivingPaths[j];
    if (cachedItem == itemToCheck)
    {
      // cachedItem and itemToCheck matched, move to comparing next items
      i++;
      j++;
    }
    else if (itemToCheck < cachedItem)
    {
      // drivingPaths has an item not found in cached, so sets are different
      equiv = false;
    }
    else
    {
      // The extra item in cached must belong to a completed activity.
      var act = currActivities.rawArrayUnsafe[cachedItem];
      // An extra cached activity is only tolerated when it has an actual finish; int.MaxValue
      // means it is not finished.
      equiv = act.actualFinish < int.MaxValue;
      i++;
      // No need to increment j; already checked that itemToCheck > cachedItem.
    }
  }
  // Even if we exhausted one of the lists, check actualFinish of remaining elements
  if (equiv && j == drivingPaths.Length)
  {
    // After all of `drivingPaths` has matched, the remaining cached items must also be completed
    // activities.
    while (equiv && i < cached.Length)
    {
      int cachedItem = cached[i];
      var act = currActivities.rawArrayUnsafe[cachedItem];
      equiv = act.actualFinish < int.MaxValue;
      i++;
    }
  }
  // Fails if some item of `drivingPaths` never found a match in `cached`.
  return equiv && j == drivingPaths.Length;
}

/// Searches for a driving path set equivalent to `drivingPaths` in `cache`.
/// Comparing each pair of sequences has a complexity of the sum of the lengths
/// of the sequences (recall the sequences are ordered).
public static FSharpValueOption<int> tryGetCachedDrivingPathsId<a>(
  List<int[]> cache, int[] drivingPaths, ScheduleInputs<a> currInputs)
{
  var currActivities = currInputs.activities;
  int i = 0;
  bool notFound = true;
  while (notFound && i < cache.Count)
  {
    int[] c = cache[i];
    bool equiv;
    // Quick short circuit: if c is smaller than drivingPaths, not all members
    // of drivingPaths are in c.
    if (c.Length < drivingPaths.Length) equiv = false;
    // Otherwise, check whether sets draw the same path, possibly across
    // snapshot revisions.
    else equiv = areDrivingPathsEquivalentToCached(drivingPaths, currActivities, c, null);
    if (equiv) notFound = false;
    else i++;
  }
  // Returns the index of the first equivalent set in `cache`.
  return notFound ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(i);
}

/// `true` if both backward passes mark the same activities as weakly critical,
/// except for activities that were weakly critical before and are now
/// completed, or whose exists flag is not set.
public static bool areDrivingPathsEquivalent<a>(
  BackwardPassOutput prevBackwardPass,
  BackwardPassOutput currBackwardPass,
  ScheduleInputs<a> currInputs)
{
  var prevActStartIsWeaklyCriticalArr = prevBackwardPass.actStartIsWeaklyCritical;
  var prevActFinishIsWeaklyCriticalArr = prevBackwardPass.actFinishIsWeaklyCritical;
  var currActStartIsWeaklyCriticalArr = currBackwardPass.actStartIsWeaklyCritical;
  var currActFinishIsWeaklyCriticalArr = currBackwardPass.actFinishIsWeaklyCritical;
  var actInputs = currInputs.activities;
  bool equiv = true;
  int j = 0;
  while (j < prevActStartIsWeaklyCriticalArr.rawArrayUnsafe.Length && equiv)
  {
    bool prevCritical = prevActStartIsWeaklyCriticalArr.rawArrayUnsafe[j] || prevActFinishIsWeaklyCriticalArr.rawArrayUnsafe[j];
    bool currCritical = currActStartIsWeaklyCriticalArr.rawArrayUnsafe[j] || currActFinishIsWeaklyCriticalArr.rawArrayUnsafe[j];
    if (prevCritical != currCritical)
    {
      var actInput = actInputs.rawArrayUnsafe[j];
      // Only a loss of criticality by a finished activity is tolerated. A gain of criticality is
      // never excused this way.
      if (prevCritical && actInput.actualFinish < int.MaxValue)
      {
        // This activity was completed in the previously simulated revision.
        equiv = true;
      }
      else
      {
        // A change is ignored when the activity's exists flag is not set, matching the filter
        // in `getDrivingPaths`.
        bool exists = (actInput.exists_activityConstraint & ScheduleInputs.ExistsBit) != 0;
        // Return false if TF (including FF) flags are different and the activity exists.
        equiv = !exists;
      }
    }
    j++;
  }
  return equiv;
}

/// Like `areDrivingPathsEquivalent`, but the previous driving paths are given
/// as a set of activity indices (see `getDrivingPaths`).
public static bool areDrivingPathsEquivalentAfterRevisions<a>(
  HashSet<int> prevDrivingPaths,
  BackwardPassOutput currBackwardPass,
  ScheduleInputs<a> currInputs)
{
  var currActStartIsWeaklyCriticalArr = currBackwardPass.actStartIsWeaklyCritical;
  var currActFinishIsWeaklyCriticalArr = currBackwardPass.actFinishIsWeaklyCritical;
  var actInputs = currInputs.activities;
  bool equiv = true;
  int j = 0;
  while (j < currActStartIsWeaklyCriticalArr.rawArrayUnsafe.Length && equiv)
  {
    var actInput = actInputs.rawArrayUnsafe[j];
    bool prevCritical = prevDrivingPaths.Contains(j);
    // The same filter as `getDrivingPaths` is applied, so the result compares against the index
    // set that `getDrivingPaths` produces.
    bool currCritical =
      (currActStartIsWeaklyCriticalArr.rawArrayUnsafe[j] ||
      currActFinishIsWeaklyCriticalArr.rawArrayUnsafe[j]) &&
      (actInput.exists_activityConstraint & ScheduleInputs.ExistsBit) != 0;
    if (prevCritical != currCritical)
    {
      if (prevCritical && actInput.actualFinish < int.MaxValue)
      {
        // This activity was completed in the previously simulated revision.
        equiv = true;
      }
      else equiv = false;
    }
    j++;
  }
  return equiv;
}

/// <summary>
/// Maps 0, 1 and 2 to the three criticalities; any other value throws.
/// </summary>
internal static Criticality toSimEnumerated(int n) => n switch { 0 => Criticality.Critical, 1 => Criticality.NearCritical, 2 => Criticality.NonCritical, _ => throw new Exception("impossible") };

/// Whether both recovery details hold the same progresses and early actuals
/// per activity.
internal static bool areRecoveryDetailsEquivalent(Dictionary<int, (int, int, bool, bool, bool)> actuals1ByActId, Dictionary<int, (short, bool)> progresses1ByActId, RecoveryDetails details2, RecoveryDetails details1, Unit unitVar)
{
  // Equal lengths together with the removal of each matched entry below make this a one-to-one
  // matching. Any leftover or duplicate entry fails the check.
  if (details1.progresses.Length != details2.progresses.Length || details2.earlyActuals.Length != details1.earlyActuals.Length) return false;
  // The dictionaries are owned by the caller and reused between calls, so they are cleared first.
  progresses1ByActId.Clear();
  // Add throws when two progresses in `details1` share an activity id.
  foreach (var progress in details1.progresses) progresses1ByActId.Add(progress.activityId, (progress.progressAmount, progress.hasImpact));
  if (!ArrayModule.ForAll(
    FuncConvert.FromFunc<OutOfSequenceActivityProgress, bool>(progress2 =>
    {
      var found = progresses1ByActId.TryGetValue(progress2.activityId, out var tuple);
      var equiv = found && tuple.Item1 == progress2.progressAmount && tuple.Item2 == progress2.hasImpact;
      // Dispose of remaining candidates because they won't be needed after this.
      if (equiv) progresses1ByActId.Remove(progress2.activityId);
      return equiv;
    }),
    details2.progresses
  )) return false;
  actuals1ByActId.Clear();
  // Add throws when two early actuals in `details1` share an activity id.
  foreach (var actual in details1.earlyActuals) actuals1ByActId.Add(actual.activityId, (actual.forecast, actual.workingTimeDelta, actual.isStart, actual.forcedStart, actual.hasImpact));
  return ArrayModule.ForAll(FuncConvert.FromFunc<EarlyActual, bool>(actual2 => {
      var found = actuals1ByActId.TryGetValue(actual2.activityId, out var tuple);
      var equiv = found && tuple.Item1 == actual2.forecast && tuple.Item2 == actual2.workingTimeDelta
        && tuple.Item3 == actual2.isStart && tuple.Item4 == actual2.forcedStart && tuple.Item5 == actual2.hasImpact;
      // Dispose of remaining candidates because they won't be needed after this.
      if (equiv) actuals1ByActId.Remove(actual2.activityId);
      return equiv;
    }),
    details2.earlyActuals
  );
}

/// Equality of bit representation of simulation events but ignoring `Id`
/// fields, whose value is not meaningful.
public static bool areSimEventSequencesEquivalent(
  SimulationEvent[] simEvents1,
  SimulationEvent[] simEvents2)
{
  // Zip needs equal lengths, and sequences of different lengths are never equivalent.
  if (simEvents1.Length != simEvents2.Length) return false;
  // Since an activity's ID is irrelevant in an equivalent sequence, a map from
  // the IDs of the first sequence to the equivalent IDs in the second sequence
  // is accumulated to check whether a later sequence is equal to the first one.
  var actStatesByActId = new Dictionary<int, (IntervalStatus, Criticality)>();
  var startingEarlyActIdsData = new Dictionary<int, (bool, bool)>();
  var finishingEarlyActIdsData = new Dictionary<int, (bool, bool)>();
  var actuals1ByActId = new Dictionary<int, (int, int, bool, bool, bool)>();
  var progresses1ByActId = new Dictionary<int, (short, bool)>();
  return ArrayModule.ForAll(
    FuncConvert.FromFunc<Tuple<SimulationEvent, SimulationEvent>, bool>(
      pair => areSimEventsEquivalent(
        actStatesByActId,
        startingEarlyActIdsData,
        finishingEarlyActIdsData,
        actuals1ByActId,
        progresses1ByActId,
        pair)),
    ArrayModule.Zip(simEvents1, simEvents2)
  );
}

/// Useful to compare simulations calculated with different settings and check
/// consistency (see `areSimEventSequencesEquivalent`).
public static SimulationEvent[] normalizeSimEvents(SimulationEvent[] simEvents)
{
  var actStatesByActId = new Dictionary<int, (IntervalStatus, Criticality)>();
  // The chunk predicate carries activity states across calls through `actStatesByActId`, so events
  // are grouped in sequence order.
  var chunks = UtilFs.Collections.Array.chunk(
    FuncConvert.FromFunc<SimulationEvent, SimulationEvent, bool>(
      (x, y) => areInSameSimEventsChunk(actStatesByActId, x, y)),
    simEvents
  );
  return ArrayModule.MapIndexed(
    FuncConvert.FromFunc<int, SimulationEvent[], SimulationEvent>(
      (i, chunk) => normalizeSimEventsChunk(i, chunk)),
    chunks
  );
}

public static PostprocessedDrivingPathsInterval[] postprocessPathsSequence(
  TypedIndexArray<SimulationEvent> events,
  TypedIndexArray<int[]> paths,
  DrivingPathsInterval[] sequence)
{
  var seq = new List<PostprocessedDrivingPathsInterval>();
  var newActivities = new HashSet<int>();
  int prevHigh = -1;
  bool prevSpan = false;
  // Whether any event between both ids (inclusive) is a progress or recovery.
  bool spansEvents(int fromId, int toId)
  {
    bool spans = false;
    // Both ends are inclusive. For example, from 3 to 5 checks events 3, 4 and 5.
    for (int k = fromId; k <= toId; k++)
    {
      var status = events.rawArrayUnsafe[k].intervalStatus;
      spans = spans || status.IsProgressed || status.IsRecovered;
    }
    return spans;
  }
  for (int i = 0; i < sequence.Length; i++)
  {
    var item = sequence[i];
    var drivingPaths = paths.rawArrayUnsafe[item.pathsId];
    var lowerBound = item.lowerBoundEventId_dataDate;
    var upperBound = item.upperBoundEventId_dataDate;
    int low, high;
    bool boundsSpan;
    if (lowerBound.IsSome && upperBound.IsSome)
    {
      int lowerId = lowerBound.Value, upperId = upperBound.Value;
      var lowerEvent = events.rawArrayUnsafe[lowerId];
      bool hasNewActivities;
      if (lowerEvent.intervalStatus.IsFinishedEarly && i > 0)
      {
        // Activities on the current driving paths but not on the previous ones.
        newActivities.Clear();
        newActivities.UnionWith(drivingPaths);
        foreach (int actId in paths.rawArrayUnsafe[sequence[i-1].pathsId]) newActivities.Remove(actId);
        hasNewActivities = newActivities.Count > 0;
      }
      else hasNewActivities = false;
      low = lowerEvent.start;
      // A finish-early event widens the boundary to the whole event interval only when it brought
      // activities onto the driving paths that were not on the previous ones; otherwise the
      // boundary is the event's start.
      high = hasNewActivities ? lowerEvent.finish : lowerEvent.start;
      boundsSpan = spansEvents(lowerId, upperId);
    }
    else if (lowerBound.IsNone && upperBound.IsSome)
    {
      // Without a lower bound the paths hold from the start of the first event, so `events` must
      // not be empty.
      low = events.rawArrayUnsafe[0].start;
      high = events.rawArrayUnsafe[0].start;
      boundsSpan = spansEvents(0, upperBound.Value);
    }
    else if (lowerBound.IsNone && upperBound.IsNone)
    {
      low = events.rawArrayUnsafe[0].start;
      high = events.rawArrayUnsafe[0].start;
      boundsSpan = true;
    }
    else throw new Exception("impossible");
    if (i > 0)
    {
      var prev = sequence[i-1];
      // Each interval is emitted one step late, once the next item fixes its end. When the next
      // item collapses to a point (low == high), the previous interval keeps its own upper bound;
      // otherwise it ends at the next item's lower bound.
      seq.Add(new PostprocessedDrivingPathsInterval(prev.pathsId, prev.lowerBoundEventId_dataDate, low == high ? prev.upperBoundEventId_dataDate : item.lowerBoundEventId_dataDate, prevHigh, high, prevSpan));
    }
    prevHigh = high;
    prevSpan = boundsSpan;
  }
  {
    // Only reached with a non-empty `sequence`; an empty one has no last element. The final
    // interval runs from the previous high to the finish of the last event, so it always closes at
    // the end of the simulation.
    var item = sequence[sequence.Length-1];
    seq.Add(new PostprocessedDrivingPathsInterval(item.pathsId, item.lowerBoundEventId_dataDate, item.upperBoundEventId_dataDate, prevHigh, events.rawArrayUnsafe[events.rawArrayUnsafe.Length-1].finish, prevSpan));
  }
  return seq.ToArray();
}

/// Consumes the out-of-sequence progress accumulated in
/// `actDailyOutOfSequenceProgress`: each activity's remaining duration is
/// reduced by its progress, but not below its permanent impact. The consumed
/// durations are recorded in `actOosProgressRecoveryBuffer` and
/// `oosConsumptionInstants`.
internal static void consumeOutOfSequenceProgress(Customization.CustomizedDiff diff, ScheduleInputs<Types.UnifiedCalendarVersion>
scheduleInputs, Dictionary<int, int> actDailyOutOfSequenceProgress,
  List<OutOfSequenceDurationConsumptionInstant> oosConsumptionInstants,
  List<(int, int)> actOosProgressRecoveryBuffer,
  int intervalFinish, Unit unitVar)
{
  foreach (KeyValuePair<int, int> actIdRemTime in actDailyOutOfSequenceProgress)
  {
    var act = scheduleInputs.activities.rawArrayUnsafe[actIdRemTime.Key];
    var remainingDurationAfterOosProg = act.remainingDuration - actIdRemTime.Value;
    var permanentImpact = diff.activities.oosPermanentImpacts.rawArrayUnsafe[actIdRemTime.Key];
    // Progress never cuts the remaining duration below the permanent impact. For example, with
    // remaining 10, progress 7 and impact 5, the result is 5 and 5 is consumed.
    var newRemainingDuration = remainingDurationAfterOosProg < permanentImpact
      ? permanentImpact
      : remainingDurationAfterOosProg;
    // Nothing is recorded when the duration already sits at the permanent impact.
    if (act.remainingDuration != newRemainingDuration)
    {
      var consumed = act.remainingDuration - newRemainingDuration;
      actOosProgressRecoveryBuffer.Add(
        (actIdRemTime.Key, consumed)
      );
      act.remainingDuration = newRemainingDuration;
      // Sets the flag bit for a remaining duration of zero and clears it otherwise. The two masks
      // are complements over the same six bits.
      act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte)(
        newRemainingDuration == 0
          ? act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes | 0b00_10_0_0_0_0
          : act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b11_01_1_1_1_1);
      oosConsumptionInstants.Add(
        new OutOfSequenceDurationConsumptionInstant(
          intervalFinish,
          actIdRemTime.Key,
          (short)consumed
        )
      );
    }
  }
  // Processed everything in the buffer.
  actDailyOutOfSequenceProgress.Clear();
}

/// Records the activities starting or finishing early, drops the
/// out-of-sequence progress of finishing activities and assigns their actual
/// dates as of `intervalFinish`.
internal static void assignIntervalActuals(
  ScheduleInputs<Types.UnifiedCalendarVersion> scheduleInputs,
  ForwardPassOutput forwardPassOutput,
  Dictionary<int, int> actDailyOutOfSequenceProgress,
  List<int> startingActivities,
  List<int> finishingActivities,
  HashSet<(int, int)> startingEarlyActivities,
  HashSet<(int, int)> finishingEarlyActivities,
  int intervalFinish, Unit unitVar)
{
  foreach (int actId in startingActivities)
  {
    var remEarlyStart = forwardPassOutput.actRemEarlyStarts.rawArrayUnsafe[actId];
    if (remEarlyStart > intervalFinish) startingEarlyActivities.Add((actId, remEarlyStart));
  }
  foreach (var actId in finishingActivities)
  {
    // A finishing activity's pending out-of-sequence progress is dropped so that it will not be
    // consumed later.
    actDailyOutOfSequenceProgress.Remove(actId);
    var remEarlyFinish = forwardPassOutput.actRemEarlyFinishes.rawArrayUnsafe[actId];
    if (remEarlyFinish > intervalFinish) finishingEarlyActivities.Add((actId, remEarlyFinish));
  }

  // Actual dates are assigned only after the early checks above, which read the forward-pass
  // output alone.
  foreach (var actId in startingActivities)
  {
    scheduleInputs.activities.rawArrayUnsafe[actId].actualStart = intervalFinish;
  }
  // Finishing activities that have no actual start yet also start at
  // `intervalFinish`.
  foreach (var actId in finishingActivities)
  {
    var act = scheduleInputs.activities.rawArrayUnsafe[actId];
    // An existing actual start is kept; int.MaxValue marks "no actual date".
    if (!(act.actualStart < int.MaxValue)) act.actualStart = intervalFinish;
    act.actualFinish = intervalFinish;
    act.remainingDuration = 0;
    // Clears the same flag bit that `consumeOutOfSequenceProgress` sets when the remaining
    // duration drops to zero.
    act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes &= 0b11_01_1_1_1_1;
  }
}
}

}
