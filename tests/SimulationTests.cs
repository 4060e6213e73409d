/*
 * Generates .xer snapshots on round-the-clock, day-shift and weekday calendars, then loads,
 * partitions and simulates them. The tests check the simulation's event sequence, its target
 * finish values, and how it splits the period's changes into progress, recovery and revision
 * events. SimulateDataset runs the whole pipeline and returns a code-to-index lookup, and Simulate
 * keeps only the single period's simulation. Times are minutes from the Monday midnight base, so a
 * test writes 36 * 60 for Tuesday 12:00.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Da.Shared;
using Microsoft.FSharp.Core;
using Primavera.Scheduling;
using Xunit;
using static Da.Simulation;

namespace Da.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// Formats a time the given hours after the Monday midnight base, in the file's text form.
        /// </summary>
        static string H(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");

        /// <summary>A TASK row before proj_id: id, code, remaining hours, actual start and finish (hours), constraint type and hour.</summary>
        static string T(int id, string code, int remainingHours, int? start = null, int? finish = null, string cstr = "", int cstrHours = 0) =>
            $"{id}\t{code}\t{code}\tTT_Task\t{remainingHours}\t{(start is int s ? H(s) : "")}\t{(finish is int f ? H(f) : "")}\t{cstr}\t{(cstr == "" ? "" : H(cstrHours))}";

        /// <summary>A finish-to-start TASKPRED row before proj_id.</summary>
        static string R(int id, int pred, int succ, int lagHours = 0) => $"{id}\t{succ}\t{pred}\tPR_FS\t{lagHours}";

        /// <summary>A .xer file of one project on a round-the-clock calendar, or working 8:00-16:00 every day; retained logic or progress override.</summary>
        static string Xer(XerTestFiles files, int proj, int dataDateHours, string[] tasks, string[] rels, bool dayShift = false, bool progressOverride = false) =>
            files.WriteProject($"p{proj}.xer", proj, H(dataDateHours), H(0),
                "Always\t24\t168\t720\t8760\t" + XerTestFiles.EveryDay(dayShift ? "08:00|f|16:00" : "00:00|f|00:00"), tasks, rels, progressOverride);

        /// <summary>A .xer file of one project on a calendar working Monday to Friday 08:00-16:00.</summary>
        static string Weekdays(XerTestFiles files, int proj, int dataDateHours, string[] tasks, string[] rels) =>
            files.WriteProject($"p{proj}.xer", proj, H(dataDateHours), H(0), "Day\t8\t40\t172\t2000\t(0||CalendarData()((0||DaysOfWeek()("
                + string.Concat(Enumerable.Range(1, 7).Select(d => d == 1 || d == 7 ? $"(0||{d}()())" : $"(0||{d}()((0||0(s|08:00|f|16:00)())))")) + "))))", tasks, rels);

        /// <summary>Loads, analyses and simulates the files as the program joins them: the dataset and its simulations.</summary>
        static (DelayCalculation.PartitionedDataset, DelayCalculation.ScheduleInputsOutputsCache, Func<string, int>) SimulateDataset(params string[] files)
        {
            var loaded = DelayCalculation.loadDataset(FSharpValueOption<Encoding>.ValueNone, files).ResultValue;
            var dataset = DelayCalculation.partition(DelayCalculation.analyzeStructure(loaded));
            var parameters = new SimulationParameters(new Engine.Settings(Engine.BackwardPassTarget.ProjectFinish), 480);
            // A loop that cannot leave an interval is cancelled, and the test fails, rather than hanging.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            var cache = simulateDataset(timeout.Token, FuncConvert.FromAction<double>(_ => { }), parameters, dataset);
            // The lookup gives an activity's index in the unified schedule, and IndexOf gives -1
            // for an unknown code.
            return (dataset, cache, code => System.Array.IndexOf(loaded.unifiedSchedule.activities.codes.rawArrayUnsafe, code));
        }

        /// <summary>The single period's simulation of the files.</summary>
        static (DiffSimulation sim, Func<string, int> actId) Simulate(params string[] files)
        {
            var (_, cache, id) = SimulateDataset(files);
            // Two files make one period, and Single fails the test otherwise.
            return (cache.simulations.rawArrayUnsafe.Single(), id);
        }

        /// <summary>
        /// Reads an interval event's activities; any other kind of event fails the cast.
        /// </summary>
        static ActivityInterval[] Intervals(SimulationEvent e) => ((SimulationEventDetail.Interval)e.detail).Item;

        [Fact]
        public void AnActivityFinishingLatePushesTheTargetFinish()
        {
            // A, working 8:00-16:00, was due on Monday at 16:00 and finishes on Tuesday at 12:00.
            using var files = new XerTestFiles();
            var (sim, id) = Simulate(
                Xer(files, 1, 8, new[] { T(1, "A", 8, start: 8) }, new string[0], dayShift: true),
                Xer(files, 2, 56, new[] { T(1, "A", 0, start: 8, finish: 36) }, new string[0], dayShift: true));

            // A's 8 h on Monday end at 16:00 (960), and after the period's progress the target is
            // its actual finish, Tuesday 12:00.
            Assert.Equal((16 * 60, 36 * 60), (sim.initialTargetFinish, sim.targetFinishAfterGo));
            // The events' finish changes add up to the whole change over the go phase.
            Assert.Equal(sim.targetFinishAfterGo - sim.initialTargetFinish, sim.events.rawArrayUnsafe.Sum(e => e.targetFinishDelta));
            var events = sim.events.rawArrayUnsafe;
            // The first event is A working normally on the critical path.
            Assert.Equal(new[] { new ActivityInterval(id("A"), IntervalStatus.Normal, Criticality.Critical) }, ((SimulationEventDetail.Interval)events[0].detail).Item);
            // Run out at 16:00, A stalls: its finish, at the data date, follows it over the night to its actual finish.
            Assert.Equal(new[] { new ActivityInterval(id("A"), IntervalStatus.Stalling, Criticality.Critical) }, Intervals(events[1]));
            // The stall runs from 16 h to 36 h and carries the whole 20 h push.
            Assert.Equal((16 * 60, 36 * 60, 20 * 60), (events[1].start, events[1].finish, events[1].targetFinishDelta));
        }

        [Fact]
        public void WorkOverANightIsInSequence()
        {
            // A (18 h) starts on Monday at 09:00, an hour late, and finishes on Wednesday at 11:00 as then planned.
            using var files = new XerTestFiles();
            // A's 18 h were planned as Monday 08:00-16:00, Tuesday 08:00-16:00 and Wednesday
            // 08:00-10:00 (58 h). Starting at 09:00 moves the end to Wednesday 11:00 (59 h).
            var (dataset, cache, id) = SimulateDataset(Weekdays(files, 1, 8, new[] { T(1, "A", 18) }, new string[0]),
                Weekdays(files, 2, 64, new[] { T(1, "A", 0, start: 9, finish: 59) }, new string[0]));

            var events = cache.simulations.rawArrayUnsafe.Single().events.rawArrayUnsafe;
            // The only nonzero change is the 60-minute push.
            Assert.Equal(new[] { 60 }, events.Select(e => e.targetFinishDelta).Where(d => d != 0));
            // The hour A has not started yet makes the first interval a postponement.
            Assert.Equal(new ActivityInterval(id("A"), IntervalStatus.Postponing, Criticality.Critical), Intervals(events[0]).Single());
            // Boundaries fall in the nights too (Tuesday 03:00).
            Assert.Contains(events, e => e.start == 27 * 60);
            // After the postponement, every event ending by the finish shows A working normally.
            Assert.All(events.Skip(1).Where(e => e.finish <= 59 * 60),
                e => Assert.Equal(new ActivityInterval(id("A"), IntervalStatus.Normal, Criticality.Critical), Intervals(e).Single()));
            // The report's impact chart, the events' changes added up, follows the target finish: Wednesday 10:00, then 11:00.
            var report = Report.Export.Main.buildReportData(dataset, cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM());
            Assert.Equal(new[] { 58 * 60, 59 * 60 }, report.periods.rawArrayUnsafe.Single().impactChartData.samples.ToArray().Select(s => s.targetFinish).Distinct());
        }

        [Fact]
        public void AnOverrunPastTheEndOfTheDayCountsTheNight()
        {
            // A was due on Monday at 16:00 and finishes on Tuesday at 12:00; B (8 h) follows it.
            using var files = new XerTestFiles();
            var (sim, id) = Simulate(Weekdays(files, 1, 8, new[] { T(1, "A", 8, start: 8), T(2, "B", 8) }, new[] { R(1, 1, 2) }),
                Weekdays(files, 2, 56, new[] { T(1, "A", 0, start: 8, finish: 36), T(2, "B", 4, start: 36) }, new[] { R(1, 1, 2) }));

            // Initially A ends Monday 16:00 and B runs Tuesday 08:00-16:00 (40 h). After the
            // period, B runs Tuesday 12:00-16:00 and Wednesday 08:00-12:00 (60 h).
            Assert.Equal((40 * 60, 60 * 60), (sim.initialTargetFinish, sim.targetFinishAfterGo));
            var events = sim.events.rawArrayUnsafe;
            // The changes below add up to the 20 h: 0 over the night, 16 h from the jump and 4 h
            // from the second stall.
            Assert.Equal(sim.targetFinishAfterGo - sim.initialTargetFinish, events.Sum(e => e.targetFinishDelta));
            // A stalls over the night; at Tuesday 08:00 B's finish jumps over the next night, then A stalls until 12:00.
            var stalling = new[] { new ActivityInterval(id("A"), IntervalStatus.Stalling, Criticality.Critical) };
            // The overnight stall moves nothing.
            Assert.Equal(((16 * 60, 32 * 60), 0), ((events[1].start, events[1].finish), events[1].targetFinishDelta));
            Assert.Equal(stalling, Intervals(events[1]));
            Assert.Equal((32 * 60, 16 * 60), (events[2].start, events[2].targetFinishDelta));
            // The jump is recorded against A, with both flags false.
            Assert.Equal(new FinishJump(id("A"), false, false), ((SimulationEventDetail.FinishJumps)events[2].detail).Item.Single());
            Assert.Equal(((32 * 60, 36 * 60), 4 * 60), ((events[3].start, events[3].finish), events[3].targetFinishDelta));
            Assert.Equal(stalling, Intervals(events[3]));
        }

        [Fact]
        public void ACriticalStallWhileNothingShiftsEndsAtTheNextBoundary()
        {
            // A (4 h) runs out at Monday 12:00 and finishes at 14:00.
            using var files = new XerTestFiles();
            // A's 4 h run out at Monday 12:00, and it finishes at 14:00: a 2 h stall.
            var (sim, id) = Simulate(Weekdays(files, 1, 8, new[] { T(1, "A", 4, start: 8) }, new string[0]),
                Weekdays(files, 2, 16, new[] { T(1, "A", 0, start: 8, finish: 14) }, new string[0]));
            Assert.Equal(((12 * 60, 14 * 60), 2 * 60), ((sim.events.rawArrayUnsafe[1].start, sim.events.rawArrayUnsafe[1].finish), sim.events.rawArrayUnsafe[1].targetFinishDelta));
            Assert.Equal(new[] { new ActivityInterval(id("A"), IntervalStatus.Stalling, Criticality.Critical) }, Intervals(sim.events.rawArrayUnsafe[1]));

            // B (2 h), started out of sequence, has worked its hours when A finishes at 16:00, and then stalls.
            (sim, id) = Simulate(Weekdays(files, 3, 8, new[] { T(1, "A", 8, start: 0), T(2, "B", 2, start: 0) }, new[] { R(1, 1, 2) }),
                Weekdays(files, 4, 40, new[] { T(1, "A", 0, start: 0, finish: 16), T(2, "B", 0, start: 0, finish: 34) }, new[] { R(1, 1, 2) }));
            // B's stall ends at 24 h, Tuesday 00:00, a boundary before B's own finish.
            Assert.Equal((16 * 60, 24 * 60), (sim.events.rawArrayUnsafe[2].start, sim.events.rawArrayUnsafe[2].finish));
            Assert.Equal(new[] { new ActivityInterval(id("B"), IntervalStatus.Stalling, Criticality.Critical) }, Intervals(sim.events.rawArrayUnsafe[2]));
        }

        [Fact]
        public void AnActivityStartedAtThePeriodStartExecutesFromIt()
        {
            using var files = new XerTestFiles();
            // A is unstarted at 08:00 and at 12:00 has run 4 of its 8 h since 08:00.
            var (sim, id) = Simulate(Weekdays(files, 1, 8, new[] { T(1, "A", 8) }, new string[0]),
                Weekdays(files, 2, 12, new[] { T(1, "A", 4, start: 8) }, new string[0]));

            var interval = sim.events.rawArrayUnsafe.Single();
            // One normal event from 08:00 to 12:00 with no change to the target.
            Assert.Equal(((8 * 60, 12 * 60), 0), ((interval.start, interval.finish), interval.targetFinishDelta));
            Assert.Equal(new[] { new ActivityInterval(id("A"), IntervalStatus.Normal, Criticality.Critical) }, Intervals(interval));
        }

        [Fact]
        public void ATaskOnACalendarMissingFromTheFileTakesTheProjectsCalendar()
        {
            using var files = new XerTestFiles();
            // Rewrites the tail of A's task row so that the value before its trailing 8 reads 9
            // instead of 1.
            string onCalendar9(string path)
            {
                File.WriteAllText(path, File.ReadAllText(path).Replace("\t1\t1\t1\t8\r\n", "\t1\t1\t9\t8\r\n"));
                return path;
            }
            var (sim, _) = Simulate(onCalendar9(Weekdays(files, 1, 8, new[] { T(1, "A", 8) }, new string[0])),
                onCalendar9(Weekdays(files, 2, 12, new[] { T(1, "A", 8) }, new string[0])));

            // Monday 16:00 is what the project's weekday calendar gives for 8 h from 08:00.
            Assert.Equal(16 * 60, sim.initialTargetFinish);
        }

        [Fact]
        public void AStartedActivitysReEstimateIsARevisionAndItsProgressIsNot()
        {
            // A, started at 0 with 10h left, has 10h left again at 4h: 4h more than its progress
            // explains, which pushes B's finish from 18h to 22h. C's 4h left at 4h is its progress.
            using var files = new XerTestFiles();
            var (sim, id) = Simulate(
                Xer(files, 1, 0, new[] { T(1, "A", 10, start: 0), T(2, "B", 8), T(3, "C", 8, start: 0) }, new[] { R(1, 1, 2) }),
                Xer(files, 2, 4, new[] { T(1, "A", 10, start: 0), T(2, "B", 8), T(3, "C", 4, start: 0) }, new[] { R(1, 1, 2) }));

            // Initially A ends at 10 h and B at 18 h, and progress alone keeps that. The
            // re-estimate moves B's finish to 22 h.
            Assert.Equal((18 * 60, 18 * 60, 22 * 60), (sim.initialTargetFinish, sim.targetFinishAfterGo, sim.finalTargetFinish));
            // Only A's re-estimate is replayed as a revision; C's remaining drop is not.
            var revision = Assert.Single(replayedRevisions(sim));
            Assert.Equal(new ForecastDurationChangedEvent(id("A"), 10 * 60), ((SyntheticEvent.ForecastDurationChanged)revision).Item);
        }

        [Fact]
        public void AnEarlyFinishIsARecovery()
        {
            using var files = new XerTestFiles();
            // At data date 24 h, A has 8 h left, so it was due at 32 h and B after it. A finishes
            // at 28 h.
            var (sim, id) = Simulate(
                Xer(files, 1, 24, new[] { T(1, "A", 8, start: 0), T(2, "B", 8) }, new[] { R(1, 1, 2) }),
                Xer(files, 2, 30, new[] { T(1, "A", 0, start: 0, finish: 28), T(2, "B", 8) }, new[] { R(1, 1, 2) }));

            var recovery = sim.events.rawArrayUnsafe.Single(e => e.detail is SimulationEventDetail.Recovery);
            // The recovery comes at A's finish and pulls the target 4 h earlier.
            Assert.Equal((28 * 60, -4 * 60), (recovery.start, recovery.targetFinishDelta));
            // The early actual records A's planned finish of 32 h and the 4 h gained.
            Assert.Equal(new[] { new EarlyActual(id("A"), 32 * 60, 4 * 60, false, false, true) }, ((SimulationEventDetail.Recovery)recovery.detail).Item.earlyActuals);
            Assert.True(recovery.intervalStatus.IsFinishedEarly);
            // B, unstarted at the next data date of 30 h, ends 8 h later, at 38 h.
            Assert.Equal(38 * 60, sim.finalTargetFinish);
        }

        [Fact]
        public void APostponedActivityPastItsFinishConstraintIsCritical()
        {
            using var files = new XerTestFiles();
            // A, unstarted, must finish on or before 30 h under CS_MEOB; the period runs from 24 h
            // to 26 h.
            var (sim, id) = Simulate(
                Xer(files, 1, 24, new[] { T(1, "A", 8, cstr: "CS_MEOB", cstrHours: 30) }, new string[0]),
                Xer(files, 2, 26, new[] { T(1, "A", 8, cstr: "CS_MEOB", cstrHours: 30) }, new string[0]));

            // Not starting makes A a postponement, and its finish constraint makes it critical.
            Assert.Equal(new[] { new ActivityInterval(id("A"), IntervalStatus.Postponing, Criticality.Critical) },
                ((SimulationEventDetail.Interval)sim.events.rawArrayUnsafe.Single().detail).Item);
        }

        [Fact]
        public void AFinishWhoseStartIsARevisionIsProgress()
        {
            // A's start is recorded before the first data date (a revision), its finish inside the period.
            using var files = new XerTestFiles();
            var (sim, id) = Simulate(
                Xer(files, 1, 24, new[] { T(1, "A", 8) }, new string[0]),
                Xer(files, 2, 48, new[] { T(1, "A", 0, start: 20, finish: 30) }, new string[0]));

            // The finish at 30 h counts as progress and sets the target after the go phase.
            Assert.Equal(30 * 60, sim.targetFinishAfterGo);
            // The start recorded before the first data date becomes a single
            // ActualStartImproperlyChanged revision.
            Assert.IsType<SyntheticEvent.ActualStartImproperlyChanged>(sim.scheduleRevisionEvents.Single().Item2.revisions.Single());
        }

        [Fact]
        public void OutOfSequenceProgressIsConsumedAtThePeriodEnd()
        {
            // B works from 24h to 30h although A, its predecessor, runs until 32h.
            using var files = new XerTestFiles();
            // From 24 h A goes from 8 to 2 h left and B from 8 to 2: B's 6 h are done while A
            // still drives it.
            var (sim, id) = Simulate(
                Xer(files, 1, 24, new[] { T(1, "A", 8, start: 0), T(2, "B", 8, start: 20) }, new[] { R(1, 1, 2) }),
                Xer(files, 2, 30, new[] { T(1, "A", 2, start: 0), T(2, "B", 2, start: 20) }, new[] { R(1, 1, 2) }));

            // The first interval has A working normally on the critical path and B executing out
            // of sequence, non-critical.
            Assert.Equal(new[] { new ActivityInterval(id("A"), IntervalStatus.Normal, Criticality.Critical),
                new ActivityInterval(id("B"), IntervalStatus.ExecutingOutOfSequence, Criticality.NonCritical) },
                ((SimulationEventDetail.Interval)sim.events.rawArrayUnsafe[0].detail).Item);
            var recovery = sim.events.rawArrayUnsafe.Single(e => e.detail is SimulationEventDetail.Recovery);
            // At 30 h, the end of the period, B's 6 h are consumed as a recovery of 6 h.
            Assert.Equal((30 * 60, -6 * 60), (recovery.start, recovery.targetFinishDelta));
            Assert.Equal(new[] { new OutOfSequenceActivityProgress(id("B"), 6 * 60, true) }, ((SimulationEventDetail.Recovery)recovery.detail).Item.progresses);
            // The same 6 h at 30 h are kept as an out-of-sequence consumption instant for B.
            Assert.Equal(new[] { new OutOfSequenceDurationConsumptionInstant(30 * 60, id("B"), 6 * 60) }, sim.oosConsumptionInstants);
        }

        [Fact]
        public void UnderProgressOverrideTheProgressIsSimulatedWithRetainedLogic()
        {
            // B, started before A finishes, runs at once under progress override, after A under retained logic.
            using var files = new XerTestFiles();
            // Both snapshots hold the same tasks, so there is no progress, only the change of
            // forward-pass mode.
            var tasks = new[] { T(1, "A", 8, start: 0), T(2, "B", 8, start: 20) };
            var (sim, id) = Simulate(Xer(files, 1, 24, tasks, new[] { R(1, 1, 2) }, progressOverride: true), Xer(files, 2, 30, tasks, new[] { R(1, 1, 2) }, progressOverride: true));

            var events = sim.events.rawArrayUnsafe;
            // The switch to retained logic is event 0, and the go events begin at 1. Under
            // progress override, A and B both end at 32 h.
            Assert.Equal((0, 1, 32 * 60), (sim.switchToSDAModeEventIdx, sim.firstGoEventIdx, sim.initialTargetFinish));
            // Under retained logic, B waits for A (32 h) and ends at 40 h, so the switch adds 8 h.
            Assert.Equal((8 * 60, ForwardPassMode.RetainedLogic), (events[0].targetFinishDelta, ((SimulationEventDetail.ForwardPassModeChangedTo)events[0].detail).Item));
            // Progress override returns right after the go events.
            Assert.Equal(sim.firstGoEventIdx + sim.numGoEvents, sim.switchToP6ModeEventIdx);
            Assert.Equal(ForwardPassMode.ProgressOverride, ((SimulationEventDetail.ForwardPassModeChangedTo)events[sim.switchToP6ModeEventIdx].detail).Item);
            // Back under progress override, the target is 32 h again.
            Assert.Equal(32 * 60, sim.targetFinishAfterReturningToP6);
        }

        [Fact]
        public void ALagRevisionIsARevisionEvent()
        {
            using var files = new XerTestFiles();
            var (sim, id) = Simulate(
                Xer(files, 1, 24, new[] { T(1, "A", 8), T(2, "B", 8) }, new[] { R(1, 1, 2) }),
                Xer(files, 2, 48, new[] { T(1, "A", 8), T(2, "B", 8) }, new[] { R(1, 1, 2, lagHours: 8) }));

            // The single revision batch and the index of the event that applies it.
            var (idx, batch) = sim.scheduleRevisionEvents.Single();
            var revision = sim.events.rawArrayUnsafe[idx];
            Assert.False(revision.IsProgressRelated);
            Assert.Equal(8 * 60, revision.targetFinishDelta);
            Assert.Equal(8 * 60, ((SyntheticEvent.LagChanged)batch.revisions.Single()).Item.lag);
            // One revision pushes the target by 8 h; the final 72 h is the data date of 48 h plus
            // A's 8 h, the lag's 8 h and B's 8 h.
            Assert.Equal((1, 8 * 60, 72 * 60), (sim.totalNumRevisions, sim.revisionImpact, sim.finalTargetFinish));
            // The revision event comes right after the go events.
            Assert.Equal(sim.firstGoEventIdx + sim.numGoEvents, idx);
        }

        [Fact]
        public void TheDrivingPathChangesWhenAParallelPathTakesOver()
        {
            // A drives C until B, due at 28h, stalls past A's finish at 32h.
            using var files = new XerTestFiles();
            // At 24 h, A has 8 h left (due at 32 h) and B 4 h (due at 28 h); both drive C.
            var (sim, id) = Simulate(
                Xer(files, 1, 24, new[] { T(1, "A", 8, start: 0), T(2, "B", 4, start: 0), T(3, "C", 8) }, new[] { R(1, 1, 3), R(2, 2, 3) }),
                Xer(files, 2, 48, new[] { T(1, "A", 0, start: 0, finish: 32), T(2, "B", 0, start: 0, finish: 40), T(3, "C", 8) }, new[] { R(1, 1, 3), R(2, 2, 3) }));

            var intervals = sim.postprocessedDrivingPathsSequence;
            // The driving path changes at 28 h, when B stops finishing before A, and that path
            // holds to the period end at 48 h.
            Assert.Equal(new[] { (24 * 60, 28 * 60), (28 * 60, 48 * 60) }, intervals.Select(i => (i.startMinute, i.finishMinute)));
            Assert.Equal(new[] { id("A"), id("C") }, sim.drivingPaths.rawArrayUnsafe[intervals[0].drivingPathId]);
            Assert.Contains(id("B"), sim.drivingPaths.rawArrayUnsafe[intervals[1].drivingPathId]);
        }

        [Fact]
        public void AnActivityAddedAsLateAsPossibleIsScheduledAsLateAsPossible()
        {
            // X (4h) appears, or turns as-late-as-possible, beside A (start on or after 24h, 8h): either way it sits at the project finish.
            using var files = new XerTestFiles();
            var a = T(1, "A", 8, cstr: "CS_MSOA", cstrHours: 24);
            var xAlap = T(2, "X", 4, cstr: "CS_ALAP");
            // Simulates the given first snapshot against a second in which X is
            // as-late-as-possible. It reads the after-float of the single revision the dataset
            // gives.
            int floatAfter(string before) => ((Views.AnnotatedSyntheticEvent.Case<Views.FloatAnnotation>)Simulation.simulateDataset(CancellationToken.None,
                FuncConvert.FromAction<double>(_ => { }), new SimulationParameters(new Engine.Settings(Engine.BackwardPassTarget.ProjectFinish), 480),
                DelayCalculation.partition(DelayCalculation.analyzeStructure(DelayCalculation.loadDataset(FSharpValueOption<Encoding>.ValueNone,
                    new[] { before, Xer(files, 2, 8, new[] { a, xAlap }, new string[0]) }).ResultValue))).revisions.rawArrayUnsafe.Single().Single().props.Event).Item.afterFloat;

            // Whether X was there before without the constraint or was added now, its float after
            // the change is the same.
            Assert.Equal(floatAfter(Xer(files, 1, 0, new[] { a, T(2, "X", 4) }, new string[0])), floatAfter(Xer(files, 1, 0, new[] { a }, new string[0])));
        }

        [Fact]
        public void AnEditedCalendarIsARevisionEvent()
        {
            // The calendar goes from working round the clock to 8:00-16:00: A's 8 hours end on the next day's 16:00.
            using var files = new XerTestFiles();
            // A cannot start before 24 h, so on the new day shift it runs Tuesday 08:00-16:00.
            var (sim, id) = Simulate(Xer(files, 1, 0, new[] { T(1, "A", 8, cstr: "CS_MSOA", cstrHours: 24) }, new string[0]),
                Xer(files, 2, 8, new[] { T(1, "A", 8, cstr: "CS_MSOA", cstrHours: 24) }, new string[0], dayShift: true));

            Assert.IsType<SyntheticEvent.CalendarEdited>(sim.scheduleRevisionEvents.Single().Item2.revisions.Single());
            // 32 h plus 8 h gives the final 40 h.
            Assert.Equal(40 * 60, sim.finalTargetFinish);
        }

        [Fact]
        public void TwoEqualRunsCompareEquivalent()
        {
            using var files = new XerTestFiles();
            var before = Xer(files, 1, 24, new[] { T(1, "A", 8, start: 0), T(2, "B", 8) }, new[] { R(1, 1, 2) });
            var after = Xer(files, 2, 48, new[] { T(1, "A", 0, start: 0, finish: 40), T(2, "B", 8, start: 44), T(3, "C", 8) }, new[] { R(1, 1, 2, lagHours: 2), R(2, 2, 3) });
            // The same files are simulated twice, independently.
            var first = Simulate(before, after).sim.events.rawArrayUnsafe;
            var second = Simulate(before, after).sim.events.rawArrayUnsafe;

            // Identical runs compare equivalent, both as produced and after normalising their
            // events.
            Assert.True(areSimEventSequencesEquivalent(first, second));
            Assert.True(areSimEventSequencesEquivalent(normalizeSimEvents(first), normalizeSimEvents(second)));
            // Reversing the events breaks equivalence, so the order of events takes part in the
            // comparison.
            Assert.False(areSimEventSequencesEquivalent(first, first.Reverse().ToArray()));
        }
    }
}
