/*
 * Turns parsed P6 schedules into one unified dataset, then works out per-period structures,
 * revision events and diffs. createLoadedDataset sorts the schedules by data date and gives
 * activities, WBS nodes, calendars, calendar versions, names and relationships ids shared across
 * all projects through Ids. It then fills one column array per attribute for each snapshot,
 * indexed by those ids. analyzeStructure compares each pair of consecutive snapshots, records
 * which activities and relationships appear or disappear, and chooses topological orders, then
 * appends revisionEvents. partition turns each period into a CustomizedDiff holding the progress
 * starts and finishes. Several records implement IStructuralEquatable by passing the call on to
 * their ordinary record equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Primavera;
using Primavera.Scheduling;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;
using Da.Shared;

namespace Da
{
    public static partial class DelayCalculation
    {
        internal partial struct SnapshotFacet
        {
            internal readonly int _tag;
        }

        public sealed partial class WbsOutputs
        {
            public WbsOutputs(TypedIndexArray<int> nodeRemStarts, TypedIndexArray<int> nodeValuesB, TypedIndexArray<int> nodeValuesC,
                TypedIndexArray<int> nodeValuesD, TypedIndexArray<List<CriticalInterval>> nodeCriticalIntervals, List<CriticalInterval> criticalIntervals)
            {
                // The nodeRemStarts argument is stored as nodeRemStartsValues; the other arguments
                // keep their names.
                nodeRemStartsValues = nodeRemStarts;
                this.nodeValuesB = nodeValuesB;
                this.nodeValuesC = nodeValuesC;
                this.nodeValuesD = nodeValuesD;
                this.nodeCriticalIntervals = nodeCriticalIntervals;
                this.criticalIntervals = criticalIntervals;
            }

            /// <summary>
            /// The order of these fields defines both equality and the hash, and both sides are
            /// built in this same order.
            /// </summary>
            object[] fields() => new object[] { nodeRemStartsValues, nodeValuesB, nodeValuesC, nodeValuesD, nodeCriticalIntervals, criticalIntervals };

            /// <summary>
            /// The F# generic equality comparer compares nested arrays by their elements, not by
            /// reference.
            /// </summary>
            public bool Equals(WbsOutputs other) => Equals(other, LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// The object arrays are compared element by element with comp, so each field uses its
            /// own structural equality.
            /// </summary>
            public bool Equals(object other, IEqualityComparer comp) =>
                other is WbsOutputs that && ((IStructuralEquatable)fields()).Equals(that.fields(), comp);

            public int GetHashCode(IEqualityComparer comp) => ((IStructuralEquatable)fields()).GetHashCode(comp);
        }

        /// <summary>A span of minutes during which a WBS node is critical.</summary>
        public readonly record struct CriticalInterval(int start, int finish);

        /// <summary>
        /// The projects of an analysis set, oldest data date first: snapshots[i], projectInfos[i]
        /// and xers[i] are the same project, and i is the snapshot's projectId. Dates are minutes
        /// from baseDate.
        /// </summary>
        public sealed record LoadedDataset(
            Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule,
            TypedIndexArray<Types.ScheduleSnapshot> snapshots,
            TypedIndexArray<Types.ProjectInfoSDA> projectInfos,
            TypedIndexArray<Schedule> xers,
            (int projectIdx, int count)[] hiddenRdaActivities,
            DateTime baseDate) : IStructuralEquatable
        {
            /// <summary>
            /// comp is ignored and C# record equality is used. Each member is compared with
            /// EqualityComparer.Default, so array members such as hiddenRdaActivities are compared
            /// by reference.
            /// </summary>
            public bool Equals(object other, IEqualityComparer comp) => Equals(other as LoadedDataset);

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>Why an analysis set could not be loaded: the file and the parser's message.</summary>
        public sealed record LoadFailureInfo(string file, string message) : IStructuralEquatable
        {
            /// <summary>
            /// comp is ignored here, the same as in LoadedDataset.
            /// </summary>
            public bool Equals(object other, IEqualityComparer comp) => Equals(other as LoadFailureInfo);

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>
        /// The loaded set with its network structures and, per period (between snapshots p and p+1),
        /// the structure it starts with and the revisions made at its end.
        /// </summary>
        public sealed record StructureAnalyzedDataset(
            LoadedDataset loaded,
            TypedIndexArray<ScheduleStructure.TopologicalOrder> structures,
            TypedIndexArray<ScheduleStructure.StructuredProject> periodStructures,
            TypedIndexArray<SyntheticEvent[]> periodRevisions);

        /// <summary>The analysed set with one customised diff per period.</summary>
        public sealed record PartitionedDataset(TypedIndexArray<Customization.CustomizedDiff> diffs, StructureAnalyzedDataset analyzed) : IStructuralEquatable
        {
            /// <summary>
            /// comp is ignored here too; diffs and analyzed are compared by record equality.
            /// </summary>
            public bool Equals(object other, IEqualityComparer comp) => Equals(other as PartitionedDataset);

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        static TypedIndexArray<T> typedIndexArray<T>(T[] items) => new TypedIndexArray<T>(items);

        /// <summary>Gives each distinct key the next id, in the order keys are first seen.</summary>
        sealed class Ids<TKey>
        {
            /// <summary>
            /// The dictionary and the list always hold the same keys; keys[id] gives back the key
            /// behind an id.
            /// </summary>
            internal readonly Dictionary<TKey, int> byKey = new Dictionary<TKey, int>();
            internal readonly List<TKey> keys = new List<TKey>();

            internal int get(TKey key)
            {
                if (!byKey.TryGetValue(key, out var id))
                {
                    // Ids are dense and start at 0. get("a") gives 0, get("b") gives 1, and
                    // get("a") again gives 0 without adding anything.
                    id = keys.Count;
                    byKey.Add(key, id);
                    keys.Add(key);
                }
                return id;
            }
        }

        /// <summary>A WBS node's key across snapshots: the codes below the project node, "" for the project node.</summary>
        static Dictionary<int, string> wbsKeys(Schedule xer)
        {
            // Maps each WBS id in this file to its code path, so that nodes from different files
            // can be matched.
            var nodes = xer.WbsNodes.rawArrayUnsafe.ToDictionary(n => n.Id);
            var keys = new Dictionary<int, string>();
            string key(WbsNode node) =>
                keys.TryGetValue(node.Id, out var k) ? k
                : keys[node.Id] = nodes.TryGetValue(node.ParentId, out var parent) ? key(parent) + "/" + node.Code : "";
            foreach (var node in nodes.Values)
                key(node);
            return keys;
        }

        /// <summary>
        /// Builds a text fingerprint of a calendar from its work-week shifts, its exceptions sorted
        /// by date, and its four conversion factors. Two calendars with the same name and the same
        /// fingerprint share one version.
        /// </summary>
        static string calendarContent(Calendar cal) =>
            string.Join(";", cal.WorkWeek.Select(day => string.Join(",", day.Select(s => $"{s.StartMinute}-{s.FinishMinute}"))))
            + "|" + string.Join(";", cal.Exceptions.OrderBy(e => e.Key).Select(e => e.Key.ToString("yyyyMMdd") + ":" + string.Join(",", e.Value.Select(s => $"{s.StartMinute}-{s.FinishMinute}"))))
            + "|" + cal.ConversionFactors.HoursPerDay + "," + cal.ConversionFactors.HoursPerWeek + "," + cal.ConversionFactors.HoursPerMonth + "," + cal.ConversionFactors.HoursPerYear;

        /// <summary>
        /// Unifies the projects of an analysis set (one per schedule) and builds their snapshots:
        /// activities are matched by code, WBS nodes by their code path, calendars by name and
        /// relationships by their ends and type. Relationships to activities outside a project
        /// are left out. Hidden resource-dependent activities are counted per project.
        /// </summary>
        internal static LoadedDataset createLoadedDataset(Schedule[] schedules)
        {
            // OrderBy is stable, so projects with the same data date keep the order they were
            // given in.
            var xers = schedules.OrderBy(x => x.Project.DataDate).ToArray();
            // The base is midnight of the earliest plan start or data date across all projects,
            // and every minute value is measured from it. A date one day later at 08:00 gives
            // 1920.
            var baseDate = xers.Min(x => x.Project.PlanStart < x.Project.DataDate ? x.Project.PlanStart : x.Project.DataDate).Date;
            int minutes(DateTime date) => (int)(date - baseDate).TotalMinutes;
            // none is the value used when a date is absent, either int.MaxValue or int.MinValue
            // depending on the caller.
            int minutesOr(FSharpValueOption<DateTime> date, int none) => date.IsSome ? minutes(date.Item) : none;

            var names = new Ids<string>();
            var actIds = new Ids<string>();
            var wbsIds = new Ids<string>();
            var calIds = new Ids<string>();
            var relIds = new Ids<(int pred, int succ, RelationshipType type)>();
            var versions = new Ids<(int cal, string content)>();
            var versionCalendars = new List<Calendar>();
            // The empty key is reserved first so that it gets id 0, the project node that
            // UnifiedWbsNodes and the projectName lookup expect.
            wbsIds.get("");
            var xerWbsKeys = xers.Select(wbsKeys).ToArray();
            // First pass: collects every key from every file so that all ids are known before any
            // snapshot's arrays are sized.
            foreach (var (xer, keys) in xers.Zip(xerWbsKeys))
            {
                foreach (var key in keys.Values)
                    wbsIds.get(key);
                foreach (var cal in xer.Calendars.rawArrayUnsafe)
                {
                    var known = versions.keys.Count;
                    // A version is new when get returns the previous count. Only the first
                    // calendar with a given name and content is kept as that version's calendar.
                    if (versions.get((calIds.get(cal.Name), calendarContent(cal))) == known)
                        versionCalendars.Add(cal);
                }
                // Maps this file's activity ids to codes, so that only relationships with both
                // ends in this file are given an id.
                var codes = xer.Activities.rawArrayUnsafe.ToDictionary(a => a.Id, a => a.Code);
                foreach (var act in xer.Activities.rawArrayUnsafe)
                    actIds.get(act.Code);
                foreach (var rel in xer.Relationships.rawArrayUnsafe)
                    if (codes.TryGetValue(rel.PredecessorId, out var pred) && codes.TryGetValue(rel.SuccessorId, out var succ))
                        relIds.get((actIds.get(pred), actIds.get(succ), rel.Type));
            }

            // Relationship ids in successor order, so that each activity's predecessors are contiguous.
            var relKeys = relIds.keys.OrderBy(r => r.succ).ThenBy(r => r.pred).ThenBy(r => r.type).ToArray();
            // Maps each key to its new, successor-ordered id, for the second pass.
            var relIdByKey = relKeys.Select((key, id) => (key, id)).ToDictionary(r => r.key, r => r.id);
            var successorIndexByPredecessor = new int[relKeys.Length];
            // Records, for each relationship id, its slot when the list is sorted by predecessor.
            // With id0=(pred 2, succ 1) and id1=(pred 1, succ 3), predecessor order puts id1
            // first, giving the result [1, 0].
            foreach (var (id, slot) in relKeys.Select((r, id) => (r, id)).OrderBy(r => r.r.pred).ThenBy(r => r.r.succ).ThenBy(r => r.r.type).Select((r, slot) => (r.id, slot)))
                successorIndexByPredecessor[id] = slot;
            // Each version carries its calendar id, version id, calendar name, conversion factors
            // and the first calendar seen with that content.
            var calendarVersions = versions.keys.Select((v, id) =>
                new Types.UnifiedCalendarVersion(v.cal, id, calIds.keys[v.cal], versionCalendars[id].ConversionFactors, versionCalendars[id])).ToArray();

            var nAct = actIds.keys.Count;
            var nRel = relKeys.Length;
            var nWbs = wbsIds.keys.Count;
            var snapshots = new Types.ScheduleSnapshot[xers.Length];
            var projectInfos = new Types.ProjectInfoSDA[xers.Length];
            var hiddenRda = new List<(int, int)>();
            // Second pass: one snapshot per project, each column indexed by the unified ids and
            // sized to the totals across the whole set.
            for (var p = 0; p < xers.Length; p++)
            {
                var xer = xers[p];
                var wbsOfXer = xerWbsKeys[p];
                var wbsExists = new bool[nWbs];
                var wbsName = Enumerable.Repeat(-1, nWbs).ToArray();
                string projectName = null;
                foreach (var node in xer.WbsNodes.rawArrayUnsafe)
                {
                    // Nodes from this file take the ids of their code paths; nodes absent from the
                    // file keep false and -1.
                    var id = wbsIds.get(wbsOfXer[node.Id]);
                    wbsExists[id] = true;
                    wbsName[id] = names.get(node.Name);
                    // The first node with id 0, the project node, names the project; ShortName is
                    // used when there is none.
                    projectName ??= id == 0 ? node.Name : null;
                }
                projectInfos[p] = new Types.ProjectInfoSDA(xer.Project.ShortName, projectName ?? xer.Project.ShortName);

                // Calendars that this file lacks stay null, which lets revisionEvents skip them.
                var calendarVersion = new Types.UnifiedCalendarVersion[calIds.keys.Count];
                var calendarOfXerId = new Dictionary<int, int>();
                foreach (var cal in xer.Calendars.rawArrayUnsafe)
                {
                    calendarOfXerId[cal.Id] = calIds.get(cal.Name);
                    // The lookup finds an existing version, because the first pass registered
                    // every calendar with its content.
                    calendarVersion[calIds.get(cal.Name)] = calendarVersions[versions.get((calIds.get(cal.Name), calendarContent(cal)))];
                }

                // In all these columns, int.MaxValue marks a missing actual date and -1 a missing
                // reference.
                var exists = new bool[nAct];
                var calendarId = Enumerable.Repeat(-1, nAct).ToArray();
                var type = new ActivityType[nAct];
                var constraint = Enumerable.Repeat(ActivityConstraint.NoConstraint, nAct).ToArray();
                var packedConstraint = new int[nAct];
                var originalDuration = new int[nAct];
                var remainingDuration = new int[nAct];
                var actualStart = Enumerable.Repeat(int.MaxValue, nAct).ToArray();
                var actualFinish = Enumerable.Repeat(int.MaxValue, nAct).ToArray();
                var wbsNode = Enumerable.Repeat(-1, nAct).ToArray();
                var name = Enumerable.Repeat(-1, nAct).ToArray();
                var xerIds = Enumerable.Repeat(-1, nAct).ToArray();
                var suspendResume = new Dictionary<int, (int, int)>();
                var externalEarlyStarts = new Dictionary<int, ExternalEarlyStartDate>();
                var explicitExternalEarlyStarts = new Dictionary<int, int>();
                var alap = new List<int>();
                var codes = new Dictionary<int, int>();
                var hiddenRdaCount = 0;
                foreach (var act in xer.Activities.rawArrayUnsafe)
                {
                    // If two activities in one file share a code, the later one overwrites the
                    // earlier one in every column.
                    var id = actIds.get(act.Code);
                    codes[act.Id] = id;
                    exists[id] = true;
                    // A calendar missing from the file falls back to the project's, as ScheduleInputs.ofSchedule does.
                    calendarId[id] = calendarOfXerId.TryGetValue(act.CalendarId, out var cal) || calendarOfXerId.TryGetValue(xer.Project.DefaultCalendarId, out cal) ? cal : -1;
                    type[id] = act.ActivityType;
                    constraint[id] = act.Constraint;
                    // The constraint is packed relative to the same baseDate as the other minute
                    // values.
                    packedConstraint[id] = ScheduleInputs.packConstraint(act.Constraint, baseDate);
                    originalDuration[id] = act.OriginalDuration;
                    remainingDuration[id] = act.RemainingDuration;
                    actualStart[id] = minutesOr(act.ActualStart, int.MaxValue);
                    actualFinish[id] = minutesOr(act.ActualFinish, int.MaxValue);
                    wbsNode[id] = wbsOfXer.TryGetValue(act.WbsId, out var wbsKey) ? wbsIds.get(wbsKey) : -1;
                    name[id] = names.get(act.Name);
                    xerIds[id] = act.Id;
                    if (act.SuspendDate.IsSome || act.ResumeDate.IsSome)
                        suspendResume[id] = (minutesOr(act.SuspendDate, int.MinValue), minutesOr(act.ResumeDate, int.MinValue));
                    if (act.ExternalEarlyStart.IsSome)
                    {
                        externalEarlyStarts[id] = new ExternalEarlyStartDate(minutes(act.ExternalEarlyStart.Item));
                        explicitExternalEarlyStarts[id] = minutes(act.ExternalEarlyStart.Item);
                    }
                    if (act.Constraint.IsAsLateAsPossible)
                        alap.Add(id);
                    if (act.ActivityType == ActivityType.HiddenRda)
                        hiddenRdaCount++;
                }
                // Only projects with at least one hidden resource-dependent activity are listed,
                // each as (snapshot index, count).
                if (hiddenRdaCount > 0)
                    hiddenRda.Add((p, hiddenRdaCount));

                var relExists = new bool[nRel];
                var lag = new int[nRel];
                foreach (var rel in xer.Relationships.rawArrayUnsafe)
                {
                    // This uses the same filter as the first pass, so relIdByKey always has the
                    // key. When a link appears twice, the later lag wins.
                    if (codes.TryGetValue(rel.PredecessorId, out var pred) && codes.TryGetValue(rel.SuccessorId, out var succ))
                    {
                        var id = relIdByKey[(pred, succ, rel.Type)];
                        relExists[id] = true;
                        lag[id] = rel.Lag;
                    }
                }

                // projectId is p, the data date is in minutes from baseDate, and each load creates
                // a new Guid. The external relationship and alignment fields start out empty.
                snapshots[p] = new Types.ScheduleSnapshot(
                    p, projectInfos[p], Guid.NewGuid(), minutes(xer.Project.DataDate), FSharpValueOption<int>.ValueNone,
                    typedIndexArray(wbsExists), typedIndexArray(wbsName), typedIndexArray(calendarVersion), typedIndexArray(exists), typedIndexArray(calendarId), typedIndexArray(type), typedIndexArray(constraint),
                    typedIndexArray(packedConstraint), typedIndexArray(originalDuration), typedIndexArray(remainingDuration), typedIndexArray(actualStart), typedIndexArray(actualFinish),
                    typedIndexArray(wbsNode), typedIndexArray(name), suspendResume, externalEarlyStarts, explicitExternalEarlyStarts, alap.ToArray(),
                    typedIndexArray(relExists), typedIndexArray(lag), new List<(int, int)>(),
                    new Dictionary<int, Types.ExternalRelationshipWithDrivingDate[]>(), new Dictionary<int, Types.ExternalRelationshipWithDrivingDate[]>(),
                    System.Array.Empty<int>(), xer.Project.IgnoreExternalRelationships, false, xer.Project.StartToStartLagMode,
                    xer.Project.ProgressedSchedulingMode, System.Array.Empty<int>(),
                    System.Array.Empty<Types.AlignedActivity<int, FSharpValueOption<int>, FSharpValueOption<int>, FSharpValueOption<int>>>(),
                    typedIndexArray(xerIds), typedIndexArray(Enumerable.Repeat(int.MaxValue, nAct).ToArray()));
            }

            // The unified schedule holds the codes, relationships with their predecessor slots,
            // WBS paths rooted at 0, one ProcessedCalendar per version, and every name.
            var unified = new Types.UnifiedSchedule<ProcessedCalendar>(
                new Types.UnifiedActivities(nAct, typedIndexArray(actIds.keys.ToArray())),
                new Types.UnifiedRelationships(typedIndexArray(relKeys.Select(r => new Types.UnifiedRel(r.pred, r.succ, r.type)).ToArray()), typedIndexArray(successorIndexByPredecessor)),
                new Types.UnifiedWbsNodes(0, typedIndexArray(wbsIds.keys.ToArray())),
                new Types.UnifiedCalendars<ProcessedCalendar>(typedIndexArray(calendarVersions.Select(v => new ProcessedCalendar(v.calendar, baseDate)).ToArray()), typedIndexArray(calendarVersions)),
                typedIndexArray(names.keys.ToArray()));
            return new LoadedDataset(unified, typedIndexArray(snapshots), typedIndexArray(projectInfos), typedIndexArray(xers), hiddenRda.ToArray(), baseDate);
        }

        /// <summary>
        /// Reads the projects of the .xer files of an analysis set, each project one snapshot, and
        /// unifies them; the first file that cannot be read is the failure.
        /// </summary>
        public static FSharpResult<LoadedDataset, LoadFailureInfo> loadDataset(FSharpValueOption<Encoding> encoding, string[] files)
        {
            // Every project of every file is kept; loadActiveSnapshots in DatasetManagement
            // filters by active snapshot instead.
            var schedules = new List<Schedule>();
            foreach (var file in files)
            {
                var parsed = XerParser.ParseSchedules(encoding, file);
                if (parsed.IsError)
                    return FSharpResult<LoadedDataset, LoadFailureInfo>.NewError(new LoadFailureInfo(file, parsed.ErrorValue.ToString()));
                schedules.AddRange(parsed.ResultValue);
            }
            if (schedules.Count == 0)
                return FSharpResult<LoadedDataset, LoadFailureInfo>.NewError(new LoadFailureInfo(files.FirstOrDefault() ?? "", "the analysis set has no projects"));
            return FSharpResult<LoadedDataset, LoadFailureInfo>.NewOk(createLoadedDataset(schedules.ToArray()));
        }

        /// <summary>The ids that exist in both snapshots and whose column value differs between them.</summary>
        static IEnumerable<int> changed<T>(FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<bool>> exists, FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<T>> column,
            Types.ScheduleSnapshot before, Types.ScheduleSnapshot after)
        {
            // Returns ids lazily. Ids that exist in only one of the two snapshots are skipped,
            // because appearing and disappearing belong to the structure batch. Values are
            // compared with EqualityComparer.Default.
            var existsBefore = exists.Invoke(before).rawArrayUnsafe;
            var existsAfter = exists.Invoke(after).rawArrayUnsafe;
            var valuesBefore = column.Invoke(before).rawArrayUnsafe;
            var valuesAfter = column.Invoke(after).rawArrayUnsafe;
            for (var id = 0; id < valuesAfter.Length; id++)
                if (existsBefore[id] && existsAfter[id] && !EqualityComparer<T>.Default.Equals(valuesBefore[id], valuesAfter[id]))
                    yield return id;
        }

        static void recordExistenceChanges(FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<bool>> exists, Types.ScheduleSnapshot before, Types.ScheduleSnapshot after,
            FSharpFunc<int, Unit> added, FSharpFunc<int, Unit> removed)
        {
            var existsBefore = exists.Invoke(before).rawArrayUnsafe;
            var existsAfter = exists.Invoke(after).rawArrayUnsafe;
            // Passes an id to added when it goes from false to true and to removed when it goes
            // from true to false.
            for (var id = 0; id < existsAfter.Length; id++)
                if (existsBefore[id] != existsAfter[id])
                    (existsAfter[id] ? added : removed).Invoke(id);
        }

        /// <summary>
        /// An actual date that is ordinary progress of the period: absent before and recorded
        /// after, at or after the earlier data date. Any other change of an actual date is improper.
        /// </summary>
        static bool isProgress(int before, int after, int dataDateBefore) => before == int.MaxValue && after != int.MaxValue && after >= dataDateBefore;

        /// <summary>
        /// Maps the sentinel back to ValueNone; any other value becomes ValueSome.
        /// </summary>
        static FSharpValueOption<int> dateOption(int date, int none) =>
            date == none ? FSharpValueOption<int>.ValueNone : FSharpValueOption<int>.NewValueSome(date);

        /// <summary>
        /// The revisions between two snapshots other than the structure change, for items that
        /// exist in both. Values that progress explains (new actual dates in the period, the
        /// remaining duration of started activities) are left to the simulation.
        /// </summary>
        internal static List<SyntheticEvent> revisionEvents(Types.UnifiedSchedule<ProcessedCalendar> unified, Types.ScheduleSnapshot before, Types.ScheduleSnapshot after)
        {
            // Events are added in a fixed order: calendars, activity fields, actual dates,
            // durations, suspend/resume, WBS and names, external starts, lags, WBS nodes and
            // project flags.
            var events = new List<SyntheticEvent>();
            var snapshotId = after.projectId;
            var actExists = ActivityExistsSelector.Instance;

            var versionsBefore = CalendarVersionsSelector.Instance.Invoke(before).rawArrayUnsafe;
            var versionsAfter = CalendarVersionsSelector.Instance.Invoke(after).rawArrayUnsafe;
            // A calendar missing in the later snapshot is skipped. One that is new or has a
            // different version object there is reported as edited.
            for (var cal = 0; cal < versionsAfter.Length; cal++)
                if (versionsAfter[cal] != null && versionsAfter[cal] != versionsBefore[cal])
                    events.Add(SyntheticEvent.NewCalendarEdited(new CalendarEditedEvent(cal, versionsAfter[cal].processedCalendarId, versionsAfter[cal].processedCalendarId)));
            foreach (var id in changed(actExists, ActivityCalendarIdsSelector.Instance, before, after))
                events.Add(SyntheticEvent.NewCalendarReassigned(new ActivityCalendarReassignedEvent(id, after.activityCalendarId.rawArrayUnsafe[id])));
            foreach (var id in changed(actExists, ActivityTypesSelector.Instance, before, after))
                events.Add(SyntheticEvent.NewActivityTypeChanged(new ActivityTypeChangedEvent(id, after.activityType.rawArrayUnsafe[id], snapshotId)));
            // The packed calculation constraint decides whether a change happened, and the event
            // carries both the constraint and its packed form.
            foreach (var id in changed(actExists, ActivityCalculationConstraintsSelector.Instance, before, after))
                events.Add(SyntheticEvent.NewConstraintChanged(new ConstraintChangedEvent(
                    id, ActivityConstraintsSelector.Instance.Invoke(after).rawArrayUnsafe[id], after.activityCalculationConstraint.rawArrayUnsafe[id])));

            // With before at MaxValue, after at 500 and a previous data date of 400, the change is
            // progress. An after of 300, or any change from an already-set date, is improper.
            var improperStarts = changed(actExists, ActivityActualStartsSelector.Instance, before, after)
                .Where(id => !isProgress(before.activityActualStart.rawArrayUnsafe[id], after.activityActualStart.rawArrayUnsafe[id], before.dataDate))
                .Select(id => new ActualStartImproperlyChangedEvent(id, dateOption(after.activityActualStart.rawArrayUnsafe[id], int.MaxValue), snapshotId))
                .ToArray();
            foreach (var evt in ArrayModule.SortBy(ImproperStartKeySelector.Instance, improperStarts))
                events.Add(SyntheticEvent.NewActualStartImproperlyChanged(evt));
            foreach (var id in changed(actExists, ActivityActualFinishesSelector.Instance, before, after))
                if (!isProgress(before.activityActualFinish.rawArrayUnsafe[id], after.activityActualFinish.rawArrayUnsafe[id], before.dataDate))
                    events.Add(SyntheticEvent.NewActualFinishImproperlyChanged(new ActualFinishImproperlyChangedEvent(
                        id, dateOption(after.activityActualFinish.rawArrayUnsafe[id], int.MaxValue), snapshotId)));

            // An unstarted activity whose remaining duration changed, and every started, unfinished
            // one: the simulation replays only what its progress does not explain.
            for (var id = 0; id < after.activityExists.rawArrayUnsafe.Length; id++)
                if (before.activityExists.rawArrayUnsafe[id] && after.activityExists.rawArrayUnsafe[id]
                    && after.activityActualFinish.rawArrayUnsafe[id] == int.MaxValue
                    && (after.activityActualStart.rawArrayUnsafe[id] != int.MaxValue
                        || before.activityRemainingDuration.rawArrayUnsafe[id] != after.activityRemainingDuration.rawArrayUnsafe[id]))
                    events.Add(SyntheticEvent.NewForecastDurationChanged(new ForecastDurationChangedEvent(id, after.activityRemainingDuration.rawArrayUnsafe[id])));

            // Walks, in ascending id order, the activities with suspend or resume dates in either
            // snapshot. If the dates are dropped, both fields of the event are ValueNone.
            foreach (var id in before.activitySuspendResume.Keys.Union(after.activitySuspendResume.Keys).OrderBy(id => id))
            {
                var hadDates = before.activitySuspendResume.TryGetValue(id, out var datesBefore);
                var hasDates = after.activitySuspendResume.TryGetValue(id, out var datesAfter);
                if (before.activityExists.rawArrayUnsafe[id] && after.activityExists.rawArrayUnsafe[id] && (hadDates != hasDates || datesBefore != datesAfter))
                    events.Add(SyntheticEvent.NewSuspendResumeChanged(new SuspendResumeChangedEvent(
                        id, hasDates ? dateOption(datesAfter.Item1, int.MinValue) : default, hasDates ? dateOption(datesAfter.Item2, int.MinValue) : default)));
            }
            foreach (var id in changed(actExists, ActivityWbsNodesSelector.Instance, before, after))
                events.Add(SyntheticEvent.NewActivityWbsNodeChanged(new ActivityWbsNodeChangedEvent(id, after.activityWbsNode.rawArrayUnsafe[id])));
            foreach (var id in changed(actExists, ActivityNamesSelector.Instance, before, after))
                events.Add(SyntheticEvent.NewActivityNameChanged(new ActivityNameChangedEvent(id, after.activityName.rawArrayUnsafe[id])));
            foreach (var id in before.activityExternalEarlyStarts.Keys.Union(after.activityExternalEarlyStarts.Keys).OrderBy(id => id))
            {
                var hadDate = before.activityExternalEarlyStarts.TryGetValue(id, out var dateBefore);
                var hasDate = after.activityExternalEarlyStarts.TryGetValue(id, out var dateAfter);
                // Only the Date values are compared, and the change is reported only for
                // activities that exist in both snapshots.
                if (before.activityExists.rawArrayUnsafe[id] && after.activityExists.rawArrayUnsafe[id] && (hadDate != hasDate || dateBefore.Date != dateAfter.Date))
                    events.Add(SyntheticEvent.NewActivityExternalEarlyStartChanged(new ActivityExternalEarlyStartChangedEvent(
                        id, hasDate ? FSharpValueOption<ExternalEarlyStartDate>.NewValueSome(dateAfter) : default, !after.ignoreExternalRelationships)));
            }
            // Only relationships that exist in both snapshots are compared; the event also carries
            // the successor activity.
            foreach (var id in changed(RelationshipExistsSelector.Instance, RelationshipLagsSelector.Instance, before, after))
                events.Add(SyntheticEvent.NewLagChanged(new LagChangedEvent(after.relationshipLag.rawArrayUnsafe[id], id, unified.relationships.rels.rawArrayUnsafe[id].successor)));

            var wbsBefore = WbsNodeExistsSelector.Instance.Invoke(before).rawArrayUnsafe;
            var wbsAfter = WbsNodeExistsSelector.Instance.Invoke(after).rawArrayUnsafe;
            // Every WBS node that appears or disappears is reported, with its new existence flag.
            for (var id = 0; id < wbsAfter.Length; id++)
                if (wbsBefore[id] != wbsAfter[id])
                    events.Add(SyntheticEvent.NewWbsNodeAddedOrRemoved(new WbsNodeAddedOrRemovedEvent(id, wbsAfter[id], snapshotId)));
            var keepName = new WbsNodeNameChangedFilter(unified);
            var collectName = new WbsNodeNameChangedCollector(events);
            foreach (var id in changed(WbsNodeExistsSelector.Instance, WbsNodeNamesSelector.Instance, before, after))
            {
                var evt = new WbsNodeNameChangedEvent(id, after.wbsNodeName.rawArrayUnsafe[id]);
                // The filter decides which name changes are kept; only those reach the event list.
                if (keepName.Invoke(evt))
                    collectName.Invoke(evt);
            }

            // Project-level scheduling options produce one event each when they differ.
            if (before.startToStartLagMode != after.startToStartLagMode)
                events.Add(SyntheticEvent.NewStartToStartLagModeChanged(new StartToStartLagModeChangedEvent(after.startToStartLagMode)));
            if (before.ignoreExternalRelationships != after.ignoreExternalRelationships)
                events.Add(SyntheticEvent.NewAreExternalRelationshipsActiveChanged(new AreExternalRelationshipsActiveChangedEvent(!after.ignoreExternalRelationships)));
            if (before.progressedSchedulingMode != after.progressedSchedulingMode)
                events.Add(SyntheticEvent.NewProgressedSchedulingModeChanged(new ProgressedSchedulingModeChangedEvent(after.progressedSchedulingMode)));
            return events;
        }

        /// <summary>
        /// Finds each period's structure and revisions. The activities and relationships added or
        /// removed at a period's end are one batch: a StructureChanged event when the period's
        /// structure orders both snapshots, else a StructureInverted event that switches to the
        /// later snapshot's order. The other revisions follow it.
        /// </summary>
        public static StructureAnalyzedDataset analyzeStructure(LoadedDataset loaded)
        {
            var unified = loaded.unifiedSchedule;
            var snapshots = loaded.snapshots.rawArrayUnsafe;
            var structures = new List<ScheduleStructure.TopologicalOrder>();
            var periodStructures = new List<ScheduleStructure.StructuredProject>();
            var periodRevisions = new List<SyntheticEvent[]>();
            // Used only when the union has no order, to order each snapshot on its own.
            ScheduleStructure.TopologicalOrder orderOf(Func<int, bool> relationshipExists) =>
                ScheduleStructure.tryTopologicalOrder(unified.relationships, unified.activities.count, relationshipExists).Item;
            // n snapshots give n-1 periods; with fewer than two snapshots all three lists stay
            // empty.
            for (var p = 0; p + 1 < snapshots.Length; p++)
            {
                var before = snapshots[p];
                var after = snapshots[p + 1];
                var actExistenceChanges = new List<(int, bool)>();
                var relExistenceChanges = new List<(int, bool)>();
                recordExistenceChanges(ActivityExistsSelector.Instance, before, after, new AddedActivityRecorder(actExistenceChanges), new RemovedActivityRecorder(actExistenceChanges));
                recordExistenceChanges(RelationshipExistsSelector.Instance, before, after, new AddedRelationshipRecorder(relExistenceChanges), new RemovedRelationshipRecorder(relExistenceChanges));
                var batch = new ScheduleStructure.StructureChangeBatch(actExistenceChanges.ToArray(), relExistenceChanges.ToArray());

                var events = new List<SyntheticEvent>();
                // The first structure added in this period gets this id.
                var structureId = structures.Count;
                // First tries a single order over the union of both snapshots' relationships.
                var both = ScheduleStructure.tryTopologicalOrder(unified.relationships, unified.activities.count,
                    rel => before.relationshipExists.rawArrayUnsafe[rel] || after.relationshipExists.rawArrayUnsafe[rel]);
                if (both.IsSome)
                {
                    structures.Add(both.Item);
                    // With nothing added or removed, no StructureChanged event is emitted.
                    if (actExistenceChanges.Count + relExistenceChanges.Count > 0)
                        events.Add(SyntheticEvent.NewStructureChanged(new StructureChangedEvent(after.projectId, batch)));
                }
                else
                {
                    // Adds two orders, at structureId for the earlier snapshot and at
                    // structureId+1 for the later one; the inversion event switches to the latter.
                    structures.Add(orderOf(rel => before.relationshipExists.rawArrayUnsafe[rel]));
                    structures.Add(orderOf(rel => after.relationshipExists.rawArrayUnsafe[rel]));
                    events.Add(SyntheticEvent.NewStructureInverted(new StructureInvertedEvent(after.projectId, new[] { batch }, structureId + 1)));
                }
                // The period starts with the first structure added for it: either the union order
                // or the earlier snapshot's order.
                periodStructures.Add(new ScheduleStructure.StructuredProject(structureId, structures[structureId].topoPositions));
                // The other revisions come after the structure event.
                events.AddRange(revisionEvents(unified, before, after));
                periodRevisions.Add(events.ToArray());
            }
            return new StructureAnalyzedDataset(loaded, typedIndexArray(structures.ToArray()), typedIndexArray(periodStructures.ToArray()), typedIndexArray(periodRevisions.ToArray()));
        }

        /// <summary>
        /// One diff per period with default customisation: the actual starts and finishes that
        /// progress records inside the period (by date, then structure order), and the activities
        /// in progress at its start as stall-exempt.
        /// </summary>
        public static PartitionedDataset partition(StructureAnalyzedDataset analyzed)
        {
            var snapshots = analyzed.loaded.snapshots.rawArrayUnsafe;
            var activityCount = analyzed.loaded.unifiedSchedule.activities.count;
            // These all-zero settings are created once and shared by every diff.
            var stallSettings = new Customization.StallSettings(typedIndexArray(new int[activityCount]));
            var activities = new Customization.ActivityCustomizations(typedIndexArray(new int[activityCount]));
            var updateStallExempt = new StartedUnfinishedActivitiesUpdater(analyzed);
            // Math.Max gives an empty array when there are no snapshots.
            var diffs = new Customization.CustomizedDiff[Math.Max(0, snapshots.Length - 1)];
            for (var p = 0; p < diffs.Length; p++)
            {
                var before = snapshots[p];
                var after = snapshots[p + 1];
                var structure = analyzed.periodStructures.rawArrayUnsafe[p];
                // Progress inside the period, for activities that exist in both snapshots, using
                // the same rule as isProgress.
                IEnumerable<int> progressed(TypedIndexArray<int> datesBefore, TypedIndexArray<int> datesAfter) =>
                    Enumerable.Range(0, activityCount).Where(id => before.activityExists.rawArrayUnsafe[id] && after.activityExists.rawArrayUnsafe[id]
                        && isProgress(datesBefore.rawArrayUnsafe[id], datesAfter.rawArrayUnsafe[id], before.dataDate));
                // Starts are sorted by date; activities with the same start date are sorted by
                // their position in the period's structure.
                var starts = progressed(before.activityActualStart, after.activityActualStart)
                    .OrderBy(id => after.activityActualStart.rawArrayUnsafe[id]).ThenBy(new StartTopoPositionLookup(structure).Invoke)
                    .Select(id => new ActivityStartedEvent(id, after.activityActualStart.rawArrayUnsafe[id])).ToArray();
                var finishes = progressed(before.activityActualFinish, after.activityActualFinish)
                    .OrderBy(id => after.activityActualFinish.rawArrayUnsafe[id]).ThenBy(new FinishTopoPositionLookup(structure).Invoke)
                    .Select(id => new ActivityFinishedEvent(id, after.activityActualFinish.rawArrayUnsafe[id])).ToArray();
                // The updater marks the activities in progress at the period's start as
                // stall-exempt and returns the diff that is stored.
                diffs[p] = updateStallExempt.Invoke(new Customization.CustomizedDiff(
                    p, before, after, structure, starts, finishes, System.Array.Empty<int>(), stallSettings, activities));
            }
            return new PartitionedDataset(typedIndexArray(diffs), analyzed);
        }
    }
}
