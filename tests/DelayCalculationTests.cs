using System;
using System.Collections.Generic;
using System.Linq;
using Da.Shared;
using Microsoft.FSharp.Core;
using Primavera;
using UtilFs.Collections;
using Xunit;
using static Da.DelayCalculation;

namespace Da.Tests
{
    public class DelayCalculationTests
    {
        static readonly DateTime Day = new DateTime(2026, 1, 5);
        static readonly FSharpValueOption<DateTime> None = FSharpValueOption<DateTime>.ValueNone;

        static FSharpValueOption<DateTime> At(int hours) => FSharpValueOption<DateTime>.NewValueSome(Day.AddHours(hours));

        static Activity Act(int id, string code, FSharpValueOption<DateTime> start = default, FSharpValueOption<DateTime> finish = default,
            int remaining = 480, ActivityConstraint constraint = null, ActivityType type = ActivityType.TaskDependent) =>
            new Activity(id, code, code + " name", type, 1, 2, 480, remaining, start, finish, constraint ?? ActivityConstraint.NoConstraint, None, None, None);

        static Schedule Project(int id, int dataDateHours, Activity[] acts, Relationship[] rels, string rootName = "Project", string wbsName = "Design")
        {
            var shifts = Enumerable.Range(0, 7).Select(d => d is 0 or 6 ? new WorkShift[0] : new[] { new WorkShift(480, 960) }).ToArray();
            var calendar = new Calendar(1, "Standard", shifts, new Dictionary<DateTime, WorkShift[]>(), new TimeConversionFactors(8, 40, 172, 2000));
            return new Schedule(new ProjectInfo(id, "P" + id, Day.AddHours(dataDateHours), Day, 1),
                new TypedIndexArray<Activity>(acts), new TypedIndexArray<Relationship>(rels), new TypedIndexArray<Calendar>(new[] { calendar }),
                new TypedIndexArray<WbsNode>(new[] { new WbsNode(1, -1, "P" + id, rootName), new WbsNode(2, 1, "W1", wbsName) }));
        }

        static int ActId(LoadedDataset d, string code) => System.Array.IndexOf(d.unifiedSchedule.activities.codes.rawArrayUnsafe, code);

        static int RelId(LoadedDataset d, string pred, string succ) =>
            Enumerable.Range(0, d.unifiedSchedule.relationships.predecessors.rawArrayUnsafe.Length).Single(r =>
                d.unifiedSchedule.relationships.predecessors.rawArrayUnsafe[r] == ActId(d, pred) && d.unifiedSchedule.relationships.successors.rawArrayUnsafe[r] == ActId(d, succ));

        [Fact]
        public void RevisionsBetweenTwoSnapshotsGiveTheirSyntheticEvents()
        {
            var before = Project(1, 0,
                new[] { Act(10, "A1"), Act(11, "A2"), Act(12, "A3") },
                new[] { new Relationship(20, 10, 11, RelationshipType.FinishToStart, 0), new Relationship(21, 11, 12, RelationshipType.FinishToStart, 0) });
            var constraint = ActivityConstraint.NewStartOnOrAfter(Day.AddDays(3).AddHours(8));
            var after = Project(2, 24,
                new[] { Act(30, "A1", remaining: 960), Act(31, "A2", constraint: constraint), Act(33, "A4") },
                new[] { new Relationship(40, 30, 31, RelationshipType.FinishToStart, 60), new Relationship(41, 31, 33, RelationshipType.FinishToStart, 0) },
                rootName: "Project, second update", wbsName: "Design phase");

            var loaded = createLoadedDataset(new[] { after, before });
            var events = analyzeStructure(loaded).periodRevisions.rawArrayUnsafe.Single();

            Assert.Equal(new[] { 0, 5, 8, 13, 15 }, events.Select(e => e.Tag));
            var batch = ((SyntheticEvent.StructureChanged)events[0]).Item;
            Assert.Equal(1, batch.snapshotId);
            Assert.Equal(new[] { (ActId(loaded, "A3"), false), (ActId(loaded, "A4"), true) }, batch.batch.activityExistenceChanges.OrderBy(c => c.Item1));
            Assert.Equal(new[] { (RelId(loaded, "A2", "A3"), false), (RelId(loaded, "A2", "A4"), true) }, batch.batch.relationshipExistenceChanges.OrderBy(c => c.Item1));
            var constraintChange = ((SyntheticEvent.ConstraintChanged)events[1]).Item;
            Assert.Equal((ActId(loaded, "A2"), constraint), (constraintChange.activityId, constraintChange.constraint));
            Assert.Equal(ActivityConstraint.StartOnOrAfterTag, constraintChange.packedConstraint & 7);
            Assert.Equal(new ForecastDurationChangedEvent(ActId(loaded, "A1"), 960), ((SyntheticEvent.ForecastDurationChanged)events[2]).Item);
            Assert.Equal(new LagChangedEvent(60, RelId(loaded, "A1", "A2"), ActId(loaded, "A1")), ((SyntheticEvent.LagChanged)events[3]).Item);
            var nameChange = ((SyntheticEvent.WbsNodeNameChanged)events[4]).Item;
            Assert.Equal("Design phase", loaded.unifiedSchedule.names.rawArrayUnsafe[nameChange.name]);
        }

        [Fact]
        public void ActivitiesInProgressAtThePeriodStartAreStallExempt()
        {
            // B, D and E are in progress at the first data date, C starts and D finishes inside the
            // period, and E's recorded start is moved back, which is the only revision.
            var before = Project(1, 24,
                new[] { Act(1, "A", At(8), At(16)), Act(2, "B", At(8)), Act(3, "C"), Act(4, "D", At(9)), Act(5, "E", At(10)) }, new Relationship[0]);
            var after = Project(2, 48,
                new[] { Act(1, "A", At(8), At(16)), Act(2, "B", At(8)), Act(3, "C", At(32)), Act(4, "D", At(9), At(40)), Act(5, "E", At(2)) }, new Relationship[0]);

            var loaded = createLoadedDataset(new[] { before, after });
            var analyzed = analyzeStructure(loaded);
            var diff = partition(analyzed).diffs.rawArrayUnsafe.Single();

            Assert.Equal(new[] { ActId(loaded, "B"), ActId(loaded, "D"), ActId(loaded, "E") }, diff.stallExemptActivities);
            Assert.Equal(new[] { new ActivityStartedEvent(ActId(loaded, "C"), 32 * 60) }, diff.actualStarts);
            Assert.Equal(new[] { new ActivityFinishedEvent(ActId(loaded, "D"), 40 * 60) }, diff.actualFinishes);
            var revision = (SyntheticEvent.ActualStartImproperlyChanged)analyzed.periodRevisions.rawArrayUnsafe.Single().Single();
            Assert.Equal(FSharpValueOption<int>.NewValueSome(2 * 60), revision.Item.actualStart);
        }

        [Fact]
        public void AReversedRelationshipInvertsTheStructure()
        {
            var before = Project(1, 0, new[] { Act(1, "A"), Act(2, "B") }, new[] { new Relationship(1, 1, 2, RelationshipType.FinishToStart, 0) });
            var after = Project(2, 24, new[] { Act(1, "A"), Act(2, "B") }, new[] { new Relationship(1, 2, 1, RelationshipType.FinishToStart, 0) });

            var analyzed = analyzeStructure(createLoadedDataset(new[] { before, after }));

            var inverted = ((SyntheticEvent.StructureInverted)analyzed.periodRevisions.rawArrayUnsafe.Single().Single()).Item;
            Assert.Equal(1, inverted.structureId);
            Assert.Equal(new[] { 1, 0 }, analyzed.structures.rawArrayUnsafe[1].topoSortedActivityIds);
        }

        [Fact]
        public void HiddenResourceDependentActivitiesAreCountedPerProject()
        {
            var plain = Project(1, 0, new[] { Act(1, "A") }, new Relationship[0]);
            var withRda = Project(2, 24, new[] { Act(1, "A"), Act(2, "R1", type: ActivityType.HiddenRda), Act(3, "R2", type: ActivityType.HiddenRda) }, new Relationship[0]);

            var loaded = createLoadedDataset(new[] { withRda, plain });

            Assert.Equal(new[] { (1, 2) }, loaded.hiddenRdaActivities.Select(h => (h.projectIdx, h.count)));
            Assert.Equal("P2", loaded.projectInfos.rawArrayUnsafe[1].SortedProjectCode);
        }
    }
}
