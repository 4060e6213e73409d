/*
 * Checks the delay-calculation steps on small .xer files written on the fly. loadDataset turns the
 * files into a unified schedule. analyzeStructure derives the revision events between consecutive
 * snapshots, and partition separates progress from revisions in each period. Helpers build TASK
 * and TASKPRED rows and look up activity and relationship ids by code in the unified schedule, so
 * assertions name activities by code. Each test disposes its XerTestFiles when it ends.
 */
using System;
using System.Linq;
using System.Text;
using Da.Shared;
using Microsoft.FSharp.Core;
using Primavera;
using Xunit;
using static Da.DelayCalculation;

namespace Da.Tests
{
    public class DelayCalculationTests
    {
        /// <summary>
        /// Dates are whole hours after midnight of the base day, so H(24) is the next midnight and
        /// H(80) is 08:00 three days later; the schedule code counts H(80) as 80 * 60 = 4800
        /// minutes.
        /// </summary>
        static string H(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");

        /// <summary>A TASK row's fields before proj_id: id, code, name, type, remaining hours, actual dates, constraint.</summary>
        static string T(int id, string code, int remainingHours = 8, string start = "", string finish = "", string cstr = "", string cstrDate = "", string type = "TT_Task") =>
            $"{id}\t{code}\t{code} name\t{type}\t{remainingHours}\t{start}\t{finish}\t{cstr}\t{cstrDate}";

        /// <summary>A TASKPRED row's fields before proj_id: id, successor, predecessor, finish-to-start, lag hours.</summary>
        static string R(int id, int pred, int succ, int lagHours = 0) => $"{id}\t{succ}\t{pred}\tPR_FS\t{lagHours}";

        /// <summary>Writes a .xer file of one project with a Standard calendar, a project node and one WBS node (id 2) under it.</summary>
        static string Xer(XerTestFiles files, int proj, int dataDateHours, string[] tasks, string[] rels, string rootName = "Project", string wbsName = "Design") =>
            files.WriteProject($"p{proj}.xer", proj, H(dataDateHours), H(8), "Standard\t8\t40\t172\t2000\t", tasks, rels, rootName: rootName, wbsName: wbsName);

        static LoadedDataset Load(params string[] files)
        {
            // No encoding is forced; the Result is unwrapped only after asserting success, with
            // the error text as the failure message.
            var loaded = loadDataset(FSharpValueOption<Encoding>.ValueNone, files);
            Assert.True(loaded.IsOk, loaded.IsError ? loaded.ErrorValue.ToString() : "");
            return loaded.ResultValue;
        }

        /// <summary>
        /// Array.IndexOf returns the first position of the code in the unified code table, and -1
        /// when the code is absent.
        /// </summary>
        static int ActId(LoadedDataset d, string code) => System.Array.IndexOf(d.unifiedSchedule.activities.codes.rawArrayUnsafe, code);

        /// <summary>
        /// Finds the first relationship joining the two codes' activities in that direction, or -1;
        /// ActId is looked up again for each relationship scanned.
        /// </summary>
        static int RelId(LoadedDataset d, string pred, string succ) =>
            System.Array.FindIndex(d.unifiedSchedule.relationships.rels.rawArrayUnsafe, r => r.predecessor == ActId(d, pred) && r.successor == ActId(d, succ));

        [Fact]
        public void RevisionsBetweenTwoSnapshotsGiveTheirSyntheticEvents()
        {
            using var files = new XerTestFiles();
            // R takes the predecessor first, so 10->11->12 is A1->A2->A3. The second snapshot uses
            // new task ids but the same codes: A1 goes from 8 to 16 remaining hours, A2 gets a
            // start-on-or-after constraint, A3 is dropped, A4 follows A2, A1->A2 gains a 1h lag,
            // and the root and WBS nodes are renamed.
            var before = Xer(files, 1, 0, new[] { T(10, "A1"), T(11, "A2"), T(12, "A3") }, new[] { R(20, 10, 11), R(21, 11, 12) });
            var after = Xer(files, 2, 24, new[] { T(30, "A1", remainingHours: 16), T(31, "A2", cstr: "CS_MSOA", cstrDate: H(80)), T(33, "A4") },
                new[] { R(40, 30, 31, lagHours: 1), R(41, 31, 33) }, rootName: "Project, second update", wbsName: "Design phase");

            // The newer file is passed first, yet the two snapshots still yield exactly one period
            // of revisions.
            var loaded = Load(after, before);
            var events = analyzeStructure(loaded).periodRevisions.rawArrayUnsafe.Single();

            // The project node's new name is not a revision.
            Assert.Equal(new[] { 0, 5, 8, 13, 15 }, events.Select(e => e.Tag));
            var batch = ((SyntheticEvent.StructureChanged)events[0]).Item;
            Assert.Equal(1, batch.snapshotId);
            // Existence changes are sorted by id before comparing; false marks a removal and true
            // an addition.
            Assert.Equal(new[] { (ActId(loaded, "A3"), false), (ActId(loaded, "A4"), true) }, batch.batch.activityExistenceChanges.OrderBy(c => c.Item1));
            Assert.Equal(new[] { (RelId(loaded, "A2", "A3"), false), (RelId(loaded, "A2", "A4"), true) }, batch.batch.relationshipExistenceChanges.OrderBy(c => c.Item1));
            var constraintChange = ((SyntheticEvent.ConstraintChanged)events[1]).Item;
            Assert.Equal(ActId(loaded, "A2"), constraintChange.activityId);
            Assert.Equal(ActivityConstraint.NewStartOnOrAfter(DateTime.Parse(H(80))), constraintChange.constraint);
            // The packed form shifts the constraint date's 4800 minutes left three bits (38400)
            // and ORs in the tag.
            Assert.Equal(ActivityConstraint.StartOnOrAfterTag | (80 * 60) << 3, constraintChange.packedConstraint);
            // 960 is the new 16 remaining hours in minutes; the 60 below is the 1h lag, reported
            // with the relationship's successor A2.
            Assert.Equal(new ForecastDurationChangedEvent(ActId(loaded, "A1"), 960), ((SyntheticEvent.ForecastDurationChanged)events[2]).Item);
            Assert.Equal(new LagChangedEvent(60, RelId(loaded, "A1", "A2"), ActId(loaded, "A2")), ((SyntheticEvent.LagChanged)events[3]).Item);
            var nameChange = ((SyntheticEvent.WbsNodeNameChanged)events[4]).Item;
            // The event holds an index into the shared names table, not the text.
            Assert.Equal("Design phase", loaded.unifiedSchedule.names.rawArrayUnsafe[nameChange.name]);
        }

        [Fact]
        public void ActivitiesInProgressAtThePeriodStartAreStallExempt()
        {
            // B, D and E are in progress at the first data date, C starts and D finishes inside the
            // period; E's recorded start is moved back and F's start is recorded before the first
            // data date, which are revisions, not progress.
            using var files = new XerTestFiles();
            var before = Xer(files, 1, 24, new[] { T(1, "A", 0, H(8), H(16)), T(2, "B", 8, H(8)), T(3, "C"), T(4, "D", 8, H(9)), T(5, "E", 8, H(10)), T(6, "F") }, new string[0]);
            var after = Xer(files, 2, 48,
                new[] { T(1, "A", 0, H(8), H(16)), T(2, "B", 8, H(8)), T(3, "C", 8, H(32)), T(4, "D", 0, H(9), H(40)), T(5, "E", 8, H(2)), T(6, "F", 8, H(20)) }, new string[0]);

            var loaded = Load(before, after);
            var analyzed = analyzeStructure(loaded);
            // B, D and E are exempt because the first snapshot already shows them started and
            // unfinished; A was finished by then, and F's start appears only in the second
            // snapshot.
            var diff = partition(analyzed).diffs.rawArrayUnsafe.Single();

            Assert.Equal(new[] { ActId(loaded, "B"), ActId(loaded, "D"), ActId(loaded, "E") }, diff.stallExemptActivities);
            // Event times are minutes after the base day's midnight, so C's start at H(32) is
            // 1920.
            Assert.Equal(new[] { new ActivityStartedEvent(ActId(loaded, "C"), 32 * 60) }, diff.actualStarts);
            Assert.Equal(new[] { new ActivityFinishedEvent(ActId(loaded, "D"), 40 * 60) }, diff.actualFinishes);
            // E and F are reported as revisions carrying their new recorded start, not among the
            // actual starts.
            Assert.Equal(new[] { (ActId(loaded, "E"), 2 * 60), (ActId(loaded, "F"), 20 * 60) }, analyzed.periodRevisions.rawArrayUnsafe.Single()
                .OfType<SyntheticEvent.ActualStartImproperlyChanged>().Select(e => (e.Item.activityId, e.Item.actualStart.Item)));
        }

        [Fact]
        public void AReversedRelationshipInvertsTheStructure()
        {
            using var files = new XerTestFiles();
            var before = Xer(files, 1, 0, new[] { T(1, "A"), T(2, "B") }, new[] { R(1, 1, 2) });
            var after = Xer(files, 2, 24, new[] { T(1, "A"), T(2, "B") }, new[] { R(1, 2, 1) });

            // The reversal is the period's only event; the second snapshot's structure (index 1)
            // orders B (id 1) before A (id 0).
            var analyzed = analyzeStructure(Load(before, after));

            var inverted = ((SyntheticEvent.StructureInverted)analyzed.periodRevisions.rawArrayUnsafe.Single().Single()).Item;
            Assert.Equal(1, inverted.structureId);
            Assert.Equal(new[] { 1, 0 }, analyzed.structures.rawArrayUnsafe[1].topoSortedActivityIds);
        }

        [Fact]
        public void HiddenResourceDependentActivitiesAreCountedPerProject()
        {
            using var files = new XerTestFiles();
            var plain = Xer(files, 1, 0, new[] { T(1, "A") }, new string[0]);
            var withRda = Xer(files, 2, 24, new[] { T(1, "A"), T(2, "R1", type: "TT_Rsrc"), T(3, "R2", type: "TT_Rsrc") }, new string[0]);

            // The file holding the TT_Rsrc rows is passed first but ends up at project index 1
            // with code P2, and its two resource-dependent rows are counted.
            var loaded = Load(withRda, plain);

            Assert.Equal(new[] { (1, 2) }, loaded.hiddenRdaActivities.Select(h => (h.projectIdx, h.count)));
            Assert.Equal("P2", loaded.projectInfos.rawArrayUnsafe[1].SortedProjectCode);
        }

        [Fact]
        public void AnUnreadableFileIsTheLoadFailure()
        {
            using var files = new XerTestFiles();
            var good = Xer(files, 1, 0, new[] { T(1, "A") }, new string[0]);
            var bad = files.Write("bad.xer", "not an xer file");

            // The raw Result is kept here because Load would fail the test; the error names the
            // unreadable file, not the good one.
            var loaded = loadDataset(FSharpValueOption<Encoding>.ValueNone, new[] { good, bad });

            Assert.Equal(bad, loaded.ErrorValue.file);
        }
    }
}
