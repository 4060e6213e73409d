/*
 * Applies schedule edits, given as synthetic events, to a mutable set of scheduling inputs, and
 * supports comparing and hashing results. applySyntheticEvent takes one event at a time and writes
 * into the ScheduleInputs it is given, sometimes through a per-kind helper. Many edits flip bits
 * in packed integer or byte fields, keep side dictionaries in step with those bits, or read values
 * back from a snapshot chosen by id. Two comparers reduce a pair of critical sets, given either as
 * dictionaries or as engine id sets with float arrays, to Different, SameElementsButOverweight or
 * Same. getTargetFinish picks the finish minute a backward pass aims at, and the remaining methods
 * order driving path intervals and hash a CachedGo field by field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Primavera;
using Primavera.Scheduling;
using Primavera.Scheduling.Calendars;
using Da.Shared;

namespace Da;

public static partial class Simulation
{
    /// <summary>
    /// Sets with different counts are Different at once. Otherwise every key of A is looked up in
    /// B, and floats are compared through F# generic equality, so TValue needs no IEquatable
    /// constraint. A missing key outweighs any float mismatch. Example: A={1:0,2:30} with
    /// B={1:0,2:45} gives SameElementsButOverweight, and with B={1:0,3:30} gives Different.
    /// </summary>
    internal static CriticalSetStatus compareCriticalSets<TKey, TValue>(
        Dictionary<TKey, TValue> criticalSetA, Dictionary<TKey, TValue> criticalSetB
    ) where TKey : notnull
    {
        if (criticalSetA.Count != criticalSetB.Count)
        {
            return CriticalSetStatus.Different;
        }

        // Both flags start true and can only be cleared; the loop visits all of A without stopping
        // early.
        var elementSetsAreSame = true;
        var criticalSetsHaveSameTotalFloat = true;

        // for the sets to be identical, we need to prove that each element of one is present in the other
        // (and the inverse must also be true, but this follows from the first check)
        foreach (var (elementId, totalFloatMinutes) in criticalSetA)
        {
            // TryGetValue tests membership and fetches B's float in one lookup. Floats are
            // compared only for keys present in both sets, and once a mismatch is found the guard
            // skips further equality calls.
            if (!criticalSetB.TryGetValue(elementId, out var otherTotalFloatMinutes))
            {
                elementSetsAreSame = false;
            }
            else if (criticalSetsHaveSameTotalFloat && !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(totalFloatMinutes, otherTotalFloatMinutes))
            {
                criticalSetsHaveSameTotalFloat = false;
            }
        }
        // Element mismatch is matched first, so a Different result hides any float difference.
        return (elementSetsAreSame, criticalSetsHaveSameTotalFloat) switch
        {
            (false, _    ) => CriticalSetStatus.Different,
            (true , false) => CriticalSetStatus.SameElementsButOverweight,
            (true , true ) => CriticalSetStatus.Same,
        };
    }

    /// <summary>
    /// Makes the same decision as compareCriticalSets for engine output, where the sets carry only
    /// ids and each float is read from the matching array using the id as index. Every id in
    /// setIdsA indexes both arrays, so both arrays must be long enough for all of them. Example:
    /// ids {4,9} in both sets, with index 9 holding 0 in A and 60 in B, gives
    /// SameElementsButOverweight.
    /// </summary>
    internal static CriticalSetStatus compareCriticalSetsFromEngineOutput(
        HashSet<int> setIdsA, int[] actStartTotalFloatA, HashSet<int> setIdsB, int[] actStartTotalFloatB
    )
    {
        if (setIdsA.Count != setIdsB.Count)
        {
            return CriticalSetStatus.Different;
        }

        // These flags record differences, so they start false, the reverse of the flags in
        // compareCriticalSets.
        var setsAreDifferent = false;
        var totalFloatIsDifferent = false;

        foreach (var element in setIdsA)
        {
            // The || keeps a flag set once it turns true and skips the Contains lookup after that.
            // The float comparison on the next line still runs for each element, including ones
            // not in setIdsB.
            setsAreDifferent = setsAreDifferent || !setIdsB.Contains(element);
            totalFloatIsDifferent = totalFloatIsDifferent || actStartTotalFloatA[element] != actStartTotalFloatB[element];
        }
        // As in compareCriticalSets, differing elements take precedence over differing float.
        return (setsAreDifferent, totalFloatIsDifferent) switch
        {
            (true , _    ) => CriticalSetStatus.Different,
            (false, true ) => CriticalSetStatus.SameElementsButOverweight,
            (false, false) => CriticalSetStatus.Same,
        };
    }

    /// <summary>
    /// Handles a ConstraintChanged event. It writes the packed constraint and the constrained flag
    /// into the activity's inputs and stores the constraint object. It also keeps
    /// topoSortedAlapActivityIds in step when the activity moves into or out of
    /// as-late-as-possible. The cast throws InvalidCastException for any other event kind;
    /// applySyntheticEvent calls it only for ConstraintChanged and passes null for unitVar.
    /// </summary>
    internal static void applyConstraintChanged(TypedIndexArray<ScheduleStructure.TopologicalOrder> structures, ScheduleInputs<Types.UnifiedCalendarVersion> schedule, SyntheticEvent @event, Unit unitVar)
    {
      ConstraintChangedEvent constraintChange = ((SyntheticEvent.ConstraintChanged) @event).item;
      ActivityInputs activityInput = schedule.activities.rawArrayUnsafe[constraintChange.activityId];
      // The low three bits of exists_activityConstraint hold the constraint type. The old type is
      // read here, before the field is overwritten below.
      bool wasAsLateAsPossible = (activityInput.exists_activityConstraint & 7) == (int) ActivityConstraintType.AsLateAsPossible;
      // The new state comes from the event's constraint object, not from packedConstraint.
      bool isAsLateAsPossible = constraintChange.constraint.Equals((object) ActivityConstraint.AsLateAsPossible, LanguagePrimitives.GenericEqualityComparer);
      // Existence is saved first so the overwrite below can carry it over.
      bool exists = (activityInput.exists_activityConstraint & ScheduleInputs.ExistsBit) != 0;
      int packedConstraint = constraintChange.packedConstraint;
      byte flags = activityInput.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes;
      bool wasStartedInFuture = (flags & 8) != 0;
      bool wasFinishedInFuture = (flags & 16) != 0;
      // The whole field is replaced by packedConstraint. int.MinValue, which has only the sign bit
      // set, is added back when the activity existed; every other bit comes from packedConstraint.
      activityInput.exists_activityConstraint = (exists ? int.MinValue : 0) | packedConstraint;
      byte keptFlags = (byte) (flags | (wasStartedInFuture ? 8 : 0) | (wasFinishedInFuture ? 16 : 0));
      int updatedFlags;
      // Bit value 4 (isConstrained) is set when the type in the low three bits of packedConstraint
      // is nonzero, and cleared with mask 251 otherwise. Bits 8 and 16 read above keep their
      // values. Example: packedConstraint 3 sets the flag, and 0 clears it.
      if ((packedConstraint & 7) > 0)
        updatedFlags = keptFlags | 4;
      else
        updatedFlags = keptFlags & 251;
      activityInput.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte) updatedFlags;
      schedule.activityConstraints.rawArrayUnsafe[constraintChange.activityId] = constraintChange.constraint;
      // Leaving as-late-as-possible only needs the id removed from the ALAP list. List.Remove
      // drops the first occurrence and does nothing if the id is absent.
      if (wasAsLateAsPossible && !isAsLateAsPossible)
      {
        schedule.topoSortedAlapActivityIds.Remove(constraintChange.activityId);
        return;
      }
      // Entering as-late-as-possible inserts the id at a place derived from its topological
      // position in the schedule's current structure. If the activity stays ALAP or stays
      // non-ALAP, the list is left as it is.
      if (!wasAsLateAsPossible && isAsLateAsPossible)
      {
        TypedIndexArray<int> topoPositions = structures.rawArrayUnsafe[schedule.structureId].topoPositions;
        int position = topoPositions.rawArrayUnsafe[constraintChange.activityId];
        // FindIndex returns the first entry that the IsPositionedAfter predicate accepts for this
        // position, or -1 when none does.
        int index = schedule.topoSortedAlapActivityIds.FindIndex(new Predicate<int>(new Simulation.IsPositionedAfter(topoPositions, position).Invoke));
        // With no match the id is appended. Otherwise it goes ahead of the matching entry: a match
        // at index 2 of [a,b,c] gives [a,b,id,c].
        if (index == -1)
        {
          schedule.topoSortedAlapActivityIds.Add(constraintChange.activityId);
          return;
        }
        schedule.topoSortedAlapActivityIds.Insert(index, constraintChange.activityId);
      }
    }

    /// <summary>
    /// Handles a SuspendResumeChanged event by keeping activitySuspendResumeDates and the lowest
    /// flag bit (hasSuspension) in step. If either date is present, the pair is stored and the bit
    /// set; if both are absent, the entry is removed and the bit cleared.
    /// </summary>
    internal static void applySuspendResumeChanged(ScheduleInputs<Types.UnifiedCalendarVersion> schedule, SyntheticEvent @event, Unit unitVar)
    {
      SuspendResumeChangedEvent suspendResumeChange = ((SyntheticEvent.SuspendResumeChanged) @event).item;
      FSharpValueOption<int> suspendDate = suspendResumeChange.suspendDate;
      FSharpValueOption<int> resumeDate = suspendResumeChange.resumeDate;
      ActivityInputs activityInput;
      // Tag 0 is ValueNone for an F# value option, so this branch runs when at least one date is
      // given.
      if (suspendDate.Tag != 0 || resumeDate.Tag != 0)
      {
        // A missing side is stored as int.MinValue. For example, suspend 480 with no resume gives
        // (480, int.MinValue).
        int suspendMinutes;
        if (suspendDate.Tag == 0)
        {
          suspendMinutes = int.MinValue;
        }
        else
        {
          suspendMinutes = suspendDate.Item;
        }
        int resumeMinutes;
        if (resumeDate.Tag == 0)
        {
          resumeMinutes = int.MinValue;
        }
        else
        {
          resumeMinutes = resumeDate.Item;
        }
        // Indexer assignment adds or overwrites, so a repeated event replaces the earlier pair.
        schedule.activitySuspendResumeDates[suspendResumeChange.activityId] = new ValueTuple<int, int>(suspendMinutes, resumeMinutes);
        activityInput = schedule.activities.rawArrayUnsafe[suspendResumeChange.activityId];
        activityInput.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte) ((uint) activityInput.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes | 1U);
      }
      else
      {
        // Removing the entry and clearing the lowest bit with mask 254 together mark the activity
        // as not suspended. Remove on an absent id is a no-op.
        schedule.activitySuspendResumeDates.Remove(suspendResumeChange.activityId);
        activityInput = schedule.activities.rawArrayUnsafe[suspendResumeChange.activityId];
        activityInput.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte) ((uint) activityInput.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 254U);
      }
    }

    /// <summary>
    /// Handles a LagChanged event. The relationship is kept twice: in predecessorRelationships at
    /// the relationship id, and in successorRelationships at an index mapped from that id. The
    /// hasLag bit is set or cleared in both copies before the lag and its remaining value are
    /// stored.
    /// </summary>
    internal static void applyLagChanged(Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, ScheduleInputs<Types.UnifiedCalendarVersion> schedule, SyntheticEvent @event, Unit unitVar)
    {
      LagChangedEvent lagChange = ((SyntheticEvent.LagChanged) @event).item;
      // Any nonzero lag, positive or negative, counts as having a lag.
      bool hasLag = lagChange.lag != 0;
      // A ref is taken so the bit change writes directly into the array element, and the same
      // reference is later passed to the remaining-lag computation.
      ref RelationshipInputs predecessor = ref schedule.predecessorRelationships.rawArrayUnsafe[lagChange.relationshipId];
      if (!hasLag)
      {
        // ~HasLagBit is every bit except bit 29, the hasLag bit set by HasLagBit below.
        predecessor.exists_ignored_hasLag_unused_isFinal_relType_id = predecessor.exists_ignored_hasLag_unused_isFinal_relType_id & ~ScheduleInputs.HasLagBit;
      }
      else
      {
        predecessor.exists_ignored_hasLag_unused_isFinal_relType_id = predecessor.exists_ignored_hasLag_unused_isFinal_relType_id | ScheduleInputs.HasLagBit;
      }
      RelationshipInputs[] successorRelationships = schedule.successorRelationships;
      // successorIndexByPredecessor maps the relationship id to the slot of the same relationship
      // in successorRelationships.
      int successorIndex = unifiedSchedule.relationships.successorIndexByPredecessor.rawArrayUnsafe[lagChange.relationshipId];
      ref RelationshipInputs successor = ref successorRelationships[successorIndex];
      if (!hasLag)
      {
        successor.exists_ignored_hasLag_unused_isFinal_relType_id = successor.exists_ignored_hasLag_unused_isFinal_relType_id & ~ScheduleInputs.HasLagBit;
      }
      else
      {
        successor.exists_ignored_hasLag_unused_isFinal_relType_id = successor.exists_ignored_hasLag_unused_isFinal_relType_id | ScheduleInputs.HasLagBit;
      }
      // The raw lag is written first. remLags is computed afterwards from the schedule, the
      // activity named by the event, and the predecessor entry, which already carries the updated
      // hasLag bit.
      schedule.lags.rawArrayUnsafe[lagChange.relationshipId] = lagChange.lag;
      schedule.remLags.rawArrayUnsafe[lagChange.relationshipId] = Primavera.Scheduling.Engine.computeRemainingLagWithInputs(schedule, schedule.activities.rawArrayUnsafe[lagChange.activityId], predecessor);
    }

    /// <summary>
    /// Applies one synthetic event to schedule in place, dispatching on the event's union case.
    /// Constraint, suspend/resume and lag changes go to their own helpers. Values that must be
    /// restored, such as remaining durations or node names, are read from snapshots using the
    /// event's snapshot id.
    /// </summary>
    internal static void applySyntheticEvent(Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, TypedIndexArray<Types.ScheduleSnapshot> snapshots, TypedIndexArray<ScheduleStructure.TopologicalOrder> structures, ScheduleInputs<Types.UnifiedCalendarVersion> schedule, SyntheticEvent @event)
    {
      switch (@event)
      {
        case SyntheticEvent.StructureChanged structureChanged:
          StructureChangedEvent structureChange = structureChanged.item;
          // A single structure change batch is applied against the snapshot named by the event.
          applyStructureChangeBatch(unifiedSchedule, schedule, snapshots.rawArrayUnsafe[structureChange.snapshotId], structureChange.batch);
          break;
        case SyntheticEvent.StructureInverted structureInverted:
          StructureInvertedEvent inversion = structureInverted.item;
          Types.ScheduleSnapshot invertedSnapshot = snapshots.rawArrayUnsafe[inversion.snapshotId];
          ScheduleStructure.StructureChangeBatch[] batches = inversion.batches;
          // The batches are applied in array order, all against the same snapshot.
          for (int batchIndex = 0; batchIndex < batches.Length; ++batchIndex)
          {
            applyStructureChangeBatch(unifiedSchedule, schedule, invertedSnapshot, batches[batchIndex]);
          }
          // After the batches, the schedule switches to the target structure's id and topological
          // order. The ALAP list is then re-sorted with that order's key so it follows the new
          // structure.
          ScheduleStructure.TopologicalOrder topologicalOrder = structures.rawArrayUnsafe[inversion.structureId];
          schedule.structureId = inversion.structureId;
          schedule.topoSortedActivityIds = topologicalOrder.topoSortedActivityIds;
          ResizeArray.sortBy<int, int>(new Simulation.AlapSortKey(topologicalOrder), schedule.topoSortedAlapActivityIds);
          break;
        case SyntheticEvent.CalendarEdited calendarEdited:
          CalendarEditedEvent calendarEdit = calendarEdited.item;
          // The processed calendar and its version are both copied from the unified schedule into
          // the calendar's slot, so the two stay paired.
          schedule.calendars.rawArrayUnsafe[calendarEdit.calendarId] = unifiedSchedule.calendars.processedCalendars.rawArrayUnsafe[calendarEdit.processedCalendarId];
          schedule.calendarVersions.rawArrayUnsafe[calendarEdit.calendarId] = unifiedSchedule.calendars.calendarVersions.rawArrayUnsafe[calendarEdit.calendarVersionId];
          break;
        case SyntheticEvent.CalendarReassigned calendarReassigned:
          ActivityCalendarReassignedEvent reassignment = calendarReassigned.item;
          schedule.activities.rawArrayUnsafe[reassignment.activityId].calendarId = reassignment.calendarId;
          break;
        case SyntheticEvent.ActivityTypeChanged activityTypeChanged:
          ActivityTypeChangedEvent typeChange = activityTypeChanged.item;
          ActivityInputs retypedActivity = schedule.activities.rawArrayUnsafe[typeChange.activityId];
          ActivityType activityType = typeChange.activityType;
          // Clearing the low three bits and adding the type replaces only the type. The type value
          // must fit in three bits for the predsOffset part above it to stay intact.
          retypedActivity.predsOffset_activityType = (retypedActivity.predsOffset_activityType & ~7) + (int) activityType;
          // int.MaxValue in actualFinish marks an activity with no actual finish. Such an activity
          // gets its remaining duration back from the snapshot; a finished one gets 0.
          if (retypedActivity.actualFinish >= int.MaxValue)
          {
            retypedActivity.remainingDuration = snapshots.rawArrayUnsafe[typeChange.snapshotId].activityRemainingDuration.rawArrayUnsafe[retypedActivity.id];
            break;
          }
          retypedActivity.remainingDuration = 0;
          break;
        case SyntheticEvent.ConstraintChanged:
          applyConstraintChanged(structures, schedule, @event, null);
          break;
        case SyntheticEvent.ActualStartImproperlyChanged startImproperlyChanged:
          ActualStartImproperlyChangedEvent startChange = startImproperlyChanged.item;
          ActivityInputs startedActivity = schedule.activities.rawArrayUnsafe[startChange.activityId];
          FSharpValueOption<int> actualStart = startChange.actualStart;
          // Clearing the start (ValueNone) also clears any actual finish and restores the
          // snapshot's remaining duration. If there was no finish, only the start changes.
          if (actualStart.Tag == 0)
          {
            startedActivity.actualStart = int.MaxValue;
            if (startedActivity.actualFinish < int.MaxValue)
            {
              startedActivity.actualFinish = int.MaxValue;
              startedActivity.remainingDuration = snapshots.rawArrayUnsafe[startChange.snapshotId].activityRemainingDuration.rawArrayUnsafe[startedActivity.id];
              break;
            }
            break;
          }
          int newActualStart = actualStart.Item;
          startedActivity.actualStart = newActualStart;
          // A finish earlier than the new start, or activity type code 1 or 2, sets the finish to
          // the new start with zero remaining; for those type codes this happens even if the
          // activity had no finish. Example: start 600 with finish 480 gives finish 600, while an
          // unfinished type-0 activity keeps finish int.MaxValue.
          if (startedActivity.actualFinish < newActualStart || (startedActivity.predsOffset_activityType & 7) == 1 || (startedActivity.predsOffset_activityType & 7) == 2)
          {
            startedActivity.actualFinish = newActualStart;
            startedActivity.remainingDuration = 0;
            break;
          }
          break;
        case SyntheticEvent.ActualFinishImproperlyChanged finishImproperlyChanged:
          ActualFinishImproperlyChangedEvent finishChange = finishImproperlyChanged.item;
          ActivityInputs finishedActivity = schedule.activities.rawArrayUnsafe[finishChange.activityId];
          FSharpValueOption<int> actualFinish = finishChange.actualFinish;
          // Clearing the finish (ValueNone) leaves the start unchanged and restores the remaining
          // duration from the snapshot.
          if (actualFinish.Tag == 0)
          {
            finishedActivity.actualFinish = int.MaxValue;
            finishedActivity.remainingDuration = snapshots.rawArrayUnsafe[finishChange.snapshotId].activityRemainingDuration.rawArrayUnsafe[finishedActivity.id];
            break;
          }
          int newActualFinish = actualFinish.Item;
          finishedActivity.actualFinish = newActualFinish;
          finishedActivity.remainingDuration = 0;
          // A finished activity has zero remaining. The start moves to the finish if it is later
          // than the new finish, including an unset start held as int.MaxValue, or if the type
          // code is 1 or 2. Example: no start and finish 900 gives start 900.
          if (finishedActivity.actualStart > newActualFinish || (finishedActivity.predsOffset_activityType & 7) == 1 || (finishedActivity.predsOffset_activityType & 7) == 2)
          {
            finishedActivity.actualStart = newActualFinish;
            break;
          }
          break;
        case SyntheticEvent.ForecastDurationChanged forecastDurationChanged:
          ForecastDurationChangedEvent durationChange = forecastDurationChanged.item;
          ActivityInputs forecastActivity = schedule.activities.rawArrayUnsafe[durationChange.activityId];
          // The forecast becomes the remaining duration only while the activity is unfinished; a
          // finished activity keeps 0.
          if (forecastActivity.actualFinish >= int.MaxValue)
          {
            forecastActivity.remainingDuration = durationChange.forecastDuration;
            break;
          }
          forecastActivity.remainingDuration = 0;
          break;
        case SyntheticEvent.SuspendResumeChanged:
          applySuspendResumeChanged(schedule, @event, null);
          break;
        case SyntheticEvent.ActivityWbsNodeChanged activityWbsNodeChanged:
          ActivityWbsNodeChangedEvent wbsNodeChange = activityWbsNodeChanged.item;
          schedule.activityWbsNodes.rawArrayUnsafe[wbsNodeChange.activityId] = wbsNodeChange.wbsNodeId;
          break;
        case SyntheticEvent.ActivityNameChanged activityNameChanged:
          ActivityNameChangedEvent activityNameChange = activityNameChanged.item;
          schedule.activityNames.rawArrayUnsafe[activityNameChange.activityId] = activityNameChange.name;
          break;
        case SyntheticEvent.ActivityExternalEarlyStartChanged earlyStartChanged:
          ActivityExternalEarlyStartChangedEvent earlyStartChange = earlyStartChanged.item;
          FSharpValueOption<ExternalEarlyStartDate> externalEarlyStart = earlyStartChange.externalEarlyStart;
          // Removing the date also clears bit value 2 (hasExternalEarlyStart) with mask 253.
          if (externalEarlyStart.Tag == 0)
          {
            schedule.activityExternalEarlyStarts.Remove(earlyStartChange.activityId);
            ActivityInputs clearedActivity = schedule.activities.rawArrayUnsafe[earlyStartChange.activityId];
            clearedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte) ((uint) clearedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 253U);
            break;
          }
          schedule.activityExternalEarlyStarts[earlyStartChange.activityId] = externalEarlyStart.Item;
          ActivityInputs externallyStartedActivity = schedule.activities.rawArrayUnsafe[earlyStartChange.activityId];
          int externalStartFlags;
          // The date is stored either way, but bit value 2 is set only when the event says
          // external relationships are active. The flag therefore needs both a stored date and the
          // active switch.
          if (earlyStartChange.areExternalRelationshipsActive)
          {
            externalStartFlags = externallyStartedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes | 2;
          }
          else
          {
            externalStartFlags = externallyStartedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 253;
          }
          externallyStartedActivity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte) externalStartFlags;
          break;
        case SyntheticEvent.LagChanged:
          applyLagChanged(unifiedSchedule, schedule, @event, null);
          break;
        case SyntheticEvent.WbsNodeAddedOrRemoved nodeAddedOrRemoved:
          WbsNodeAddedOrRemovedEvent wbsNodeChangeOfExistence = nodeAddedOrRemoved.item;
          // The node's name is refreshed from the snapshot together with its existence flag, for
          // additions and removals alike.
          schedule.wbsNodeExists.rawArrayUnsafe[wbsNodeChangeOfExistence.wbsNodeId] = wbsNodeChangeOfExistence.exists;
          schedule.wbsNodeNames.rawArrayUnsafe[wbsNodeChangeOfExistence.wbsNodeId] = snapshots.rawArrayUnsafe[wbsNodeChangeOfExistence.snapshotId].wbsNodeName.rawArrayUnsafe[wbsNodeChangeOfExistence.wbsNodeId];
          break;
        case SyntheticEvent.WbsNodeNameChanged wbsNodeNameChanged:
          WbsNodeNameChangedEvent wbsNodeNameChange = wbsNodeNameChanged.item;
          schedule.wbsNodeNames.rawArrayUnsafe[wbsNodeNameChange.wbsNodeId] = wbsNodeNameChange.name;
          break;
        case SyntheticEvent.StartToStartLagModeChanged startToStartLagModeChanged:
          StartToStartLagModeChangedEvent lagModeChange = startToStartLagModeChanged.item;
          // Any mode other than the ignore mode sets this flag to false.
          schedule.ignoreRetainedLogicForStartToStart = lagModeChange.mode == StartToStartLagMode.IgnoreStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling;
          break;
        case SyntheticEvent.AreExternalRelationshipsActiveChanged activeChanged:
          AreExternalRelationshipsActiveChangedEvent activeChange = activeChanged.item;
          // Only activities with a stored external early start have bit value 2 toggled, which
          // matches the rule used when a single date is set. The schedule-wide switch is stored
          // after the loop.
          foreach (KeyValuePair<int, ExternalEarlyStartDate> externalEarlyStartEntry in schedule.activityExternalEarlyStarts)
          {
            ActivityInputs activityWithExternalStart = schedule.activities.rawArrayUnsafe[externalEarlyStartEntry.Key];
            int activeFlags;
            if (activeChange.isActive)
            {
              activeFlags = activityWithExternalStart.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes | 2;
            }
            else
            {
              activeFlags = activityWithExternalStart.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 253;
            }
            activityWithExternalStart.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes = (byte) activeFlags;
          }
          schedule.areExternalRelationshipsActive = activeChange.isActive;
          break;
        case SyntheticEvent.ProgressedSchedulingModeChanged schedulingModeChanged:
          ProgressedSchedulingModeChangedEvent schedulingModeChange = schedulingModeChanged.item;
          // Only ProgressOverride sets the flag; every other mode value clears it.
          schedule.useProgressOverride = schedulingModeChange.mode == ProgressedSchedulingMode.ProgressOverride;
          break;
        // Event kinds not listed above leave the schedule unchanged.
        default:
          break;
      }
    }

    /// <summary>
    /// Picks the finish minute a backward pass targets. For an activity target, it returns the
    /// actual finish if there is one, otherwise the forward pass's actRemEarlyFinishes entry, and 0
    /// if the activity's exists bit is clear. For any other target it returns the forward pass's
    /// projectFinish.
    /// </summary>
    public static int getTargetFinish<TCalendarVersion>(Primavera.Scheduling.Engine.BackwardPassTarget target, ScheduleInputs<TCalendarVersion> scheduleInputs, ForwardPassOutput forwardPass)
    {
      if (target is Primavera.Scheduling.Engine.BackwardPassTarget.Activity activityTarget)
      {
        int activityId = activityTarget.Item;
        if ((scheduleInputs.activities.rawArrayUnsafe[activityId].exists_activityConstraint & ScheduleInputs.ExistsBit) != 0)
        {
          // int.MaxValue marks no actual finish, so the forward-pass value is used instead.
          if (scheduleInputs.activities.rawArrayUnsafe[activityId].actualFinish >= int.MaxValue)
          {
            TypedIndexArray<int> actRemEarlyFinishes = forwardPass.actRemEarlyFinishes;
            return actRemEarlyFinishes.rawArrayUnsafe[activityId];
          }
          return scheduleInputs.activities.rawArrayUnsafe[activityId].actualFinish;
        }
        return 0;
      }
      return forwardPass.projectFinish;
    }

    /// <summary>
    /// Orders intervals by driving path, then start, then finish, then isFrozen (false before
    /// true).
    /// </summary>
    internal static int compareDrivingPathsIntervals(
        PostprocessedDrivingPathsInterval @this,
        PostprocessedDrivingPathsInterval obj,
        Unit unitVar) {
        // we return at the first comparison resolving to not equal
        var result1 = @this.drivingPathId.CompareTo(obj.drivingPathId);
        if (result1 != 0) return result1;
        // Comparing with (a > b) - (a < b) yields -1, 0 or 1 without the overflow a plain
        // subtraction could hit at extreme minute values.
        var result2 = (@this.startMinute > obj.startMinute ? 1 : 0) - (@this.startMinute < obj.startMinute ? 1 : 0);
        if (result2 != 0) return result2;
        var result3 = (@this.finishMinute > obj.finishMinute ? 1 : 0) - (@this.finishMinute < obj.finishMinute ? 1 : 0);
        if (result3 != 0) return result3;
        return (@this.isFrozen ? 1 : 0) - (obj.isFrozen ? 1 : 0);
    }

    /// <summary>
    /// Uses the same key order and tie-breaking as compareDrivingPathsIntervals; the two must
    /// change together for sorting to stay consistent.
    /// </summary>
    internal static int compareDrivingPathsIntervalsWith(
        IComparer comp,
        PostprocessedDrivingPathsInterval @this,
        PostprocessedDrivingPathsInterval objTemp,
        int n,
        Unit unitVar) {
        // A result carried in from an earlier comparison that is not equal is returned unchanged.
        if (n != 0) return n;
        var result1 = @this.drivingPathId.CompareTo(objTemp.drivingPathId);
        if (result1 != 0) return result1;
        var result2 = (@this.startMinute > objTemp.startMinute ? 1 : 0) - (@this.startMinute < objTemp.startMinute ? 1 : 0);
        if (result2 != 0) return result2;
        var result3 = (@this.finishMinute > objTemp.finishMinute ? 1 : 0) - (@this.finishMinute < objTemp.finishMinute ? 1 : 0);
        if (result3 != 0) return result3;
        return (@this.isFrozen ? 1 : 0) - (objTemp.isFrozen ? 1 : 0);
    }

    /// <summary>
    /// Hashes a CachedGo by folding its fields into one int in a fixed order. Collection and object
    /// fields go through F#'s generic hash with comp, while startMinute, finishMinute and
    /// snapshotId are mixed in as plain ints. Moving any line changes every hash, because each step
    /// depends on the previous result.
    /// </summary>
    internal static int hashCachedGo(
        IEqualityComparer comp,
        CachedGo @this,
        Unit unitVar) {
        // Each step adds the value, the hash shifted left by 6, and the hash shifted right by 2
        // (arithmetic, keeping the sign) to a fixed constant; in the default unchecked context
        // these additions wrap. Example: combine(0, 5) = -1640531527 + 5 = -1640531522.
        static int combine(int hash, int value) => -1640531527 + (value + ((hash << 6) + (hash >> 2)));

        int hash = 0;
        hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.activityFinishedEvents));
        hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.activityStartedEvents));
        hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.stableOnFinishMinuteSwitchbacks));
        hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.outOfSequenceDurationConsumptionInstants));
        hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.durationConsumptionIntervals));
        hash = combine(hash, @this.startMinute);
        hash = combine(hash, @this.finishMinute);
        hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.drivingPathsIntervals));
        hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.activityEventIds));
        hash = combine(hash, @this.snapshotId);
        hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.events));
        return hash;
    }
}
