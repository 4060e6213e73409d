/*
 * Applies one revision to the shared schedule inputs and builds the revision list's row for it. It
 * first finds the activity the revision changed. For a structure change, it instead takes every
 * activity that was added or removed, or that sits at either end of an added or removed
 * relationship. A revision with neither, unless it is a calendar edit, is applied and gives null.
 * Otherwise it takes the least total float of the touched activities, applies the revision and
 * measures again, then pairs the two floats with the case's change and a display code.
 */
using System.Linq;
using Da.Shared;
using Da.Views;
using Primavera.Scheduling;

namespace Da
{
    public static partial class Simulation
    {
        /// <summary>
        /// Applies one revision to the driver's inputs and, for a kind the revision list annotates,
        /// gives its row: the total float (working minutes) of the activity it changed, scheduled
        /// with the driver's buffers before and after it, the change it made, and its code. A
        /// structure change shows the least float of the activities it touches.
        /// </summary>
        internal static (SyntheticEventKind kind, ScheduleRevisionProps props)? applyAnnotatedRevision(Engine.Settings settings,
            DelayCalculation.StructureAnalyzedDataset analyzed, ScheduleInputs<Types.UnifiedCalendarVersion> inputs, ScheduleCalculationBuffers buffers,
            ForwardPassOutput forwardPass, BackwardPassOutput backwardPass, SyntheticEvent revision)
        {
            var unified = analyzed.loaded.unifiedSchedule;
            var codes = unified.activities.codes.rawArrayUnsafe;
            var rels = unified.relationships.rels.rawArrayUnsafe;
            // -1 marks revisions without a single activity: structure changes, calendar edits and
            // any case not listed.
            var activity = revision switch
            {
                SyntheticEvent.CalendarReassigned e => e.Item.activityId,
                SyntheticEvent.ActivityTypeChanged e => e.Item.activityId,
                SyntheticEvent.ConstraintChanged e => e.Item.activityId,
                SyntheticEvent.ActualStartImproperlyChanged e => e.Item.activityId,
                SyntheticEvent.ActualFinishImproperlyChanged e => e.Item.activityId,
                SyntheticEvent.ForecastDurationChanged e => e.Item.activityId,
                SyntheticEvent.SuspendResumeChanged e => e.Item.activityId,
                SyntheticEvent.ActivityWbsNodeChanged e => e.Item.activityId,
                SyntheticEvent.ActivityNameChanged e => e.Item.activityId,
                SyntheticEvent.LagChanged e => e.Item.activityId,
                _ => -1,
            };
            // Non-null only for a structure change.
            var batch = (revision as SyntheticEvent.StructureChanged)?.Item.batch;
            // Example: a batch that removes activity 5 and adds relationship 9 from 3 to 5 first
            // gives [5, 3, 5], and Distinct turns that into [5, 3].
            var touched = batch == null ? new[] { activity }
                : batch.activityExistenceChanges.Select(c => c.Item1)
                    .Concat(batch.relationshipExistenceChanges.SelectMany(c => new[] { rels[c.Item1].predecessor, rels[c.Item1].successor })).Distinct().ToArray();
            // There is no activity to read float from, so the revision is applied without
            // scheduling, and null tells the caller there is no row.
            if (activity < 0 && batch == null && revision is not SyntheticEvent.CalendarEdited)
            {
                applySyntheticEvent(unified, analyzed.loaded.snapshots, analyzed.structures, inputs, revision);
                return null;
            }

            // A local function, so the same touched set is scored before and after the change;
            // each call reschedules into the shared buffers and overwrites backwardPass.
            int leastFloat()
            {
                // A calendar edit touches only -1, so it skips scheduling and both of its floats
                // are int.MaxValue.
                if (touched.All(a => a < 0))
                    return int.MaxValue;
                Engine.schedule(settings, inputs, buffers, forwardPass, backwardPass);
                // Each touched activity is read at its finish total float, and the minimum becomes
                // the row's float.
                return touched.Where(a => a >= 0).Select(a => backwardPass.actFinishTotalFloats.rawArrayUnsafe[a]).DefaultIfEmpty(int.MaxValue).Min();
            }
            var lag = revision as SyntheticEvent.LagChanged;
            // The float, duration and lag are captured here, before the revision changes inputs; 0
            // is used when there is no activity or lag.
            var (floatBefore, durationBefore, lagBefore) = (leastFloat(), activity < 0 ? 0 : inputs.activities.rawArrayUnsafe[activity].remainingDuration,
                lag == null ? 0 : inputs.lags.rawArrayUnsafe[lag.Item.relationshipId]);
            // Changes inputs in place, so the second leastFloat call schedules the revised inputs.
            applySyntheticEvent(unified, analyzed.loaded.snapshots, analyzed.structures, inputs, revision);
            var floats = new FloatAnnotation(floatBefore, leastFloat());
            // A structure change is named by all its touched activities' codes, joined with
            // commas.
            var code = activity >= 0 ? codes[activity] : string.Join(", ", touched.Where(a => a >= 0).Select(a => codes[a]));
            AnnotatedSyntheticEvent annotated;
            switch (revision)
            {
                case SyntheticEvent.StructureChanged:
                    // Item2 is true for an addition and false for a removal, which gives the added
                    // and removed activity counts, then the same for relationships.
                    var counts = new StructureChangeCounts(batch.activityExistenceChanges.Count(c => c.Item2), batch.activityExistenceChanges.Count(c => !c.Item2),
                        batch.relationshipExistenceChanges.Count(c => c.Item2), batch.relationshipExistenceChanges.Count(c => !c.Item2));
                    // Structure changes return here with their counts as target props and their
                    // own kind.
                    return (SyntheticEventKind.StructureChangedKind,
                        new ScheduleRevisionProps(new AnnotatedSyntheticEvent.AnnotatedStructureChanged(floats), new RevisionTargetProps.StructureChange(counts), code));
                case SyntheticEvent.CalendarEdited edited:
                    var calendar = edited.Item.calendarId;
                    // Counts the activities on the edited calendar whose exists bit is set, read
                    // after the edit has been applied.
                    var numActivities = inputs.activities.rawArrayUnsafe.Count(a => a.calendarId == calendar && (a.exists_activityConstraint & ScheduleInputs.ExistsBit) != 0);
                    annotated = new AnnotatedSyntheticEvent.AnnotatedCalendarEdited(new CalendarEditAnnotation(numActivities));
                    // The row shows the calendar version's name rather than an activity code.
                    code = unified.calendars.calendarVersions.rawArrayUnsafe[edited.Item.calendarVersionId].name;
                    break;
                case SyntheticEvent.CalendarReassigned:
                    annotated = new AnnotatedSyntheticEvent.AnnotatedCalendarReassigned(floats);
                    break;
                case SyntheticEvent.ActivityTypeChanged:
                    annotated = new AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged(floats);
                    break;
                case SyntheticEvent.ConstraintChanged:
                    annotated = new AnnotatedSyntheticEvent.AnnotatedConstraintChanged(floats);
                    break;
                case SyntheticEvent.ActualStartImproperlyChanged:
                    annotated = new AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged(floats);
                    break;
                case SyntheticEvent.ActualFinishImproperlyChanged:
                    annotated = new AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged(floats);
                    break;
                case SyntheticEvent.ForecastDurationChanged:
                    // Pairs the remaining duration read before the change with the value after it.
                    annotated = new AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged(new ChangeAnnotation<DurationChange>(
                        new DurationChange(durationBefore, inputs.activities.rawArrayUnsafe[activity].remainingDuration), floats.beforeFloat, floats.afterFloat));
                    break;
                case SyntheticEvent.SuspendResumeChanged:
                    annotated = new AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged(floats);
                    break;
                case SyntheticEvent.ActivityWbsNodeChanged:
                    annotated = new AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged(floats);
                    break;
                case SyntheticEvent.ActivityNameChanged:
                    annotated = new AnnotatedSyntheticEvent.AnnotatedActivityNameChanged(floats);
                    break;
                // Only LagChanged reaches this branch, because revisions without an activity
                // already returned, so lag is non-null here.
                default:
                    var rel = rels[lag.Item.relationshipId];
                    annotated = new AnnotatedSyntheticEvent.AnnotatedLagChanged(new ChangeAnnotation<LagChange>(
                        new LagChange(lagBefore, inputs.lags.rawArrayUnsafe[lag.Item.relationshipId]), floats.beforeFloat, floats.afterFloat));
                    // A lag row is named by its relationship's ends, predecessor first.
                    code = codes[rel.predecessor] + " - " + codes[rel.successor];
                    break;
            }
            // The list's other revisions have no counts to sort by: only structure changes carry target props.
            return (new SyntheticEventKind(annotated.Tag, 0), new ScheduleRevisionProps(annotated, null, code));
        }
    }
}
